/*
 * Drives the client through the badge screens and the depot by typed UI commands and direct
 * reflective calls, then checks both the rendered screen dump and the server's record of the
 * player. Each test builds its own GameRun, enters the hall as "Hero" and waits for a screen path
 * before each next action. OpenSlot leads to a slot's badge list, Text reads the value after a
 * path in a dump, and OnServer reads the player while holding the server's lock. The asserted
 * numbers rest on the starting badges, money, materials and chip stacks a new player gets.
 */
using System;
using System.Linq;
using CS;
using GameServer;
using Xunit;

namespace Game.Tests
{
    /// <summary>The badge jobs from Customize → Badges and the depot tab, against the starting badges, materials and
    /// chips the stand-in server grants a new player.</summary>
    [Collection("Engine")]
    public class BadgeTests
    {
        /// <summary>
        /// Prefix of the badge-select panel's paths; the screen dump lists each element as "path:
        /// value", so appending a child name gives a line to wait for or to parse.
        /// </summary>
        const string Select = "BadgeSelect(Clone)/Panel/BadgeGroup/";

        /// <summary>Hall → Customize → Badges → the slot's badge list (sorted by quality then kind, best first).</summary>
        static string OpenSlot(GameRun run, int slot)
        {
            run.EnterHall("Hero");
            run.Command("click GroupButton/ButtonCustomize");
            run.WaitFor("Profile(Clone)/Button_Badge");
            run.Command("click Button_Badge");
            // The slot button is waited on before it is clicked, so the click finds the element
            // once the panel is shown.
            run.WaitFor("Panel_Badges/Badge_" + slot);
            run.Command("click Panel_Badges/Badge_" + slot);
            // Returns the dump taken when the selected badge's name appears, so callers can parse
            // the first badge's stats without waiting again.
            return run.WaitFor(Select + "Name");
        }

        /// <summary>
        /// Takes the first dump line holding "path: " and returns what follows it; for a line
        /// ".../Level: Lv. 9" and path ".../Level" the result is "Lv. 9". First throws if no line
        /// matches.
        /// </summary>
        static string Text(string screen, string path)
        {
            string line = screen.Split('\n').First(l => l.Contains(path + ": "));
            // The +2 skips the ": " after the path; TrimEnd drops a carriage return left by
            // splitting on '\n' alone.
            return line.Substring(line.IndexOf(path + ": ", StringComparison.Ordinal) + path.Length + 2).TrimEnd('\r');
        }

        static T OnServer<T>(GameRun run, Func<ServerPlayer, T> read)
        {
            // The lambda runs while the server's lock is held, so it reads player state that the
            // server only changes under the same lock; it should not wait on the client.
            lock (run.Server.Lock) return read(run.Server.FindPlayer("Hero"));
        }

        /// <summary>
        /// Assumes the player owns a badge of the kind; Find gives the first such badge.
        /// </summary>
        static uint BadgeOfKind(GameRun run, uint kind) => OnServer(run, p => p.Badges.Find(b => b.mStats.mKind == kind).mID);

