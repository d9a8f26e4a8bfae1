/*
 * Builds the weapon bar for the locally controlled unit: a vertical stack of slots, one per arm
 * type that has something to show, each holding one or more item entries side by side. SetLocal
 * stores the controller and makes the first build; item-change events for that unit rebuild every
 * slot from its inventory, while weapon-switch events only recompute highlighting. Each slot owns
 * its window, its entries and a separate SwitchWeapon image whose pointer-up, when that image is
 * active, switches to the arm type matching the slot's hotkey text. Update keeps that image on its
 * slot and refreshes the ammo texts of a highlighted gun.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Rendering;
using UnityEngine.EventSystems;

namespace CS
{
    public class GUIEntityWeaponBar : GUIEntity
    {
        /// <summary>
        /// One row of the bar for a single arm type; entries need its window, so Setup creates the
        /// window before Refresh adds entries.
        /// </summary>
        public class Slot
        {
            /// <summary>
            /// One item icon inside a slot, with a count text for stackable items and loaded and
            /// reserved ammo texts for guns.
            /// </summary>
            public class Entry
            {
                /// <summary>
                /// Grey given to icons of items that are not the unit's current weapon.
                /// </summary>
                public static Color ColorUnhighlight = new Color32(108, 108, 108, 255);

                protected GameObject mGroup;
                protected Image mIcon;
                protected Text mCount;
                protected GameObject mAmmoGroup;
                protected Text mAmmoLoaded;
                protected Text mAmmoReserved;
                protected Slot mSlot;
                protected Item mItem;

                public Entry()
                {
                }

                public void Setup(Slot slot, Item item)
                {
                    mSlot = slot;
                    mItem = item;
                    // Find returns the first child named WeaponBarEntry. The first entry of a slot
                    // uses that child, and each later entry uses its own copy of it, so every
                    // entry has its own icon and texts.
                    GameObject template = slot.GetWindow().transform.Find("WeaponBarEntry").gameObject;
                    mGroup = template;
                    if (slot.mEntries.Count > 0)
                    {
                        mGroup = UnityEngine.Object.Instantiate(template) as GameObject;
                        mGroup.transform.SetParent(template.transform.parent, false);
                    }
                    mIcon = mGroup.transform.Find("Icon").GetComponent<Image>();
                    mCount = mGroup.transform.Find("Count").GetComponent<Text>();
                    mAmmoGroup = mGroup.transform.Find("AmmoGroup").gameObject;
                    mAmmoLoaded = mAmmoGroup.transform.Find("Loaded").GetComponent<Text>();
                    mAmmoReserved = mAmmoGroup.transform.Find("Reserved").GetComponent<Text>();
                    Refresh();
                }
                public void Destroy()
                {
                    UnityEngine.Object.Destroy(mGroup);
                }
                public void Update(float deltaTime)
                {
                    // The ammo group is shown only for the current weapon when it is a gun, so
                    // every other entry skips this work.
                    if (mAmmoGroup.activeSelf)
                    {
                        ItemGun gun = mItem as ItemGun;
                        if (gun != null)
                        {
                            // An empty magazine turns the icon and loaded count red; positive ammo
                            // restores white.
                            if (gun.GetAmmo() <= 0)
                            {
                                mIcon.color = Color.red;
                                mAmmoLoaded.color = Color.red;
                            }
                            else
                            {
                                mIcon.color = Color.white;
                                mAmmoLoaded.color = Color.white;
                            }
                            // Reserve ammo is counted from inventory only when the battle consumes
                            // ammo and the unit's combatant is a Player; otherwise the infinity
                            // text is shown.
                            if (mSlot.GetUnit().GetBattle().IsAmmoConsumable() && mSlot.GetUnit().GetCombatant() is Player)
                            {
                                uint num = (uint)mSlot.GetUnit().GetInventory().GetStorageItemTotalCount(ItemType.IT_AMMUNITION, gun.GetData().mAmmunition);
                                mAmmoReserved.text = num.ToString();
                            }
                            else
                            {
                                mAmmoReserved.text = TextDataManager.Instance.GetData(TextDefines.TEXT_INFINITY, true);
                            }
                            mAmmoLoaded.text = gun.GetAmmo().ToString();
                        }
                    }
                }
                public Vector2 GetSize()
                {
                    return (mGroup.transform as RectTransform).sizeDelta;
                }
                public void SetLocation(Vector2 location)
                {
                    (mGroup.transform as RectTransform).anchoredPosition = location;
                }
                /// <summary>
                /// An entry is highlighted when its item is the unit's current weapon; only then
                /// are the count and, for guns, the ammo texts shown. The result lets the slot
                /// light its own frame.
                /// </summary>
                public bool RefreshHighlighting()
                {
                    bool highlight = (mItem == mSlot.GetUnit().GetWeapon());
                    if (highlight)
                    {
                        mIcon.color = Color.white;
                        mCount.enabled = true;
                        mAmmoGroup.SetActive((mItem as ItemGun) != null);
                    }
                    else
                    {
                        mIcon.color = GUIEntityWeaponBar.Slot.Entry.ColorUnhighlight;
                        mCount.enabled = false;
                        mAmmoGroup.SetActive(false);
                    }
                    return highlight;
                }
                protected void Refresh()
                {
                    mIcon.sprite = AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<Sprite>(mItem.GetFlatIcon());
                    // The icon is drawn at 80% of the sprite's pixel size, e.g. a 100x50 sprite
                    // gives 80x40, and the entry's width is set to match so slot layout spacing
                    // follows icon width.
                    mIcon.rectTransform.sizeDelta = mIcon.sprite.rect.size * 0.8f;
                    (mGroup.transform as RectTransform).sizeDelta = new Vector2(mIcon.rectTransform.sizeDelta.x, (mGroup.transform as RectTransform).sizeDelta.y);
                    // Stack counts apply only to throwable and consumable slots, e.g. three of an
                    // item in storage shows x3; other slots show no count.
                    if (mSlot.GetArmType() == ArmType.AT_THROWABLE || mSlot.GetArmType() == ArmType.AT_CONSUMABLE)
                    {
                        uint num = (uint)mSlot.GetUnit().GetInventory().GetStorageItemTotalCount(mItem.GetItemType(), mItem.GetKind());
                        mCount.text = "x" + num;
                    }
                    else
                    {
                        mCount.text = string.Empty;
                    }
                }
            }

            protected GameObject mWindow;
            protected Image mHighlight;
            public Text mHotkey;
            protected Image switchweapon;
            protected Unit mUnit;
            protected ArmType mArmType;
            /// <summary>
            /// Entries in creation order, which is also the right-to-left order of the layout built
            /// in Refresh.
            /// </summary>
            protected List<Slot.Entry> mEntries = new List<Slot.Entry>();

            public Slot()
            {
            }

            /// <summary>
            /// Maps the hotkey text that Refresh wrote back to an arm type and switches to it; does
            /// nothing outside a battle stage or without a local controller.
            /// </summary>
            public void HandlePointerUp(PointerEventData eventData)
            {
                if (!(StageManager.Instance.GetCurrentStage() is StageBattle))
                    return;

                LocalController local = ((StageBattle)(StageManager.Instance.GetCurrentStage())).GetLocalController();
                if (local == null)
                    return;

                if (mHotkey.text == "1")
                {
                    local.SwitchWeapon(ArmType.AT_WEAPON_1);
                }
                if (mHotkey.text == "2")
                {
                    local.SwitchWeapon(ArmType.AT_WEAPON_2);
                }
                if (mHotkey.text == "3")
                {
                    local.SwitchWeapon(ArmType.AT_WEAPON_3);
                }
                if (mHotkey.text == "4")
                {
                    local.SwitchWeapon(ArmType.AT_MELEE);
                }
                if (mHotkey.text == "5")
                {
                    local.SwitchWeapon(ArmType.AT_THROWABLE);
                }
                if (mHotkey.text == "6")
                {
                    local.SwitchWeapon(ArmType.AT_CONSUMABLE);
                }
            }

            public void Setup(Unit unit, ArmType armType, List<Item> items)
            {
                mUnit = unit;
                mArmType = armType;

                mWindow = UnityEngine.Object.Instantiate(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("WeaponBarSlot")) as GameObject;
                mWindow.transform.SetParent(GUISystem.Instance.GetGUIRoot().transform, false);
                mWindow.transform.SetSiblingIndex(Defines.BattleGUILayerBack);
                
                mHighlight = mWindow.transform.Find("Highlight").GetComponent<Image>();
                mHotkey = mWindow.transform.Find("Hotkey").GetComponent<Text>();

                Refresh(items);

                // The SwitchWeapon image is parented to the GUI root, not to the slot window, so
                // Update copies the window position onto it and Destroy removes it separately.
                switchweapon = UnityEngine.Object.Instantiate(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("SwitchWeapon")).GetComponent<Image>();
                switchweapon.transform.SetParent(GUISystem.Instance.GetGUIRoot().transform, false);
                GUIEntityInventory entity = GUISystem.Instance.GetEntity<GUIEntityInventory>();
                if(entity != null)
                {
                    // The image goes directly below the inventory entity in sibling order, when
                    // that entity exists and is not already first.
                    int GUIEntityInventoryIconIndex = entity.GetSiblingIndex();
                    if(GUIEntityInventoryIconIndex > 0)
                        switchweapon.transform.SetSiblingIndex(GUIEntityInventoryIconIndex - 1);
                }
                if (switchweapon != null && switchweapon.gameObject.activeSelf)
                {
                    // The handler is added only when none is present, so the image never gets a
                    // second listener from here.
                    if(switchweapon.gameObject.GetComponent<PointerUpHandler>() == null)
                        switchweapon.gameObject.AddComponent<PointerUpHandler>().handler.AddListener(HandlePointerUp);
                }
            }
            public void Destroy()
            {
                foreach (Slot.Entry entry in mEntries)
                {
                    entry.Destroy();
                }
                mEntries.Clear();
                if(switchweapon != null)
                    UnityEngine.Object.Destroy(switchweapon.gameObject);
                UnityEngine.Object.Destroy(mWindow);
            }
            public void Update(float deltaTime)
            {
                switchweapon.transform.position = mWindow.transform.position;
                foreach (Slot.Entry entry in mEntries)
                {
                    entry.Update(deltaTime);
                }
            }
            public GameObject GetWindow()
            {
                return mWindow;
            }
            public Unit GetUnit()
            {
                return mUnit;
            }
            public ArmType GetArmType()
            {
                return mArmType;
            }
            public void SetLocation(Vector2 location)
            {
                (mWindow.transform as RectTransform).anchoredPosition = location;
            }
            public void RefreshHighlighting()
            {
                bool highlight = false;
                foreach (Slot.Entry entry in mEntries)
                {
                    // Uses |= rather than a short-circuiting or, so every entry updates its own
                    // colours even after one has been found highlighted.
                    highlight |= entry.RefreshHighlighting();
                }
                mHighlight.enabled = highlight;
            }

            protected void Refresh(List<Item> items)
            {
                // The hotkey is the arm type's numeric value plus one; HandlePointerUp compares
                // against these same strings.
                mHotkey.text = ((ushort)mArmType + 1).ToString();
                
                foreach (Item item in items)
                {
                    GUIEntityWeaponBar.Slot.Entry entry = new GUIEntityWeaponBar.Slot.Entry();
                    entry.Setup(this, item);
                    mEntries.Add(entry);
                }
                // Entries run leftwards from x = -35 with a 15-unit gap: with widths 80 and 60 the
                // first sits at -35 and the second at -35 - (80 + 15) = -130.
                float spb = -35.0f;
                foreach (Slot.Entry entry in mEntries)
                {
                    entry.SetLocation(new Vector2(spb, 0.0f));
                    spb -= (entry.GetSize().x + 15.0f);
                }
            }
        }

        /// <summary>
        /// Must be set through SetLocal before the item or weapon event handlers run, since they
        /// dereference it.
        /// </summary>
        protected LocalController mLocal;

        private static System.Comparison<uint> hp;
        protected List<Slot> mSlots = new List<Slot>();
        
        public GUIEntityWeaponBar()
        {
        }

        public override void Initialise()
        {
        }
        public override void Destroy()
        {
            foreach (Slot slot in mSlots)
            {
                slot.Destroy();
            }
            mSlots.Clear();
        }
        public override void Update(float deltaTime)
        {
            foreach (Slot slot in mSlots)
            {
                slot.Update(deltaTime);
            }
        }
        
        public void SetWindowActive(bool active)
        {
            for(int i = 0; i < mSlots.Count; i++)
            {
                mSlots[i].GetWindow().SetActive(active);
            }
        }
        public void SetLocal(LocalController controller)
        {
            mLocal = controller;
            Refresh();
            RefreshHighlighting();
        }
        /// <summary>
        /// Events for other units are ignored; a change for the local unit tears down and rebuilds
        /// every slot.
        /// </summary>
        public void HandleItemsChanged(Unit unit)
        {
            if (mLocal.GetUnit() == unit)
            {
                Refresh();
            }
        }
        public void HandleWeaponSwitched(Unit unit)
        {
            if (mLocal.GetUnit() == unit)
            {
                RefreshHighlighting();
            }
        }

        protected void Refresh()
        {
            // Old slots are destroyed first, so no windows or switch images from an earlier build
            // survive.
            foreach (Slot slot in mSlots)
            {
                slot.Destroy();
            }
            mSlots.Clear();

            // Slots stack upward from y = 35 in steps of 75 in this order, so the consumable slot
            // is lowest and weapon 1 highest; arm types with nothing to show are skipped and the
            // rest close up, e.g. only melee and weapon 1 sit at 35 and 110.
            AddSlot(ArmType.AT_CONSUMABLE, ItemType.IT_CONSUMABLE);
            AddSlot(ArmType.AT_THROWABLE, ItemType.IT_THROWABLE);
            AddSlot(ArmType.AT_MELEE, WeaponSlot.WS_4);
            AddSlot(ArmType.AT_WEAPON_3, WeaponSlot.WS_3);
            AddSlot(ArmType.AT_WEAPON_2, WeaponSlot.WS_2);
            AddSlot(ArmType.AT_WEAPON_1, WeaponSlot.WS_BEGIN);
            
            {
                float y = 35.0f;
                foreach (Slot slot in mSlots)
                {
                    slot.SetLocation(new Vector2(0.0f, y));
                    y += 75.0f;
                }

                if(StageBattle.abGUI != null)
                    StageBattle.abGUI.setFightIcon(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<Sprite>("CS_UI_Icon_Flat_Gun_Right"), true);
            }
        }
        protected void RefreshHighlighting()
        {
            foreach (Slot slot in mSlots)
            {
                slot.RefreshHighlighting();
            }
        }

        /// <summary>
        /// Adds a single-entry slot only when the given weapon slot of the inventory holds an item.
        /// </summary>
        protected void AddSlot(ArmType armType, WeaponSlot weaponSlot)
        {
            Item item = mLocal.GetUnit().GetInventory().GetWeaponSlot((ushort)weaponSlot).GetItem();
            if (item != null)
            {
                Slot slot = new Slot();
                slot.Setup(mLocal.GetUnit(), armType, new List<Item>{ item });
                slot.RefreshHighlighting();

                mSlots.Add(slot);
            }
        }
        /// <summary>
        /// Adds one slot with one entry per storage key, using the first item stored under each
        /// key; nothing is added when that storage type is empty.
        /// </summary>
        protected void AddSlot(ArmType armType, ItemType itemType)
        {
            Dictionary<uint, List<Item>> dict = mLocal.GetUnit().GetInventory().GetStorageItems(itemType);
            if (dict.Count > 0)
            {
                List<uint> keys = new List<uint>(dict.Keys);
                keys.Sort((uint a, uint b) => { return (int)(a - b); });
                List<Item> items = new List<Item>();
                foreach (uint key in keys)
                {
                    items.Add(dict[key][0]);
                }
                Slot slot = new Slot();
                slot.Setup(mLocal.GetUnit(), armType, items);
                slot.RefreshHighlighting();
                
                mSlots.Add(slot);
            }
        }
    }
}
