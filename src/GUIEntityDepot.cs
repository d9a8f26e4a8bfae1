/*
 * Hosts the depot window with three tabs and shows one content entity beneath it at a time:
 * character chips, badge chips or materials. Initialise wires each tab's click and hover handlers
 * and then selects the character chip tab. SetTab swaps the content by removing all three entity
 * types from GUISystem and adding the one for the new tab. RequestChipExchange is static, so chip
 * tiles can send the exchange message to the world server without holding a reference to this
 * window.
 */
using UnityEngine;
using UnityEngine.UI;

using BadgeKind = System.UInt32;
using MapCode = System.UInt32;

namespace CS
{
	public class GUIEntityDepot :
		GUIEntity,
		GUIEntity.IModal,
		GUIEntity.IPopup
	{
		/// <summary>
		/// Values index mTabs, mTabTitles and the path and text arrays in Initialise. Count sizes
		/// those arrays, and None means no tab is selected.
		/// </summary>
		public enum Tab
		{
			None = -1,
			CharacterChip = 0,
			BadgeChip = 1,
			Material = 2,
			Count
		}
		
		protected GameObject mWindow;
		protected Button[] mTabs = new Button[(int)Tab.Count];
		protected Text[] mTabTitles = new Text[(int)Tab.Count];
		/// <summary>
		/// Starts at None so the first SetTab call passes its change check.
		/// </summary>
		protected Tab mTab = Tab.None;
		
		public GUIEntityDepot()
		{
		}
		
		public override void Initialise()
		{
			mWindow = MonoBehaviour.Instantiate(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("Depot"));
			mWindow.transform.SetParent(GUISystem.Instance.GetGUIRoot().transform, false);
			// Entries must follow the Tab enum order because the loop indexes them by enum value.
			string[] tab_path = new string[3]{
				"Tab_CharacterChip",
				"Tab_BadgeChip",
				"Tab_Material"
			};
			uint[] tab_coding = new uint[3]{
				15291,
				15292,
				15293,
			};
			for (int i = 0; i < (int)Tab.Count; ++i)
			{
				// Copied into a per-iteration local so each listener keeps its own tab.
				Tab tb = (Tab)i;
				mTabs[i] = mWindow.transform.Find("TabGroup/" + tab_path[i]).GetComponent<Button>();
				mTabs[i].gameObject.AddComponent<ButtonSoundHandler>();
				mTabs[i].onClick.AddListener(() => { SetTab(tb); });
				mTabs[i].gameObject.AddComponent<PointerEnterHandler>().handler.AddListener((eventData) => { HandleTabPointerEnter(tb); });
				mTabs[i].gameObject.AddComponent<PointerExitHandler>().handler.AddListener((eventData) => { HandleTabPointerExit(tb); });
				mTabTitles[i] = mTabs[i].transform.Find("Text").GetComponent<Text>();
				mTabTitles[i].text = TextDataManager.Instance.GetData(tab_coding[i]);
			}
			SetTab(Tab.CharacterChip);
		}
		public override void Destroy()
		{
			// Removes the active content entity as well, so it does not outlive the window.
			ClearEntitiesReferenced();
			MonoBehaviour.Destroy(mWindow);
		}
		public override void Update(float deltaTime)
		{
		}
		
		public void SetTab(Tab tab)
		{
			// Selecting the current tab again does nothing, so the content entity is not rebuilt.
			if (mTab != tab)
			{
				mTab = tab;
				for (int i = 0; i < (int)Tab.Count; ++i)
				{
					SetTabHighlighting((Tab)i, i == (int)mTab);
				}
				
				// Removing all three types before adding one keeps at most one content entity
				// alive.
				ClearEntitiesReferenced();
				
				if (mTab == Tab.CharacterChip)
				{
					GUISystem.Instance.AddEntity<GUIEntityCharacterChip>();
				}
				else if (mTab == Tab.BadgeChip)
				{
					GUISystem.Instance.AddEntity<GUIEntityBadgeChip>();
				}
				else if (mTab == Tab.Material)
				{
					GUISystem.Instance.AddEntity<GUIEntityMaterial>();
				}
			}
		}
		
		protected void SetTabHighlighting(Tab tab, bool highlighting)
		{
			if (highlighting)
			{
				mTabs[(int)tab].image.sprite = AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<Sprite>("CS_UI_PlayerInfo_Button_Tab_Select");
				mTabTitles[(int)tab].color = new Color32(0x00, 0x00, 0x00, 0xCC);
			}
			else
			{
				mTabs[(int)tab].image.sprite = AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<Sprite>("CS_UI_PlayerInfo_Button_Tab_Normal");
				mTabTitles[(int)tab].color = Color.white;
			}
		}
		
		protected void ClearEntitiesReferenced()
		{
			GUISystem.Instance.RemoveEntity<GUIEntityCharacterChip>();
			GUISystem.Instance.RemoveEntity<GUIEntityBadgeChip>();
			GUISystem.Instance.RemoveEntity<GUIEntityMaterial>();
		}
		
		protected void HandleTabPointerEnter(Tab tab)
		{
			SetTabHighlighting(tab, true);
		}
		protected void HandleTabPointerExit(Tab tab)
		{
			// The selected tab keeps its highlight when the pointer leaves it.
			if (mTab != tab)
			{
				SetTabHighlighting(tab, false);
			}
		}
		
		/// <summary>
		/// The message holds the message ID followed by the chip's ID, and the header is updated
		/// after both pushes and before sending.
		/// </summary>
		public static void RequestChipExchange(uint chip)
		{
			NetPacket packet = new NetPacket();
			packet.Push((ushort)NetMessage.MSG_CHIP_EXCHANGE);
			packet.Push(chip);  // CHIP_UID
			packet.UpdateHeader();
			ServerProxyManager.Instance.GetWorldServerProxy().Send(packet.Base);
		}
	}
}
