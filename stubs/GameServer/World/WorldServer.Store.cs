// Stand-in for the game's world server, store area (no server code exists here): gold exchanged for silver at the
// client's Defines.CurrencyExchange* rates (MSG_CURRENCY_EXCHANGE), the gift pack of GiftPackData bought once while
// its event runs (MSG_GIFT_PACK_PURCHASE), and the recharge credit (MSG_GM_RECHARGE). Payment is a billing service
// that is not rebuilt: nothing here calls CreditRecharge, so recharges stay unpaid unless a test's own call credits one.
using CS;

namespace GameServer
{
    public sealed partial class WorldServer
    {
        [Handler(NetMessage.MSG_CURRENCY_EXCHANGE)]
        void HandleCurrencyExchange(Session s, Reader r)
        {
            ushort option = r.U16("option");
            ServerPlayer p = s.Player;
            if (option >= Defines.CurrencyExchangePrice.Length || !Charge(p, CurrencyType.CRT_GOLD, Defines.CurrencyExchangePrice[option]))
            {
                Refuse(s, "exchange option " + option);
                return;
            }
            ModifyMoney(p, CurrencyType.CRT_SILVER, Defines.CurrencyExchangeCurrency[option] + Defines.CurrencyExchangeBonus[option]);
            s.Send(new Packet(NetMessage.MSG_CURRENCY_EXCHANGE).U16(option, "option"));
        }

        [Handler(NetMessage.MSG_GIFT_PACK_PURCHASE)]
        void HandleGiftPackPurchase(Session s, Reader r)
        {
            ServerPlayer p = s.Player;
            GiftPackData pack = GiftPackDataManager.Instance.GetData(Defines.GIFT_PACK_AVAILABLE_KIND);
            // On sale while the ET_GIFT_PACK event runs, once per player.
            bool open = OpenEvent(EventType.ET_GIFT_PACK) != null;
            if (pack == null || !open || p.Info.mGiftPackPurchased || !Charge(p, CurrencyType.CRT_GOLD, pack.mCost))
            {
                Refuse(s, "gift pack " + (pack == null || !open ? "not on sale" : p.Info.mGiftPackPurchased ? "already bought" : "costs " + pack.mCost + " gold"));
                return;
            }
            p.Info.mGiftPackPurchased = true;
            Give(p, pack.mRewards);
            s.Send(new Packet(NetMessage.MSG_GIFT_PACK_PURCHASE));
        }

        /// <summary>Stand-in only, for tests: what the billing service does when a payment of `gold` succeeds. The gold
        /// goes on the account and a RechargeInfo to the player; the client's HandleRecharge adds the gold on its side,
        /// so no MSG_MONEY_MODIFY is sent.</summary>
        public void CreditRecharge(ServerPlayer p, long gold)
        {
            lock (Server.Lock)
            {
                RechargeInfo info = new RechargeInfo { mTime = Server.Now, mMoney = gold };
                p.Recharges.Add(info);
                p.Account.Info.mMoney += gold;
                if (p.Account.Info.mFirstRechargeStatus == Defines.FIRST_RECHARGE_STATUS_NULL)
                    p.Account.Info.mFirstRechargeStatus = Defines.FIRST_RECHARGE_STATUS_NONEED;
                Send(p, new Packet(NetMessage.MSG_GM_RECHARGE).RechargeInfo(info));
            }
        }
    }
}
