// Stand-in for the game's battle server, items (no server code exists here): every unit's inventory is kept in the
// game's own types (Inventory, ItemSlot, Item*), and a loot, drop or move is applied by the rules the client's Unit
// applies to the same message, so both sides hold the same slots; where the client reads more than the fixed fields
// (a split stack's new item id, the loot of a displaced or dropped item, a skin applied to a looted weapon), the server
// writes what it decided. A unit enters with a loadout (a gun loaded and spare ammunition), loot from LootNodeData lies
// around each player at the begin, the held weapon is switched, a gun reloaded from the storage's ammunition, a
// consumable used after its cast time and a throwable tossed when the operation ends (BattleServer.Combat.cs calls
// OperateHeld / StopOperateHeld from its operate handlers).
using System;
using System.Collections.Generic;
using System.Linq;
using CS;
using UnityEngine;

namespace GameServer
{
    /// <summary>A loot lying in a battle: its item slots are numbered 0..n-1, as the client's Loot numbers them.</summary>
    public sealed class ServerLoot
    {
        public readonly uint Id;
        public readonly Vector3 Position;
        public readonly Quaternion Rotation;
        public readonly ItemSlotManager Slots = new ItemSlotManager();

        public ServerLoot(uint id, Vector3 position, float yaw)
        {
            Id = id;
            Position = position;
            Rotation = Quaternion.Euler(0f, yaw, 0f);
        }

        public ItemSlot GetSlot(ushort pos) => pos < Slots.GetNumSlots() ? Slots.GetSlot(pos) : null;
        public bool IsEmpty => Slots.GetNumSlotsWithItem() == 0;
    }

    public sealed partial class BattleUnit
    {
        /// <summary>Storage, weapon and equipment slots, as the client's Unit holds them.</summary>
        public readonly Inventory Inventory = new Inventory();
        /// <summary>The item in hand (null: fists), as the client picks it.</summary>
        public Item Weapon;
        /// <summary>The talents the client gives the unit (a player's, from its profile).</summary>
        public uint[] Talents = new uint[0];
        internal ItemGun Reloading;
        /// <summary>The consumable being used or the throwable being prepared, and since when (ms tick).</summary>
        internal Item Casting;
        internal long CastStart;
    }

    public sealed partial class BattlePlayer
    {
        /// <summary>MSG_BATTLE_LOADED sent and the battle's loots and vehicles with it; later ones follow as they spawn.</summary>
        internal bool Begun;
    }

    public sealed partial class ServerBattle
    {
        /// <summary>The loadout: this gun, loaded, and this much of its ammunition in storage.</summary>
        public const uint LOADOUT_GUN = 1002, LOADOUT_AMMO = 60;

        public readonly List<ServerLoot> Loots = new List<ServerLoot>();

        /// <summary>Reloading takes ammunition from storage, except in the modes whose client class says it is free.</summary>
        public bool AmmoConsumed => Mode != BattleMode.BM_DEATHMATCH && Mode != BattleMode.BM_ZOMBIE && Mode != BattleMode.BM_TUTORIAL;

        /// <summary>A new item with a fresh id, of the class the client's Battle.AddItem makes for the type.</summary>
        public Item NewItem(ItemType type, uint kind, uint count)
        {
            uint id = NewId();
            Item item = null;
            if (type == ItemType.IT_MELEE) item = new ItemMelee(id, kind);
            else if (type == ItemType.IT_GUN) item = new ItemGun(id, kind);
            else if (type == ItemType.IT_EQUIPMENT)
            {
                EquipmentData data = EquipmentDataManager.Instance.GetData(kind);
                item = data.mSubType == (int)EquipmentType.ET_VEST || data.mSubType == (int)EquipmentType.ET_HELMET ? new ItemArmor(id, data) : new ItemEquipment(id, data);
            }
            else if (type == ItemType.IT_THROWABLE) item = new ItemThrowable(id, kind);
            else if (type == ItemType.IT_CONSUMABLE) item = new ItemConsumable(id, kind);
            else if (type == ItemType.IT_ATTACHMENT) item = new ItemAttachment(id, kind);
            else if (type == ItemType.IT_AMMUNITION) item = new ItemAmmunition(id, kind);
            item.SetCount(count);
            return item;
        }

        /// <summary>A unit's items at the start (and at a respawn): storage and weapons emptied, the loadout gun in the
        /// first slot that takes it, loaded, its ammunition in storage, and the gun in hand.</summary>
        public void Loadout(BattleUnit u)
        {
            if (u.Mount != null) BattleServer.Unmount(u);
            u.Inventory.GetStorageSlots().ClearItems();
            u.Inventory.GetWeaponSlots().ClearItems();
            if (u.Owner != null) u.Talents = u.Owner.Player.Info.mTalents.ToArray();
            ItemGun gun = (ItemGun)NewItem(ItemType.IT_GUN, LOADOUT_GUN, 1);
            gun.SetSkin(BattleServer.SkinFor(u, SkinApplicableType.SAT_GUN, LOADOUT_GUN));
            gun.SetAmmo(gun.GetStats().mMagazineSize);
            for (ushort pos = 0; pos <= (ushort)WeaponSlot.WS_END; pos++)
                if (Utility.IsSuitable(ItemType.IT_GUN, gun.GetSubType(), (WeaponSlot)pos)) { u.Inventory.GetWeaponSlot(pos).SetItem(gun); break; }
            BattleServer.CalcCapacity(u);
            u.Inventory.GetStorageSlot(0).SetItem(NewItem(ItemType.IT_AMMUNITION, gun.GetData().mAmmunition, LOADOUT_AMMO));
            u.Weapon = u.Inventory.PickWeapon();
        }

