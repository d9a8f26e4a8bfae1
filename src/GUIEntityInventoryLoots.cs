/*
 * Builds and runs the loot list window: it shows item slots from loots within Defines.LOOT_RANGE
 * of the local unit and turns clicks and drag-and-drop between loot, storage, weapon, equipment
 * and attachment slots into requests on the LocalController. SetLocal must be called first; its
 * first call binds mLocal, creates the single DragSlot and builds the list, and later calls
 * compare the cached nearby loots with fresh ones to decide whether to rebuild or close the
 * window. RefreshLoots always tears down every LootTitle and LootSlot before laying out new ones
 * in a vertical column. A drag lives in the mDrag* fields from HandleSlotBeginDrag until an end,
 * drop or change handler calls ClearDrag, and both drop handlers read those fields to choose the
 * request to send.
 */
namespace CS
{
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.EventSystems;
    using UnityEngine.UI;

    /// <summary>
    /// Panel entity whose mWindow hosts the loot column; mLootTitles and mLootSlots own the widgets
    /// currently shown and are emptied together by DestroyLoots.
    /// </summary>
    public class GUIEntityInventoryLoots : GUIEntity
    {
        protected GameObject mWindow;
        /// <summary>
        /// Content RectTransform of the scroll view; every row is parented here and RefreshLoots
        /// sets its height to the stacked height of the rows.
        /// </summary>
        protected RectTransform mLootGroup;
        protected List<LootTitle> mLootTitles = new List<LootTitle>();
        protected List<LootSlot> mLootSlots = new List<LootSlot>();
        protected InventoryPanelDroppable mLootDroppable;
        protected DragSlot mDragSlot;
        /// <summary>
        /// Set by the first SetLocal call; most handlers and Destroy dereference it.
        /// </summary>
        protected LocalController mLocal;
        /// <summary>
        /// Source of the current drag: slot type, loot ID (loot drags only), host position (the
        /// weapon slot index for attachments), slot position, the item and its whole stack count. A
        /// null mDragItem means no drag is in progress, and every handler that reads the drag
        /// checks it first.
        /// </summary>
        protected ItemSlotType mDragType;
        protected uint mDragHostID;
        protected ushort mDragHostPos;
        protected ushort mDragPos;
        protected Item mDragItem;
        protected uint mDragCount;
        //缓存loots状态
        private List<Loot> lootsnearby = null;

        /// <summary>
        /// Heading row in the loot column, instantiated from the InventoryLootTitle prefab; it owns
        /// that GameObject until Destroy.
        /// </summary>
        public class LootTitle
        {
            protected GameObject mGroup;
            protected Text mTitle;

            /// <summary>
            /// location is an anchored position inside the scroll content; SetParent with false
            /// keeps the prefab's local layout rather than its world position.
            /// </summary>
            public void Setup(string title, Transform parent, Vector2 location)
            {
                mGroup = GameObject.Instantiate(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("InventoryLootTitle"));
                mGroup.transform.SetParent(parent, false);
                (mGroup.transform as RectTransform).anchoredPosition = location;
                // The prefab root must carry the Text component that receives the title.
                mTitle = mGroup.GetComponent<Text>();
                mTitle.text = title;
            }

            public void Destroy()
            {
                GameObject.Destroy(mGroup);
            }
        }

        /// <summary>
        /// One visible row bound to a single ItemSlot of a Loot. It adds hover, click and drag
        /// components that each carry a back reference to this row.
        /// </summary>
        public class LootSlot
        {
            protected GameObject mGroup;
            protected Image mHovering;
            protected Image mHighlighting;
            protected Image mAutoPickNotice;
            protected Image mIcon;
            protected Image mDurability;
            protected float mDurabilityHeight;
            protected Text mName;
            protected Text mCount;
            protected Text mAction;
            protected TooltipTrigger mTooltip;
            protected InventorySlotHoverable mHoverable;
            protected InventorySlotClickable mClickable;
            protected InventorySlotDraggable mDraggable;

            protected Loot mLoot;
            protected ItemSlot mSlot;