        [Fact]
        public void EquipAndUnequipABadge_ABadgeWornByAnotherCharacterIsRefused()
        {
            using (GameRun run = new GameRun())
            {
                OpenSlot(run, 0);   // the epic badge (kind 7) first
                run.Command("click ButtonsGroup/ButtonEquip");
                // The level line on the Badges panel's slot frame appears only once the equip has
                // come back from the server.
                string screen = run.WaitFor("Badge(Clone)/Panel_Badges/Badge_0/Frame/Clipper/StatGroup/Level: Lv. 1");
                Assert.Contains("Clipper/Equipped/Text: Equipped", screen);
                // Slot 0 of character 1 must now hold the id of the kind-7 badge.
                Assert.Equal(BadgeOfKind(run, 7), OnServer(run, p => p.GetCharacter(1).mBadges[0]));

                run.Command("click ButtonsGroup/ButtonUnEquip");
                run.WaitFor("ButtonsGroup/ButtonEquip");
                Assert.DoesNotContain("Badge_0/Frame", run.Show());
                // After the unequip the server clears the slot to Defines.INVALID_ID and the panel
                // shows no frame for it.
                Assert.Equal(Defines.INVALID_ID, OnServer(run, p => p.GetCharacter(1).mBadges[0]));

                // A second character (from its chips) wears the last badge of the list, kind 1.
                uint worn = BadgeOfKind(run, 1);
                // Exchanges the kind-2 character chips for a second character by calling the
                // depot's request directly; the reward notice is dismissed before the test goes
                // on.
                run.Call("CS.GUIEntityDepot", "RequestChipExchange", OnServer(run, p => p.Chips.Find(c => c.mKind == 2).mID));
                run.WaitFor("RewardNotify(Clone)/Panel/ButtonOK");
                run.Command("click RewardNotify(Clone)/Panel/ButtonOK");
                // Arguments are character, slot and badge id: character 2 now wears the kind-1
                // badge in its slot 0.
                run.Call("CS.GUIEntityBadgeSelect", "RequestSelectBadge", 2u, (ushort)0, worn);
                run.WaitFor("EquippedOther/Text: Worn by another character");
                run.Command("click BadgeItem(Clone)/Frame");
                // The client marks the badge as worn elsewhere and answers Equip with a system
                // message.
                run.Command("click ButtonsGroup/ButtonEquip");
                run.WaitFor("SystemMessage(Clone)/Text: Another character wears this badge.");

                // The server refuses it too.
                run.Call("CS.GUIEntityBadgeSelect", "RequestSelectBadge", 1u, (ushort)0, worn);
                // A direct request bypasses the client's check, so the server log must show its
                // own refusal naming the badge and character 2.
                run.Until(() => run.ServerLog.Contains("refused: badge " + worn + " is worn by character 2"), "the refusal");
                Assert.Equal(Defines.INVALID_ID, OnServer(run, p => p.GetCharacter(1).mBadges[0]));
            }
        }

        [Fact]
        public void LevelUpgradeWithMaterials_TheCountStopsAtTheCapacity()
        {
            using (GameRun run = new GameRun())
            {
                OpenSlot(run, 1);
                run.Command("click BadgeItem(Clone)/Frame");   // kind 2, level 9 with 3,000 of 5,000 experience
                run.WaitFor(Select + "Level: Lv. 9");
                run.Command("click ButtonsGroup/ButtonLevelUpgrade");
                // Count reads selected/owned: the two materials pre-selected already cover the
                // 2,000 experience the level-9 badge lacks for level 10.
                run.WaitFor("Material_0/CountGroup/Count: 2/10");
                run.Command("click Material_0/CountGroup/ButtonAdd");
                string screen = run.WaitFor("SystemMessage(Clone)/Text: Enough material selected.");
                // Add is refused and the selection stays at 2.
                Assert.Contains("Material_0/CountGroup/Count: 2/10", screen);

                run.Command("click Panel/ButtonLevelUpgrade");
                run.WaitFor("BadgeLevelUpgradeResult(Clone)/Panel/ExperienceGroup/Level: Lv. 10");
                run.Command("click BadgeLevelUpgradeResult(Clone)");
                screen = run.WaitFor(Select + "Level: Lv. 10");
                // Owned materials fall from 10 to 8 (10 − 2) and none stay selected; the badge
                // reaches its cap, 10/10.
                Assert.Contains("Material_0/CountGroup/Count: 0/8", screen);
                Assert.Contains("BadgeLevelUpgrade(Clone)/Panel/BadgeGroup/Level: Lv. 10/10", screen);
                Assert.Contains("MoneyBar(Clone)/Money_0/Text: 5,000", screen);
                // The server holds level 10 with experience 0.
                Assert.Equal((10, 0L), OnServer(run, p => { BadgeStats b = p.Badges.Find(x => x.mStats.mKind == 2).mStats; return ((int)b.mLevel, b.mExperience); }));
            }
        }