        public ServerLoot NewLoot(Vector3 position, float yaw)
        {
            ServerLoot loot = new ServerLoot(NewId(), new Vector3(position.x, Map.mHeight, position.z), yaw);
            Loots.Add(loot);
            return loot;
        }
    }

    public static class ItemRecords
    {
        /// <summary>Item data as Item.Read and its overrides read it: count; a skinnable item's skin; a gun's modified
        /// flag and loaded ammunition; equipment's body type.</summary>
        public static Packet ItemData(this Packet p, Item item)
        {
            p.U32(item.GetCount());
            ItemSkinnable skinnable = item as ItemSkinnable;
            if (skinnable != null)
            {
                p.Bool(skinnable.GetSkin() != null);
                if (skinnable.GetSkin() != null) p.SkinStats(skinnable.GetSkin());
            }
            ItemGun gun = item as ItemGun;
            if (gun != null) p.Bool(gun.GetModifyData() != null).U32(gun.GetAmmo());
            ItemEquipment equipment = item as ItemEquipment;
            if (equipment != null) p.U16((ushort)equipment.GetBody());
            return p;
        }

        /// <summary>u32 id, u16 type, u32 kind, item data.</summary>
        public static Packet Item(this Packet p, Item item) =>
            p.Begin("Item", item.GetID() + ":" + item.GetKind()).U32(item.GetID()).U16((ushort)item.GetItemType()).U32(item.GetKind()).ItemData(item).End();

        /// <summary>One inventory section of Unit.ReadItems: u16 n, n × (u16 pos, item); a gun in the weapon section
        /// carries its attachments the same way.</summary>
        public static Packet Section(this Packet p, BattleUnit u, InventorySlotFlags section)
        {
            List<ItemSlot> slots = new List<ItemSlot>();
            if (section == InventorySlotFlags.ISF_STORAGE) u.Inventory.GetStorageSlots().GetSlotsWithItem(ref slots);
            else if (section == InventorySlotFlags.ISF_WEAPON) u.Inventory.GetWeaponSlots().GetSlotsWithItem(ref slots);
            else
            {
                u.Inventory.GetEquipmentSlots().GetSlotsWithItem(ref slots);
                bool appearance = section == InventorySlotFlags.ISF_EQUIPMENT_APPEARANCE;
                slots = slots.Where(s => s.GetPosition() >= (ushort)EquipmentSlot.ES_VISUAL_BEGIN == appearance).ToList();
            }
            p.U16((ushort)slots.Count);
            foreach (ItemSlot slot in slots)
            {
                p.U16(slot.GetPosition()).Item(slot.GetItem());
                ItemGun gun = slot.GetItem() as ItemGun;
                if (gun != null && section == InventorySlotFlags.ISF_WEAPON) p.Section(gun.GetAttachmentSlots());
            }
            return p;
        }

        static Packet Section(this Packet p, ItemSlotManager manager)
        {
            List<ItemSlot> slots = new List<ItemSlot>();
            manager.GetSlotsWithItem(ref slots);
            p.U16((ushort)slots.Count);
            foreach (ItemSlot slot in slots) p.U16(slot.GetPosition()).Item(slot.GetItem());
            return p;
        }

        /// <summary>Loot.Read: position, then rotation w, x, y, z.</summary>
        public static Packet Loot(this Packet p, ServerLoot l) =>
            p.F32(l.Position.x).F32(l.Position.y).F32(l.Position.z).F32(l.Rotation.w).F32(l.Rotation.x).F32(l.Rotation.y).F32(l.Rotation.z);

        /// <summary>A loot as MSG_LOOT(S)_SPAWN carries it: u32 id, loot, u16 n, n full item records.</summary>
        public static Packet SpawnedLoot(this Packet p, ServerLoot l)
        {
            List<ItemSlot> slots = new List<ItemSlot>();
            l.Slots.GetSlotsWithItem(ref slots);
            p.Begin("Loot", l.Id).U32(l.Id).Loot(l).U16((ushort)slots.Count);
            foreach (ItemSlot slot in slots.OrderBy(s => s.GetPosition())) p.Item(slot.GetItem());
            return p.End();
        }
    }

