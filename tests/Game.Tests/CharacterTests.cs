/*
 * Drives the game client through the hall as the player "Hero" with the GameRun harness: each test
 * clicks UI paths, waits for text in the screen dump, and then checks the server's copy of the
 * player while holding the server lock. Click adds a tenth of a second of frames after each click,
 * so consecutive clicks land in separate frames. Until polls the server player until a condition
 * holds. SkinStatuses reads the Status lines of the skin tiles from a Show() dump, and
 * WaitForStatuses polls until the first tiles show the expected statuses. Every test starts a
 * fresh GameRun, so no state carries over between tests.
 */
using System;
using System.Linq;
using GameServer;
using Xunit;

namespace Game.Tests
{
    /// <summary>The hall's profile, character, talent and item-skin screens (jobs B2, B4–B7, B13–B15).</summary>
    [Collection("Engine")]
    public class CharacterTests
    {
        /// <summary>
        /// Tests append an index after the '#' to pick one of several elements with the same name,
        /// for example Characters + "2" is the tile that opens the Guardian.
        /// </summary>
        const string Characters = "Content/CharacterItem(Clone)/Button#";
        const string CharacterSkins = "CharacterSkinItem(Clone)/IconGroup/Button#";
        const string Skins = "ProfileSkinItem(Clone)(Clone)/Button#";

        /// <summary>A click, then a few frames, as a player's next click comes in a later frame.</summary>
        static void Click(GameRun run, string path)
        {
            // The click only queues the command; the frames after it let the client handle it
            // before the next step reads the screen.
            run.Command("click " + path);
            run.Frames(0.1);
        }

        /// <summary>Runs frames until the server's state of the player satisfies the condition.</summary>
        static void Until(GameRun run, Func<ServerPlayer, bool> condition)
        {
            // The lookup by name is repeated on every poll, so the condition always sees the
            // current server player rather than a copy taken before the frames ran.
            run.Until(() => condition(run.Server.FindPlayer("Hero")), "the server's state of the player");
        }

        /// <summary>The status texts of the skin tiles in the order they are listed.</summary>
        static string[] SkinStatuses(string screen) =>
            screen.Split('\n').Where(l => l.Contains("/ProfileSkinItem(Clone)(Clone)/Status: ")).Select(l => l.Substring(l.LastIndexOf(": ") + 2).Trim()).ToArray();

        /// <summary>Runs frames until the first skin tiles show these statuses.</summary>
        static void WaitForStatuses(GameRun run, params string[] statuses)
        {
            // Only the leading tiles are compared, because of Take(statuses.Length), and later
            // tiles are ignored. With tiles Owned, Equipped, Owned, Not owned, the call with three
            // statuses matches on the first three.
            run.Until(() => SkinStatuses(run.Show()).Take(statuses.Length).SequenceEqual(statuses), "skin statuses " + string.Join(", ", statuses), 10);
        }

        [Fact]
        public void ProfileShowsOwnStatsAndTheLadderInfoWithoutTheServer()
        {
            using (GameRun run = new GameRun())
            {
                run.EnterHall("Hero");
                // Counts the server log lines marked " <- " other than pings. Taking the count
                // here and comparing it at the end proves that the profile, stats tab and ladder
                // screens were built without asking the server.
                Func<int> requests = () => run.ServerLog.Split('\n').Count(l => l.Contains(" <- ") && !l.Contains("MSG_PING"));
                int sent = requests();
                Click(run, "SystemBar(Clone)/TooltipTrigger");
                string info = run.WaitFor("PanelProfile/CharacterGroup/Name: Ranger");
                Assert.Contains("PanelProfile/LevelGroup/StatGroup/Stat: Lv. 1", info);
                Assert.Contains("LadderGroup/RankSoloGroup/Rank/Name: Bronze I", info);
                Click(run, "TabGroup/TabBattleStats");
                string stats = run.Show();
                Assert.Contains("PanelBattleStats/SurviveStatsGroup/Stats/Stat_4/Title: Healing", stats);
                // Switching to the stats tab must hide the profile panel, not just lay the stats
                // panel over it.
                Assert.DoesNotContain("PanelProfile/", stats);
                Click(run, "TabGroup/TabProfile");
                Click(run, "LadderGroup/ButtonInfo");
                run.WaitFor("Ladder(Clone)/Panel/Rank_2/DescGroup/Title: Silver");
                Click(run, "Ladder(Clone)/Panel/Background/ButtonClose");
                Click(run, "MoneyBar(Clone)/ButtonClose");
                // Gives both close clicks time to take effect before the dump is checked for the
                // closed windows.
                run.Frames(0.3);
                string hall = run.Show();
                Assert.DoesNotContain("PlayerInfo(Clone)", hall);
                Assert.DoesNotContain("Ladder(Clone)", hall);
                Assert.Equal(sent, requests());
            }
        }

