/*
 * Shows the local player's party as UI windows: one window with a leave button for the local
 * player, and one window per other member with name, status and a kick button. Refresh(true)
 * destroys every window and rebuilds them from LocalPlayer's party. Refresh(false) only updates
 * the teammate windows already built. Each item owns its prefab instance under the GUI root and
 * destroys it in Destroy.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace CS {
	public class GUIEntityParty : GUIEntity {
		/// <summary>
		/// Setup must run before SetLocation or Destroy, since both use the mWindow that Setup
		/// creates.
		/// </summary>
		public class ItemLocal {
			protected GameObject mWindow;
			protected Button mButtonQuit;

			public ItemLocal() {
			}

			public void Setup() {
				// instantiate window
				GameObject prefab = AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("PartyLocal");
				mWindow = Object.Instantiate<GameObject>(prefab);
				mWindow.transform.SetParent(GUISystem.Instance.GetGUIRoot().transform, false);
				// As the first child of the GUI root, Unity UI draws this window before, and so
				// beneath, every later sibling.
				mWindow.transform.SetAsFirstSibling();

				// setup button
				mButtonQuit = mWindow.transform.Find("Button").GetComponent<Button>();
				Utility.AssembleStandardButton(mButtonQuit, TextDataManager.Instance.GetData(10220, true));
				mButtonQuit.onClick.AddListener(HandleButtonQuitClicked);
			}

			public void Destroy() {
				Object.Destroy(mWindow);
			}

			public void SetLocation(Vector2 location) {
				(mWindow.transform as RectTransform).anchoredPosition = location;
			}

			/// <summary>
			/// The leave request carries only the message id. Every Push comes before UpdateHeader,
			/// an order to keep if fields are added.
			/// </summary>
			protected void HandleButtonQuitClicked() {
				NetPacket packet = new NetPacket();
				packet.Push((ushort)NetMessage.MSG_PARTY_LEAVE);
				packet.UpdateHeader();

				ServerProxyManager.Instance.GetWorldServerProxy().Send(packet.Base);
			}
		}

		public class ItemMember {
			protected GameObject mWindow;
			protected Text mName;
			protected Text mStatus;
			protected Button mButtonKick;

			protected PartyMember mMember;

			public ItemMember() {
			}

			/// <summary>
			/// The member is stored so that Refresh and the kick handler can read its GUID and
			/// stats later.
			/// </summary>
			public void Setup(PartyMember member) {
				mMember = member;

				// instantiate window
				GameObject prefab = AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("PartyMember");
				mWindow = Object.Instantiate<GameObject>(prefab);
				mWindow.transform.SetParent(GUISystem.Instance.GetGUIRoot().transform, false);
				mWindow.transform.SetAsFirstSibling();

				mName = mWindow.transform.Find("Name").GetComponent<Text>();
				mStatus = mWindow.transform.Find("Status").GetComponent<Text>();
				mButtonKick = mWindow.transform.Find("Button").GetComponent<Button>();
				Utility.AssembleStandardButton(mButtonKick, TextDataManager.Instance.GetData(10221, true));
				mButtonKick.onClick.AddListener(HandleButtonKickClicked);
			}

			public void Destroy() {
				Object.Destroy(mWindow);
			}

			/// <summary>
			/// Rebuilds the name and status from current party data. The leader's name gets text
			/// 10222 appended. The kick button is shown only while the local player, matched by
			/// GetDUID().GetSub(), is the leader.
			/// </summary>
			public void Refresh() {
				Party party = LocalPlayer.Instance.GetParty();
				string name = mMember.GetStats().mName;
				if (party.IsLeader(mMember.GetGUID()))
					name += TextDataManager.Instance.GetData(10222, true);
				mName.text = name;

				// status
				PartyMemberStatus status = mMember.GetStatus();
				// A leader who is not ready is shown as ready, so the leader's row never displays
				// the unready status.
				if (status == PartyMemberStatus.PMS_UNREADY && party.IsLeader(mMember.GetGUID()))
					status = PartyMemberStatus.PMS_READY;
				mStatus.color = Utility.GetPartyMemberStatusColor(status);
				mStatus.text = TextDataManager.Instance.GetData(Utility.GetPartyMemberStatusName(status), true);

				// kick button
				mButtonKick.gameObject.SetActive(party.IsLeader(LocalPlayer.Instance.GetDUID().GetSub()));
			}

			public void SetLocation(Vector2 location) {
				(mWindow.transform as RectTransform).anchoredPosition = location;
			}

			/// <summary>
			/// The kick packet is the message id followed by this row's member GUID, in that order.
			/// </summary>
			protected void HandleButtonKickClicked() {
				NetPacket packet = new NetPacket();
				packet.Push((ushort)NetMessage.MSG_PARTY_KICK);
				packet.Push(mMember.GetGUID());
				packet.UpdateHeader();

				ServerProxyManager.Instance.GetWorldServerProxy().Send(packet.Base);
			}
		}

		protected ItemLocal mItemLocal;
		/// <summary>
		/// An item's index in this list is also the index of its position in ItemMemberLocations.
		/// </summary>
		protected List<ItemMember> mItemTeammates = new List<ItemMember>();

		public GUIEntityParty() {}

		public override void Initialise() {
			this.Refresh(true);
		}

		public override void Destroy() {
			this.DestroyItems();
		}

		public override void Update(float deltaTime) {}

		/// <summary>
		/// Destroying first means no old window survives a rebuild. An empty party leaves no
		/// windows. Either way, each teammate item is then refreshed.
		/// </summary>
		public void Refresh(bool rebuild) {
			if (rebuild) {
				this.DestroyItems();

				Party party = LocalPlayer.Instance.GetParty();
				if (!party.IsEmpty()) {
					// create local item
					this.mItemLocal = new ItemLocal();
					this.mItemLocal.Setup();
					this.mItemLocal.SetLocation(ItemLocalLocation);

					// create teammate items
					foreach (KeyValuePair<uint, PartyMember> pair in party.GetMembers()) {
						if (pair.Value.GetGUID() != LocalPlayer.Instance.GetDUID().GetSub()) {
							ItemMember item = new ItemMember();
							item.Setup(pair.Value);
							// The slot is the count before Add, so the first teammate gets
							// ItemMemberLocations[0], the second gets [1], and so on.
							item.SetLocation(ItemMemberLocations[this.mItemTeammates.Count]);
							this.mItemTeammates.Add(item);
						}
					}
				}
			}
			foreach (ItemMember item in this.mItemTeammates)
				item.Refresh();
		}

		protected void DestroyItems() {
			// destroy local player
			if (this.mItemLocal != null) {
				this.mItemLocal.Destroy();
				// Nulling the field makes a later DestroyItems call skip the window that was
				// already destroyed.
				this.mItemLocal = null;
			}

			// destroy teammates
			foreach (ItemMember item in this.mItemTeammates)
				item.Destroy();
			this.mItemTeammates.Clear();
		}

		public static Vector2 ItemLocalLocation = new Vector2(826, 98);
		public static Vector2[] ItemMemberLocations = {
			new Vector2(1267, -149),
			new Vector2(269, -175),
			new Vector2(586, -171),
		};
	}
}