    public sealed partial class BattleServer
    {
        /// <summary>Loot is taken within this distance of the server's position of the unit (the client's limit plus
        /// the distance one status period can leave between them).</summary>
        const float LOOT_REACH = 4f;
        /// <summary>The tutorial's loot lies where its client's loot step expects the player.</summary>
        static readonly Vector3 TutorialLoot = new Vector3(198.8f, 15f, 215.4f);

        /// <summary>The skin the unit's player applies to items of this kind (the unit record's skins), or null.</summary>
        internal static SkinStats SkinFor(BattleUnit u, SkinApplicableType type, uint kind) =>
            u.Skins.Find(s => { SkinData d = SkinDataManager.Instance.GetData(s.mKind); return d != null && d.mApplicableType == (ushort)type && d.mApplicableKind == kind; });

        /// <summary>Storage capacity as Unit.ApplyStats and Unit.CalcStorageCapacity give it: the unit kind's, talent 5's
        /// bonus, then the character skin, the weapons' skins and the equipment's own and skins' capacity.</summary>
        internal static void CalcCapacity(BattleUnit u)
        {
            ushort capacity = UnitDataManager.Instance.GetData(u.Kind).mInventoryCapacity;
            TalentData talent5 = u.Talents.Contains((uint)TalentKind.TK_5) ? TalentDataManager.Instance.GetData((uint)TalentKind.TK_5) : null;
            if (talent5 != null) capacity += (ushort)talent5.mData[0];
            u.Inventory.SetStorageBaseCapacity(capacity);
            CharacterSkinData skin = CharacterSkinDataManager.Instance.GetData(u.Skin);
            float extra = skin != null ? Utility.GetCharacterSkinStat(skin, ItemStat.IS_CAPACITY) : 0f;
            List<Item> items = new List<Item>();
            u.Inventory.GetWeaponSlots().GetItems(items);
            foreach (Item item in items)
                if (item is ItemGun || item is ItemMelee) extra += ((ItemSkinnable)item).GetSkinAttribute(SkinAttribute.SA_CAPACITY);
            items.Clear();
            u.Inventory.GetEquipmentSlots().GetItems(items);
            foreach (ItemEquipment e in items.OfType<ItemEquipment>()) extra += e.GetSkinAttribute(SkinAttribute.SA_CAPACITY) + e.GetCapacity();
            u.Inventory.SetStorageExtraCapacity(extra);
        }

        /// <summary>Sent with MSG_BATTLE_BEGIN: the first time, the loot of every LootNodeData row is laid around the
        /// player (in the tutorial, around its loot point) and a vehicle beside it (BattleServer.Vehicles.cs), shown to
        /// the players already in; then the player gets every loot and vehicle of the battle.</summary>
        void SendWorld(ServerBattle b, BattlePlayer p)
        {
            if (!p.Begun)
            {
                List<ServerLoot> spawned = SpawnLoot(b, b.Mode == BattleMode.BM_TUTORIAL ? TutorialLoot : p.Unit.Position);
                Packet others = new Packet(NetMessage.MSG_LOOTS_SPAWN).U32((uint)(NetPacketBatchFlags.NPBF_HEAD | NetPacketBatchFlags.NPBF_TAIL)).U32((uint)spawned.Count, "n");
                foreach (ServerLoot l in spawned) others.SpawnedLoot(l);
                foreach (BattlePlayer o in b.Players.Where(x => x.Begun)) Send(o, others);
                SpawnVehicle(b, p);
            }
            Packet all = new Packet(NetMessage.MSG_LOOTS_SPAWN).U32((uint)(NetPacketBatchFlags.NPBF_HEAD | NetPacketBatchFlags.NPBF_TAIL)).U32((uint)b.Loots.Count, "n");
            foreach (ServerLoot l in b.Loots) all.SpawnedLoot(l);
            Send(p, all);
            SendVehicles(b, p);
            p.Begun = true;
        }

        /// <summary>One loot per LootNodeData row with loot (Tables.LootNodes), on an arc behind the position (away from
        /// where the vehicle stands), nearer for lower kinds.</summary>
        List<ServerLoot> SpawnLoot(ServerBattle b, Vector3 at)
        {
            List<ServerLoot> spawned = new List<ServerLoot>();
            foreach ((ItemType Type, uint Kind, uint Count)[] items in Tables.LootNodes)
            {
                int i = spawned.Count;
                float angle = Mathf.PI * (0.5f + i * 0.25f), radius = 1.2f + 0.3f * i;
                ServerLoot loot = b.NewLoot(at + new Vector3(Mathf.Cos(angle), 0f, Mathf.Sin(angle)) * radius, i * 40f);
                foreach (var item in items) loot.Slots.GetSlot(loot.Slots.GetNumSlots()).SetItem(b.NewItem(item.Type, item.Kind, item.Count));
                spawned.Add(loot);
            }
            return spawned;
        }

        /// <summary>A player's unit able to act on its items: standing, in a running battle, not mounted.</summary>
        BattleUnit ActingUnit(Session s)
        {
            BattlePlayer p = PlayerOf(s);
            return p != null && p.Battle.Phase == BattlePhase.Running && p.Unit.Standing && p.Unit.Mount == null ? p.Unit : null;
        }

