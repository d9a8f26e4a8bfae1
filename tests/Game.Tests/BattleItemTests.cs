using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using CS;
using GameServer;
using Xunit;

namespace Game.Tests
{
    /// <summary>Items in battle (loadout, loot, inventory, drop, switch, reload, use, throw) and vehicles, typed as a
    /// player does, against the stand-in battle server.</summary>
    [Collection("Engine")]
    public class BattleItemTests
    {
        const string Storage = "Inventory(Clone)/Storage/Scroll View/Viewport/Content/InventoryStorageSlot(Clone)/";
        const string Weapons = "Inventory(Clone)/Weapon/InventoryWeaponSlot(Clone)/";

        /// <summary>A solo battle without bots; the loot around the player has been auto-picked (all but the grenade,
        /// which the setting does not pick) and the inventory is open.</summary>
        static GameRun Battle()
        {
            GameRun run = new GameRun(configure: s => { s.BattleQueueTime = 0.5f; s.BattleDuration = 120f; s.BattleBots = 0; });
            run.EnterHall("Hero");
            run.Command("click ButtonBattle");
            run.WaitFor("BattleScore(Clone)/TitleBG/Title: Alive");
            run.Until(() => run.Server.Battle.Battles.Values.Single().Loots.Count <= 1, "the loot picked up", 10);
            run.Command("key Tab");
            run.WaitFor(s => s.Contains(Storage + "Name: 5.56mm ammo") && Listed(s, "InventoryLootSlotItem(Clone)/Name: ").SequenceEqual(new[] { "Frag grenade" }),
                "the picked loot taken in");
            return run;
        }

        static BattleUnit Unit(GameRun run) => run.Server.Battle.Battles.Values.Single().Players[0].Unit;

        /// <summary>What the inventory window lists under a path, in order.</summary>
        static List<string> Listed(string screen, string path) =>
            Regex.Matches(screen, Regex.Escape(path) + "(.*)").Select(m => m.Groups[1].Value.Trim()).ToList();

        /// <summary>The loot a unit finds around it goes where the server puts it too: ammunition onto its stack of the
        /// same kind, other stackables into free storage slots, a gun into the free slot its kind fits, a helmet into
        /// the helmet slot; a request for a slot the item does not fit is refused.</summary>
        [Fact]
        public void LootGoesIntoTheRightInventorySlot()
        {
            using (GameRun run = Battle())
            {
                string screen = run.Show();
                Assert.Equal(new[] { "Name: UMP submachine gun", "Name: M4 rifle" }, Listed(screen, Weapons).Where(s => s.StartsWith("Name")));
                lock (run.Server.Lock)
                {
                    BattleUnit u = Unit(run);
                    Assert.Equal(ServerBattle.LOADOUT_AMMO + 30, u.Inventory.GetStorageSlot(0).GetItem().GetCount());
                    Assert.Equal("M4 rifle", u.Inventory.GetWeaponSlot((ushort)WeaponSlot.WS_2).GetItem().GetName());
                    Assert.Equal(2002u, u.Inventory.GetEquipmentSlot((ushort)EquipmentSlot.ES_HELMET).GetItem().GetKind());
                    // The window lists storage by slot: the server's slots hold the same items.
                    List<string> server = new List<string>();
                    for (ushort pos = 0; pos < u.Inventory.GetStorageCapacity(); pos++)
                        if (u.Inventory.GetStorageSlot(pos).GetItem() != null) server.Add("Name: " + u.Inventory.GetStorageSlot(pos).GetItem().GetName());
                    Assert.Equal(server, Listed(screen, Storage).Where(s => s.StartsWith("Name")));
                    Assert.Equal(Regex.Match(screen, @"Storage/TitleBG/Title: \d+/(\d+)").Groups[1].Value, u.Inventory.GetStorageCapacity().ToString());
                }
                uint grenade;
                lock (run.Server.Lock) grenade = run.Server.Battle.Battles.Values.Single().Loots.Single().Id;
                object controller = run.Call("CS.Utility", "GetLocalController");
                Type slotType = run.Type("CS.ItemSlotType");
                controller.GetType().GetMethod("Loot", new[] { typeof(uint), typeof(ushort), slotType, typeof(ushort), typeof(ushort) })
                    .Invoke(controller, new object[] { grenade, (ushort)0, Enum.ToObject(slotType, (int)ItemSlotType.IST_WEAPON), (ushort)0, (ushort)2 });
                run.Until(() => run.ServerLog.Contains("<- MSG_LOOT loot=" + grenade), "the loot request handled");
                Assert.DoesNotContain("-> MSG_LOOT unit=1 loot=" + grenade, run.ServerLog);
                Assert.Contains("InventoryLootSlot(Clone)/Name: Frag grenade", run.Show());
            }
        }

