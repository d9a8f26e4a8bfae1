/*
 * Handles TCP replies from the login server; only account-auth replies are acted on, and other
 * message ids are ignored. A successful auth tells the login UI, reads the world server address,
 * connects to it and sends a player-login packet with the uid and index. A failed connect is
 * reported to the login UI instead. After a success the login connection is closed either way,
 * while a failed auth leaves it open and passes the error and the rest of the reader to the login
 * UI.
 */
using System.IO;
using System.Text;

namespace CS
{
	public class LoginServerProxy : TcpServerProxy
	{
		public LoginServerProxy() : base()
		{
		}

		protected override void OnReceive(byte[] packet)
		{
			base.OnReceive(packet);

			MemoryStream ms = new MemoryStream(packet);
			BinaryReader br = new BinaryReader(ms);

			ushort len = br.ReadUInt16();
			ushort msg = br.ReadUInt16();
			NetMessage message = (NetMessage)msg;
			switch (message)
			{
				case NetMessage.MSG_ACCOUNT_AUTH:
					HandleLogin(br);
					break;
			}

			br.Close();
			ms.Close();
		}

		protected void HandleLogin(BinaryReader br)
		{
			NetErrorCode err = (NetErrorCode)br.ReadUInt16();

			if (err == NetErrorCode.ERR_NULL)
			{
				GUIEntityLogin login = GUISystem.Instance.GetEntity<GUIEntityLogin>();
				if (login != null)
				{
					login.HandleLoginSuccess();
				}

				// These follow the error code only on success: uid, index, a 16-bit byte count,
				// that many ASCII bytes of host, then a 32-bit port.
				uint uid = br.ReadUInt32();
				uint idx = br.ReadUInt32();
				ushort ipLen = br.ReadUInt16();
				string ipStr = Encoding.ASCII.GetString(br.ReadBytes(ipLen));
				int port = (int)br.ReadUInt32();

				if (ServerProxyManager.Instance.ConnectToWorldServer(ipStr, port))
				{
					// The reset runs before the uid is stored as the DUID sub part, which
					// BattleUdpPacket later writes into each UDP header.
					LocalPlayer.Instance.Reset();
					LocalPlayer.Instance.GetDUID().SetSub(uid);

					NetPacket send = new NetPacket();
					send.Push((ushort)NetMessage.MSG_PLAYER_LOGIN);
					send.Push(uid);
					send.Push(idx);
					// Runs after the last Push, once the body is complete.
					send.UpdateHeader();
					ServerProxyManager.Instance.GetWorldServerProxy().Send(send.Base);
				}
				else
				{
					GUIEntityLogin then = GUISystem.Instance.GetEntity<GUIEntityLogin>();
					if (then != null)
					{
						then.HandleWorldServerConnectFailed(ipStr, port);
					}
				}

				ServerProxyManager.Instance.DisconnectWithLoginServer();
			}
			else
			{
				GUIEntityLogin that = GUISystem.Instance.GetEntity<GUIEntityLogin>();
				if (that != null)
				{
					that.HandleLoginFailed(err, br);
				}
			}
		}
	}
}