        /// <summary>u32 loot, u16 srcPos, u16 destType, u16 destHostPos, u16 destPos: the item of the loot's slot goes to
        /// the slot the client chose, by Unit.Loot's rules; the reply to all carries what the rules need read.</summary>
        [Handler(NetMessage.MSG_LOOT)]
        void HandleLoot(Session s, Reader r)
        {
            uint id = r.U32("loot");
            ushort srcPos = r.U16("src"), destType = r.U16("destType"), destHostPos = r.U16("destHost"), destPos = r.U16("dest");
            BattleUnit u = ActingUnit(s);
            if (u == null) return;
            ServerBattle b = u.Battle;
            ServerLoot loot = b.Loots.Find(l => l.Id == id);
            ItemSlot src = loot != null && Vector3.Distance(u.Position, loot.Position) <= LOOT_REACH ? loot.GetSlot(srcPos) : null;
            if (src == null || src.GetItem() == null) return;
            Packet reply = new Packet(NetMessage.MSG_LOOT).U32(u.Id, "unit").U32(id, "loot").U16(srcPos, "src").U16(destType, "destType").U16(destHostPos, "destHost").U16(destPos, "dest");
            if (!Loot(b, u, src, (ItemSlotType)destType, destHostPos, destPos, reply)) return;
            if (loot.IsEmpty) b.Loots.Remove(loot);
            Broadcast(b, reply);
        }

        static bool Loot(ServerBattle b, BattleUnit u, ItemSlot src, ItemSlotType destType, ushort destHostPos, ushort destPos, Packet tail)
        {
            Inventory inv = u.Inventory;
            Item item = src.GetItem();
            if (destType == ItemSlotType.IST_STORAGE)
            {
                if (Utility.IsEquippableWeapon(item.GetItemType()) || item.GetItemType() == ItemType.IT_EQUIPMENT || inv.GetStorageCapacityForItem(item) <= 0)
                    return false;
                while (src.GetItem() != null && src.GetItem().GetCount() > 0)
                {
                    ItemSlot dest = inv.GetStorageSlotForItem(item.GetItemType(), item.GetKind());
                    if (dest == null) break;
                    MoveItem(b, u, src, dest, Math.Min(src.GetItem().GetCount(), dest.GetCapacityForItem(src.GetItem())), false, tail);
                }
                return true;
            }
            if (destType == ItemSlotType.IST_WEAPON || destType == ItemSlotType.IST_EQUIPMENT)
            {
                bool weapon = destType == ItemSlotType.IST_WEAPON;
                if (weapon ? !Utility.IsEquippableWeapon(item.GetItemType()) || !Utility.IsSuitable(item.GetItemType(), item.GetSubType(), (WeaponSlot)destPos)
                    : !Utility.IsSuitable(item.GetItemType(), item.GetSubType(), (EquipmentSlot)destPos))
                    return false;
                ItemSlot dest = weapon ? inv.GetWeaponSlot(destPos) : inv.GetEquipmentSlot(destPos);
                if (dest == null) return false;
                Item replaced = dest.GetItem();
                if (replaced != null && !FreeCapacity(u, Capacity(replaced) - Capacity(item))) return false;
                if (!MoveItem(b, u, src, dest, item.GetCount(), false, tail)) return false;
                SkinStats skin = SkinFor(u, weapon ? (item is ItemGun ? SkinApplicableType.SAT_GUN : SkinApplicableType.SAT_MELEE) : SkinApplicableType.SAT_EQUIPMENT, item.GetKind());
                tail.Bool(skin != null, "skin");
                if (skin != null) { tail.SkinStats(skin); ((ItemSkinnable)item).SetSkin(skin); }
                if (weapon && (u.Weapon == null || u.Weapon == replaced)) u.Weapon = item;
                CalcCapacity(u);
                return true;
            }
            if (destType == ItemSlotType.IST_ATTACHMENT)
            {
                ItemGun gun = inv.GetWeaponSlot(destHostPos)?.GetItem() as ItemGun;
                ItemAttachment attachment = item as ItemAttachment;
                ItemSlot dest = attachment != null && gun != null && Utility.IsSuitable(attachment.GetData(), gun.GetData(), destPos) ? gun.GetAttachmentSlot(destPos) : null;
                if (dest == null || !MoveItem(b, u, src, dest, item.GetCount(), false, tail)) return false;
                gun.RecalcStats();
                return true;
            }
            return false;
        }

        /// <summary>The storage capacity an item in a weapon or equipment slot gives.</summary>
        static float Capacity(Item item) =>
            ((item as ItemSkinnable)?.GetSkinAttribute(SkinAttribute.SA_CAPACITY) ?? 0f) + ((item as ItemEquipment)?.GetCapacity() ?? 0);

