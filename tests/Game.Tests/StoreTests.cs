/*
 * Drives the chest store, recharge, currency exchange and gift pack through the client's UI.
 * Results are checked both on screen and on the server's player under Server.Lock. FixedRoll
 * replaces the world's loot Random so every draw lands at one point of its range, which makes the
 * dropped skins and the guaranteed-loot path repeatable. Hero looks the player up by character
 * name on each call.
 */
using System;
using GameServer;
using Xunit;

namespace Game.Tests
{
    /// <summary>Hall jobs B17–B21 and B33: chests (buy, preview, open), recharge, gold for silver, the gift pack.</summary>
    [Collection("Engine")]
    public class StoreTests
    {
        /// <summary>Draws every loot and attribute at the same point of its range.</summary>
        internal sealed class FixedRoll : Random
        {
            /// <summary>
            /// Only NextDouble is overridden, so the fixed point applies to draws made through it;
            /// other Random members keep their own results.
            /// </summary>
            readonly double mRoll;
            public FixedRoll(double roll) { mRoll = roll; }
            public override double NextDouble() => mRoll;
        }

        static ServerPlayer Hero(GameRun run)
        {
            // The lookup runs under the lock, but the returned player is used by callers both
            // inside and outside it.
            lock (run.Server.Lock) return run.Server.FindPlayer("Hero");
        }

        [Fact]
        public void BuyingChestsTakesTheirPriceAndTenWithoutTheGoldIsRefused()
        {
            // Start gold of 700 is enough for one batch of ten premium chests at 600, but not for
            // two.
            using (GameRun run = new GameRun(configure: s => s.StartGold = 700))
            {
                run.EnterHall("Hero");
                int chests;
                lock (run.Server.Lock) chests = Hero(run).Chests.Count;
                run.Command("click GroupButton/ButtonChest");
                run.WaitFor("Status/Price: 1,000");
                run.Command("click ChestStoreItem(Clone)#1");   // the supply chest, for silver
                run.WaitFor("Spend Silver x1,000?");
                run.Command("click Messagebox(Clone)/Panel/ButtonOK");
                string screen = run.WaitFor("Chest purchased.");
                // 9,000 left after a 1,000 purchase means 10,000 silver before it, and the next
                // price shown is 2,000.
                Assert.Contains("Chest(Clone)/Background/Money_0/Text: 9,000", screen);
                Assert.Contains("Status/Price: 2,000", run.WaitFor("Depot/ItemGroup/ChestDepotItem(Clone)/Item/Count: x1"));

                run.Command("click ChestStoreItem(Clone)#2");   // the premium chest, ten for 600 gold
                run.Command("click ChestPurchase(Clone)/Panel/BatchGroup_1/Toggle");
                run.WaitFor("CostGroup/Cost: 600");
                run.Command("click ChestPurchase(Clone)/Panel/ButtonOK");
                // 700 gold minus 600 leaves 100.
                screen = run.WaitFor("Chest(Clone)/Background/Money_Premium/Text: 100");
                // The first premium purchase of a kind gives one chest more; its rebate is paid in CRT_NORMAL_5.
                run.WaitFor("Count: x11");
                run.WaitFor("Chest purchased. Points+600");

                run.Command("click ChestStoreItem(Clone)#2");
                run.Command("click ChestPurchase(Clone)/Panel/BatchGroup_1/Toggle");
                run.Command("click ChestPurchase(Clone)/Panel/ButtonOK");
                // A second batch costs 600 against the 100 left, so it is refused and nothing
                // changes.
                run.WaitFor("Messagebox(Clone)/Panel/Message: Not enough Gold.");
                run.Frames(0.5);
                lock (run.Server.Lock)
                {
                    // One supply chest plus ten premium chests and one bonus chest give 12 more
                    // chests, and gold stays at 100.
                    Assert.Equal(chests + 12, Hero(run).Chests.Count);
                    Assert.Equal(100, Hero(run).Account.Info.mMoney);
                }
            }
        }

