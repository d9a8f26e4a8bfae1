/*
 * Runs a modal chest-opening popup. Initialise builds the window from the GUI bundle, caches its
 * child widgets and sets up a ChestOpen scene; Initialise must run before any other call. Open
 * hides the loot and the attribute panel, plays the scene, and uses two timer tweens to play a
 * sound and then send a chest-open request to the world server. HandleChestOpen shows the received
 * skin: it checks the player's depot to set the New and WealthUp flags, animates the loot in and
 * fills the attribute panel with per-attribute and total values. The back button swaps this entity
 * for GUIEntityChest.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;


namespace CS
{
	public class GUIEntityChestOpen : GUIEntity, GUIEntity.IModal, GUIEntity.IPopup
	{
		//Components
		protected GameObject		mWindow				= null;
		protected Text				mChestName			= null;
		protected RectTransform		mLootGroup			= null;
		protected CanvasGroup		mLootCanvasGroup	= null;
		protected Image				mLootIcon			= null;
		protected Text				mLootName			= null;
		protected GameObject		mLootNew			= null;
		protected GameObject		mLootWealthUp		= null;
		protected Button			mButtonBack			= null;

		protected RectTransform		mAttributeGroup		= null;
		protected TooltipTrigger	mInfoTooltip		= null;
		protected Text				mValueTitle			= null;
		protected Text				mValue				= null;

		/// <summary>
		/// Initialise fills only slots 0 to 3 by hierarchy path, while SetAttributePanel indexes up
		/// to MAX_SKIN_ATTRIBUTES, so the prefab's slot count and this constant have to agree.
		/// </summary>
		protected Text[]			mAttributeTitle		= new Text[Defines.MAX_SKIN_ATTRIBUTES];
		protected Text[]			mAttributeData		= new Text[Defines.MAX_SKIN_ATTRIBUTES];

		//Other Data
		protected ChestOpen			mScene				= null;

		public GUIEntityChestOpen()
		{

		}

		public override void Initialise()
		{
			//Components
			mWindow				= GameObject.Instantiate(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("ChestOpen"));
			// Passing false keeps the prefab's local layout instead of preserving its world
			// position under the GUI root.
			mWindow.transform.SetParent(GUISystem.Instance.GetGUIRoot().transform, false);
			mChestName			= mWindow.transform.Find("ChestName").GetComponent<Text>();

			mLootGroup			= mWindow.transform.Find("Loot") as RectTransform;
			mLootCanvasGroup	= mLootGroup.GetComponent<CanvasGroup>();
			mLootIcon			= mLootGroup.Find("LootIcon").GetComponent<Image>();
			mLootName			= mLootGroup.Find("LootName").GetComponent<Text>();
			mLootNew			= mLootGroup.Find("New").gameObject;
			mLootWealthUp		= mLootGroup.Find("WealthUp").gameObject;

			mLootWealthUp.transform.GetComponent<Text>().text	    = TextDataManager.Instance.GetData(15009u);

			Text key	= mLootWealthUp.transform.GetComponent<Text>();
			Image icon	= mLootWealthUp.gameObject.transform.Find("Icon").GetComponent<Image>();
			// Upper-left alignment makes the text start at the label's left edge, which the width
			// calculation below relies on.
			key.alignment = TextAnchor.UpperLeft;
			// The label is widened to fit text, a 3-unit gap and the icon; for example,
			// preferredWidth 60 and icon width 20 give a width of 83.
			key.rectTransform.sizeDelta = new Vector2(key.preferredWidth + 3.0f + icon.rectTransform.sizeDelta.x, key.rectTransform.sizeDelta.y);
			key.rectTransform.anchoredPosition = new Vector2(0.0f, key.rectTransform.anchoredPosition.y);
			// This reads the width just set above, so it must come after it; with width 83 and
			// icon 20 the icon moves to x = (83 - 20) * 0.5 = 31.5.
			icon.rectTransform.anchoredPosition = new Vector2((key.rectTransform.sizeDelta.x - icon.rectTransform.sizeDelta.x) * 0.5f, icon.rectTransform.anchoredPosition.y);

			mButtonBack			= mWindow.transform.Find("ButtonBack").GetComponent<Button>();
			mButtonBack.gameObject.AddComponent<ButtonSoundHandler>();
			mButtonBack.onClick.AddListener(HandleButtonBackClicked);

			mAttributeGroup		= mWindow.transform.Find("AttributeGroup") as RectTransform;
			mAttributeGroup.Find("Title").GetComponent<Text>().text	= TextDataManager.Instance.GetData(10292u);
			mValueTitle			= mAttributeGroup.Find("ValueTitle").GetComponent<Text>();
			// The value text is a child of ValueTitle, so it moves with the title.
			mValue				= mAttributeGroup.Find("ValueTitle/Value").GetComponent<Text>();

			mAttributeTitle[0]	= mAttributeGroup.Find("AttributeTitle0").GetComponent<Text>();
			mAttributeTitle[1]	= mAttributeGroup.Find("AttributeTitle1").GetComponent<Text>();
			mAttributeTitle[2]	= mAttributeGroup.Find("AttributeTitle2").GetComponent<Text>();
			mAttributeTitle[3]	= mAttributeGroup.Find("AttributeTitle3").GetComponent<Text>();

			mAttributeData[0]	= mAttributeGroup.Find("AttributeTitle0/AttributeData0").GetComponent<Text>();
			mAttributeData[1]	= mAttributeGroup.Find("AttributeTitle1/AttributeData1").GetComponent<Text>();
			mAttributeData[2]	= mAttributeGroup.Find("AttributeTitle2/AttributeData2").GetComponent<Text>();
			mAttributeData[3]	= mAttributeGroup.Find("AttributeTitle3/AttributeData3").GetComponent<Text>();

			// The tooltip component is added at runtime rather than taken from the prefab.
			mInfoTooltip		= mAttributeGroup.Find("Info").gameObject.AddComponent<TooltipTrigger>();
			mInfoTooltip.tooltipName						= TextTooltip.Name;
			mInfoTooltip.userData[TextTooltip.DataText]		= TextDataManager.Instance.GetData(15027u);

			mValueTitle.text									= TextDataManager.Instance.GetData(TextDefines.TEXT_VALUE) + TextDataManager.Instance.GetData(TextDefines.TEXT_COLON);

			//Other Data
			mScene				= new ChestOpen();
			// The scene is created once per entity and is reused by every Open; Destroy tears it
			// down.
			mScene.Setup();
		}

		public override void Destroy()
		{
			// The scene is destroyed before the window object is released.
			mScene.Destroy();
			Object.Destroy(mWindow);
		}

		public override void Update(float deltaTime)
		{
			
		}

		/// <summary>
		/// If the chest kind has no data, nothing is shown or animated and no open request is sent.
		/// </summary>
		public void Open(Chest chest)
		{
			ChestData data = ChestDataManager.Instance.GetData(chest.GetInstance().mKind);
			if (data != null)
			{
				mChestName.text										= data.mName;

				// The loot stays invisible until HandleChestOpen fades it in, and the attribute
				// panel stays hidden until SetAttributePanel turns it on again.
				mLootCanvasGroup.alpha = 0.0f;
				mAttributeGroup.gameObject.SetActive(false);

				mScene.Play(data);

				{
					// These tweens have no start or target value, so they act only as timers; both
					// start together, so the request goes out 0.25 s after the sound.
					var runner = new TweenRunner<EaseTween>();
					runner.Init(mChestName);
					EaseTween tween = new EaseTween();
					tween.duration			= 1.35f;
					tween.ease				= Ease.Linear;
					tween.AddOnCompleteCallback(()=>
						{
							SoundSystem.Instance.QuickPlay(SoundType.Sound, AssetBundleManager.Instance.Retrieve(AssetBundleNames.Sound).GetAsset<AudioClip>("CS_Sound_Chest_Open"));
						});
					runner.StartTween(tween);
				}

				{
					var runner = new TweenRunner<EaseTween>();
					runner.Init(mChestName);
					EaseTween tween = new EaseTween();
					tween.duration			= 1.6f;
					tween.ease				= Ease.Linear;
					tween.AddOnCompleteCallback(()=>
						{
							// The chest ID is read when the timer fires, not when Open is called.
							RequestOpenChest(chest.GetInstance().mID);
						});
					runner.StartTween(tween);
				}
			}
		}

		/// <summary>
		/// SetAttributePanel runs after the null check whatever its result, so the attribute panel
		/// is filled even when the loot display is skipped.
		/// </summary>
		public void HandleChestOpen(Chest chest, Skin skin)
		{
			ChestData chestData = ChestDataManager.Instance.GetData(chest.GetInstance().mKind);
			SkinData skinData	= SkinDataManager.Instance.GetData(skin.GetInstance().mStats.mKind);
			if (chestData != null && skinData != null)
			{
				// The displayed name is wrapped by the skin's quality.
				string name										= Utility.GetQulityText((Quality)skinData.mQuality, skinData.mName);
				mLootIcon.sprite								= AssetBundleManager.Instance.Retrieve(AssetBundleNames.Icon).GetAsset<Sprite>(skinData.mIcon);
				mLootName.text									= name;
				// The flags come from comparing against other skins in the local depot.
				mLootNew.SetActive(IsSkinNew(skin));
				mLootWealthUp.SetActive(IsSkinWealthUp(skin));

				TweenRunner<EaseTween> runner	= null;
				runner = new TweenRunner<EaseTween>();
				// Each new TweenRunner is a separate object, so reusing the variable does not stop
				// the earlier tweens; all three run at the same time.
				runner.Init(mLootName);
				{
					EaseTween tween = new EaseTween();
					tween.duration				= 0.8f;
					tween.startValue			= 0.0f;
					tween.targetValue			= 1.0f;
					// The loot pops from scale 0 to 1 over 0.8 s with an elastic overshoot.
					tween.ease					= Ease.EaseOutElastic;
					tween.AddOnChangedCallback((float value)=>
						{
							mLootGroup.localScale = new Vector3(value, value, value);
						});
					runner.StartTween(tween);
				}

				runner = new TweenRunner<EaseTween>();
				runner.Init(mLootName);
				{
					EaseTween tween = new EaseTween();
					tween.duration				= 0.8f;
					// The loot rises from y = -75 to y = -25 while x stays fixed at 18.
					tween.startValue			= -75.0f;
					tween.targetValue			= -25.0f;
					tween.ease					= Ease.EaseOutElastic;
					tween.AddOnChangedCallback((float value)=>
						{
							mLootGroup.anchoredPosition = new Vector2(18.0f, value);
						});
					runner.StartTween(tween);
				}

				runner = new TweenRunner<EaseTween>();
				runner.Init(mLootName);
				{
					EaseTween tween = new EaseTween();
					// A 0.01 s fade makes the loot appear almost at once, while the scale and
					// position tweens carry the motion.
					tween.duration				= 0.01f;
					tween.startValue			= 0.0f;
					tween.targetValue			= 1.0f;
					tween.ease					= Ease.Linear;
					tween.AddOnChangedCallback((float value)=>
						{
							mLootCanvasGroup.alpha = value;
						});
					runner.StartTween(tween);
				}
			}
			SetAttributePanel(skin);
		}

		protected void HandleButtonBackClicked()
		{
			// This entity is removed before the chest list entity is added.
			GUISystem.Instance.RemoveEntity<GUIEntityChestOpen>();
			GUISystem.Instance.AddEntity<GUIEntityChest>();
		}

		/// <summary>
		/// The packet carries the message ID as a ushort followed by the chest ID as a uint;
		/// UpdateHeader is called after both pushes, so the header reflects the full payload.
		/// </summary>
		public static void RequestOpenChest(uint id)
		{
			NetPacket packet	= new NetPacket();
			packet.Push((ushort)NetMessage.MSG_CHEST_OPEN);
			packet.Push(id);
			packet.UpdateHeader();
			ServerProxyManager.Instance.GetWorldServerProxy().Send(packet.Base);
		}

		public void SetAttributePanel(Skin skin)
		{
			mAttributeGroup.gameObject.SetActive(true);
			// The panel height is 144 plus 74 per attribute; a skin with 3 attributes gets 144 + 3
			// * 74 = 366.
			mAttributeGroup.sizeDelta				= new Vector2(mAttributeGroup.sizeDelta.x, 144.0f + Utility.GetSkinNumAttributes(skin.GetInstance().mStats) * 74.0f);

			SkinData skinData						= SkinDataManager.Instance.GetData(skin.GetInstance().mStats.mKind);

			// These three values are totals across all attributes and are used to colour the
			// overall value.
			float value								= 0.0f;
			float worst								= 0.0f;
			float best								= 0.0f;

			// Slots whose type is SA_INVALID are hidden rather than left empty, so a skin with fewer
			// attributes shows no stale rows from an earlier opening.
			for (int n = 0; n < Defines.MAX_SKIN_ATTRIBUTES; ++n)
			{
				if (skin.GetInstance().mStats.mAttribute[n].mType != (ushort)SkinAttribute.SA_INVALID)
				{
					mAttributeTitle[n].gameObject.SetActive(true);

					ushort type						= skin.GetInstance().mStats.mAttribute[n].mType;
					float key						= skin.GetInstance().mStats.mAttribute[n].mData;
					// The format string for each attribute type controls how the value and its
					// range are printed.
					string format					= Defines.ATTRIBUTE_TOSTRING[type];
					float min;
					float max;
					// Min and max come from this skin's random group and appear as the range in
					// brackets; worstData and bestData are the overall extremes for the type and
					// only set the colour.
					AttributeRandomDataManager.Instance.GetMinMax(skinData.mAttributeRandomGroup, type, out min, out max);
					float worstData					= AttributeRandomDataManager.Instance.GetDataMin(type);
					float bestData					= AttributeRandomDataManager.Instance.GetDataMax(type);

					// The colour reflects where the rolled value sits between the worst and best
					// possible data.
					string titleColor				= Utility.GetHexColor(Utility.GetSkinAttributeDataColor(key, worstData, bestData));

					mAttributeTitle[n].text			= string.Format(TextDataManager.Instance.GetData(TextDefines.TEXT_COLORED_TEXT), titleColor, TextDataManager.Instance.GetData(Utility.GetSkinAttributeName((SkinAttribute)type)) + TextDataManager.Instance.GetData(TextDefines.TEXT_COLON));
					// The line reads "+value" in the quality colour followed by a grey
					// "(min-max)", for example "+12(5-20)".
					mAttributeData[n].text			= string.Format(TextDataManager.Instance.GetData(TextDefines.TEXT_COLORED_TEXT), titleColor, "+" + key.ToString(format)) + 
																string.Format(TextDataManager.Instance.GetData(TextDefines.TEXT_COLORED_TEXT),
																Utility.GetHexColor(new Color32(198, 199, 198, 255)),
																"(" + min.ToString(format) + "-" + max.ToString(format) + ")");

					// The value is a linear A + B * data; with A = 0, B = 10 and data 12 the
					// attribute adds 120 to the total.
					float keyValue					= ((float)Defines.CALCULATE_VALUE_COEF_A[type] + (float)Defines.CALCULATE_VALUE_COEF_B[type] * key);
					float worstValue				= ((float)Defines.CALCULATE_VALUE_COEF_A[type] + (float)Defines.CALCULATE_VALUE_COEF_B[type] * worstData);
					float bestValue					= ((float)Defines.CALCULATE_VALUE_COEF_A[type] + (float)Defines.CALCULATE_VALUE_COEF_B[type] * bestData);

					value							+= keyValue;
					worst							+= worstValue;
					best							+= bestValue;
				}
				else
				{
					mAttributeTitle[n].gameObject.SetActive(false);
				}
			}

			// The overall colour places the summed value between the summed worst and best values.
			Color color					= Utility.GetSkinAttributeDataColor(value, worst, best);
			mValueTitle.color			= color;
			mValue.text					= string.Format(TextDataManager.Instance.GetData(TextDefines.TEXT_COLORED_TEXT), Utility.GetHexColor(color), Utility.GetTenThousandText(value));
		}

		/// <summary>
		/// Returns true when no other skin in the depot has the same kind; the skin itself is
		/// skipped by reference, and an empty depot gives true.
		/// </summary>
		protected bool IsSkinNew(Skin skin)
		{
			List<Skin> skinList			= LocalPlayer.Instance.GetDepot().GetSkins();
			foreach (var item in skinList)
			{
				if (item != skin)
				{
					if (item.GetInstance().mStats.mKind == skin.GetInstance().mStats.mKind)
					{
						return false;
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Returns true only when every other depot skin of the same kind has a strictly lower
		/// GetValue; a tie returns false, and a skin with no same-kind peers returns true.
		/// </summary>
		protected bool IsSkinWealthUp(Skin skin)
		{
			List<Skin> skinList			= LocalPlayer.Instance.GetDepot().GetSkins();
			foreach (var item in skinList)
			{
				if (item != skin)
				{
					if (item.GetInstance().mStats.mKind == skin.GetInstance().mStats.mKind)
					{
						if (item.GetValue() >= skin.GetValue())
						{
							return false;
						}
					}
				}
			}
			return true;
		}
		
	}
}
