/*
 * Builds and drives an inventory window in Unity UI with five parts: nearby loot, the local unit's
 * storage list, four weapon slots with attachment sockets, equipment slots, and a floating icon
 * that follows a drag. Each nested slot class instantiates a prefab from the GUI asset bundle,
 * caches its child widgets, and attaches hover, click, drag or drop components whose mSlot points
 * back at the wrapper. Those components call the outer Handle* methods, which turn pointer
 * gestures into Loot, MoveItem and Drop requests on the LocalController. HandleItemsChanged and
 * HandleLootChanged then redraw the affected panels. Initialise must run before SetLocal, and
 * SetLocal before any handler, because the handlers use mLocal and mDragSlot.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace CS
{
    /// <summary>
    /// Owns all slot wrappers in per-panel lists and keeps the current drag in the mDrag* fields
    /// from HandleSlotBeginDrag until ClearDrag.
    /// </summary>
    public class GUIEntityInventory : GUIEntity
    {
        /// <summary>
        /// Header row placed above a group of loot entries; Setup leaves it inactive, and nothing
        /// in this class activates it.
        /// </summary>
        public class LootTitle
        {
            public                          LootTitle() { }

            /// <summary>
            /// The title GameObject is parented with worldPositionStays false, so the
            /// anchoredPosition given here is measured inside the loot content rect.
            /// </summary>
            public void                     Setup(string title, Transform parent, Vector2 location)
            {
                mGroup = UnityEngine.Object.Instantiate<GameObject>(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("InventoryLootTitle"));
                mGroup.transform.SetParent(parent, false);
                (mGroup.transform as RectTransform).anchoredPosition = location;
                mGroup.SetActive(false);

                // The title text is read from the prefab's root object, not from a child.
                mTitle = this.mGroup.GetComponent<Text>();
                mTitle.text = title;
            }

            public void                     Destroy()
            {
                UnityEngine.Object.Destroy(mGroup);
            }

            protected GameObject            mGroup;
            protected Text                  mTitle;
        }
        /// <summary>
        /// One row in the loot list, bound to one slot of one Loot; GetLoot and GetSlot let the
        /// outer class match a row by loot ID and slot position.
        /// </summary>
        public class LootSlot
        {
            public                          LootSlot() { }

            public void                     Setup(Loot loot, ushort pos, Transform parent, Vector2 location)
            {
                mLoot = loot;
                // The ItemSlot is fetched once and kept, so the row shows whatever that slot holds
                // each time Refresh runs.
                mSlot = loot.GetSlot(pos);
                mGroup = UnityEngine.Object.Instantiate<GameObject>(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("InventoryLootSlotItem"));
                mGroup.transform.SetParent(parent, false);
                (mGroup.transform as RectTransform).anchoredPosition = location;
                mHovering = mGroup.transform.Find("Hover").GetComponent<Image>();
                mHighlighting = mGroup.transform.Find("Highlighting").GetComponent<Image>();
                mAutoPickNotice = mGroup.transform.Find("AutoPickNotice").GetComponent<Image>();
                mIcon = mGroup.transform.Find("Item/Icon").GetComponent<Image>();
                mDurability = mGroup.transform.Find("Item/DurabilityGroup/Durability").GetComponent<Image>();
                // The full bar height is cached before Refresh shrinks the bar, so each refresh
                // scales from the prefab's height and not from the last scaled value.
                mDurabilityHeight = mDurability.rectTransform.sizeDelta.y;
                mName = mGroup.transform.Find("Name").GetComponent<Text>();
                mCount = mGroup.transform.Find("Item/Count").GetComponent<Text>();
                mAction = mGroup.transform.Find("Item/Action").GetComponent<Text>();
                mHoverable = mGroup.AddComponent<InventorySlotHoverable>();
                mHoverable.mSlot = this;
                mClickable = mGroup.AddComponent<InventorySlotClickable>();
                mClickable.mSlot = this;
                mDraggable = mGroup.AddComponent<InventoryScrollViewSlotDraggable>();
                mDraggable.mSlot = this;
                // Three parents up from the row is the "Scroll View" object: row to Content,
                // Content to Viewport, Viewport to Scroll View, matching the path used in
                // Initialise. The draggable gets that ScrollRect from there, so the row has to be
                // parented under that exact hierarchy.
                mDraggable.mScrollRect = mGroup.transform.parent.parent.parent.GetComponent<ScrollRect>();

                this.Refresh();
            }

            public void                     Destroy()
            {
                UnityEngine.Object.Destroy(mGroup);
            }

            public Loot                     GetLoot()
            {
                return mLoot;
            }

            public ItemSlot                 GetSlot()
            {
                return mSlot;
            }

            /// <summary>
            /// Writes enabled only when the value changes; the other slot classes use the same
            /// pattern for their overlay images.
            /// </summary>
            public void                     SetHovering(bool hovering)
            {
                if (mHovering.enabled != hovering)
                    mHovering.enabled = hovering;
            }

            public void                     SetHighlighting(bool highlighting)
            {
                if (mHighlighting.enabled != highlighting)
                    mHighlighting.enabled = highlighting;
            }

            public void                     SetAction(string action)
            {
                mAction.text = action;
            }

            /// <summary>
            /// Redraws icon, armour bar, name and count from the bound slot, then clears hover and
            /// action text so a rebuilt row starts neutral.
            /// </summary>
            protected void                  Refresh()
            {
                Item item = mSlot.GetItem();
                if (item != null)
                {
                    mIcon.sprite = AssetBundleManager.Instance.Retrieve(AssetBundleNames.Icon).GetAsset<UnityEngine.Sprite>(item.GetIcon());
                    mIcon.enabled = true;

                    ItemArmor armor = item as ItemArmor;
                    if (armor != null)
                    {
                        mDurability.enabled = true;
                        // The bar shows one minus the durability ratio; if the division yields
                        // 0.25, the bar is drawn at 75% of the cached full height.
                        float percent = 1.0f - (armor.GetDurability() / armor.GetMaxDurability());
                        mDurability.rectTransform.sizeDelta = new Vector2(mDurability.rectTransform.sizeDelta.x, mDurabilityHeight * percent);
                    }
                    else
                        mDurability.enabled = false;

                    mName.text = item.GetName();

                    // A stack of one shows no count label; a count only appears for 2 or more.
                    if (item.GetCount() > 1)
                    {
                        mCount.text = item.GetCount().ToString();
                        mCount.enabled = true;
                    }
                    else
                        mCount.enabled = false;
                }
                else
                {
                    mIcon.enabled = false;
                    mDurability.enabled = false;
                    mCount.enabled = false;
                }

                SetHovering(false);
                SetAction(string.Empty);
            }

            /// <summary>
            /// Shows the auto-pick marker when the local unit reports it would pick this item up;
            /// an empty slot always clears the marker.
            /// </summary>
            public void                     RefreshAutoPickStatus()
            {
                Item item = mSlot.GetItem();
                if (item == null)
                {
                    SetAutoPickNotice(false);
                    return;
                }

                Unit unit = Utility.GetLocalUnit();
                bool should = unit.ShouldAutoPickItem(item);
                SetAutoPickNotice(should);
            }

            protected void                  SetAutoPickNotice(bool state)
            {
                if (mAutoPickNotice.enabled != state)
                    mAutoPickNotice.enabled = state;
            }

            protected GameObject            mGroup;
            protected Image                 mHovering;
            protected Image                 mHighlighting;
            protected Image                 mAutoPickNotice;
            protected Image                 mIcon;
            protected Image                 mDurability;
            protected float                 mDurabilityHeight;
            protected Text                  mName;
            protected Text                  mCount;
            protected Text                  mAction;
            protected InventorySlotHoverable         mHoverable;
            protected InventorySlotClickable         mClickable;
            protected InventoryScrollViewSlotDraggable          mDraggable;

            protected Loot                  mLoot;
            protected ItemSlot              mSlot;
        }
        /// <summary>
        /// Row in the storage list, bound to one inventory storage slot; unlike other slots it uses
        /// a selection component instead of a click component, and its vertical place is set later
        /// by SetOffsetY.
        /// </summary>
        public class StorageSlot
        {
            public                          StorageSlot() { }

            public void                     Setup(ItemSlot slot, Transform parent, Vector2 location)
            {
                mSlot = slot;

                mGroup = UnityEngine.Object.Instantiate<GameObject>(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("InventoryStorageSlot"));
                mGroup.transform.SetParent(parent, false);
                (mGroup.transform as RectTransform).anchoredPosition = location;
                mBorder = mGroup.transform.Find("Border").GetComponent<Image>();
                mHovering = mGroup.transform.Find("Hover").GetComponent<Image>();
                mHighlighting = mGroup.transform.Find("Highlighting").GetComponent<Image>();
                mIcon = mGroup.transform.Find("Icon").GetComponent<Image>();
                mUselessNotice = mGroup.transform.Find("UselessNotice").GetComponent<Image>();
                mCount = mGroup.transform.Find("Count").GetComponent<Text>();
                mAction = mGroup.transform.Find("Action").GetComponent<Text>();
                mName = mGroup.transform.Find("Name").GetComponent<Text>();
                mHoverable = mGroup.AddComponent<InventorySlotHoverable>();
                mHoverable.mSlot = this;
                mSlected = mGroup.AddComponent<InventorySlotSelected>();
                mSlected.mSlot = this;
                mDraggable = mGroup.AddComponent<InventoryScrollViewSlotDraggable>();
                mDraggable.mSlot = this;
                // As with loot rows, the ScrollRect is found three parents up, so the row must sit
                // under the storage Content of the scroll view.
                mDraggable.mScrollRect = mGroup.transform.parent.parent.parent.GetComponent<ScrollRect>();
                // The useless marker starts off and is set later by RefreshStorageUselessState,
                // once weapon slots exist.
                SetUselessState(false);
                Refresh();
            }

            public void                     Destroy()
            {
                UnityEngine.Object.Destroy(mGroup);
            }

            public ItemSlot                 GetSlot()
            {
                return mSlot;
            }

            public void                     SetHovering(bool hovering)
            {
                if (mHovering.enabled != hovering)
                    mHovering.enabled = hovering;
            }
            public void                     SetUselessState(bool state)
            {
                if (mUselessNotice.enabled != state)
                    mUselessNotice.enabled = state;
            }

            public void                     SetAction(string action)
            {
                mAction.text = action;
            }

            /// <summary>
            /// Public, unlike the loot row, because the outer RefreshStorageSlots redraws existing
            /// rows in place instead of rebuilding them.
            /// </summary>
            public void                     Refresh()
            {
                Item item = mSlot.GetItem();
                if (item != null)
                {
                    mIcon.sprite = AssetBundleManager.Instance.Retrieve(AssetBundleNames.Icon).GetAsset<UnityEngine.Sprite>(item.GetIcon());
                    mIcon.enabled = true;

                    if (item.GetCount() > 1)
                    {
                        mCount.text = item.GetCount().ToString();
                        mCount.enabled = true;
                    }
                    else
                        mCount.enabled = false;

                    mName.text = item.GetName();
                    mName.enabled = true;
                }
                else
                {
                    mIcon.enabled = false;
                    mCount.enabled = false;
                    mName.enabled = false;
                }

                SetHovering(false);
                SetAction(string.Empty);
            }

            /// <summary>
            /// Places the row at a row index times 100 pixels down plus an extra offset; slotPos 3
            /// with offsetY -47 gives y = -347. Only y changes; x keeps its value.
            /// </summary>
            public void                     SetOffsetY(ushort slotPos, float offsetY)
            {
                RectTransform tf = mGroup.transform as RectTransform;
                tf.anchoredPosition = new Vector2(tf.anchoredPosition.x, slotPos * -100.0f + offsetY);
            }

            /// <summary>
            /// Empty storage rows are kept but deactivated, so the list shows only occupied rows.
            /// </summary>
            public void                     SetActive(bool state)
            {
                mGroup.SetActive(state);
            }

            protected GameObject            mGroup;
            protected Image                 mBorder;
            protected Image                 mHovering;
            protected Image                 mHighlighting;
            protected Image                 mIcon;
            protected Image                 mUselessNotice;
            protected Text                  mCount;
            protected Text                  mAction;
            protected Text                  mName;
            protected InventorySlotHoverable         mHoverable;
            protected InventorySlotSelected  mSlected;
            protected InventoryScrollViewSlotDraggable          mDraggable;
            protected InventorySlotDroppable          mDroppable;

            protected ItemSlot              mSlot;
        }
        /// <summary>
        /// Card for one weapon slot, bound to the unit for ammo lookups; it owns the attachment
        /// socket widgets of the gun it shows and rebuilds them on each Refresh.
        /// </summary>
        public class WeaponSlot
        {
            /// <summary>
            /// Socket widget for one attachment slot of the gun in a host weapon slot; it keeps
            /// both slots so handlers can address it by weapon position and socket position.
            /// </summary>
            public class AttachmentSlot
            {
                public                      AttachmentSlot() { }

                public void                 Setup(ItemSlot hostSlot, ItemSlot slot, Transform parent, Vector2 location)
                {
                    mHostSlot = hostSlot;
                    mSlot = slot;

                    ushort pos = mHostSlot.GetPosition();

                    mGroup = UnityEngine.Object.Instantiate<GameObject>(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("InventoryAttachmentSlot"));
                    mGroup.transform.SetParent(parent, false);
                    (mGroup.transform as RectTransform).anchoredPosition = location;
                    mBorder = mGroup.transform.Find("Border").GetComponent<Image>();
                    mHovering = mGroup.transform.Find("Hover").GetComponent<Image>();
                    mHighlighting = mGroup.transform.Find("Highlighting").GetComponent<Image>();
                    mIcon = mGroup.transform.Find("Icon").GetComponent<Image>();
                    // The tooltip's userData item entry is filled or cleared by Refresh so
                    // hovering shows the current attachment.
                    mTooltip = mGroup.AddComponent<TooltipTrigger>();
                    mTooltip.tooltipName = ItemTooltip.Name;
                    mHoverable = mGroup.AddComponent<InventorySlotHoverable>();
                    mHoverable.mSlot = this;
                    mClickable = mGroup.AddComponent<InventorySlotClickable>();
                    mClickable.mSlot = this;
                    mDraggable = mGroup.AddComponent<InventorySlotDraggable>();
                    mDraggable.mSlot = this;
                    mDroppable = mGroup.AddComponent<InventorySlotDroppable>();
                    mDroppable.mSlot = this;
                    Refresh();
                }

                public void                 Destroy()
                {
                    UnityEngine.Object.Destroy(mGroup);
                }

                public ItemSlot             GetHostSlot()
                {
                    return mHostSlot;
                }

                public ItemSlot             GetSlot()
                {
                    return mSlot;
                }

                public void                 SetHovering(bool hovering)
                {
                    if (mHovering.enabled != hovering)
                        mHovering.enabled = hovering;
                }

                public void                 SetHighlighting(bool highlighting)
                {
                    if (mHighlighting.enabled != highlighting)
                        mHighlighting.enabled = highlighting;
                }

                /// <summary>
                /// Unlike the row classes, this also clears highlighting, so a refreshed socket
                /// drops any drag highlight.
                /// </summary>
                public void                 Refresh()
                {
                    Item item = mSlot.GetItem();
                    if (item != null)
                    {
                        mIcon.sprite = AssetBundleManager.Instance.Retrieve(AssetBundleNames.Icon).GetAsset<UnityEngine.Sprite>(item.GetIcon());
                        mIcon.enabled = true;

                        mTooltip.userData[ItemTooltip.DataItem] = item;
                    }
                    else
                    {
                        mIcon.enabled = false;
                        mTooltip.userData[ItemTooltip.DataItem] = null;
                    }

                    SetHovering(false);
                    SetHighlighting(false);
                }

                /// <summary>
                /// Highlights the socket only for an attachment that Utility.IsSuitable accepts for
                /// the host gun at this socket position. Socket widgets are only built while the
                /// host slot holds a gun, which is why the gun is read straight from the host slot;
                /// any non-attachment item is ignored.
                /// </summary>
                public void                 HandleItemDrag(Item item)
                {
                    ItemAttachment attachment = item as ItemAttachment;
                    if (attachment != null)
                    {
                        ItemGun gun = mHostSlot.GetItem() as ItemGun;
                        if (Utility.IsSuitable(attachment.GetData(), gun.GetData(), mSlot.GetPosition()))
                            this.SetHighlighting(true);
                    }
                }

                /// <summary>
                /// Clears the highlight for any item, whatever HandleItemDrag decided.
                /// </summary>
                public void                 HandleItemEndDrag(Item item)
                {
                    this.SetHighlighting(false);
                }

                protected GameObject        mGroup;
                protected Image             mBorder;
                protected Image             mHovering;
                protected Image             mHighlighting;
                protected Image             mIcon;
                protected InventorySlotHoverable     mHoverable;
                protected InventorySlotClickable     mClickable;
                protected InventorySlotDraggable     mDraggable;
                protected InventorySlotDroppable     mDroppable;
                protected TooltipTrigger    mTooltip;

                protected ItemSlot          mHostSlot;
                protected ItemSlot          mSlot;
            }

            public                          WeaponSlot() { }

            /// <summary>
            /// The unit is kept so Refresh can read the battle rules and the inventory when it
            /// counts reserve ammo.
            /// </summary>
            public void                     Setup(Unit unit, ItemSlot slot, Transform parent, Vector2 location)
            {
                mUnit = unit;
                mSlot = slot;

                mGroup = UnityEngine.Object.Instantiate<GameObject>(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("InventoryWeaponSlot"));
                mGroup.transform.SetParent(parent, false);
                (mGroup.transform as RectTransform).anchoredPosition = location;
                mBackground = mGroup.transform.Find("Background").GetComponent<Image>();
                mHovering = mGroup.transform.Find("Hover").GetComponent<Image>();
                mHighlighting = mGroup.transform.Find("Highlighting").GetComponent<Image>();
                mIcon = mGroup.transform.Find("Icon").GetComponent<Image>();
                mHotkeyGroup = mGroup.transform.Find("Hotkey").gameObject;
                mHotkey = mHotkeyGroup.transform.Find("Text").GetComponent<Text>();
                mName = mGroup.transform.Find("Name").GetComponent<Text>();
                mAmmoGroup = mGroup.transform.Find("AmmoGroup").gameObject;
                mAmmoReserved = mAmmoGroup.transform.Find("Reserved").GetComponent<Text>();
                mAmmoLoaded = mAmmoGroup.transform.Find("Loaded").GetComponent<Text>();
                // Tooltip and hover go on the Background child while drag and drop go on the root,
                // so hover feedback follows the background area only.
                mTooltip = mBackground.gameObject.AddComponent<TooltipTrigger>();
                mTooltip.tooltipName = ItemTooltip.Name;
                mHoverable = mBackground.gameObject.AddComponent<InventorySlotHoverable>();
                mHoverable.mSlot = this;
                mDraggable = mGroup.AddComponent<InventorySlotDraggable>();
                mDraggable.mSlot = this;
                mDroppable = mGroup.AddComponent<InventorySlotDroppable>();
                mDroppable.mSlot = this;

                Refresh();
            }

            /// <summary>
            /// Sockets are destroyed first; they are parented under mGroup, but they also sit in
            /// mAttachmentSlots, which DestroyAttachmentSlots clears.
            /// </summary>
            public void                     Destroy()
            {
                this.DestroyAttachmentSlots();

                UnityEngine.Object.Destroy(mGroup);
            }

            public ItemSlot                 GetSlot()
            {
                return mSlot;
            }

            public void                     SetHovering(bool hovering)
            {
                if (mHovering.enabled != hovering)
                    mHovering.enabled = hovering;
            }

            public void                     SetHighlighting(bool highlighting)
            {
                if (mHighlighting.enabled != highlighting)
                    mHighlighting.enabled = highlighting;
            }

            public void                     SetActive(bool active)
            {
                mGroup.SetActive(active);
            }

            public List<AttachmentSlot>     GetAttachmentSlots()
            {
                return mAttachmentSlots;
            }

            /// <summary>
            /// Linear search by the socket's item-slot position, not list index; returns null when
            /// the gun has no socket at that position or the slot holds no gun.
            /// </summary>
            public AttachmentSlot           GetAttachmentSlot(ushort pos)
            {
                AttachmentSlot slot = null;
                foreach (AttachmentSlot i in mAttachmentSlots)
                {
                    if (i.GetSlot().GetPosition() == pos)
                    {
                        slot = i;
                        break;
                    }
                }

                return slot;
            }

            /// <summary>
            /// Redraws the card and then rebuilds every attachment socket, so any AttachmentSlot
            /// reference taken before a Refresh points at a destroyed widget afterwards.
            /// </summary>
            public void                     Refresh()
            {
                Item item = mSlot.GetItem();
                if (item != null)
                {
                    mHotkeyGroup.SetActive(true);
                    // Hotkey label is the slot position plus one: position 0 shows "1", position 3
                    // shows "4".
                    mHotkey.text = (mSlot.GetPosition() + 1).ToString();
                    // Weapon cards use the item's exhibit icon, while other slot kinds use the
                    // regular icon.
                    mIcon.sprite = AssetBundleManager.Instance.Retrieve(AssetBundleNames.Icon).GetAsset<UnityEngine.Sprite>(item.GetExhibitIcon());
                    mIcon.enabled = true;

                    mName.text = item.GetName();
                    mName.enabled = true;

                    ItemGun gun = item as ItemGun;
                    if (gun != null)
                    {
                        mAmmoGroup.SetActive(true);

                        mAmmoLoaded.text = gun.GetAmmo().ToString();

                        // Reserve ammo is a real count only when the battle consumes ammo and the
                        // unit's combatant is a Player. In that case it totals storage items of
                        // ammunition type whose kind matches the gun's ammunition; otherwise the
                        // text entry TEXT_INFINITY is shown.
                        Battle battle = mUnit.GetBattle();
                        if (battle.IsAmmoConsumable() && mUnit.GetCombatant() is Player)
                        {
                            uint total = mUnit.GetInventory().GetStorageItemTotalCount(ItemType.IT_AMMUNITION, gun.GetData().mAmmunition);
                            mAmmoReserved.text = total.ToString();
                        }
                        else
                            mAmmoReserved.text = TextDataManager.Instance.GetData(TextDefines.TEXT_INFINITY);
                    }
                    else
                        mAmmoGroup.SetActive(false);

                    mTooltip.userData[ItemTooltip.DataItem] = item;
                }
                else
                {
                    mHotkeyGroup.SetActive(false);

                    mIcon.enabled = false;

                    mName.enabled = false;

                    mAmmoGroup.SetActive(false);

                    mTooltip.userData[ItemTooltip.DataItem] = null;
                }

                this.SetHovering(false);
                this.SetHighlighting(false);

                RefreshAttachmentSlots();
            }

            /// <summary>
            /// Highlights the card when Utility.IsSuitable accepts the item's type and subtype for
            /// this position. The position is cast to the namespace-level CS.WeaponSlot enum, a
            /// different type from this nested class. The drag is then passed to every socket, so
            /// an attachment can light its matching socket.
            /// </summary>
            public void                     HandleItemDrag(Item item)
            {
                if (Utility.IsSuitable(item.GetItemType(), item.GetSubType(), (CS.WeaponSlot)mSlot.GetPosition()))
                    this.SetHighlighting(true);

                foreach (var i in mAttachmentSlots)
                {
                    i.HandleItemDrag(item);
                }
            }

            public void                     HandleItemEndDrag(Item item)
            {
                this.SetHighlighting(false);

                foreach (var i in mAttachmentSlots)
                {
                    i.HandleItemEndDrag(item);
                }
            }

            protected void                  DestroyAttachmentSlots()
            {
                foreach (var i in mAttachmentSlots)
                {
                    i.Destroy();
                }
                mAttachmentSlots.Clear();
            }

            /// <summary>
            /// Rebuilds sockets from the gun's data: one widget per entry in mAttachments, each
            /// bound to the gun's attachment slot of the same index and parented to this card.
            /// </summary>
            protected void                  RefreshAttachmentSlots()
            {
                this.DestroyAttachmentSlots();

                ItemGun gun = mSlot.GetItem() as ItemGun;
                if (gun != null)
                {
                    // Layout table indexed by the value stored in mAttachments, not by socket
                    // index. If mAttachments is {0, 2}, socket 0 sits at (10, -265) and socket 1
                    // at (313, -50); stored values must therefore fall in 0 to 4.
                    Vector2[] locations = new Vector2[]
                    {
                        new Vector2(10.0f, -265.0f), new Vector2(111.0f, -265.0f), new Vector2(313.0f, -50.0f), new Vector2(212.0f, -265.0f), new Vector2(313.0f, -265.0f)
                    };

                    for (ushort i = 0; i < gun.GetData().mAttachments.Length; ++i)
                    {
                        ItemSlot slot = gun.GetAttachmentSlot(i);
                        AttachmentSlot attachmentSlot = new AttachmentSlot();
                        attachmentSlot.Setup(mSlot, slot, mGroup.transform, locations[(int)gun.GetData().mAttachments[(int)i]]);
                        mAttachmentSlots.Add(attachmentSlot);
                    }
                }
            }

            protected GameObject            mGroup;
            protected Image                 mBackground;
            protected Image                 mHovering;
            protected Image                 mHighlighting;
            protected Image                 mIcon;
            protected GameObject            mHotkeyGroup;
            protected Text                  mHotkey;
            protected Text                  mName;
            protected GameObject            mAmmoGroup;
            protected Text                  mAmmoLoaded;
            protected Text                  mAmmoReserved;
            protected TooltipTrigger        mTooltip;
            protected InventorySlotHoverable         mHoverable;
            protected InventorySlotClickable         mClickable;
            protected InventorySlotDraggable         mDraggable;
            protected InventorySlotDroppable         mDroppable;

            protected Unit                  mUnit;
            protected ItemSlot              mSlot;
            protected List<AttachmentSlot>  mAttachmentSlots = new List<AttachmentSlot>();
        }
        /// <summary>
        /// Card for one equipment slot showing icon, armour durability bar and tooltip; it takes
        /// part in drag and drop but has no click handler.
        /// </summary>
        public class EquipmentSlot
        {
            public                          EquipmentSlot() { }

            public void                     Setup(ItemSlot slot, Transform parent, Vector2 location)
            {
                mSlot = slot;

                mGroup = UnityEngine.Object.Instantiate<GameObject>(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("InventoryEquipmentSlot"));
                mGroup.transform.SetParent(parent, false);
                (mGroup.transform as RectTransform).anchoredPosition = location;
                mBorder = mGroup.transform.Find("Border").GetComponent<Image>();
                mHovering = mGroup.transform.Find("Hover").GetComponent<Image>();
                mHighlighting = mGroup.transform.Find("Highlighting").GetComponent<Image>();
                mIcon = mGroup.transform.Find("Icon").GetComponent<Image>();
                mDurability = mGroup.transform.Find("DurabilityGroup/Durability").GetComponent<Image>();
                // Cached full height for the same reason as in LootSlot: Refresh scales the bar
                // from this value each time.
                mDurabilityHeight = mDurability.rectTransform.sizeDelta.y;
                mTooltip = mGroup.AddComponent<TooltipTrigger>();
                mTooltip.tooltipName = ItemTooltip.Name;
                mHoverable = mGroup.AddComponent<InventorySlotHoverable>();
                mHoverable.mSlot = this;
                mDraggable = mGroup.AddComponent<InventorySlotDraggable>();
                mDraggable.mSlot = this;
                mDroppable = mGroup.AddComponent<InventorySlotDroppable>();
                mDroppable.mSlot = this;

                this.Refresh();
            }

            public void                     Destroy()
            {
                UnityEngine.Object.Destroy(mGroup);
            }

            public ItemSlot                 GetSlot()
            {
                return mSlot;
            }

            public void                     SetHovering(bool hovering)
            {
                if (mHovering.enabled != hovering)
                    mHovering.enabled = hovering;
            }

            public void                     SetHighlighting(bool highlighting)
            {
                if (mHighlighting.enabled != highlighting)
                    mHighlighting.enabled = highlighting;
            }

            public void                     Refresh()
            {
                Item item = mSlot.GetItem();
                if (item != null)
                {
                    mIcon.sprite = AssetBundleManager.Instance.Retrieve(AssetBundleNames.Icon).GetAsset<UnityEngine.Sprite>(item.GetIcon());
                    mIcon.enabled = true;

                    ItemArmor armor = item as ItemArmor;
                    if (armor != null)
                    {
                        mDurability.enabled = true;
                        // Same durability mapping as the loot row: a ratio of 0.25 gives a bar at
                        // 75% of the cached height.
                        float percent = 1.0f - (armor.GetDurability() / armor.GetMaxDurability());
                        mDurability.rectTransform.sizeDelta = new Vector2(mDurability.rectTransform.sizeDelta.x, mDurabilityHeight * percent);
                    }
                    else
                        mDurability.enabled = false;

                    mTooltip.userData[ItemTooltip.DataItem] = item;
                }
                else
                {
                    mIcon.enabled = false;
                    mDurability.enabled = false;
                    mTooltip.userData[ItemTooltip.DataItem] = null;
                }

                this.SetHovering(false);
                this.SetHighlighting(false);
            }

            /// <summary>
            /// The position is cast to the namespace-level CS.EquipmentSlot enum for the
            /// suitability check, as the weapon card does with CS.WeaponSlot.
            /// </summary>
            public void                     HandleItemDrag(Item item)
            {
                if (Utility.IsSuitable(item.GetItemType(), item.GetSubType(), (CS.EquipmentSlot)mSlot.GetPosition()))
                    this.SetHighlighting(true);
            }

            public void                     HandleItemEndDrag(Item item)
            {
                this.SetHighlighting(false);
            }

            protected GameObject            mGroup;
            protected Image                 mBorder;
            protected Image                 mHovering;
            protected Image                 mHighlighting;
            protected Image                 mIcon;
            protected Image                 mDurability;
            protected float                 mDurabilityHeight;
            protected TooltipTrigger        mTooltip;
            protected InventorySlotHoverable         mHoverable;
            protected InventorySlotClickable         mClickable;
            protected InventorySlotDraggable         mDraggable;
            protected InventorySlotDroppable         mDroppable;

            protected ItemSlot              mSlot;
        }
        /// <summary>
        /// Floating copy of the dragged item; the outer class shows, moves, hides and recolours it
        /// during a drag.
        /// </summary>
        public class DragSlot
        {
            public                          DragSlot() { }

            public void                     Setup(Transform parent)
            {
                mGroup = UnityEngine.Object.Instantiate<GameObject>(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("InventoryDragSlot"));
                mGroup.transform.SetParent(parent, false);
                mBorder = mGroup.transform.Find("Border").GetComponent<Image>();
                mHighlighting = mGroup.transform.Find("Highlighting").GetComponent<Image>();
                mIcon = mGroup.transform.Find("Icon").GetComponent<Image>();
                mCount = mGroup.transform.Find("Count").GetComponent<Text>();

                // Starts hidden and parked far off-screen, so it cannot flash at a stale spot when
                // first shown.
                this.SetVisible(false);
                this.ResetLocation();
            }

            public void                     Destroy()
            {
                UnityEngine.Object.Destroy(mGroup);
            }

            /// <summary>
            /// Takes the count as a separate argument, so the icon can show a count other than the
            /// stack's; it also resets the border to the droppable state for each new drag.
            /// </summary>
            public void                     SetItem(Item item, uint count)
            {
                mIcon.sprite = AssetBundleManager.Instance.Retrieve(AssetBundleNames.Icon).GetAsset<UnityEngine.Sprite>(item.GetIcon());
                mIcon.enabled = true;

                if (count > 1)
                {
                    mCount.text = count.ToString();
                    mCount.enabled = true;
                }
                else
                    mCount.enabled = false;

                SetDroppable(true);
            }

            /// <summary>
            /// Moving to last sibling on show makes it render above every other child of the
            /// window.
            /// </summary>
            public void                     SetVisible(bool visible)
            {
                mGroup.SetActive(visible);
                if (visible)
                    mGroup.transform.SetAsLastSibling();
            }

            public void                     SetLocation(Vector2 location)
            {
                (mGroup.transform as RectTransform).anchoredPosition = location;
            }

            /// <summary>
            /// Parks the icon at (-10000, -10000) until the first HandleSlotDrag gives it a real
            /// position.
            /// </summary>
            public void                     ResetLocation()
            {
                (mGroup.transform as RectTransform).anchoredPosition = new Vector2(-10000.0f, -10000.0f);
            }

            /// <summary>
            /// Not droppable turns on the highlight overlay and sets the border to a fixed
            /// non-white colour; droppable restores a white border and hides the overlay.
            /// </summary>
            public void                     SetDroppable(bool droppable)
            {
                if (droppable)
                    mBorder.color = Color.white;
                else
                    mBorder.color = new Color32(213, 59, 28, 255);

                mHighlighting.enabled = !droppable;
            }

            protected GameObject            mGroup;
            protected Image                 mBorder;
            protected Image                 mHighlighting;
            protected Image                 mIcon;
            protected Text                  mCount;
        }

        public                                  GUIEntityInventory()
        {
        }

        /// <summary>
        /// Builds the window under the GUI root and wires panel-level components. Each panel gets a
        /// droppable tagged with its ItemSlotType so HandlePanelDrop knows the target. The storage
        /// Content also gets a hoverable that drives HandlePanelPointerEnter and
        /// HandlePanelPointerExit. No item slots are made here; that waits for SetLocal.
        /// </summary>
        public override void                    Initialise()
        {
            mWindow = UnityEngine.Object.Instantiate<GameObject>(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("Inventory"));
            mWindow.transform.SetParent(GUISystem.Instance.GetGUIRoot().transform, false);

            mLootGroup = mWindow.transform.Find("Loot/Scroll View/Viewport/Content") as RectTransform;
            Text teltTitle = mWindow.transform.Find("Loot/TitleBG/Title").GetComponent<Text>();
            // Loot panel title comes from text entry 10012.
            teltTitle.text = TextDataManager.Instance.GetData(10012u);
            // The loot droppable sits on the whole "Loot" panel, while the storage droppable sits
            // on the scroll Content.
            mLootDroppable = mWindow.transform.Find("Loot").gameObject.AddComponent<InventoryPanelDroppable>();
            mLootDroppable.mType = ItemSlotType.IST_LOOT;

            mStorageGroup = mWindow.transform.Find("Storage/Scroll View/Viewport/Content") as RectTransform;
            mStorageHoverable = mStorageGroup.gameObject.AddComponent<InventoryPanelHoverable>();
            mStorageHoverable.mType = ItemSlotType.IST_STORAGE;
            mStorageDroppable = mStorageGroup.gameObject.AddComponent<InventoryPanelDroppable>();
            mStorageDroppable.mType = ItemSlotType.IST_STORAGE;

            mWeaponGroup = mWindow.transform.Find("Weapon") as RectTransform;
            mWeaponDroppable = mWeaponGroup.gameObject.AddComponent<InventoryPanelDroppable>();
            mWeaponDroppable.mType = ItemSlotType.IST_WEAPON;

            mEquipmentGroup = mWindow.transform.Find("Equipment") as RectTransform;
            var teltEquipmentTitle = mEquipmentGroup.Find("TitleBG/Title").GetComponent<Text>();
            teltEquipmentTitle.text = TextDataManager.Instance.GetData(10014u);
            mEquipmentDroppable = mEquipmentGroup.gameObject.AddComponent<InventoryPanelDroppable>();
            mEquipmentDroppable.mType = ItemSlotType.IST_EQUIPMENT;

            // Equip and Drop are children of the storage Content, so they scroll with the rows,
            // and RefreshStorageSlotPosition moves them under the selected row.
            mEquip = mWindow.transform.Find("Storage/Scroll View/Viewport/Content/Equip") as RectTransform;
            mDrop = mWindow.transform.Find("Storage/Scroll View/Viewport/Content/Drop") as RectTransform;
            var equp = mEquip.gameObject.AddComponent<InventoryEquipOrDrop>();
            // The Equip button's component gets operate 1 and the Drop button's gets operate 2;
            // the values are read by InventoryEquipOrDrop.
            equp.operate = 1;
            var drop = mDrop.gameObject.AddComponent<InventoryEquipOrDrop>();
            drop.operate = 2;

            mWindow.transform.Find("close").gameObject.AddComponent<InventoryCloseClickable>();

            // Both button sprites are kept so the toggle handlers can swap them without reloading.
            mButtonNormalSprite = AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<Sprite>("CS_UI_Inventory_ButtonNormal");
            mButtonHighlightSprite = AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<Sprite>("CS_UI_Inventory_ButtonHighlight");
            // Panel ID 0 is bound to the button that shows weapon slots 0 and 1, and ID 1 to the
            // one that shows slots 2 and 3.
            InventoryToggleWeaponPanel ToggleWeapon12 = mWindow.transform.Find("Tip/ToggleWeapon12").gameObject.AddComponent<InventoryToggleWeaponPanel>();
            ToggleWeapon12.SetPanelId(0);
            InventoryToggleWeaponPanel ToggleWeapon34 = mWindow.transform.Find("Tip/ToggleWeapon34").gameObject.AddComponent<InventoryToggleWeaponPanel>();
            ToggleWeapon34.SetPanelId(1);
        }

        /// <summary>
        /// Shows or hides both Equip and Drop together; the overload sets each one separately.
        /// </summary>
        public void                             SetEquipOrDropActive(bool active)
        {
            mEquip.gameObject.SetActive(active);
            mDrop.gameObject.SetActive(active);
        }
        public void                             SetEquipOrDropActive(bool bEquip, bool bDrop)
        {
            mEquip.gameObject.SetActive(bEquip);
            mDrop.gameObject.SetActive(bDrop);
        }
        /// <summary>
        /// Tears down slot wrappers before the window that parents them, then clears the
        /// controller's back-reference. That last step uses mLocal, so it relies on SetLocal having
        /// run.
        /// </summary>
        public override void                    Destroy()
        {
            this.DestroyLoots();
            this.DestroyStorageSlots();
            this.DestroyWeaponSlots();
            this.DestroyEquipmentSlots();
            this.DestroyDragSlot();

            UnityEngine.Object.Destroy(mWindow);

            mLocal.inventoryGUI = null;
        }

        /// <summary>
        /// Left empty; everything here is event-driven through the Handle* methods.
        /// </summary>
        public override void                    Update(float deltaTime)
        {
        }

        /// <summary>
        /// Binds the window to a controller and fills every panel. The drag slot is built first
        /// because hover and drop handlers may use it at once. RefreshStorageSlots computes useless
        /// markers before weapon slots exist; RefreshWeaponSlots recomputes them once the guns are
        /// known. The final call re-evaluates auto-pick markers with every panel built.
        /// </summary>
        public void                             SetLocal(LocalController controller)
        {
            mLocal = controller;

            SetupDragSlot();

            RefreshLoots();

            SetupStorageSlots();
            RefreshStorageSlots();
            RefreshStorageNum();

            SetupWeaponSlots();
            RefreshWeaponSlots();

            SetupEquipmentSlots();
            RefreshEquipmentSlots();

            RefreshLootsAutoPickStatus();
        }

        /// <summary>
        /// Ignores loot changes beyond LOOT_RANGE from the local unit. A nearby change rebuilds the
        /// whole loot list and cancels any drag in progress, since the dragged loot row may have
        /// been destroyed.
        /// </summary>
        public void                             HandleLootChanged(Loot loot)
        {
            if (Vector3.Distance(mLocal.GetUnit().GetPosition(), loot.GetPosition()) <= Defines.LOOT_RANGE)
            {
                RefreshLoots();
                RefreshLootsAutoPickStatus();
                mDragSlot.SetVisible(false);
                ClearDrag();
            }
        }

        /// <summary>
        /// Only reacts to the local unit. It hides Equip and Drop, and rebuilds storage rows only
        /// when the capacity changed; otherwise the existing rows are redrawn. Any drag in progress
        /// is cancelled.
        /// </summary>
        public void                             HandleItemsChanged(Unit unit, bool storageCapacityChanged)
        {
            if (mLocal.GetUnit() == unit)
            {
                SetEquipOrDropActive(false);
                if (storageCapacityChanged)
                    SetupStorageSlots();

                RefreshStorageSlots();
                RefreshStorageNum();
                RefreshWeaponSlots();
                RefreshEquipmentSlots();

                mDragSlot.SetVisible(false);
                ClearDrag();
            }
        }

        /// <summary>
        /// While a weapon or equipment item dragged from a non-loot slot is over the storage panel,
        /// the drag icon shows as not droppable. HandlePanelDrop does no storage move for those
        /// sources.
        /// </summary>
        public void                             HandlePanelPointerEnter(ItemSlotType type)
        {
            if (mDragItem != null && type == ItemSlotType.IST_STORAGE && mDragType != ItemSlotType.IST_LOOT)
            {
                if (Utility.IsEquippableWeapon(mDragItem.GetItemType()) || mDragItem.GetItemType() == ItemType.IT_EQUIPMENT)
                    mDragSlot.SetDroppable(false);
            }
        }

        /// <summary>
        /// Undoes HandlePanelPointerEnter under the same conditions, so leaving storage restores
        /// the droppable look.
        /// </summary>
        public void                             HandlePanelPointerExit(ItemSlotType type)
        {
            if (mDragItem != null && type == ItemSlotType.IST_STORAGE && mDragType != ItemSlotType.IST_LOOT)
            {
                if (Utility.IsEquippableWeapon(mDragItem.GetItemType()) || mDragItem.GetItemType() == ItemType.IT_EQUIPMENT)
                    mDragSlot.SetDroppable(true);
            }
        }

        /// <summary>
        /// The first chain sets hover on the entered widget only if it holds an item. When no drag
        /// is active, it also previews where a click would send the item. For a loot row, the unit
        /// picks a target slot; a weapon or equipment target is highlighted and labelled 10020 if
        /// occupied, 10017 if empty, and any other target is labelled 10016. For a stored
        /// attachment, the chosen socket is highlighted and the storage row labelled the same way.
        /// </summary>
        public void                             HandleSlotPointerEnter(ItemSlotType type, uint hostID, ushort hostPos, ushort pos)
        {
            if (type == ItemSlotType.IST_LOOT)
            {
                // Each branch finds the wrapper by its identifiers with a linear search; no null
                // check is made, so the identifiers must match a built widget.
                LootSlot lootSlot = this.GetLoot(hostID, pos);
                if (lootSlot.GetSlot().GetItem() != null)
                    lootSlot.SetHovering(true);
            }
            else if (type == ItemSlotType.IST_STORAGE)
            {
                StorageSlot storageSlot = this.GetStorageSlot(pos);
                if (storageSlot.GetSlot().GetItem() != null)
                    storageSlot.SetHovering(true);
            }
            else if (type == ItemSlotType.IST_WEAPON)
            {
                WeaponSlot weaponSlot = this.GetWeaponSlot(pos);
                if (weaponSlot.GetSlot().GetItem() != null)
                    weaponSlot.SetHovering(true);
            }
            else if (type == ItemSlotType.IST_EQUIPMENT)
            {
                EquipmentSlot equipmentSlot = this.GetEquipmentSlot(pos);
                if (equipmentSlot.GetSlot().GetItem() != null)
                    equipmentSlot.SetHovering(true);
            }
            else if (type == ItemSlotType.IST_ATTACHMENT)
            {
                WeaponSlot.AttachmentSlot slot = this.GetAttachmentSlot(hostPos, pos);
                if (slot.GetSlot().GetItem() != null)
                    slot.SetHovering(true);
            }

            if (mDragItem == null)
            {
                if (type == ItemSlotType.IST_LOOT)
                {
                    LootSlot lootSlot = this.GetLoot(hostID, pos);
                    Item item = lootSlot.GetSlot().GetItem();
                    if (item != null)
                    {
                        ItemSlotType strSlot = ItemSlotType.IST_NONE;
                        ushort slotpos = 0;

                        // PickSlotForItem fills the target kind and position by ref; both start at
                        // IST_NONE and 0 so an unset result falls to the last else.
                        mLocal.GetUnit().PickSlotForItem(item, ref strSlot, ref slotpos);
                        string action = string.Empty;
                        if (strSlot == ItemSlotType.IST_WEAPON)
                        {
                            WeaponSlot weaponSlot = this.GetWeaponSlot(slotpos);
                            weaponSlot.SetHighlighting(true);

                            if (weaponSlot.GetSlot().GetItem() != null)
                                action = TextDataManager.Instance.GetData(10020u);
                            else
                                action = TextDataManager.Instance.GetData(10017u);
                        }
                        else if (strSlot == ItemSlotType.IST_EQUIPMENT)
                        {
                            EquipmentSlot equipmentSlot = this.GetEquipmentSlot(slotpos);
                            equipmentSlot.SetHighlighting(true);

                            if (equipmentSlot.GetSlot().GetItem() != null)
                                action = TextDataManager.Instance.GetData(10020u);
                            else
                                action = TextDataManager.Instance.GetData(10017u);
                        }
                        else
                            action = TextDataManager.Instance.GetData(10016u);

                        lootSlot.SetAction(action);
                    }
                }
                else if (type == ItemSlotType.IST_STORAGE)
                {
                    StorageSlot storageSlot = this.GetStorageSlot(pos);
                    Item item = storageSlot.GetSlot().GetItem();
                    if (item != null && item is ItemAttachment)
                    {
                        ItemAttachment attachment = item as ItemAttachment;
                        ushort pieces = 0;
                        ushort sockets = 0;
                        // PickSlotForAttachment fills the weapon slot index (pieces) and socket
                        // index (sockets) and returns whether a socket was found; only then is
                        // anything highlighted.
                        if (mLocal.GetUnit().PickSlotForAttachment(attachment, ref pieces, ref sockets))
                        {
                            ItemSlot weaponSlot = mLocal.GetUnit().GetInventory().GetWeaponSlot(pieces);
                            ItemGun gun = weaponSlot.GetItem() as ItemGun;
                            ItemSlot attachmentSlot = gun.GetAttachmentSlot(sockets);

                            WeaponSlot.AttachmentSlot AttSlot = GetAttachmentSlot(pieces, sockets);
                            AttSlot.SetHighlighting(true);

                            string action = string.Empty;
                            if (attachmentSlot.GetItem() != null)
                                action = TextDataManager.Instance.GetData(10020u);
                            else
                                action = TextDataManager.Instance.GetData(10017u);

                            storageSlot.SetAction(action);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clears hover and action text on the widget left. When no drag is active, it also clears
        /// highlighting on every weapon card, socket and equipment card, undoing any preview from
        /// HandleSlotPointerEnter. During a drag those highlights stay until ClearDrag.
        /// </summary>
        public void                             HandleSlotPointerExit(ItemSlotType type, uint hostID, ushort hostPos, ushort pos)
        {
            if (type == ItemSlotType.IST_LOOT)
            {
                LootSlot lootSlot = this.GetLoot(hostID, pos);
                lootSlot.SetHovering(false);
                lootSlot.SetAction(string.Empty);
            }
            else if (type == ItemSlotType.IST_STORAGE)
            {
                StorageSlot storageSlot = this.GetStorageSlot(pos);
                storageSlot.SetHovering(false);
                storageSlot.SetAction(string.Empty);
            }
            else if (type == ItemSlotType.IST_WEAPON)
            {
                WeaponSlot weaponSlot = this.GetWeaponSlot(pos);
                weaponSlot.SetHovering(false);
            }
            else if (type == ItemSlotType.IST_EQUIPMENT)
            {
                EquipmentSlot equipmentSlot = this.GetEquipmentSlot(pos);
                equipmentSlot.SetHovering(false);
            }
            else if (type == ItemSlotType.IST_ATTACHMENT)
            {
                WeaponSlot.AttachmentSlot slot = this.GetAttachmentSlot(hostPos, pos);
                slot.SetHovering(false);
            }

            if (mDragItem == null)
            {
                // weapon
                foreach (WeaponSlot weaponSlot in mWeaponSlots)
                {
                    weaponSlot.SetHighlighting(false);
                    foreach (var slot in weaponSlot.GetAttachmentSlots())
                        slot.SetHighlighting(false);
                }
                // equip
                foreach (EquipmentSlot equipmentSlot in mEquipmentSlots)
                {
                    equipmentSlot.SetHighlighting(false);
                }
            }
        }

        /// <summary>
        /// A click acts on the whole stack. A loot row is picked up; a stored attachment goes into
        /// the socket the unit picks; any other stored item is dropped. Weapon and equipment items
        /// are dropped. A socket's attachment goes back to a storage slot chosen for its type and
        /// kind, and nothing happens if none is found.
        /// </summary>
        public void                             HandleSlotClick(ItemSlotType type, uint hostID, ushort hostPos, ushort pos)
        {
            if (type == ItemSlotType.IST_LOOT)
                mLocal.Loot(hostID, pos);
            else if (type == ItemSlotType.IST_STORAGE)
            {
                ItemSlot slot = mLocal.GetUnit().GetInventory().GetStorageSlot(pos);
                Item item = slot.GetItem();

                if (item != null)
                {
                    if (item is ItemAttachment)
                    {
                        ItemAttachment attachment = item as ItemAttachment;
                        ushort pieces = 0;
                        ushort sockets = 0;
                        if (mLocal.GetUnit().PickSlotForAttachment(attachment, ref pieces, ref sockets))
                        {
                            mLocal.MoveItem(type, hostPos, pos, ItemSlotType.IST_ATTACHMENT, pieces, sockets, attachment.GetCount());
                        }
                    }
                    else
                        mLocal.Drop(type, hostPos, pos, item.GetCount());
                }
            }
            else if (type == ItemSlotType.IST_WEAPON)
            {
                ItemSlot slot = mLocal.GetUnit().GetInventory().GetWeaponSlot(pos);
                if (slot.GetItem() != null)
                    mLocal.Drop(type, hostPos, pos, slot.GetItem().GetCount());
            }
            else if (type == ItemSlotType.IST_EQUIPMENT)
            {
                ItemSlot slot = mLocal.GetUnit().GetInventory().GetEquipmentSlot(pos);
                if (slot.GetItem() != null)
                    mLocal.Drop(type, hostPos, pos, slot.GetItem().GetCount());
            }
            else if (type == ItemSlotType.IST_ATTACHMENT)
            {
                ItemSlot weaponSlot = mLocal.GetUnit().GetInventory().GetWeaponSlot(hostPos);
                ItemGun gun = weaponSlot.GetItem() as ItemGun;
                ItemSlot attachmentSlot = gun.GetAttachmentSlot(pos);
                Item item = attachmentSlot.GetItem();
                if (item != null)
                {
                    ItemSlot slot = mLocal.GetUnit().GetInventory().GetStorageSlotForItem(item.GetItemType(), item.GetKind());
                    if (slot != null)
                        mLocal.MoveItem(ItemSlotType.IST_ATTACHMENT, hostPos, pos, ItemSlotType.IST_STORAGE, 0, slot.GetPosition(), item.GetCount());
                }
            }
        }

        /// <summary>
        /// Records the drag source and resolves its item from the live inventory or battle loot. If
        /// the source slot is empty, mDragItem stays null and every later drag, drop and end
        /// handler does nothing for this gesture.
        /// </summary>
        public void                             HandleSlotBeginDrag(ItemSlotType type, uint hostID, ushort hostPos, ushort pos)
        {
            mDragType = type;
            mDragHostID = hostID;
            mDragHostPos = hostPos;
            mDragPos = pos;
            mDragItem = null;

            if (mDragType == ItemSlotType.IST_LOOT)
            {
                Loot loot = mLocal.GetBattle().GetLoot(mDragHostID);
                ItemSlot slot = loot.GetSlot(mDragPos);
                mDragItem = slot.GetItem();
            }
            else if (mDragType == ItemSlotType.IST_STORAGE)
            {
                ItemSlot slot = mLocal.GetUnit().GetInventory().GetStorageSlot(mDragPos);
                mDragItem = slot.GetItem();
            }
            else if (mDragType == ItemSlotType.IST_WEAPON)
            {
                ItemSlot slot = mLocal.GetUnit().GetInventory().GetWeaponSlot(mDragPos);
                mDragItem = slot.GetItem();
            }
            else if (mDragType == ItemSlotType.IST_EQUIPMENT)
            {
                ItemSlot slot = mLocal.GetUnit().GetInventory().GetEquipmentSlot(mDragPos);
                mDragItem = slot.GetItem();
            }
            else if (mDragType == ItemSlotType.IST_ATTACHMENT)
            {
                ItemSlot weaponSlot = mLocal.GetUnit().GetInventory().GetWeaponSlot(mDragHostPos);
                ItemGun gun = weaponSlot.GetItem() as ItemGun;
                ItemSlot attachmentSlot = gun.GetAttachmentSlot(mDragPos);
                mDragItem = attachmentSlot.GetItem();
            }

            if (mDragItem != null)
            {
                // The drag always carries the full stack count; HandleSlotDrop may lower it when
                // merging into a partial stack.
                mDragCount = mDragItem.GetCount();
                mDragSlot.SetItem(mDragItem, mDragCount);
                mDragSlot.SetVisible(true);
                // The icon stays off-screen until the first HandleSlotDrag supplies a pointer
                // position.
                mDragSlot.ResetLocation();

                // Every weapon card (and through it every socket) and every equipment card checks
                // suitability, so all valid targets light up together.
                foreach (WeaponSlot weaponSlot in mWeaponSlots)
                {
                    weaponSlot.HandleItemDrag(mDragItem);
                }
                foreach (EquipmentSlot equipmentSlot in mEquipmentSlots)
                {
                    equipmentSlot.HandleItemDrag(mDragItem);
                }
            }
        }

        public void                             HandleSlotDrag(PointerEventData eventData)
        {
            if (mDragItem != null)
            {
                Vector2 localPos;
                // Converts the pointer's screen position into the window's local space with the
                // event's enter camera; if the conversion fails, the icon keeps its last position.
                if (RectTransformUtility.ScreenPointToLocalPointInRectangle(mWindow.transform as RectTransform, eventData.position, eventData.enterEventCamera, out localPos))
                {
                    mDragSlot.SetLocation(localPos);
                }
            }
        }

        /// <summary>
        /// Unity's event system sends drop before end-drag, so after a handled drop mDragItem is
        /// already null and this only cleans up gestures that ended over no drop target.
        /// </summary>
        public void                             HandleSlotEndDrag()
        {
            if (mDragItem != null)
            {
                mDragSlot.SetVisible(false);
                this.ClearDrag();
            }
        }

        /// <summary>
        /// Any dragged item not from loot is dropped with its drag count; a loot drag only ends.
        /// </summary>
        public void                             DropSlot(object mSlot)
        {
            if (mDragItem != null)
            {
                if (mDragType != ItemSlotType.IST_LOOT)
                    mLocal.Drop(mDragType, mDragHostPos, mDragPos, mDragCount);

                mDragSlot.SetVisible(false);
                this.ClearDrag();
            }

        }

        /// <summary>
        /// Handles a drag released over a whole panel rather than a slot. Loot panel: non-loot
        /// items are dropped. Storage panel: loot is picked up, and attachments return to a storage
        /// slot for their type and kind. Weapon or equipment panel: attachments go to the socket
        /// the unit picks, and a non-attachment from loot is picked up with the target left to the
        /// game. Other pairings do nothing, but the drag is still cleared.
        /// </summary>
        public void                             HandlePanelDrop(ItemSlotType type)
        {
            if (mDragItem != null)
            {
                if (type == ItemSlotType.IST_LOOT)
                {
                    if (mDragType != ItemSlotType.IST_LOOT)
                        mLocal.Drop(mDragType, mDragHostPos, mDragPos, mDragCount);
                }
                else if (type == ItemSlotType.IST_STORAGE)
                {
                    if (mDragType == ItemSlotType.IST_LOOT)
                        mLocal.Loot(mDragHostID, mDragPos);
                    else if (mDragType == ItemSlotType.IST_ATTACHMENT)
                    {
                        ItemSlot slot = mLocal.GetUnit().GetInventory().GetStorageSlotForItem(mDragItem.GetItemType(), mDragItem.GetKind());
                        if (slot != null)
                        {
                            mLocal.MoveItem(mDragType, mDragHostPos, mDragPos, type, 0, slot.GetPosition(), mDragCount);
                        }
                    }
                }
                else if (type == ItemSlotType.IST_WEAPON || type == ItemSlotType.IST_EQUIPMENT)
                {
                    if (mDragItem is ItemAttachment)
                    {
                        ItemAttachment attachment = mDragItem as ItemAttachment;
                        ushort pieces = 0;
                        ushort sockets = 0;
                        if (mLocal.GetUnit().PickSlotForAttachment(attachment, ref pieces, ref sockets))
                        {
                            if (mDragType == ItemSlotType.IST_LOOT)
                                mLocal.Loot(mDragHostID, mDragPos, ItemSlotType.IST_ATTACHMENT, pieces, sockets);
                            else if (mDragType == ItemSlotType.IST_STORAGE)
                                mLocal.MoveItem(mDragType, mDragHostPos, mDragPos, ItemSlotType.IST_ATTACHMENT, pieces, sockets, attachment.GetCount());
                        }
                    }
                    else
                    {
                        if (mDragType == ItemSlotType.IST_LOOT)
                            mLocal.Loot(mDragHostID, mDragPos);
                    }
                }

                mDragSlot.SetVisible(false);
                this.ClearDrag();
            }
        }

        /// <summary>
        /// Handles a drag released on a specific slot. Loot can go to any storage, weapon,
        /// equipment or socket target. Storage can go to another storage slot or a socket, weapons
        /// to another weapon slot, and attachments to storage or another socket. Dropping on the
        /// source slot itself does nothing, as does any other pairing; the drag is cleared either
        /// way.
        /// </summary>
        public void                             HandleSlotDrop(ItemSlotType type, ushort hostPos, ushort pos)
        {
            if (mDragItem != null)
            {
                if (mDragType == ItemSlotType.IST_LOOT)
                {
                    if (type == ItemSlotType.IST_STORAGE || type == ItemSlotType.IST_WEAPON || type == ItemSlotType.IST_EQUIPMENT || type == ItemSlotType.IST_ATTACHMENT)
                        mLocal.Loot(mDragHostID, mDragPos, type, hostPos, pos);
                }
                else if (mDragType == ItemSlotType.IST_STORAGE)
                {
                    if (type == ItemSlotType.IST_STORAGE)
                    {
                        if (mDragPos != pos)
                        {
                            uint swapCount = mDragCount;

                            ItemSlot targetSlot = mLocal.GetUnit().GetInventory().GetStorageSlot(pos);
                            // Onto a partial stack of the same kind, only what fits moves. Target
                            // 7 of 10 with 5 dragged gives min(5, 10 - 7) = 3. Otherwise the full
                            // dragged count goes and the server-side move decides between swap and
                            // merge.
                            if (targetSlot.GetItem() != null && mDragItem.IsSameKind(targetSlot.GetItem()) && targetSlot.GetItem().GetCount() < targetSlot.GetItem().GetStackable())
                            {
                                swapCount = Math.Min(mDragItem.GetCount(), targetSlot.GetItem().GetStackable() - targetSlot.GetItem().GetCount());
                            }
                            mLocal.MoveItem(mDragType, mDragHostPos, mDragPos, type, hostPos, pos, swapCount);
                        }
                    }
                    else if (type == ItemSlotType.IST_ATTACHMENT)
                    {
                        mLocal.MoveItem(mDragType, mDragHostPos, mDragPos, type, hostPos, pos, mDragCount);
                    }
                }
                else if (mDragType == ItemSlotType.IST_WEAPON)
                {
                    if (type == ItemSlotType.IST_WEAPON)
                    {
                        if (mDragPos != pos)
                        {
                            mLocal.MoveItem(mDragType, mDragHostPos, mDragPos, type, hostPos, pos, mDragCount);
                        }
                    }
                }
                else if (mDragType == ItemSlotType.IST_ATTACHMENT)
                {
                    if (type == ItemSlotType.IST_STORAGE)
                        mLocal.MoveItem(mDragType, mDragHostPos, mDragPos, type, hostPos, pos, mDragCount);
                    else if (type == ItemSlotType.IST_ATTACHMENT)
                    {
                        // A socket-to-socket move counts as a no-op only when both the weapon
                        // position and the socket position match.
                        if (mDragHostPos != hostPos || mDragPos != pos)
                            mLocal.MoveItem(mDragType, mDragHostPos, mDragPos, type, hostPos, pos, mDragCount);
                    }
                }

                mDragSlot.SetVisible(false);
                this.ClearDrag();
            }
        }
        /// <summary>
        /// Shows the weapon page with slots 0 and 1: its button gets the highlight sprite with
        /// black text and icon, the other gets the normal sprite with white. mWeaponSlots is
        /// indexed directly, so all four weapon slots must have been built.
        /// </summary>
        public void                             HandleToggleWeapon12()
        {
            mWindow.transform.Find("Tip/ToggleWeapon12").gameObject.GetComponent<Image>().sprite = mButtonHighlightSprite;
            mWindow.transform.Find("Tip/ToggleWeapon34").gameObject.GetComponent<Image>().sprite = mButtonNormalSprite;
            mWindow.transform.Find("Tip/ToggleWeapon12/Text").gameObject.GetComponent<Text>().color = new Color(0, 0, 0, 1);
            mWindow.transform.Find("Tip/ToggleWeapon34/Text").gameObject.GetComponent<Text>().color = new Color(1, 1, 1, 1);
            mWindow.transform.Find("Tip/ToggleWeapon12/Icon").gameObject.GetComponent<Image>().color = new Color(0, 0, 0, 1);
            mWindow.transform.Find("Tip/ToggleWeapon34/Icon").gameObject.GetComponent<Image>().color = new Color(1, 1, 1, 1);

            mWeaponSlots[0].SetActive(true);
            mWeaponSlots[1].SetActive(true);
            mWeaponSlots[2].SetActive(false);
            mWeaponSlots[3].SetActive(false);
        }
        /// <summary>
        /// Mirror of HandleToggleWeapon12 for the page with slots 2 and 3.
        /// </summary>
        public void                             HandleToggleWeapon34()
        {
            mWindow.transform.Find("Tip/ToggleWeapon12").gameObject.GetComponent<Image>().sprite = mButtonNormalSprite;
            mWindow.transform.Find("Tip/ToggleWeapon34").gameObject.GetComponent<Image>().sprite = mButtonHighlightSprite;
            mWindow.transform.Find("Tip/ToggleWeapon12/Text").gameObject.GetComponent<Text>().color = new Color(1, 1, 1, 1);
            mWindow.transform.Find("Tip/ToggleWeapon34/Text").gameObject.GetComponent<Text>().color = new Color(0, 0, 0, 1);
            mWindow.transform.Find("Tip/ToggleWeapon12/Icon").gameObject.GetComponent<Image>().color = new Color(1, 1, 1, 1);
            mWindow.transform.Find("Tip/ToggleWeapon34/Icon").gameObject.GetComponent<Image>().color = new Color(0, 0, 0, 1);

            mWeaponSlots[0].SetActive(false);
            mWeaponSlots[1].SetActive(false);
            mWeaponSlots[2].SetActive(true);
            mWeaponSlots[3].SetActive(true);
        }
        /**
         * Loots
         */
        protected void                          DestroyLoots()
        {
            // Titles and rows are destroyed and both lists cleared, so GetLoot finds nothing until
            // RefreshLoots rebuilds them.
            foreach (LootTitle title in mLootTitles)
            {
                title.Destroy();
            }
            mLootTitles.Clear();

            foreach (LootSlot slot in mLootSlots)
            {
                slot.Destroy();
            }
            mLootSlots.Clear();
        }

        /// <summary>
        /// Linear search on loot ID and slot position; returns null when no row matches, including
        /// right after DestroyLoots.
        /// </summary>
        protected LootSlot                      GetLoot(uint id, ushort pos)
        {
            LootSlot lootSlot = null;
            foreach (LootSlot slot in mLootSlots)
            {
                if (slot.GetLoot().GetID() == id && slot.GetSlot().GetPosition() == pos)
                {
                    lootSlot = slot;
                    break;
                }
            }

            return lootSlot;
        }

        /// <summary>
        /// Rebuilds the loot list from scratch. A mounted unit gets an empty list, and the method
        /// returns before the content height is recalculated.
        /// </summary>
        protected void                          RefreshLoots()
        {
            this.DestroyLoots();

            if (mLocal.GetUnit().IsMounted())
                return;

            float offsetY = 0.0f;

            bool generalLootFlag = false;
            List<Loot> loots = mLocal.GetUnit().GetLootsNearby(Defines.LOOT_RANGE);
            // Loots with more than one slot come first; otherwise nearer loots come first.
            loots.Sort(delegate(Loot a, Loot b)
            {
                // Used only when exactly one of the pair has more than one slot. If a has 5 slots
                // and b has 1, the result is 1 - 5 = -4, so a sorts first.
                if ((a.GetNumSlots() > 1 && b.GetNumSlots() <= 1) || (a.GetNumSlots() <= 1 && b.GetNumSlots() > 1))
                    return b.GetNumSlots() - a.GetNumSlots();

                // Sign of the distance difference turns it into -1, 0 or 1: the nearer loot sorts
                // first and equal distances compare equal.
                return (int)MathHelper.Sign(Vector3.Distance(mLocal.GetUnit().GetPosition(), a.GetPosition()) - Vector3.Distance(mLocal.GetUnit().GetPosition(), b.GetPosition()));
            });

            foreach (Loot loot in loots)
            {
                // Each multi-slot loot gets a title with its own name. All single-slot loots share
                // one title from text entry 10015, placed before the first of them.
                if (loot.GetNumSlots() > 1)
                {
                    LootTitle title = new LootTitle();
                    // A title takes the same y as the first row below it; only rows advance
                    // offsetY.
                    title.Setup(loot.GetName(), mLootGroup, new Vector2(10.0f, offsetY));
                    mLootTitles.Add(title);
                }
                else if (!generalLootFlag)
                {
                    LootTitle title = new LootTitle();
                    title.Setup(TextDataManager.Instance.GetData(10015u), mLootGroup, new Vector2(10.0f, offsetY));
                    mLootTitles.Add(title);
                    generalLootFlag = true;
                }

                for (ushort i = 0; i < loot.GetNumSlots(); ++i)
                {
                    ItemSlot slot = loot.GetSlot(i);
                    // Empty or missing slots get no row, so row positions are dense and GetLoot
                    // cannot find them.
                    if (slot != null && slot.GetItem() != null)
                    {
                        LootSlot lootSlot = new LootSlot();
                        lootSlot.Setup(loot, i, mLootGroup, new Vector2(0.0f, offsetY));
                        mLootSlots.Add(lootSlot);
                        // Rows are stacked 99 pixels apart.
                        offsetY -= 99.0f;
                    }
                }
            }

            // Content height is the stack height plus one row: three rows leave offsetY at -297,
            // giving 396; no rows gives 99.
            mLootGroup.sizeDelta = new Vector2(mLootGroup.sizeDelta.x, Mathf.Abs(offsetY) + 99.0f);
        }

        protected void                          RefreshLootsAutoPickStatus()
        {
            foreach (var i in mLootSlots)
            {
                i.RefreshAutoPickStatus();
            }
        }
        /**
         * Storage
         */

        protected void                          SetupStorageSlots()
        {
            // One row is created per non-null storage slot up to capacity. The initial 100-pixel
            // spacing is temporary; RefreshStorageSlotPosition sets the real layout.
            this.DestroyStorageSlots();

            float offsetX = 0.0f;
            float offsetY = 0.0f;

            for (ushort i = 0; i < mLocal.GetUnit().GetInventory().GetStorageCapacity(); ++i)
            {
                ItemSlot slot = mLocal.GetUnit().GetInventory().GetStorageSlot(i);
                if (slot != null)
                {
                    StorageSlot storageSlot = new StorageSlot();
                    storageSlot.Setup(slot, mStorageGroup, new Vector2(offsetX, offsetY));
                    mStorageSlots.Add(storageSlot);

                    offsetY -= 100.0f;
                }
            }
        }

        public List<StorageSlot>                GetStorageList()
        {
            return mStorageSlots;
        }
        protected void                          DestroyStorageSlots()
        {
            foreach (var slot in mStorageSlots)
            {
                slot.Destroy();
            }
            mStorageSlots.Clear();
        }

        /// <summary>
        /// Searches by inventory position and not by list index, because SortStorageSlots reorders
        /// the list.
        /// </summary>
        public StorageSlot                      GetStorageSlot(ushort pos)
        {
            StorageSlot storageSlot = null;
            foreach (StorageSlot slot in mStorageSlots)
            {
                if (slot.GetSlot().GetPosition() == pos)
                {
                    storageSlot = slot;
                    break;
                }
            }

            return storageSlot;
        }

        /// <summary>
        /// Redraws each row, then re-sorts and lays out, recomputes useless markers and auto-pick
        /// markers, since all of these depend on what the rows now hold.
        /// </summary>
        public void                             RefreshStorageSlots()
        {
            for (int i = 0; i < mStorageSlots.Count; ++i)
            {
                mStorageSlots[i].Refresh();
            }

            RefreshStorageSlotPosition();
            RefreshStorageUselessState();
            RefreshLootsAutoPickStatus();

        }

        /// <summary>
        /// Lays out occupied rows first in sorted order, then hidden empty rows after them. When
        /// the Equip or Drop button is showing and a slot is selected, the rows after that slot
        /// shift 47 pixels down to make room for the buttons. Otherwise slotPos stays at 1000, and
        /// the gap only appears if a storage position equals that.
        /// </summary>
        protected void                          RefreshStorageSlotPosition()
        {
            SortStorageSlots();
            ushort slotPos = 1000;
            if (mEquip.gameObject.activeSelf || mDrop.gameObject.activeSelf)
            {
                if (InventorySlotSelected.mSelectedSlot != null) // 有选中格子，且整理按钮弹出来
                {
                    // The selected slot is assumed to be a StorageSlot and is used for its
                    // inventory position.
                    StorageSlot slot = InventorySlotSelected.mSelectedSlot as StorageSlot;
                    slotPos = slot.GetSlot().GetPosition();
                }
            }
            ushort order = 0;
            float offsetY = 0.0f;

            for (int i = 0; i < mStorageSlots.Count; ++i)
            {
                if (mStorageSlots[i].GetSlot().GetItem() != null)
                {
                    // order counts occupied rows only, so visible rows are packed with no holes
                    // left by empty slots.
                    mStorageSlots[i].SetOffsetY(order++, offsetY);

                    if (mStorageSlots[i].GetSlot().GetPosition() == slotPos)
                    {
                        offsetY -= 47.0f;
                        // order has already been incremented past the selected row, so the buttons
                        // sit one row below it. If it is the third occupied row, the buttons go to
                        // y = -300 and the next row to -347.
                        mEquip.anchoredPosition = new Vector2(mEquip.anchoredPosition.x, order * -100.0f);
                        mDrop.anchoredPosition = new Vector2(mDrop.anchoredPosition.x, order * -100.0f);
                    }

                    mStorageSlots[i].SetActive(true);
                }
            }

            // Scroll height is 100 per occupied row plus 140.
            mStorageGroup.sizeDelta = new Vector2(mStorageGroup.sizeDelta.x, order * 100 + 140f);

            for (int i = 0; i < mStorageSlots.Count; ++i)
            {
                if (mStorageSlots[i].GetSlot().GetItem() == null)
                {
                    // Empty rows continue the order count so they still have distinct positions,
                    // but they are deactivated.
                    mStorageSlots[i].SetOffsetY(order++, offsetY);

                    mStorageSlots[i].SetActive(false);
                }
            }
        }

        /// <summary>
        /// Empty slots sort ahead of filled ones. RefreshStorageSlotPosition places filled and
        /// empty rows in separate passes, so only the order among filled rows affects the layout.
        /// Filled rows sort ascending by item type, then kind, then subtype.
        /// </summary>
        protected void                          SortStorageSlots()
        {
            mStorageSlots.Sort(delegate(StorageSlot a, StorageSlot b)
            {
                Item x = a.GetSlot().GetItem();
                Item y = b.GetSlot().GetItem();
                int xFlag = x == null ? 0 : 1;
                int yFlag = y == null ? 0 : 1;

                if (xFlag != yFlag)
                    return xFlag - yFlag;

                if (xFlag == 1)
                {
                    if (x.GetItemType() != y.GetItemType())
                    {
                        return (int)x.GetItemType() - (int)y.GetItemType();
                    }

                    if (x.GetKind() != y.GetKind())
                    {
                        return (int)(x.GetKind() - y.GetKind());
                    }

                    return x.GetSubType() - y.GetSubType();
                }

                return 1;
            });
        }

        /// <summary>
        /// Fraction of storage rows that hold an item: 12 filled of 40 gives 0.3. With no rows the
        /// float division is 0/0, which gives NaN.
        /// </summary>
        public float                            GetStorageSloatsProcess()
        {
            float total = 0.0f;
            for (int i = 0; i < mStorageSlots.Count; ++i)
            {
                if (mStorageSlots[i].GetSlot().GetItem() != null)
                    total++;
            }

            return total / mStorageSlots.Count;
        }

        /// <summary>
        /// Writes the storage title as used/total; 12 filled of 40 rows shows "12/40".
        /// </summary>
        protected void                          RefreshStorageNum()
        {
            int total = 0;
            for (int i = 0; i < mStorageSlots.Count; ++i)
            {
                if (mStorageSlots[i].GetSlot().GetItem() != null)
                    total++;
            }
            Text title = mWindow.transform.Find("Storage/TitleBG/Title").GetComponent<Text>();
            title.text = string.Format("{0}/{1}", total, mStorageSlots.Count);
        }
        /**
         * Weapon
         */
        protected void                          SetupWeaponSlots()
        {
            // Builds cards for weapon positions 0 to 3. Positions 0 and 2 share the top spot and 1
            // and 3 share y = -370, because only one pair is shown at a time.
            this.DestroyWeaponSlots();

            Vector2[] locations = new Vector2[]
            {
                new Vector2(0.0f, 0.0f), new Vector2(0.0f, -370.0f),
                new Vector2(0.0f, 0.0f), new Vector2(0.0f, -370.0f)
            };
            float offsetY = 0.0f;

            for (CS.WeaponSlot pos = CS.WeaponSlot.WS_BEGIN; (int)pos <= 3; ++pos)
            {
                ItemSlot slot = mLocal.GetUnit().GetInventory().GetWeaponSlot((ushort)pos);
                if (slot != null)
                {
                    GUIEntityInventory.WeaponSlot weaponSlot = new GUIEntityInventory.WeaponSlot();
                    weaponSlot.Setup(mLocal.GetUnit(), slot, mWeaponGroup, locations[(ushort)pos]);
                    mWeaponSlots.Add(weaponSlot);
                }
            }
            // Starts on the page with slots 0 and 1. These are list indexes, which equal weapon
            // positions only when all four inventory slots exist.
            mWeaponSlots[2].SetActive(false);
            mWeaponSlots[3].SetActive(false);
        }

        protected void                          DestroyWeaponSlots()
        {
            foreach (var slot in mWeaponSlots)
            {
                slot.Destroy();
            }
            mWeaponSlots.Clear();
        }

        protected WeaponSlot                    GetWeaponSlot(ushort pos)
        {
            WeaponSlot weaponSlot = null;
            foreach (WeaponSlot slot in mWeaponSlots)
            {
                if (slot.GetSlot().GetPosition() == pos)
                {
                    weaponSlot = slot;
                    break;
                }
            }

            return weaponSlot;
        }

        /// <summary>
        /// Two-level lookup: weapon card by position, then socket by position. It returns null when
        /// either is missing, and the caller must check.
        /// </summary>
        public WeaponSlot.AttachmentSlot        GetAttachmentSlot(ushort hostPos, ushort pos)
        {
            WeaponSlot.AttachmentSlot slot = null;
            WeaponSlot ws = this.GetWeaponSlot(hostPos);
            if (ws != null)
                slot = ws.GetAttachmentSlot(pos);

            return slot;
        }

        /// <summary>
        /// Redrawing weapons also rebuilds their sockets. Storage useless markers and auto-pick
        /// markers are re-evaluated afterwards, since they depend on the guns now equipped.
        /// </summary>
        protected void                          RefreshWeaponSlots()
        {
            foreach (var slot in mWeaponSlots)
            {
                slot.Refresh();
            }

            RefreshStorageUselessState();
            RefreshLootsAutoPickStatus();
        }

        /// <summary>
        /// Attachments with subtype 2 keep their current marker. Other attachments are marked
        /// useless when no equipped gun suits them, ammunition when no equipped gun uses its kind,
        /// and all other items and empty rows are unmarked.
        /// </summary>
        protected void                          RefreshStorageUselessState()
        {
            foreach (var slot in mStorageSlots)
            {
                Item item = slot.GetSlot().GetItem();
                if (item != null)
                {
                    if (item is ItemAttachment)
                    {
                        if (item.GetSubType() != 2)
                            slot.SetUselessState(!this.IsAttachmentUseful(item as ItemAttachment));
                    }
                    else if (item is ItemAmmunition)
                        slot.SetUselessState(!this.IsAmmoUseful(item as ItemAmmunition));
                    else
                        slot.SetUselessState(false);
                }
                else
                    slot.SetUselessState(false);
            }
        }

        /// <summary>
        /// Checks every weapon card, including the hidden page, so a gun on the page not shown
        /// still makes an attachment useful. A null attachment counts as not useful.
        /// </summary>
        public bool                             IsAttachmentUseful(ItemAttachment attachment)
        {
            if (attachment == null)
                return false;

            foreach (WeaponSlot slot in mWeaponSlots)
            {
                ItemGun gun = slot.GetSlot().GetItem() as ItemGun;
                if (gun != null && Utility.IsSuitable(attachment.GetData(), gun.GetData()))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Ammunition counts as useful when any gun in any weapon slot uses its kind. A null
        /// argument counts as not useful.
        /// </summary>
        public bool                             IsAmmoUseful(ItemAmmunition ammo)
        {
            if (ammo == null)
                return false;

            foreach (WeaponSlot slot in mWeaponSlots)
            {
                ItemGun gun = slot.GetSlot().GetItem() as ItemGun;
                if (gun != null && gun.GetData().mAmmunition == ammo.GetKind())
                    return true;
            }

            return false;
        }
        /**
         * Equipment
         */
        protected void                          SetupEquipmentSlots()
        {
            // Builds cards for equipment positions below 3, stacked 94 pixels apart; missing
            // inventory slots are skipped without leaving a gap.
            this.DestroyEquipmentSlots();

            float offsetY = 0.0f;

            for (CS.EquipmentSlot pos = CS.EquipmentSlot.ES_BEGIN; (int)pos < 3; ++pos)
            {
                ItemSlot slot = mLocal.GetUnit().GetInventory().GetEquipmentSlot((ushort)pos);
                if (slot != null)
                {
                    GUIEntityInventory.EquipmentSlot equipmentSlot = new GUIEntityInventory.EquipmentSlot();
                    equipmentSlot.Setup(slot, mEquipmentGroup, new Vector2(0.0f, offsetY));
                    mEquipmentSlots.Add(equipmentSlot);

                    offsetY -= 94.0f;
                }
            }
        }

        protected void                          DestroyEquipmentSlots()
        {
            foreach (var slot in mEquipmentSlots)
            {
                slot.Destroy();
            }
            mEquipmentSlots.Clear();
        }

        protected EquipmentSlot                 GetEquipmentSlot(ushort pos)
        {
            EquipmentSlot equipmentSlot = null;
            foreach (EquipmentSlot slot in mEquipmentSlots)
            {
                if (slot.GetSlot().GetPosition() == pos)
                {
                    equipmentSlot = slot;
                    break;
                }
            }

            return equipmentSlot;
        }

        protected void                          RefreshEquipmentSlots()
        {
            foreach (var slot in mEquipmentSlots)
            {
                slot.Refresh();
            }
        }
        /**
         * Drag
         */
        protected void                          SetupDragSlot()
        {
            // Any previous drag icon is destroyed first, so calling SetLocal again keeps only one.
            // The icon is parented to the window, in the same space HandleSlotDrag converts
            // pointer positions into.
            this.DestroyDragSlot();

            mDragSlot = new DragSlot();
            mDragSlot.Setup(mWindow.transform);
        }

        /// <summary>
        /// Safe to call before SetupDragSlot, because it checks for null; it leaves the field null
        /// afterwards.
        /// </summary>
        protected void                          DestroyDragSlot()
        {
            if (mDragSlot != null)
                mDragSlot.Destroy();
            mDragSlot = null;
        }

        /// <summary>
        /// Tells every weapon and equipment card, and through the weapon cards every socket, to
        /// drop its drag highlight, then resets all drag fields to IST_NONE and zero. It does not
        /// hide the drag icon; callers do that first.
        /// </summary>
        protected void                          ClearDrag()
        {
            if (mDragItem != null)
            {
                foreach (var weaponSlot in mWeaponSlots)
                {
                    weaponSlot.HandleItemEndDrag(mDragItem);
                }
                foreach (var equipmentSlot in mEquipmentSlots)
                {
                    equipmentSlot.HandleItemEndDrag(mDragItem);
                }
            }


            mDragType = ItemSlotType.IST_NONE;
            mDragHostID = 0;
            mDragHostPos = 0;
            mDragPos = 0;
            mDragItem = null;
            mDragCount = 0;
        }

        /// <summary>
        /// Returns 0 if the window has not been built, so the caller cannot tell that case from a
        /// window that is really first among its siblings.
        /// </summary>
        public int                              GetSiblingIndex()
        {
            if(mWindow != null)
                return mWindow.transform.GetSiblingIndex();
            return 0;
        }
        /// <summary>
        /// Root of the instantiated window; every Find path in this class is relative to it.
        /// </summary>
        protected GameObject                            mWindow = null;
        protected RectTransform                         mLootGroup = null;
        protected InventoryPanelDroppable    mLootDroppable = null;
        protected List<LootTitle>                       mLootTitles = new List<LootTitle>();
        protected List<LootSlot>                        mLootSlots = new List<LootSlot>();

        protected RectTransform                         mStorageGroup = null;
        protected InventoryPanelHoverable mStorageHoverable = null;
        protected InventoryPanelDroppable    mStorageDroppable = null;
        /// <summary>
        /// Order changes on each RefreshStorageSlotPosition, so rows must be found by inventory
        /// position, not by index.
        /// </summary>
        protected List<StorageSlot>                     mStorageSlots = new List<StorageSlot>();

        protected RectTransform                         mWeaponGroup = null;
        protected InventoryPanelDroppable    mWeaponDroppable = null;
        /// <summary>
        /// Kept in weapon position order from SetupWeaponSlots; the toggle handlers index it as 0
        /// to 3.
        /// </summary>
        protected List<WeaponSlot>                      mWeaponSlots = new List<WeaponSlot>();

        protected RectTransform                         mEquipmentGroup = null;
        protected InventoryPanelDroppable    mEquipmentDroppable = null;
        protected List<EquipmentSlot>                   mEquipmentSlots = new List<EquipmentSlot>();

        protected RectTransform                         mEquip = null;
        protected RectTransform                         mDrop = null;

        /// <summary>
        /// Drag state: source kind, loot ID, weapon host position, slot position, item and count.
        /// Set in HandleSlotBeginDrag and reset by ClearDrag; a null mDragItem means no drag is
        /// active.
        /// </summary>
        protected DragSlot                              mDragSlot = null;
        protected LocalController                       mLocal = null;
        protected ItemSlotType                          mDragType = ItemSlotType.IST_NONE;
        protected uint                                  mDragHostID = 0;
        protected ushort                                mDragHostPos = 0;
        protected ushort                                mDragPos = 0;
        protected Item                                  mDragItem = null;
        protected uint                                  mDragCount = 0;
        /// <summary>
        /// Swapped onto the two weapon page buttons by the toggle handlers to mark which page is
        /// shown.
        /// </summary>
        protected Sprite mButtonNormalSprite;
        protected Sprite mButtonHighlightSprite;
    }
}