        [Fact]
        public void PreviewListsTheChestsSkins()
        {
            using (GameRun run = new GameRun())
            {
                run.EnterHall("Hero");
                run.Command("click GroupButton/ButtonChest");
                run.WaitFor("Status/Price: 60");
                run.Command("click ChestStoreItem(Clone)/ButtonInfo#2");
                run.WaitFor("ChestPreview(Clone)/Panel/Name: Premium chest");
                // The pointer over an item shows its tooltip: the random character-or-chip entry first, then the skins.
                run.Command("click ChestPreviewItem(Clone)#2");
                run.WaitFor("TextTooltip(Clone)/Text: <color=#1390DFFF>UMP Arctic</color>");
            }
        }

        [Fact]
        public void OpeningAChestShowsWhatItGaveAndCountsPremiumOpens()
        {
            using (GameRun run = new GameRun())
            {
                run.EnterHall("Hero");
                run.Server.World.LootRandom = new FixedRoll(0.55);   // the supply chest's third block: skin 10206
                run.Command("click GroupButton/ButtonChest");
                run.Command("click ChestStoreItem(Clone)#1");
                run.Command("click Messagebox(Clone)/Panel/ButtonOK");
                run.WaitFor("ChestDepotItem(Clone)/Item/Count: x1");
                run.Command("click ChestDepotItem(Clone)");
                string screen = run.WaitFor("ChestOpen2(Clone)/Loot/LootName: <color=#60CC52FF>P92 Camo</color>");
                Assert.Contains("ChestOpen2(Clone)/AttributeGroup/Title: Attributes", screen);
                Assert.DoesNotContain("ChestDepotItem(Clone)", screen);
                lock (run.Server.Lock) Assert.Contains(Hero(run).Skins, k => k.mStats.mKind == 10206);

                run.Command("click ChestOpen2(Clone)/ButtonBack");
                run.Command("click ChestStoreItem(Clone)#2");
                run.Command("click ChestPurchase(Clone)/Panel/ButtonOK");
                run.WaitFor("ChestDepotItem(Clone)/Item/Count: x2");
                run.Command("click ChestDepotItem(Clone)");
                // After the first premium open, 9 more remain to the guarantee, so a rare item is
                // guaranteed every tenth open.
                run.WaitFor("ChestOpen2(Clone)/Guarantee: 9 more opens to a guaranteed rare item");
                run.WaitFor("ChestOpen2(Clone)/Loot/LootName: ");
                // Index 0 of the counter went from 0 to 1.
                lock (run.Server.Lock) Assert.Equal(1u, Hero(run).Info.mChestPremiumOpenTimes[0]);
            }
        }

        [Fact]
        public void EveryTenthPremiumOpenDrawsAmongTheGuaranteedLoots()
        {
            using (GameRun run = new GameRun())
            {
                run.EnterHall("Hero");
                run.Server.World.LootRandom = new FixedRoll(0.55);   // all blocks: skin 21102; guaranteed ones: skin 34002
                // With the counter at 8, the first open is the ninth and draws normally. The
                // second is the tenth and draws among the guaranteed loots, leaving the counter at
                // 10.
                lock (run.Server.Lock) Hero(run).Info.mChestPremiumOpenTimes[0] = 8;
                run.Command("click GroupButton/ButtonChest");
                run.Command("click ChestStoreItem(Clone)#2");
                run.Command("click ChestPurchase(Clone)/Panel/ButtonOK");
                // Two chests from one purchase, because the first premium purchase of a kind adds
                // one more.
                run.WaitFor("ChestDepotItem(Clone)/Item/Count: x2");
                run.Command("click ChestDepotItem(Clone)");
                run.WaitFor("LootName: <color=#1390DFFF>Hiking backpack</color>");
                run.Command("click ChestOpen2(Clone)/ButtonBack");
                run.Command("click ChestDepotItem(Clone)");
                run.WaitFor("LootName: <color=#A335EEFF>Buggy Flame</color>");
                lock (run.Server.Lock) Assert.Equal(10u, Hero(run).Info.mChestPremiumOpenTimes[0]);
            }
        }

