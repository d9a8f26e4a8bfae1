/*
 * Shows the local player's badge upgrade materials as a grid of tiles, each with an icon, a count
 * and a tooltip with a title and description. RebuildItems runs from Initialise. It destroys the
 * old tiles, then walks a fixed list of material currencies and creates a tile only for those with
 * a positive balance. It uses the same five-per-row layout as the chip pages. Each Item reads its
 * balance from LocalPlayer when SetData calls Refresh, and has no button.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

namespace CS
{
	public class GUIEntityMaterial : GUIEntity
	{
		protected GameObject mWindow;
		protected ScrollRect mItemFrame;
		protected RectTransform mItemGroup;
		/// <summary>
		/// Tiles currently shown; RebuildItems destroys and empties it before filling it again.
		/// </summary>
		protected List<Item> mItems = new List<Item>();
		
		public GUIEntityMaterial()
		{
		}
		
		public override void Initialise()
		{
			mWindow = MonoBehaviour.Instantiate(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("DepotFrame"));
			mWindow.transform.SetParent(GUISystem.Instance.GetGUIRoot().transform, false);
			mItemFrame = mWindow.transform.Find("Scroll View").GetComponent<ScrollRect>();
			mItemGroup = mItemFrame.transform.Find("Viewport/Content") as RectTransform;
			RebuildItems();
		}
		public override void Destroy()
		{
			MonoBehaviour.Destroy(mWindow);
		}
		public override void Update(float deltaTime)
		{
		}
		
		public void HandleChipExchanged(Chip chip)
		{
		}
		
		protected void RebuildItems()
		{
			foreach (Item it in mItems)
			{
				it.Destroy();
			}
			mItems.Clear();
			
			// Tiles appear in the order of this list.
			List<CurrencyType> currencies = new List<CurrencyType>();
			currencies.Add(CurrencyType.CRT_BADGE_LEVEL_UPGRADE_MATERIAL_0);
			currencies.Add(CurrencyType.CRT_BADGE_LEVEL_UPGRADE_MATERIAL_1);
			currencies.Add(CurrencyType.CRT_BADGE_LEVEL_UPGRADE_MATERIAL_2);
			currencies.Add(CurrencyType.CRT_BADGE_RANK_UPGRADE_MATERIAL_0);
			currencies.Add(CurrencyType.CRT_BADGE_RANK_UPGRADE_MATERIAL_1);
			currencies.Add(CurrencyType.CRT_BADGE_RANK_UPGRADE_MATERIAL_2);
			currencies.Add(CurrencyType.CRT_BADGE_RANK_UPGRADE_MATERIAL_3);
			currencies.Add(CurrencyType.CRT_BADGE_RANK_UPGRADE_MATERIAL_4);
						
			float x = 0;
			float y = 0;
			foreach (CurrencyType cy in currencies)
			{
				// A zero balance gets no tile and does not advance the grid position, so the shown
				// tiles stay packed.
				if (LocalPlayer.Instance.GetMoney(cy) > 0)
				{
					Item it = new Item();
					it.Setup(mItemGroup, new Vector2(x, y));
					it.SetData(cy);
					mItems.Add(it);
					// Wraps after five tiles. For example, 6 materials with stock end at x = 208
					// and y = -273.
					x += 208;
					
					if (x >= 1040)
					{
						x = 0;
						y -= 273;
					}
				}
			}
			
			// Height is the full rows plus one row for a partial row, so 6 tiles give 546, 5 give
			// 273 and none give 0.
			mItemGroup.sizeDelta = new Vector2(mItemGroup.sizeDelta.x, Mathf.Abs(y) + ((x <= 0) ? 0 : 273));
			// A value of 1 scrolls the view back to the top.
			mItemFrame.verticalNormalizedPosition = 1;
		}
		
		public class Item
		{
			protected GameObject mGroup;
			protected Image mIcon;
			protected Text mCount;
			protected TooltipTrigger mTooltip;
			
			protected CurrencyType mCurrency;
			
			public Item()
			{
			}
			
			/// <summary>
			/// Must run before SetData because Refresh writes into the components found here.
			/// </summary>
			public void Setup(Transform parent, Vector2 location)
			{
				mGroup = MonoBehaviour.Instantiate(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("MaterialItem"));
				mGroup.transform.SetParent(parent, false);
				(mGroup.transform as RectTransform).anchoredPosition = location;
				mIcon = mGroup.transform.Find("Icon").GetComponent<Image>();
				mCount = mGroup.transform.Find("Count").GetComponent<Text>();
				mTooltip = mGroup.AddComponent<TooltipTrigger>();
				mTooltip.tooltipName = StandardTooltip.Name;
			}
			public void Destroy()
			{
				MonoBehaviour.Destroy(mGroup);
			}
			
			public void SetData(CurrencyType currency)
			{
				mCurrency = currency;
				Refresh();
			}
			
			protected void Refresh()
			{
				mIcon.sprite = AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<Sprite>(
					Utility.GetCurrencyIcon(mCurrency));
				// The name slot gets an empty string. N0 prints the balance with group separators
				// and no decimals, so 12345 becomes 12,345 under an English culture.
				mCount.text = string.Format(
					TextDataManager.Instance.GetData(TextDefines.TEXT_NAME_X_COUNT),
					string.Empty,
					LocalPlayer.Instance.GetMoney(mCurrency).ToString("N0"));
				
				// Title and description are text IDs looked up from the currency and resolved
				// through TextDataManager.
				mTooltip.userData[StandardTooltip.DataTitle] = TextDataManager.Instance.GetData(Utility.GetCurrencyName(mCurrency));
				mTooltip.userData[StandardTooltip.DataDescription] = TextDataManager.Instance.GetData(Utility.GetCurrencyDescription(mCurrency));
			}
		}
	}
}