        [Fact]
        public void RankUpgrade()
        {
            using (GameRun run = new GameRun())
            {
                OpenSlot(run, 0);
                run.Command("click BadgeItem(Clone)/Frame");   // kind 1, level 10: the cap of rank 1
                string screen = run.WaitFor(Select + "Level: Lv. 10");
                Assert.Contains("5%", Text(screen, Select + "StatGroup/Ability/Ability"));
                run.Command("click ButtonsGroup/ButtonRankUpgrade");
                // The next rank raises the level cap from 10 to 20, shown in color.
                screen = run.WaitFor("BadgeRankUpgrade(Clone)/Panel/BadgeGroup_Next/Level: Lv. 10/<color=#FEF105FF>20</color>");
                Assert.Contains("BadgeRankUpgradeCost(Clone)/Cost: 5,000", screen);
                run.Command("click Panel/ButtonOK");
                // Waits for the money and the result window together, as either may appear first.
                run.WaitFor(s => s.Contains("MoneyBar(Clone)/Money_0/Text: 5,000") && s.Contains("BadgeRankUpgradeResult(Clone)"), "the money taken and the result");
                run.Command("click BadgeRankUpgradeResult(Clone)");
                screen = run.WaitFor(Select + "Level: Lv. 10");
                Assert.Contains("10%", Text(screen, Select + "StatGroup/Ability/Ability"));   // the ability's rank-2 value
                // Rank 2 on the server, and the rank-upgrade material balance reads 5.
                Assert.Equal((2, 5L), OnServer(run, p => ((int)p.Badges.Find(b => b.mStats.mKind == 1).mStats.mRank,
                    p.Info.mMoney[(int)CurrencyType.CRT_BADGE_RANK_UPGRADE_MATERIAL_0])));
            }
        }

        [Fact]
        public void ReforgeTheAbility_KeepOldThenApply()
        {
            using (GameRun run = new GameRun())
            {
                // Records the ability text shown and the ability id the server holds, to compare
                // after revert and apply.
                string old = Text(OpenSlot(run, 2), Select + "StatGroup/Ability/Ability");
                uint oldKind = OnServer(run, p => p.Badges.Find(b => b.mStats.mKind == 3).mStats.mAbility);
                const string NewAbility = "BadgeReforge(Clone)/Panel/BadgeGroup/AbilityGroup_New/Ability/Ability";

                run.Command("click ButtonsGroup/ButtonReforge");
                run.WaitFor("Messagebox(Clone)/Panel/Message: Reforge the ability for Gold x20?");
                run.Command("click Messagebox(Clone)/Panel/ButtonOK");
                Assert.NotEqual(old, Text(run.WaitFor(NewAbility), NewAbility));
                run.Command("click Panel/ButtonRevert");
                // Lets the reforge window close before the dump is read.
                run.Frames(0.3);
                // The premium balance of 80 shows the Gold x20 charge was taken even though the
                // result is reverted.
                string screen = run.WaitFor("MoneyBar(Clone)/Money_Premium/Text: 80");
                Assert.DoesNotContain("BadgeReforge(Clone)", screen);
                Assert.Equal(old, Text(screen, Select + "StatGroup/Ability/Ability"));
                // Revert keeps the server's ability id unchanged.
                Assert.Equal(oldKind, OnServer(run, p => p.Badges.Find(b => b.mStats.mKind == 3).mStats.mAbility));

                run.Command("click ButtonsGroup/ButtonReforge");
                run.WaitFor("Messagebox(Clone)/Panel/Message");
                run.Command("click Messagebox(Clone)/Panel/ButtonOK");
                // The offered ability's text is what the selected badge must show once Apply is
                // clicked.
                string offered = Text(run.WaitFor(NewAbility), NewAbility);
                run.Command("click Panel/ButtonApply");
                run.WaitFor(Select + "StatGroup/Ability/Ability: " + offered);
                // Apply replaces the server's ability id.
                Assert.NotEqual(oldKind, OnServer(run, p => p.Badges.Find(b => b.mStats.mKind == 3).mStats.mAbility));
            }
        }