            /// <summary>
            /// pos is the slot index inside the loot; every child path looked up below must exist
            /// in the InventoryLootSlot prefab.
            /// </summary>
            public void Setup(Loot loot, ushort pos, Transform parent, Vector2 location)
            {
                mLoot = loot;
                mSlot = loot.GetSlot(pos);

                mGroup = GameObject.Instantiate(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("InventoryLootSlot"));
                mGroup.transform.SetParent(parent, false);
                (mGroup.transform as RectTransform).anchoredPosition = location;
                mHovering = mGroup.transform.Find("Hover").GetComponent<Image>();
                mHighlighting = mGroup.transform.Find("Highlighting").GetComponent<Image>();
                mAutoPickNotice = mGroup.transform.Find("AutoPickNotice").GetComponent<Image>();
                mIcon = mGroup.transform.Find("Item/Icon").GetComponent<Image>();
                mDurability = mGroup.transform.Find("Item/DurabilityGroup/Durability").GetComponent<Image>();
                // The prefab's bar height is captured once as the full-scale height that Refresh
                // scales.
                mDurabilityHeight = mDurability.rectTransform.sizeDelta.y;
                mName = mGroup.transform.Find("Name").GetComponent<Text>();
                mCount = mGroup.transform.Find("Item/Count").GetComponent<Text>();
                mAction = mGroup.transform.Find("Item/Action").GetComponent<Text>();

                // The tooltip is tied to ItemTooltip, and Refresh puts the item under
                // ItemTooltip.DataItem for it to read.
                mTooltip = mGroup.AddComponent<TooltipTrigger>();
                mTooltip.tooltipName = ItemTooltip.Name;

                mHoverable = mGroup.AddComponent<InventorySlotHoverable>();
                mHoverable.mSlot = this;

                mClickable = mGroup.AddComponent<InventorySlotClickable>();
                mClickable.mSlot = this;

                mDraggable = mGroup.AddComponent<InventorySlotDraggable>();
                mDraggable.mSlot = this;

                // Setup ends with Refresh so the row shows the slot's item at once.
                Refresh();
            }

            public void Destroy()
            {
                GameObject.Destroy(mGroup);
            }

            public Loot GetLoot()
            {
                return mLoot;
            }

            public ItemSlot GetSlot()
            {
                return mSlot;
            }

            /// <summary>
            /// SetHovering, SetHighlighting and SetAutoPickNotice write enabled only when the state
            /// actually differs.
            /// </summary>
            public void SetHovering(bool hovering)
            {
                if (mHovering.enabled != hovering)
                {
                    mHovering.enabled = hovering;
                }
            }

            public void SetHighlighting(bool highlighting)
            {
                if (mHighlighting.enabled != highlighting)
                {
                    mHighlighting.enabled = highlighting;
                }
            }

            /// <summary>
            /// An empty slot always hides the notice; otherwise the local unit's ShouldAutoPickItem
            /// decides whether it shows.
            /// </summary>
            public void RefreshAutoPickStatus()
            {
                Item item = mSlot.GetItem();
                
                if (item == null)
                {
                    SetAutoPickNotice(false);
                    return;
                }

                bool showAutoPick = Utility.GetLocalUnit().ShouldAutoPickItem(item);
                
                SetAutoPickNotice(showAutoPick);
            }

            protected void SetAutoPickNotice(bool state)
            {
                if (mAutoPickNotice.enabled != state)
                {
                    mAutoPickNotice.enabled = state;
                }
            }

            public void SetAction(string action)
            {
                mAction.text = action;
            }

