/*
 * Base login screen that turns login-server and world-server results into message boxes. Its
 * static RequestLogin checks the server id, records the account in the local player's cache,
 * connects to the login server and sends the account authentication packet. Subclasses gather the
 * credentials and call RequestLogin. Each failure path reports through whatever GUIEntityLogin the
 * GUI system returns, then stops.
 */
using System;
using System.IO;

using UnityEngine;
using UnityEngine.UI;

namespace CS
{
	/// <summary>
	/// 登录界面
	/// </summary>
	public class GUIEntityLogin : GUIEntity
	{
		public GUIEntityLogin()
			: base()
		{
		}

		public virtual void HandleLoginServerInvalid()
		{
			MessageboxManager.Instance.Show(TextDataManager.Instance.GetData(10129u, true), Messagebox.Buttons.None);
		}

		public virtual void HandleLoginServerConnectFailed(string ip, int port)
		{
			MessageboxManager.Instance.Show(string.Format(TextDataManager.Instance.GetData(10102u, true), ip + ", " + port), Messagebox.Buttons.None);
		}

		public virtual void HandleLoginSuccess()
		{
		}

		/// <summary>
		/// For the banned and anti-addiction codes, the reader must be positioned at an Int64,
		/// which is formatted through Utility.GetTimeString and shown with an OK button; every
		/// other code shows its name with no buttons.
		/// </summary>
		public virtual void HandleLoginFailed(NetErrorCode res, BinaryReader br)
		{
			if (res == NetErrorCode.ERR_ACCOUNT_AUTH_ACCOUNT_BANNED)
			{
				long value = br.ReadInt64();

				MessageboxManager.Instance.Show(string.Format(TextDataManager.Instance.GetData(15188u, true), Utility.GetTimeString(value)), Messagebox.Buttons.OK);
			}
			else if (res == NetErrorCode.ERR_ACCOUNT_AUTH_ANTI_ADDICTION)
			{
				long value = br.ReadInt64();

				MessageboxManager.Instance.Show(string.Format(TextDataManager.Instance.GetData(15086u, true), Utility.GetTimeString(value)), Messagebox.Buttons.OK);
			}
			else
			{
				MessageboxManager.Instance.Show(string.Format(TextDataManager.Instance.GetData(10103u, true), res.ToString()), Messagebox.Buttons.None);
			}
		}

		public virtual void HandleWorldServerConnectFailed(string ip, int port)
		{
			MessageboxManager.Instance.Show(string.Format(TextDataManager.Instance.GetData(10104u, true), ip + ", " + port), Messagebox.Buttons.None);
		}

		public virtual void HandleWorldLoginSuccess()
		{
		}

		public virtual void HandleWorldLoginFailed(NetErrorCode res)
		{
			MessageboxManager.Instance.Show(string.Format(TextDataManager.Instance.GetData(10105u, true), res.ToString()), Messagebox.Buttons.None);
		}

		public static void RequestLogin(string serverId, string name, string channel, string[] tags, string identified, string openKey, string pid,
			string isBlueVip, string isBlueYearVip, string blueVipLevel, string isSuperBlueVip,
			string isYellowVip, string isYellowYearVip, string yellowVipLevel, string isSuperYellowVip,
			string time, string token)
		{
			ushort serverIdNumber;
			// The id must fit an unsigned 16-bit value: "12" passes, while "70000", "-1" or "abc"
			// fail and show the invalid-server message.
			if (!ushort.TryParse(serverId, out serverIdNumber))
			{
				GUIEntityLogin login = GUISystem.Instance.GetEntity<GUIEntityLogin>();
				if (login != null)
				{
					login.HandleLoginServerInvalid();
				}

				return;
			}

			// The login server address always comes from server data entry 1, whatever serverId
			// was given.
			ServerData loginServer = ServerDataManager.Instance.GetData(1);
			if (loginServer == null)
			{
				GUIEntityLogin login = GUISystem.Instance.GetEntity<GUIEntityLogin>();
				if (login != null)
				{
					login.HandleLoginServerInvalid();
				}

				return;
			}

			// 登录服ID
			LocalPlayer.Instance.GetCachedInfo().mLastLoginServer = serverIdNumber;

			// 上次登录账号
			LocalPlayer.Instance.GetCachedInfo().mLastLoginAccount = name;

			// 账号渠道类型
			LocalPlayer.Instance.GetCachedInfo().mLastLoginAccountChannel = channel;

			// 账号标签
			LocalPlayer.Instance.GetCachedInfo().mLastLoginAccountTags = tags;

			// The cached account fields above are written before connecting, so they stay set even
			// when the connection or the login later fails.
			if (!ServerProxyManager.Instance.ConnectToLoginServer(loginServer.mIP, loginServer.mPort))
			{
				GUIEntityLogin login = GUISystem.Instance.GetEntity<GUIEntityLogin>();
				if (login != null)
				{
					login.HandleLoginServerConnectFailed(loginServer.mIP, loginServer.mPort);
				}

				return;
			}

			// Fields are pushed in a fixed order; the tag count is not written, so every value
			// after the tags shifts with the length of the array.
			NetPacket base_packet = new NetPacket();
			base_packet.Push((UInt16)NetMessage.MSG_ACCOUNT_AUTH);
			base_packet.Push(Defines.VERSION_SERVER);
			base_packet.Push(name);
			base_packet.Push(channel);
			foreach (string tag in tags)
			{
				base_packet.Push(tag);
			}
			base_packet.Push(identified);
			base_packet.Push(openKey);
			base_packet.Push(pid);
			base_packet.Push(isBlueVip);
			base_packet.Push(isBlueYearVip);
			base_packet.Push(blueVipLevel);
			base_packet.Push(isSuperBlueVip);
			base_packet.Push(isYellowVip);
			base_packet.Push(isYellowYearVip);
			base_packet.Push(yellowVipLevel);
			base_packet.Push(isSuperYellowVip);
			base_packet.Push(time);
			base_packet.Push(token);
			base_packet.UpdateHeader();
			ServerProxyManager.Instance.GetLoginServerProxy().Send(base_packet.Base);
		}
	}
}