        [Fact]
        public void SalvageABadgeAfterItsConfirmBox_ItsEmptySlotThenShowsNoBadge()
        {
            using (GameRun run = new GameRun())
            {
                OpenSlot(run, 2);   // kind 3, the only badge of slot 2
                run.Command("click ButtonsGroup/ButtonSalvage");
                run.WaitFor("Messagebox(Clone)/Panel/Message: Salvage this badge for materials?");
                run.Command("click Messagebox(Clone)/Panel/ButtonCancel");
                // After Cancel, the badge must still be shown and no salvage message may reach the
                // server.
                run.Frames(0.5);
                Assert.Contains(Select + "Name", run.Show());
                Assert.DoesNotContain("MSG_BADGE_SALVAGE", run.ServerLog);

                run.Command("click ButtonsGroup/ButtonSalvage");
                run.WaitFor("Messagebox(Clone)/Panel/Message");
                run.Command("click Messagebox(Clone)/Panel/ButtonOK");
                run.WaitFor("RewardNotify(Clone)/Panel/Group/RewardItem2(Clone)/Count: 5");   // a normal badge's base
                run.Command("click RewardNotify(Clone)/Panel/ButtonOK");
                Assert.DoesNotContain(Select + "Name", run.Show());
                // Level-upgrade material 0 goes from the starting 10 to 15 (10 + the 5 rewarded).
                Assert.Equal(15L, OnServer(run, p => p.Info.mMoney[(int)CurrencyType.CRT_BADGE_LEVEL_UPGRADE_MATERIAL_0]));

                run.Command("click Background/ButtonClose");
                run.Command("click Panel_Badges/Badge_2");
                // With its only badge salvaged, slot 2 answers a click with a system message
                // instead of a list.
                run.WaitFor("SystemMessage(Clone)/Text: No badge for this slot.");
            }
        }

        [Fact]
        public void ExchangeChipsInTheDepot_AndViewMaterials()
        {
            using (GameRun run = new GameRun())
            {
                run.EnterHall("Hero");
                run.Command("click GroupButton/ButtonDepot");
                // A full 30/30 stack of character chips is what the exchange needs.
                run.WaitFor("CharacterChipItem(Clone)/Count: 30/30");
                run.Command("click ButtonExchange");
                run.WaitFor("Messagebox(Clone)/Panel/Message: Exchange the chips?");
                run.Command("click Messagebox(Clone)/Panel/ButtonOK");
                run.WaitFor("RewardNotify(Clone)/Panel/Group/RewardItem2(Clone)/Name: Guardian");
                run.Command("click RewardNotify(Clone)/Panel/ButtonOK");
                Assert.DoesNotContain("CharacterChipItem", run.Show());
                // The Guardian reward is a new character 2 on the server, and the chip item leaves
                // the depot.
                Assert.NotNull(OnServer(run, p => p.GetCharacter(2)));

                run.Command("click Tab_BadgeChip");
                // Badge chip counts read owned/needed: 12/10 can be exchanged, 5/20 cannot.
                string screen = run.WaitFor("BadgeChipItem(Clone)/Count: 12/10");
                Assert.Contains("BadgeChipItem(Clone)/Count: 5/20", screen);
                run.Command("click ButtonExchange");   // only the full stack has the button
                run.WaitFor("Messagebox(Clone)/Panel/Message");
                run.Command("click Messagebox(Clone)/Panel/ButtonOK");
                screen = run.WaitFor("RewardNotify(Clone)/Panel/Group/RewardItem2(Clone)/Name: <color=#60CC52FF>Iron hunter badge</color>");
                // The exchange takes 10 of the 12 chips; 2/10 is below the need, so no exchange
                // button remains.
                Assert.Contains("BadgeChipItem(Clone)/Count: 2/10", screen);
                Assert.DoesNotContain("ButtonExchange", screen);
                // The exchanged badge is kind 1, so the player now owns two of that kind.
                Assert.Equal(2, OnServer(run, p => p.Badges.Count(b => b.mStats.mKind == 1)));
                run.Command("click RewardNotify(Clone)/Panel/ButtonOK");

                run.Command("click Tab_Material");
                screen = run.WaitFor("MaterialItem(Clone)/Count:");
                // Material counts in the tab's order; the first x10 is the level-upgrade material
                // 0 a new player owns.
                Assert.Equal(new[] { " x10", " x3", " x1", " x10", " x5" },
                    screen.Split('\n').Where(l => l.Contains("MaterialItem(Clone)/Count:")).Select(l => l.Substring(l.IndexOf(": ") + 2).TrimEnd('\r')));
            }
        }
    }
}
