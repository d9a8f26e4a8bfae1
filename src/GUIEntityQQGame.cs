/*
 * Builds a reward window with two rows, beginner and daily, each showing a fixed money reward and
 * a receive button. Initialise fills the texts, wires the close and receive buttons, then calls
 * Refresh. Refresh hides each receive button once LocalPlayer reports that reward as received. A
 * receive click checks LocalPlayer's receivable flag. If the flag is false it shows a message box;
 * otherwise it sends a request packet holding only the message id to the world server. Unlike the
 * four-row window, both amounts are constants and nothing depends on a level.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CS {
	public class GUIEntityQQGame : GUIEntity {
		protected GameObject mWindow;

		protected Transform mItemBeginner;
		protected RewardItem mItemBeginnerReward;
		protected Button mItemBeginnerButtonReceive;

		protected Transform mItemDaily;
		protected RewardItem mItemDailyReward;
		protected Button mItemDailyButtonReceive;

		public GUIEntityQQGame() {}

		/// <summary>
		/// Refresh and the click handlers use the fields set here, so this must run first.
		/// </summary>
		public override void Initialise() {
			// instantiate window
			GameObject prefab = AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("QQGame");
			this.mWindow = UnityEngine.Object.Instantiate<GameObject>(prefab);
			this.mWindow.transform.SetParent(GUISystem.Instance.GetGUIRoot().transform, false);

			// register common events
			Button buttonClose = this.mWindow.transform.Find("Panel/ButtonClose").GetComponent<Button>();
			buttonClose.onClick.AddListener(this.HandleButtonCloseClicked);

			// title
			this.mWindow.transform.Find("Panel/TitleBG/Title").GetComponent<Text>().text = TextDataManager.Instance.GetData(10137);
			this.mWindow.transform.Find("Panel/DescBG/Text").GetComponent<Text>().text = TextDataManager.Instance.GetData(10138);

			// beginner privilege
			this.mItemBeginner = this.mWindow.transform.Find("Panel/ItemBeginner");
			this.mItemBeginner.Find("Title").GetComponent<Text>().text = TextDataManager.Instance.GetData(10139);
			this.mItemBeginner.Find("ReceivedBG/Text").GetComponent<Text>().text = TextDataManager.Instance.GetData(TextDefines.TEXT_RECEIVED);
			this.mItemBeginnerReward = new RewardItem();
			// The reward widget sits at anchored offset (265, -10) within its row.
			this.mItemBeginnerReward.Setup(this.mItemBeginner, new Vector2(265, -10), "RewardItem");
			this.mItemBeginnerReward.SetReward(RewardType.RT_MOENY, 0, (uint)Defines.QQ_GAME_REWARD_BEGINNER);
			this.mItemBeginnerButtonReceive = this.mItemBeginner.Find("ButtonReceive").GetComponent<Button>();
			this.mItemBeginnerButtonReceive.onClick.AddListener(this.HandleButtonBeginnerReceiveClicked);
			this.mItemBeginnerButtonReceive.transform.Find("Text").GetComponent<Text>().text = TextDataManager.Instance.GetData(TextDefines.TEXT_RECEIVE);

			// daily privilege
			this.mItemDaily = this.mWindow.transform.Find("Panel/ItemDaily");
			this.mItemDaily.Find("Title").GetComponent<Text>().text = TextDataManager.Instance.GetData(10140);
			this.mItemDaily.Find("ReceivedBG/Text").GetComponent<Text>().text = TextDataManager.Instance.GetData(TextDefines.TEXT_RECEIVED);
			this.mItemDailyReward = new RewardItem();
			this.mItemDailyReward.Setup(this.mItemDaily, new Vector2(265, -10), "RewardItem");
			// The daily amount is fixed here and is not changed by Refresh.
			this.mItemDailyReward.SetReward(RewardType.RT_MOENY, 0, (uint)Defines.QQ_GAME_REWARD_DAILY);
			this.mItemDailyButtonReceive = this.mItemDaily.Find("ButtonReceive").GetComponent<Button>();
			this.mItemDailyButtonReceive.onClick.AddListener(this.HandleButtonDailyReceiveClicked);
			this.mItemDailyButtonReceive.transform.Find("Text").GetComponent<Text>().text = TextDataManager.Instance.GetData(TextDefines.TEXT_RECEIVE);

			// Calling Refresh last makes the button visibility correct when the window first
			// appears.
			this.Refresh();
		}

		public override void Destroy() {
			UnityEngine.Object.Destroy(this.mWindow);
		}

		public override void Update(float deltaTime) {
		}

		/// <summary>
		/// Only button visibility changes here. A hidden receive button blocks repeat claims from
		/// this window.
		/// </summary>
		public void Refresh() {
			// refresh beginner privilege
			this.mItemBeginnerButtonReceive.gameObject.SetActive(!LocalPlayer.Instance.IsQQGameRewardBeginnerReceived());

			// refresh daily privilege
			this.mItemDailyButtonReceive.gameObject.SetActive(!LocalPlayer.Instance.IsQQGameRewardDailyReceived());
		}

		protected void HandleButtonCloseClicked() {
			// Removal goes through GUISystem; the window is destroyed in Destroy.
			GUISystem.Instance.RemoveEntity<GUIEntityQQGame>();
		}

		/// <summary>
		/// A reward that is not receivable shows message 10160 with no buttons and sends nothing.
		/// The daily handler works the same way with its own flag.
		/// </summary>
		protected void HandleButtonBeginnerReceiveClicked() {
			if (!LocalPlayer.Instance.IsQQGameRewardBeginnerReceivable())
				MessageboxManager.Instance.Show(TextDataManager.Instance.GetData(10160), Messagebox.Buttons.None);
			else
				RequestReceiveBeginnerReward();
		}

		protected void HandleButtonDailyReceiveClicked() {
			if (!LocalPlayer.Instance.IsQQGameRewardDailyReceivable())
				MessageboxManager.Instance.Show(TextDataManager.Instance.GetData(10160), Messagebox.Buttons.None);
			else
				RequestReceiveDailyReward();
		}

		/// <summary>
		/// These requests are static, so they can be sent without this window. Each packet pushes
		/// its message id before UpdateHeader.
		/// </summary>
		public static void RequestReceiveBeginnerReward() {
			NetPacket packet = new NetPacket();
			packet.Push((ushort)NetMessage.MSG_QQ_GAME_REWARD_BEGINNER_RECEIVE);
			packet.UpdateHeader();

			ServerProxyManager.Instance.GetWorldServerProxy().Send(packet.Base);
		}

		public static void RequestReceiveDailyReward() {
			NetPacket packet = new NetPacket();
			packet.Push((ushort)NetMessage.MSG_QQ_GAME_REWARD_DAILY_RECEIVE);
			packet.UpdateHeader();

			ServerProxyManager.Instance.GetWorldServerProxy().Send(packet.Base);
		}
	}
}
