/*
 * Shows the local player's badge chips from the depot as a scrolling grid of tiles, each with a
 * count, an exchange button and a tooltip. Initialise builds the frame and calls RebuildItems.
 * RebuildItems destroys the old tiles, keeps only badge chips with a positive count, sorts them
 * and lays them out. HandleChipExchanged runs the same rebuild. Each nested Item owns one tile,
 * and its Setup must run before SetData because Refresh writes into the components that Setup
 * looks up. Clicking exchange asks for confirmation, and on OK the chip's ID goes to
 * GUIEntityDepot.RequestChipExchange.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

namespace CS
{
	public class GUIEntityBadgeChip : GUIEntity
	{
		protected GameObject mWindow;
		protected ScrollRect mItemFrame;
		protected RectTransform mItemGroup;
		/// <summary>
		/// Tiles currently shown; RebuildItems destroys and empties it before filling it again.
		/// </summary>
		protected List<Item> mItems = new List<Item>();
		
		public GUIEntityBadgeChip()
		{
		}
		
		public override void Initialise()
		{
			mWindow = MonoBehaviour.Instantiate(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("DepotFrame"));
			mWindow.transform.SetParent(GUISystem.Instance.GetGUIRoot().transform, false);
			mItemFrame = mWindow.transform.Find("Scroll View").GetComponent<ScrollRect>();
			// Tiles are parented to the scroll view's content, whose height RebuildItems sets.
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
		
		/// <summary>
		/// Ignores which chip changed and rebuilds every tile, so counts and button visibility are
		/// read fresh from the depot.
		/// </summary>
		public void HandleChipExchanged(Chip chip)
		{
			RebuildItems();
		}
		
		protected void RebuildItems()
		{
			foreach (Item it in mItems)
			{
				it.Destroy();
			}
			mItems.Clear();
			
			List<Chip> chips = new List<Chip>();
			
			foreach (Chip c in LocalPlayer.Instance.GetDepot().GetChips())
			{
				var data = ChipDataManager.Instance.GetData(c.GetInstance().mKind);
				// Skips chips with no chip data, chips of other types and empty stacks. The sort
				// below depends on this because it reads chip data without a null check.
				if ((data == null) || (data.mType != (ushort)ChipType.CPT_BADGE) || (c.GetInstance().mCount <= 0))
				{
					continue;
				}
				chips.Add(c);
			}
			
			// Highest quality comes first, and ties are ordered by badge kind, larger kind first.
			chips.Sort((Chip a, Chip b) => {
				BadgeData da = BadgeDataManager.Instance.GetData(ChipDataManager.Instance.GetData(a.GetInstance().mKind).mPrototypeKind);
				BadgeData db = BadgeDataManager.Instance.GetData(ChipDataManager.Instance.GetData(b.GetInstance().mKind).mPrototypeKind);
				if (da.mQuality != db.mQuality)
				{
					return db.mQuality - da.mQuality;
				}
				return (int)(db.mKind - da.mKind);
			});
			
			// Tiles step 208 to the right and wrap once x reaches 1040, giving five per row, with
			// each new row 273 lower. For example, 7 chips leave x at 416 and y at -273.
			float x = 0;
			float y = 0;
			foreach (Chip chip in chips)
			{
				Item it = new Item();
				it.Setup(mItemGroup, new Vector2(x, y));
				it.SetData(chip);
				mItems.Add(it);
				x += 208;
				
				if (x >= 1040)
				{
					x = 0;
					y -= 273;
				}
			}
			
			// Height covers the full rows plus one row for a partial row. With 7 chips it is 273 +
			// 273 = 546, with 5 chips it is 273 because x is back at 0, and with none it is 0.
			// Width is kept.
			mItemGroup.sizeDelta = new Vector2(mItemGroup.sizeDelta.x, Mathf.Abs(y) + ((x <= 0) ? 0 : 273));
			// A value of 1 scrolls the view back to the top after each rebuild.
			mItemFrame.verticalNormalizedPosition = 1;
		}
		
		public class Item
		{
			protected GameObject mGroup;
			protected Image mBackground;
			protected Image mBorder;
			protected Image mIcon;
			protected Text mCount;
			protected Button mButtonExchange;
			protected TooltipTrigger mTooltip;
			
			protected Chip mChip;
			
			public Item()
			{
			}
			
			public void Setup(Transform parent, Vector2 location)
			{
				mGroup = MonoBehaviour.Instantiate(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("BadgeChipItem"));
				mGroup.transform.SetParent(parent, false);
				(mGroup.transform as RectTransform).anchoredPosition = location;
				mBackground = mGroup.transform.Find("Background_1").GetComponent<Image>();
				mBorder = mGroup.transform.Find("IconGroup/Border").GetComponent<Image>();
				mIcon = mBorder.transform.Find("Icon").GetComponent<Image>();
				mCount = mGroup.transform.Find("Count").GetComponent<Text>();
				mButtonExchange = mGroup.transform.Find("ButtonExchange").GetComponent<Button>();
				Utility.AssembleStandardButton(
					mButtonExchange,
					TextDataManager.Instance.GetData(TextDefines.TEXT_EXCHANGE));
				mButtonExchange.onClick.AddListener(HandleButtonExchangeClicked);
				mTooltip = mGroup.AddComponent<TooltipTrigger>();
				mTooltip.tooltipName = TextTooltip.Name;
			}
			public void Destroy()
			{
				MonoBehaviour.Destroy(mGroup);
			}
			
			public void SetData(Chip chip)
			{
				mChip = chip;
				Refresh();
			}
			
			protected void Refresh()
			{
				ChipData chip = ChipDataManager.Instance.GetData(mChip.GetInstance().mKind);
				BadgeData data = BadgeDataManager.Instance.GetData(chip.mPrototypeKind);
				
				mBackground.color = Utility.GetBadgeBackgroundColor((BadgeQuality)data.mQuality);
				mBorder.sprite = AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<Sprite>(
					Utility.GetBadgeBorder(data, Defines.BADGE_DEFAULT_RANK));
				mIcon.sprite = AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<Sprite>(data.mIcon);
				
				mCount.text = mChip.GetInstance().mCount.ToString() + "/" + chip.mExchangeRequires.ToString();
				
				// The button shows only once the count reaches the requirement. For example, 5/5
				// shows it and 3/5 hides it.
				mButtonExchange.gameObject.SetActive(mChip.GetInstance().mCount >= chip.mExchangeRequires);
				
				mTooltip.userData[TextTooltip.DataText] =
					Utility.GetQulityText(Utility.GetBadgeQuality((BadgeQuality)data.mQuality), data.mName) +
						TextDataManager.Instance.GetData(TextDefines.TEXT_CHIP);
			}
			
			protected void HandleButtonExchangeClicked()
			{
				// This only opens a confirmation box; the request is sent later by
				// HandleExchangeConfirm.
				var mb = MessageboxManager.Instance.Show(
					TextDataManager.Instance.GetData(15237u),
					Messagebox.Buttons.None);
				mb.HandleResult += HandleExchangeConfirm;
			}
			protected void HandleExchangeConfirm(Messagebox.Result res, object data)
			{
				// Any result other than OK sends nothing.
				if (res == Messagebox.Result.OK)
				{
					GUIEntityDepot.RequestChipExchange(mChip.GetInstance().mID);
				}
			}
		}
	}
}
