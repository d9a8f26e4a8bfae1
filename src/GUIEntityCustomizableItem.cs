/*
 * Builds a customisation screen with three panels: a category column, an item column, and a skin
 * grid with a detail panel that shows a skin's stats and a 3D preview model. Clicks travel upward.
 * A tile calls its owning widget's handler, which updates that widget's selection state and then
 * calls a virtual hook on the outer entity. As a result, picking an item makes the skin widget
 * rebuild its grid for that item kind. The widgets call back into the outer entity for icons, skin
 * lists and the applied-skin check while they build and style tiles. The skin widget also runs a
 * salvage-selection mode, sends salvage and apply-skin packets to the world server, and reuses its
 * tile objects through PrefabPool.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;


namespace CS
{
    /// <summary>
    /// Owns the three widgets and is the callback target they all share. The base hooks and icon
    /// lookups here do nothing or return null, so category and item tiles get null sprites unless a
    /// derived class supplies them.
    /// </summary>
    public class GUIEntityCustomizableItem : GUIEntity, GUIEntity.IModal, GUIEntity.IPopup
    {
        protected CategoryWidget mCategoryWidget = new CategoryWidget();
        protected ItemWidget mItemWidget = new ItemWidget();
        /// <summary>
        /// Skin grid driven by item selection. Its Refresh is what OnSelectItem calls, and its
        /// applicable type decides which skin list and default skin apply.
        /// </summary>
        protected SkinWidget mItemSkinWidget = new SkinWidget();

        public GUIEntityCustomizableItem() { }

        /// <summary>
        /// Builds the category and item panels under the GUI root. The item panel stays hidden
        /// until its tiles are set up.
        /// </summary>
        public override void Initialise()
        {
            mCategoryWidget.Initialise(this);
            mItemWidget.Initialise(this);
        }

        /// <summary>
        /// Only the skin widget needs per-frame work: expiry countdowns on its tiles and drag
        /// rotation of the preview model.
        /// </summary>
        public override void Update(float deltaTime)
        {
            mItemSkinWidget.Update(deltaTime);
        }

        /// <summary>
        /// CategoryWidget calls this only when the chosen category differs from the current one. It
        /// is empty in this class.
        /// </summary>
        protected virtual void OnSelectCategory(string category)
        {

        }

        /// <summary>
        /// ItemWidget calls this only when a different item kind is chosen. Rebuilding the skin
        /// grid for that kind also leaves salvage mode and hides the detail panel.
        /// </summary>
        protected virtual void OnSelectItem(uint item)
        {
            mItemSkinWidget.Refresh(item);
        }

        /// <summary>
        /// Called after a skin tile is selected outside salvage mode. It receives the kind and the
        /// instance ID, which is Defines.INVALID_ID for a kind the player holds no instance of.
        /// </summary>
        protected virtual void OnSelectSkin(uint skinKind, uint skinID)
        {

        }

        /// <summary>
        /// Salvaging removes instances from the depot, so the whole grid is rebuilt for the current
        /// item kind instead of only being restyled.
        /// </summary>
        public virtual void HandleSkinSalvaged()
        {
            mItemSkinWidget.Refresh(mItemWidget.GetItemKind());
        }

        /// <summary>
        /// Equipping changes which tile reads as applied but not which tiles exist, so only each
        /// tile's lock and status text is recomputed.
        /// </summary>
        public virtual void HandleSkinEquipped()
        {
            mItemSkinWidget.RefreshList();
        }

        public virtual Sprite GetCategoryIcon(string category)
        {
            return null;
        }

        public virtual Sprite GetItemIcon(uint item)
        {
            return null;
        }

        /// <summary>
        /// Looks up the icon name in the kind's data row and loads that sprite from the icon
        /// bundle. The kind must have a data row, because data is dereferenced without a check.
        /// </summary>
        public virtual Sprite GetSkinIcon(uint skin)
        {
            SkinData data = SkinDataManager.Instance.GetData(skin);
            return AssetBundleManager.Instance.Retrieve(AssetBundleNames.Icon).GetAsset<Sprite>(data.mIcon);
        }

        /// <summary>
        /// Asks the data manager for skins matching the skin widget's applicable type and this item
        /// kind. SkinWidget.Refresh copies the result before sorting it.
        /// </summary>
        public virtual List<SkinData> GetSkinList(uint itemKind)
        {
            return SkinDataManager.Instance.GetDataList(mItemSkinWidget.GetSkinApplicableType(), itemKind);
        }

        /// <summary>
        /// Decides whether a tile shows the applied status. When nothing is applied for the current
        /// character, skin type and item, the default skin for that type and item (default body
        /// type) counts as applied and is matched by kind. Otherwise the applied instance is
        /// matched by instance ID, so the answer is per instance, not per kind.
        /// </summary>
        public virtual bool IsSkinApplying(uint skinKind, uint skinID)
        {
            Skin skinApplying = LocalPlayer.Instance.GetSkinApplying(LocalPlayer.Instance.GetPlayerInfo().mCharacter, mItemSkinWidget.GetSkinApplicableType(), mItemWidget.GetItemKind());
            if (skinApplying == null)
            {
                // If there is no default skin, the kind stays INVALID_KIND, so only a tile whose
                // kind equals INVALID_KIND would match.
                uint defaultSkinKind = Defines.INVALID_KIND;
                BodyType bodyType = BodyType.BT_DEFAULT;
                SkinData defaultSkin = Utility.GetDefaultSkin(mItemSkinWidget.GetSkinApplicableType(), mItemWidget.GetItemKind(), bodyType);
                if (defaultSkin != null)
                {
                    defaultSkinKind = defaultSkin.mKind;
                }
                return defaultSkinKind == skinKind;
            }
            else
            {
                return skinApplying.GetInstance().mID == skinID;
            }
        }

        /// <summary>
        /// Each widget destroys its own tiles and root object. The skin widget additionally empties
        /// its prefab pool and destroys the preview scene.
        /// </summary>
        public override void Destroy()
        {
            mCategoryWidget.Destroy();
            mItemWidget.Destroy();
            mItemSkinWidget.Destroy();
        }

        /// <summary>
        /// Selects the third item tile, then the seventh skin tile, so the item list needs at least
        /// three entries and the skin grid at least seven tiles, or the indexers throw. The order
        /// matters. When that item was not already selected, selecting it rebuilds the skin grid
        /// through OnSelectItem before the skin index is used.
        /// </summary>
        public void DefaultSelect() 
        {
            mItemWidget.DefaultSelect();
            mItemSkinWidget.DefaultSelect();
        }

        #region CategoryWidget
        /// <summary>
        /// Vertical list of category tiles inside a scroll view. It remembers the current category
        /// name so that further clicks on that name do not notify the parent again.
        /// </summary>
        public class CategoryWidget
        {
            /// <summary>
            /// One category tile built from a GUI prefab. It stays highlighted while it is selected
            /// or the pointer is over it.
            /// </summary>
            public class CategoryItem
            {
                private static readonly string PrefabName = "ProfileCategoryItem";
                #region Member
                protected CategoryWidget mWidget;
                protected string mName;
                #region Prefab
                protected GameObject mPrefab;
                protected Button mButton;
                protected Image mIcon;
                protected Image mHighlightImage;
                #endregion
                protected bool mIsSelected;
                #endregion

                #region Interface
                public CategoryItem(CategoryWidget widget, string category)
                {
                    mWidget = widget;
                    mName = category;
                }

                /// <summary>
                /// Instantiates the tile under the content transform at the given anchored position
                /// and wires the click, pointer-enter and pointer-exit handlers. It ends with
                /// UnSelect, which clears the selected flag and turns the highlight off if the
                /// prefab had it on.
                /// </summary>
                public void Setup(Transform parent, Vector2 location, Sprite icon)
                {
                    mPrefab = GameObject.Instantiate(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>(PrefabName));
                    mPrefab.transform.SetParent(parent, false);
                    (mPrefab.transform as RectTransform).anchoredPosition = location;
                    mHighlightImage = mPrefab.transform.Find("Highlight").GetComponent<Image>();
                    mIcon = mPrefab.transform.Find("Icon").GetComponent<Image>();
                    mIcon.sprite = icon;
                    mButton = mPrefab.transform.Find("Button").GetComponent<Button>();
                    mButton.onClick.AddListener(() =>
                    {
                        Select();
                    });
                    // Hovering highlights the tile. Leaving removes the highlight only from an
                    // unselected tile, so the selected tile keeps it.
                    mButton.gameObject.AddComponent<PointerEnterHandler>().handler.AddListener((PointerEventData a) =>
                        {
                            Highlight();
                        });
                    mButton.gameObject.AddComponent<PointerExitHandler>().handler.AddListener((PointerEventData a) =>
                        {
                            if (!mIsSelected)
                            {
                                CancelHighlight();
                            }
                        });
                    UnSelect();
                }

                public string GetCategory()
                {
                    return mName;
                }

                public void UnSelect()
                {
                    mIsSelected = false;
                    CancelHighlight();
                }

                /// <summary>
                /// Destroys the instantiated tile. CategoryWidget.ClearItemList calls this before
                /// emptying its list.
                /// </summary>
                public void Destory()
                {
                    GameObject.Destroy(mPrefab);
                }
                #endregion

                #region Handler
                /// <summary>
                /// Marks and highlights the tile before telling the widget, which then unselects
                /// every tile with another name. If this category is already current, the widget
                /// ignores the call, but the tile is still re-marked.
                /// </summary>
                public void Select()
                {
                    mIsSelected = true;
                    Highlight(); 
                    mWidget.OnCategorySelected(mName);
                }

                /// <summary>
                /// Guarded by the image's enabled state, so repeated calls leave the tint alone. A
                /// highlighted tile shows a white icon.
                /// </summary>
                private void Highlight()
                {
                    if (!mHighlightImage.enabled)
                    {
                        mHighlightImage.enabled = true;
                        mIcon.color = Color.white;
                    }
                }

                /// <summary>
                /// The un-highlighted state tints the icon grey. The guard means the tint is
                /// applied only when the highlight was actually on.
                /// </summary>
                private void CancelHighlight()
                {
                    if (mHighlightImage.enabled)
                    {
                        mHighlightImage.enabled = false;
                        mIcon.color = new Color32(180, 180, 180, 255);
                    }
                }
                #endregion
            }

            #region Member
            protected GUIEntityCustomizableItem mParentWidget;
            #region Prefab
            protected GameObject mPrefab;
            protected RectTransform mViewContent;
            #endregion

            /// <summary>
            /// Name of the current category. ClearItemList resets it to empty, so after a rebuild
            /// the first click on any non-empty name notifies the parent.
            /// </summary>
            protected string mCategory = string.Empty;

            protected List<CategoryItem> mItemList = new List<CategoryItem>();
            #endregion

            #region Interface
            public CategoryWidget() { }

            /// <summary>
            /// Instantiates the panel under the GUI root and caches its scroll content. The content
            /// height starts at zero until SetupCategories lays out tiles.
            /// </summary>
            public void Initialise(GUIEntityCustomizableItem parent)
            {
                mParentWidget = parent;
                mPrefab = GameObject.Instantiate(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("ProfileCategoryWidget"));
                mPrefab.transform.SetParent(GUISystem.Instance.GetGUIRoot().transform, false);
                mViewContent = mPrefab.transform.Find("Viewport/Content").GetComponent<RectTransform>();
                SetViewRectSize(0);
            }

            /// <summary>
            /// Destroys the old tiles, then stacks one new tile per name, starting at y = -2 and
            /// stepping 99 units downward. For example, three names land at -2, -101 and -200. The
            /// content height is then set from the next slot's y, which is -299 in that example.
            /// Icons come from the parent's GetCategoryIcon.
            /// </summary>
            public void SetupCategories(List<string> categoryNames)
            {
                ClearItemList();
                Vector2 offset = new Vector2(0, -99);
                Vector2 start = new Vector2(0, -2);
                Transform attachParent = mPrefab.transform.Find("Viewport/Content");
                for (int i = 0; i < categoryNames.Count; i++)
                {
                    CategoryItem item = new CategoryItem(this, categoryNames[i]);
                    item.Setup(attachParent, start, mParentWidget.GetCategoryIcon(categoryNames[i]));
                    start = start + offset;
                    mItemList.Add(item);
                }

                SetViewRectSize(start.y);
            }

            public void Destroy()
            {
                ClearItemList();
                GameObject.Destroy(mPrefab);
            }
            #endregion

            #region Handler
            /// <summary>
            /// Reached from CategoryItem.Select, which a nested class may call even though the
            /// method is private. The current category is ignored. Otherwise the new name is
            /// recorded, every tile with a different name is unselected, and then the parent hook
            /// runs.
            /// </summary>
            private void OnCategorySelected(string category)
            {
                if (category != mCategory)
                {
                    mCategory = category;
                    foreach (CategoryItem item in mItemList)
                    {
                        if (item.GetCategory() != mCategory)
                        {
                            item.UnSelect();
                        }
                    }
                    mParentWidget.OnSelectCategory(category);
                }
            }
            #endregion

            /// <summary>
            /// Keeps the content width and replaces only its height.
            /// </summary>
            private void SetViewRectSize(float y)
            {
                mViewContent.sizeDelta = new Vector2(mViewContent.sizeDelta.x, y);
            }

            /// <summary>
            /// Destroys every tile's object and resets the current category, so stale names cannot
            /// suppress the next selection.
            /// </summary>
            private void ClearItemList()
            {
                foreach (CategoryItem item in mItemList)
                {
                    item.Destory();
                }
                mItemList.Clear();
                mCategory = string.Empty;
            }

            /// <summary>
            /// Selects the third tile through the normal click path, so at least three categories
            /// must exist.
            /// </summary>
            public void DefaultSelect()
            {
                mItemList[2].Select();
            }
        }
        #endregion

        #region ItemWidget
        /// <summary>
        /// Vertical list of item-kind tiles. It starts hidden and is shown once SetupItems has
        /// built its tiles. Its current kind is read by the skin widget and the outer entity to
        /// find which item the skins apply to.
        /// </summary>
        public class ItemWidget
        {
            /// <summary>
            /// One item tile. Unlike a category tile, it has no hover handling and shows selection
            /// with a frame image.
            /// </summary>
            public class ProfileItem
            {
                private static readonly string PrefabName = "ProfileItem";
                #region Member
                protected ItemWidget mWidget;
                protected uint mKind;
                #region Prefab
                protected GameObject mPrefab;
                protected Button mButton;
                protected Image mIcon;
                protected Image mSelectFrame;
                #endregion
                #endregion

                #region Interface
                public ProfileItem(ItemWidget widget, uint itemKind)
                {
                    mWidget = widget;
                    mKind = itemKind;
                }

                /// <summary>
                /// The prefab root itself carries the Button here, whereas the category tile finds
                /// its button as a child. The tile ends unselected with its frame off.
                /// </summary>
                public void Setup(Transform parent, Vector2 location, Sprite icon)
                {
                    mPrefab = GameObject.Instantiate(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>(PrefabName));
                    mPrefab.transform.SetParent(parent, false);
                    (mPrefab.transform as RectTransform).anchoredPosition = location;
                    mIcon = mPrefab.transform.Find("Icon").GetComponent<Image>();
                    mIcon.sprite = icon;
                    mSelectFrame = mPrefab.transform.Find("SelectFrame").GetComponent<Image>();

                    mButton = mPrefab.GetComponent<Button>();
                    mButton.onClick.AddListener(() =>
                    {
                        Select();
                    });
                    Unselect();
                }

                public void Destroy()
                {
                    GameObject.Destroy(mPrefab);
                }

                public uint GetKind() 
                {
                    return mKind;
                }
                #endregion

                #region Handler
                /// <summary>
                /// Shows the frame, then notifies the widget. Clicking the already-current kind
                /// only re-shows the frame.
                /// </summary>
                public void Select()
                {
                    if (!mSelectFrame.enabled)
                    {
                        mSelectFrame.enabled = true;
                    }
                    mWidget.OnItemSelected(mKind);
                }

                public void Unselect()
                {
                    if (mSelectFrame.enabled)
                    {
                        mSelectFrame.enabled = false;
                    }
                }
                #endregion
            }

            #region Member
            protected GUIEntityCustomizableItem mParentWidget;
            #region Prefab
            protected GameObject mPrefab;
            protected RectTransform mViewContent;
            #endregion

            /// <summary>
            /// Kind of the currently selected item. It is INVALID_KIND after construction and after
            /// every rebuild.
            /// </summary>
            protected uint mKind = Defines.INVALID_KIND;

            protected List<ProfileItem> mItemList = new List<ProfileItem>();
            #endregion

            #region Interface
            public ItemWidget() { }

            /// <summary>
            /// Instantiates the panel under the GUI root and deactivates it. SetupItems shows it
            /// again after building tiles.
            /// </summary>
            public void Initialise(GUIEntityCustomizableItem parent)
            {
                mParentWidget = parent;
                mPrefab = GameObject.Instantiate(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("ProfileItemWidget"));
                mPrefab.transform.SetParent(GUISystem.Instance.GetGUIRoot().transform, false);
                mPrefab.SetActive(false);
                mViewContent = mPrefab.transform.Find("Viewport/Content").GetComponent<RectTransform>();
                SetViewRectSize(0);
            }

            /// <summary>
            /// Rebuilds the tiles from (10, -15) downward in 149-unit steps, so the second tile
            /// sits at (10, -164). Then it activates the panel and sets the content height from the
            /// next free slot's y.
            /// </summary>
            public void SetupItems(List<uint> kinds)
            {
                ClearItemList();
                Vector2 offset = new Vector2(0, -149);
                Vector2 start = new Vector2(10, -15);
                Transform attachParent = mPrefab.transform.Find("Viewport/Content");
                for (int i = 0; i < kinds.Count; i++)
                {
                    ProfileItem item = new ProfileItem(this, kinds[i]);
                    item.Setup(attachParent, start, mParentWidget.GetItemIcon(kinds[i]));
                    start = start + offset;
                    mItemList.Add(item);
                }

                mPrefab.SetActive(true);
                SetViewRectSize(start.y);
            }

            /// <summary>
            /// The skin widget and outer entity read this value to find the current item when
            /// checking applied, default and equipped skins.
            /// </summary>
            public uint GetItemKind() 
            {
                return mKind;
            }

            public void Destroy()
            {
                ClearItemList();
                GameObject.Destroy(mPrefab);
            }
            #endregion

            #region Handler
            /// <summary>
            /// Only a change of kind unselects the other tiles and triggers the parent's
            /// OnSelectItem, which rebuilds the skin grid. Clicking the current kind again does
            /// nothing here.
            /// </summary>
            private void OnItemSelected(uint itemKind)
            {
                if (mKind != itemKind)
                {
                    mKind = itemKind;
                    foreach (ProfileItem item in mItemList)
                    {
                        if (item.GetKind() != itemKind)
                        {
                            item.Unselect();
                        }
                    }
                    mParentWidget.OnSelectItem(itemKind);
                }
            }
            #endregion

            /// <summary>
            /// Destroys tile objects and resets the selected kind to INVALID_KIND, so the next
            /// click on any tile counts as a change.
            /// </summary>
            private void ClearItemList()
            {
                foreach (ProfileItem item in mItemList)
                {
                    item.Destroy();
                }
                mItemList.Clear();
                mKind = Defines.INVALID_KIND;
            }

            private void SetViewRectSize(float y)
            {
                mViewContent.sizeDelta = new Vector2(mViewContent.sizeDelta.x, y);
            }

            /// <summary>
            /// Selects the third tile, so at least three item kinds must be set up.
            /// </summary>
            public void DefaultSelect()
            {
                mItemList[2].Select();
            }
        }
        #endregion

        #region SkinWidget
        /// <summary>
        /// Two-column grid of skin tiles for the selected item kind, with the detail panel and a
        /// bottom bar for equip and salvage. mSkinKind and mSkinID track the tile last selected, or
        /// last marked in salvage mode. mSalvageSelecting decides whether a tile click selects
        /// normally or toggles that instance in mSalvagedList.
        /// </summary>
        public class SkinWidget
        {
            /// <summary>
            /// Value mSkinKind holds whenever no skin is selected, for example after ClearItems or
            /// any salvage-mode change.
            /// </summary>
            public static uint INVALID_SKIN_KIND = 0xFFFFFFFF;

            /// <summary>
            /// One skin tile, either for a specific owned instance (mID) or for a kind with no
            /// instance (mID is INVALID_ID). Its GameObject comes from the widget's PrefabPool and
            /// goes back on Destroy, so all setup must work on a reused object.
            /// </summary>
            public class SkinItem
            {
                public static readonly string PrefabName = "ProfileSkinItem";

                #region Member
                protected SkinWidget mWidget;
                #region Prefab
                protected GameObject mPrefab;
                protected Button mButton;
                protected Image mIcon;
                protected Image mSelectFrame;
                protected Image mQuality;
                protected Text mStatusText;
                #endregion
                protected bool mIsSelected;
                protected uint mKind = Defines.INVALID_KIND;
                protected uint mID = Defines.INVALID_ID;

                #region ObjectState
                protected GameObject mApplying;
                protected GameObject mLock;
                protected GameObject mHighlight;
                protected GameObject mSalvaged;
                protected GameObject mMax;
                protected Text mExpireTime;
                #endregion
                #endregion

                #region Interface
                /// <summary>
                /// Needs mWidget.mPool, which SkinWidget.Initialise creates before any tile exists.
                /// The position is set later through SetLocation. The click passes the tile itself
                /// so the widget can read its kind and ID. Unselect and SetSalvaged(false) clear
                /// state a reused pooled object may still show.
                /// </summary>
                public SkinItem(SkinWidget widget, Transform parent)
                {
                    mWidget = widget;
                    mPrefab = mWidget.mPool.GetPrefab(PrefabName);
                    mPrefab.transform.SetParent(parent, false);
                    mIcon = mPrefab.transform.Find("Content/Icon").GetComponent<Image>();
                    mSelectFrame = mPrefab.transform.Find("Content/SelectFrame").GetComponent<Image>();
                    mStatusText = mPrefab.transform.Find("Status").GetComponent<Text>();
                    mQuality = mPrefab.transform.Find("Content").GetComponent<Image>();
                    mLock = mPrefab.transform.Find("Content/Lock").gameObject;
                    mSalvaged = mPrefab.transform.Find("Content/Salvaged").gameObject;
                    mMax = mPrefab.transform.Find("Content/Max").gameObject;
                    mExpireTime = mPrefab.transform.Find("Content/ExpireTime").GetComponent<Text>();

                    mButton = mPrefab.transform.Find("Button").GetComponent<Button>();
                    mButton.onClick.AddListener(() =>
                    {
                        mWidget.OnItemSelected(this);
                    });
                    
                    Unselect();
                    SetSalvaged(false);
                }

                /// <summary>
                /// Stores kind and instance, loads the icon through the outer entity, then
                /// recomputes the lock, status and max badge.
                /// </summary>
                public void SetSkin(uint skinKind, uint skinID)
                {
                    mKind = skinKind;
                    mID = skinID;
                    mIcon.sprite = mWidget.mParentWidget.GetSkinIcon(mKind);
                    Skin skin = LocalPlayer.Instance.GetDepot().GetSkin(skinID);
                    RefreshStatus();
                }

                public void SetLocation(Vector2 location)
                {
                    (mPrefab.transform as RectTransform).anchoredPosition = location;
                }

                /// <summary>
                /// Used by SetSkin and by SkinWidget.RefreshList after an equip, so status styling
                /// lives in one place.
                /// </summary>
                public void RefreshStatus()
                {
                    CheckLock();
                    CheckMax();
                }

                /// <summary>
                /// A tile is locked when the player owns no skin of this kind. In that case the
                /// lock shows, the icon gets a greyscale material and the quality frame is plain
                /// white. Otherwise the frame takes the quality colour, and the status text is
                /// green when IsSkinApplying matches this tile and white when it does not.
                /// </summary>
                private void CheckLock()
                {
                    bool locked = !LocalPlayer.Instance.HasSkin(mKind);
                    mLock.SetActive(locked);
                    if (locked)
                    {
                        mStatusText.text = TextDataManager.Instance.GetData(15340, true);
                        mStatusText.color = Color.white;
                        mIcon.material = Resources.Load<Material>("GUI/Material/Grayscale/UIGrayscale");
                        mQuality.color = Color.white;
                    }
                    else
                    {
                        // Clears any greyscale material a reused pooled tile may still carry from
                        // a locked kind.
                        mIcon.material = null;
                        Quality quality = (Quality)SkinDataManager.Instance.GetData(mKind).mQuality;
                        // QT_COMMON quality gets its own fixed tint instead of the shared quality
                        // colour.
                        if (quality == Quality.QT_COMMON)
                        {
                            mQuality.color = new Color32(99, 165, 198, 255);
                        }
                        else
                        {
                            mQuality.color = Utility.GetQualityColor(quality);
                        }
                        bool applying = mWidget.mParentWidget.IsSkinApplying(mKind, mID);
                        if (applying)
                        {
                            mStatusText.text = TextDataManager.Instance.GetData(15339, true);
                            mStatusText.color = Color.green;
                        }
                        else
                        {
                            mStatusText.text = TextDataManager.Instance.GetData(15338, true);
                            mStatusText.color = Color.white;
                        }
                    }
                }

                /// <summary>
                /// Shows the max badge only for an instance whose every non-zero attribute equals
                /// the top of its kind's random range for that attribute type. The first attribute
                /// below the top stops the loop. An instance with no set attributes keeps the badge
                /// on. A tile with INVALID_ID never shows it. The comparison is exact float
                /// equality.
                /// </summary>
                private void CheckMax()
                {
                    bool isMax = false;
                    SkinData kindData = SkinDataManager.Instance.GetData(mKind);
                    if (mID != Defines.INVALID_ID)
                    {
                        isMax = true;
                        Skin inst = LocalPlayer.Instance.GetDepot().GetSkin(mID);
                        for (int i = 0; i < Defines.MAX_SKIN_ATTRIBUTES; i++)
                        {
                            if (inst.GetInstance().mStats.mAttribute[i].mType != 0)
                            {
                                ushort attributeType = inst.GetInstance().mStats.mAttribute[i].mType;
                                float attributeData = inst.GetInstance().mStats.mAttribute[i].mData;
                                float min, max;
                                AttributeRandomDataManager.Instance.GetMinMax(kindData.mAttributeRandomGroup, attributeType, out min, out max);
                                if (attributeData != max)
                                {
                                    isMax = false;
                                    break;
                                }
                            }
                        }
                    }
                    mMax.SetActive(isMax);
                }

                /// <summary>
                /// Removes the click listeners and any TooltipTrigger before pooling. The next
                /// SkinItem that fetches this object adds its own listener, and without the removal
                /// a click would also reach this old tile. The null check covers a pool that
                /// returned nothing for the name.
                /// </summary>
                public void Destroy()
                {
                    if (mPrefab != null)
                    {
                        mButton.onClick.RemoveAllListeners();
                        if (mPrefab.GetComponent<TooltipTrigger>() != null)
                        {
                            GameObject.Destroy(mPrefab.GetComponent<TooltipTrigger>());
                        }
                        mWidget.mPool.ReturnPrefab(PrefabName, mPrefab);
                    }
                }

                public uint GetKind() 
                {
                    return mKind;
                }

                public uint GetID()
                {
                    return mID;
                }
                #endregion

                #region Handler
                /// <summary>
                /// Sets both the frame and the flag. SkinWidget reads the flag through IsSelected
                /// to ignore clicks on the selected tile.
                /// </summary>
                public void Select()
                {
                    if (!mSelectFrame.enabled)
                    {
                        mSelectFrame.enabled = true;
                    }
                    mIsSelected = true;
                }

                public void Unselect()
                {
                    if (mSelectFrame.enabled)
                    {
                        mSelectFrame.enabled = false;
                    }
                    mIsSelected = false;
                }

                public bool IsSelected()
                {
                    return mIsSelected;
                }

                /// <summary>
                /// Runs every frame. It first hides the expiry label, then shows it only for a
                /// depot instance with a non-zero expire time. Once server time reaches that time,
                /// the label turns red with the expired text. Otherwise it shows the remaining
                /// time, so an expiry of 1000 at server time 940 formats 60. Tiles whose ID is not
                /// in the depot keep the label hidden.
                /// </summary>
                public void Update(float deltaTime)
                {
                    mExpireTime.enabled = false;
                    Skin skin = LocalPlayer.Instance.GetDepot().GetSkin(mID);
                    if (skin != null)
                    {
                        if (skin.GetInstance().mExpireTime != 0)
                        {
                            mExpireTime.enabled = true;
                            long timeNow = Utility.GetServerTime();
                            if (skin.GetInstance().mExpireTime <= timeNow)
                            {
                                mExpireTime.color = new Color32(231, 45, 7, 255);
                                mExpireTime.text = TextDataManager.Instance.GetData(TextDefines.TEXT_EXPIRED, true);
                            }
                            else
                            {
                                mExpireTime.color = Color.white;
                                mExpireTime.text = Utility.GetTimeShortString(skin.GetInstance().mExpireTime - timeNow);
                            }
                        }
                    }
                }

                public void SetSalvaged(bool state)
                {
                    mSalvaged.SetActive(state);
                }
                #endregion
            }

            /// <summary>
            /// Side panel for the selected skin. It shows the name, the attribute rows with a
            /// combined value, and either a reforge or a chest button. It also owns a separate 3D
            /// scene with the preview model, which the player turns by dragging inside an
            /// interactive area.
            /// </summary>
            public class SkinDetailWidget
            {
                /// <summary>
                /// Camera position, angles and field of view, plus the starting rotation of the
                /// model's parent, chosen per applicable type.
                /// </summary>
                public struct CameraConfig
                {
                    public Vector3 mCameraPosition;
                    public Vector3 mCameraEulerAngle;
                    public float mCameraFov;
                    public Vector3 mInitEulerAngle;
                }

                #region Member
                protected SkinWidget mParentWidget;
                #region Prefab
                protected GameObject mPrefab;
                protected GameObject mDetail;
                protected GameObject mModelDisplay;
                protected GameObject mSkinModel;
                protected Transform mModelAttachPoint;
                protected Button mModelInteractiveButton;
                /// <summary>
                /// True while the pointer is over the interactive button. Update rotates the model
                /// only while this is set.
                /// </summary>
                protected bool mIsInActiveArea;
                protected Text mSkinTitle;
                protected Image mSkinTitleBG;
                protected Text mValue;
                protected Button mButtonReforge;
                protected Button mButtonChest;

                protected CameraConfig mDisplayConfig = new CameraConfig();

                /// <summary>
                /// The three arrays are indexed by attribute slot, so row i always shows attribute
                /// slot i of the displayed instance.
                /// </summary>
                protected Text[] mDetailAttributeTitle = new Text[Defines.MAX_SKIN_ATTRIBUTES];
                protected Text[] mDetailAttributeData = new Text[Defines.MAX_SKIN_ATTRIBUTES];
                protected Transform[] mDetailAttribute = new Transform[Defines.MAX_SKIN_ATTRIBUTES];
                #endregion
                #endregion

                #region Interface
                /// <summary>
                /// Creates the panel under the GUI root and the model scene as a separate object.
                /// It finds the child rows Attribute0 upward by name and sends reforge and chest
                /// clicks to SkinWidget. It ends hidden.
                /// </summary>
                public SkinDetailWidget(SkinWidget parent)
                {
                    mParentWidget = parent;
                    mPrefab = GameObject.Instantiate(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("ProfileSkinDetail"));
                    mPrefab.transform.SetParent(GUISystem.Instance.GetGUIRoot().transform, false);
                    mModelDisplay = GameObject.Instantiate(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("ProfileSkinModel"));
                    mModelAttachPoint = mModelDisplay.transform.Find("Parent/Attachpoint");
                    mModelAttachPoint.localEulerAngles = Vector3.zero;
                    mModelInteractiveButton = mPrefab.transform.Find("ItemGroup/ModelInteractiveAreaButton").GetComponent<Button>();
                    mModelInteractiveButton.gameObject.AddComponent<PointerEnterHandler>().handler.AddListener((PointerEventData a) =>
                    {
                        mIsInActiveArea = true;
                    });
                    mModelInteractiveButton.gameObject.AddComponent<PointerExitHandler>().handler.AddListener((PointerEventData a) =>
                    {
                        mIsInActiveArea = false;
                    });

                    mSkinTitle = mPrefab.transform.Find("ItemGroup/Name").GetComponent<Text>();
                    mSkinTitleBG = mPrefab.transform.Find("ItemGroup/NameBG").GetComponent<Image>();
                    mDetail = mPrefab.transform.Find("ItemGroup/Detail").gameObject;
                    mValue = mDetail.transform.Find("ValueTitle/Value").GetComponent<Text>();
                    mDetail.transform.Find("ValueTitle").GetComponent<Text>().text = TextDataManager.Instance.GetData(15024, true);
                    mDetail.transform.Find("AttributeTitle").GetComponent<Text>().text = TextDataManager.Instance.GetData(15336, true);
                    for (int i = 0; i < Defines.MAX_SKIN_ATTRIBUTES; i++)
                    {
                        mDetailAttribute[i] = mDetail.transform.Find("Attribute" + i);
                        mDetailAttributeTitle[i] = mDetailAttribute[i].Find("Title").GetComponent<Text>();
                        mDetailAttributeData[i] = mDetailAttribute[i].Find("Data").GetComponent<Text>();
                    }

                    mButtonReforge = mPrefab.transform.Find("ItemGroup/ButtonReforge").GetComponent<Button>();
                    Utility.AssembleStandardButton(mButtonReforge, TextDataManager.Instance.GetData(15224, true));
                    mButtonReforge.onClick.AddListener(() =>
                    {
                        mParentWidget.HandleButtonReforgeClicked();
                    });
                    mButtonChest = mPrefab.transform.Find("ItemGroup/ButtonChest").GetComponent<Button>();
                    Utility.AssembleStandardButton(mButtonChest, TextDataManager.Instance.GetData(10075, true));
                    mButtonChest.onClick.AddListener(() =>
                    {
                        mParentWidget.HandleButtonChestClicked();
                    });
                    SetVisible(false);
                }

                /// <summary>
                /// An unknown kind hides everything. A default skin shows its name and model only.
                /// A non-default kind with INVALID_ID shows the chest button. An owned instance
                /// shows its stats and the reforge button. The model is rebuilt in every visible
                /// case.
                /// </summary>
                public void DisplaySkin(uint skinKind, uint skinID)
                {
                    SkinData skinData = SkinDataManager.Instance.GetData(skinKind);
                    if (skinData == null)
                    {
                        SetVisible(false);
                        return;
                    }
                    SetVisible(true);
                    DisplaySkinName(skinData);
                    if (mParentWidget.IsDefaultSkin(skinKind))
                    {
                        SetSkinDetailsVisible(false);
                        mButtonChest.gameObject.SetActive(false);
                        mButtonReforge.gameObject.SetActive(false);
                    }
                    else
                    {
                        if (skinID == Defines.INVALID_ID)
                        {
                            SetSkinDetailsVisible(false);
                            DisplayChestButton();
                        }
                        else
                        {
                            SetSkinDetailsVisible(true);
                            DisplaySkinDetails(LocalPlayer.Instance.GetDepot().GetSkin(skinID));
                            DisplayReforgeButton();
                        }
                    }
                    DisplaySkinModel(skinData);
                }
                #endregion

                #region Display
                /// <summary>
                /// The title colour comes from the kind's quality.
                /// </summary>
                private void DisplaySkinName(SkinData data)
                {
                    mSkinTitle.text = data.mName;
                    mSkinTitle.color = Utility.GetQualityColor((Quality)data.mQuality);
                }

                /// <summary>
                /// For each non-zero attribute slot, colours the row by where its value falls
                /// between the global min and max for that attribute type. It adds A + B × value,
                /// and the same formula at that min and max, into running totals using per-type
                /// coefficient tables. Empty slots hide their rows, and a null skin hides the whole
                /// block.
                /// </summary>
                private void DisplaySkinDetails(Skin skin)
                {
                    if (skin == null)
                    {
                        SetSkinDetailsVisible(false);
                        return;
                    }

                    SkinData skinData = SkinDataManager.Instance.GetData(skin.GetInstance().mStats.mKind);

                    float valueTotal = 0.0f;
                    float valueMin = 0.0f;
                    float valueMax = 0.0f;

                    for (int i = 0; i < Defines.MAX_SKIN_ATTRIBUTES; i++)
                    {
                        if (skin.GetInstance().mStats.mAttribute[i].mType != 0)
                        {
                            mDetailAttribute[i].gameObject.SetActive(true);
                            ushort attributeType = skin.GetInstance().mStats.mAttribute[i].mType;
                            float attributeData = skin.GetInstance().mStats.mAttribute[i].mData;
                            // Per-type numeric format string, used to print the value after a
                            // leading plus sign.
                            string appendFormat = Defines.ATTRIBUTE_TOSTRING[attributeType];
                            //Attribute Color
                            float randomMin, randomMax;
                            AttributeRandomDataManager.Instance.GetMinMax(skinData.mAttributeRandomGroup, attributeType, out randomMin, out randomMax);
                            float min = AttributeRandomDataManager.Instance.GetDataMin(attributeType);
                            float max = AttributeRandomDataManager.Instance.GetDataMax(attributeType);
                            string colorHexString = Utility.GetHexColor(Utility.GetSkinAttributeDataColor(attributeData, min, max));

                            mDetailAttributeTitle[i].text = string.Format(TextDataManager.Instance.GetData(TextDefines.TEXT_COLORED_TEXT, true), colorHexString, TextDataManager.Instance.GetData(Utility.GetSkinAttributeName((SkinAttribute)attributeType), true) + TextDataManager.Instance.GetData(TextDefines.TEXT_COLON, true));
                            mDetailAttributeData[i].text = string.Format(TextDataManager.Instance.GetData(TextDefines.TEXT_COLORED_TEXT, true), colorHexString, "+" + attributeData.ToString(appendFormat));

                            float calculatedValue = Defines.CALCULATE_VALUE_COEF_A[attributeType] + Defines.CALCULATE_VALUE_COEF_B[attributeType] * attributeData;
                            float calculatedMin = Defines.CALCULATE_VALUE_COEF_A[attributeType] + Defines.CALCULATE_VALUE_COEF_B[attributeType] * min;
                            float calculatedMax = Defines.CALCULATE_VALUE_COEF_A[attributeType] + Defines.CALCULATE_VALUE_COEF_B[attributeType] * max;
                            valueTotal += calculatedValue;
                            valueMin += calculatedMin;
                            valueMax += calculatedMax;
                        }
                        else
                        {
                            mDetailAttribute[i].gameObject.SetActive(false);
                        }
                    }

                    // The total is coloured against the summed min and max. It is shown divided by
                    // 10000 with up to two decimals, so a total of 12345 reads 1.23.
                    Color valueColor = Utility.GetSkinAttributeDataColor(valueTotal, valueMin, valueMax);
                    mValue.color = valueColor;
                    mValue.text = string.Format(TextDataManager.Instance.GetData(TextDefines.TEXT_COLORED_TEXT, true), Utility.GetHexColor(valueColor), (valueTotal / 10000.0f).ToString("0.##") + TextDataManager.Instance.GetData(15028, true));
                }

                /// <summary>
                /// Unloads the previous model first so only one model sits under the attach point.
                /// Guns and melee load from the item bundle and vehicles from the vehicle bundle,
                /// using the first model name. Other types show no model. The camera config is
                /// applied before instantiating, which also zeroes any rotation left from dragging.
                /// </summary>
                private void DisplaySkinModel(SkinData data)
                {
                    UnloadSkinModel();
                    string assetBundleName = string.Empty;
                    switch (mParentWidget.GetSkinApplicableType())
                    {
                        case SkinApplicableType.SAT_GUN:
                        case SkinApplicableType.SAT_MELEE:
                            assetBundleName = AssetBundleNames.Item;
                            break;
                        case SkinApplicableType.SAT_VEHICLE:
                            assetBundleName = AssetBundleNames.Vehicle;
                            break;
                        default:
                            break;
                    }

                    // For types without a bundle, the method returns after unloading, so the scene
                    // is left empty instead of showing a stale model.
                    if (assetBundleName == string.Empty) { return; }

                    GameObject model = AssetBundleManager.Instance.Retrieve(assetBundleName).GetAsset<GameObject>(data.mModel[0]);
                    if (model != null)
                    {
                        ApplyCameraConfig(GetCameraConfig(mParentWidget.GetSkinApplicableType()));
                        mSkinModel = GameObject.Instantiate(model);
                        mSkinModel.transform.SetParent(mModelAttachPoint, false);
                        // Sets the model's layer through Utility to the profile-skin render layer
                        // used by this preview scene.
                        Utility.SetGameObjectLayer(mSkinModel, LayerMask.NameToLayer(RenderLayer.ProfileSkinModel));
                    }
                }

                /// <summary>
                /// The reforge and chest buttons are exclusive. Each display method shows one and
                /// hides the other.
                /// </summary>
                private void DisplayReforgeButton()
                {
                    mButtonReforge.gameObject.SetActive(true);
                    mButtonChest.gameObject.SetActive(false);
                }

                private void DisplayChestButton()
                {
                    mButtonChest.gameObject.SetActive(true);
                    mButtonReforge.gameObject.SetActive(false);
                }
                #endregion

                #region Reset
                /// <summary>
                /// When visible, the panel background is a translucent black (alpha 51 of 255) and
                /// the title and title background are white. When hidden, all three are fully
                /// transparent and the detail block is deactivated.
                /// </summary>
                private void SetSkinDetailsVisible(bool visible)
                {
                    mPrefab.GetComponent<Image>().color = visible ? new Color32(0, 0, 0, 51) : new Color32(0, 0, 0, 0);
                    mSkinTitle.color = visible ? new Color32(255, 255, 255, 255) : new Color32(0, 0, 0, 0);
                    mSkinTitleBG.color = visible ? new Color32(255, 255, 255, 255) : new Color32(0, 0, 0, 0);
                    mDetail.SetActive(visible);
                }

                /// <summary>
                /// Destroys the current preview model, if any. Both DisplaySkinModel and Destroy
                /// rely on this.
                /// </summary>
                private void UnloadSkinModel()
                {
                    if (mSkinModel != null)
                    {
                        GameObject.Destroy(mSkinModel);
                    }
                }

                /// <summary>
                /// Resetting the attach point drops the player's drag rotation, so each newly shown
                /// model starts from the config's initial angle.
                /// </summary>
                private void ApplyCameraConfig(CameraConfig config)
                {
                    Transform camera = mModelDisplay.transform.Find("Camera");
                    camera.localPosition = config.mCameraPosition;
                    camera.localEulerAngles = config.mCameraEulerAngle;
                    camera.GetComponent<Camera>().fieldOfView = config.mCameraFov;
                    mModelDisplay.transform.Find("Parent").localEulerAngles = config.mInitEulerAngle;
                    mModelAttachPoint.localEulerAngles = Vector3.zero;
                }
                #endregion

                /// <summary>
                /// Vehicles get a farther camera with a narrower field of view. Every other type,
                /// melee included, gets the default config.
                /// </summary>
                private CameraConfig GetCameraConfig(SkinApplicableType type)
                {
                    CameraConfig defaultConfig = new CameraConfig();
                    defaultConfig.mCameraPosition = new Vector3(1.4f, 0.84f, -4.23f);
                    defaultConfig.mCameraEulerAngle = Vector3.zero;
                    defaultConfig.mCameraFov = 60;
                    defaultConfig.mInitEulerAngle = new Vector3(0, -100, 0);

                    CameraConfig vehicleConfig = new CameraConfig();
                    vehicleConfig.mCameraPosition = new Vector3(4f, 3.07f, -14.36f);
                    vehicleConfig.mCameraEulerAngle = Vector3.zero;
                    vehicleConfig.mCameraFov = 45;
                    vehicleConfig.mInitEulerAngle = new Vector3(0, 200, 0);

                    switch (type)
                    {
                        case SkinApplicableType.SAT_GUN:
                            return defaultConfig;
                        case SkinApplicableType.SAT_VEHICLE:
                            return vehicleConfig;
                        default:
                            break;
                    }
                    return defaultConfig;
                }

                #region Interface
                /// <summary>
                /// Shows or hides the panel and the model scene together. Update checks the scene's
                /// active state before handling drag.
                /// </summary>
                public void SetVisible(bool visible)
                {
                    mPrefab.SetActive(visible);
                    mModelDisplay.SetActive(visible);
                }
                #endregion

                #region Handler
                private Vector2 lastMousePostion = new Vector2();
                /// <summary>
                /// While the left button is held inside the active area, horizontal mouse movement
                /// since the last frame turns the model about its local Y axis. The scale makes a
                /// drag across the full screen width equal 1080 degrees, so 96 pixels on a
                /// 1920-wide screen turns it by -54 degrees. The last position is stored on every
                /// active frame, so a new drag does not jump.
                /// </summary>
                public void Update(float deltaTime)
                {
                    if (!mModelDisplay.activeInHierarchy) { return; }
                    Vector2 mousePostion = Input.mousePosition;
                    if (Input.GetMouseButton(0) && mIsInActiveArea)
                    {
                        float deltaX = (mousePostion.x - lastMousePostion.x) / Screen.width * 1080;
                        if (mModelAttachPoint != null)
                        {
                            mModelAttachPoint.Rotate(new Vector3(0, 1, 0), -deltaX, Space.Self);
                        }
                    }
                    lastMousePostion = mousePostion;
                }
                #endregion

                /// <summary>
                /// Destroys the panel, the preview model and the model scene.
                /// </summary>
                public void Destroy()
                {
                    GameObject.Destroy(mPrefab);
                    UnloadSkinModel();
                    GameObject.Destroy(mModelDisplay);
                }
            }
            #region Member
            /// <summary>
            /// Pool of skin-tile objects shared by all tiles of this widget. Initialise creates it
            /// with 20 prepared instances.
            /// </summary>
            protected PrefabPool mPool;
            protected GUIEntityCustomizableItem mParentWidget;

            #region Prefab
            protected GameObject mPrefab;
            protected Transform mAttachPoint;
            protected SkinApplicableType mType;
            /// <summary>
            /// Grid layout: the first tile is at (12, -12), columns are 180 apart and rows step
            /// down by 175.
            /// </summary>
            private readonly Vector2 mStartPoint = new Vector2(12, -12);
            private readonly float mOffsetX = 180;
            private readonly float mOffsetY = -175;
            protected SkinDetailWidget mDetailWidget;
            protected RectTransform mSalvageGroup;
            protected Button mSkinButtonSalvage;
            protected Button mEquipSkinButton;
            protected RectTransform mSalvageSelectGroup;
            protected Text mSalvageEmptyText;
            protected Image[] mSalvageRewardIcon = new Image[Defines.SalvageCurrencyCount];
            protected Text[] mSalvageRewardText = new Text[Defines.SalvageCurrencyCount];
            protected Button mSkinButtonSalvageConfirm;
            protected Button mSkinButtonSalvageCancel;
            #endregion

            /// <summary>
            /// Kind and instance of the tracked tile. These drive equip, reforge and the outer
            /// OnSelectSkin hook.
            /// </summary>
            protected uint mSkinKind = INVALID_SKIN_KIND;
            protected uint mSkinID = Defines.INVALID_ID;
            protected List<SkinItem> mItemList = new List<SkinItem>();

            /// <summary>
            /// When true, tile clicks toggle salvage marks instead of selecting, and the bottom bar
            /// shows the salvage selection group.
            /// </summary>
            protected bool mSalvageSelecting;
            /// <summary>
            /// Instance IDs marked for salvage. It never holds INVALID_ID, because tiles without an
            /// instance are rejected before toggling.
            /// </summary>
            protected List<uint> mSalvagedList = new List<uint>();
            #endregion 
            #region Interface
            public SkinWidget() { }

            /// <summary>
            /// The order matters. UpdateViewRectSize and InitSalvageBar need the prefab, the detail
            /// widget must exist before SetActive(false) hides it, and the pool must exist before
            /// Refresh creates tiles. The template tile handed to the pool becomes its inactive
            /// original.
            /// </summary>
            public void Initialise(GUIEntityCustomizableItem parent, SkinApplicableType type)
            {
                mType = type;
                mParentWidget = parent;
                mPrefab = GameObject.Instantiate(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("ProfileSkinWidget"));
                mPrefab.transform.SetParent(GUISystem.Instance.GetGUIRoot().transform, false);
                mPrefab.transform.Find("Title").GetComponent<Text>().text = TextDataManager.Instance.GetData(17002, true);
                mAttachPoint = mPrefab.transform.Find("Scroll View/Viewport/Content");
                UpdateViewRectSize();
                InitSalvageBar();

                mDetailWidget = new SkinDetailWidget(this);

                mPool = new PrefabPool();
                GameObject itemPrefab = GameObject.Instantiate(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>(SkinItem.PrefabName));
                mPool.AddPrefab(SkinItem.PrefabName, itemPrefab, 20);


                SetActive(false);
            }

            /// <summary>
            /// Shows the widget and returns every tile to the pool. It then sorts the kinds: owned
            /// kinds first, then ascending quality, then ascending kind. A kind with no instances
            /// becomes one tile with INVALID_ID, and each owned instance gets its own tile. Finally
            /// it resizes the content, leaves salvage mode and hides the detail panel, since
            /// ClearItems dropped the selection.
            /// </summary>
            public void Refresh(uint itemKind)
            {
                SetActive(true);
                ClearItems();
                // Copied into a new list so that sorting does not reorder the list the data
                // manager returned.
                List<SkinData> skinList = new List<SkinData>(mParentWidget.GetSkinList(itemKind));
                skinList.Sort(delegate(SkinData a, SkinData b){
                    int aOwned = LocalPlayer.Instance.HasSkin(a.mKind) ? 1 : 0;
                    int bOwned = LocalPlayer.Instance.HasSkin(b.mKind) ? 1 : 0;
                    if (aOwned != bOwned)
                    {
                        return bOwned - aOwned;
                    }
                    else
                    {
                        if (a.mQuality != b.mQuality)
                        {
                            return a.mQuality - b.mQuality;
                        }
                        else
                        {
                            return (int)(a.mKind - b.mKind);
                        }
                    }
                });
                foreach (SkinData skinData in skinList)
                {
                    List<Skin> playerSkins = new List<Skin>(LocalPlayer.Instance.GetDepot().GetSkinsByKind(skinData.mKind));
                    if (playerSkins.Count == 0)
                    {
                        AddSkinItem(skinData.mKind, Defines.INVALID_ID);
                        continue;
                    }

                    List<Skin> sortedList = playerSkins;
                    // Instances of the same kind sort by descending value, with equal values
                    // ordered by ascending instance ID.
                    sortedList.Sort(delegate(Skin a, Skin b)
                    {
                        float valueA = a.GetValue();
                        float valueB = b.GetValue();
                        if (valueA == valueB)
                        {
                            return (int)(a.GetInstance().mID - b.GetInstance().mID);
                        }
                        else
                        {
                            // Both values are truncated to int before subtracting.
                            return (int)b.GetValue() - (int)a.GetValue();
                        }
                    });
                    foreach (Skin skin in playerSkins)
                    {
                        AddSkinItem(skinData.mKind, skin.GetInstance().mID);
                    }

                }

                UpdateViewRectSize();
                
                mSalvageSelecting = false;
                RefreshSalvageGroup();
                mDetailWidget.SetVisible(false);
            }

            /// <summary>
            /// Recomputes lock and status on existing tiles without rebuilding them, so the
            /// selection and salvage marks survive.
            /// </summary>
            public void RefreshList()
            {
                foreach (SkinItem item in mItemList)
                {
                    item.RefreshStatus();
                }
            }

            /// <summary>
            /// Hiding the widget also hides the detail panel. Showing it does not show the panel,
            /// which waits for a tile selection.
            /// </summary>
            public void SetActive(bool active)
            {
                mPrefab.SetActive(active);
                if (!active)
                {
                    mDetailWidget.SetVisible(false);
                }
            }

            /// <summary>
            /// Every tile updates its expiry label, then the detail panel handles model dragging.
            /// </summary>
            public void Update(float deltaTime)
            {
                foreach (SkinItem item in mItemList)
                {
                    item.Update(deltaTime);
                }
                
                mDetailWidget.Update(deltaTime);
            }

            /// <summary>
            /// ClearItems runs first, so every tile object is back in the pool when Clear destroys
            /// the queued instances and the template.
            /// </summary>
            public void Destroy()
            {
                ClearItems();
                mPool.Clear();
                mDetailWidget.Destroy();
                GameObject.Destroy(mPrefab);
            }

            public SkinApplicableType GetSkinApplicableType()
            {
                return mType;
            }

            public void SetSkinApplicableType(SkinApplicableType type) 
            {
                mType = type;
            }

            /// <summary>
            /// Compares against the default skin recorded for the current item kind in the gun or
            /// vehicle data. It is false for an unknown item and for any other applicable type, so
            /// melee skins are never treated as default here.
            /// </summary>
            public bool IsDefaultSkin(uint skinKind)
            {
                uint item = mParentWidget.mItemWidget.GetItemKind();
                if (mType == SkinApplicableType.SAT_GUN)
                {
                    GunData gunData = GunDataManager.Instance.GetData(item);
                    if (gunData == null)
                    {
                        return false;
                    }
                    return skinKind == gunData.mDefaultSkin;
                }
                else if (mType == SkinApplicableType.SAT_VEHICLE)
                {
                    VehicleData data = VehicleDataManager.Instance.GetData(item);
                    if (data == null)
                    {
                        return false;
                    }
                    return skinKind == data.mDefaultSkin;
                }
                else
                {
                    return false;
                }
                
            }
            #endregion

            /// <summary>
            /// Routes the seventh tile through the normal click handler, so at least seven tiles
            /// must exist. In salvage mode this toggles that tile's mark instead of selecting it.
            /// </summary>
            public void DefaultSelect()
            {
                OnItemSelected(mItemList[6]);
            }

            #region Handler
            /// <summary>
            /// In salvage mode, a click is rejected for tiles without an instance, for instances
            /// missing from the depot, for instances with any expire time, and for instances
            /// applied on any character. Otherwise it toggles the instance's mark. Outside salvage
            /// mode, it moves the single selection to this tile.
            /// </summary>
            private void OnItemSelected(SkinItem item)
            {
                if (mSalvageSelecting)
                {
                    if (item.GetID() == Defines.INVALID_ID)
                    {
                        return;
                    }
                    Skin skin = LocalPlayer.Instance.GetDepot().GetSkin(item.GetID());
                    if (skin == null)
                    {
                        return;
                    }
                    // Instances with an expire time cannot be salvaged. A system message is shown
                    // if that entity exists.
                    if (skin.GetInstance().mExpireTime != 0)
                    {
                        GUIEntitySystemMessage systemMessage = GUISystem.Instance.GetEntity<GUIEntitySystemMessage>();
                        if (systemMessage != null)
                        {
                            systemMessage.Pop(TextDataManager.Instance.GetData(15180, true), Defines.SystemMessageNormal, true);
                        }
                        return;
                    }
                    // Instances applied on any character are refused. The message names that
                    // character only when its unit data is found; otherwise the click is dropped
                    // without a message.
                    List<SkinApply> equippedSkins = LocalPlayer.Instance.GetSkinApplyManager().GetSkins();
                    foreach (SkinApply apply in equippedSkins)
                    {
                        if (apply.mSkin == item.GetID())
                        {
                            UnitData unit = UnitDataManager.Instance.GetData(apply.mCharacter);
                            if (unit != null)
                            {
                                GUIEntitySystemMessage systemMessage = GUISystem.Instance.GetEntity<GUIEntitySystemMessage>();
                                if (systemMessage != null)
                                {
                                    systemMessage.Pop(string.Format(TextDataManager.Instance.GetData(15031, true), unit.mName), Defines.SystemMessageNormal, true);
                                }
                            }
                            return;
                        }
                    }
                    // This is a toggle. Clicking a marked instance again unmarks it and clears the
                    // tracked selection; otherwise the instance is added and becomes the tracked
                    // selection.
                    mSkinKind = item.GetKind();
                    mSkinID = item.GetID();
                    if (mSalvagedList.Contains(mSkinID))
                    {
                        mSalvagedList.Remove(mSkinID);
                        mSkinKind = INVALID_SKIN_KIND;
                        mSkinID = Defines.INVALID_ID;
                    }
                    else
                    {
                        mSalvagedList.Add(mSkinID);
                    }

                    RefreshSalvageGroup();
                }
                else
                {
                    // Clicking the selected tile again does nothing. Otherwise every tile is
                    // unselected and this one is selected, and then the detail panel and the outer
                    // hook receive its kind and ID.
                    if (item.IsSelected()) { return; }
                    foreach (SkinItem skinItem in mItemList)
                    {
                        skinItem.Unselect();
                    }
                    item.Select();
                    mSkinKind = item.GetKind();
                    mSkinID = item.GetID();
                    mDetailWidget.DisplaySkin(mSkinKind, mSkinID);
                    mParentWidget.OnSelectSkin(mSkinKind, mSkinID);
                }
            }
            #endregion

            /// <summary>
            /// The position comes from the count before the tile is added, so the first tile uses
            /// index 0.
            /// </summary>
            private void AddSkinItem(uint skinKind, uint skinID)
            {
                SkinItem item = new SkinItem(this, mAttachPoint);
                item.SetSkin(skinKind, skinID);
                item.SetLocation(CalculateAnchoredPosition(mItemList.Count));
                mItemList.Add(item);
            }

            /// <summary>
            /// Returns every tile to the pool and drops the salvage marks and tracked selection,
            /// because none of them would refer to valid tiles afterward.
            /// </summary>
            private void ClearItems()
            {
                foreach (SkinItem item in mItemList)
                {
                    item.Destroy();
                }
                mItemList.Clear();
                mSalvagedList.Clear();
                mSkinKind = INVALID_SKIN_KIND;
                mSkinID = Defines.INVALID_ID;
            }

            /// <summary>
            /// Fills rows two tiles wide. Index 3 gives row 1 and column 1, so the tile sits at (12
            /// + 180, -12 - 175) = (192, -187).
            /// </summary>
            private Vector2 CalculateAnchoredPosition(int i)
            {
                int x = i / 2;
                int y = i % 2;
                return mStartPoint + x * new Vector2(0, mOffsetY) + y * new Vector2(mOffsetX, 0);
            }

            /// <summary>
            /// The number of rows is rounded up, then a 20-unit margin is subtracted. With 5 tiles
            /// there are 3 rows and the height is -(-12 - 525) - 20 = 517. With no tiles it is -8.
            /// </summary>
            private void UpdateViewRectSize()
            {
                int lineNumber = (mItemList.Count + 1) / 2;
                float y = -(mStartPoint.y + mOffsetY * lineNumber) - 20;
                RectTransform rect = mAttachPoint.GetComponent<RectTransform>();
                rect.sizeDelta = new Vector2(rect.sizeDelta.x, y);
            }

            #region SalvageGroup
            /// <summary>
            /// Finds the salvage bar controls, wires the four buttons, and caches one reward icon
            /// and text per salvage currency slot.
            /// </summary>
            private void InitSalvageBar()
            {
                mSalvageGroup = mPrefab.transform.Find("SalvageGroup") as RectTransform;
                mSkinButtonSalvage = mSalvageGroup.Find("ButtonSalvage").GetComponent<Button>();
                mSkinButtonSalvage.onClick.AddListener(HandleButtonSalvageClicked);
                Utility.AssembleStandardButton(mSkinButtonSalvage, TextDataManager.Instance.GetData(15029, true));
                mEquipSkinButton = mSalvageGroup.Find("ButtonEquip").GetComponent<Button>();
                mEquipSkinButton.onClick.AddListener(HandleButtonEquipClicked);
                Utility.AssembleStandardButton(mEquipSkinButton, TextDataManager.Instance.GetData(15226, true));
                mSalvageSelectGroup = mSalvageGroup.transform.Find("SelectingGroup") as RectTransform;
                
                mSalvageEmptyText = mSalvageSelectGroup.Find("SalvageText").GetComponent<Text>();
                for (int i = 0; i < Defines.SalvageCurrencyCount; i++)
                {
                    mSalvageRewardIcon[i] = mSalvageSelectGroup.Find("RewardIcon" + i).GetComponent<Image>();
                    mSalvageRewardText[i] = mSalvageSelectGroup.transform.Find("RewardText" + i).GetComponent<Text>();
                }
                mSkinButtonSalvageConfirm = mSalvageSelectGroup.Find("ButtonSalvageConfirm").GetComponent<Button>();
                mSkinButtonSalvageConfirm.onClick.AddListener(HandleButtonSalvageConfirmClicked);
                Utility.AssembleStandardButton(mSkinButtonSalvageConfirm, TextDataManager.Instance.GetData(15032, true));
                mSkinButtonSalvageCancel = mSalvageSelectGroup.Find("ButtonSalvageCancel").GetComponent<Button>();
                mSkinButtonSalvageCancel.onClick.AddListener(HandleButtonSalvageCancelClicked);
                Utility.AssembleStandardButton(mSkinButtonSalvageCancel, TextDataManager.Instance.GetData(TextDefines.TEXT_CANCEL, true));
            }

            /// <summary>
            /// Enters salvage mode. It clears the selection, marks and tile frames, and hides the
            /// detail panel, because selection and marking share mSkinKind and mSkinID.
            /// </summary>
            protected void HandleButtonSalvageClicked()
            {
                mSkinKind = INVALID_SKIN_KIND;
                mSkinID = Defines.INVALID_ID;
                mSalvageSelecting = true;
                mSalvagedList.Clear();
                foreach (SkinItem item in mItemList)
                {
                    item.Unselect();
                }
                mDetailWidget.SetVisible(false);
                RefreshSalvageGroup();
            }

            /// <summary>
            /// Sends a salvage request only when something is marked, then leaves salvage mode
            /// either way. The tiles are not rebuilt here, only unmarked.
            /// </summary>
            protected void HandleButtonSalvageConfirmClicked()
            {
                if (mSalvagedList.Count != 0)
                {
                    RequestSalvageSkins(mSalvagedList);
                }
                mSkinKind = INVALID_SKIN_KIND;
                mSkinID = Defines.INVALID_ID;
                mSalvageSelecting = false;
                mSalvagedList.Clear();
                RefreshSalvageGroup();
            }

            /// <summary>
            /// Leaves salvage mode without sending anything and clears every mark.
            /// </summary>
            protected void HandleButtonSalvageCancelClicked()
            {
                mSkinKind = INVALID_SKIN_KIND;
                mSkinID = Defines.INVALID_ID;
                mSalvageSelecting = false;
                mSalvagedList.Clear();
                RefreshSalvageGroup();
            }

            /// <summary>
            /// Sends an apply request only when the player owns the selected kind and no instance
            /// is applied for this character, type and item, or the applied instance differs from
            /// the tracked one.
            /// </summary>
            protected void HandleButtonEquipClicked()
            {
                if (LocalPlayer.Instance.HasSkin(mSkinKind))
                {
                    uint character = LocalPlayer.Instance.GetPlayerInfo().mCharacter;
                    Skin applying = LocalPlayer.Instance.GetSkinApplying(character, mType, mParentWidget.mItemWidget.GetItemKind());
                    if (applying == null)
                    {
                        RequestApplySkin(character, mType, mParentWidget.mItemWidget.GetItemKind(), mSkinID);
                    }
                    else
                    {
                        if (applying.GetInstance().mID != mSkinID)
                        {
                            RequestApplySkin(character, mType, mParentWidget.mItemWidget.GetItemKind(), mSkinID);
                        }
                    }
                }
            }

            /// <summary>
            /// Opens the reforge entity for the tracked instance. Nothing happens when that ID is
            /// not in the depot.
            /// </summary>
            protected void HandleButtonReforgeClicked()
            {
                Skin skin = LocalPlayer.Instance.GetDepot().GetSkin(mSkinID);
                if (skin != null)
                {
                    GUIEntityReforge reforge = GUISystem.Instance.OpenEntity<GUIEntityReforge>();
                    reforge.SetSkin(skin, true);
                }
            }

            /// <summary>
            /// Switches the system bar to its chest tab when that entity exists.
            /// </summary>
            protected void HandleButtonChestClicked()
            {
                GUIEntitySystemBar systemBar = GUISystem.Instance.GetEntity<GUIEntitySystemBar>();
                if (systemBar != null)
                {
                    systemBar.SetTab(GUIEntitySystemBar.Tab.Chest);
                }
            }

            /// <summary>
            /// Marks the tiles whose ID is in the salvage list and swaps the bottom bar between the
            /// Salvage/Equip buttons and the selecting group. In the selecting group, an empty list
            /// hides every reward slot. Otherwise each marked instance adds one unit of the
            /// currency its quality maps to, and the totals are laid out in one row after the
            /// prompt text.
            /// </summary>
            protected void RefreshSalvageGroup()
            {
                foreach (SkinItem item in mItemList)
                {
                    item.SetSalvaged(mSalvagedList.Contains(item.GetID()));
                }
                if (!mSalvageSelecting)
                {
                    mSkinButtonSalvage.gameObject.SetActive(true);
                    mEquipSkinButton.gameObject.SetActive(true);
                    mSalvageSelectGroup.gameObject.SetActive(false);
                    
                }
                else
                {
                    mSkinButtonSalvage.gameObject.SetActive(false);
                    mEquipSkinButton.gameObject.SetActive(false);
                    mSalvageSelectGroup.gameObject.SetActive(true);
                    if (mSalvagedList.Count == 0)
                    {
                        mSalvageEmptyText.text = TextDataManager.Instance.GetData(15030, true);
                        for (int i = 0; i < Defines.SalvageCurrencyCount; i++)
                        {
                            mSalvageRewardIcon[i].gameObject.SetActive(false);
                            mSalvageRewardText[i].gameObject.SetActive(false);
                        }
                    }
                    else
                    {
                        mSalvageEmptyText.text = TextDataManager.Instance.GetData(15033, true);
                        // Layout runs left to right from the prompt's right edge: icon, a 5-unit
                        // gap, text, then a 15-unit gap. With the prompt ending at 100, a 30-wide
                        // icon and 20-wide text, the icon sits at 100, the text at 135 and the
                        // next icon at 170.
                        float currentX = mSalvageEmptyText.rectTransform.anchoredPosition.x + mSalvageEmptyText.preferredWidth;
                        Dictionary<CurrencyType, ulong> rewards = new Dictionary<CurrencyType, ulong>();
                        foreach (uint saId in mSalvagedList)
                        {
                            Skin skin = LocalPlayer.Instance.GetDepot().GetSkin(saId);
                            if (skin != null)
                            {
                                SkinData skinData = SkinDataManager.Instance.GetData(skin.GetInstance().mStats.mKind);
                                if (skinData != null)
                                {
                                    // One unit per marked instance, keyed by the currency its
                                    // kind's quality indexes. Two instances whose qualities map to
                                    // the same currency give a count of 2.
                                    CurrencyType type = Defines.SkinSalvageCurrency[skinData.mQuality];
                                    if (rewards.ContainsKey(type))
                                    {
                                        rewards[type]++;
                                    }
                                    else
                                    {
                                        rewards.Add(type, 1);
                                    }
                                }
                            }
                        }
                        int index = 0;
                        foreach (KeyValuePair<CurrencyType, ulong> pair in rewards)
                        {
                            mSalvageRewardIcon[index].gameObject.SetActive(true);
                            mSalvageRewardText[index].gameObject.SetActive(true);
                            CurrencyType currencyType = pair.Key;
                            mSalvageRewardIcon[index].sprite = AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<Sprite>(Utility.GetCurrencyIcon(currencyType));
                            mSalvageRewardText[index].text = Utility.GetCurrencyColoredText(currencyType, pair.Value.ToString());

                            mSalvageRewardIcon[index].rectTransform.anchoredPosition = new Vector2(currentX, mSalvageRewardIcon[index].rectTransform.anchoredPosition.y);
                            currentX += mSalvageRewardIcon[index].rectTransform.sizeDelta.x;
                            currentX += 5;
                            mSalvageRewardText[index].rectTransform.anchoredPosition = new Vector3(currentX, mSalvageRewardText[index].rectTransform.anchoredPosition.y);
                            currentX += mSalvageRewardText[index].preferredWidth;
                            currentX += 15;

                            index++;
                        }
                        // Hides the slots left over after the currencies that actually appear.
                        for(;index < Defines.SalvageCurrencyCount;index++)
                        {
                            mSalvageRewardIcon[index].gameObject.SetActive(false);
                            mSalvageRewardText[index].gameObject.SetActive(false);
                        }
                    }
                }
            }
            #endregion

            #region Request
            /// <summary>
            /// Packet layout: a fixed ushort message code, the ushort count, then each instance ID
            /// as a uint. UpdateHeader runs after every push and before sending.
            /// </summary>
            public static void RequestSalvageSkins(List<uint> skins)
            {
                NetPacket packet = new NetPacket();
                packet.Push((ushort)199);
                packet.Push((ushort)skins.Count);
                foreach (uint skin in skins)
                {
                    packet.Push(skin);
                }
                packet.UpdateHeader();
                ServerProxyManager.Instance.GetWorldServerProxy().Send(packet.Base);
            }

            /// <summary>
            /// Packet layout: a fixed ushort message code, the character as a uint, the applicable
            /// type narrowed to a ushort, the applicable kind, then the instance ID as a uint.
            /// </summary>
            public static void RequestApplySkin(uint character, SkinApplicableType applicableType, uint applicableKind, uint skinID)
            {
                NetPacket packet = new NetPacket();
                packet.Push((ushort)202);
                packet.Push(character);
                packet.Push((ushort)applicableType);
                packet.Push(applicableKind);
                packet.Push(skinID);
                packet.UpdateHeader();
                ServerProxyManager.Instance.GetWorldServerProxy().Send(packet.Base);
            }
            #endregion
        }
        #endregion
        #region PrefabPool
        /// <summary>
        /// Name-keyed pools of GameObject copies. Fetching reuses a queued copy or instantiates a
        /// new one, and returning deactivates the copy and queues it again.
        /// </summary>
        public class PrefabPool
        {
            private class PrefabResource
            {
                public string mName = string.Empty;
                private GameObject mOriginal;
                private Queue<GameObject> mQueue = new Queue<GameObject>();

                /// <summary>
                /// The original is deactivated first, so it stays hidden and every copy made from
                /// it, now or later, starts inactive until fetched.
                /// </summary>
                public PrefabResource(string name, GameObject original, int initNumber)
                {
                    mName = name;
                    mOriginal = original;
                    mOriginal.SetActive(false);
                    for (int i = 0; i < initNumber; ++i)
                    {
                        GameObject go = GameObject.Instantiate(mOriginal);
                        go.SetActive(false);
                        mQueue.Enqueue(go);
                    }
                }

                /// <summary>
                /// When the queue is empty, a fresh copy is instantiated, so the pool grows without
                /// a limit.
                /// </summary>
                public GameObject FetchObj()
                {
                    GameObject go;
                    if (mQueue.Count > 0)
                    {
                        go = mQueue.Dequeue();
                    }
                    else
                    {
                        go = GameObject.Instantiate(mOriginal);
                    }

                    go.SetActive(true);
                    return go;
                }

                /// <summary>
                /// The object keeps its current parent. The next user reparents it, as SkinItem
                /// does in its constructor.
                /// </summary>
                public void ReturnObj(GameObject go)
                {
                    go.SetActive(false);
                    mQueue.Enqueue(go);
                }

                /// <summary>
                /// Destroys the queued copies and the original. Copies that are still handed out
                /// are not tracked here.
                /// </summary>
                public void Release()
                {
                    while (mQueue.Count > 0)
                    {
                        GameObject go = mQueue.Dequeue();
                        if (go != null)
                        {
                            GameObject.Destroy(go);
                        }
                    }

                    if (mOriginal != null)
                    {
                        GameObject.Destroy(mOriginal);
                    }
                }
            }
            private Dictionary<string, PrefabResource> mPool = new Dictionary<string, PrefabResource>();

            public PrefabPool() { }

            /// <summary>
            /// A name that is already registered is ignored, so the first registration's original
            /// and copies stay in use.
            /// </summary>
            public void AddPrefab(string name, GameObject origin, int initNumber = 20)
            {
                if (mPool.ContainsKey(name))
                {
                    return;
                }

                mPool.Add(name, new PrefabResource(name, origin, initNumber));
            }

            /// <summary>
            /// Returns null for a name that was never added.
            /// </summary>
            public GameObject GetPrefab(string name)
            {
                if (mPool.ContainsKey(name))
                {
                    return mPool[name].FetchObj();
                }

                return null;
            }

            /// <summary>
            /// Objects returned under an unknown name are destroyed instead of pooled. A null
            /// object is ignored.
            /// </summary>
            public void ReturnPrefab(string name, GameObject go)
            {
                if (go == null) { return; }
                if (mPool.ContainsKey(name))
                {
                    mPool[name].ReturnObj(go);
                }
                else
                {
                    GameObject.Destroy(go);
                }
            }

            /// <summary>
            /// Releases every resource and empties the map, so later GetPrefab calls return null
            /// until prefabs are added again.
            /// </summary>
            public void Clear()
            {
                foreach (KeyValuePair<string, PrefabResource> pair in mPool)
                {
                    pair.Value.Release();
                }
                mPool.Clear();
            }
        }
        #endregion
    }
}