        [Fact]
        public void BuyingACharacterTakesItsPriceAndIsRefusedOnTheScreenWhenMoneyIsShort()
        {
            using (GameRun run = new GameRun())
            {
                run.EnterHall("Hero");
                Click(run, "GroupButton/ButtonCustomize");
                Click(run, Characters + "2");
                // The unlock panel shows the price before any purchase; after buying, Money_0
                // reads 2,000, which is consistent with 8,000 taken from 10,000.
                Assert.Contains("Panel_Unlock/ButtonPurchase/Cost: 8,000", run.WaitFor("Panel_Character_Stat/Name: Guardian"));
                Click(run, "Panel_Unlock/ButtonPurchase");
                Click(run, "Messagebox(Clone)/Panel/ButtonOK");
                string bought = run.WaitFor("RewardNotify(Clone)/Panel/Group/RewardItem2(Clone)/Name: Guardian");
                Assert.Contains("MoneyBar(Clone)/Money_0/Text: 2,000", bought);
                Assert.Contains("CharacterSkinItem(Clone)/StatusGroup/Status: Default", bought);
                // Once the character is owned, the purchase button is no longer shown for it.
                Assert.DoesNotContain("Panel_Unlock/ButtonPurchase", bought);
                Click(run, "RewardNotify(Clone)/Panel/ButtonOK");

                // The Wheelman costs 300 gold and the player has 100: refused before anything is sent.
                Click(run, Characters + "3");
                Click(run, "Panel_Unlock/ButtonPurchase");
                Click(run, "Messagebox(Clone)/Panel/ButtonOK");
                run.WaitFor("Messagebox(Clone)/Panel/Message: Not enough Gold.");
                // Extra frames give a wrongly sent unlock request time to reach the server log, so
                // its absence on the next line means something.
                run.Frames(0.3);
                Assert.DoesNotContain("MSG_CHARACTER_UNLOCK kind=3", run.ServerLog);
                lock (run.Server.Lock)
                {
                    ServerPlayer p = run.Server.FindPlayer("Hero");
                    // Only the starting character kind 1 and the bought Guardian (kind 2) are
                    // owned, and the gold stays at 100.
                    Assert.Equal(new uint[] { 1, 2 }, p.Characters.Select(c => c.mKind));
                    Assert.Equal(100, p.Account.Info.mMoney);
                }
            }
        }

        [Fact]
        public void SelectingAnOwnedCharacterMakesItTheCurrentOne()
        {
            using (GameRun run = new GameRun())
            {
                run.EnterHall("Hero");
                Click(run, "GroupButton/ButtonCustomize");
                Click(run, Characters + "2");
                Click(run, "Panel_Unlock/ButtonPurchase");
                Click(run, "Messagebox(Clone)/Panel/ButtonOK");
                run.WaitFor("RewardNotify(Clone)/Panel/ButtonOK");
                Click(run, "RewardNotify(Clone)/Panel/ButtonOK");
                // Bought but not selected; clicking away and back to it selects it.
                Click(run, Characters + "1");
                Click(run, Characters + "2");
                Until(run, p => p.Info.mCharacter == 2);
                // The character screen opens on the current character.
                Click(run, "MoneyBar(Clone)/ButtonClose");
                Click(run, "GroupButton/ButtonCustomize");
                // The screen reopens on the Guardian only because the server's current character
                // is now kind 2.
                run.WaitFor("Panel_Character_Stat/Name: Guardian");
            }
        }

