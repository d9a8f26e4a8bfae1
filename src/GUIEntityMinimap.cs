/*
 * Drives the battle map HUD: a small minimap that scrolls to keep the local unit in view, a larger
 * map window that can be toggled, and a safe-zone notice bar with a countdown, a shrink progress
 * bar and a distance hint. GUIEntityMinimap builds all three in Initialise, binds them to a battle
 * and local controller in Setup, and then refreshes them every frame in Update. Setup must run
 * before the first Update, because Update reads the local unit through mLocal. Both maps share
 * MapComponet, which turns world positions into item-group coordinates using a map centre and a
 * scale factor. Safe-zone events from the battle reach the notice bar through the Handle methods,
 * and Refresh switches the zone circles on or off.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace CS
{
public class GUIEntityMinimap : GUIEntity
{
    protected GUIEntityMinimap.MapComponet mBigmap = new GUIEntityMinimap.MapComponet();
    protected GameObject mBigmapSwitch;
    protected Battle mBattle;
    protected LocalController mLocal;
    protected GUIEntityMinimap.MiniMap mMinimap = new GUIEntityMinimap.MiniMap();
    protected GUIEntityMinimap.SafeZoneNoticeBar mNoticeBar = new GUIEntityMinimap.SafeZoneNoticeBar();
    /// <summary>
    /// Divisor applied to the map's averaged world size before SetupMap. A larger value gives more
    /// pixels per world unit, because the scale factor is item-group width divided by (size /
    /// factor). Example: size 300 and factor 3 give 100 world units across the item group.
    /// </summary>
    protected float mMinimapFactor = 3f;
    protected float mBigmapFactor = 4.4444447f;

    public override void Initialise()
    {
        this.mBigmap.Initialise("Bigmap", "MapContent");
        // The minimap's map image sits one level deeper in its prefab, under "Map". That outer
        // object is what MiniMap measures when it clamps its scrolling.
        this.mMinimap.Initialise("Minimap", "Map" +  "/" + "MapContent");
        this.mNoticeBar.Initialise();
        // The on-screen toggle button is created only on Android and iOS. On other platforms the
        // big map is toggled only with the M key in Update.
        if (UnityEngine.Application.platform == RuntimePlatform.Android
            || UnityEngine.Application.platform == RuntimePlatform.IPhonePlayer)
        {
            this.AddBigMapSwitchButton();
        }
    }

    public override void Destroy()
    {
        // Each component destroys its own root object. The switch button exists only on mobile, so
        // it is null-checked.
        this.mBigmap.Destroy();
        this.mMinimap.Destroy();
        this.mNoticeBar.Destroy();
        if (this.mBigmapSwitch != null)
        {
            UnityEngine.Object.Destroy(this.mBigmapSwitch);
        }
    }

    /// <summary>
    /// Runs each frame. Unit markers are moved before the minimap is shifted, so the shift uses the
    /// same positions the markers were just given.
    /// </summary>
    public override void Update(float deltaTime)
    {
        this.mMinimap.UpdateUnits();
        this.mBigmap.UpdateUnits();
        this.mMinimap.ShiftMapAroundSelf(this.mLocal.GetUnit());
        this.mNoticeBar.Update(deltaTime);
        // Survival and tutorial battles both return BattleSurvival.SafeZone data, so they feed the
        // same circle and distance updates. Any other battle type skips zone drawing entirely.
        if (this.mBattle is BattleSurvival)
        {
            BattleSurvival battle = this.mBattle as BattleSurvival;
            BattleSurvival.SafeZone safeZone = battle.GetSafeZone();
            BattleSurvival.SafeZone safeZoneDest = battle.GetSafeZoneDest();
            this.mMinimap.UpdateZone(safeZone);
            this.mBigmap.UpdateZone(safeZone);
            this.mMinimap.UpdateZoneDest(safeZoneDest);
            this.mBigmap.UpdateZoneDest(safeZoneDest);
            this.mNoticeBar.UpdateUnitDistance(safeZone, safeZoneDest);
        }
        else 
        {
            if (this.mBattle is BattleTutorial)
            {
                BattleTutorial battle = this.mBattle as BattleTutorial;
                BattleSurvival.SafeZone safeZone = battle.GetSafeZone();
                BattleSurvival.SafeZone safeZoneDest = battle.GetSafeZoneDest();
                this.mMinimap.UpdateZone(safeZone);
                this.mBigmap.UpdateZone(safeZone);
                this.mMinimap.UpdateZoneDest(safeZoneDest);
                this.mBigmap.UpdateZoneDest(safeZoneDest);
                this.mNoticeBar.UpdateUnitDistance(safeZone, safeZoneDest);
            }
        }
        //inputs
        if (Input.GetKeyDown(KeyCode.M))
        {
            // The toggle is ignored while the battle chat has focus, so typing the letter M into
            // chat does not open or close the big map.
            GUIEntityBattleChat chat = GUISystem.Instance.GetEntity<GUIEntityBattleChat>();
            if (chat != null && chat.IsFocused())
                return;

            SwitchBigMap();
        }
    }

    /// <summary>
    /// Binds the maps to a battle and the local controller. It fits the map images and scale,
    /// orients the item groups, creates unit markers and, for zone battles, the zone circles.
    /// </summary>
    public void Setup(Battle battle, LocalController controller)
    {
        this.mBattle = battle;
        this.mLocal = controller;
        // If the map has no minimap sprite name, SetupMap is skipped. The maps then keep a zero
        // centre and a scale factor of 1.
        if (!Utility.IsStringNull(this.mBattle.GetMap().mMinimap))
        {
            string sprite = this.mBattle.GetMap().mMinimap;
            // The 2D minimap centre is lifted into the world's horizontal plane, so its y value
            // becomes the world z coordinate.
            Vector3 position = new Vector3(this.mBattle.GetMap().mMinimapCenter.x, 0f, this.mBattle.GetMap().mMinimapCenter.y);
            // Width and height are averaged into a single square size. Example: 600 by 400 gives
            // 500, and the minimap then spans 500 / 3 ≈ 166.7 world units.
            float size = (this.mBattle.GetMap().mMinimapSize.x + this.mBattle.GetMap().mMinimapSize.y ) * 0.5f;
            Sprite texture = AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<Sprite>(sprite + "_Minimap");
            this.mMinimap.SetupMap(position, size / this.mMinimapFactor, texture);
            // Survival maps load a separate "_Bigmap" sprite. Every other battle type shows the
            // minimap sprite in the big map too.
            if (this.mBattle is BattleSurvival)
            {
                Sprite texture2 = AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<Sprite>(sprite + "_Bigmap");
                this.mBigmap.SetupMap(position, size / this.mBigmapFactor, texture2);
            }
            else
            {
                this.mBigmap.SetupMap(position, size / this.mBigmapFactor, texture);
            }
        }
        // Both item groups are rotated by the map's camera yaw minus 180 degrees; for example, a
        // yaw of 270 gives 90. MiniMap also caches the sine and cosine of this rotation for
        // ShiftMapAroundSelf.
        float angle = this.mBattle.GetMap().mCameraYaw - 180f;
        this.mMinimap.SetItemGroupOrientation(angle);
        this.mBigmap.SetItemGroupOrientation(angle);
        // Each map gets markers for the local unit and its teammates. Later teammate spawns arrive
        // through HandleBotSpawn.
        this.mMinimap.AddUnits(this.mLocal);
        this.mBigmap.AddUnits(this.mLocal);
        // Zone circles are created only for survival and tutorial battles. Update and Refresh
        // touch them only for those same types.
        if (this.mBattle is BattleSurvival || this.mBattle is BattleTutorial)
        {
            this.mMinimap.SetupItemZone();
            this.mBigmap.SetupItemZone();
            this.mNoticeBar.SetupUnit(this.mLocal.GetUnit());
        }
        // Sets the initial visibility of the zone circles from the battle's current safe-zone
        // state.
        this.Refresh();
    }

    /// <summary>
    /// Shows or hides the zone circles in both maps to match the safe-zone state. It does nothing
    /// for battles without a safe zone.
    /// </summary>
    public void Refresh()
    {
        if (this.mBattle is BattleSurvival)
        {
            BattleSurvival battle = this.mBattle as BattleSurvival;
            BattleSurvival.SafeZoneState safeZoneState = battle.GetSafeZoneState();
            this.mMinimap.RefreshItemZone(safeZoneState);
            this.mBigmap.RefreshItemZone(safeZoneState);
        }
        else if (this.mBattle is BattleTutorial)
        {
            BattleTutorial battle = this.mBattle as BattleTutorial;
            BattleSurvival.SafeZoneState safeZoneState = battle.GetSafeZoneState();
            this.mMinimap.RefreshItemZone(safeZoneState);
            this.mBigmap.RefreshItemZone(safeZoneState);
        }
    }

    public void HandleSafeZoneChanged()
    {
        this.Refresh();
    }

    /// <summary>
    /// Only units on the local unit's team get markers, so enemy bots never appear on either map.
    /// </summary>
    public void HandleBotSpawn(Bot bot)
    {
        Unit unit1 = bot.GetUnit();
        Unit unit2 = this.mBattle.GetLocalUnit();
        if (!unit1.IsTeammate(unit2))
            return;
        this.mMinimap.AddUnit(unit1);
        this.mBigmap.AddUnit(unit1);
    }

    /// <summary>
    /// The three safe-zone handlers only forward to the notice bar. The circles are repositioned
    /// every frame in Update instead.
    /// </summary>
    public void HandleSafeZoneSpawn(float steadyTime)
    {
        this.mNoticeBar.HandleSafeZoneSpawn(steadyTime);
    }

    public void HandleSafeZoneShrink(float shrinkTime)
    {
        this.mNoticeBar.HandleSafeZoneShrink(shrinkTime);
    }

    public void HandleSafeZoneSteady(float steadyTime)
    {
        this.mNoticeBar.HandleSafeZoneSteady(steadyTime);
    }

    /// <summary>
    /// A mounted unit is placed by its mount's visual, so its marker follows the mount and not the
    /// rider's own entity.
    /// </summary>
    public static Vector3 GetUnitWorldPosition(Unit unit)
    {
        return !unit.IsMounted() ? unit.GetVisual().GetEntity().GetPosition() : unit.GetMount().GetVisual().GetPosition();
    }

    private void AddBigMapSwitchButton()
    {
        // The button is parented with worldPositionStays set to false, so it keeps the layout from
        // its prefab under the GUI root.
        this.mBigmapSwitch = UnityEngine.Object.Instantiate<GameObject>(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("BigmapSwitch"));
        this.mBigmapSwitch.transform.SetParent(GUISystem.Instance.GetGUIRoot().gameObject.transform, false);
        this.mBigmapSwitch.GetComponent<Button>().onClick.AddListener((UnityEngine.Events.UnityAction)(() =>
        {
            this.SwitchBigMap();
        }));
    }

    private void SwitchBigMap()
    {
        // Only survival and deathmatch battles allow the big map. In other modes both the key and
        // the button are ignored.
        if (!(this.mBattle is BattleSurvival) && !(this.mBattle is BattleDeathmatch))
            return;
        if (this.mBigmap.IsVisible())
        {
            this.mBigmap.SetVisible(false);
        }
        else
        {
            this.mBigmap.SetVisible(true);
            // Moving the window to the last sibling draws it above the GUI root's other children.
            this.mBigmap.PopToFront();
        }
    }

    /// <summary>
    /// One map marker for one unit. It caches the last death state and mount flag, so Update
    /// rebuilds the icons only when one of them changes.
    /// </summary>
    public class ItemUnit
    {
        protected GameObject mGroup;
        protected RectTransform mTransform;
        protected Image mDead;
        protected GameObject mDirection;
        protected Image mDirectionView;
        protected Image mDirectionArrow;
        protected Image mDirectionBG;
        protected Image mStatus;
        protected Text mTeamPosition;
        protected Unit mUnit;
        protected Unit.DeathState mDeathState;
        protected bool mMounted;

        /// <summary>
        /// With front set to false, the marker is moved to the first child of the item group, so it
        /// is drawn beneath siblings that are already there.
        /// </summary>
        public void Setup(Transform parent, Unit unit, bool front)
        {
            this.mUnit = unit;
            this.mGroup = UnityEngine.Object.Instantiate<GameObject>(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("MinimapItemUnit"));
            this.mGroup.transform.SetParent(parent, false);
            if (!front)
                this.mGroup.transform.SetAsFirstSibling();
            this.mTransform = this.mGroup.transform as RectTransform;
            // These child paths must exist in the "MinimapItemUnit" prefab. Status and
            // TeamPosition sit under Direction, so hiding Direction hides them as well.
            this.mDead = this.mGroup.transform.Find("Dead").GetComponent<Image>();
            this.mDirection = this.mGroup.transform.Find("Direction").gameObject;
            this.mDirectionView = this.mDirection.transform.Find("View").GetComponent<Image>();
            this.mDirectionArrow = this.mDirection.transform.Find("Arrow").GetComponent<Image>();
            this.mDirectionBG = this.mDirection.transform.Find("Background").GetComponent<Image>();
            this.mStatus = this.mDirection.transform.Find("Status").GetComponent<Image>();
            this.mTeamPosition = this.mDirection.transform.Find("TeamPosition").GetComponent<Text>();
            // Sets the parts that do not change during a battle: the local-unit look, the team
            // colour and the team number.
            this.Refresh();
        }

        public void Destroy()
        {
            UnityEngine.Object.Destroy(this.mGroup);
        }

        /// <summary>
        /// Changes visuals only when the death state or the mount flag differs from the cached
        /// values. Dead shows the dead icon; alive and mounted shows the mount icon; alive on foot
        /// shows the team number; down shows the down icon.
        /// </summary>
        public void Update(float deltaTime)
        {
            bool changed = false;
            Unit.DeathState deathState = this.mUnit.GetDeathState();
            if (this.mDeathState != deathState)
            {
                changed = true;
                this.mDeathState = deathState;
            }
            bool mounted = this.mUnit.IsMounted();
            if (this.mMounted != mounted)
            {
                changed = true;
                this.mMounted = mounted;
            }
            if (!changed)
                return;
            if (deathState == Unit.DeathState.DEAD)
            {
                this.mDead.enabled = true;
                this.mDirection.SetActive(false);
            }
            else
            {
                this.mDead.enabled = false;
                this.mDirection.SetActive(true);
                if (deathState == Unit.DeathState.ALIVE)
                {
                    if (!this.mMounted)
                    {
                        this.mStatus.enabled = false;
                        this.mTeamPosition.enabled = true;
                    }
                    else
                    {
                        this.mStatus.enabled = true;
                        this.mStatus.sprite = AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<Sprite>("CS_UI_TeamPanel_Status_Mount");
                        this.mTeamPosition.enabled = false;
                    }
                }
                else
                {
                    // Death states other than ALIVE, DOWN and DEAD leave the status icon and team
                    // number as they were.
                    if (deathState != Unit.DeathState.DOWN)
                        return;
                    this.mStatus.enabled = true;
                    this.mStatus.sprite = AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<Sprite>("CS_UI_TeamPanel_Status_Down");
                    this.mTeamPosition.enabled = false;
                }
            }
        }

        public Unit GetUnit()
        {
            return this.mUnit;
        }

        public void SetLocation(Vector2 location)
        {
            this.mTransform.anchoredPosition = location;
        }

        /// <summary>
        /// The marker takes the unit's angle. Its visible children are counter-rotated by -angle -
        /// 45 degrees; for example, an angle of 30 gives the children -75, so they sit at a net -45
        /// relative to the item group.
        /// </summary>
        public void SetRotation(float angle)
        {
            this.mTransform.localEulerAngles = new Vector3(this.mTransform.localEulerAngles.x, this.mTransform.localEulerAngles.y, angle);
            if (this.mDead.enabled)
                this.mDead.rectTransform.localEulerAngles = new Vector3(this.mDead.rectTransform.localEulerAngles.x, this.mDead.rectTransform.localEulerAngles.y, -angle - 45f);
            // Disabled or inactive children are not rotated. Update re-enables them only on a
            // state change, and the next SetRotation call in UpdateUnits then corrects them.
            if (!this.mDirection.activeSelf)
                return;
            if (this.mStatus.enabled)
                this.mStatus.rectTransform.localEulerAngles = new Vector3(this.mStatus.rectTransform.localEulerAngles.x, this.mStatus.rectTransform.localEulerAngles.y, -angle - 45f);
            if (!this.mTeamPosition.enabled)
                return;
            this.mTeamPosition.rectTransform.localEulerAngles = new Vector3(this.mTeamPosition.rectTransform.localEulerAngles.x, this.mTeamPosition.rectTransform.localEulerAngles.y, -angle - 45f);
        }

        protected void Refresh()
        {
            // The local unit shows the View image and teammates show the Arrow image. The
            // background takes the team-position colour, and the number is left blank when the
            // team has at most one member.
            bool isLocal = this.mUnit.GetBattle().GetLocalUnit() == this.mUnit;
            ushort teamPosition = this.mUnit.GetBattle().GetTeamPosition(this.mUnit);
            bool isSolo = this.mUnit.GetBattle().GetTeamSize(this.mUnit.GetTeam()) <= 1;
            this.mDirectionView.enabled = isLocal;
            this.mDirectionArrow.enabled = !isLocal;
            this.mDirectionBG.color = Utility.GetTeamMemberColor(teamPosition);
            this.mTeamPosition.text = isSolo ? string.Empty : teamPosition.ToString();
        }

        public void SetScale(float scale)
        {
            this.mGroup.transform.localScale = Vector3.one * scale;
        }
    }

    /// <summary>
    /// A circle outline on the map for one safe zone, drawn by a Circlet component added at
    /// runtime.
    /// </summary>
    public class ItemZone
    {
        protected GameObject mGroup;
        protected Circlet mIndicator;

        public void Setup(Transform parent)
        {
            this.mGroup = UnityEngine.Object.Instantiate<GameObject>(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("MinimapItemZone"));
            this.mGroup.transform.SetParent(parent, false);
            // Placed first among its siblings, so the circle is drawn beneath unit markers that
            // already exist.
            this.mGroup.transform.SetAsFirstSibling();
            this.mIndicator = this.mGroup.AddComponent<Circlet>();
            // An unfilled outline 3 units thick, built from 360 segments and drawn as a full
            // circle.
            this.mIndicator.mThickness = 3;
            this.mIndicator.mFill = false;
            this.mIndicator.mSegments = 360;
            this.mIndicator.FillAmount = 1f;
        }

        public void Destroy()
        {
            UnityEngine.Object.Destroy(this.mGroup);
        }

        public bool IsVisible()
        {
            return this.mIndicator.enabled;
        }

        public void SetVisible(bool visible)
        {
            if (this.mIndicator.enabled == visible)
                return;
            this.mIndicator.enabled = visible;
        }

        public void SetColor(Color color)
        {
            this.mIndicator.color = color;
        }

        public void SetLocation(Vector2 location)
        {
            this.mIndicator.rectTransform.anchoredPosition = location;
        }

        /// <summary>
        /// sizeDelta sets width and height, so size is the diameter; GetZoneSize passes 2 × radius.
        /// </summary>
        public void SetSize(float size)
        {
            this.mIndicator.rectTransform.sizeDelta = new Vector2(size, size);
        }

        /// <summary>
        /// A hidden circle is not moved. After RefreshItemZone shows it again, the next Update puts
        /// it in place.
        /// </summary>
        public void Update(Vector2 mapPosition, float size)
        {
            if (!this.IsVisible())
                return;
            this.SetLocation(mapPosition);
            this.SetSize(size);
        }
    }

    /// <summary>
    /// Shared logic for both maps: the window and map image, the item group holding markers and
    /// zone circles, and the world-to-map conversion based on mMapCenter and mScaleFactor.
    /// </summary>
    public class MapComponet
    {
        protected GameObject mWindow;
        protected Image mMap;
        protected RectTransform mItemGroup;
        protected GUIEntityMinimap.ItemZone mItemZone;
        protected GUIEntityMinimap.ItemZone mItemZoneDest;
        protected Vector3 mMapCenter;
        protected List<GUIEntityMinimap.ItemUnit> mItemUnits = new List<GUIEntityMinimap.ItemUnit>();
        /// <summary>
        /// Item-group pixels per world unit. It stays at 1 until SetupMap runs.
        /// </summary>
        protected float mScaleFactor = 1f;

        public virtual void Initialise(string prefabName, string mapPath)
        {
            this.mWindow = UnityEngine.Object.Instantiate<GameObject>(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>(prefabName));
            this.mWindow.transform.SetParent(GUISystem.Instance.GetGUIRoot().gameObject.transform, false);
            this.mMap = this.mWindow.transform.Find(mapPath).GetComponent<Image>();
            // Markers and circles live under the map image, so moving the image (as MiniMap does)
            // carries them with it. The item group's rotation turns their layout.
            this.mItemGroup = this.mMap.transform.Find("ItemGroup").transform as RectTransform;
        }

        public void SetupMap(Vector3 mapCenter, float mapSize, Sprite mapTexture)
        {
            this.mMapCenter = mapCenter;
            // Scale is item-group width divided by world span; for example, width 300 and mapSize
            // 150 give 2. It uses the rect size at the time of the call.
            this.mScaleFactor = this.mItemGroup.rect.size.x / mapSize;
            this.mMap.sprite = mapTexture;
        }

        public void AddUnits(LocalController controller)
        {
            // Teammates are taken from the battle's unit list. The controller's own unit is then
            // added separately by the following line.
            foreach (Unit unit in controller.GetBattle().GetUnits())
            {
                if (controller.GetUnit().IsTeammate(unit))
                    this.AddUnit(unit);
            }
            this.AddUnit(controller.GetUnit());
        }

        public void AddUnit(Unit unit)
        {
            GUIEntityMinimap.ItemUnit itemUnit = new GUIEntityMinimap.ItemUnit();
            itemUnit.Setup(this.mItemGroup, unit, false);
            this.mItemUnits.Add(itemUnit);
        }

        public virtual void SetItemGroupOrientation(float angle)
        {
            this.mItemGroup.localEulerAngles = new Vector3(0f, 0f, angle);
        }

        /// <summary>
        /// Each frame, every marker refreshes its icons and then receives a fresh position and
        /// heading from the unit's world state.
        /// </summary>
        public void UpdateUnits()
        {
            foreach (GUIEntityMinimap.ItemUnit mItemUnit in this.mItemUnits)
            {
                mItemUnit.Update(0f);
                mItemUnit.SetLocation(this.GetUnitMapPosition(mItemUnit.GetUnit()));
                mItemUnit.SetRotation(this.GetUnitMapAngle(mItemUnit.GetUnit()));
            }
        }

        /// <summary>
        /// The zone centre goes through the same world-to-map conversion as units, and the radius
        /// is turned into an on-map diameter.
        /// </summary>
        public void UpdateZone(BattleSurvival.SafeZone safeZone)
        {
            this.mItemZone.Update(this.GetZoneMapPosition(safeZone.mCenter), this.GetZoneSize(safeZone.mRadius));
        }

        public void UpdateZoneDest(BattleSurvival.SafeZone safeZone)
        {
            this.mItemZoneDest.Update(this.GetZoneMapPosition(safeZone.mCenter), this.GetZoneSize(safeZone.mRadius));
        }

        /// <summary>
        /// SZ_NONE hides both circles. SZ_STOP hides only the destination circle. Every other state
        /// shows both.
        /// </summary>
        public void RefreshItemZone(BattleSurvival.SafeZoneState state)
        {
            this.mItemZone.SetVisible(state != BattleSurvival.SafeZoneState.SZ_NONE);
            this.mItemZoneDest.SetVisible(state != BattleSurvival.SafeZoneState.SZ_NONE && state != BattleSurvival.SafeZoneState.SZ_STOP);
        }

        public void Destroy()
        {
            UnityEngine.Object.Destroy(this.mWindow);
        }

        public void SetupItemZone()
        {
            this.mItemZone = new GUIEntityMinimap.ItemZone();
            this.mItemZone.Setup(this.mItemGroup);
            // The current zone is drawn in blue and the destination in white. Both start hidden
            // until RefreshItemZone runs.
            this.mItemZone.SetColor((Color) new Color32((byte) 0, (byte) 0, byte.MaxValue, byte.MaxValue));
            this.mItemZone.SetVisible(false);
            this.mItemZoneDest = new GUIEntityMinimap.ItemZone();
            this.mItemZoneDest.Setup(this.mItemGroup);
            this.mItemZoneDest.SetColor((Color) new Color32(byte.MaxValue, byte.MaxValue, byte.MaxValue, byte.MaxValue));
            this.mItemZoneDest.SetVisible(false);
        }

        /// <summary>
        /// activeInHierarchy is false if either the window or any of its parents is inactive.
        /// </summary>
        public bool IsVisible()
        {
            return this.mWindow.activeInHierarchy;
        }

        public void SetVisible(bool state)
        {
            this.mWindow.SetActive(state);
        }

        public void PopToFront()
        {
            if (this.mWindow == null)
                return;
            this.mWindow.transform.SetAsLastSibling();
        }

        /// <summary>
        /// World x maps to map x, world z maps to map y, and height is ignored. Example: a unit at
        /// (110, 5, 80) with centre (100, 0, 100) and scale 2 gives (20, -40).
        /// </summary>
        protected Vector2 GetUnitMapPosition(Unit unit)
        {
            Vector3 offset = GUIEntityMinimap.GetUnitWorldPosition(unit) - this.mMapCenter;
            return new Vector2(offset.x, offset.z) * this.mScaleFactor;
        }

        private Vector2 GetZoneMapPosition(Vector3 center)
        {
            Vector3 offset = center - this.mMapCenter;
            return new Vector2(offset.x, offset.z) * this.mScaleFactor;
        }

        /// <summary>
        /// Diameter in map pixels; for example, radius 50 at scale 2 gives 200.
        /// </summary>
        private float GetZoneSize(float radius)
        {
            return radius * this.mScaleFactor * 2.0f;
        }

        /// <summary>
        /// Measures the angle from world forward to the unit's facing (or its mount's) around the
        /// up axis, and negates it for use as the marker's z rotation.
        /// </summary>
        private float GetUnitMapAngle(Unit unit)
        {
            Vector3 fromVector = Vector3.forward;
            if (!unit.IsMounted())
                fromVector = unit.GetVisual().GetEntity().GetForward();
            else
                fromVector = unit.GetMount().GetVisual().GetForward();
            return -MathHelper.AngleAroundAxis(Vector3.forward, fromVector, Vector3.up);
        }
    }

    /// <summary>
    /// The minimap variant. It slides the map image inside its window to follow the local unit,
    /// within limits kept by mXOffset and mYOffset.
    /// </summary>
    public class MiniMap : GUIEntityMinimap.MapComponet
    {
        private float mCos;
        private float mSin;
        private float mXOffset;
        private float mYOffset;
        /// <summary>
        /// Margin subtracted from the slide limits on each side.
        /// </summary>
        private float mFrameOffset = 15f;

        public override void Initialise(string prefabName, string mapPath)
        {
            base.Initialise(prefabName, mapPath);
            // Puts the window at the sibling index Defines.BattleGUILayerBack under the GUI root.
            this.mWindow.transform.SetSiblingIndex(Defines.BattleGUILayerBack);
        }

        /// <summary>
        /// Rotates the unit's item-group position by the item group's rotation, negates it so the
        /// map moves the opposite way, and clamps it. Example at 90 degrees (cos 0, sin 1): (20,
        /// -40) becomes (40, 20), then (-40, -20).
        /// </summary>
        public void ShiftMapAroundSelf(Unit Self)
        { 
            Vector2 v = GetUnitMapPosition(Self);
            Vector2 v2 = new Vector2(v.x * mCos - v.y * mSin, v.y * mCos + v.x * mSin) * -1;
            v2 = new Vector2(Mathf.Clamp(v2.x, -mXOffset, mXOffset), Mathf.Clamp(v2.y, -mYOffset, mYOffset));
            mMap.GetComponent<RectTransform>().anchoredPosition = v2;
        }

        /// <summary>
        /// The constants are recomputed after the rotation is applied, so the cached sine and
        /// cosine always match the current item-group angle.
        /// </summary>
        public override void SetItemGroupOrientation(float angle)
        {
            base.SetItemGroupOrientation(angle);
            this.CalculateConstants();
        }

        private void CalculateConstants()
        {
            // 0.01745329 converts degrees to radians.
            this.mCos = Mathf.Cos(0.01745329f * this.mItemGroup.localEulerAngles.z);
            this.mSin = Mathf.Sin(0.01745329f * this.mItemGroup.localEulerAngles.z);
            RectTransform component = this.mWindow.GetComponent<RectTransform>();
            // Half of the amount by which the map image is larger than the window, minus the frame
            // margin. Example: image 400 and window 200 give 100 - 15 = 85.
            this.mXOffset = (this.mMap.rectTransform.sizeDelta.x - component.sizeDelta.x) * 0.5f - this.mFrameOffset;
            this.mYOffset = (this.mMap.rectTransform.sizeDelta.y - component.sizeDelta.y) * 0.5f - this.mFrameOffset;
        }
    }

    /// <summary>
    /// A notice bar showing the safe-zone countdown or shrink progress, plus a marker placed
    /// between the zone edges with the remaining distance. It stays hidden until
    /// HandleSafeZoneSpawn.
    /// </summary>
    public class SafeZoneNoticeBar
    {
        protected Unit mUnit;
        protected GameObject mWindow;
        protected Image mStateIcon;
        protected Text mRemainTime;
        protected RectTransform mShrinkProgress;
        protected RectTransform mRunNotice;
        protected Text mRemainDistance;
        /// <summary>
        /// Whole seconds left in the current state. Tick counts it down once per second, and it
        /// stops at 0.
        /// </summary>
        private int mStateRemainTime;
        private GUIEntityMinimap.SafeZoneNoticeBar.State mZoneState;
        private Sprite mShrinkStateIcon;
        private Sprite mSteadyStateIcon;
        private int mShrinkTime;
        private float mTimeCounter;
        /// <summary>
        /// Horizontal offset of the distance text. It is used as +60 on the right side and -60 on
        /// the left side.
        /// </summary>
        private float mDistanceTextAnchor = 60f;
        private bool mIsDistanceTextRightSide = true;

        public void Initialise()
        {
            this.mWindow = UnityEngine.Object.Instantiate<GameObject>(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("SafeZoneNotice"));
            this.mWindow.transform.SetParent(GUISystem.Instance.GetGUIRoot().gameObject.transform, false);
            this.mStateIcon = this.mWindow.transform.Find("StateIcon").GetComponent<Image>();
            this.mRemainTime = this.mWindow.transform.Find("RemainTime").GetComponent<Text>();
            this.mShrinkProgress = this.mWindow.transform.Find("Background/Progress").GetComponent<RectTransform>();
            this.mRunNotice = this.mWindow.transform.Find("RunNotice").GetComponent<RectTransform>();
            this.mRemainDistance = this.mRunNotice.Find("RemainDistance").GetComponent<Text>();
            this.mShrinkStateIcon = AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<Sprite>("CS_UI_Minimap_SafezoneIcon_Shrink");
            this.mSteadyStateIcon = AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<Sprite>("CS_UI_Minimap_SafezoneIcon_Steady");
            // Places the text on the right so that the mIsDistanceTextRightSide flag matches the
            // actual layout from the start.
            this.SetDistanceTextAtRightSide();
            this.mWindow.SetActive(false);
        }

        public void SetupUnit(Unit unit)
        {
            this.mUnit = unit;
        }

        /// <summary>
        /// Runs only while the bar is shown. Once at least one second has built up, the counter
        /// resets to 0 and the leftover fraction is dropped; for example, 1.02 s leads to one tick
        /// and a counter of 0.
        /// </summary>
        public void Update(float deltaTime)
        {
            if (!this.mWindow.activeInHierarchy)
                return;
            this.mTimeCounter += deltaTime;
            if (this.mTimeCounter < 1.0f)
                return;
            this.mTimeCounter = 0.0f;
            this.Tick();
        }

        /// <summary>
        /// Chooses one of three layouts: outside the current zone, inside both zones, or inside the
        /// current zone but outside the destination.
        /// </summary>
        public void UpdateUnitDistance(BattleSurvival.SafeZone safeZone, BattleSurvival.SafeZone destZone)
        {
            // Without a unit, the run notice is hidden. It is deactivated only once, because it is
            // checked for being active first.
            if (this.mUnit == null)
            {
                if (!this.mRunNotice.gameObject.activeInHierarchy)
                    return;
                this.mRunNotice.gameObject.SetActive(false);
            }
            else
            {
                Vector3 unitWorldPosition = GUIEntityMinimap.GetUnitWorldPosition(this.mUnit);
                Vector3 center = safeZone.mCenter;
                Vector3 destZoneCenter = destZone.mCenter;
                float zoneRadius = safeZone.mRadius;
                float destZoneRadius = destZone.mRadius;
                float zoneDistance = Vector3.Magnitude(unitWorldPosition - center);
                float destZoneDistance = Vector3.Magnitude(unitWorldPosition - destZoneCenter);
                // Outside the current zone, the notice sits at the edge end (0) and shows the
                // distance still to cover to the destination edge.
                if (zoneDistance >= zoneRadius)
                {
                    if (!this.mIsDistanceTextRightSide)
                        this.SetDistanceTextAtRightSide();
                    this.DisplayDistance(destZoneDistance - destZoneRadius);
                    this.SetRunNoticePosition(0f);
                }
                else
                {
                    // Already inside the destination zone, the distance is hidden and the notice
                    // sits at the safe end (1).
                    if (destZoneDistance < destZoneRadius)
                    {
                        if (this.mIsDistanceTextRightSide)
                            this.SetDistanceTextAtLeftSide();
                        this.HideDistance();
                        this.SetRunNoticePosition(1f);
                    }
                    else if (zoneDistance < zoneRadius && destZoneDistance >= destZoneRadius)
                    {
                        this.DisplayDistance(destZoneDistance - destZoneRadius);
                        float insideZone = zoneRadius - zoneDistance;
                        float outsideDestZone = destZoneDistance - destZoneRadius;
                        // Fraction of the way from the current zone edge to the destination zone
                        // edge. For example 30 inside the current edge and 10 outside the
                        // destination edge gives 30 / 40 = 0.75. The denominator cannot be zero
                        // here, because insideZone > 0 in this branch.
                        float progress = insideZone / (insideZone + outsideDestZone);
                        // Past the halfway point the text moves to the left side. At or below
                        // halfway it returns to the right. Each flip happens only when the side
                        // actually changes.
                        if (progress > 0.5f)
                        {
                            if (this.mIsDistanceTextRightSide)
                                this.SetDistanceTextAtLeftSide();
                        }
                        else if (!this.mIsDistanceTextRightSide)
                            this.SetDistanceTextAtRightSide();
                        this.SetRunNoticePosition(progress);
                    }
                }
            }
        }

        public void SetActive(bool state)
        {
            this.mWindow.SetActive(state);
        }

        /// <summary>
        /// A zone spawn shows the bar and starts it in the steady countdown state.
        /// </summary>
        public void HandleSafeZoneSpawn(float steadyTime)
        {
            this.SetActive(true);
            this.HandleSafeZoneSteady(steadyTime);
        }

        public void HandleSafeZoneShrink(float shrinkTime)
        {
            this.mZoneState = GUIEntityMinimap.SafeZoneNoticeBar.State.Shrink;
            // The cast drops the fraction, so 45.9 becomes 45. The total is kept in mShrinkTime
            // for the progress calculation.
            this.mStateRemainTime = (int)shrinkTime;
            this.mShrinkTime = this.mStateRemainTime;
            this.mStateIcon.sprite = this.mShrinkStateIcon;
            // While shrinking, the countdown text is hidden and the progress bar starts empty.
            this.mRemainTime.enabled = false;
            this.SetShrinkProgress(0.0f);
        }

        public void HandleSafeZoneSteady(float steadyTime)
        {
            this.mZoneState = GUIEntityMinimap.SafeZoneNoticeBar.State.Steady;
            this.mStateRemainTime = (int)steadyTime;
            this.mStateIcon.sprite = this.mSteadyStateIcon;
            this.mRemainTime.enabled = true;
            this.UpdateRemainTime();
            this.SetShrinkProgress(0.0f);
        }

        public void Destroy()
        {
            UnityEngine.Object.Destroy(this.mWindow);
        }

        /// <summary>
        /// Counts down one second, stopping at 0, and then redraws whichever display belongs to the
        /// current state.
        /// </summary>
        private void Tick()
        {
            if (this.mStateRemainTime >= 1)
                --this.mStateRemainTime;
            else
                this.mStateRemainTime = 0;
            this.Refresh();
        }

        private void Refresh()
        {
            if (this.mZoneState == GUIEntityMinimap.SafeZoneNoticeBar.State.Steady)
                this.UpdateRemainTime();
            else if (this.mZoneState == GUIEntityMinimap.SafeZoneNoticeBar.State.Shrink)
                this.UpdateShrinkProgress();
        }

        /// <summary>
        /// Formats the seconds as mm:ss with zero padding; for example, 125 becomes "02:05". Values
        /// of 100 minutes or more print all their digits.
        /// </summary>
        private void UpdateRemainTime()
        {
            int minutes = this.mStateRemainTime / 60;
            int seconds = this.mStateRemainTime - minutes * 60;
            StringBuilder stringBuilder = new StringBuilder();
            if (minutes < 10)
                stringBuilder.Append(0);
            stringBuilder.Append(minutes);
            stringBuilder.Append(":");
            if (seconds < 10)
                stringBuilder.Append(0);
            stringBuilder.Append(seconds);
            this.mRemainTime.text = stringBuilder.ToString();
        }

        /// <summary>
        /// The fraction of the shrink time already passed; for example, a total of 60 with 15
        /// remaining gives 45 / 60 = 0.75.
        /// </summary>
        private void UpdateShrinkProgress()
        {
            int elapsed = this.mShrinkTime - this.mStateRemainTime;
            float percent = (float) elapsed / this.mShrinkTime;
            this.SetShrinkProgress(percent);
        }

        /// <summary>
        /// Width is interpolated linearly from 7 (empty) to 175 (full) after clamping; for example,
        /// 0.75 gives 7 × 0.25 + 175 × 0.75 = 133.
        /// </summary>
        private void SetShrinkProgress(float percent)
        {
            percent = Mathf.Clamp(percent, 0.0f, 1f);
            float emptyWidth = 7f;
            float fullWidth = 175f;
            float x = emptyWidth * (1f - percent) + fullWidth * percent;
            this.mShrinkProgress.sizeDelta = new Vector2(x, this.mShrinkProgress.sizeDelta.y);
        }

        /// <summary>
        /// The x position is interpolated from -40 at the zone edge to 128 at the safe end, and y
        /// is kept; for example, 0.75 gives -10 + 96 = 86.
        /// </summary>
        private void SetRunNoticePosition(float percent)
        {
            percent = Mathf.Clamp(percent, 0f, 1f);
            float edgeX = -40f;
            float safeX = 128f;
            Vector2 anchoredPosition = this.mRunNotice.anchoredPosition;
            this.mRunNotice.anchoredPosition = new Vector2(edgeX * (1f - percent) + safeX * percent, anchoredPosition.y);
        }

        private void SetDistanceTextAtRightSide()
        {
            this.mIsDistanceTextRightSide = true;
            this.mRemainDistance.alignment = TextAnchor.MiddleLeft;
            Vector2 anchoredPosition = this.mRemainDistance.GetComponent<RectTransform>().anchoredPosition;
            this.mRemainDistance.GetComponent<RectTransform>().anchoredPosition = new Vector2(this.mDistanceTextAnchor, anchoredPosition.y);
        }

        /// <summary>
        /// Mirrors SetDistanceTextAtRightSide: the text is right-aligned and placed at
        /// -mDistanceTextAnchor.
        /// </summary>
        private void SetDistanceTextAtLeftSide()
        {
            this.mIsDistanceTextRightSide = false;
            this.mRemainDistance.alignment = TextAnchor.MiddleRight;
            Vector2 anchoredPosition = this.mRemainDistance.GetComponent<RectTransform>().anchoredPosition;
            this.mRemainDistance.GetComponent<RectTransform>().anchoredPosition = new Vector2(-this.mDistanceTextAnchor, anchoredPosition.y);
        }

        /// <summary>
        /// Truncates to whole metres and floors negatives at 0; for example, 12.7 shows "12m" and
        /// -3 shows "0m".
        /// </summary>
        private void DisplayDistance(float distance)
        {
            if (!this.mRemainDistance.enabled)
                this.mRemainDistance.enabled = true;
            int meters = (int) distance;
            if (meters < 0)
                meters = 0;
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append(meters);
            stringBuilder.Append('m');
            this.mRemainDistance.text = stringBuilder.ToString();
        }

        private void HideDistance()
        {
            if (!this.mRemainDistance.enabled)
                return;
            this.mRemainDistance.enabled = false;
        }

        /// <summary>
        /// A new bar starts as Steady, the enum's zero value, until a spawn, shrink or steady event
        /// sets the state.
        /// </summary>
        private enum State
        {
            Steady,
            Shrink,
        }
    }
}
}
