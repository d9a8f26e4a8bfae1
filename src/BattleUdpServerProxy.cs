/*
 * Parses each UDP datagram from the battle server and passes its message id and remaining body to
 * the current battle. Unlike the TCP proxy, no message is handled here, and datagrams arriving
 * outside a battle stage are dropped.
 */
using System.IO;

namespace CS
{
	public class BattleUdpServerProxy : UdpServerProxy
	{
		public BattleUdpServerProxy() : base()
		{
		}

		protected override void OnReceive(byte[] packet)
		{
			base.OnReceive(packet);

			MemoryStream ms = new MemoryStream(packet);
			BinaryReader br = new BinaryReader(ms);

			ushort len = br.ReadUInt16();
			ushort msg = br.ReadUInt16();

			StageBattle battle = StageManager.Instance.GetCurrentStage() as StageBattle;
			if (battle != null)
			{
				battle.GetBattle().HandleMessages((NetMessage)msg, br);
			}

			br.Close();
			ms.Close();
		}
	}
}