        [Fact]
        public void RechargeStaysUnpaidUntilTheWorldServerCreditsIt()
        {
            using (GameRun run = new GameRun())
            {
                run.EnterHall("Hero");
                run.Command("click GroupButton/ButtonStore");
                run.WaitFor("RechargeItem(Clone)/Currency: 60");
                run.Command("click RechargeItem(Clone)#1");   // the payment page of the publisher: no billing here
                string page = System.IO.Path.Combine(System.Environment.CurrentDirectory, "WebBox.log");
                // The client writes the page it opens to WebBox.log in the working directory; the
                // test waits for the pay parameter there, since no billing reply comes back.
                run.Until(() => System.IO.File.Exists(page) && System.IO.File.ReadAllText(page).Contains("&param=pay|G1|"), "the page in the web box");
                // Opening the page alone leaves the gold at 100, both on screen and on the server.
                Assert.Contains("Store(Clone)/Background/Money_Premium/Text: 100", run.Show());
                lock (run.Server.Lock) Assert.Equal(100, Hero(run).Account.Info.mMoney);

                // The credit comes from the server side: 60 added to 100 gives 160.
                run.Server.World.CreditRecharge(Hero(run), 60);
                string screen = run.WaitFor("Recharge received.");
                Assert.Contains("Store(Clone)/Background/Money_Premium/Text: 160", screen);
                lock (run.Server.Lock) Assert.Equal(160, Hero(run).Account.Info.mMoney);
            }
        }

        [Fact]
        public void GoldBuysSilverAtTheShownRate()
        {
            using (GameRun run = new GameRun())
            {
                run.EnterHall("Hero");
                run.Command("click SystemBar(Clone)/Money_0/ButtonCurrencyExchange");
                run.WaitFor("Bonus: Bonus 2,000 Silver");
                run.Command("click CurrencyExchangeItem(Clone)#2");
                // The second option pays 100 gold for 22,000 silver, taking silver from 10,000 to
                // 32,000 and gold to 0.
                run.WaitFor("Pay Goldx100 for Silverx22,000?");
                run.Command("click Messagebox(Clone)/Panel/ButtonOK");
                string screen = run.WaitFor("RewardItem2(Clone)/Count: 22,000");
                Assert.Contains("Store(Clone)/Background/Money_0/Text: 32,000", screen);
                Assert.Contains("Store(Clone)/Background/Money_Premium/Text: 0", screen);
            }
        }

        [Fact]
        public void TheGiftPackGivesItsRewardsOnce()
        {
            using (GameRun run = new GameRun())
            {
                run.EnterHall("Hero");
                int chests, chips;
                lock (run.Server.Lock)
                {
                    // Counts are taken before the purchase, so the deltas checked below do not
                    // depend on the starting inventory. A player without chip kind 1 counts as 0.
                    chests = Hero(run).Chests.FindAll(c => c.mKind == 10001).Count;
                    chips = (int)(Hero(run).Chips.Find(c => c.mKind == 1)?.mCount ?? 0);
                }
                run.Command("click FloatBar(Clone)/ButtonGiftPack");
                run.Command("click GiftPack(Clone)/Panel/ButtonPurchase");
                run.WaitFor("Spend Gold x60?");
                run.Command("click Messagebox(Clone)/Panel/ButtonOK");
                run.WaitFor("RewardNotify(Clone)/Panel/Title: You received");
                run.Frames(0.3);
                string screen = run.Show();
                // Splitting gives one piece more than the matches, so this asserts exactly 4
                // reward items.
                Assert.Equal(4, screen.Split("RewardItem2(Clone)/Name").Length - 1);
                // 60 of the 100 gold is spent, leaving 40.
                Assert.Contains("SystemBar(Clone)/Money_Premium/Text: 40", screen);
                Assert.Contains("SystemBar(Clone)/Money_0/Text: 15,000", screen);
                // The gift pack button is gone after the purchase, so it cannot be bought again.
                Assert.DoesNotContain("FloatBar(Clone)/ButtonGiftPack", screen);
                lock (run.Server.Lock)
                {
                    ServerPlayer hero = Hero(run);
                    Assert.Contains(hero.Skins, k => k.mStats.mKind == 10206);
                    Assert.Equal(chests + 2, hero.Chests.FindAll(c => c.mKind == 10001).Count);
                    Assert.Equal(chips + 10, (int)hero.Chips.Find(c => c.mKind == 1).mCount);
                    Assert.True(hero.Info.mGiftPackPurchased);
                }
            }
        }
    }
}