        [Fact]
        public void ACharacterSkinIsPreviewedBoughtAndApplied()
        {
            using (GameRun run = new GameRun())
            {
                run.EnterHall("Hero");
                Click(run, "GroupButton/ButtonCustomize");
                Click(run, CharacterSkins + "2");
                string preview = run.WaitFor("Panel_Character_Stat/Name: Ranger (Desert)");
                Assert.Contains("Panel_Unlock/ButtonPurchase/Cost: 5,000", preview);
                Click(run, "Panel_Unlock/ButtonPurchase");
                Click(run, "Messagebox(Clone)/Panel/ButtonOK");
                string bought = run.WaitFor("RewardNotify(Clone)/Panel/Group/RewardItem2(Clone)/Name: Ranger (Desert)");
                // 10,000 minus the skin's 5,000 leaves 5,000 on Money_0.
                Assert.Contains("MoneyBar(Clone)/Money_0/Text: 5,000", bought);
                Assert.Contains("CharacterSkinItem(Clone)/StatusGroup/Status: Owned", bought);
                Click(run, "RewardNotify(Clone)/Panel/ButtonOK");
                // Bought while selected: picking it again (from the default skin) applies it.
                Click(run, CharacterSkins + "1");
                Click(run, CharacterSkins + "2");
                // Skin 102 is the one bought from the second tile; character 1 must hold it on the
                // server, not just in the preview.
                Until(run, p => p.GetCharacter(1).mSkin == 102);
                Click(run, "MoneyBar(Clone)/ButtonClose");
                Click(run, "GroupButton/ButtonCustomize");
                run.WaitFor("Panel_Character_Stat/Name: Ranger (Desert)");
            }
        }

        [Fact]
        public void ATalentIsChosenWithinThePlayersLevelAndRefusedAboveIt()
        {
            using (GameRun run = new GameRun())
            {
                // Subscribed before EnterHall, so the handler is already in place when that call
                // brings the player in, and the player starts at level 5.
                run.Server.World.PlayerCreated += s => s.Player.Info.mLevel = 5;
                run.EnterHall("Hero");
                Click(run, "GroupButton/ButtonCustomize");
                Click(run, "Profile(Clone)/Button_Talent");
                string screen = run.WaitFor("Talent(Clone)/Group_0/Item_1/Name: Quick healer");
                Assert.Contains("Talent(Clone)/Group_0/Level: Level 5", screen);
                Click(run, "Talent(Clone)/Group_0/Item_1");
                // Picking Item_1 of tier 0 stores 2 in that tier's slot.
                Until(run, p => p.Info.mTalents[0] == 2);
                // Tier 1 needs level 10, as its label says; the player is level 5.
                Click(run, "Talent(Clone)/Group_1/Item_0");
                run.WaitFor("SystemMessage(Clone)/Text: Your level is too low for this talent.");
                run.Frames(0.3);
                // The refused tier keeps 0, so the client's message was not followed by a change
                // on the server.
                lock (run.Server.Lock) Assert.Equal(0u, run.Server.FindPlayer("Hero").Info.mTalents[1]);
            }
        }

        [Fact]
        public void WeaponMeleeAndVehicleSkinsAreEquipped()
        {
            using (GameRun run = new GameRun())
            {
                run.EnterHall("Hero");
                run.Frames(1);   // the hall's dressing room loads the item models the skin screens show
                Click(run, "GroupButton/ButtonCustomize");
                Click(run, "Profile(Clone)/Button_Weapon");
                // The Weapon screen opens on the third rifle (the M4): its default skin in use, then the two owned.
                run.WaitFor("ProfileSkinDetail(Clone)/ItemGroup/Name");
                WaitForStatuses(run, "Equipped", "Owned", "Owned", "Not owned");
                Click(run, Skins + "2");
                // Each equip moves the Equipped status to the chosen tile, and the tile that had
                // it falls back to Owned.
                Click(run, "SalvageGroup/ButtonEquip");
                WaitForStatuses(run, "Owned", "Equipped", "Owned");
                Click(run, Skins + "3");
                Click(run, "SalvageGroup/ButtonEquip");
                WaitForStatuses(run, "Owned", "Owned", "Equipped");

                Click(run, "Profile(Clone)/Button_Melee");
                Click(run, "ProfileCategoryItem(Clone)/Button");
                Click(run, "ProfileItem(Clone)#1");
                Click(run, Skins + "2");
                Click(run, "SalvageGroup/ButtonEquip");
                WaitForStatuses(run, "Owned", "Equipped");

                Click(run, "Profile(Clone)/Button_Vehicle");
                Click(run, "ProfileCategoryItem(Clone)/Button#1");
                Click(run, "ProfileItem(Clone)#1");
                Click(run, Skins + "2");
                Click(run, "SalvageGroup/ButtonEquip");
                WaitForStatuses(run, "Owned", "Equipped");
                // Each applied skin is mapped to its kind and the kinds are sorted, so one weapon,
                // one melee and one vehicle skin must be applied, whatever order the server keeps
                // them in. 11006 is the kind of the third rifle tile, which the salvage test also
                // removes.
                lock (run.Server.Lock)
                    Assert.Equal(new uint[] { 11006, 31102, 34002 }, run.Server.FindPlayer("Hero").SkinApplies
                        .Select(a => run.Server.FindPlayer("Hero").Skins.Find(x => x.mID == a.mSkin).mStats.mKind).OrderBy(k => k));
            }
        }