        /// <summary>Giving up this much capacity: the storage's last slots are emptied toward the front first, or the
        /// change is refused (Inventory's own rule).</summary>
        static bool FreeCapacity(BattleUnit u, float lost)
        {
            if (lost <= 0f) return true;
            ushort slots = u.Inventory.CalcStorageCapacityLoss(lost);
            return u.Inventory.IsStorageCapacityFree(slots) || u.Inventory.FreeStorageCapacity(slots);
        }

        /// <summary>u16 type, u16 hostPos, u16 pos, u32 count: the item (a storage stack's count, else the whole item) is
        /// dropped as a loot at the unit's feet.</summary>
        [Handler(NetMessage.MSG_DROP)]
        void HandleDrop(Session s, Reader r)
        {
            ushort type = r.U16("type"), hostPos = r.U16("host"), pos = r.U16("pos");
            uint count = r.U32("count");
            BattleUnit u = ActingUnit(s);
            if (u == null) return;
            ServerBattle b = u.Battle;
            Packet reply = new Packet(NetMessage.MSG_DROP).U32(u.Id, "unit").U16(type, "type").U16(hostPos, "host").U16(pos, "pos").U32(count, "count");
            ItemSlot slot = Slot(u, (ItemSlotType)type, hostPos, pos);
            Item item = slot?.GetItem();
            if (item == null) return;
            if ((ItemSlotType)type != ItemSlotType.IST_STORAGE)
            {
                count = item.GetCount();
                if ((ItemSlotType)type != ItemSlotType.IST_ATTACHMENT && !FreeCapacity(u, Capacity(item))) return;
            }
            if (!DropItem(b, u, slot, count, reply)) return;
            if (u.Weapon == item) u.Weapon = u.Inventory.PickWeapon();
            AfterChange(u, (ItemSlotType)type, hostPos);
            Broadcast(b, reply);
        }

        /// <summary>The slot a request names (storage only below the capacity; an attachment slot of the gun in the host
        /// weapon slot), or null.</summary>
        static ItemSlot Slot(BattleUnit u, ItemSlotType type, ushort hostPos, ushort pos)
        {
            if (type == ItemSlotType.IST_STORAGE) return u.Inventory.GetStorageSlot(pos);
            if (type == ItemSlotType.IST_WEAPON) return u.Inventory.GetWeaponSlot(pos);
            if (type == ItemSlotType.IST_EQUIPMENT) return u.Inventory.GetEquipmentSlot(pos);
            if (type == ItemSlotType.IST_ATTACHMENT) return (u.Inventory.GetWeaponSlot(hostPos)?.GetItem() as ItemGun)?.GetAttachmentSlot(pos);
            return null;
        }

        static void AfterChange(BattleUnit u, ItemSlotType type, ushort hostPos)
        {
            if (type == ItemSlotType.IST_ATTACHMENT) ((ItemGun)u.Inventory.GetWeaponSlot(hostPos).GetItem()).RecalcStats();
            CalcCapacity(u);
        }

        /// <summary>u16 srcType, srcHostPos, srcPos, destType, destHostPos, destPos, u32 count: the moves Unit.MoveItem
        /// allows (storage to storage or attachment, weapon to weapon, attachment to storage or attachment), swapping
        /// with what the destination holds.</summary>
        [Handler(NetMessage.MSG_MOVE_ITEM)]
        void HandleMoveItem(Session s, Reader r)
        {
            ItemSlotType srcType = (ItemSlotType)r.U16("srcType"), destType;
            ushort srcHostPos = r.U16("srcHost"), srcPos = r.U16("src");
            destType = (ItemSlotType)r.U16("destType");
            ushort destHostPos = r.U16("destHost"), destPos = r.U16("dest");
            uint count = r.U32("count");
            BattleUnit u = ActingUnit(s);
            if (u == null) return;
            Packet reply = new Packet(NetMessage.MSG_MOVE_ITEM).U32(u.Id, "unit").U16((ushort)srcType, "srcType").U16(srcHostPos, "srcHost").U16(srcPos, "src")
                .U16((ushort)destType, "destType").U16(destHostPos, "destHost").U16(destPos, "dest").U32(count, "count");
            if (!Move(u.Battle, u, srcType, srcHostPos, srcPos, destType, destHostPos, destPos, count, reply)) return;
            Broadcast(u.Battle, reply);
        }