            /// <summary>
            /// Draws the slot's current item; within this class only Setup calls it, because
            /// RefreshLoots recreates rows instead of updating them.
            /// </summary>
            protected void Refresh()
            {
                Item item = mSlot.GetItem();

                if (item != null)
                {
                    mIcon.sprite = AssetBundleManager.Instance.Retrieve(AssetBundleNames.Icon).GetAsset<Sprite>(item.GetIcon());
                    mIcon.enabled = true;
                    ItemArmor armor = item as ItemArmor;

                    if (armor != null)
                    {
                        mDurability.enabled = true;
                        // The bar height is the captured full height times one minus the
                        // current-to-max durability ratio, so an item at full durability gets a
                        // zero-height bar.
                        float durabilityPercentage = 1 - armor.GetDurability() / armor.GetMaxDurability();
                        mDurability.rectTransform.sizeDelta = new Vector2(mDurability.rectTransform.sizeDelta.x, mDurabilityHeight * durabilityPercentage);
                    }
                    else
                    {
                        mDurability.enabled = false;
                    }

                    mName.text = item.GetName();

                    // Stacks of 0 or 1 hide the count text; only counts above one show a number.
                    if (item.GetCount() > 1)
                    {
                        mCount.text = item.GetCount().ToString();
                        mCount.enabled = true;
                    }
                    else
                    {
                        mCount.enabled = false;
                    }

                    mTooltip.userData[ItemTooltip.DataItem] = item;
                }
                else
                {
                    // An empty slot hides icon, bar and count and clears the tooltip item; the
                    // name text keeps whatever the prefab holds.
                    mIcon.enabled = false;
                    mDurability.enabled = false;
                    mCount.enabled = false;
                    mTooltip.userData[ItemTooltip.DataItem] = null;
                }

                // Every refresh resets hover and clears the action text.
                SetHovering(false);
                SetAction(string.Empty);
            }
        }
        /// <summary>
        /// Creates the window under the GUI root, sets the title from text entry 10012, and adds an
        /// InventoryPanelDroppable typed IST_LOOT to the Loot panel, whose OnDrop forwards to
        /// GUIEntityInventory.HandlePanelDrop.
        /// </summary>
        public override void Initialise()
        {
            mWindow = GameObject.Instantiate(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("InventoryLoots"));
            mWindow.transform.SetParent(GUISystem.Instance.GetGUIRoot().transform, false);
            mLootGroup = mWindow.transform.Find("Loot/Scroll View/Viewport/Content") as RectTransform;
            Text title = mWindow.transform.Find("Loot/TitleBG/Title").GetComponent<Text>();
            title.text = TextDataManager.Instance.GetData(10012);
            mLootDroppable = mWindow.transform.Find("Loot").gameObject.AddComponent<InventoryPanelDroppable>();
            mLootDroppable.mType = ItemSlotType.IST_LOOT;

            // An open battle score entity is raised again after this window is added to the root.
            GUIEntityBattleScore score = GUISystem.Instance.GetEntity<GUIEntityBattleScore>();

            if (score != null)
            {
                score.BringToFront();
            }
        }
        /// <summary>
        /// Tears down rows, the drag slot and the window, then clears the controller's
        /// inventoryGUILoots reference; mLocal must already be set by SetLocal because it is
        /// dereferenced here.
        /// </summary>
        public override void Destroy()
        {
            DestroyLoots();
            DestroyDragSlot();
            GameObject.Destroy(mWindow);
            mLocal.inventoryGUILoots = null;
        }
        public override void Update(float deltaTime)
        {
            
        }

        /// <summary>
        /// Walks rows top to bottom and stops at the first one InventorySlotClickable.AutoPickSlot
        /// accepts, so at most one item is auto-picked per call and the controller's mAutoPickFlag
        /// is cleared only after a success.
        /// </summary>
        public void AutoPickItems()
        {
            for (int i = 0; i < mLootSlots.Count; ++i)
            {
                var slot = mLootSlots[i];

                if (InventorySlotClickable.AutoPickSlot(slot))
                {
                    Utility.GetLocalController().mAutoPickFlag = false;
                    break;
                }
            }
        }

