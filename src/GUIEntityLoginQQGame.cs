/*
 * QQ platform login screen. RequestQQProfile logs in to the QQ API with the ID and Key arguments
 * and asks for the user's profile. HandleQQProfile turns a successful JSON reply into a
 * GUIEntityLogin.RequestLogin call and retries failed replies up to the RetryTimes limit. The PID
 * argument chooses between the QQ game hall and Qzone through the shared Defines.CHANNEL_QQ_QZONE
 * flag, which HandleQQProfile reads later.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using MiniJSON;

namespace CS
{
	/// <summary>
	/// QQGame登录界面
	/// </summary>
	public class GUIEntityLoginQQGame : GUIEntityLogin
	{
		protected GameObject mWindow;
		protected Text mText;

		/// <summary>
		/// Count of failed profile replies seen so far; it is never reset, so the limit covers the
		/// lifetime of this screen.
		/// </summary>
		protected int mRetryTimes;

		public GUIEntityLoginQQGame()
			: base()
		{
		}

		public override void Initialise()
		{
			mWindow = GameObject.Instantiate(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("LoginQQGame"));
			mWindow.transform.SetParent(GUISystem.Instance.GetGUIRoot().transform, false);

			mWindow.transform.SetAsFirstSibling();

			mWindow.transform.Find("Panel/Title").GetComponent<Text>().text = TextDataManager.Instance.GetData(10241u, true);

			{
				Sprite[] framesLoading = new Sprite[6];
				for (int i = 0; i < framesLoading.Length; i++)
				{
					framesLoading[i] = AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<Sprite>("CS_UI_Effect_Run_" + i);
				}

				FrameAnimator animatorLoading = mWindow.transform.Find("Panel").gameObject.AddComponent<FrameAnimator>();
				animatorLoading.Setup(framesLoading, 0.0667f, true);

				animatorLoading.SetPlaying(true);
			}

			mText = mWindow.transform.Find("Panel/Text").GetComponent<Text>();
			mText.text = string.Empty;
		}

		public override void Destroy()
		{
			GameObject.Destroy(mWindow);
		}

		public void HandleInvalidArguments()
		{
			MessageboxManager.Instance.Show(TextDataManager.Instance.GetData(10130u, true), Messagebox.Buttons.None);
		}

		public void RequestQQProfile()
		{
			// 建立QQ平台接口

			string uid = Environment.Instance.GetArgument("ID");
			// Without ID or Key nothing is requested and no message is shown.
			if (string.IsNullOrEmpty(uid))
			{
				return;
			}

			string tokenKey = Environment.Instance.GetArgument("Key");
			if (string.IsNullOrEmpty(tokenKey))
			{
				return;
			}

			QQ.Instance.Login(uid, tokenKey);

			// 读取QQ相关参数

			// pid 有两种值，一种为QQ游戏大厅用户使用的为“QQGameAndroid”，一种为QQ空间用户使用的为“Qzone”。按此区分。
			string pid = Environment.Instance.GetArgument("PID");
			if (!string.IsNullOrEmpty(pid))
			{
				QQ.Instance.GetAPI().SetPID(pid);

				// A PID equal to CHANNEL_QQ_QZONE_PID, ignoring case, switches to Qzone; this
				// method only sets the flag and never clears it.
				if (string.Compare(pid, Defines.CHANNEL_QQ_QZONE_PID, /*ignoreCase = */true) == 0)
				{
					Defines.CHANNEL_QQ_QZONE = true;
				}
			}

			// 请求服务器的QQ档案数据
			QQ.Instance.GetAPI().RequestProfile();
			mText.text = TextDataManager.Instance.GetData(10131u, true);
		}

		public void HandleQQProfile(QQGameOpenAPI.Result result)
		{
			bool successful = false;

			if (!result.www.isNetworkError)
			{
				// Success needs no network error, a JSON object with a "ret" key, and ret equal to
				// "0"; anything else counts as a failure.
				Dictionary<string, object> dict = Json.Deserialize(result.www.downloadHandler.text) as Dictionary<string, object>;
				if (dict != null && dict.ContainsKey("ret"))
				{
					string res = dict["ret"].ToString();
					if (string.Compare(res, "0", true) == 0)
					{
						string serverId = Environment.Instance.GetArgument("serverId");
						if (string.IsNullOrEmpty(serverId))
						{
							serverId = "1";
						}

						string uid = Environment.Instance.GetArgument("ID");
						// Once ret is "0", the fcm key and the VIP keys for the channel are read
						// without checks, so the reply must contain them.
						string fcm = dict["fcm"].ToString();
						string tokenKey = Environment.Instance.GetArgument("Key");
						string pid = Environment.Instance.GetArgument("PID");

						string channel = string.Empty;
						string blueVip = "0";
						string blueYearVip = "0";
						string blueLevel = "0";
						string blueSuperVip = "0";
						string yellowVip = "0";
						string yellowYearVip = "0";
						string yellowLevel = "0";
						string yellowHighVip = "0";

						if (!Defines.CHANNEL_QQ_QZONE)
						{
							channel = Defines.CHANNEL_QQGAME;

							// Blue flags become "1" unless the value is "false" in any case, so
							// "True" gives "1"; the level is copied as is.
							blueVip = (string.Compare(dict["is_blue_vip"].ToString(), "false", true) != 0) ? "1" : "0";
							blueYearVip = (string.Compare(dict["is_blue_year_vip"].ToString(), "false", true) != 0) ? "1" : "0";
							blueLevel = dict["blue_vip_level"].ToString();
							blueSuperVip = (string.Compare(dict["is_super_blue_vip"].ToString(), "false", true) != 0) ? "1" : "0";
						}
						else
						{
							channel = Defines.CHANNEL_QZONE;

							// Yellow flags are compared with "0" instead, so "0" gives "0" and "1"
							// gives "1".
							yellowVip = (string.Compare(dict["is_yellow_vip"].ToString(), "0", true) != 0) ? "1" : "0";
							yellowYearVip = (string.Compare(dict["is_yellow_year_vip"].ToString(), "0", true) != 0) ? "1" : "0";
							yellowLevel = dict["yellow_vip_level"].ToString();
							yellowHighVip = (string.Compare(dict["is_yellow_high_vip"].ToString(), "0", true) != 0) ? "1" : "0";
						}

						mText.text = TextDataManager.Instance.GetData(10132u, true);

						// The QQ ID is used as the account name without CHANNEL_ACCOUNT_FORMAT,
						// three empty tags are sent, and time and token are empty.
						GUIEntityLogin.RequestLogin(serverId, uid, channel, new string[] { string.Empty, string.Empty, string.Empty }, fcm, tokenKey, pid,
							blueVip, blueYearVip, blueLevel, blueSuperVip,
							yellowVip, yellowYearVip, yellowLevel, yellowHighVip,
							string.Empty, string.Empty);

						successful = true;
					}
				}
			}

			if (!successful)
			{
				Debug.Log(string.Format("Request QQ profile failed({0} times).", mRetryTimes));

				if (!RetryRequestQQProfile())
				{
					mText.text = TextDataManager.Instance.GetData(10133u, true);
				}
			}
		}

		protected bool RetryRequestQQProfile()
		{
			++mRetryTimes;

			// With the default RetryTimes of 1, the first failure raises the count to 1 and no
			// retry follows. With 3, two retries follow, so RetryTimes is the total number of
			// profile requests.
			if (mRetryTimes < RetryTimes)
			{
				// 请求服务器的QQ档案数据
				QQ.Instance.GetAPI().RequestProfile();

				return true;
			}

			return false;
		}

		public static int RetryTimes = 1;
	}
}
