/*
 * Shows a context tip for what the local player is focused on: a reviving or downed teammate, a
 * doorway, a vehicle seat or a loot pile. SetFocused stores the targets and SetLocal stores the
 * player controller. Both, like the change notifications, lead into Refresh. Refresh picks one
 * target by fixed priority, fills the name, note and icon widgets, and lays them out again with
 * AdjustWidgets. It shows the window only while some target is set. Initialise must run first, and
 * SetLocal must run before loot or seat targets are refreshed, because those paths query the local
 * unit.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CS
{
    /// <summary>
    /// 行動ガイド GUI の表示担当です。
    /// </summary>
    /// <seealso cref="CS.GUIEntity" />
    [AddComponentMenu("")]
    public class GUIEntityActionTip : GUIEntity
    {
        #region Instance members

        protected GameObject mWindow;
        protected RectTransform mHotkeyGroup;
        protected Text mHotkey;
        protected RectTransform mNameGroup;
        protected Text mName;
        protected Text mNote;
        protected Image mIcon;
        protected LocalController mLocal;
        protected Loot mLoot;
        protected Unit mTeammateDown;
        protected Unit mTeammateReviving;
        protected Doorway mDoorway;
        /// <summary>
        /// Holds the vehicle and seat index. A default pair has a null Key, which is how Refresh
        /// and HandleVehicleChanged tell that no seat is focused.
        /// </summary>
        protected System.Collections.Generic.KeyValuePair<Vehicle, ushort> mSeat;

        /// <summary>
        /// インスタンスを初期化します。
        /// </summary>
        public GUIEntityActionTip()
            : base()
        {
        }

        /// <summary>
        /// 初期化処理を行います。
        /// </summary>
        public override void Initialise()
        {
            // Setup window.
            mWindow = GameObject.Instantiate(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("ActionTip")) as GameObject;
            mWindow.transform.SetParent(GUISystem.Instance.GetGUIRoot().transform, false);
            // Places the window at a fixed sibling index under the GUI root. In Unity UI later
            // siblings draw on top, so this index decides which battle widgets overlap the tip.
            mWindow.transform.SetSiblingIndex(Defines.BattleGUILayerBack);
            mHotkeyGroup = mWindow.transform.Find("Hotkey") as RectTransform;
            mHotkey = mHotkeyGroup.Find("Text").GetComponent<Text>();
            mNameGroup = mWindow.transform.Find("Name") as RectTransform;
            mName = mNameGroup.Find("Text").GetComponent<Text>();
            mNote = mWindow.transform.Find("Note").GetComponent<Text>();
            mIcon = mWindow.transform.Find("Icon").GetComponent<Image>();
        }

        /// <summary>
        /// 後処理を行います。
        /// </summary>
        public override void Destroy()
        {
            GameObject.Destroy(mWindow);
        }

        /// <summary>
        /// このエンティティのフレーム更新処理です。
        /// </summary>
        public override void Update(float deltaTime)
        {
        }

        /// <summary>
        /// 値をセットします。
        /// </summary>
        public void SetLocal(LocalController controller)
        {
            mLocal = controller;
            Refresh();
        }

        /// <summary>
        /// Replaces every focus target at once, so any target not passed again is cleared. Targets
        /// out of range are given as null or as a default pair.
        /// </summary>
        public void SetFocused(Loot loot, Unit teammateDown, Unit teammateReviving, Doorway doorway, System.Collections.Generic.KeyValuePair<Vehicle, ushort> seat)
        {
            mLoot = loot;
            mTeammateDown = teammateDown;
            mTeammateReviving = teammateReviving;
            mDoorway = doorway;
            mSeat = seat;
            Refresh();
        }

        /// <summary>
        /// 通知を受け取ります。
        /// </summary>
        public void HandleLootChanged(Loot loot)
        {
            // This is a reference comparison, so a change to some other loot pile does not redraw
            // the tip.
            if (mLoot == loot)
            {
                Refresh();
            }
        }

        /// <summary>
        /// 通知を受け取ります。
        /// </summary>
        public void HandleItemsChanged(Unit unit)
        {
            // Item changes matter only for the local unit, because loot actions and notes depend
            // on its inventory. This dereferences mLocal, so SetLocal must have been called.
            if (mLocal.GetUnit() == unit)
            {
                Refresh();
            }
        }

        /// <summary>
        /// 通知を受け取ります。
        /// </summary>
        public void HandleWeaponSwitched(Unit unit)
        {
            // A weapon switch can change which slot a loot item would go to, so the local unit's
            // switches redraw the tip.
            if (mLocal.GetUnit() == unit)
            {
                Refresh();
            }
        }

        /// <summary>
        /// 通知を受け取ります。
        /// </summary>
        public void HandleDoorwayChanged(Doorway doorway)
        {
            if (mDoorway == doorway)
            {
                Refresh();
            }
        }

        /// <summary>
        /// 通知を受け取ります。
        /// </summary>
        public void HandleVehicleChanged(Vehicle vehicle)
        {
            // Compares against the focused vehicle. With no seat focused, Key is null.
            if (mSeat.Key == vehicle)
            {
                Refresh();
            }
        }

        /// <summary>
        /// Priority is reviving, then downed teammate, then doorway, then seat, then loot; only the
        /// first non-null target fills the texts.
        /// </summary>
        protected void Refresh()
        {
            if (mTeammateReviving != null)
            {
                RefreshTeammateReviving();
            }
            else if (mTeammateDown != null)
            {
                RefreshTeammateDown();
            }
            else if (mDoorway != null)
            {
                RefreshDoorway();
            }
            else if (mSeat.Key != null)
            {
                RefreshSeat();
            }
            else if (mLoot != null)
            {
                RefreshLoot();
            }

            // Runs even when no target is set, so the layout follows the last texts while the
            // window is being hidden.
            AdjustWidgets();

           // Repeats the null tests of the chain above, so the window is visible exactly when one
           // of those branches ran.
           bool show  =mTeammateReviving != null || mTeammateDown != null || mDoorway != null || mSeat.Key != null || mLoot != null;
            // The window is shown while any target is focused, and hidden otherwise.
            if (mWindow.activeSelf != show)
            {
                mWindow.SetActive(show);
            }
        }

        protected void RefreshLoot()
        {
            string action = string.Empty;
            string target = string.Empty;
            string note = string.Empty;
            // For Missing Item notification.
            ItemGun weapon = null;
            // A pile with several slots is offered as a whole, under the pile's own name. The
            // equip, capacity and weapon checks below apply only to a single-slot pile.
            if (mLoot.GetNumSlots() > 1)
            {
                // Multi slots.
                action = TextDataManager.Instance.GetData(TextDefines.TEXT_LOOT_MULTI_ITEM, true);
                target = mLoot.GetName();
            }
            else
            {
                // One slot.
                ItemSlot slot = mLoot.PickSlotWithItem();
                // If the only slot holds nothing, action and target stay empty and the name text
                // becomes a single space.
                if (slot != null)
                {
                    // Set action name and target name.
                    target = slot.GetItem().GetName();
                    if (slot.GetItem().GetCount() > 1)
                    {
                        // Appends the stack size. For example, an item named X with count 3 reads
                        // X(3).
                        target += "(" + slot.GetItem().GetCount() + ")";
                    }

                    // Pick slot for item.
                    ItemSlotType type = ItemSlotType.IST_NONE;
                    ushort index = 0;
                    // PickSlotForItem fills type and index with the place the item would go. A
                    // false result only sets the inventory-full note. The type checks below still
                    // run on whatever type was left, and a later capacity note replaces this one.
                    if (!mLocal.GetUnit().PickSlotForItem(slot.GetItem(), ref type, ref index))
                    {
                        note = TextDataManager.Instance.GetData(TextDefines.TEXT_LOOT_INVENTORY_FULL, true);
                    }

                    // For a weapon destination, an occupied slot uses the equip text and an empty
                    // or missing slot uses the draw text.
                    if (type == ItemSlotType.IST_WEAPON)
                    {
                        ItemSlot weaponSlot = mLocal.GetUnit().GetInventory().GetWeaponSlot(index);
                        if (weaponSlot != null && weaponSlot.GetItem() != null)
                        {
                            action = TextDataManager.Instance.GetData(TextDefines.TEXT_LOOT_EQUIP, true);

                            // Check capacity.
                            ItemSkinnable itemSkinnable = slot.GetItem() as ItemSkinnable;
                            ItemSkinnable weaponSkinnable = weaponSlot.GetItem() as ItemSkinnable;
                            if (itemSkinnable != null && weaponSkinnable != null)
                            {
                                float capacityItem = itemSkinnable.GetSkinAttribute(SkinAttribute.SA_CAPACITY);
                                float capacityWeapon = weaponSkinnable.GetSkinAttribute(SkinAttribute.SA_CAPACITY);
                                // Only a smaller capacity can cost storage. For example, a current
                                // weapon with capacity 20 and a new item with 5 pass 15 to
                                // CalcStorageCapacityLoss, and the shortage note appears if that
                                // cost cannot be freed.
                                if (capacityItem < capacityWeapon)
                                {
                                    ushort cost = mLocal.GetUnit().GetInventory().CalcStorageCapacityLoss(capacityWeapon - capacityItem);
                                    if (!mLocal.GetUnit().GetInventory().IsStorageCapacityFreeable(cost))
                                    {
                                        note = TextDataManager.Instance.GetData(TextDefines.TEXT_LOOT_CAPACITY_SHORTAGE_WEAPON, true);
                                    }
                                }
                            }
                        }
                        else
                        {
                            action = TextDataManager.Instance.GetData(TextDefines.TEXT_LOOT_DRAW, true);
                        }
                    }
                    else if (type == ItemSlotType.IST_EQUIPMENT)
                    {
                        ItemSlot equipSlot = mLocal.GetUnit().GetInventory().GetEquipmentSlot(index);
                        if (equipSlot != null && equipSlot.GetItem() != null)
                        {
                            action = TextDataManager.Instance.GetData(TextDefines.TEXT_LOOT_EQUIP, true);

                            // Check capacity.
                            ItemEquipment itemEquip = slot.GetItem() as ItemEquipment;
                            ItemEquipment weaponEquip = equipSlot.GetItem() as ItemEquipment;
                            if (itemEquip != null && weaponEquip != null)
                            {
                                // Equipment capacity is the base capacity plus any skin bonus, for
                                // example 10 + 2 = 12. It is then compared the same way as for
                                // weapons.
                                float capacityItem = itemEquip.GetCapacity() + itemEquip.GetSkinAttribute(SkinAttribute.SA_CAPACITY);
                                float capacityWeapon = weaponEquip.GetCapacity() + weaponEquip.GetSkinAttribute(SkinAttribute.SA_CAPACITY);
                                if (capacityItem < capacityWeapon)
                                {
                                    ushort cost = mLocal.GetUnit().GetInventory().CalcStorageCapacityLoss(capacityWeapon - capacityItem);
                                    if (!mLocal.GetUnit().GetInventory().IsStorageCapacityFreeable(cost))
                                    {
                                        note = TextDataManager.Instance.GetData(TextDefines.TEXT_LOOT_CAPACITY_SHORTAGE_EQUIP, true);
                                    }
                                }
                            }
                        }
                        else
                        {
                            action = TextDataManager.Instance.GetData(TextDefines.TEXT_LOOT_DRAW, true);
                        }
                    }
                    else
                    {
                        // Every other destination type, IST_NONE included, is shown as stowing.
                        action = TextDataManager.Instance.GetData(TextDefines.TEXT_LOOT_STOW, true);
                    }
                    // For Missing Item notification.
                    if (slot.GetItem() is ItemAttachment)
                    {
                        ItemAttachment attachment = (ItemAttachment)slot.GetItem();
                        ushort weaponIndex = 0;
                        ushort attIndex = 0;
                        if (mLocal.GetUnit().PickSlotForAttachment(attachment, ref weaponIndex, ref attIndex))
                        {
                            // This relies on a successful PickSlotForAttachment leaving an
                            // occupied weapon slot. weapon stays null when the item there is not
                            // an ItemGun.
                            ItemGun gun = mLocal.GetUnit().GetInventory().GetWeaponSlot(weaponIndex).GetItem() as ItemGun;
                            weapon = gun;
                        }
                    }
                    else if (slot.GetItem() is ItemAmmunition)
                    {
                        ItemAmmunition ammunition = (ItemAmmunition)slot.GetItem();
                        ItemGun gun = (mLocal.GetUnit().PickWeaponForAmmunition(ammunition));
                        if (gun != null)
                        {
                            weapon = gun;
                        }
                    }
                }
            }

            // Action and target are joined with one space.
            mName.text = action + " " + target;

            // The note is disabled rather than cleared, so its old text stays but is not drawn.
            if (!string.IsNullOrEmpty(note))
            {
                mNote.text = note;
                mNote.enabled = true;
            }
            else
            {
                mNote.enabled = false;
            }

            if (weapon != null)
            {
                mIcon.sprite = AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<Sprite>(weapon.GetFlatIcon());
                // The icon is drawn at 70% of the sprite's own rect. For example, a 200x80 sprite
                // becomes 140x56.
                mIcon.rectTransform.sizeDelta = mIcon.sprite.rect.size * 0.7f;
                mIcon.enabled = true;
            }
            else
            {
                mIcon.enabled = false;
            }
        }

        protected void RefreshTeammateReviving()
        {
            mName.text = TextDataManager.Instance.GetData(TextDefines.TEXT_TEAMMATE_REVIVING, true);
            mNote.enabled = false;
            mIcon.enabled = false;
        }

        protected void RefreshTeammateDown()
        {
            mName.text = TextDataManager.Instance.GetData(TextDefines.TEXT_TEAMMATE_DOWN, true);
            mNote.enabled = false;
            mIcon.enabled = false;
        }

        protected void RefreshDoorway()
        {
            string action = string.Empty;
            // The text follows the state IsOpen reports. HandleDoorwayChanged redraws it when the
            // door toggles.
            if (mDoorway.IsOpen())
            {
                // door open
                action = TextDataManager.Instance.GetData(TextDefines.TEXT_DOORWAY_OPEN, true);
            }
            else
            {
                // door close.
                action = TextDataManager.Instance.GetData(TextDefines.TEXT_DOORWAY_CLOSE, true);
            }

            mName.text = action;
            mNote.enabled = false;
            mIcon.enabled = false;
        }

        protected void RefreshSeat()
        {
            string action = string.Empty;
            string target = string.Empty;
            string note = string.Empty;

            // The driver seat and other seats differ only in the action text. In both cases the
            // drive-and-ride entity is fetched or created and given that text.
            if (mSeat.Value == Defines.VEHICLE_SEAT_DRIVER)
            {
                action = TextDataManager.Instance.GetData(TextDefines.TEXT_VEHICLE_DRIVE_GO, true);
                GUIEntityActionDriveAndRide entityAction = GUISystem.Instance.GetEntityNullNew<GUIEntityActionDriveAndRide>();
                entityAction.SetLocal();
                entityAction.SetTipText(action);
            }
            else
            {
                action = TextDataManager.Instance.GetData(TextDefines.TEXT_VEHICLE_SEAT_GO, true);
                GUIEntityActionDriveAndRide entityAction = GUISystem.Instance.GetEntityNullNew<GUIEntityActionDriveAndRide>();
                entityAction.SetLocal();
                entityAction.SetTipText(action);
            }

            target = mSeat.Key.GetData().mName;

            // Check driver in case passenger or not.
            Unit driver = mSeat.Key.GetPassenger(mSeat.Value);
            // The passenger already on the chosen seat is checked first, so an occupied seat wins
            // over the hostile-driver note.
            if (driver != null)
            {
                // Someone already on the same seat.
                note = TextDataManager.Instance.GetData(TextDefines.TEXT_VEHICLE_SEAT_OCCUPIED, true);
            }
            else
            {
                // With the seat free, the unit returned by the parameterless GetPassenger is
                // tested for hostility against the local unit. An absent or friendly unit leaves
                // no note.
                driver = mSeat.Key.GetPassenger();
                if (driver != null && mLocal.GetUnit().IsHostile(driver))
                {
                    note = TextDataManager.Instance.GetData(TextDefines.TEXT_VEHICLE_DRIVING_BY_HOSTILE, true);
                }
            }

            if (!string.IsNullOrEmpty(note))
            {
                mNote.text = note;
                mNote.enabled = true;
            }
            else
            {
                mNote.enabled = false;
            }

            // Seat tips never show a weapon icon.
            mIcon.enabled = false;
        }

        /// <summary>
        /// サイズを調整します。
        /// </summary>
        protected void AdjustWidgets()
        {
            // The hotkey box is the text size plus 10 padding, widened to at least its height. For
            // example, text 12x20 gives 22 against 30, so the box is 30x30.
            float htWidth = mHotkey.preferredWidth + 10.0f;
            float htHeight = mHotkey.preferredHeight + 10.0f;
            mHotkeyGroup.sizeDelta = new Vector2(Mathf.Max(htWidth, htHeight), htHeight);

            // The name box is the text size plus 5 padding on each side and sits 5 units right of
            // the hotkey box. For example, a hotkey at x 0 with width 30 puts the name at x 35.
            mNameGroup.sizeDelta = new Vector2(mName.preferredWidth, mName.preferredHeight) + new Vector2(5, 5) * 2;
            mNameGroup.anchoredPosition = new Vector2(mHotkeyGroup.anchoredPosition.x + mHotkeyGroup.sizeDelta.x + 5, mNameGroup.anchoredPosition.y);

            if (mIcon.enabled)
            {
                // The icon is aligned with the name box's x and placed 5 units below it. For
                // example, a name at y 0 with height 40 puts the icon at y -45.
                mIcon.rectTransform.anchoredPosition = new Vector2(mNameGroup.anchoredPosition.x, mNameGroup.anchoredPosition.y - mNameGroup.sizeDelta.y - 5);
            }
        }

        #endregion
    }
}
