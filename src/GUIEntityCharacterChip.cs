/*
 * Shows the local player's character chips from the depot as a scrolling grid of tiles, each with
 * a portrait, a count, an exchange button and a tooltip. Initialise builds the frame and calls
 * RebuildItems. RebuildItems destroys the old tiles, keeps only character chips with a positive
 * count, sorts them by unit kind and lays them out. HandleChipExchanged runs the same rebuild.
 * Each nested Item owns one tile and must be Setup before SetData. Exchange is refused with a
 * system message if the player already has the character; otherwise it asks for confirmation and
 * on OK sends the chip's ID through GUIEntityDepot.RequestChipExchange.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

namespace CS
{
	public class GUIEntityCharacterChip : GUIEntity
	{
		protected GameObject mWindow;
		protected ScrollRect mItemFrame;
		protected RectTransform mItemGroup;
		/// <summary>
		/// Tiles currently shown; RebuildItems destroys and empties it before filling it again.
		/// </summary>
		protected List<Item> mItems = new List<Item>();
		
		public GUIEntityCharacterChip()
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
		
		/// <summary>
		/// Ignores which chip changed and rebuilds every tile from the depot.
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
				// relies on this because it reads chip data without a null check.
				if ((data == null) || (data.mType != (ushort)ChipType.CPT_CHARACTER) || (c.GetInstance().mCount <= 0))
				{
					continue;
				}
				chips.Add(c);
			}
			
			// Orders tiles by unit kind, smallest first.
			chips.Sort((Chip a, Chip b) => {
				UnitData da = UnitDataManager.Instance.GetData(ChipDataManager.Instance.GetData(a.GetInstance().mKind).mPrototypeKind);
				UnitData db = UnitDataManager.Instance.GetData(ChipDataManager.Instance.GetData(b.GetInstance().mKind).mPrototypeKind);
				return (int)(da.mKind - db.mKind);
			});
			
			// Tiles step 208 to the right and wrap at 1040, giving five per row, with each new row
			// 273 lower.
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
			
			// Height is the full rows plus one row for a partial row. For example, 6 chips end at
			// y = -273 and x = 208, so the height is 546.
			mItemGroup.sizeDelta = new Vector2(mItemGroup.sizeDelta.x, Mathf.Abs(y) + ((x <= 0) ? 0 : 273));
			// A value of 1 scrolls the view back to the top.
			mItemFrame.verticalNormalizedPosition = 1;
		}
		
		
		public class Item
		{
			protected GameObject mGroup;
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
				mGroup = MonoBehaviour.Instantiate(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("CharacterChipItem"));
				mGroup.transform.SetParent(parent, false);
				(mGroup.transform as RectTransform).anchoredPosition = location;
				// Setup must run before SetData because Refresh writes into the components found
				// here.
				mIcon = mGroup.transform.Find("IconGroup/Icon").GetComponent<Image>();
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
				UnitData data = UnitDataManager.Instance.GetData(chip.mPrototypeKind);
				// The portrait comes from the unit's default skin.
				CharacterSkinData skin_data = CharacterSkinDataManager.Instance.GetData(data.mDefaultSkin);
				
				mIcon.sprite = AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<Sprite>(skin_data.mPortrait);
				
				mCount.text = mChip.GetInstance().mCount.ToString() + "/" + chip.mExchangeRequires.ToString();
				
				// The exchange button is visible only when the count meets the requirement.
				mButtonExchange.gameObject.SetActive(mChip.GetInstance().mCount >= chip.mExchangeRequires);
				
				mTooltip.userData[TextTooltip.DataText] =
					Utility.GetColoredText(Color.white, data.mName) + TextDataManager.Instance.GetData(TextDefines.TEXT_CHIP);
			}
			
			protected void HandleButtonExchangeClicked()
			{
				ChipData chip = ChipDataManager.Instance.GetData(mChip.GetInstance().mKind);
				UnitData data = UnitDataManager.Instance.GetData(chip.mPrototypeKind);
				
				// A character the player already owns is refused here, before any confirmation box
				// is opened.
				if (LocalPlayer.Instance.HasCharacter(data.mKind))
				{
					var se = GUISystem.Instance.GetEntity<GUIEntitySystemMessage>();
					// If the message entity is not present, the refusal is silent, but the method
					// still returns.
					if (se != null)
					{
						se.Pop(TextDataManager.Instance.GetData(15236u), Defines.SystemMessageNormal, true);
					}
					return;
				}
				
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