        [Fact]
        public void SalvagedSkinsYieldTheMaterialOfTheirQualityAndAnEquippedOneIsRefused()
        {
            using (GameRun run = new GameRun())
            {
                run.EnterHall("Hero");
                run.Frames(1);
                Click(run, "GroupButton/ButtonWeapon");
                run.WaitFor("ProfileSkinDetail(Clone)/ItemGroup/Name");
                Click(run, Skins + "2");
                Click(run, "SalvageGroup/ButtonEquip");
                WaitForStatuses(run, "Owned", "Equipped", "Owned");
                // In salvage mode, the equipped second tile is refused with the character that
                // uses it, and it stays in the list.
                Click(run, "SalvageGroup/ButtonSalvage");
                Click(run, Skins + "2");
                run.WaitFor("SystemMessage(Clone)/Text: In use by Ranger.");
                // The third tile is the quality 4 skin: one gold scrap (reforge material 3, shown as Money_4).
                Click(run, Skins + "3");
                Click(run, "SelectingGroup/ButtonSalvageConfirm");
                string salvaged = run.WaitFor("RewardNotify(Clone)/Panel/Group/RewardItem2(Clone)/Name: <color=#FF8000FF>Gold scrap</color>");
                Assert.Contains("MoneyBar(Clone)/GroupMaterial/Money_4/Text: 4", salvaged);
                // The salvaged third tile now reads Not owned, while the equipped second tile is
                // kept.
                Assert.Equal(new[] { "Owned", "Equipped", "Not owned" }, SkinStatuses(salvaged).Take(3));
                // The server must have removed the skin, not just hidden it on the screen.
                lock (run.Server.Lock) Assert.DoesNotContain(run.Server.FindPlayer("Hero").Skins, s => s.mStats.mKind == 11006);
            }
        }

        [Fact]
        public void AReforgeRedrawsTheUnlockedAttributesForMaterialAndTheLockPrice()
        {
            using (GameRun run = new GameRun())
            {
                run.EnterHall("Hero");
                run.Frames(1);
                Click(run, "GroupButton/ButtonWeapon");
                run.WaitFor("ProfileSkinDetail(Clone)/ItemGroup/Name");
                Click(run, Skins + "2");
                Click(run, "ItemGroup/ButtonReforge");
                string before = run.WaitFor("Reforge(Clone)/Panel/Name: <color=#1390DFFF>M4 Desert</color>");
                // Picks the first line of attribute group 0, the attribute that gets locked, so
                // that its text before and after the reforge can be compared.
                Func<string, string> attribute0 = screen => screen.Split('\n').First(l => l.Contains("AttributeGroup0/Attribute: "));
                // Locking one of the two attributes of a quality 2 skin costs 12 gold, besides one reforge material 1.
                Click(run, "Group/AttributeGroup0/ButtonLock/Button");
                Assert.Contains("Reforge(Clone)/Panel/ConsumeTitle/Gold: 12", run.Show());
                Click(run, "Reforge(Clone)/Panel/ButtonReforge");
                // The count of reforge material 1, shown as Money_2, drops to 2 after one reforge.
                run.WaitFor("MoneyBar(Clone)/GroupMaterial/Money_2/Text: 2");
                // The lock price comes off the gold: 100 − 12 = 88.
                Until(run, p => p.Account.Info.mMoney == 88);
                run.Frames(2);   // the reveal of the new values
                // The locked attribute keeps its exact text even after the reforge's new values
                // are revealed.
                Assert.Equal(attribute0(before), attribute0(run.Show()));
            }
        }
    }
}