        /// <summary>A loot is picked from the list of what lies near, weapons are swapped by dragging one slot onto the
        /// other, and G drops the weapon in hand, which then lies near as a loot.</summary>
        [Fact]
        public void LootMoveAndDrop()
        {
            using (GameRun run = Battle())
            {
                run.Command("click InventoryLootSlot(Clone)");
                run.WaitFor(Storage + "Name: Frag grenade");
                run.Command("drag InventoryWeaponSlot(Clone)#1 InventoryWeaponSlot(Clone)#2");
                run.WaitFor(shown => Listed(shown, Weapons).Where(s => s.StartsWith("Name")).SequenceEqual(new[] { "Name: M4 rifle", "Name: UMP submachine gun" }),
                    "the weapons swapped");
                run.Command("key Escape");
                run.Command("key G");
                string screen = run.WaitFor("InventoryLootSlot(Clone)/Name: UMP submachine gun");
                Assert.Contains("WeaponBarSlot(Clone)/Hotkey: 1", screen);
                Assert.DoesNotContain("WeaponBarSlot(Clone)/Hotkey: 2", screen);
                lock (run.Server.Lock)
                {
                    BattleUnit u = Unit(run);
                    Assert.Equal(1u, u.Inventory.GetStorageItemTotalCount(ItemType.IT_THROWABLE, 3001));
                    Assert.Equal("M4 rifle", u.Weapon.GetName());
                    Assert.Null(u.Inventory.GetWeaponSlot(1).GetItem());
                    Assert.Equal("UMP submachine gun", u.Battle.Loots.Single().GetSlot(0).GetItem().GetName());
                }
            }
        }

        /// <summary>2 takes the looted rifle in hand; R loads it from the storage's 5.56 ammunition.</summary>
        [Fact]
        public void SwitchWeaponAndReload()
        {
            using (GameRun run = Battle())
            {
                run.Command("key Escape");
                run.Command("key Alpha2");
                run.WaitFor("WeaponBarSlot(Clone)/WeaponBarEntry/AmmoGroup/Reserved: 60");
                run.Frames(1);
                run.Command("key R");
                string screen = run.WaitFor("WeaponBarSlot(Clone)/WeaponBarEntry/AmmoGroup/Loaded: 30", 6);
                Assert.Contains("AmmoGroup/Reserved: 30", screen);
                lock (run.Server.Lock)
                    Assert.Equal(30u, Unit(run).Inventory.GetStorageItemTotalCount(ItemType.IT_AMMUNITION, 6002));
            }
        }

        /// <summary>6 takes a bandage, a tap uses it (one fewer after the cast); 5 takes the looted grenade, a tap throws
        /// it (gone from the inventory; it explodes where it lands).</summary>
        [Fact]
        public void UseAConsumableAndThrowAGrenade()
        {
            using (GameRun run = Battle())
            {
                run.Command("click InventoryLootSlot(Clone)");
                run.WaitFor(Storage + "Name: Frag grenade");
                run.Command("key Escape");
                run.Command("key Alpha6");
                run.Frames(0.5);
                run.Command("press 900 360");
                run.Command("wait 4.5");
                run.Command("key Tab");
                run.WaitFor(s => s.Contains(Storage + "Name: Frag grenade") && Listed(s, Storage + "Name: Bandage").Count == 1, "one bandage used");
                Assert.Contains("-> MSG_USE unit=1", run.ServerLog);
                run.Command("key Escape");
                run.Command("key Alpha5");
                run.Frames(0.5);
                run.Command("press 900 360");
                run.Frames(1);
                run.Command("key Tab");
                run.WaitFor(s => s.Contains(Storage + "Name: Bandage") && !s.Contains("Frag grenade"), "the grenade thrown");
                run.Until(() => run.ServerLog.Contains("-> MSG_THROWABLE_EXPLODE"), "the explosion");
            }
        }

        /// <summary>F mounts the vehicle standing beside the player, W drives it (the server moves it and the client
        /// follows), F gets off there.</summary>
        [Fact]
        public void MountDriveAndUnmountAVehicle()
        {
            using (GameRun run = Battle())
            {
                run.Command("key Escape");
                float start;
                lock (run.Server.Lock) start = run.Server.Battle.Battles.Values.Single().Vehicles.Single().Position.z;
                run.Command("key F");
                run.WaitFor("VehicleNameBoard(Clone)/HealthBar/HealthText");
                lock (run.Server.Lock) Assert.NotNull(Unit(run).Mount);
                run.Command("key W 1.5");
                run.Frames(3);
                run.Command("key F");
                run.WaitFor(s => !s.Contains("VehicleNameBoard(Clone)"), "off the vehicle");
                run.Frames(1);
                lock (run.Server.Lock)
                {
                    ServerVehicle v = run.Server.Battle.Battles.Values.Single().Vehicles.Single();
                    BattleUnit u = Unit(run);
                    Assert.Null(u.Mount);
                    Assert.True(v.Position.z > start + 10f, "driven " + (v.Position.z - start));
                    // Where the client puts its unit after getting off: beside the vehicle where it stopped.
                    Assert.True(UnityEngine.Vector3.Distance(u.Position, v.Position) < 3f, u.Position + " " + v.Position);
                }
            }
        }
    }
}
