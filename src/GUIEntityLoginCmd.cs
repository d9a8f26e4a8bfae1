/*
 * Command-line login screen. ReadArguments starts the 4399 SDK when the app is launched from
 * FunnyCore and quits otherwise. The SDK callback loads the returned argument string into
 * Environment, and RequestLogin reads the arguments for the given channel and forwards them to
 * GUIEntityLogin.RequestLogin. Initialise shows a title, a six-frame running animation and an
 * empty status text. Any missing required argument makes RequestLogin return without a message.
 */
using System;

using UnityEngine;
using UnityEngine.UI;

namespace CS
{
	/// <summary>
	/// Cmd登录界面
	/// </summary>
	public class GUIEntityLoginCmd : GUIEntityLogin
	{
		protected GameObject mWindow;
		protected Text mText;

		public GUIEntityLoginCmd()
			: base()
		{
		}

		public override void Initialise()
		{
			mWindow = GameObject.Instantiate(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("LoginCmd"));
			mWindow.transform.SetParent(GUISystem.Instance.GetGUIRoot().transform, false);

			// First sibling puts the window behind every other child of the GUI root, so message
			// boxes added later draw over it.
			mWindow.transform.SetAsFirstSibling();

			mWindow.transform.Find("Panel/Title").GetComponent<Text>().text = TextDataManager.Instance.GetData(10241u, true);

			{
				// Sprites CS_UI_Effect_Run_0 through CS_UI_Effect_Run_5 are loaded in index order.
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

		public void RequestLogin()
		{
			/**
			 * serverId  服ID
			 * time  UNIX时间戳
			 * username    用户标识
			 * channel     渠道标识
			 * fcm         防沉迷标识（1=成年，2=未成年，3=乖宝宝，4=可疑的乖宝宝）
			 * uid         4399ID
			 * token       token
			 */

			string serverId = Environment.Instance.GetArgument("serverId");
			// A missing or empty serverId falls back to "1", while a missing channel ends the
			// request silently.
			if (string.IsNullOrEmpty(serverId))
			{
				serverId = "1";
			}

			string channel = Environment.Instance.GetArgument("channel");
			if (string.IsNullOrEmpty(channel))
			{
				return;
			}

			// For 4399, username, time, fcm, uid and token are all required; the account name
			// joins the channel and the unescaped username through CHANNEL_ACCOUNT_FORMAT.
			if (Utility.IsChannel(channel, Defines.CHANNEL_4399))
			{
				string username = Environment.Instance.GetArgument("username");
				if (string.IsNullOrEmpty(username))
				{
					return;
				}
				else
				{
					username = WWW.UnEscapeURL(username);
				}

				string time = Environment.Instance.GetArgument("time");
				if (string.IsNullOrEmpty(time))
				{
					return;
				}

				string fcm = Environment.Instance.GetArgument("fcm");
				if (string.IsNullOrEmpty(fcm))
				{
					return;
				}

				string uid = Environment.Instance.GetArgument("uid");
				if (string.IsNullOrEmpty(uid))
				{
					return;
				}

				string token = Environment.Instance.GetArgument("token");
				if (string.IsNullOrEmpty(token))
				{
					return;
				}

				string name = string.Format(Defines.CHANNEL_ACCOUNT_FORMAT, Defines.CHANNEL_4399, username);

				string funnycoreTag = string.Empty;
				// When launched from FunnyCore, the SDK has already been initialised by
				// ReadArguments, so the MG login is set at once and the tag "FunnyCore" is sent.
				// Otherwise the SDK is initialised again and the MG login is set from its
				// callback, while the login request below goes out without waiting for that
				// callback.
				if (Defines.CHANNEL_4399_FUNNYCORE)
				{
					funnycoreTag = "FunnyCore";

					PC4399SDK.SetMGLogin(uid, username);
				}
				else
				{
					// 尝试重新初始化SDK
					PC4399SDK.InitSDK(
						Defines.APP_KEY_4399,
						Defines.UNION_ID_4399,

						(string res) => { PC4399InitCallback(uid, username); });
				}

				// Tags are username, uid and the FunnyCore tag; fcm goes in the identified slot,
				// openKey and pid are empty, and every VIP field is "0".
				GUIEntityLogin.RequestLogin(serverId, name, channel, new string[] { username, uid, funnycoreTag }, fcm, string.Empty, string.Empty,
					"0", "0", "0", "0",
					"0", "0", "0", "0",
					time, token);
			}
			else if (Utility.IsChannel(channel, Defines.CHANNEL_7k7k))
			{
				string uid = Environment.Instance.GetArgument("uid");
				if (string.IsNullOrEmpty(uid))
				{
					return;
				}
				else
				{
					uid = WWW.UnEscapeURL(uid);
				}

				string adult = Environment.Instance.GetArgument("adult");
				if (string.IsNullOrEmpty(adult))
				{
					return;
				}

				// adult "0" maps fcm to "0"; any other value, such as "1", maps it to "2".
				string fcm = (adult != "0") ? "2" : "0";

				string time = Environment.Instance.GetArgument("time");
				if (string.IsNullOrEmpty(time))
				{
					return;
				}

				// Exactly NUM_ACCOUNT_TAGS arguments, tag_0, tag_1 and so on, are required; the
				// first missing one aborts the login, and each one is URL-unescaped. The sign
				// argument is then sent in the token slot.
				string[] tags = new string[Defines.NUM_ACCOUNT_TAGS];
				for (int i = 0; i < tags.Length; i++)
				{
					tags[i] = Environment.Instance.GetArgument("tag_" + i);
					if (string.IsNullOrEmpty(tags[i]))
					{
						return;
					}
					else
					{
						tags[i] = WWW.UnEscapeURL(tags[i]);
					}
				}

				string sign = Environment.Instance.GetArgument("sign");
				if (string.IsNullOrEmpty(sign))
				{
					return;
				}

				string name = string.Format(Defines.CHANNEL_ACCOUNT_FORMAT, Defines.CHANNEL_7k7k, uid);

				GUIEntityLogin.RequestLogin(serverId, name, channel, tags, fcm, string.Empty, string.Empty,
					"0", "0", "0", "0",
					"0", "0", "0", "0",
					time, sign);
			}
			else if (Utility.IsChannel(channel, Defines.CHANNEL_MXD))
			{
				// MXD follows the same argument rules and fcm mapping as 7k7k, differing only in
				// the channel used to format the account name.
				string uid = Environment.Instance.GetArgument("uid");
				if (string.IsNullOrEmpty(uid))
				{
					return;
				}
				else
				{
					uid = WWW.UnEscapeURL(uid);
				}

				string adult = Environment.Instance.GetArgument("adult");
				if (string.IsNullOrEmpty(adult))
				{
					return;
				}

				string fcm = (adult != "0") ? "2" : "0";

				string time = Environment.Instance.GetArgument("time");
				if (string.IsNullOrEmpty(time))
				{
					return;
				}

				string[] tags = new string[Defines.NUM_ACCOUNT_TAGS];
				for (int i = 0; i < tags.Length; i++)
				{
					tags[i] = Environment.Instance.GetArgument("tag_" + i);
					if (string.IsNullOrEmpty(tags[i]))
					{
						return;
					}
					else
					{
						tags[i] = WWW.UnEscapeURL(tags[i]);
					}
				}

				string sign = Environment.Instance.GetArgument("sign");
				if (string.IsNullOrEmpty(sign))
				{
					return;
				}

				string name = string.Format(Defines.CHANNEL_ACCOUNT_FORMAT, Defines.CHANNEL_MXD, uid);

				GUIEntityLogin.RequestLogin(serverId, name, channel, tags, fcm, string.Empty, string.Empty,
					"0", "0", "0", "0",
					"0", "0", "0", "0",
					time, sign);
			}
		}

		public void ReadArguments()
		{
			// 读取命令行参数
			if (PC4399SDK.IsStartFromFunnyCore())
			{
				// The flag set here makes RequestLogin take the FunnyCore branch once the SDK
				// callback delivers the arguments.
				Defines.CHANNEL_4399_FUNNYCORE = true;

				// 注意命令行参数的读取及处理
				PC4399SDK.InitSDK(
					Defines.APP_KEY_4399,
					Defines.UNION_ID_4399,

					PC4399InitCallback);
			}
			else
			{
				// Unknown startup options
				Application.Instance.Quit();
			}
		}

		protected void PC4399InitCallback(string res)
		{
			string strArguments = (string)res;
			// The 4399 channel is appended only to a non-empty argument string, so RequestLogin
			// picks the 4399 branch. An empty string leaves no arguments and shows the
			// invalid-arguments message.
			if (!string.IsNullOrEmpty(strArguments))
			{
				strArguments = strArguments + "&channel=" + Defines.CHANNEL_4399;
			}

			Environment.Instance.SetArguments(strArguments);
			if (Environment.Instance.GetNumArguments() > 0)
			{
				// 登录
				RequestLogin();
			}
			else
			{
				HandleInvalidArguments();
			}
		}

		/// <summary>
		/// Overload used by the SDK re-initialisation inside RequestLogin; it ignores the SDK
		/// result and only registers the MG login.
		/// </summary>
		protected void PC4399InitCallback(string uid, string username)
		{
			PC4399SDK.SetMGLogin(uid, username);
		}
	}
}
