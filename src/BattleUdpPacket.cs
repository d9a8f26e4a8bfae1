/*
 * Builds a battle UDP packet whose header holds the message id, battle id, both DUID parts and the
 * UDP token.
 */
namespace CS
{

	public class BattleUdpPacket : NetPacket
	{
		public BattleUdpPacket(NetMessage msg) : base()
		{
			Push((ushort)msg);
			Push(LocalPlayer.Instance.GetBattleID());
			Push(LocalPlayer.Instance.GetDUID().GetMain());
			Push(LocalPlayer.Instance.GetDUID().GetSub());
			Push(LocalPlayer.Instance.GetBattleServerInfo().mUdpToken);
		}
	}

}