        static bool Move(ServerBattle b, BattleUnit u, ItemSlotType srcType, ushort srcHostPos, ushort srcPos, ItemSlotType destType, ushort destHostPos, ushort destPos, uint count, Packet tail)
        {
            ItemSlot src = Slot(u, srcType, srcHostPos, srcPos), dest = Slot(u, destType, destHostPos, destPos);
            Item item = src?.GetItem();
            if (item == null || dest == null || src == dest) return false;
            if (srcType == ItemSlotType.IST_STORAGE && destType == ItemSlotType.IST_STORAGE) { }
            else if (srcType == ItemSlotType.IST_WEAPON && destType == ItemSlotType.IST_WEAPON)
            {
                if (!Utility.IsSuitable(item.GetItemType(), item.GetSubType(), (WeaponSlot)destPos)) return false;
            }
            else if ((srcType == ItemSlotType.IST_STORAGE || srcType == ItemSlotType.IST_ATTACHMENT) && (destType == ItemSlotType.IST_ATTACHMENT || destType == ItemSlotType.IST_STORAGE))
            {
                // Into an attachment slot: the attachment fits the gun; back out of one: the item taking its place
                // (if any) fits the slot it leaves.
                ItemAttachment attachment = item as ItemAttachment;
                if (attachment == null) return false;
                if (destType == ItemSlotType.IST_ATTACHMENT && !Utility.IsSuitable(attachment.GetData(), ((ItemGun)u.Inventory.GetWeaponSlot(destHostPos).GetItem()).GetData(), destPos))
                    return false;
                if (srcType == ItemSlotType.IST_ATTACHMENT && dest.GetItem() != null
                    && !(dest.GetItem() is ItemAttachment a && Utility.IsSuitable(a.GetData(), ((ItemGun)u.Inventory.GetWeaponSlot(srcHostPos).GetItem()).GetData(), srcPos)))
                    return false;
                count = item.GetCount();
            }
            else return false;
            if (srcType != ItemSlotType.IST_STORAGE) count = item.GetCount();
            if (!MoveItem(b, u, src, dest, count, true, tail)) return false;
            if (srcType == ItemSlotType.IST_ATTACHMENT) AfterChange(u, srcType, srcHostPos);
            AfterChange(u, destType, destHostPos);
            return true;
        }

        /// <summary>Unit.MoveItem: into an empty slot the whole stack, or a split of at most one stack (the new item's id
        /// follows); onto the same kind with room a top-up that fits; otherwise only the whole stack, swapped with the
        /// destination's item or, without swap, the destination's item dropped as a loot.</summary>
        static bool MoveItem(ServerBattle b, BattleUnit u, ItemSlot src, ItemSlot dest, uint count, bool swap, Packet tail)
        {
            Item item = src.GetItem(), there = dest.GetItem();
            if (item == null || count > item.GetCount()) return false;
            if (there == null)
            {
                if (count == item.GetCount()) { dest.SetItem(item); src.SetItem(null); }
                else if (count <= item.GetStackable())
                {
                    Item split = b.NewItem(item.GetItemType(), item.GetKind(), count);
                    tail.U32(split.GetID(), "newItem");
                    dest.SetItem(split);
                    item.SetCount(item.GetCount() - count);
                }
                else return false;
            }
            else if (item.IsSameKind(there) && there.GetCount() < there.GetStackable())
            {
                if (count > there.GetStackable() - there.GetCount()) return false;
                there.SetCount(there.GetCount() + count);
                item.SetCount(item.GetCount() - count);
                if (item.GetCount() <= 0) src.SetItem(null);
            }
            else if (count != item.GetCount()) return false;
            else if (swap) { dest.SetItem(item); src.SetItem(there); }
            else
            {
                DropItem(b, u, dest, there.GetCount(), tail);
                dest.SetItem(item);
                src.SetItem(null);
            }
            return true;
        }

        /// <summary>Unit.DropItem: the whole item, or a part as a new item (its id first), into a new loot near the unit
        /// (its id and record follow).</summary>
        static bool DropItem(ServerBattle b, BattleUnit u, ItemSlot slot, uint count, Packet tail)
        {
            Item item = slot.GetItem();
            if (item == null || count > item.GetCount()) return false;
            if (count == item.GetCount()) slot.SetItem(null);
            else
            {
                Item part = b.NewItem(item.GetItemType(), item.GetKind(), count);
                tail.U32(part.GetID(), "newItem");
                item.SetCount(item.GetCount() - count);
                item = part;
            }
            float angle = b.Loots.Count * 2.4f;
            ServerLoot loot = b.NewLoot(u.Position + new Vector3(Mathf.Cos(angle), 0f, Mathf.Sin(angle)) * 0.5f, angle * Mathf.Rad2Deg);
            loot.Slots.GetSlot(0).SetItem(item);
            tail.U32(loot.Id, "newLoot").Loot(loot);
            return true;
        }

        /// <summary>MSG_DROP_ALL (u32 unit, u32 loot, loot, u16 n, n item ids): everything the unit carries, its guns'
        /// attachments too, in one loot where it lies (for a death); its inventory is empty after, as Unit.DropAll
        /// leaves it.</summary>
        internal void DropAll(BattleUnit u)
        {
            List<Item> items = new List<Item>();
            u.Inventory.GetItems(items);
            foreach (ItemGun gun in items.OfType<ItemGun>().ToArray())
            {
                gun.GetAttachmentSlots().GetItems(items);
                gun.GetAttachmentSlots().ClearItems();
                gun.RecalcStats();
            }
            u.Inventory.ClearItems();
            u.Weapon = null;
            CalcCapacity(u);
            if (items.Count == 0) return;
            ServerLoot loot = u.Battle.NewLoot(u.Position, 0f);
            Packet drop = new Packet(NetMessage.MSG_DROP_ALL).U32(u.Id, "unit").U32(loot.Id, "loot").Loot(loot).U16((ushort)items.Count, "n");
            foreach (Item item in items)
            {
                loot.Slots.GetSlot(loot.Slots.GetNumSlots()).SetItem(item);
                drop.U32(item.GetID());
            }
            Broadcast(u.Battle, drop);
        }

