/*
 * Shows the player's silver, gold and four material balances in a bar, with buttons that close the
 * bar or jump to the store's exchange or recharge tabs. Initialise binds one Text per currency
 * into mMoney, indexed by the CurrencyType value. Refresh rewrites every bound slot from the local
 * player, so callers run it again whenever balances change. Other windows can retitle the bar and
 * hide its money or material groups. Destroying the bar also removes the player info entity.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace CS
{
	public class GUIEntityMoneyBar : GUIEntity
	{
		public GUIEntityMoneyBar()
		{
		}

		public override void Initialise()
		{
			// Setup window
			mWindow = (GameObject)Object.Instantiate(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("MoneyBar"));
			mWindow.transform.SetParent(GUISystem.Instance.GetGUIRoot().transform, false);
			// Setup controls
			Button buttonClose = mWindow.transform.Find("ButtonClose").GetComponent<Button>();
			buttonClose.gameObject.AddComponent<ButtonSoundHandler>();
			buttonClose.onClick.AddListener(HandleButtonCloseClicked);

			Button buttonCurrencyExchange = mWindow.transform.Find("Money_0/ButtonCurrencyExchange").GetComponent<Button>();
			buttonCurrencyExchange.gameObject.AddComponent<ButtonSoundHandler>();
			buttonCurrencyExchange.onClick.AddListener(HandleButtonCurrencyExchangeClicked);

			Button buttonRecharge = mWindow.transform.Find("Money_Premium/ButtonRecharge").GetComponent<Button>();
			buttonRecharge.gameObject.AddComponent<ButtonSoundHandler>();
			buttonRecharge.onClick.AddListener(HandleButtonRechargeClicked);

			mGroupMaterial = mWindow.transform.Find("GroupMaterial") as RectTransform;
			mMoneyPremium = mWindow.transform.Find("Money_Premium/Text").GetComponent<Text>();
			// mMoney is indexed by the currency enum's integer value; slots with no Text stay null
			// and Refresh skips them. Gold is written separately into mMoneyPremium.
			mMoney[(int)CurrencyType.CRT_SILVER] = mWindow.transform.Find("Money_0/Text").GetComponent<Text>();
			// The material texts sit under GroupMaterial, so ShowMaterial can hide all four at
			// once.
			mMoney[(int)CurrencyType.CRT_MATERIAL_1] = mWindow.transform.Find("GroupMaterial/Money_1").Find("Text").GetComponent<Text>();
			mMoney[(int)CurrencyType.CRT_MATERIAL_2] = mWindow.transform.Find("GroupMaterial/Money_2").Find("Text").GetComponent<Text>();
			mMoney[(int)CurrencyType.CRT_MATERIAL_3] = mWindow.transform.Find("GroupMaterial/Money_3").Find("Text").GetComponent<Text>();
			mMoney[(int)CurrencyType.CRT_MATERIAL_4] = mWindow.transform.Find("GroupMaterial/Money_4").Find("Text").GetComponent<Text>();
			// Refresh display
			Refresh();
		}

		public override void Destroy()
		{
			Object.Destroy(mWindow);

			// Any GUIEntityPlayerInfo entity is removed together with the bar.
			GUISystem.Instance.RemoveEntity<GUIEntityPlayerInfo>();
		}

		public void SetTitleName(string name)
		{
			// Looks up the Title child on each call instead of caching it.
			mWindow.transform.Find("Title").GetComponent<Text>().text = name;
		}

		public void ShowMoney(bool visible)
		{
			// Toggles only the silver and gold groups; material visibility is set separately
			// through ShowMaterial.
			mWindow.transform.Find("Money_0").gameObject.SetActive(visible);
			mWindow.transform.Find("Money_Premium").gameObject.SetActive(visible);
		}

		public void ShowMaterial(bool visible)
		{
			mGroupMaterial.gameObject.SetActive(visible);
		}

		public void Refresh()
		{
			// Walks all 14 slots, so only currency values 0 to 13 can be displayed through this
			// array.
			for (int i = 0; i < mMoney.Length; ++i)
			{
				if (mMoney[i] != null)
					mMoney[i].text = LocalPlayer.Instance.GetMoney((CurrencyType)i).ToString("N0");
			}

			mMoneyPremium.text = LocalPlayer.Instance.GetMoney(CurrencyType.CRT_GOLD).ToString("N0");
		}


		protected void HandleButtonCloseClicked()
		{
			GUISystem.Instance.RemoveEntity<GUIEntityMoneyBar>();

			// If a leaderboard is open, closing leaves the system bar tab unchanged; otherwise the
			// bar returns to Home.
			if (GUISystem.Instance.GetEntity<GUIEntityLeaderboard>() == null)
			{
				GUIEntitySystemBar systemBar = GUISystem.Instance.GetEntity<GUIEntitySystemBar>();
				if (systemBar != null)
					systemBar.SetTab(GUIEntitySystemBar.Tab.Home);
			}
		}

		protected void HandleButtonRechargeClicked()
		{
			// Same routing as the mail window's recharge button: the external URL for the matching
			// publisher and channel, otherwise the store's recharge tab.
			if (Defines.PUBLISHER == Publisher.PUB_YQ_UNITED && Utility.IsChannel(LocalPlayer.Instance.GetCachedInfo().mLastLoginAccountChannel, Defines.CHANNEL_7k7k))
				Environment.Instance.OpenWindow(LocalPlayer.Instance.GenerateRechargeUrl());
			else
			{
				GUIEntitySystemBar systemBar = GUISystem.Instance.GetEntity<GUIEntitySystemBar>();
				if (systemBar != null)
					systemBar.SetTab(GUIEntitySystemBar.Tab.Recharge);

				GUIEntityStore store = GUISystem.Instance.GetEntity<GUIEntityStore>();
				if (store != null)
					store.SetTab(GUIEntityStore.Tab.Recharge);
			}
		}

		protected void HandleButtonCurrencyExchangeClicked()
		{
			GUIEntitySystemBar systemBar = GUISystem.Instance.GetEntity<GUIEntitySystemBar>();
			if (systemBar != null)
				systemBar.SetTab(GUIEntitySystemBar.Tab.Recharge);

			GUIEntityStore store = GUISystem.Instance.GetEntity<GUIEntityStore>();
			if (store != null)
				store.SetTab(GUIEntityStore.Tab.CurrencyExchange);
		}


		protected GameObject mWindow;
		protected Text mMoneyPremium;
		protected RectTransform mGroupMaterial;
		/// <summary>
		/// Sized to 14, so any CurrencyType value from 0 to 13 can serve as an index.
		/// </summary>
		protected Text[] mMoney = new Text[14];
	}
}