        /// <summary>
        /// The first call binds the controller and builds the list. While lootsnearby holds no
        /// cached list, later calls build it once the unit is not mounted; otherwise they compare
        /// it with the current nearby loots to decide whether to rebuild.
        /// </summary>
        public void SetLocal(LocalController controller)
        {
            // First call only: the drag slot must exist before any drag handler runs, and it is
            // parented to mWindow, so Initialise has to have run already.
            if (mLocal == null)
            {
                mLocal = controller;
                SetupDragSlot();
                RefreshLoots();
            }
            else if (lootsnearby == null)
            {
                // While mounted nothing is built and lootsnearby stays null, so the same check
                // repeats on the next call.
                if (!mLocal.GetUnit().IsMounted())
                {
                    RefreshLoots();
                }
            }
            //当local已经设置 每帧对掉落物进行检查 如果有增加或者减少 则刷新loots显示
            else if (lootsnearby != null)
            {
                // Fresh query each call, compared below against the cached list.
                List<Loot> Newloots = mLocal.GetUnit().GetLootsNearby(Defines.LOOT_RANGE);
                //全部清空图标关闭
                if (Newloots.Count == 0 && Newloots.Count == lootsnearby.Count)
                {
                    // Both lists empty: the cache is reset and this entity is removed from
                    // GUISystem.
                    lootsnearby = null;
                    GUISystem.Instance.RemoveEntity<GUIEntityInventoryLoots>();
                    return;
                }
                //加载完了查看有没有被拣完的
                else if(Newloots.Count == 0)
                {
                    // New list empty but cache not: the rebuild stores the empty list, so the next
                    // call hits the both-empty case and removes the window.
                    RefreshLoots();
                    return;
                }
                else if(Newloots.Count != lootsnearby.Count)
                {
                    // A different count, for example three cached and four nearby, always
                    // rebuilds.
                    RefreshLoots();
                    return;
                }
                else
                {
                    // Same count: each new loot ID is searched in the cache and isIn stays true
                    // only when it is missing. Cached A,B against new A,C rebuilds on C; a
                    // reordering of the same IDs does not, and changes inside a loot that keeps
                    // its ID are not seen here.
                    for (int i = 0; i < Newloots.Count; ++i)
                    {
                        bool isIn = true;
                        for (int j = 0; j < lootsnearby.Count; ++j)
                        {
                            if (Newloots[i].GetID() == lootsnearby[j].GetID())
                            {
                                isIn = false;
                                break;
                            }
                        }
                        if (isIn)
                        {
                            RefreshLoots();
                            break;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Rebuilds only for loots within LOOT_RANGE (inclusive) of the local unit; the drag is
        /// cancelled too because its source rows are recreated, and ClearDrag turns any later drop
        /// into a no-op.
        /// </summary>
        public void HandleLootChanged(Loot loot)
        {
            if (Vector3.Distance(mLocal.GetUnit().GetPosition(), loot.GetPosition()) <= Defines.LOOT_RANGE)
            {
                RefreshLoots();
                mDragSlot.SetVisible(false);
                ClearDrag();
            }
        }

        /// <summary>
        /// Only changes to the local unit's items cancel the drag, since the stored slot positions
        /// and mDragItem may no longer match its inventory; other units are ignored.
        /// </summary>
        public void HandleItemsChanged(Unit unit, bool storageCapacityChanged)
        {
            if (mLocal.GetUnit() == unit)
            {
                mDragSlot.SetVisible(false);
                ClearDrag();
            }
        }

        /// <summary>
        /// While a weapon or equipment item dragged from outside the loot list is over the storage
        /// panel, the drag border turns red; HandlePanelDrop sends no request for storage, weapon
        /// or equipment drags onto storage. Loot drags are exempt because dropping loot on storage
        /// loots it.
        /// </summary>
        public void HandlePanelPointerEnter(ItemSlotType type)
        {
            if (mDragItem != null)
            {
                if (type == ItemSlotType.IST_STORAGE && mDragType != ItemSlotType.IST_LOOT)
                {
                    if (Utility.IsEquippableWeapon(mDragItem.GetItemType()) || mDragItem.GetItemType() == ItemType.IT_EQUIPMENT)
                    {
                        mDragSlot.SetDroppable(false);
                    }
                }
            }
        }

        /// <summary>
        /// Mirror of HandlePanelPointerEnter: the same test restores the normal border when the
        /// pointer leaves.
        /// </summary>
        public void HandlePanelPointerExit(ItemSlotType type)
        {
            if (mDragItem != null)
            {
                if (type == ItemSlotType.IST_STORAGE && mDragType != ItemSlotType.IST_LOOT)
                {
                    if (Utility.IsEquippableWeapon(mDragItem.GetItemType()) || mDragItem.GetItemType() == ItemType.IT_EQUIPMENT)
                    {
                        mDragSlot.SetDroppable(true);
                    }
                }
            }
        }

        /// <summary>
        /// hostID is the loot ID and pos the slot position that GetLoot uses to find the row; only
        /// rows holding an item get the hover image.
        /// </summary>
        public void HandleSlotPointerEnter(ItemSlotType type, uint hostID, ushort hostPos, ushort pos)
        {
            if (type == ItemSlotType.IST_LOOT)
            {
                LootSlot slot = GetLoot(hostID, pos);

                if (slot.GetSlot().GetItem() != null)
                {
                    slot.SetHovering(true);
                }
            }

            if (mDragItem == null)
            {
                if (type == ItemSlotType.IST_LOOT)
                {
                    LootSlot slot = GetLoot(hostID, pos);
                    Item item = slot.GetSlot().GetItem();

                    if (item != null)
                    {
                        ItemSlotType sType = ItemSlotType.IST_NONE;
                        ushort spos = 0;
                        mLocal.GetUnit().PickSlotForItem(item, ref sType, ref spos);
                        string action = string.Empty;
                        slot.SetAction(action);
                    }

                }
            }
        }

        /// <summary>
        /// Leaving a loot row clears both the hover image and the action text.
        /// </summary>
        public void HandleSlotPointerExit(ItemSlotType type, uint hostID, ushort hostPos, ushort pos)
        {
            if (type == ItemSlotType.IST_LOOT)
            {
                LootSlot slot = GetLoot(hostID, pos);
                slot.SetHovering(false);
                slot.SetAction(string.Empty);
            }
        }

        /// <summary>
        /// Acts by slot type: a loot slot is looted, a storage attachment is fitted to the weapon
        /// slot PickSlotForAttachment chooses, other storage items and weapon or equipment items
        /// are dropped as a whole stack, and a fitted attachment goes back to a storage slot suited
        /// to its type and kind.
        /// </summary>
        public void HandleSlotClick(ItemSlotType type, uint hostID, ushort hostPos, ushort pos)
        {
            if (type == ItemSlotType.IST_LOOT)
            {
                mLocal.Loot(hostID, pos);
            }
            else if (type == ItemSlotType.IST_STORAGE)
            {
                ItemSlot slot = mLocal.GetUnit().GetInventory().GetStorageSlot(pos);
                Item item = slot.GetItem();
                
                if (item != null)
                {
                    if (item is ItemAttachment)
                    {
                        var att = item as ItemAttachment;
                        ushort nextWpn = 0;
                        ushort nextAtt = 0;

                        // No request is sent when PickSlotForAttachment finds no free place.
                        if (mLocal.GetUnit().PickSlotForAttachment(att, ref nextWpn, ref nextAtt))
                        {
                            mLocal.MoveItem(type, hostPos, pos, ItemSlotType.IST_ATTACHMENT, nextWpn, nextAtt, att.GetCount());
                        }
                    }
                    else
                    {
                        mLocal.Drop(type, hostPos, pos, item.GetCount());
                    }
                }
            }
            else if (type == ItemSlotType.IST_WEAPON)
            {
                ItemSlot slot = mLocal.GetUnit().GetInventory().GetWeaponSlot(pos);

                if (slot.GetItem() != null)
                {
                    mLocal.Drop(type, hostPos, pos, slot.GetItem().GetCount());
                }
            }
            else if (type == ItemSlotType.IST_EQUIPMENT)
            {
                ItemSlot slot = mLocal.GetUnit().GetInventory().GetEquipmentSlot(pos);

                if (slot.GetItem() != null)
                {
                    mLocal.Drop(type, hostPos, pos, slot.GetItem().GetCount());
                }
            }
            else if (type == ItemSlotType.IST_ATTACHMENT)
            {
                // For attachments hostPos is the weapon slot index, and the weapon there is read
                // as an ItemGun.
                ItemSlot wSlot = mLocal.GetUnit().GetInventory().GetWeaponSlot(hostPos);
                ItemGun wItem = wSlot.GetItem() as ItemGun;
                ItemSlot aSlot = wItem.GetAttachmentSlot(pos);
                Item aItem = aSlot.GetItem();

                if (aItem != null)
                {
                    // No request when the inventory has no storage slot for this type and kind;
                    // the storage target uses host position 0.
                    ItemSlot sSlot = mLocal.GetUnit().GetInventory().GetStorageSlotForItem(aItem.GetItemType(), aItem.GetKind());

                    if (sSlot != null)
                    {
                        mLocal.MoveItem(ItemSlotType.IST_ATTACHMENT, hostPos, pos, ItemSlotType.IST_STORAGE, 0, sSlot.GetPosition(), aItem.GetCount());
                    }
                }
            }
        }

        /// <summary>
        /// Records the drag source and looks its item up fresh: from the battle's loot by ID for
        /// loot slots, or from the unit's inventory otherwise.
        /// </summary>
        public void HandleSlotBeginDrag(ItemSlotType type, uint hostID, ushort hostPos, ushort pos)
        {
            mDragType = type;
            mDragHostID = hostID;
            mDragHostPos = hostPos;
            mDragPos = pos;
            // Reset first so an empty source or an unlisted type leaves no item; then no drag slot
            // appears and the other drag handlers ignore the gesture.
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
                ItemSlot wSlot = mLocal.GetUnit().GetInventory().GetWeaponSlot(mDragHostPos);
                ItemGun wItem = wSlot.GetItem() as ItemGun;
                ItemSlot aSlot = wItem.GetAttachmentSlot(mDragPos);
                mDragItem = aSlot.GetItem();
            }

            if (mDragItem != null)
            {
                // The whole stack is dragged; HandleSlotDrop may send a smaller count when merging
                // stacks.
                mDragCount = mDragItem.GetCount();
                mDragSlot.SetItem(mDragItem, mDragCount);
                mDragSlot.SetVisible(true);
            }
        }

        /// <summary>
        /// The pointer's screen position is converted into mWindow's local space, the parent space
        /// of the drag slot, so it serves directly as its anchored position; when the conversion
        /// fails the slot keeps its last position.
        /// </summary>
        public void HandleSlotDrag(PointerEventData eventData)
        {
            if (mDragItem != null)
            {
                Vector2 localPoint;

                if (RectTransformUtility.ScreenPointToLocalPointInRectangle(mWindow.transform as RectTransform, eventData.position, eventData.enterEventCamera, out localPoint))
                {
                    mDragSlot.SetLocation(localPoint);
                }
            }
        }

        /// <summary>
        /// Ends a drag released away from any drop handler; both drop handlers already clear the
        /// state, so after a drop the mDragItem check makes this a no-op.
        /// </summary>
        public void HandleSlotEndDrag()
        {
            if (mDragItem != null)
            {
                mDragSlot.SetVisible(false);
                ClearDrag();
            }
        }

        /// <summary>
        /// Handles drops on a whole panel rather than a slot; the drag slot is hidden and the state
        /// cleared afterwards whether or not a request was sent.
        /// </summary>
        public void HandlePanelDrop(ItemSlotType type)
        {
            if (mDragItem != null)
            {
                // Onto the loot panel an inventory item is passed to Drop with its full count;
                // loot dropped on loot sends nothing.
                if (type == ItemSlotType.IST_LOOT)
                {
                    if (mDragType != ItemSlotType.IST_LOOT)
                    {
                        mLocal.Drop(mDragType, mDragHostPos, mDragPos, mDragCount);
                    }
                }
                else if (type == ItemSlotType.IST_STORAGE)
                {
                    // Onto storage, loot is requested without a target slot and an attachment
                    // moves to a storage slot for its type and kind.
                    if (mDragType == ItemSlotType.IST_LOOT)
                    {
                        mLocal.Loot(mDragHostID, mDragPos);
                    }
                    else if (mDragType == ItemSlotType.IST_ATTACHMENT)
                    {
                        ItemSlot nextPos = mLocal.GetUnit().GetInventory().GetStorageSlotForItem(mDragItem.GetItemType(), mDragItem.GetKind());

                        if (nextPos != null)
                        {
                            mLocal.MoveItem(mDragType, mDragHostPos, mDragPos, type, 0, nextPos.GetPosition(), mDragCount);
                        }
                    }
                }
                else if (type == ItemSlotType.IST_WEAPON || type == ItemSlotType.IST_EQUIPMENT)
                {
                    // Onto the weapon or equipment panel an attachment is fitted to the place
                    // PickSlotForAttachment picks; other items are taken only when they come from
                    // loot.
                    if (mDragItem is ItemAttachment)
                    {
                        var att = mDragItem as ItemAttachment;
                        ushort nextWpn = 0;
                        ushort nextAtt = 0;

                        if (mLocal.GetUnit().PickSlotForAttachment(att, ref nextWpn, ref nextAtt))
                        {
                            if (mDragType == ItemSlotType.IST_LOOT)
                            {
                                mLocal.Loot(mDragHostID, mDragPos, ItemSlotType.IST_ATTACHMENT, nextWpn, nextAtt);
                            }
                            else if (mDragType == ItemSlotType.IST_STORAGE)
                            {
                                mLocal.MoveItem(mDragType, mDragHostPos, mDragPos, ItemSlotType.IST_ATTACHMENT, nextWpn, nextAtt, att.GetCount());
                            }
                        }
                    }
                    else if (mDragType == ItemSlotType.IST_LOOT)
                    {
                        mLocal.Loot(mDragHostID, mDragPos);
                    }
                }

                mDragSlot.SetVisible(false);
                ClearDrag();
            }
        }

        /// <summary>
        /// Handles drops on one slot; hostPos and pos are the target's coordinates. Source and
        /// target pairs not listed send nothing but still end the drag.
        /// </summary>
        public void HandleSlotDrop(ItemSlotType type, ushort hostPos, ushort pos)
        {
            if (mDragItem != null)
            {
                if (mDragType == ItemSlotType.IST_LOOT)
                {
                    // Loot can go straight into any inventory slot type, and the controller
                    // receives the exact target.
                    if (type == ItemSlotType.IST_STORAGE || type == ItemSlotType.IST_WEAPON || type == ItemSlotType.IST_EQUIPMENT || type == ItemSlotType.IST_ATTACHMENT)
                    {
                        mLocal.Loot(mDragHostID, mDragPos, type, hostPos, pos);
                    }
                }
                else if (mDragType == ItemSlotType.IST_STORAGE)
                {
                    if (type == ItemSlotType.IST_STORAGE)
                    {
                        // Dropping on the source slot sends nothing.
                        if (mDragPos != pos)
                        {
                            uint count = mDragCount;
                            ItemSlot destinationSlot = mLocal.GetUnit().GetInventory().GetStorageSlot(pos);

                            // Merging into a non-full stack of the same kind moves only what fits:
                            // dragging 30 onto 50 of a kind that stacks to 60 sends min(30, 60 -
                            // 50) = 10; in every other case the whole stack is sent.
                            if (destinationSlot.GetItem() != null && mDragItem.IsSameKind(destinationSlot.GetItem()) && destinationSlot.GetItem().GetCount() < destinationSlot.GetItem().GetStackable())
                            {
                                count = System.Math.Min(mDragItem.GetCount(), destinationSlot.GetItem().GetStackable() - destinationSlot.GetItem().GetCount());
                            }

                            mLocal.MoveItem(mDragType, mDragHostPos, mDragPos, type, hostPos, pos, count);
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
                    {
                        mLocal.MoveItem(mDragType, mDragHostPos, mDragPos, type, hostPos, pos, mDragCount);
                    }
                    else if (type == ItemSlotType.IST_ATTACHMENT)
                    {
                        // An attachment slot is identified by weapon and position, so only a match
                        // on both counts as the same slot.
                        if (mDragHostPos != hostPos || mDragPos != pos)
                        {
                            mLocal.MoveItem(mDragType, mDragHostPos, mDragPos, type, hostPos, pos, mDragCount);
                        }
                    }
                }

                mDragSlot.SetVisible(false);
                ClearDrag();
            }
        }

        /// <summary>
        /// Destroys every row's GameObject and empties both lists, so GetLoot finds nothing until
        /// the next rebuild.
        /// </summary>
        protected void DestroyLoots()
        {
            foreach (var title in mLootTitles)
            {
                title.Destroy();
            }

            mLootTitles.Clear();

            foreach (var slot in mLootSlots)
            {
                slot.Destroy();
            }

            mLootSlots.Clear();
        }

        /// <summary>
        /// Linear search by loot ID and slot position, returning null when nothing matches; empty
        /// slots never get a row, so their positions are never found.
        /// </summary>
        protected LootSlot GetLoot(uint id, ushort pos)
        {
            LootSlot finder = null;

            foreach (var slot in mLootSlots)
            {
                if (slot.GetLoot().GetID() == id && slot.GetSlot().GetPosition() == pos)
                {
                    finder = slot;
                    break;
                }
            }

            return finder;
        }

        /// <summary>
        /// Always clears the column first; while mounted it stops there, leaving the column empty
        /// and lootsnearby unchanged.
        /// </summary>
        protected void RefreshLoots()
        {
            DestroyLoots();

            if (!mLocal.GetUnit().IsMounted())
            {
                float mOffsetY = 0.0f;
                bool label = false;

                lootsnearby = mLocal.GetUnit().GetLootsNearby(Defines.LOOT_RANGE);
                // When exactly one of the two has more than one slot, b minus a slot counts puts
                // it first: a with 3 slots against b with 1 gives -2, so a comes before b.
                // Otherwise the nearer loot to the unit comes first.
                lootsnearby.Sort((a, b) =>
                {
                    if ((a.GetNumSlots() <= 1 && b.GetNumSlots() > 1) || (a.GetNumSlots() > 1 && b.GetNumSlots() <= 1))
                    {
                        return b.GetNumSlots() - a.GetNumSlots();
                    }
                    else
                    {
                        return (int)MathHelper.Sign(Vector3.Distance(mLocal.GetUnit().GetPosition(), a.GetPosition()) - Vector3.Distance(mLocal.GetUnit().GetPosition(), b.GetPosition()));
                    }
                });

                // Each multi-slot loot gets its own 55-unit title and the single-slot loots share
                // one title; each item row takes 90. Example: a two-item loot then a single-item
                // loot gives title 0, rows -55 and -145, shared title -235, row -290, ending at
                // -380.
                foreach (var loot in lootsnearby)
                {
                    if (loot.GetNumSlots() > 1)
                    {
                        LootTitle title = new LootTitle();
                        title.Setup(loot.GetName(), mLootGroup, new Vector2(10, mOffsetY));
                        mLootTitles.Add(title);
                        mOffsetY -= 55.0f;
                    }
                    else
                    {
                        if (!label)
                        {
                            LootTitle title = new LootTitle();
                            title.Setup(TextDataManager.Instance.GetData(10015), mLootGroup, new Vector2(10, mOffsetY));
                            mLootTitles.Add(title);
                            mOffsetY -= 55.0f;
                            label = true;
                        }
                    }

                    for (ushort i = 0; i < loot.GetNumSlots(); ++i)
                    {
                        ItemSlot slot = loot.GetSlot(i);

                        if (slot != null && slot.GetItem() != null)
                        {
                            LootSlot lootSlot = new LootSlot();
                            lootSlot.Setup(loot, i, mLootGroup, new Vector2(0, mOffsetY));
                            mLootSlots.Add(lootSlot);
                            mOffsetY -= 90.0f;
                        }
                    }
                }

                // Auto-pick notices are set once all rows exist.
                RefreshLootsAutoPickStatus();

                // Content height is the absolute final offset, 380 in the example above, so the
                // scroll view spans the whole column.
                mLootGroup.sizeDelta = new Vector2(mLootGroup.sizeDelta.x, Mathf.Abs(mOffsetY));
            }
        }

        protected void RefreshLootsAutoPickStatus()
        {
            foreach (var slot in mLootSlots)
            {
                slot.RefreshAutoPickStatus();
            }
        }

        /// <summary>
        /// Only loot slots can be auto-picked; the controller's AutoLoot result is passed back and
        /// every other slot type returns false.
        /// </summary>
        public bool SlotAutoPick(ItemSlotType type, uint hostID, ushort hostPos, ushort pos)
        {
            if (type == ItemSlotType.IST_LOOT)
            {
                return mLocal.AutoLoot(hostID, pos);
            }

            return false;
        }

        /// <summary>
        /// Any earlier drag slot is destroyed first, so at most one exists; it is parented to
        /// mWindow, the space HandleSlotDrag converts into.
        /// </summary>
        protected void SetupDragSlot()
        {
            DestroyDragSlot();
            mDragSlot = new DragSlot();
            mDragSlot.Setup(mWindow.transform);
        }

        protected void DestroyDragSlot()
        {
            if (mDragSlot != null)
            {
                mDragSlot.Destroy();
            }

            mDragSlot = null;
        }

        /// <summary>
        /// Resets every drag field; a null mDragItem is what marks that no drag is in progress.
        /// </summary>
        protected void ClearDrag()
        {
            mDragType = ItemSlotType.IST_NONE;
            mDragHostID = 0;
            mDragHostPos = 0;
            mDragPos = 0;
            mDragItem = null;
            mDragCount = 0;
        }

        /// <summary>
        /// Floating icon that follows the pointer during a drag; Setup leaves it hidden.
        /// </summary>
        public class DragSlot
        {
            protected GameObject mGroup;
            protected Image mBorder;
            protected Image mHighlighting;
            protected Image mIcon;
            protected Text mCount;

            public void Setup(Transform parent)
            {
                mGroup = GameObject.Instantiate(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("InventoryDragSlot"));
                mGroup.transform.SetParent(parent, false);
                mBorder = mGroup.transform.Find("Border").GetComponent<Image>();
                mHighlighting = mGroup.transform.Find("Highlighting").GetComponent<Image>();
                mIcon = mGroup.transform.Find("Icon").GetComponent<Image>();
                mCount = mGroup.transform.Find("Count").GetComponent<Text>();
                SetVisible(false);
            }

            public void Destroy()
            {
                GameObject.Destroy(mGroup);
            }

            /// <summary>
            /// Each new drag resets the border to droppable, so a red state from an earlier drag
            /// does not carry over.
            /// </summary>
            public void SetItem(Item item, uint count)
            {
                mIcon.sprite = AssetBundleManager.Instance.Retrieve(AssetBundleNames.Icon).GetAsset<Sprite>(item.GetIcon());
                mIcon.enabled = true;

                if (count > 1)
                {
                    mCount.text = count.ToString();
                    mCount.enabled = true;
                }
                else
                {
                    mCount.enabled = false;
                }

                SetDroppable(true);
            }

            /// <summary>
            /// Showing it moves it to the last sibling so it draws above the window's other
            /// children.
            /// </summary>
            public void SetVisible(bool visible)
            {
                mGroup.SetActive(visible);

                if (visible)
                {
                    mGroup.transform.SetAsLastSibling();
                }
            }

            public void SetLocation(Vector2 location)
            {
                (mGroup.transform as RectTransform).anchoredPosition = location;
            }

            /// <summary>
            /// Droppable gives a white border and no highlight; not droppable gives a reddish
            /// border with the highlight image shown.
            /// </summary>
            public void SetDroppable(bool droppable)
            {
                if (droppable)
                {
                    mBorder.color = Color.white;
                }
                else
                {
                    mBorder.color = new Color32(213, 59, 28, 255);
                }

                mHighlighting.enabled = !droppable;
            }
        }
    }
}
