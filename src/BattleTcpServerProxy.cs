/*
 * Handles the TCP link to the battle server. Each packet starts with a 16-bit length and a 16-bit
 * message id, read little-endian by BinaryReader. Join-battle replies are handled here, and every
 * other message goes to the Battle of the current battle stage. A successful join stores the UDP
 * port and token on LocalPlayer, switches to the battle stage, enables ping and stops the world
 * server's timeout check; a failed join goes to the hall UI. A disconnect before the battle ends
 * drops every server link and returns to login.
 */
using System.IO;

namespace CS
{
	public class BattleTcpServerProxy : TcpServerProxy
	{
		public BattleTcpServerProxy() : base()
		{
		}

		protected override void OnDisconnect()
		{
			base.OnDisconnect();

			// 战场资源加载完成后，还没有进入战场，就断开连接了
			StageBattle stage = StageManager.Instance.GetCurrentStage() as StageBattle;
			if (stage != null)
            {
				Battle battle = stage.GetBattle();
				// A disconnect once the battle reaches ENDED is left alone.
				if(battle != null && battle.GetState() < Battle.State.ENDED)
                {
					// Every server link is dropped, the login stage is set, and a message box with
					// no buttons is shown.
					ServerProxyManager.Instance.DisconnectAll();
					StageManager.Instance.SetCurrentStage<StageLogin>();
					MessageboxManager.Instance.Show(TextDataManager.Instance.GetData(10107), Messagebox.Buttons.None);
				}
			}
		}

		protected override void OnReceive(byte[] packet)
		{
			base.OnReceive(packet);

			MemoryStream ms = new MemoryStream(packet);
			BinaryReader br = new BinaryReader(ms);

			// The length is read only to step past it; dispatch uses the message id that follows.
			ushort len = br.ReadUInt16();
			ushort msg = br.ReadUInt16();
			NetMessage message = (NetMessage)msg;
			switch (message)
			{
				case NetMessage.MSG_JOIN_BATTLE:
					HandleJoinBattle(br);
					break;
				default:
					// Any other message reaches the battle only while the current stage is a
					// StageBattle; otherwise the packet is read no further.
					StageBattle battle = StageManager.Instance.GetCurrentStage() as StageBattle;
					if (battle != null)
					{
						battle.GetBattle().HandleMessages((NetMessage)msg, br);
					}
					break;
			}

			br.Close();
			ms.Close();
		}

		protected void HandleJoinBattle(BinaryReader br)
		{
			// Reply layout: 16-bit error code; on success, a 32-bit UDP port, a 32-bit session id,
			// then the fields BattleInfo reads, in that order.
			NetErrorCode err = (NetErrorCode)br.ReadUInt16();

			if (err == NetErrorCode.ERR_NULL)
			{
				int serverUdpPort = (int)br.ReadUInt32();
				uint sessionID = br.ReadUInt32();

				BattleInfo battle = new BattleInfo();
				battle.Read(br);

				LocalPlayer.Instance.GetBattleServerInfo().mUdpPort = serverUdpPort;
				// The session id is stored as the UDP token that BattleUdpPacket writes into every
				// outgoing UDP header.
				LocalPlayer.Instance.GetBattleServerInfo().mUdpToken = sessionID;
				LocalPlayer.Instance.SetBattle(battle);

				StageManager.Instance.SetCurrentStage<StageBattle>();

				SetPingEnabled(true);

				WorldServerProxy worldProxy = ServerProxyManager.Instance.GetWorldServerProxy();
				if (worldProxy != null)
				{
					// The world connection is not closed here; only its timeout check is stopped.
					worldProxy.StopTimeOutCheck();
				}
			}
			else
			{
				GUIEntityHall hall = GUISystem.Instance.GetEntity<GUIEntityHall>();
				if (hall != null)
				{
					hall.HandleJoinBattleFailed(err);
				}

				// The battle queue window is removed even when no hall entity exists.
				GUISystem.Instance.RemoveEntity<GUIEntityBattleQueue>();
			}
		}
	}
}