        /// <summary>u32 item id (INVALID_ID: fists): an item of the inventory that can be held is taken in hand; the echo
        /// to all names it (an id the client doesn't find gives fists there too).</summary>
        [Handler(NetMessage.MSG_SWITCH_WEAPON)]
        void HandleSwitchWeapon(Session s, Reader r)
        {
            uint id = r.U32("item");
            BattleUnit u = ActingUnit(s);
            Item item = u?.Inventory.GetItem(id);
            if (u == null || item == u.Weapon || item != null && !Utility.IsArmable(item.GetItemType())) return;
            u.Weapon = item;
            u.Reloading = null;
            u.Casting = null;
            Broadcast(u.Battle, new Packet(NetMessage.MSG_SWITCH_WEAPON).U32(u.Id, "unit").U32(item != null ? id : Defines.INVALID_ID, "item"));
        }

        /// <summary>The gun in hand is reloaded when it has room and, where ammunition is consumed, storage holds its
        /// ammunition: MSG_RELOAD now, MSG_RELOADED (u32 taken, u32 loaded) after the gun's reload time.</summary>
        [Handler(NetMessage.MSG_RELOAD)]
        void HandleReload(Session s, Reader r)
        {
            BattleUnit u = ActingUnit(s);
            ItemGun gun = u?.Weapon as ItemGun;
            if (gun == null || u.Reloading != null) return;
            ServerBattle b = u.Battle;
            uint ammo = gun.GetData().mAmmunition;
            if (gun.GetAmmoCapacity(ExtraMagazine(u, gun)) == 0 || b.AmmoConsumed && u.Inventory.GetStorageItemTotalCount(ItemType.IT_AMMUNITION, ammo) == 0) return;
            u.Reloading = gun;
            Broadcast(b, new Packet(NetMessage.MSG_RELOAD).U32(u.Id, "unit"));
            Server.After(gun.GetStats().mReloadTime, () =>
            {
                if (u.Reloading != gun || u.Weapon != gun || u.Dead || b.Phase != BattlePhase.Running) return;
                u.Reloading = null;
                uint taken = gun.GetAmmoCapacity(ExtraMagazine(u, gun));
                if (b.AmmoConsumed)
                {
                    taken = Math.Min(taken, u.Inventory.GetStorageItemTotalCount(ItemType.IT_AMMUNITION, ammo));
                    for (uint left = taken; left > 0;)
                    {
                        Item stack = u.Inventory.GetStorageSlotByItemFromBack(ItemType.IT_AMMUNITION, ammo).GetItem();
                        uint n = Math.Min(left, stack.GetCount());
                        stack.SetCount(stack.GetCount() - n);
                        if (stack.GetCount() == 0) u.Inventory.GetStorageSlotByItem(stack.GetID()).SetItem(null);
                        left -= n;
                    }
                }
                gun.SetAmmo(gun.GetAmmo() + taken);
                Broadcast(b, new Packet(NetMessage.MSG_RELOADED).U32(u.Id, "unit").U32(taken, "taken").U32(gun.GetAmmo(), "ammo"));
            });
        }

        /// <summary>OperatorGun.GetExtraMagazineSize: talent 7 enlarges an assault rifle's magazine.</summary>
        static uint ExtraMagazine(BattleUnit u, ItemGun gun) =>
            gun.GetData().mSubType == (uint)GunSubType.GST_AR && u.Talents.Contains((uint)TalentKind.TK_7)
                ? (uint)TalentDataManager.Instance.GetData((uint)TalentKind.TK_7).mData[(uint)TalentDataField.TDF_7_1] : 0;

        /// <summary>For the operate handler (MSG_OPERATE, echoed there): a consumable in hand is used after its cast time
        /// unless the unit switches meanwhile; a throwable is prepared. True when the hand holds one of these (no shot or
        /// swing follows).</summary>
        internal bool OperateHeld(BattleUnit u)
        {
            Item item = u.Weapon;
            if (!(item is ItemConsumable) && !(item is ItemThrowable)) return false;
            u.Casting = item;
            u.CastStart = System.Environment.TickCount64;
            if (item is ItemConsumable c)
                Server.After(c.GetData().mCastTime, () =>
                {
                    if (u.Casting == c && u.Weapon == c && !u.Dead && u.Battle.Phase == BattlePhase.Running) Use(u, c);
                });
            return true;
        }

        /// <summary>For the stop handler (MSG_OPERATE_STOP): a prepared throwable is tossed once its prepare time is
        /// over. True when the hand holds a consumable or throwable.</summary>
        internal bool StopOperateHeld(BattleUnit u)
        {
            ItemThrowable t = u.Weapon as ItemThrowable;
            if (t == null) return u.Weapon is ItemConsumable;
            if (u.Casting != t) return true;
            u.Casting = null;
            float held = (System.Environment.TickCount64 - u.CastStart) / 1000f;
            Server.After(Mathf.Max(0f, t.GetData().mThrowPrepareTime - held), () =>
            {
                if (u.Weapon == t && !u.Dead && u.Battle.Phase == BattlePhase.Running) Toss(u, t);
            });
            return true;
        }

        /// <summary>MSG_USE: u32 unit, u32 item, u32 count, and for a health consumable the health before and the amount
        /// healed (Unit.Use sets the one, then heals the other); one of the stack is used up.</summary>
        void Use(BattleUnit u, ItemConsumable c)
        {
            u.Casting = null;
            Packet use = new Packet(NetMessage.MSG_USE).U32(u.Id, "unit").U32(c.GetID(), "item").U32(1, "count");
            if (c.GetData().mStat.mType == (ushort)ConsumableStatType.CST_HEALTH)
            {
                use.F32(u.Health, "health").F32(c.GetData().mStat.mValue, "amount");
                u.Health = Mathf.Min(u.MaxHealth, u.Health + c.GetData().mStat.mValue);
            }
            Consume(u, c);
            Broadcast(u.Battle, use);
        }

        /// <summary>MSG_THROW: u32 unit, u32 throwable, ThrowableStatus (position, velocity, rotation w x y z, spin): up
        /// and ahead along the unit's face; it lands where that flight meets the map plane and, after the explode delay,
        /// explodes there (MSG_THROWABLE_EXPLODE); a frag grenade hurts the units and creatures within its
        /// range (stat 0) by its damage (stat 1), less with distance.</summary>
        void Toss(BattleUnit u, ItemThrowable t)
        {
            ServerBattle b = u.Battle;
            ThrowableData data = t.GetData();
            uint id = b.NewId();
            Vector3 from = u.Position + Vector3.up * u.Data.mFireHeight;
            Vector3 ahead = Quaternion.AngleAxis(u.Face, Vector3.up) * Vector3.forward, velocity = ahead * TOSS_SPEED + Vector3.up * TOSS_SPEED * 0.5f;
            float flight = (velocity.y + Mathf.Sqrt(velocity.y * velocity.y + 2f * GRAVITY * (from.y - b.Map.mHeight))) / GRAVITY;
            Vector3 land = new Vector3(from.x + velocity.x * flight, b.Map.mHeight, from.z + velocity.z * flight);
            Broadcast(b, new Packet(NetMessage.MSG_THROW).U32(u.Id, "unit").U32(id, "throwable").F32(from.x).F32(from.y).F32(from.z)
                .F32(velocity.x).F32(velocity.y).F32(velocity.z).F32(1f).F32(0f).F32(0f).F32(0f).F32(0f).F32(0f).F32(0f));
            Consume(u, t);
            Server.After(data.mExplodeDelay, () =>
            {
                if (b.Phase != BattlePhase.Running) return;
                Broadcast(b, new Packet(NetMessage.MSG_THROWABLE_EXPLODE).U32(id, "throwable").F32(land.x).F32(land.y).F32(land.z));
                if (data.mSubType != (ushort)ThrowableType.TT_FRAG_GRENADE) return;
                Func<Vector3, float> damage = at => data.mStats[1] * (1f - Vector3.Distance(at, land) / data.mStats[0]);
                foreach (BattleUnit v in b.Units.Where(x => !x.Dead && Vector3.Distance(x.Position, land) <= data.mStats[0]).ToArray())
                    Damage(v, damage(v.Position), u, before => new Packet(NetMessage.MSG_THROWABLE_EXPLOSION_HIT_UNIT).U32(id, "throwable").U32(v.Id, "victim")
                        .F32(before, "health").F32(damage(v.Position), "damage"));
                foreach (BattleCreature c in b.Creatures.Where(x => x.Health > 0f && Vector3.Distance(x.Position, land) <= data.mStats[0]).ToArray())
                    DamageCreature(c, damage(c.Position), u, new Packet(NetMessage.MSG_THROWABLE_EXPLOSION_HIT_CREATURE).U32(id, "throwable").U32(c.Id, "victim")
                        .F32(damage(c.Position), "damage"));
            });
        }

        const float TOSS_SPEED = 8f, GRAVITY = 9.81f;

        /// <summary>One of an item in storage is used up (an emptied slot is cleared); a unit that held it takes what the
        /// client picks then, its first weapon.</summary>
        static void Consume(BattleUnit u, Item item)
        {
            item.SetCount(item.GetCount() - 1);
            if (item.GetCount() == 0) u.Inventory.GetStorageSlotByItem(item.GetID())?.SetItem(null);
            if (u.Weapon == item) u.Weapon = u.Inventory.PickWeapon();
        }
    }
}
