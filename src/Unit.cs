/*
 * Models one combatant in a battle: stats derived from unit data, talents, badges and equipped
 * skins; alive, down and dead states and combat state; auras, position and physics body; inventory
 * moves; the operator for the held item; revive links and vehicle seat. Update advances timers,
 * drains health while down, toggles and expires auras, copies physics movement into the stored
 * position and ticks the operator. Loot, Drop, MoveItem, DropAll, Use, Mount and ReadItems take a
 * BinaryReader and must read exactly the fields, in the same order, that the writer produced. Item
 * changes go through HandleStorageChanged, HandleWeaponsChanged or HandleEquipmentsChanged, which
 * recompute derived stats and refresh open GUI entities. Load must run before Update, because
 * movement uses the GameObject and Rigidbody that Load creates.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace CS
{
    /// <summary>
    /// Some state is set directly, but the maxima, speed and medic values in mStats change only
    /// when ApplyStats or a Calc method runs. Code that changes talents, badges or equipment
    /// outside the Handle methods must call one of these afterwards.
    /// </summary>
    public class Unit
    {
        public enum DeathState
        {
            NONE,
            ALIVE,
            DOWN,
            DEAD
        }

        /// <summary>
        /// COMBAT is entered through HandleDamaged and falls back to IDLE after
        /// Defines.UNIT_LAEVE_COMBAT_TIME seconds with no further hit.
        /// </summary>
        public enum CombatState
        {
            IDLE,
            COMBAT
        }

        /// <summary>
        /// In Remote mode ReadStatus applies the received position and facing. In Local mode it
        /// ignores them unless forced. Units start as Remote.
        /// </summary>
        public enum SyncMode
        {
            Local,
            Remote,
        }

        protected Battle mBattle;

        protected Combatant mCombatant;

        /// <summary>
        /// Stays INVALID_ID until the constructor assigns it. The targeting searches compare IDs to
        /// skip the unit itself.
        /// </summary>
        protected uint mID = Defines.INVALID_ID;

        protected UnitData mData;

        /// <summary>
        /// Keyed by kind, so adding the same talent twice keeps one entry holding the latest data.
        /// </summary>
        protected Dictionary<TalentKind, TalentData> mTalents = new Dictionary<TalentKind, TalentData>();

        protected AbilityData mAbility;

        protected CharacterSkinData mSkin;

        /// <summary>
        /// Always three caches. The constructor creates them and SetBadges rebuilds them, so badge
        /// lookups do not meet a null entry.
        /// </summary>
        protected BadgeStatsCache[] mBadges = new BadgeStatsCache[3];

        /// <summary>
        /// The set bonus chosen by SetBadges. Null means no bonus, and GetSpeed and UpdateAuraApply
        /// check for null before reading mData.
        /// </summary>
        protected BadgeSetData mBadgeSet;

        protected List<SkinStats> mSkins = new List<SkinStats>();

        protected ushort mTeam;

        protected DeathState mDeathState = DeathState.ALIVE;

        /// <summary>
        /// Seconds since the last SetDeathState call. UpdateDeathState adds to it every frame in
        /// every state.
        /// </summary>
        protected float mDeathStateDelta = 0.0f;

        protected CombatState mCombatState = CombatState.IDLE;

        /// <summary>
        /// Seconds since the last SetCombatState call, advanced only while in COMBAT.
        /// </summary>
        protected float mCombatStateDelta = 0.0f;

        /// <summary>
        /// Current and derived values: health, shield, their maxima, speed, and revive and medic
        /// stats. The Calc methods recompute the maxima. Damage, healing and state changes set the
        /// current values.
        /// </summary>
        protected UnitStats mStats = new UnitStats();

        /// <summary>
        /// Speed modifier added into the multiplier in CalcSpeed. GetStatsModifier exposes it for
        /// outside adjustment.
        /// </summary>
        protected UnitStatsModifier mStatsModifier = new UnitStatsModifier();

        /// <summary>
        /// Holds at most one aura per type. InsertAura replaces and StackAura merges. An aura's
        /// modifier is applied while it sits here and removed when it leaves.
        /// </summary>
        protected Dictionary<AuraType, Aura> mAuras = new Dictionary<AuraType, Aura>();

        protected GameObject mGameObject;

        /// <summary>
        /// Debug capsule shown by ShowDummy. It is parented to mGameObject, so destroying the
        /// unit's object also destroys it.
        /// </summary>
        protected GameObject mDummy;

        protected CapsuleCollider mCollider;

        protected Rigidbody mRigidbody;

        /// <summary>
        /// While this is true, UpdateMove adds mExtraImpulse to the rigidbody velocity each frame
        /// until mExtraImpulseDelta seconds have run out.
        /// </summary>
        protected bool mExtraImpulseApplying;

        protected float mExtraImpulseDelta;

        protected Vector3 mExtraImpulse;

        /// <summary>
        /// The stored position. The GameObject transform follows it, and UpdateMove copies physics
        /// movement back into it.
        /// </summary>
        protected Vector3 mPosition = Vector3.zero;

        protected Quaternion mRotation = Quaternion.identity;

        protected SyncMode mSyncMode = SyncMode.Remote;

        /// <summary>
        /// Yaw in degrees about the up axis. SetFaceDirection turns it into mRotation.
        /// </summary>
        protected float mFaceDirection;

        /// <summary>
        /// Stored, and sent by WriteStatus. This class only passes the value through.
        /// </summary>
        protected float mAimDistance;

        protected bool mMoving;

        /// <summary>
        /// Yaw in degrees for movement. It is kept apart from mFaceDirection, and UpdateMove reads
        /// only this one for velocity.
        /// </summary>
        protected float mMoveDirection;

        protected bool mVisible = true;

        /// <summary>
        /// Filled by HandleEnterShelter and emptied by HandleLeaveShelter. Because it is a set,
        /// entering the same shelter twice keeps one entry.
        /// </summary>
        protected HashSet<Shelter> mShelters = new HashSet<Shelter>();

        /// <summary>
        /// Replaced as a whole by SetScreens. Any non-empty set makes UnderScreens true.
        /// </summary>
        protected HashSet<SmokeGrenade> mScreens = new HashSet<SmokeGrenade>();

        protected Inventory mInventory = new Inventory();

        /// <summary>
        /// The item currently held. Null means bare hands with the punch operator. Toss clears it
        /// without switching, so it can be null while a throwable operator is still active.
        /// </summary>
        protected Item mWeapon;

        /// <summary>
        /// The behaviour object for the held item, created by SwitchWeapon. BlockOperator,
        /// UnblockOperator, Operate and StopOperate use it without a null check.
        /// </summary>
        protected Operator mOperator;


        /// <summary>
        /// Set by BlockOperator, which runs on knockdown, death, starting a revive and mounting.
        /// </summary>
        protected bool mOperatorBlocked;

        protected bool mOperating;

        /// <summary>
        /// The unit that put this one down. CalcKiller uses it to decide who is credited with the
        /// final kill.
        /// </summary>
        protected Unit mKnockdown;

        protected Unit mKiller;

        /// <summary>
        /// The unit currently reviving this one. mReviveDelta counts the seconds of that revive.
        /// </summary>
        protected Unit mRevive;

        protected float mReviveDelta;

        /// <summary>
        /// The unit this one is currently reviving. mRevivedDelta counts the seconds. The target
        /// holds the mirror link in mRevive.
        /// </summary>
        protected Unit mRevived;

        protected float mRevivedDelta;

        /// <summary>
        /// The vehicle occupied, with mSeat as the seat index. Null means on foot, which IsMounted
        /// checks.
        /// </summary>
        protected Vehicle mMount;

        protected ushort mSeat;

        protected UnitVisual mVisual;

        /// <summary>
        /// The last target found by Calt_SmalleartAngleEnemy or set through
        /// SetLineSmalleartAngleEnemy.
        /// </summary>
        private Unit m_smallestangleenemy;

        /// <summary>
        /// Requires data for kind to exist. An unknown skin falls back to the unit's default skin.
        /// mVisual is created before SwitchWeapon because switching notifies the visual. ApplyStats
        /// runs last, so the maxima and storage capacity reflect the ability and the empty talent
        /// and badge state.
        /// </summary>
        public Unit(Battle battle, uint id, uint kind, uint skin)
        {
            mBattle = battle;
            mID = id;

            mData = UnitDataManager.Instance.GetData(kind);
            mAbility = AbilityDataManager.Instance.GetData(mData.mAbility);
            mSkin = CharacterSkinDataManager.Instance.GetData(skin);
            if (mSkin == null)
                mSkin = CharacterSkinDataManager.Instance.GetData(mData.mDefaultSkin);

            // Filling the caches here lets GetBadgeStat and HasBadgeAbility work before SetBadges
            // is called; they add nothing until then.
            for (ushort i = 0; i < mBadges.Length; ++i)
            {
                mBadges[i] = new BadgeStatsCache();
                for (ushort j = 0; j < mBadges[i].mStat.Length; ++j)
                    mBadges[i].mStat[j] = new BadgeStatEntryCache();
            }

            mVisual = new UnitVisual(this);

            // If the inventory's PickWeapon returns null, the unit gets the punch operator.
            SwitchWeapon(true, Defines.INVALID_ID);

            ApplyStats();
        }

        /// <summary>
        /// 获取玩家物体
        /// </summary>
        /// <returns></returns>
		public GameObject GetUnitGameObj()
		{
			return mGameObject;
		}

        /// <summary>
        /// Builds the physics body. It does nothing until the battle stage is loaded, and then
        /// places the body at the position, facing and aim already stored, so those setters may be
        /// called before Load.
        /// </summary>
        public void Load()
        {
            if (!StageBattle.IsLoaded())
                return;

            mGameObject = new GameObject("Unit");
            Utility.SetGameObjectLayer(mGameObject, LayerMask.NameToLayer(CollideLayer.CL_UNIT));

            mCollider = mGameObject.AddComponent<CapsuleCollider>();
            // Zero friction, combined by multiplication, keeps the capsule from gripping walls or
            // other units it slides along.
            PhysicMaterial m = new PhysicMaterial();
            m.dynamicFriction = 0.0f;
            m.staticFriction = 0.0f;
            m.frictionCombine = PhysicMaterialCombine.Multiply;
            mCollider.material = m;
            // The capsule stands on the ground and is sized from unit data. For radius 0.5 and
            // length 1, the height is 2 and the center sits at 1.
            mCollider.center = new Vector3(0.0f, mData.mRadius + mData.mLength * 0.5f, 0.0f);
            mCollider.radius = mData.mRadius;
            mCollider.height = mData.mRadius * 2.0f + mData.mLength;

            mRigidbody = mGameObject.AddComponent<Rigidbody>();
            // Physics can only slide the unit horizontally. Rotation comes from SetRotation and
            // height is pinned.
            mRigidbody.constraints = RigidbodyConstraints.FreezeRotation | RigidbodyConstraints.FreezePositionY;

            // The teleport flag marks this first placement as a jump for HandleMoved rather than a
            // walk.
            SetPosition(mPosition, true);
            SetFaceDirection(mFaceDirection);
            SetAimDistance(mAimDistance);
        }

        public void Destroy()
        {
            // The visual is torn down first, then the GameObject together with its collider,
            // rigidbody and any dummy child.
            mVisual.Destroy();
            UnityEngine.Object.Destroy(mGameObject);
        }

        public void Update(float deltaTime)
        {
            // A DEAD unit only advances its death timer and visual. Condition auras are toggled
            // before auras tick, so a newly inserted one is updated in the same frame.
            // UpdateExtraImpulse runs before UpdateMove, so an impulse that just expired is not
            // applied again.
            UpdateDeathState(deltaTime);

            if (!IsDead())
            {
                UpdateKnockdown(deltaTime);
                UpdateCombatState(deltaTime);
                UpdateAuraApply(deltaTime);
                UpdateAuras(deltaTime);
                UpdateExtraImpulse(deltaTime);
                UpdateMove(deltaTime);
                UpdateOperator(deltaTime);
                UpdateRevive(deltaTime);
            }

            mVisual.Update(deltaTime);
        }

        #region Basic

        public Battle GetBattle() { return mBattle; }

        public uint GetID() { return mID; }

        public Combatant GetCombatant() { return mCombatant; }

        public void SetCombatant(Combatant combatant) { mCombatant = combatant; }

        public UnitData GetData() { return mData; }

        public AbilityData GetAbility() { return mAbility; }

        public CharacterSkinData GetSkin() { return mSkin; }

        #endregion

        #region Talent

        /// <summary>
        /// Unknown kinds are ignored. Derived stats are not recalculated here, so ApplyStats must
        /// run after talents are added for them to count.
        /// </summary>
        public void AddTalent(TalentKind talent)
        {
            TalentData data = TalentDataManager.Instance.GetData((uint)talent);
            if (data != null)
                mTalents[talent] = data;
        }

        /// <summary>
        /// Returns the talent's data, or null when the unit lacks it, so callers can test for the
        /// talent and read its values in one step.
        /// </summary>
        public TalentData HasTalent(TalentKind talent)
        {
            TalentData data = null;
            if (mTalents.TryGetValue(talent, out data))
                return data;

            return null;
        }

        #endregion

        #region Badge

        /// <summary>
        /// Expects three badge entries, each with BADGE_MAX_STATS stat entries. Each stat's value
        /// comes from its type and the badge level. A badge ability found in data stores its value
        /// at index 4 plus the badge rank. Badges affect derived stats only after ApplyStats or a
        /// Calc method runs.
        /// </summary>
        public void SetBadges(BadgeStats[] badges)
        {
            for (ushort i = 0; i < 3; ++i)
            {
                mBadges[i] = new BadgeStatsCache();
                for (ushort j = 0; j < Defines.BADGE_MAX_STATS; ++j)
                {
                    mBadges[i].mStat[j] = new BadgeStatEntryCache();
                    // Type 0 marks an empty stat entry. It is skipped, so GetBadgeStat never adds
                    // a value for it.
                    if ((int)badges[i].mStat[j].mType != 0)
                    {
                        mBadges[i].mStat[j].mType = badges[i].mStat[j].mType;
                        mBadges[i].mStat[j].mData = BadgeStatDataManager.Instance.CalcStat((BadgeStat)mBadges[i].mStat[j].mType, badges[i].mLevel);
                    }
                }

                BadgeAbilityData ability = BadgeAbilityDataManager.Instance.GetData(badges[i].mAbility);
                if (ability != null)
                {
                    mBadges[i].mAbility = ability;
                    mBadges[i].mAbilityData = ability.mData[4 + badges[i].mRank];
                }
            }

            // apply badge set
            Dictionary<BadgeSetData, ushort> sets = new Dictionary<BadgeSetData, ushort>();
            // Counts how many of the three badges belong to each set. Badges with an unknown kind
            // or set are not counted.
            for (ushort i = 0; i < 3; ++i)
            {
                BadgeData band = BadgeDataManager.Instance.GetData(badges[i].mKind);
                if (band != null)
                {
                    BadgeSetData set = BadgeSetDataManager.Instance.GetData(band.mSet);
                    if (set != null)
                    {
                        if (!sets.ContainsKey(set))
                            sets[set] = 0;

                        ++sets[set];
                    }
                }
            }

            // pick the first satisfied one
            foreach (KeyValuePair<BadgeSetData, ushort> entry in sets)
            {
                // The first set reaching BADGE_NUM_PER_SET badges wins. If two sets qualify,
                // dictionary enumeration order decides.
                if (entry.Value >= Defines.BADGE_NUM_PER_SET)
                {
                    mBadgeSet = entry.Key;
                    break;
                }
            }
        }

        public float GetBadgeStat(BadgeStat stat)
        {
            // Sums every stat entry of that type across all three badges. For example, two badges
            // each carrying 5 health give 10. The result is 0 when no badge has the stat.
            float value = 0.0f;

            for (ushort i = 0; i < 3; ++i)
            {
                for (ushort j = 0; j < Defines.BADGE_MAX_STATS; ++j)
                {
                    if ((int)mBadges[i].mStat[j].mType == (int)stat)
                        value += mBadges[i].mStat[j].mData;
                }
            }

            return value;
        }

        public KeyValuePair<BadgeAbilityData, float> HasBadgeAbility(BadgeAbilityKind kind)
        {
            // Adds up the ability values of all badges whose ability has this kind and returns the
            // last matching ability with that sum. Key is null and Value is 0 when no badge
            // matches.
            KeyValuePair<BadgeAbilityData, float> value = new KeyValuePair<BadgeAbilityData, float>(null, 0.0f);

            for (ushort i = 0; i < 3; ++i)
            {
                if (mBadges[i].mAbility != null && mBadges[i].mAbility.mKind == (uint)kind)
                    value = new KeyValuePair<BadgeAbilityData, float>(mBadges[i].mAbility, value.Value + mBadges[i].mAbilityData);
            }

            return value;
        }

        public BadgeSetData GetBadgeSet() { return mBadgeSet; }

        #endregion

        #region Skin

        public void AddSkin(SkinStats skin)
        {
            // Appends the skin. Duplicates are kept.
            mSkins.Add(skin);
        }

        public bool IsSkinAvailableForSkinSet(uint skin)
        {
            // True when any equipped skinnable item carries a skin of this kind. The search stops
            // at the first match.
            bool available = false;

            List<ItemSlot> equiped = new List<ItemSlot>();
            mInventory.GetEquipmentSlots().GetSlotsWithItem(ref equiped);
            foreach (ItemSlot slot in equiped)
            {
                if (slot.GetItem() != null)
                {
                    ItemSkinnable item = slot.GetItem() as ItemSkinnable;
                    if (item != null)
                    {
                        SkinData data = item.GetSkinData();
                        if (data != null && data.mKind == skin)
                        {
                            available = true;
                            break;
                        }
                    }
                }
            }

            return available;
        }

        public ushort GetSkinSetAvailableSkins(uint set)
        {
            // Counts equipped skinnable items whose skin belongs to the set. Each item counts
            // once.
            ushort count = 0;

            List<ItemSlot> equiped = new List<ItemSlot>();
            mInventory.GetEquipmentSlots().GetSlotsWithItem(ref equiped);
            foreach (ItemSlot slot in equiped)
            {
                if (slot.GetItem() != null)
                {
                    ItemSkinnable item = slot.GetItem() as ItemSkinnable;
                    if (item != null)
                    {
                        SkinData data = item.GetSkinData();
                        if (data != null && data.mSet == set)
                            ++count;
                    }
                }
            }

            return count;
        }

        #endregion

        #region Team

        public ushort GetTeam() { return mTeam; }

        public void SetTeam(ushort team) { mTeam = team; }

        /// <summary>
        /// Teams alone decide these checks. A unit is friendly to itself but is not its own
        /// teammate, because IsTeammate excludes the same object.
        /// </summary>
        public bool IsHostile(Unit u) { return GetTeam() != u.GetTeam(); }

        public bool IsFriendly(Unit u) { return GetTeam() == u.GetTeam(); }

        public bool IsTeammate(Unit u) { return GetTeam() == u.GetTeam() && this != u; }

        /// <summary>
        /// For creatures the creature's own rules decide, by calling back with this unit.
        /// </summary>
        public bool IsHostile(Creature c) { return c.IsHostile(this); }

        public bool IsFriendly(Creature c) { return c.IsFriendly(this); }

        #endregion

        #region Death

        public DeathState GetDeathState() { return mDeathState; }

        /// <summary>
        /// Resets the state timer on every call, even when the state does not change.
        /// </summary>
        public void SetDeathState(DeathState state) { mDeathState = state; mDeathStateDelta = 0.0f; }

        public float GetDeathStateDelta() { return mDeathStateDelta; }

        public bool IsAlive() { return mDeathState == DeathState.ALIVE; }

        public bool IsDown() { return mDeathState == DeathState.DOWN; }

        public bool IsDead() { return mDeathState == DeathState.DEAD; }

        /// <summary>
        /// Moves to DOWN with health set to the unit's down health pool, which UpdateKnockdown then
        /// drains. Aura types are copied to a list first because RemoveAura deletes from mAuras,
        /// and removing while enumerating the dictionary would throw.
        /// </summary>
        public void Knockdown()
        {
            SetDeathState(DeathState.DOWN);
            mStats.mHealth = mData.mMaxDownHealth;

            List<AuraType> types = new List<AuraType>();
            foreach (KeyValuePair<AuraType, Aura> entry in mAuras)
                types.Add(entry.Value.GetAuraType());

            foreach (AuraType type in types)
                RemoveAura(type);

            if (IsMounted())
                Unmount();

            // Blocking also ends any operation in progress.
            BlockOperator();
        }

        public void Revived()
        {
            // Returns to ALIVE with the revive health from unit data rather than full health. It
            // forgets who caused the knockdown, so a later kill is credited afresh.
            SetDeathState(DeathState.ALIVE);
            mStats.mHealth = mData.mReviveHealth;
            SetKnockdown(null);

            UnblockOperator();
        }

        public void SetDeath()
        {
            // Records survival time at the moment of death; HandleBattlePreEnd does the same for
            // units still standing at the end. Auras are cleared as in Knockdown, and the collider
            // is turned off so physics ignores the body.
            SetDeathState(DeathState.DEAD);
            mCombatant.GetBattleScore().mTimeSurvived = mBattle.GetTime();

            List<AuraType> types = new List<AuraType>();
            foreach (KeyValuePair<AuraType, Aura> entry in mAuras)
                types.Add(entry.Value.GetAuraType());

            foreach (AuraType type in types)
                RemoveAura(type);

            if (IsMounted())
                Unmount();

            EnableCollider(false);

            BlockOperator();
        }

        public void Respawn()
        {
            // Restores full health and shield from the current maxima, then turns physics and the
            // operator back on.
            SetDeathState(DeathState.ALIVE);
            mStats.mHealth = mStats.mMaxHealth;
            mStats.mShield = mStats.mMaxShield;

            EnableCollider(true);

            UnblockOperator();
        }

        public List<Unit> GetDownTeammatesNearby(float range)
        {
            // Finds revive candidates: teammates, never this unit itself, that are DOWN, not
            // already being revived, and within range, inclusive.
            List<Unit> nears = new List<Unit>();

            List<Unit> units = mBattle.GetUnits();
            for (int i = 0; i < units.Count; ++i)
            {
                Unit u = units[i];

                if (u.IsBeingRevived())
                    continue;

                if (!IsTeammate(u))
                    continue;

                if (!u.IsDown())
                    continue;

                float dist = Vector3.Distance(GetPosition(), u.GetPosition());
                if (dist <= range)
                    nears.Add(u);
            }

            return nears;
        }
        //获取面对方向角度最小的敌人
        public Unit Calt_SmalleartAngleEnemy(float range,Vector3 vface)
        {
            // vface is used as a world point, and the aim direction runs from this unit's position
            // toward it. Among living non-teammates within range, the unit whose direction has the
            // largest cosine to the aim wins, but only when that cosine exceeds 0.99, so targets
            // must lie in a narrow cone. smallestangle holds the best cosine so far, and -999 is
            // below any cosine. The result, possibly null, is cached for
            // GetLineSmallestAngleEnemy.
            Unit ret = null;
            float smallestangle = -999f;
            Vector2 vf = MathHelper.Vector3To2(vface);
            List<Unit> units = mBattle.GetUnits();
            for (int i = 0; i < units.Count; ++i)
            {
                Unit u = units[i];
                // Self is skipped by ID. DOWN and DEAD units fail IsAlive.
                if (u.GetID() == this.GetID())
                    continue;

                if (!u.IsAlive())
                    continue;

                if (IsTeammate(u))
                    continue;

                float dist = Vector3.Distance(GetPosition(), u.GetPosition());
                if (dist <= range)
                {
                    Vector2 op = vf - MathHelper.Vector3To2(GetPosition());
                    float cosangle = Vector2.Dot(op.normalized, (MathHelper.Vector3To2(u.GetPosition()) - MathHelper.Vector3To2(GetPosition())).normalized);
                    if (cosangle >  smallestangle && cosangle > 0.99f)
                    {
                        smallestangle = cosangle;
                        ret = u;
                    }
                        
                }
            }
            m_smallestangleenemy=ret;
            return ret;
        }

        public void SetLineSmalleartAngleEnemy(Unit unit)
        {
            m_smallestangleenemy = unit;
        }

        public Unit GetLineSmallestAngleEnemy(){
            return m_smallestangleenemy;
        }

        public Unit GetNearstEnemy(float range)
        {
            Unit ret = null;
            // The search radius starts at range and shrinks to each closer hit, so the nearest
            // living non-teammate wins. Because of <=, a later unit at exactly the same distance
            // replaces an earlier one. Returns null when nobody is within range.
            float mindist = range;

            List<Unit> units = mBattle.GetUnits();
            for (int i = 0; i < units.Count; ++i)
            {
                Unit u = units[i];

                if (u.GetID() == GetID())
                    continue;

                if (!u.IsAlive())
                    continue;

                if (IsTeammate(u))
                    continue;

                float dist = Vector3.Distance(GetPosition(), u.GetPosition());
                if (dist <= mindist)
                {
                    mindist = dist;
                    ret = u;
                }
            }

            return ret;
        }

        public Unit GetKnockdown() { return mKnockdown; }

        public void SetKnockdown(Unit attacker) { mKnockdown = attacker; }

        public Unit GetKiller() { return mKiller; }

        public void SetKiller(Unit attacker) { mKiller = attacker; }

        public Unit CalcKiller(Unit attacker)
        {
            // Decides who is credited with the kill. Without a knockdown attacker, the current
            // attacker, possibly null, is credited. With one, the current attacker wins only if
            // hostile to the knockdown attacker; otherwise, or when the attacker is null, the
            // knockdown attacker keeps the credit. Example: A downs this unit and A's teammate B
            // finishes it; B and A share a team, so A is returned.
            Unit killer = null;

            if (GetKnockdown() != null)
            {
                if (attacker != null)
                {
                    if (attacker.IsHostile(GetKnockdown()))
                        killer = attacker;
                    else
                        killer = GetKnockdown();
                }
                else
                    killer = GetKnockdown();
            }
            else
                killer = attacker;

            return killer;
        }

        #endregion

        #region Revive

        public Unit GetRevive() { return mRevive; }

        /// <summary>
        /// Starts this unit reviving another. Both sides are linked through RevivedBegin, the
        /// operator is blocked for the duration, and the local unit opens the revive bar.
        /// ReviveInterrupt, ReviveCancel and ReviveEnd each unlink both sides, reset the timers and
        /// unblock, but only ReviveEnd restores the target through RevivedEnd. Each of the three
        /// uses mRevived, so call them only while IsReviving.
        /// </summary>
        public void ReviveBegin(Unit revived)
        {
            mRevived = revived;
            mRevivedDelta = 0.0f;

            mRevived.RevivedBegin(this);
            mVisual.HandleReviveBegin();
            BlockOperator();
            if (this == mBattle.GetLocalUnit())
            {
                GUIEntityReviveBar bar = GUISystem.Instance.OpenEntity<GUIEntityReviveBar>();
                if (bar != null)
                    bar.Start(this);
            }
        }

        public void ReviveInterrupt()
        {
            // The target's handler runs before mRevived is cleared, because the call needs that
            // reference.
            mRevived.RevivedInterrupt();
            mRevived = null;
            mRevivedDelta = 0.0f;

            mVisual.HandleReviveInterrupt();
            UnblockOperator();
            if (this == mBattle.GetLocalUnit())
            {
                GUIEntityReviveBar bar = GUISystem.Instance.GetEntity<GUIEntityReviveBar>();
                if (bar != null)
                    bar.Stop();
            }
        }

        public void ReviveCancel()
        {
            mRevived.RevivedCancel();
            mRevived = null;
            mRevivedDelta = 0.0f;

            mVisual.HandleReviveCancel();
            UnblockOperator();
            if (this == mBattle.GetLocalUnit())
            {
                GUIEntityReviveBar bar = GUISystem.Instance.GetEntity<GUIEntityReviveBar>();
                if (bar != null)
                    bar.Stop();
            }
        }

        public void ReviveEnd()
        {
            mRevived.RevivedEnd();
            mRevived = null;
            mRevivedDelta = 0.0f;

            mVisual.HandleReviveEnd();
            UnblockOperator();
            if (this == mBattle.GetLocalUnit())
            {
                GUIEntityReviveBar bar = GUISystem.Instance.GetEntity<GUIEntityReviveBar>();
                if (bar != null)
                    bar.Stop();
            }
        }

        public Unit GetReviving() { return mRevived; }
        public bool IsReviving() { return mRevived != null; }
        public float GetRevivingDelta() { return mRevivedDelta; }

        /// <summary>
        /// Target side of a revive, called from the reviver's ReviveBegin. If the target is the
        /// local unit, it also sees the revive bar.
        /// </summary>
        public void RevivedBegin(Unit revive)
        {
            mRevive = revive;
            mReviveDelta = 0.0f;
            
            if (this == mBattle.GetLocalUnit())
            {
                GUIEntityReviveBar bar = GUISystem.Instance.OpenEntity<GUIEntityReviveBar>();
                if (bar != null)
                    bar.Start(this);
            }
        }

        public void RevivedInterrupt()
        {
            mRevive = null;
            mReviveDelta = 0.0f;

            if (this == mBattle.GetLocalUnit())
            {
                GUIEntityReviveBar bar = GUISystem.Instance.GetEntity<GUIEntityReviveBar>();
                if (bar != null)
                    bar.Stop();
            }
        }

        public void RevivedCancel()
        {
            mRevive = null;
            mReviveDelta = 0.0f;

            if (this == mBattle.GetLocalUnit())
            {
                GUIEntityReviveBar bar = GUISystem.Instance.GetEntity<GUIEntityReviveBar>();
                if (bar != null)
                    bar.Stop();
            }
        }

        public void RevivedEnd()
        {
            // Revived runs before mRevive is cleared, so state, health and operator are restored
            // first and the visual reacts after.
            Revived();
            mVisual.HandleRevived();
            mRevive = null;
            mReviveDelta = 0.0f;

            if (this == mBattle.GetLocalUnit())
            {
                GUIEntityReviveBar bar = GUISystem.Instance.GetEntity<GUIEntityReviveBar>();
                if (bar != null)
                    bar.Stop();
            }
        }

        public Unit GetBeingRevived() { return mRevive; }
        public bool IsBeingRevived() { return mRevive != null; }
        public float GetBeingRevivedDelta() { return mReviveDelta; }

        #endregion

        #region Combat

        public CombatState GetCombatState() { return mCombatState; }

        /// <summary>
        /// Entering COMBAT again resets the timer, so each new hit extends combat.
        /// </summary>
        public void SetCombatState(CombatState state) { mCombatState = state; mCombatStateDelta = 0.0f; }

        public bool IsCombating() { return mCombatState == CombatState.COMBAT; }

        #endregion

        #region Stats

        public UnitStats GetStats() { return mStats; }

        public void ApplyStats()
        {
            // Recomputes every derived stat and pushes the base storage capacity into the
            // inventory. Call it after changing talents, badges or the ability outside the Handle
            // methods.
            CalcMaxHealth();
            CalcMaxShield();
            CalcSpeed();
            CalcMedic();

            mInventory.SetStorageBaseCapacity(GetInventoryStorageBaseCapacity());
        }

        #region Health

        public float GetHealth() { return mStats.mHealth; }

        public void SetHealth(float health) { mStats.mHealth = health; }

        public float GetMaxHealth() { return mStats.mMaxHealth; }

        public float GetMaxDownHealth() { return mData.mMaxDownHealth; }

        public void CalcMaxHealth()
        {
            // New maximum = base × (1 + TK_1 talent value) + badge health + health from each
            // equipped item's skin. A living unit at full health stays full; otherwise its health
            // is clamped to the new maximum. Example: base 100, talent 0.1 and badges 5 give 115.
            // A unit at 100 of an old 100 rises to 115, while one at 60 stays at 60. DOWN and DEAD
            // units keep their health.
            float max = mStats.mMaxHealth;

            float result = 0.0f;

            TalentData talent1 = HasTalent(TalentKind.TK_1);
            if (talent1 != null)
                result += talent1.mData[0];

            float value = 0.0f;

            value = GetBadgeStat(BadgeStat.BS_HEALTH);

            List<ItemSlot> equiped = new List<ItemSlot>();
            mInventory.GetEquipmentSlots().GetSlotsWithItem(ref equiped);
            foreach (ItemSlot slot in equiped)
            {
                if (slot.GetItem() != null)
                {
                    ItemSkinnable item = slot.GetItem() as ItemSkinnable;
                    value += item.GetSkinAttribute(SkinAttribute.SA_HEALTH);
                }
            }

            mStats.mMaxHealth = mData.mMaxHealth * (1.0f + result);
            mStats.mMaxHealth += value;

            if (IsAlive())
            {
                if (Mathf.Approximately(mStats.mHealth, max))
                    mStats.mHealth = mStats.mMaxHealth;
                else
                    mStats.mHealth = Mathf.Min(mStats.mHealth, mStats.mMaxHealth);
            }
        }

        #endregion

        #region Shield

        public float GetShield() { return mStats.mShield; }

        public float GetMaxShield() { return mStats.mMaxShield; }

        public void CalcMaxShield()
        {
            // Only the AK_1 ability grants a shield, with its first data value as the maximum. Any
            // other ability sets the maximum to 0. For living units the current shield follows the
            // same rule as health: full stays full, otherwise it is clamped.
            float max = mStats.mMaxShield;

            mStats.mMaxShield = 0;

            if (mAbility.mKind == (uint)AbilityKind.AK_1)
                mStats.mMaxShield = mAbility.mData[0];

            if (IsAlive())
            {
                if (Mathf.Approximately(mStats.mShield, max))
                    mStats.mShield = mStats.mMaxShield;
                else
                    mStats.mShield = Mathf.Min(mStats.mShield, mStats.mMaxShield);
            }
        }

        #endregion

        #region Speed

        public float GetSpeed()
        {
            // While DOWN, speed is the down speed, raised by the first value of a BSK_7 badge set.
            // Otherwise it is mStats.mSpeed plus base speed times the second value of a BSK_6 set,
            // which applies only while health is below the set's first value times max health.
            // Example: speed 5, base 5, and BSK_6 values 0.3 and 0.2 at 20 of 100 health give 5 +
            // 1 = 6. The result is then scaled by 1.5.
            float speed = 0.0f;

            if (IsDown())
            {
                float bs = 0.0f;
                if (mBadgeSet != null && (int)mBadgeSet.mKind == (int)BadgeSetKind.BSK_7)
                    bs += mBadgeSet.mData[0];

                speed = mData.mDownSpeed * (1.0f + bs);
            }
            else
            {
                float bs = 0.0f;
                if (mBadgeSet != null && (int)mBadgeSet.mKind == (int)BadgeSetKind.BSK_6 && mStats.mHealth < mStats.mMaxHealth * mBadgeSet.mData[0])
                    bs += mBadgeSet.mData[1];

                speed = mStats.mSpeed + mData.mSpeed * bs;
            }

            return speed * 1.5f;
        }

        public void CalcSpeed()
        {
            // mSpeed = base × (1 + TK_6 talent + stats modifier) + badge speed. Example: base 5,
            // talent 0.1, modifier 0.1 and badges 0.5 give 6.5. Call it again after the modifier
            // changes, because GetSpeed reads the stored value.
            float result = 0.0f;

            TalentData talent6 = HasTalent(TalentKind.TK_6);
            if (talent6 != null)
                result += talent6.mData[0];

            result += mStatsModifier.mSpeed;

            float value = 0.0f;

            value += GetBadgeStat(BadgeStat.BS_SPEED);

            mStats.mSpeed = mData.mSpeed * (1.0f + result) + value;
        }

        #endregion

        /// <summary>
        /// 计算治疗属性
        /// </summary>
        public void CalcMedic()
        {
            // All three stats start at zero, so repeated calls do not accumulate. Contributions
            // come from the ability and from skin-set effects, each combined through
            // Utility.StatAddExclusively.
            mStats.mRevive = 0.0f;
            mStats.mRevived = 0.0f;
            mStats.mMedic = 0.0f;

            // ability
            if (mAbility.mKind == (uint)AbilityKind.AK_5)
            {
                Utility.StatAddExclusively(ref mStats.mRevive, mAbility.mData[0]);
                Utility.StatAddExclusively(ref mStats.mRevived, mAbility.mData[1]);
            }

            if (mAbility.mKind == (uint)AbilityKind.AK_6)
                Utility.StatAddExclusively(ref mStats.mMedic, mAbility.mData[0]);

            // skin
            Dictionary<SkinSetData, ushort> sets = new Dictionary<SkinSetData, ushort>();

            // Counts equipped skinnable items per skin set. Items with no skin, or with an unknown
            // set, are skipped.
            List<ItemSlot> equiped = new List<ItemSlot>();
            mInventory.GetEquipmentSlots().GetSlotsWithItem(ref equiped);
            foreach (ItemSlot slot in equiped)
            {
                if (slot.GetItem() != null)
                {
                    ItemSkinnable item = slot.GetItem() as ItemSkinnable;
                    if (item != null)
                    {
                        SkinData data = item.GetSkinData();
                        if (data != null)
                        {
                            SkinSetData set = SkinSetDataManager.Instance.GetData(data.mSet);
                            if (set != null)
                            {
                                if (!sets.ContainsKey(set))
                                    sets[set] = 0;

                                ++sets[set];
                            }
                        }
                    }
                }
            }

            // Every effect of a set whose mCount threshold is reached applies. Effect type 1 feeds
            // mRevive, 2 feeds mRevived and 3 feeds mMedic; other types are ignored. Example:
            // three items of one set meet effects needing 2 and 3 items, but not one needing 4.
            foreach (KeyValuePair<SkinSetData, ushort> entry1 in sets)
            {
                foreach (SkinSetEffectData entry2 in entry1.Key.mEffects)
                {
                    if (entry1.Value >= entry2.mCount)
                    {
                        if (entry2.mType == 1)
                            Utility.StatAddExclusively(ref mStats.mRevive, entry2.mData[0]);
                        else if (entry2.mType == 2)
                            Utility.StatAddExclusively(ref mStats.mRevived, entry2.mData[0]);
                        else if (entry2.mType == 3)
                            Utility.StatAddExclusively(ref mStats.mMedic, entry2.mData[0]);
                    }
                }
            }
        }

        #endregion

        #region Ability

        /// <summary>
        /// 获取投掷物的持续时间增益
        /// </summary>
        /// <returns></returns>
        public float GetThrowableDurationBonus()
        {
            // Returns the sum of all BAK_13 badge ability values, or 0 when no badge has that
            // ability.
            float value = 0.0f;

            var ret = HasBadgeAbility(BadgeAbilityKind.BAK_13);
            if(ret.Key != null)
            {
                value = ret.Value;
            }

           
            return value;
        }

        #endregion

        #region Sight

        public float GetSight()
        {
            // Computed on each call rather than stored: base sight × (1 + TK_4 talent value) +
            // badge sight. Example: 20 × 1.25 + 2 = 27.
            float result = 0.0f;

            TalentData talent4 = HasTalent(TalentKind.TK_4);
            if (talent4 != null)
                result += talent4.mData[0];

            float value = 0.0f;

            value += GetBadgeStat(BadgeStat.BS_SIGHT);

            return mData.mSight * (1.0f + result) + value;
        }

        #endregion

        #region Inventory

        public ushort GetInventoryStorageBaseCapacity()
        {
            // Base storage capacity from unit data plus the TK_5 talent's first value, truncated
            // to a whole number.
            ushort capacity = mData.mInventoryCapacity;

            TalentData talent5 = HasTalent(TalentKind.TK_5);
            if (talent5 != null)
                capacity += (ushort)talent5.mData[0];

            return capacity;
        }

        #endregion

        #region Damage

        public bool TakeDamage(float damage, float damageReduction, bool lockDeathState)
        {
            // Damage is ignored before the battle is RUNNING. A positive damageReduction is split
            // evenly over the unbroken armor pieces, and a piece that breaks is removed from the
            // battle and from its slot. Damage then drains the shield first and spills into
            // health, clamped at 0. Unless lockDeathState is set, reaching 0 health changes the
            // death state, and the method returns true only when that state changed.
            if ((int)mBattle.GetState() < (int)Battle.State.RUNNING)
                return false;

            if (damageReduction > 0.0f)
            {
                // Example: a reduction of 30 with two unbroken armor pieces costs each piece 15
                // durability. With no unbroken armor, no durability is taken.
                ushort count = 0;
                for (EquipmentSlot i = EquipmentSlot.ES_BEGIN; i <= EquipmentSlot.ES_END; ++i)
                {
                    ItemArmor armor = mInventory.GetEquipmentSlot((ushort)i).GetItem() as ItemArmor;
                    if (armor != null && !armor.IsBroken())
                        ++count;
                }

                if (count > 0)
                {
                    float value = damageReduction / count;
                    for (EquipmentSlot i = EquipmentSlot.ES_BEGIN; i <= EquipmentSlot.ES_END; ++i)
                    {
                        ItemSlot slot = mInventory.GetEquipmentSlot((ushort)i);
                        ItemArmor armor = slot.GetItem() as ItemArmor;
                        if (armor != null && !armor.IsBroken())
                        {
                            armor.TakeDamage(value);
                            if (armor.IsBroken())
                            {
                                mBattle.RemoveItem(armor.GetID());
                                slot.SetItem(null);
                            }
                        }
                    }

                    // Broken armor changes equipment, which recomputes max health, medic stats and
                    // storage capacity.
                    HandleEquipmentsChanged();
                }
            }

            // Example: shield 20 and damage 50 leave shield at -30, so health loses 30 and shield
            // becomes 0. Damage 10 leaves shield at 10 and health untouched.
            mStats.mShield -= damage;
            if (mStats.mShield < 0.0f)
            {
                mStats.mHealth += mStats.mShield;
                mStats.mHealth = Mathf.Max(0.0f, mStats.mHealth);
                mStats.mShield = 0.0f;
            }

            HandleShieldChanged();

            // With lockDeathState the method always returns false, even at 0 health.
            if (!lockDeathState)
            {
                if (mStats.mHealth <= 0.0f)
                {
                    DeathState prev = mDeathState;
                    switch(prev)
                    {
                        case DeathState.ALIVE:
                            // A living unit is knocked down only when knockdown is enabled and
                            // GetTeamAlives reports more than one for its team; otherwise it dies
                            // outright. A DOWN unit reaching 0 health dies.
                            if (mBattle.IsKnockdownEnabled())
                            {
                                ushort alives = mBattle.GetTeamAlives(GetTeam());
                                if (alives > 1)
                                {
                                    Knockdown();
                                    mVisual.HandleDown();
                                }
                                else
                                {
                                    SetDeath();
                                    mVisual.HandleDeath();
                                }
                            }
                            else
                            {
                                SetDeath();
                                mVisual.HandleDeath();
                            }
                            break;
                        case DeathState.DOWN:
                            {
                                SetDeath();
                                mVisual.HandleDeath();
                            }
                            break;
                    }

                    return prev != mDeathState;
                }
            }

            return false;
        }

        public void Heal(float health)
        {
            // Adds health, capped at the current maximum. The death state is not checked.
            mStats.mHealth = Mathf.Min(mStats.mMaxHealth, mStats.mHealth + health);
        }

        public void RecoverShield(float shield)
        {
            // Caps at the maximum shield and refreshes the shield display.
            mStats.mShield = Mathf.Min(mStats.mMaxShield, mStats.mShield + shield);
            HandleShieldChanged();
        }

        #endregion

        #region StatsModifier

        public UnitStatsModifier GetStatsModifier() { return mStatsModifier; }

        #endregion

        #region Aura

        public Dictionary<AuraType, Aura> GetAuras() { return mAuras; }

        public Aura GetAura(AuraType type)
        {
            if (mAuras.ContainsKey(type))
                return mAuras[type];

            return null;
        }

        public bool HasAura(AuraType type) { return mAuras.ContainsKey(type); }

        public void InsertAura(Aura aura)
        {
            // Replaces any aura of the same type. If the old and new misc values differ, the old
            // modifier is removed and the new one applied. If they match, the old modifier stays
            // and the new aura takes over without reapplying. Either way the modifier is counted
            // once.
            if (mAuras.ContainsKey(aura.GetAuraType()))
            {
                if (!Mathf.Approximately(mAuras[aura.GetAuraType()].GetMisc(), aura.GetMisc()))
                {
                    mAuras[aura.GetAuraType()].ApplyModifier(this, false);
                    aura.ApplyModifier(this, true);
                }
            }
            else
                aura.ApplyModifier(this, true);

            mAuras[aura.GetAuraType()] = aura;

            mVisual.HandleInsertAura(aura);
        }

        public void StackAura(Aura aura)
        {
            // Adds the existing aura's misc to the new one before inserting. Example: existing 2
            // and new 3 insert 5, and since 5 differs from 2 the modifier is swapped.
            Aura existing = GetAura(aura.GetAuraType());
            if (existing != null)
            {
                float value = existing.GetMisc() + aura.GetMisc();
                aura.SetMisc(value);
            }

            InsertAura(aura);
        }

        public void StackAura(Aura aura, float limit)
        {
            // Moves the stored misc toward limit by the new aura's step size, so repeated stacks
            // stop at the limit. Example: step 2 and limit 6 give 0, 2, 4, 6, 6. A negative limit
            // stacks downward by the same step.
            float value = 0.0f;
            Aura existing = GetAura(aura.GetAuraType());
            if (existing != null)
                value = existing.GetMisc();

            value = Mathf.MoveTowards(value, limit, Mathf.Abs(aura.GetMisc()));
            aura.SetMisc(value);
            InsertAura(aura);
        }

        public void RemoveAura(AuraType type)
        {
            // Unknown types are ignored. The modifier is removed before the aura leaves the
            // dictionary.
            if (mAuras.ContainsKey(type))
            {
                mAuras[type].ApplyModifier(this, false);
                mAuras.Remove(type);

                mVisual.HandleRemoveAura(type);
            }
        }

        public void RemoveAuras(List<AuraType> types)
        {
            foreach (AuraType type in types)
                RemoveAura(type);
        }

        #endregion

        #region Position

        /// <summary>
        /// 获取玩家位置
        /// </summary>
        /// <returns></returns>
        public Vector3 GetPosition() { return mPosition; }

        public void SetPosition(Vector3 pos, bool teleport)
        {
            // The distance is measured before the update, so HandleMoved learns how far the unit
            // moved. This also works before Load, when there is no GameObject to move.
            float dist = Vector3.Distance(mPosition, pos);

            mPosition = pos;

            if (mGameObject != null)
                mGameObject.transform.position = pos;

            HandleMoved(dist, teleport);
        }

        #endregion

        #region Rotation

        public Quaternion GetRotation() { return mRotation; }

        public void SetRotation(Quaternion rot)
        {
            // Only a real change of angle notifies listeners. Setting the same rotation again
            // stays silent.
            bool changed = !Mathf.Approximately(Quaternion.Angle(mRotation, rot), 0.0f);

            mRotation = rot;

            if (mGameObject != null)
                mGameObject.transform.rotation = rot;

            if (changed)
                HandleTurned();
        }

        public Vector3 GetFirePosition()
        {
            // The fire point is the fire height above the position, rotated by mRotation. With the
            // pure yaw that SetFaceDirection produces, the offset stays vertical.
            return mPosition + mRotation * new Vector3(0.0f, mData.mFireHeight, 0.0f);
        }

        #endregion

        #region Dummy

        public void ShowDummy(bool show)
        {
            // Adds or removes a capsule model matching the collider; without a loaded GameObject
            // it does nothing. The scale factors assume the model has radius 0.5 and height 2. For
            // radius 0.5 and length 1, the scale is 1 wide and 1 tall with the center at height 1.
            if (mGameObject != null)
            {
                if (show)
                {
                    if (mDummy == null)
                    {
                        mDummy = (GameObject)GameObject.Instantiate(Resources.Load<GameObject>("Model/Dummy/Capsule"));
                        mDummy.transform.SetParent(mGameObject.transform, false);
                        mDummy.transform.localScale = new Vector3(mData.mRadius / 0.5f, (mData.mRadius * 2.0f + mData.mLength) / 2, mData.mRadius / 0.5f);
                        mDummy.transform.localPosition = new Vector3(0.0f, (mData.mRadius * 2.0f + mData.mLength) * 0.5f, 0.0f);
                    }
                }
                else
                {
                    if (mDummy != null)
                    {
                        GameObject.Destroy(mDummy);
                        mDummy = null;
                    }
                }
            }
        }

        #endregion

        #region Collider

        public CapsuleCollider GetCollider() { return mCollider; }

        public void EnableCollider(bool enable)
        {
            // Turning physics off also makes the rigidbody kinematic, so forces stop moving it.
            // Skipped before Load.
            if (mGameObject != null)
            {
                mCollider.enabled = enable;
                mRigidbody.isKinematic = !enable;
            }
        }

        #endregion

        public void ApplyImpulse(Vector3 impulse)
        {
            // Shifts the position at once by the vector, not through physics. Unlike
            // ApplyExtraImpulse it has no duration.
            SetPosition(mPosition + impulse, false);
        }

        public void ApplyExtraImpulse(Vector3 impulse, float duration)
        {
            // Replaces any impulse in progress. The vector is a velocity that UpdateMove applies
            // every frame for duration seconds.
            mExtraImpulseApplying = true;
            mExtraImpulseDelta = duration;
            mExtraImpulse = impulse;
        }

        public SyncMode GetSyncMode() { return mSyncMode; }

        public void SetSyncMode(SyncMode mode) { mSyncMode = mode; }

        public float GetFaceDirection() { return mFaceDirection; }

        public void SetFaceDirection(float angle)
        {
            // The angle is in degrees about the world up axis; 0 faces +Z.
            mFaceDirection = angle;
            SetRotation(Quaternion.AngleAxis(mFaceDirection, Vector3.up));
        }

        public void SetFace2Unit(Unit unit)
        {
            // Faces the other unit by measuring the angle from +Z to the direction toward it,
            // about the up axis.
            Vector3 dist = unit.GetPosition() - GetPosition();
            float angle = MathHelper.AngleAroundAxis(Vector3.forward, dist, Vector3.up);
            SetFaceDirection(angle);
        }

        public void SetFace2Unit(Creature unit)
        {
            Vector3 dist = unit.GetPosition() - GetPosition();
            float angle = MathHelper.AngleAroundAxis(Vector3.forward, dist, Vector3.up);
            SetFaceDirection(angle);
        }

        public float GetAimDistance() { return mAimDistance; }

        public void SetAimDistance(float dist) { mAimDistance = dist; }

        public bool IsMoving() { return mMoving; }

        public float GetMoveDirection() { return mMoveDirection; }

        public void Move(float angle)
        {
            // Only records intent. UpdateMove turns mMoving and mMoveDirection into velocity each
            // frame.
            mMoving = true;
            mMoveDirection = angle;

            mVisual.HandleMove();
        }

        public void StopMove()
        {
            mMoving = false;

            mVisual.HandleStopMove();
        }

        #region Visible

        public bool IsVisible() { return mVisible; }

        /// <summary>
        /// A mounted unit counts as hidden in the hierarchy even when its own flag says visible.
        /// </summary>
        public bool IsHierarchyVisible() { return IsVisible() && !IsMounted(); }

        public void SetVisible(bool visible)
        {
            // The visual is notified only on an actual change.
            if (mVisible != visible)
            {
                mVisible = visible;
                mVisual.HandleVisibilityChanged();
            }
        }

        #endregion

        #region Shelter

        public HashSet<Shelter> GetShelters() { return mShelters; }

        public bool UnderSameShelters(HashSet<Shelter> shelters)
        {
            // True when every shelter in the given set also covers this unit. An empty set returns
            // true, and extra shelters on this unit do not matter.
            bool same = true;
            foreach (Shelter shelter in shelters)
            {
                if (!mShelters.Contains(shelter))
                {
                    same = false;
                    break;
                }
            }

            return same;
        }

        #endregion

        #region Screen

        public bool UnderScreens() { return mScreens.Count > 0; }

        /// <summary>
        /// Stores the caller's set object itself, so later changes to that set show here.
        /// </summary>
        public void SetScreens(HashSet<SmokeGrenade> screens) { mScreens = screens; }

        #endregion
        /// <summary>
        /// 获取附近的地上的武器
        /// </summary>
        /// <param name="range"></param>
        /// <returns></returns>
        public List<Loot> GetLootsNearby(float range)
        {
            List<Loot> nears = new List<Loot>();

            List<Loot> loots = mBattle.GetLoots();
            for (int i = 0; i < loots.Count; ++i)
            {
                Loot l = loots[i];

                // Hidden loot is skipped. The range is inclusive.
                if (!l.IsVisible())
                    continue;

                float dist = Vector3.Distance(GetPosition(), l.GetPosition());
                if (dist <= range)
                    nears.Add(l);
            }

            return nears;
        }

        #region Inventory

        public Inventory GetInventory() { return mInventory; }

        public bool CalcStorageCapacity()
        {
            // Rebuilds the extra capacity from scratch. It adds the character skin stat, the
            // capacity skin attributes of guns and melee weapons in weapon slots, and each
            // equipped item's own capacity plus skin capacity. The reset to 0 keeps repeated calls
            // from piling up. Returns whether the total capacity differs from before, which
            // callers forward to the inventory GUI.
            ushort previous = mInventory.GetStorageCapacity();

            mInventory.SetStorageExtraCapacity(0.0f);

            mInventory.SetStorageExtraCapacity(mInventory.GetStorageExtraCapacity() + Utility.GetCharacterSkinStat(mSkin, ItemStat.IS_CAPACITY));

            List<ItemSlot> items = new List<ItemSlot>();
            mInventory.GetWeaponSlots().GetSlotsWithItem(ref items);
            foreach (ItemSlot slot in items)
            {
                if (slot.GetItem() != null)
                {
                    ItemGun gun = slot.GetItem() as ItemGun;
                    if (gun != null)
                        mInventory.SetStorageExtraCapacity(mInventory.GetStorageExtraCapacity() + gun.GetSkinAttribute(SkinAttribute.SA_CAPACITY));

                    ItemMelee melee = slot.GetItem() as ItemMelee;
                    if (melee != null)
                        mInventory.SetStorageExtraCapacity(mInventory.GetStorageExtraCapacity() + melee.GetSkinAttribute(SkinAttribute.SA_CAPACITY));
                }
            }

            items.Clear();
            mInventory.GetEquipmentSlots().GetSlotsWithItem(ref items);
            foreach (ItemSlot slot in items)
            {
                if (slot.GetItem() != null)
                {
                    ItemEquipment equipment = slot.GetItem() as ItemEquipment;
                    if (equipment != null)
                    {
                        mInventory.SetStorageExtraCapacity(mInventory.GetStorageExtraCapacity() + equipment.GetSkinAttribute(SkinAttribute.SA_CAPACITY));
                        mInventory.SetStorageExtraCapacity(mInventory.GetStorageExtraCapacity() + equipment.GetCapacity());
                    }
                }
            }

            return mInventory.GetStorageCapacity() != previous;
        }

        public void ClearItems(InventorySlotFlags mask)
        {
            // Removes the items in the slot groups selected by mask from the battle and empties
            // their slots; a gun's attachments go with it. Equipment splits at ES_VISUAL_BEGIN:
            // lower positions are functional, higher ones are appearance. The matching change
            // handlers then run.
            if ((mask & InventorySlotFlags.ISF_STORAGE) != 0)
            {
                List<ItemSlot> items = new List<ItemSlot>();
                mInventory.GetStorageSlots().GetSlotsWithItem(ref items);
                foreach (ItemSlot slot in items)
                {
                    mBattle.RemoveItem(slot.GetItem().GetID());
                    slot.SetItem(null);
                }
            }

            if ((mask & InventorySlotFlags.ISF_WEAPON) != 0)
            {
                List<ItemSlot> items = new List<ItemSlot>();
                mInventory.GetWeaponSlots().GetSlotsWithItem(ref items);
                foreach (ItemSlot slot in items)
                {
                    if (slot.GetItem() != null)
                    {
                        ItemGun gun = slot.GetItem() as ItemGun;
                        if (gun != null)
                        {
                            List<ItemSlot> attachments = new List<ItemSlot>();
                            gun.GetAttachmentSlots().GetSlotsWithItem(ref attachments);
                            foreach (ItemSlot attachment in attachments)
                            {
                                mBattle.RemoveItem(attachment.GetItem().GetID());
                                attachment.SetItem(null);
                            }
                        }

                        mBattle.RemoveItem(slot.GetItem().GetID());
                        slot.SetItem(null);
                    }
                }
            }

            if ((mask & (InventorySlotFlags.ISF_EQUIPMENT | InventorySlotFlags.ISF_EQUIPMENT_APPEARANCE)) != 0)
            {
                List<ItemSlot> items = new List<ItemSlot>();
                mInventory.GetEquipmentSlots().GetSlotsWithItem(ref items);

                if ((mask & InventorySlotFlags.ISF_EQUIPMENT) != 0)
                {
                    List<ItemSlot> functionals = new List<ItemSlot>();
                    foreach (ItemSlot slot in items)
                    {
                        if (slot.GetPosition() < (int)EquipmentSlot.ES_VISUAL_BEGIN)
                            functionals.Add(slot);
                    }

                    foreach (ItemSlot slot in functionals)
                    {
                        mBattle.RemoveItem(slot.GetItem().GetID());
                        slot.SetItem(null);
                    }
                }

                if ((mask & InventorySlotFlags.ISF_EQUIPMENT_APPEARANCE) != 0)
                {
                    List<ItemSlot> appearances = new List<ItemSlot>();
                    foreach (ItemSlot slot in items)
                    {
                        if (slot.GetPosition() >= (int)EquipmentSlot.ES_VISUAL_BEGIN)
                            appearances.Add(slot);
                    }

                    foreach (ItemSlot slot in appearances)
                    {
                        mBattle.RemoveItem(slot.GetItem().GetID());
                        slot.SetItem(null);
                    }
                }
            }

            MarkItemsDirty(mask);

            // If a weapon was held, a fresh pick is made, because the held item may have just been
            // removed.
            if (mWeapon != null)
                SwitchWeapon(true, Defines.INVALID_ID);
        }

        public void MarkItemsDirty(InventorySlotFlags mask)
        {
            // Runs the handler for each flag set in mask. With both equipment flags set,
            // HandleEquipmentsChanged still runs once.
            if ((mask & InventorySlotFlags.ISF_STORAGE) != 0)
                HandleStorageChanged();

            if ((mask & (InventorySlotFlags.ISF_EQUIPMENT | InventorySlotFlags.ISF_EQUIPMENT_APPEARANCE)) != 0)
                HandleEquipmentsChanged();

            if ((mask & InventorySlotFlags.ISF_WEAPON) != 0)
                HandleWeaponsChanged();
        }

        public ItemEquipment GetEquippedBackpack()
        {
            // Null when no equipment slot holds a backpack-type item, or when the item there is
            // not ItemEquipment.
            ItemEquipment backpack = null;

            ItemSlot slot = mInventory.GetEquipmentSlotByItemType(EquipmentType.ET_BACKPACK);
            if (slot != null)
                backpack = slot.GetItem() as ItemEquipment;

            return backpack;
        }

        public bool AutoPickSlotForItem(Item item, ref ItemSlotType type, ref ushort pos)
        {
            // Picks a slot for automatic pickup without displacing anything better. Weapons take
            // the first empty suitable weapon slot. Vests, armor and helmets take their slot when
            // it is empty or holds an item with a lower first stat value. Consumables need a
            // storage used fraction below 0.99 and a storage slot. Ammunition and attachments need
            // a storage slot and a carried gun that uses the ammo, or that accepts the attachment
            // and lacks that attachment subtype. When nothing fits, it returns false and leaves
            // type and pos unchanged.
            if (Utility.IsEquippableWeapon(item.GetItemType()))
            {
                bool found = false;

                List<WeaponSlot> suitables = new List<WeaponSlot>();
                for (WeaponSlot i = WeaponSlot.WS_BEGIN; i <= WeaponSlot.WS_END; ++i)
                {
                    if (Utility.IsSuitable(item.GetItemType(), item.GetSubType(), i))
                        suitables.Add(i);
                }

                foreach (WeaponSlot i in suitables)
                {
                    ItemSlot slot = mInventory.GetWeaponSlot((ushort)i);
                    if (slot.GetItem() == null)
                    {
                        pos = slot.GetPosition();
                        found = true;
                        break;
                    }
                }

                if (found)
                    type = ItemSlotType.IST_WEAPON;

                return found;
            }
            else if (item.GetItemType() == ItemType.IT_EQUIPMENT)
            {
                for (EquipmentSlot i = EquipmentSlot.ES_BEGIN; i <= EquipmentSlot.ES_END; ++i)
                {
                    EquipmentType typ = (EquipmentType)item.GetSubType();
                    // Equipment types other than vest, bulletproof and helmet match no slot here.
                    if ((typ == EquipmentType.ET_VEST && i == EquipmentSlot.ES_VEST)
                        || (typ == EquipmentType.ET_BULLETPROOF && i == EquipmentSlot.ES_DEFENSE)
                        || (typ == EquipmentType.ET_HELMET && i == EquipmentSlot.ES_HELMET))
                    {
                        ItemEquipment newEq = (ItemEquipment)item;
                        ItemEquipment existsEq = (ItemEquipment)mInventory.GetEquipmentSlot((ushort)i).GetItem();
                        
                        if(existsEq != null)
                        {
                            if (existsEq.GetData().mStats[0].mValue < newEq.GetData().mStats[0].mValue)
                            {
                                type = ItemSlotType.IST_EQUIPMENT;
                                pos = (ushort)i;
                                return true;
                            }
                        }
                        else
                        {
                            type = ItemSlotType.IST_EQUIPMENT;
                            pos = (ushort)i;
                            return true;
                        }
                    }
                }
            }
            else if (item.GetItemType() == ItemType.IT_CONSUMABLE)
            {
                if (mInventory.GetStoregeUsedPercent() < 0.99f)
                {
                    ItemSlot slot = mInventory.GetStorageSlotForItem(item.GetItemType(), item.GetKind());
                    if (slot != null)
                    {
                        type = ItemSlotType.IST_STORAGE;
                        pos = slot.GetPosition();
                        return true;
                    }
                }
            }
            else if (item.GetItemType() == ItemType.IT_AMMUNITION)
            {
                ItemSlot slot = mInventory.GetStorageSlotForItem(item.GetItemType(), item.GetKind());
                ItemSlotManager sm = mInventory.GetWeaponSlots();
                List<Item> items = new List<Item>();
                sm.GetItems(items);
                if (slot != null)
                {
                    for (int i = 0; i < items.Count; i++)
                    {
                        ItemGun gun = items[i] as ItemGun;
                        if (gun != null && gun.GetData().mAmmunition == item.GetKind())
                        {
                            type = ItemSlotType.IST_STORAGE;
                            pos = slot.GetPosition();
                            return true;
                        }
                    }
                }
            }
            else if (item.GetItemType() == ItemType.IT_ATTACHMENT)
            {
                ItemSlot destSlot = mInventory.GetStorageSlotForItem(item.GetItemType(), item.GetKind());
                ItemAttachment desAttachment = (ItemAttachment)item;
                ItemSlotManager sm = mInventory.GetWeaponSlots();
                List<Item> items = new List<Item>();
                sm.GetItems(items);
                if (destSlot != null && desAttachment != null)
                {
                    for (int i = 0; i < items.Count; i++)
                    {
                        ItemGun gun = items[i] as ItemGun;
                        for (int k = 0; k < desAttachment.GetData().mCompatibles.Length; k++)
                        {
                            if (gun != null && desAttachment.GetData().mCompatibles[k] == gun.GetKind()
                                && !gun.HasAttachMentType(desAttachment.GetData().mSubType))
                            {
                                type = ItemSlotType.IST_STORAGE;
                                pos = destSlot.GetPosition();
                                return true;
                            }
                        }
                    }
                }
            }

            return false;
        }

        public bool TryAutoPickItem(Item item, ref ItemSlotType type, ref ushort destHostPos, ref ushort pos)
        {
            // Routes by item type to a helper that sets the destination slot and says whether the
            // pickup is wanted. type and destHostPos are set before the helper runs, so they hold
            // values even when it returns false. Attachments set them inside their helper because
            // they may go onto a gun. Null items and other types return false.
            if (item == null)
            {
                return false;
            }

            ItemType itemType = item.GetItemType();
            if (Utility.IsEquippableWeapon(itemType))
            {
                type = ItemSlotType.IST_WEAPON;
                destHostPos = 0;
                return TryAutoPickWeapon(item, ref pos);
            }
            else if (itemType == ItemType.IT_EQUIPMENT)
            {
                type = ItemSlotType.IST_EQUIPMENT;
                destHostPos = 0;
                return TryAutoPickEquipment(item as ItemEquipment, ref pos);
            }
            else if (itemType == ItemType.IT_CONSUMABLE)
            {
                type = ItemSlotType.IST_STORAGE;
                destHostPos = 0;
                return TryAutoPickConsumable(item as ItemConsumable, ref pos);
            }
            else if (itemType == ItemType.IT_AMMUNITION)
            {
                type = ItemSlotType.IST_STORAGE;
                destHostPos = 0;
                return TryAutoPickAmmo(item as ItemAmmunition, ref pos);
            }
            else if (itemType == ItemType.IT_ATTACHMENT)
            {
                return TryAutoPickAttachment(item as ItemAttachment, ref type, ref destHostPos, ref pos);
            }

            return false;
        }

        protected bool TryAutoPickWeapon(Item weapon, ref ushort position)
        { 
            // Only an empty suitable weapon slot qualifies. The first one in slot order wins.
            List<WeaponSlot> suitables = new List<WeaponSlot>();
            for (WeaponSlot i = WeaponSlot.WS_BEGIN; i <= WeaponSlot.WS_END; ++i)
            {
                if (Utility.IsSuitable(weapon.GetItemType(), weapon.GetSubType(), i))
                {
                    suitables.Add(i);
                }
            }

            foreach (WeaponSlot i in suitables)
            {
                ItemSlot slot = mInventory.GetWeaponSlot((ushort)i);
                if (slot.GetItem() == null)
                {
                    position = slot.GetPosition();
                    return true;
                }
            }

            return false;
        }
        /// <summary>
        /// 是否自动捡起装备:
        /// 无装备时自动捡起装备
        /// 身上的装备等级低时自动捡起旧装兵、高等级装备
        /// 身上装备等级相同、新旧相同时则不自动捡起
        /// </summary>
        /// <param name="equipment"></param>
        /// <param name="position"></param>
        /// <returns></returns>
        protected bool TryAutoPickEquipment(ItemEquipment equipment, ref ushort position)
        {
            // Only vest, bulletproof and helmet types have a target slot. Other equipment is not
            // auto-picked.
            EquipmentType equType = (EquipmentType)equipment.GetSubType();
            if (equType == EquipmentType.ET_VEST)
            {
                position = (ushort)EquipmentSlot.ES_VEST;
            }
            else if (equType == EquipmentType.ET_BULLETPROOF)
            {
                position = (ushort)EquipmentSlot.ES_DEFENSE;
            }
            else if (equType == EquipmentType.ET_HELMET)
            {
                position = (ushort)EquipmentSlot.ES_HELMET;
            }
            else
            {
                return false;
            }

            ItemEquipment existEqu = mInventory.GetEquipmentSlot(position).GetItem() as ItemEquipment;
            // 无装备时默认拾取
            if (existEqu == null)
                return true;

            // Compares first stat values. Armor upgrades on a higher value, or on an equal value
            // with more durability. Other equipment upgrades only on a strictly higher value.
            // Example: two armor pieces at 2 with durability 40 and 80; when the 40 one is worn,
            // the 80 one is picked.
            float existEquData = existEqu.GetData().mStats[0].mValue;
            float newEquData = equipment.GetData().mStats[0].mValue;
            if (existEqu is ItemArmor)
            {
                if (existEquData < newEquData)
                    return true;
                
                if (Mathf.Approximately(existEquData, newEquData))
                {
                    ItemArmor existArmor = existEqu as ItemArmor;
                    ItemArmor newArmor = equipment as ItemArmor;
                    return existArmor.GetDurability() < newArmor.GetDurability();
                }

                return false;
            }
            else
            {
                return existEquData < newEquData;
            }
        }

        /// <summary>
        /// 拾取消费物品
        /// </summary>
        /// <param name="consumeableItem"></param>
        /// <param name="position"></param>
        /// <returns></returns>
        protected bool TryAutoPickConsumable(ItemConsumable consumeableItem, ref ushort position)
        {
            ItemSlot slot = mInventory.GetStorageSlotForItem(ItemType.IT_CONSUMABLE, consumeableItem.GetKind());
            if (slot == null)
                return false;
            
            // position is set even when the count limit then rejects the pickup.
            position = slot.GetPosition();
            return ShouldAutoPickConsumable(consumeableItem);
        }

        /// <summary>
        /// 拾取子弹
        /// </summary>
        /// <param name="ammo"></param>
        /// <param name="position"></param>
        /// <returns></returns>
        protected bool TryAutoPickAmmo(ItemAmmunition ammo, ref ushort position)
        {
            ItemSlot slot = mInventory.GetStorageSlotForItem(ItemType.IT_AMMUNITION, ammo.GetKind());
            if (slot == null)
                return false;

            position = slot.GetPosition();
            return ShouldAutoPickAmmo(ammo);
        }
        /// <summary>
        /// 拾取配件
        /// 规则：能直接装备就可以直接拾取
        /// </summary>
        /// <param name="attachment"></param>
        /// <param name="type"></param>
        /// <param name="hostPosition"></param>
        /// <param name="position"></param>
        /// <returns></returns>
        protected bool TryAutoPickAttachment(ItemAttachment attachment, ref ItemSlotType type, ref ushort hostPosition, ref ushort position)
        {
            // A free attachment slot on a carried gun means the attachment is fitted directly.
            // Otherwise it may go to storage, but only an upper-rail attachment that beats the
            // scopes already fitted is wanted. type and position still point to storage when the
            // result is false.
            if (PickFreeSlotForAttachment(attachment, ref hostPosition, ref position))
            {
                type = ItemSlotType.IST_ATTACHMENT;
                return true;
            }

            ItemSlot slot = mInventory.GetStorageSlotForItem(ItemType.IT_ATTACHMENT, attachment.GetKind());
            if (slot == null)
                return false;

            type = ItemSlotType.IST_STORAGE;
            position = slot.GetPosition();

            AttachmentType attachType = (AttachmentType)attachment.GetSubType();
            return attachType == AttachmentType.AT_UPPER_RAIL && ShouldAutoPickUpperRail(attachment);
        }

        public bool ShouldAutoPickItem(Item item)
        {
            // Makes the same decision as TryAutoPickItem without reporting a slot. Consumables and
            // ammo here skip the check for a free storage slot.
            if (item == null)
            {
                return false;
            }

            ItemType itemType = item.GetItemType();
            ushort position = 0;
            if (Utility.IsEquippableWeapon(itemType))
            {
                return TryAutoPickWeapon(item, ref position);
            }
            else if (itemType == ItemType.IT_EQUIPMENT)
            {
                return TryAutoPickEquipment(item as ItemEquipment, ref position);
            }
            else if (itemType == ItemType.IT_CONSUMABLE)
            {
                return ShouldAutoPickConsumable(item as ItemConsumable);
            }
            else if (itemType == ItemType.IT_AMMUNITION)
            {
                return ShouldAutoPickAmmo(item as ItemAmmunition);
            }
            else if (itemType == ItemType.IT_ATTACHMENT)
            {
                return ShouldAutoPickAttachment(item as ItemAttachment);
            }

            return false;
        }

        protected bool ShouldAutoPickConsumable(ItemConsumable consumeableItem)
        {
            // Only CK_1 and CK_2 have count limits from AutoLootRules; any other consumable is
            // always wanted. Example: with a limit of 10 and 10 already carried, the result is
            // false.
            uint totalLimit = 0;
            uint kind = consumeableItem.GetData().mKind;
            if (kind == (uint)ConsumableKind.CK_1)
            {
                totalLimit = AutoLootRules.SmallBandageLimit;
            }
            else if (kind == (uint)ConsumableKind.CK_2)
            {
                totalLimit = AutoLootRules.BigBandageLimit;
            }
            else
            {
                return true;
            }

            return mInventory.GetStorageItemTotalCount(ItemType.IT_CONSUMABLE, kind) < totalLimit;
        }

        protected bool ShouldAutoPickAmmo(ItemAmmunition ammo)
        {
            // Ammo is wanted only for a gun in a weapon slot that fires it, and only while the
            // stored total is below stackable × AmmoLimitRatio. Example: a stack size of 30 and a
            // ratio of 3 give a cap of 90.
            uint totalLimit = ammo.GetStackable() * AutoLootRules.AmmoLimitRatio;
            ItemSlotManager sm = mInventory.GetWeaponSlots();
            List<Item> items = new List<Item>();
            sm.GetItems(items);
            for (int i = 0; i < items.Count; i++)
            {
                ItemGun gun = items[i] as ItemGun;
                if (gun != null && gun.GetData().mAmmunition == ammo.GetKind())
                {
                    return mInventory.GetStorageItemTotalCount(ItemType.IT_AMMUNITION, ammo.GetKind()) < totalLimit;
                }
            }
            return false;
        }

        protected bool ShouldAutoPickAttachment(ItemAttachment attachment)
        {
            // A free attachment slot wins outright. Otherwise the upper-rail comparison decides.
            ushort hostPosition, position;
            hostPosition = position = 0;
            if (PickFreeSlotForAttachment(attachment, ref hostPosition, ref position))
            {
                return true;
            }

            AttachmentType attachType = (AttachmentType)attachment.GetSubType();
            return attachType == AttachmentType.AT_UPPER_RAIL && ShouldAutoPickUpperRail(attachment);
        }
        /// <summary>
        /// 如果可以直接装配瞄准镜
        /// </summary>
        /// <param name="attachment"></param>
        /// <returns></returns>
        protected bool ShouldAutoPickUpperRail(ItemAttachment attachment)
        {
            // Checks each carried gun's slot for this attachment. Any fitted attachment whose
            // first stat is at least the new one's rejects the pickup. Otherwise the last gun with
            // such a slot decides: the result is true only if that slot is occupied, so a gun with
            // an empty slot checked last makes it false.
            ItemAttachment existingAttachment = null;

            List<Item> weapons = new List<Item>();
            mInventory.GetWeaponSlots().GetItems(weapons);
            foreach (Item weapon in weapons)
            {
                ItemGun gun = weapon as ItemGun;
                if (gun != null)
                {
                    ItemSlot slot = gun.GetAttachmentSlotForItem(attachment);
                    if (slot != null)
                    {
                        existingAttachment = slot.GetItem() as ItemAttachment;
                        if (existingAttachment != null)
                        {
                            // If weapon's upper rail is occupied by a scope which has better hold factor, do not auto pick this one.
                            if (existingAttachment.GetData().mStats[0].mValue >= attachment.GetData().mStats[0].mValue)
                            {
                                return false;
                            }
                        }
                    }
                }
            }

            return existingAttachment != null;
        }

        public bool PickSlotForItem(Item item, ref ItemSlotType type, ref ushort pos)
        {
            // Chooses a destination for a manual pickup, which may replace something. Weapons try
            // an empty suitable slot, then the suitable slot holding the current weapon, then the
            // first suitable slot, whose enum value is used as the position. Equipment takes the
            // first suitable slot whether or not it is occupied. Everything else needs a storage
            // slot.
            if (Utility.IsEquippableWeapon(item.GetItemType()))
            {
                bool found = false;

                // alloc empty slot
                List<WeaponSlot> suitables = new List<WeaponSlot>();
                for (WeaponSlot i = WeaponSlot.WS_BEGIN; i <= WeaponSlot.WS_END; ++i)
                {
                    if (Utility.IsSuitable(item.GetItemType(), item.GetSubType(), i))
                        suitables.Add(i);
                }

                foreach (WeaponSlot i in suitables)
                {
                    ItemSlot slot = mInventory.GetWeaponSlot((ushort)i);
                    if (slot.GetItem() == null)
                    {
                        pos = slot.GetPosition();
                        found = true;
                        break;
                    }
                }

                // swap
                if (!found && mWeapon != null)
                {
                    foreach (WeaponSlot i in suitables)
                    {
                        ItemSlot slot = mInventory.GetWeaponSlot((ushort)i);
                        if (slot.GetItem() == mWeapon)
                        {
                            pos = slot.GetPosition();
                            found = true;
                            break;
                        }
                    }
                }

                // default
                if (!found && suitables.Count > 0)
                {
                    pos = (ushort)suitables[0];
                    found = true;
                }

                if (found)
                    type = ItemSlotType.IST_WEAPON;

                return found;
            }
            else if (item.GetItemType() == ItemType.IT_EQUIPMENT)
            {
                for (EquipmentSlot i = EquipmentSlot.ES_BEGIN; i <= EquipmentSlot.ES_END; ++i)
                {
                    if (Utility.IsSuitable(item.GetItemType(), item.GetSubType(), i))
                    {
                        type = ItemSlotType.IST_EQUIPMENT;
                        pos = (ushort)i;
                        return true;
                    }
                }
            }
            else
            {
                ItemSlot slot = mInventory.GetStorageSlotForItem(item.GetItemType(), item.GetKind());
                if (slot != null)
                {
                    type = ItemSlotType.IST_STORAGE;
                    pos = slot.GetPosition();
                    return true;
                }
            }

            return false;
        }

        public bool PickSlotForAttachment(ItemAttachment item, ref ushort hostPos, ref ushort pos)
        {
            // Guns are ordered with the held weapon first. A free compatible attachment slot on
            // any gun is preferred; failing that, an occupied compatible slot is returned so the
            // move can swap. hostPos receives the weapon slot position and pos the attachment slot
            // position.
            bool found = false;

            List<ItemSlot> items = new List<ItemSlot>();
            for (WeaponSlot i = WeaponSlot.WS_BEGIN; i <= WeaponSlot.WS_END; ++i)
            {
                ItemSlot weaponSlot = mInventory.GetWeaponSlot((ushort)i);

                ItemGun weapon = weaponSlot.GetItem() as ItemGun;
                if (weapon != null)
                {
                    if (weapon == mWeapon)
                        items.Insert(0, weaponSlot);
                    else
                        items.Add(weaponSlot);
                }
            }

            // alloc empty slot
            foreach (ItemSlot weaponSlot in items)
            {
                ItemGun weapon = weaponSlot.GetItem() as ItemGun;

                ItemSlot attachmentSlot = weapon.GetFreeAttachmentSlotForItem(item);
                if (attachmentSlot != null)
                {
                    hostPos = weaponSlot.GetPosition();
                    pos = attachmentSlot.GetPosition();
                    found = true;
                    break;
                }
            }

            // swap
            if (!found)
            {
                foreach (ItemSlot weaponSlot in items)
                {
                    ItemGun weapon = weaponSlot.GetItem() as ItemGun;

                    ItemSlot attachmentSlot = weapon.GetAttachmentSlotForItem(item);
                    if (attachmentSlot != null)
                    {
                        hostPos = weaponSlot.GetPosition();
                        pos = attachmentSlot.GetPosition();
                        found = true;
                        break;
                    }
                }
            }

            return found;
        }

        //是否有为所有捡起装备预留空间
        public bool PickFreeSlotForAttachment(ItemAttachment item, ref ushort hostPos, ref ushort pos)
        {
            // Uses the same gun order as PickSlotForAttachment, but only free slots count, so
            // nothing is displaced.
            bool found = false;

            List<ItemSlot> items = new List<ItemSlot>();
            for (WeaponSlot i = WeaponSlot.WS_BEGIN; i <= WeaponSlot.WS_END; ++i)
            {
                ItemSlot weaponSlot = mInventory.GetWeaponSlot((ushort)i);

                ItemGun weapon = weaponSlot.GetItem() as ItemGun;
                if (weapon != null)
                {
                    if (weapon == mWeapon)
                        items.Insert(0, weaponSlot);
                    else
                        items.Add(weaponSlot);
                }
            }

            // alloc empty slot
            foreach (ItemSlot weaponSlot in items)
            {
                ItemGun weapon = weaponSlot.GetItem() as ItemGun;

                ItemSlot attachmentSlot = weapon.GetFreeAttachmentSlotForItem(item);
                if (attachmentSlot != null)
                {
                    hostPos = weaponSlot.GetPosition();
                    pos = attachmentSlot.GetPosition();
                    found = true;
                    break;
                }
            }

            return found;
        }

        public ItemGun PickWeaponForAmmunition(ItemAmmunition item)
        {
            // Returns the first carried gun that fires this ammunition, checking the held weapon
            // first. Null if there is none.
            ItemGun weapon = null;

            List<ItemSlot> items = new List<ItemSlot>();
            for (WeaponSlot i = WeaponSlot.WS_BEGIN; i <= WeaponSlot.WS_END; ++i)
            {
                ItemSlot weaponSlot = mInventory.GetWeaponSlot((ushort)i);

                ItemGun w = weaponSlot.GetItem() as ItemGun;
                if (w != null)
                {
                    if (w == mWeapon)
                        items.Insert(0, weaponSlot);
                    else
                        items.Add(weaponSlot);
                }
            }

            foreach (ItemSlot weaponSlot in items)
            {
                ItemGun w = weaponSlot.GetItem() as ItemGun;
                if (w.GetData().mAmmunition == item.GetData().mKind)
                {
                    weapon = w;
                    break;
                }
            }

            return weapon;
        }

        public bool Loot(uint srcID, ushort srcPos, ItemSlotType destType, ushort destHostPos, ushort destPos, BinaryReader br)
        {
            // Moves an item from a loot container into the chosen part of the inventory. It fails
            // early on a missing container, slot or item, or a destination type with no handler.
            // After success, an emptied container is removed from the battle and the loot GUI, and
            // the open inventory, loot and action-tip views are told the container changed.
            Loot src = mBattle.GetLoot(srcID);
            if (src == null)
                return false;

            ItemSlot srcSlot = src.GetSlot(srcPos);
            if (srcSlot == null)
                return false;

            if (srcSlot.GetItem() == null)
                return false;

            if (destType == ItemSlotType.IST_STORAGE)
            {
                if (!LootToStorage(srcSlot, br))
                    return false;
            }
            else if (destType == ItemSlotType.IST_WEAPON)
            {
                if (!LootToWeapon(srcSlot, destPos, br))
                    return false;
            }
            else if (destType == ItemSlotType.IST_EQUIPMENT)
            {
                if (!LootToEquipment(srcSlot, destPos, br))
                    return false;
            }
            else if (destType == ItemSlotType.IST_ATTACHMENT)
            {
                if (!LootToAttachment(srcSlot, destHostPos, destPos, br))
                    return false;
            }
            else
                return false;

            if (src.IsEmpty())
            {
                mBattle.RemoveLoot(src.GetID());

                GUIEntityLoot entity = GUISystem.Instance.GetEntity<GUIEntityLoot>();
                if (entity != null)
                    entity.HandleRemoveLoot(src);
            }

            GUIEntityInventory inv = GUISystem.Instance.GetEntity<GUIEntityInventory>();
            if (inv != null)
                inv.HandleLootChanged(src);

            GUIEntityInventoryLoots invs = GUISystem.Instance.GetEntity<GUIEntityInventoryLoots>();
            if (invs != null)
                invs.HandleLootChanged(src);

            GUIEntityActionTip tip = GUISystem.Instance.GetEntity<GUIEntityActionTip>();
            if (tip != null)
                tip.HandleLootChanged(src);

            return true;
        }

        public bool Drop(ItemSlotType type, ushort hostPos, ushort pos, uint count, BinaryReader br)
        {
            // Dispatches to the drop helper for the source group. count only matters for storage,
            // where part of a stack can be dropped.
            if (type == ItemSlotType.IST_STORAGE)
            {
                if (!DropFromStorage(pos, count, br))
                    return false;
            }
            else if (type == ItemSlotType.IST_WEAPON)
            {
                if (!DropFromWeapon(pos, br))
                    return false;
            }
            else if (type == ItemSlotType.IST_EQUIPMENT)
            {
                if (!DropFromEquipment(pos, br))
                    return false;
            }
            else if (type == ItemSlotType.IST_ATTACHMENT)
            {
                if (!DropFromAttachment(hostPos, pos, br))
                    return false;
            }
            else
                return false;

            return true;
        }

        public void DropAll(BinaryReader br)
        {
            // Puts everything the unit carries into one new loot container. br supplies the loot
            // id and data, then a count and that many item ids. Each id is matched against
            // inventory items and their gun attachments, and the matched object itself goes into
            // the loot. Afterwards guns are stripped of attachments and their stats recalculated,
            // the inventory is emptied and every change handler runs.
            mVisual.SetEquipmentsLocked(true);

            // NOTE: To access items without mutating them.
            List<Item> items = new List<Item>();
            mInventory.GetItems(items);

            uint lootID = br.ReadUInt32();
            Loot l = mBattle.AddLoot(lootID, false);
            l.Read(br);

            ushort count = br.ReadUInt16();
            for (ushort i = 0; i < count; ++i)
            {
                uint id = br.ReadUInt32();

                Item tmp = null;
                foreach (Item item in items)
                {
                    if (item.GetID() == id)
                    {
                        tmp = item;
                        break;
                    }
                    else
                    {
                        ItemGun gun = item as ItemGun;
                        if (gun != null)
                        {
                            List<Item> attachments = new List<Item>();
                            gun.GetAttachments(attachments);
                            foreach (Item attachment in attachments)
                            {
                                if (attachment.GetID() == id)
                                {
                                    tmp = attachment;
                                    break;
                                }
                            }
                        }
                    }

                    if (tmp != null)
                        break;
                }

                l.AddSlot(tmp);
            }

            l.GetVisual().Load();

            // UI
            GUIEntityLoot loot = GUISystem.Instance.GetEntity<GUIEntityLoot>();
            if (loot != null)
                loot.HandleAddLoot(l);

            GUIEntityInventory inv = GUISystem.Instance.GetEntity<GUIEntityInventory>();
            if (inv != null)
                inv.HandleLootChanged(l);

            GUIEntityInventoryLoots invs = GUISystem.Instance.GetEntity<GUIEntityInventoryLoots>();
            if (invs != null)
                invs.HandleLootChanged(l);

            GUIEntityActionTip tip = GUISystem.Instance.GetEntity<GUIEntityActionTip>();
            if (tip != null)
                tip.HandleLootChanged(l);

            // NOTE: Reset attachment stats and clear items in inventory.
            foreach (Item item in items)
            {
                ItemGun gun = item as ItemGun;
                if (gun != null)
                {
                    gun.ClearAttachments();
                    gun.RecalcStats();
                }
            }

            mInventory.ClearItems();

            HandleStorageChanged();
            HandleEquipmentsChanged();
            HandleWeaponsChanged();

            // The held weapon went into the loot, so HandleWeaponDropped picks a new one.
            if (mWeapon != null)
                HandleWeaponDropped(mWeapon);
        }

        public bool MoveItem(ItemSlotType srcType, ushort srcHostPos, ushort srcPos, ItemSlotType destType, ushort destHostPos, ushort destPos, uint count, BinaryReader br)
        {
            // Only five moves are allowed: storage to storage or attachment, weapon to weapon, and
            // attachment to storage or attachment. Any other pair, including moves into or out of
            // equipment, returns false.
            if (srcType == ItemSlotType.IST_STORAGE)
            {
                if (destType == ItemSlotType.IST_STORAGE)
                {
                    if (!MoveStorageToStorage(srcPos, destPos, count, br))
                        return false;
                }
                else if (destType == ItemSlotType.IST_ATTACHMENT)
                {
                    if (!MoveStorageToAttachment(srcPos, destHostPos, destPos, br))
                        return false;
                }
                else
                    return false;
            }
            else if (srcType == ItemSlotType.IST_WEAPON)
            {
                if (destType == ItemSlotType.IST_WEAPON)
                {
                    if (!MoveWeaponToWeapon(srcPos, destPos, br))
                        return false;
                }
                else
                    return false;
            }
            else if (srcType == ItemSlotType.IST_ATTACHMENT)
            {
                if (destType == ItemSlotType.IST_STORAGE)
                {
                    if (!MoveAttachmentToStorage(srcHostPos, srcPos, destPos, br))
                        return false;
                }
                else if (destType == ItemSlotType.IST_ATTACHMENT)
                {
                    if (!MoveAttachmentToAttachment(srcHostPos, srcPos, destHostPos, destPos, br))
                        return false;
                }
                else
                    return false;
            }
            else
                return false;

            return true;
        }

        public bool ConsumeItem(uint id, uint count)
        {
            // Removes count from the storage stack holding this item id. A stack reaching 0 is
            // removed from the battle and its slot. The call fails without change when the stack
            // is too small.
            ItemSlot slot = mInventory.GetStorageSlotByItem(id);
            if (slot == null)
                return false;

            Item item = slot.GetItem();
            if (item == null)
                return false;

            if (item.GetCount() < count)
                return false;

            item.SetCount(item.GetCount() - count);
            if (item.GetCount() <= 0)
            {
                mBattle.RemoveItem(item.GetID());
                slot.SetItem(null);
            }

            HandleStorageChanged();

            return true;
        }

        public bool ConsumeItem(ItemType type, uint kind, uint count)
        {
            // Takes count units of a kind across several stacks, each time from the slot
            // GetStorageSlotByItemFromBack returns. The total is checked first, so nothing is
            // consumed on failure. Example: if that call returns a stack of 4 and then one of 10,
            // consuming 6 empties the 4 and leaves 8.
            if (mInventory.GetStorageItemTotalCount(type, kind) < count)
            {
                return false;
            }

            while (count > 0)
            {
                ItemSlot slot = mInventory.GetStorageSlotByItemFromBack(type, kind);
                if (slot != null)
                {
                    uint minCount = System.Math.Min(slot.GetItem().GetCount(), count);
                    slot.GetItem().SetCount(slot.GetItem().GetCount() - minCount);
                    if (slot.GetItem().GetCount() <= 0)
                    {
                        mBattle.RemoveItem(slot.GetItem().GetID());
                        slot.SetItem(null);
                    }
                    count -= minCount;
                }
                else
                {
                    break;
                }
            }
            HandleStorageChanged();
            return true;
        }

        public bool ApplyItemSkin(Item item, BinaryReader br)
        {
            // Reads a flag and, when it is set, a skin record, which is applied to guns, melee
            // weapons or equipment. The record is read for any item type, so br stays aligned.
            bool applied = br.ReadBoolean();
            if (applied)
            {
                SkinStats skin = new SkinStats();
                skin.Read(br);

                ItemGun gun = item as ItemGun;
                if (gun != null)
                {
                    gun.SetSkin(skin);
                }

                ItemMelee melee = item as ItemMelee;
                if (melee != null)
                {
                    melee.SetSkin(skin);
                }

                ItemEquipment equipment = item as ItemEquipment;
                if (equipment != null)
                {
                    equipment.SetSkin(skin);
                }
            }

            return applied;
        }

        #endregion

        #region Operator

        public Item GetWeapon() { return mWeapon; }
        //设置武器
        public void SetWeapon(Item item)
        {
            mWeapon = item;
        }

        public bool IsWeaponSwitchable(uint id)
        {
            // False when the id names the held item or a non-armable item. An id not in the
            // inventory returns true unless nothing is held.
            Item item = mInventory.GetItem(id);
            if (item == GetWeapon())
                return false;

            if (item != null && !Utility.IsArmable(item.GetItemType()))
                return false;

            return true;
        }
        //选择武器
        public void SwitchWeapon(bool autoPick, uint preffered)
        {
            // Clears the held weapon and leaves the current operator before picking, so at most
            // one operator is active afterwards. autoPick asks the inventory for a weapon;
            // otherwise preffered is looked up by id. Melee, gun, throwable and consumable items
            // get matching operators built with their equip time, and with no item the punch melee
            // data is used. The visual and the open weapon GUIs are then refreshed.
            SetWeapon(null);

            if (mOperator != null)
            {
                mOperator.Leave();
                mOperator = null;
            }

            Item weapon = null;

            #region Inventory
            if (autoPick)
            {
                weapon = mInventory.PickWeapon();
            }
            else
            {
                weapon = mInventory.GetItem(preffered);
            }
            #endregion

            #region Operator
            if (weapon != null)
            {
                SetWeapon(weapon);

                if (weapon is ItemMelee)
                {
                    ItemMelee melee = weapon as ItemMelee;
                    mOperator = new OperatorMelee(this, melee.GetData().mEquipTime);
                }
                else if (weapon is ItemGun)
                {
                    ItemGun gun = weapon as ItemGun;
                    mOperator = new OperatorGun(this, gun.GetData().mEquipTime);
                }
                else if (weapon is ItemThrowable)
                {
                    ItemThrowable throwable = weapon as ItemThrowable;
                    mOperator = new OperatorThrowable(this, throwable.GetData().mEquipTime);
                }
                else if (weapon is ItemConsumable)
                {
                    ItemConsumable consumable = weapon as ItemConsumable;
                    mOperator = new OperatorConsumable(this, consumable.GetData().mEquipTime);
                }
            }
            else
            {
                MeleeData data = MeleeDataManager.Instance.GetData(Defines.MELEE_PUNCH_KIND);
                mOperator = new OperatorMelee(this, data.mEquipTime);
            }

            mOperator.Enter();
            #endregion

            mVisual.HandleWeaponSwitched();

            GUIEntityBattleStats lps = GUISystem.Instance.GetEntity<GUIEntityBattleStats>();
            if (lps != null)
                lps.HandleWeaponSwitched(this);

            GUIEntityWeaponBar weaponbar = GUISystem.Instance.GetEntity<GUIEntityWeaponBar>();
            if (weaponbar != null)
                weaponbar.HandleWeaponSwitched(this);

            GUIEntityActionTip tip = GUISystem.Instance.GetEntity<GUIEntityActionTip>();
            if (tip != null)
                tip.HandleWeaponSwitched(this);
        }
        //获取当前操作物
        public Operator GetOperator() { return mOperator; }

        public bool IsOperatorBlocked() { return mOperatorBlocked; }

        public void BlockOperator()
        {
            // Also forces any operation in progress to end. It needs an operator, which the
            // constructor's SwitchWeapon call sets up.
            mOperatorBlocked = true;
            mOperating = false;

            mOperator.Block();
            mOperator.OperateEnd(true);
        }

        public void UnblockOperator()
        {
            mOperatorBlocked = false;
            mOperator.Unblock();
        }

        public bool IsOperating() { return mOperating; }

        public bool Operate()
        {
            // Returns true only when the current operator is a consumable one.
            mOperating = true;

            OperatorConsumable consumable = mOperator as OperatorConsumable;
            mOperator.OperateBegin();
            if (consumable != null)
                return true;
            
            return false;
        }

        public void StopOperate()
        {
            mOperating = false;

            mOperator.OperateEnd(false);
        }

        public void SpecialOperate()
        {
            mOperator.SpecialOperate();
        }
        //换弹
        public void Reload()
        {
            if (mOperator is OperatorGun)
            {
                OperatorGun gun = mOperator as OperatorGun;
                gun.Reload();
            }
        }
        //停止换弹
        public void StopReload()
        {
            if (mOperator is OperatorGun)
            {
                OperatorGun gun = mOperator as OperatorGun;
                gun.StopReload();
            }
        }

        public void Reloaded(BinaryReader br)
        {
            // br goes to the gun operator. For any other operator nothing is read.
            if (mOperator is OperatorGun)
            {
                OperatorGun gun = mOperator as OperatorGun;
                gun.Reloaded(br);
            }
        }
        //武器近战
        public void Melee(MeleeData data)
        {
            mVisual.HandleMelee();
        }
        //开火
        public void Fire(BinaryReader br)
        {
            if (mOperator is OperatorGun)
            {
                OperatorGun gun = mOperator as OperatorGun;
                gun.Fire(br);
            }
        }
        /// <summary>
        /// 开枪对应处理
        /// </summary>
        /// <param name="id"></param>
        /// <param name="position"></param>
        /// <param name="direction"></param>
        /// <returns></returns>
        public Bullet FireBullet(uint id, Vector3 position, Vector3 direction)
        {
            Bullet bullet = mBattle.AddBullet(this, id);
            bullet.Fire(position, direction);
            return bullet;
        }

        public Bullet FireBullet(float drift)
        {
            // Add some randomness
            float angle = UnityEngine.Random.Range(0.0f, 360.0f);
            Quaternion rotation = Quaternion.AngleAxis((float)angle, Vector3.forward);

            // Determine the translation vector after innaccuracy modification
            Vector3 position = (rotation * Vector3.up);
            position.Normalize();

            // Adding radius of 1 is acceptable given min distance
            // between weapon and target is 1
            position *= Mathf.Tan(drift * Mathf.Deg2Rad);

            Vector3 direction = Vector3.forward + position;

            // Move the line to origin rotation
            direction = mRotation * direction;
            direction.Normalize();

            Bullet bullet = FireBullet(Defines.INVALID_ID, GetFirePosition(), direction);
            return bullet;
        }

        public void PrepareToss()
        {
            mVisual.HandlePrepareToss();
        }

        public void BeginToss()
        {
            mVisual.HandleBeginToss();
        }

        public void Toss(Throwable throwable)
        {
            // Works only for a held throwable. One is consumed from storage and mWeapon is cleared
            // without SwitchWeapon, leaving the throwable operator to finish the toss.
            ItemThrowable item = mWeapon as ItemThrowable;
            if (item == null)
                return;

            throwable.Toss();

            ConsumeItem(item.GetID(), Defines.ITEM_STACK_SINGLE);

            mWeapon = null;

            OperatorThrowable ot = mOperator as OperatorThrowable;
            if (ot != null)
                ot.Toss();

            mVisual.HandleToss();
        }

        public void CancelToss()
        {
            mVisual.HandleCancelToss();
        }

        public bool Use(uint id, uint count, BinaryReader br)
        {
            // Checks the storage stack and that the item is consumable. Health consumables read
            // the resulting health and a heal amount per use from br, set health to the first,
            // then heal count times and record each heal. Example: health 50, amount 20 and count
            // 2 end at 90 under a max of 100. The stack is consumed afterwards, and if the used
            // item was held another weapon is picked.
            ItemSlot slot = mInventory.GetStorageSlotByItem(id);
            if (slot == null)
                return false;

            Item item = slot.GetItem();
            if (item == null)
                return false;

            if (item.GetCount() < count)
                return false;

            ItemConsumable c = item as ItemConsumable;
            if (c == null)
                return false;

            if (c.GetData().mStat.mType == (uint)ConsumableStatType.CST_HEALTH)
            {
                float health = br.ReadSingle();
                float amount = br.ReadSingle();
                SetHealth(health);
                for (ushort i = 0; i < count; ++i)
                {
                    //最大生命值比我当前多出来的值会重新给我补充下
                    Heal(amount);
                    HandleHeal(amount);

                    GUIEntityNameBoard entity = GUISystem.Instance.GetEntity<GUIEntityNameBoard>();
                    if (entity != null)
                        entity.HandleUnitHeal(this, amount);
                }
            }

            if (!ConsumeItem(item.GetID(), count))
                return false;

            if (mWeapon == c)
                SwitchWeapon(true, Defines.INVALID_ID);

            return true;
        }

        #endregion

        #region Doorway

        /// <summary>
        /// 获取附近交互门口
        /// </summary>
        /// <param name="range"></param>
        /// <returns></returns>
        public List<Doorway> GetDoorwaysNearby(float range)
        {
            List<Doorway> nears = new List<Doorway>();

            Dictionary<uint, Doorway> doorways = mBattle.GetDoorways();
            foreach (Doorway d in doorways.Values)
            {
                // Destroyed doorways are skipped. The range is inclusive.
                if (!d.IsAlive())
                    continue;

                float dist = Vector3.Distance(GetPosition(), d.GetPosition());
                if (dist <= range)
                    nears.Add(d);
            }

            return nears;
        }

        #endregion

        #region Vehicle

        public bool IsMounted() { return mMount != null; }

        public Vehicle GetMount() { return mMount; }

        public ushort GetSeat() { return mSeat; }

        public bool Mount(Vehicle vehicle, ushort seat, BinaryReader br)
        {
            // Fails when already mounted, when the vehicle is destroyed, when the seat is invalid
            // or taken, or when the unit returned by vehicle.GetPassenger() is hostile. On success
            // the seat is linked both ways, physics is turned off, movement stops, the operator is
            // blocked and br's vehicle skin record is read.
            if (mMount != null)
                return false;

            if (!vehicle.IsAlive())
                return false;

            if (!vehicle.IsValidSeat(seat))
                return false;

            Unit u = vehicle.GetPassenger(seat);
            if (u != null)
                return false;

            u = vehicle.GetPassenger();
            if (u != null && IsHostile(u))
                return false;

            mMount = vehicle;
            mSeat = seat;
            mMount.SetPassenger(mSeat, this);

            EnableCollider(false);

            mVisual.HandleMount();

            StopMove();
            BlockOperator();

            ApplyVehicleSkin(mMount, br);

            return true;
        }

        public bool Unmount()
        {
            // Places the unit at its seat, then gives it a velocity that covers the distance to
            // that seat's unmount point in UNMOUNT_MOVE_TIME seconds. Example: a point 2 units
            // away with a time of 0.5 gives 4 units per second for 0.5 seconds. The seat is freed,
            // and physics and the operator are restored. For the local unit, the drive UI closes
            // when no seat is in range.
            if (mMount == null)
                return false;

            Vector3 seatPos = mMount.GetPointPosition(mMount.GetCollisionData().mSeats[mSeat]);
            SetPosition(seatPos, false);

            Vector3 unmountPos = mMount.GetPointPosition(mMount.GetCollisionData().mUnmountPoints[mSeat]);
            Vector3 extraImpules = unmountPos - seatPos;
            extraImpules /= Defines.UNMOUNT_MOVE_TIME;
            ApplyExtraImpulse(extraImpules, Defines.UNMOUNT_MOVE_TIME);

            mMount.SetPassenger(mSeat, null);
            mMount = null;
            mSeat = 0;

            EnableCollider(true);

            mVisual.HandleUnmount();

            UnblockOperator();


            if (this == Utility.GetLocalUnit())
            {
                GUIEntityActionDriveAndRide.ShowDriveInterface(false);

                List<KeyValuePair<KeyValuePair<Vehicle, ushort>, float>> seats = GetSeatsNearby(Defines.MOUNT_RANGE);
                if (seats.Count == 0)
                {
                    GUISystem.Instance.RemoveEntity<GUIEntityActionDriveAndRide>();
                }

                GUIEntityActionBar bar = GUISystem.Instance.GetEntity<GUIEntityActionBar>();
                if (bar != null)
                    bar.HandleUnMounted();
            }

            return true;
        }

        public bool ApplyVehicleSkin(Vehicle vehicle, BinaryReader br)
        {
            bool applied = br.ReadBoolean();
            if (applied)
            {
                SkinStats skin = new SkinStats();
                skin.Read(br);
                vehicle.SetSkin(skin);
                vehicle.HandleSkinChanged();
            }

            return applied;
        }

        public List<KeyValuePair<KeyValuePair<Vehicle, ushort>, float>> GetSeatsNearby(float range)
        {
            // Lists each mount point of every living vehicle within range as ((vehicle, mount
            // point index), distance). One vehicle can appear several times.
            List<KeyValuePair<KeyValuePair<Vehicle, ushort>, float>> seats = new List<KeyValuePair<KeyValuePair<Vehicle, ushort>, float>>();

            foreach (Vehicle v in mBattle.GetVehicles())
            {
                if (!v.IsAlive())
                    continue;

                for (ushort i = 0; i < v.GetCollisionData().mMountPoints.Length; ++i)
                {
                    Vector3 pos = v.GetPointPosition(v.GetCollisionData().mMountPoints[i]);
                    float dist = Vector3.Distance(GetPosition(), pos);
                    if (dist <= range)
                        seats.Add(new KeyValuePair<KeyValuePair<Vehicle, ushort>, float>(new KeyValuePair<Vehicle, ushort>(v, i), dist));
                }
            }

            return seats;
        }

        #endregion

        #region Others

        public bool IsCasting()
        {
            // True while a consumable is being used or this unit is reviving someone. UpdateMove
            // holds the unit still in either case.
            if (mOperator is OperatorConsumable)
            {
                OperatorConsumable consumable = mOperator as OperatorConsumable;
                if (consumable.IsOperating())
                    return true;
            }

            if (IsReviving())
                return true;

            return false;
        }

        public bool IsOperationBlocked()
        {
            if (IsReviving())
                return true;

            if (IsMounted())
                return true;

            return false;
        }

        public bool IsSniping()
        {
            if (mOperator is OperatorGun)
            {
                OperatorGun gun = mOperator as OperatorGun;
                if (gun.IsSniping())
                    return true;
            }

            return false;
        }

        #endregion

        #region Handlers

        #region Combatant

        public void HandleBattlePreEnd()
        {
            // Units still standing get their survival time up to now. Dead units already had it
            // set by SetDeath.
            if (!IsDead())
                mCombatant.GetBattleScore().mTimeSurvived = mBattle.GetTime();
        }

        public void HandleDamaged(Unit attacker)
        {
            // Each hit resets the combat timer.
            SetCombatState(CombatState.COMBAT);

            mCombatant.HandleDamaged(attacker);
        }

        public void HandleHeal(float recovery)
        {
            mCombatant.GetBattleScore().mHeal += recovery;
        }

        public void HandleDamage(HitInfo victim, float damage)
        {
            // Only damage to hostile units or creatures counts toward the score.
            if (victim.mType == HitType.HT_UNIT)
            {
                Unit u = victim.mObject as Unit;
                if (IsHostile(u))
                    mCombatant.GetBattleScore().mDamage += damage;
            }
            else if (victim.mType == HitType.HT_CREATURE)
            {
                Creature c = victim.mObject as Creature;
                if (IsHostile(c))
                    mCombatant.GetBattleScore().mDamage += damage;
            }
        }

        public void HandleKill(HitInfo victim)
        {
            // With TK_18, a kill of anything but a creature inserts an ART_3 aura built from the
            // talent's second and first values.
            if (victim.mType != HitType.HT_CREATURE)
            {
                TalentData talent18 = HasTalent(TalentKind.TK_18);
                if (talent18 != null)
                {
                    Aura aura = new Aura(AuraType.ART_3, talent18.mData[1], talent18.mData[0]);
                    InsertAura(aura);
                }
            }
        }

        public void HandleHitWithBullet(HitInfo victim, uint gunID)
        {
            // With AK_7 and a sniper gun, each hit stacks ART_1 by the ability's first value, up
            // to first × second. Example: a step of 2 and a factor of 3 cap the stack at 6.
            if (mAbility.mKind == (uint)AbilityKind.AK_7)
            {
                ItemSlot slot = mInventory.GetWeaponSlotByItem(gunID);
                if (slot != null)
                {
                    ItemGun gun = slot.GetItem() as ItemGun;
                    if (gun != null && gun.GetData().mSubType == (uint)GunSubType.GST_SNIPER)
                    {
                        Aura aura = new Aura(AuraType.ART_1, mAbility.mData[2], mAbility.mData[0]);
                        StackAura(aura, mAbility.mData[0] * mAbility.mData[1]);
                    }
                }
            }
        }

        public void HandleCriticalHitWithBullet(HitInfo victim, uint gunID)
        {
            // With AK_8 and a sniper gun, a critical hit adds the ability's first value as ammo,
            // truncated to a whole number.
            if (mAbility.mKind == (uint)AbilityKind.AK_8)
            {
                ItemSlot slot = mInventory.GetWeaponSlotByItem(gunID);
                if (slot != null)
                {
                    ItemGun gun = slot.GetItem() as ItemGun;
                    if (gun != null && gun.GetData().mSubType == (uint)GunSubType.GST_SNIPER)
                    {
                        gun.SetAmmo(gun.GetAmmo() + (uint)mAbility.mData[0]);
                    }
                }
            }
        }

        public void HandleKillWithBullet(HitInfo victim, uint gunID)
        {
            // With AK_4 and an AR gun, a kill adds the ability's first value as ammo, truncated.
            if (mAbility.mKind == (uint)AbilityKind.AK_4)
            {
                ItemSlot slot = mInventory.GetWeaponSlotByItem(gunID);
                if (slot != null)
                {
                    ItemGun gun = slot.GetItem() as ItemGun;
                    if (gun != null && gun.GetData().mSubType == (uint)GunSubType.GST_AR)
                    {
                        gun.SetAmmo(gun.GetAmmo() + (uint)mAbility.mData[0]);
                    }
                }
            }
        }

        public void HandleUnitDown(Unit u)
        {
            mCombatant.HandleUnitDown(u);
        }

        public void HandleUnitKilled(Unit u)
        {
            mCombatant.HandleUnitKilled(u);
        }

        #endregion

        public void HandleEnterShelter(Shelter shelter) { mShelters.Add(shelter); }

        public void HandleLeaveShelter(Shelter shelter) { mShelters.Remove(shelter); }

        public void HandleOperatorSwitch()
        {
            mVisual.HandleOperatorSwitch();
        }

        public void HandleOperatorSwitched()
        {
            mVisual.HandleOperatorSwitched();
        }

        public void HandleSnipeBegin()
        {
            mVisual.HandleSnipeBegin();

            if (this == GetBattle().GetLocalUnit())
            {
                LocalController controller = Utility.GetLocalController();
                if (controller != null)
                    controller.HandleSnipeBegin();
            }
        }

        public void HandleSnipeEnd()
        {
            mVisual.HandleSnipeEnd();

            if (this == GetBattle().GetLocalUnit())
            {
                LocalController controller = Utility.GetLocalController();
                if (controller != null)
                    controller.HandleSnipeEnd();
            }
        }

        public void HandleFire()
        {
            mVisual.HandleFire();
        }

        public void HandleMountMoved()
        {
            // Keeps a seated unit at its seat as the vehicle moves. Ignored when on foot.
            if (mMount != null)
            {
                Vector3 seatPos = mMount.GetPointPosition(mMount.GetCollisionData().mSeats[mSeat]);
                SetPosition(seatPos, false);
            }
        }

        #endregion

        #region Serialization

        public void ReadStats(BinaryReader br)
        {
        }

        public void ReadStatus(BinaryReader br, bool forceUpdate)
        {
            // Always reads the position, facing and aim distance, so the stream stays aligned.
            // They are applied only to Remote units or when forceUpdate is set, and in the forced
            // case the move counts as a teleport.
            Vector3 pos;
            float x = br.ReadSingle();
            float y = br.ReadSingle();
            float z = br.ReadSingle();
            pos = new Vector3(x, y, z);

            float facedir = br.ReadSingle();
            float aimdist = br.ReadSingle();

            if (mSyncMode == SyncMode.Remote || forceUpdate)
            {
                SetPosition(pos, forceUpdate);
                SetFaceDirection(facedir);
                SetAimDistance(aimdist);
            }
        }

        public void WriteStatus(NetPacket pack)
        {
            // Writes the same five floats in the order ReadStatus reads them.
            pack.Push(GetPosition().x);
            pack.Push(GetPosition().y);
            pack.Push(GetPosition().z);
            pack.Push(GetFaceDirection());
            pack.Push(GetAimDistance());
        }

        public void ReadItems(BinaryReader br, InventorySlotFlags mask)
        {
            #region Storage
            // Rebuilds slots from br for each group in mask, in the fixed order storage, weapons,
            // equipment, appearance. Each group starts with a ushort count. Each item is a ushort
            // slot position, a uint id, a ushort type and a uint kind, followed by the item's own
            // data. A gun then carries an attachment count with records in the same layout and has
            // its stats recalculated.
            if ((mask & InventorySlotFlags.ISF_STORAGE) != 0)
            {
                ushort count = br.ReadUInt16();
                for (ushort i = 0; i < count; ++i)
                {
                    ushort pos = br.ReadUInt16();

                    uint id = br.ReadUInt32();
                    ItemType type = (ItemType)br.ReadUInt16();
                    uint kind = br.ReadUInt32();

                    Item item = mBattle.AddItem(id, type, kind);
                    item.Read(br);

                    ItemSlot slot = mInventory.GetStorageSlots().GetSlot(pos);
                    slot.SetItem(item);
                }
            }
            #endregion

            #region Weapon
            if ((mask & InventorySlotFlags.ISF_WEAPON) != 0)
            {
                ushort count = br.ReadUInt16();
                for (ushort i = 0; i < count; ++i)
                {
                    ushort pos = br.ReadUInt16();

                    uint id = br.ReadUInt32();
                    ItemType type = (ItemType)br.ReadUInt16();
                    uint kind = br.ReadUInt32();

                    Item gun = mBattle.AddItem(id, type, kind);
                    gun.Read(br);

                    ItemSlot slot = mInventory.GetWeaponSlots().GetSlot(pos);
                    slot.SetItem(gun);

                    ItemGun realGun = gun as ItemGun;
                    if (realGun != null)
                    {
                        ushort attachmentCount = br.ReadUInt16();
                        for (ushort j = 0; j < attachmentCount; ++j)
                        {
                            // pos, id, type, kind and slot are reused for the attachment record,
                            // because the gun's own values are no longer needed.
                            pos = br.ReadUInt16();

                            id = br.ReadUInt32();
                            type = (ItemType)br.ReadUInt16();
                            kind = br.ReadUInt32();

                            Item attachment = mBattle.AddItem(id, type, kind);
                            attachment.Read(br);

                            slot = realGun.GetAttachmentSlots().GetSlot(pos);
                            slot.SetItem(attachment);
                        }

                        realGun.RecalcStats();
                    }
                }
            }
            #endregion

            #region Equipment
            if ((mask & (InventorySlotFlags.ISF_EQUIPMENT | InventorySlotFlags.ISF_EQUIPMENT_APPEARANCE)) != 0)
            {
                if ((mask & InventorySlotFlags.ISF_EQUIPMENT) != 0)
                {
                    ushort count = br.ReadUInt16();
                    for (ushort i = 0; i < count; ++i)
                    {
                        ushort pos = br.ReadUInt16();

                        uint id = br.ReadUInt32();
                        ItemType type = (ItemType)br.ReadUInt16();
                        uint kind = br.ReadUInt32();

                        Item item = mBattle.AddItem(id, type, kind);
                        item.Read(br);

                        ItemSlot slot = mInventory.GetEquipmentSlots().GetSlot(pos);
                        slot.SetItem(item);
                    }
                }

                if ((mask & InventorySlotFlags.ISF_EQUIPMENT_APPEARANCE) != 0)
                {
                    ushort count = br.ReadUInt16();
                    for (ushort i = 0; i < count; ++i)
                    {
                        ushort pos = br.ReadUInt16();

                        uint id = br.ReadUInt32();
                        ItemType type = (ItemType)br.ReadUInt16();
                        uint kind = br.ReadUInt32();

                        Item item = mBattle.AddItem(id, type, kind);
                        item.Read(br);

                        ItemSlot slot = mInventory.GetEquipmentSlots().GetSlot(pos);
                        slot.SetItem(item);
                    }
                }
            }
            #endregion

            MarkItemsDirty(mask);
        }

        #endregion

        #region Raycasting

        public UnitVisual GetVisual() { return mVisual; }

        #endregion       

        protected void UpdateDeathState(float deltaTime) { mDeathStateDelta += deltaTime; }

        protected void UpdateKnockdown(float deltaTime)
        {
            // A DOWN unit that nobody is reviving loses mDownHealthLossSpeed per second.
            // lockDeathState stops this drain from changing the death state, so death is always
            // false here. The battle receives the damage with no attacker.
            if (IsDown() && !IsBeingRevived())
            {
                float damage = mData.mDownHealthLossSpeed * deltaTime;
                bool death = TakeDamage(damage, 0.0f, true);
                mBattle.HandleUnitDamaged(null, this, damage, death);
            }
        }

        protected void UpdateCombatState(float deltaTime)
        {
            // Example: with a leave time of 5, a unit last hit 5.1 seconds ago returns to IDLE.
            if (mCombatState == CombatState.COMBAT)
            {
                mCombatStateDelta += deltaTime;
                if (mCombatStateDelta > Defines.UNIT_LAEVE_COMBAT_TIME)
                    SetCombatState(CombatState.IDLE);
            }
        }

        public void UpdateAuraApply(float deltaTime)
        {
            // Keeps two condition auras in step with state, touching mAuras only when an aura must
            // appear or vanish, so modifiers are not reapplied every frame. ART_101 is present
            // while a living unit with a BSK_1 set has health at or below the set's first value
            // times max health. ART_102 is present for AK_1 while alive, out of combat and not at
            // full shield. It is also present for AK_2 while alive, out of combat and below the
            // ability's first value times max health.
            bool yes;
            AuraType art;

            yes = false;
            art = AuraType.ART_101;
            if (mBadgeSet != null && (int)mBadgeSet.mKind == (int)BadgeSetKind.BSK_1 && IsAlive() && GetHealth() <= mStats.mMaxHealth * mBadgeSet.mData[0])
                yes = true;

            if (HasAura(art) != yes)
            {
                if (yes)
                    InsertAura(new Aura(art, 0.0f, 0.0f));
                else
                    RemoveAura(art);
            }

            yes = false;
            art = AuraType.ART_102;
            if ((int)mAbility.mKind == (int)AbilityKind.AK_1)
            {
                if (IsAlive() && !IsCombating() && !Mathf.Approximately(mStats.mShield, mStats.mMaxShield))
                    yes = true;
            }
            else if ((int)mAbility.mKind == (int)AbilityKind.AK_2)
            {
                if (IsAlive() && !IsCombating())
                {
                    float diff = mStats.mMaxHealth * mAbility.mData[0];
                    if (mStats.mHealth < diff)
                        yes = true;
                }
            }

            if (HasAura(art) != yes)
            {
                if (yes)
                    InsertAura(new Aura(art, 0.0f, 0.0f));
                else
                    RemoveAura(art);
            }
        }

        public void UpdateAuras(float deltaTime)
        {
            // Expired types are collected first and removed after the loop, because removing from
            // mAuras while enumerating it would throw.
            List<AuraType> expireds = new List<AuraType>();
            foreach (KeyValuePair<AuraType, Aura> entry in mAuras)
            {
                entry.Value.Update(deltaTime);
                if (entry.Value.IsExpired())
                    expireds.Add(entry.Value.GetAuraType());
            }

            foreach (AuraType type in expireds)
                RemoveAura(type);
        }

        protected void UpdateExtraImpulse(float deltaTime)
        {
            // Example: a duration of 0.5 with frames of 0.2 leaves 0.3 and then 0.1, so the
            // impulse applies in two frames. The third frame drops below zero and ends it before
            // UpdateMove runs.
            if (mExtraImpulseApplying)
            {
                mExtraImpulseDelta -= deltaTime;
                if (mExtraImpulseDelta < 0.0f)
                    mExtraImpulseApplying = false;
            }
        }

        protected void UpdateMove(float deltaTime)
        {
            // Physics only moves the body. When the rigidbody moved, its transform position is
            // copied back into mPosition with y forced to the map height, and the velocity is
            // rebuilt from zero each frame. A Player combatant that is not loaded keeps its stored
            // position unless an extra impulse is running. New velocity, the extra impulse plus
            // speed along the move direction, is set only before the battle ends and while not
            // casting, sniping or mounted.
            if (!Mathf.Approximately(mRigidbody.velocity.magnitude, 0.0f))
            {
                // NOTE: Do not update position in Unity3D physics since it's expensive.
                //   For now we only use physics to detect obstacles.

                bool loaded = true;
                Player player = mCombatant as Player;
                if (player != null)
                    loaded = player.IsLoaded();

                Vector3 position = Vector3.zero;
                if (loaded || mExtraImpulseApplying)
                    position = mGameObject.transform.position;
                else
                    position = mPosition;

                position.y = mBattle.GetMap().mHeight;
                SetPosition(position, false);
            }

            mRigidbody.velocity = Vector3.zero;
            if ((int)mBattle.GetState() < (int)Battle.State.ENDED && !IsCasting() && !IsSniping() && !IsMounted())
            {
                if (mExtraImpulseApplying)
                    mRigidbody.velocity += mExtraImpulse;

                if (mMoving)
                {
                    Vector3 momentum = Quaternion.AngleAxis(mMoveDirection, Vector3.up) * Vector3.forward;
                    /*
                     * Multiply the quaternion representing the movement direction times the velocoty
                     * scalar times the unit vector forward to produce the final movement vector.
                     */
                    momentum.Normalize();
                    momentum *= GetSpeed();

                    mRigidbody.velocity += momentum;
                }
            }
        }

        protected void UpdateOperator(float deltaTime)
        {
            // An operator that is leaving is replaced by a freshly auto-picked weapon instead of
            // being updated.
            if (mOperator != null)
            {
                if (mOperator.IsLeaving())
                    SwitchWeapon(true, Defines.INVALID_ID);
                else
                    mOperator.Update(deltaTime);
            }
        }

        protected virtual void UpdateRevive(float deltaTime)
        {
            // Each timer runs only while its link is set.
            if (IsBeingRevived())
                mReviveDelta += deltaTime;

            if (IsReviving())
                mRevivedDelta += deltaTime;
        }

        #region Handlers

        protected void HandleShieldChanged()
        {
            mVisual.HandleShieldChanged();
        }

        protected virtual void HandleMoved(float dist, bool teleport)
        {
            // mBattle is told of every move. mCombatant stays null until SetCombatant, so it is
            // checked first.
            mBattle.HandleUnitMoved(this);

            if (mCombatant != null)
                mCombatant.HandleMoved(dist, teleport);
        }

        protected virtual void HandleTurned()
        {
            mBattle.HandleUnitTurned(this);

            if (mCombatant != null)
                mCombatant.HandleTurned();
        }

        protected void HandleStorageChanged()
        {
            // Only refreshes open GUIs. Storage changes do not alter derived stats or capacity
            // here.
            GUIEntityWeaponBar weaponbar = GUISystem.Instance.GetEntity<GUIEntityWeaponBar>();
            if (weaponbar != null)
                weaponbar.HandleItemsChanged(this);

            GUIEntityInventory inv = GUISystem.Instance.GetEntity<GUIEntityInventory>();
            if (inv != null)
                inv.HandleItemsChanged(this, false);

            GUIEntityActionTip tip = GUISystem.Instance.GetEntity<GUIEntityActionTip>();
            if (tip != null)
                tip.HandleItemsChanged(this);
        }

        protected void HandleStorageDropped(Item item, uint count)
        {
            // If the dropped item was the held one, a new weapon is picked, even when only part of
            // the stack left.
            if (mWeapon == item)
                SwitchWeapon(true, Defines.INVALID_ID);
        }

        protected void HandleWeaponsChanged()
        {
            // Weapon skins can change storage capacity, so it is recomputed and the result passed
            // to the inventory GUI.
            bool capacityChanged = CalcStorageCapacity();

            mVisual.HandleItemsChanged();

            GUIEntityWeaponBar weaponbar = GUISystem.Instance.GetEntity<GUIEntityWeaponBar>();
            if (weaponbar != null)
                weaponbar.HandleItemsChanged(this);

            GUIEntityInventory inv = GUISystem.Instance.GetEntity<GUIEntityInventory>();
            if (inv != null)
                inv.HandleItemsChanged(this, capacityChanged);

            GUIEntityActionTip tip = GUISystem.Instance.GetEntity<GUIEntityActionTip>();
            if (tip != null)
                tip.HandleItemsChanged(this);
        }

        protected void HandleWeaponEquipped(Item item, Item replaced)
        {
            // The new weapon is held when the hand was empty or held the item it replaced. Any
            // replacement counts as a weapon swap in the score.
            if (mWeapon == null || mWeapon == replaced)
                SwitchWeapon(false, item.GetID());

            if (replaced != null)
                mCombatant.GetBattleScore().mWeaponSwaps++;
        }

        protected void HandleWeaponDropped(Item item)
        {
            if (mWeapon == item)
                SwitchWeapon(true, Defines.INVALID_ID);
        }

        protected void HandleWeaponChanged(Item item)
        {
            // A gun's attachments changed, so its stats are recalculated before the GUIs refresh.
            ItemGun gun = item as ItemGun;
            if (gun != null)
                gun.RecalcStats();

            GUIEntityWeaponBar weaponbar = GUISystem.Instance.GetEntity<GUIEntityWeaponBar>();
            if (weaponbar != null)
                weaponbar.HandleItemsChanged(this);

            GUIEntityInventory inv = GUISystem.Instance.GetEntity<GUIEntityInventory>();
            if (inv != null)
                inv.HandleItemsChanged(this, false);

            GUIEntityActionTip tip = GUISystem.Instance.GetEntity<GUIEntityActionTip>();
            if (tip != null)
                tip.HandleItemsChanged(this);
        }

        protected void HandleEquipmentsChanged()
        {
            // Equipment affects skin health, set medic bonuses and capacity, so all three are
            // recomputed before the visuals and GUIs refresh.
            CalcMaxHealth();
            CalcMedic();

            bool capacityChanged = CalcStorageCapacity();

            mVisual.HandleItemsChanged();

            GUIEntityWeaponBar weaponbar = GUISystem.Instance.GetEntity<GUIEntityWeaponBar>();
            if (weaponbar != null)
                weaponbar.HandleItemsChanged(this);

            GUIEntityInventory inv = GUISystem.Instance.GetEntity<GUIEntityInventory>();
            if (inv != null)
                inv.HandleItemsChanged(this, capacityChanged);

            GUIEntityActionTip tip = GUISystem.Instance.GetEntity<GUIEntityActionTip>();
            if (tip != null)
                tip.HandleItemsChanged(this);
        }

        #endregion

        #region Loot&Drop&Move

        #region Loot

        protected bool LootToStorage(ItemSlot src, BinaryReader br)
        {
            // Weapons and equipment never go to storage. While the source still holds items, each
            // pass moves as much as the slot returned for that kind can take. When no slot is left
            // the loop stops, and the partial loot still counts as success. For the local unit, a
            // looted attachment is then offered to a free gun slot.
            if (Utility.IsEquippableWeapon(src.GetItem().GetItemType()))
                return false;

            if (src.GetItem().GetItemType() == ItemType.IT_EQUIPMENT)
                return false;

            // With no room at all for this item, the loot fails before anything moves.
            if (mInventory.GetStorageCapacityForItem(src.GetItem()) <= 0)
                return false;

            Item itemObj = src.GetItem();
            while (src.GetItem() != null && src.GetItem().GetCount() > 0)
            {
                ItemSlot dest = mInventory.GetStorageSlotForItem(src.GetItem().GetItemType(), src.GetItem().GetKind());
                if (dest != null)
                {
                    uint capacity = dest.GetCapacityForItem(src.GetItem());
                    uint count = System.Math.Min(src.GetItem().GetCount(), capacity);
                    if (!MoveItem(src, dest, count, false, br))
                    {
                        return false;
                    }
                }
                else
                {
                    break;
                }
            }

            HandleStorageChanged();

            if (itemObj.GetItemType() == ItemType.IT_ATTACHMENT
                && Utility.GetLocalUnit() == this)
            {
                TryAutoUseAttachment(itemObj as ItemAttachment);
            }

            return true;
        }

        protected bool LootToWeapon(ItemSlot src, ushort destPos, BinaryReader br)
        {
            // If the new weapon's skin capacity is lower than the replaced one's, storage must
            // first be able to lose the difference, freeing space if needed, or the loot fails.
            // Example: old 10 and new 4 require room for the loss computed from 6. MoveItem drops
            // any replaced weapon, so br is read in order: that drop's records, then the skin
            // record.
            if (!Utility.IsEquippableWeapon(src.GetItem().GetItemType()))
                return false;

            if (!Utility.IsSuitable(src.GetItem().GetItemType(), src.GetItem().GetSubType(), (WeaponSlot)destPos))
                return false;

            ItemSlot dest = mInventory.GetWeaponSlot(destPos);
            if (dest == null)
                return false;

            Item item = src.GetItem();
            Item replaced = dest.GetItem();
            if (replaced != null)
            {
                ItemSkinnable skinnable = item as ItemSkinnable;
                ItemSkinnable skinnableReplaced = replaced as ItemSkinnable;
                if (skinnable != null &&  skinnableReplaced != null)
                {
                    float newCapacity = skinnable.GetSkinAttribute(SkinAttribute.SA_CAPACITY);
                    float oldCapacity = skinnableReplaced.GetSkinAttribute(SkinAttribute.SA_CAPACITY);
                    if (newCapacity < oldCapacity)
                    {
                        ushort capacityLoss = mInventory.CalcStorageCapacityLoss(oldCapacity - newCapacity);
                        if (!mInventory.IsStorageCapacityFree(capacityLoss))
                        {
                            if (!mInventory.FreeStorageCapacity(capacityLoss))
                                return false;

                            HandleStorageChanged();
                        }
                    }
                }
            }

            if (!MoveItem(src, dest, src.GetItem().GetCount(), false, br))
                return false;

            ApplyItemSkin(item, br);
            HandleWeaponEquipped(item, replaced);
            HandleWeaponsChanged();

            // Local unit only: attachments already in storage are fitted to the new gun.
            if (Utility.GetLocalUnit() == this)
            {
                TryAutoUseAttachmentForWeapon(dest);
            }

            return true;
        }

        protected bool LootToEquipment(ItemSlot src, ushort destPos, BinaryReader br)
        {
            // Uses the same capacity guard as weapons, comparing each item's capacity plus skin
            // capacity. The new item is told it was looted and the replaced one that it was
            // dropped.
            if (src.GetItem().GetItemType() != ItemType.IT_EQUIPMENT)
                return false;

            if (!Utility.IsSuitable(src.GetItem().GetItemType(), src.GetItem().GetSubType(), (EquipmentSlot)destPos))
                return false;

            ItemSlot dest = mInventory.GetEquipmentSlot(destPos);
            if (dest == null)
                return false;

            Item item = src.GetItem();
            Item replaced = dest.GetItem();
            if (replaced != null)
            {
                ItemEquipment newEq = item as ItemEquipment;
                ItemEquipment oldEq = replaced as ItemEquipment;
                if (newEq != null && oldEq != null)
                {
                    float newCapcity = newEq.GetCapacity() + newEq.GetSkinAttribute(SkinAttribute.SA_CAPACITY);
                    float oldCapcity = oldEq.GetCapacity() + oldEq.GetSkinAttribute(SkinAttribute.SA_CAPACITY);
                    if (newCapcity < oldCapcity)
                    {
                        ushort capacityLoss = mInventory.CalcStorageCapacityLoss(oldCapcity - newCapcity);
                        if (!mInventory.IsStorageCapacityFree(capacityLoss))
                        {
                            if (!mInventory.FreeStorageCapacity(capacityLoss))
                                return false;

                            HandleStorageChanged();
                        }
                    }
                }
            }

            if (!MoveItem(src, dest, src.GetItem().GetCount(), false, br))
                return false;

            ApplyItemSkin(item, br);
            ItemEquipment ei = item as ItemEquipment;
            if (ei != null)
                ei.HandleLootToUnit(this);

            if (replaced != null)
            {
                ItemEquipment er = replaced as ItemEquipment;
                if (er != null)
                    er.HandleDropFromUnit(this);
            }

            HandleEquipmentsChanged();

            return true;
        }

        protected bool LootToAttachment(ItemSlot src, ushort destHostPos, ushort destPos, BinaryReader br)
        {
            // The loot goes straight onto a gun's attachment slot when the attachment suits that
            // gun and slot.
            ItemAttachment ia = src.GetItem() as ItemAttachment;
            if (ia == null)
                return false;

            ItemSlot hs = mInventory.GetWeaponSlot(destHostPos);
            if (hs == null)
                return false;

            ItemGun hw = hs.GetItem() as ItemGun;
            if (hw == null)
                return false;

            if (!Utility.IsSuitable(ia.GetData(), hw.GetData(), destPos))
                return false;

            ItemSlot dest = hw.GetAttachmentSlot(destPos);
            if (dest == null)
                return false;

            if (!MoveItem(src, dest, ia.GetCount(), false, br))
                return false;

            HandleWeaponChanged(hw);

            return true;
        }

        #endregion

        #region Drop

        protected bool DropFromStorage(ushort pos, uint count, BinaryReader br)
        {
            // Drops count from a storage stack. Dropping the held item switches weapon.
            ItemSlot slot = mInventory.GetStorageSlot(pos);
            if (slot == null)
                return false;

            Item item = slot.GetItem();
            if (item == null)
                return false;

            if (!DropItem(slot, count, br))
                return false;

            HandleStorageDropped(item, count);
            HandleStorageChanged();

            return true;
        }

        protected bool DropFromWeapon(ushort pos, BinaryReader br)
        {
            // Losing the weapon's skin capacity must not overflow storage, so space is freed first
            // or the drop fails.
            ItemSlot slot = mInventory.GetWeaponSlot(pos);
            if (slot == null)
                return false;

            Item item = slot.GetItem();
            if (item == null)
                return false;

            ItemSkinnable skinnable = item as ItemSkinnable;
            if (skinnable != null)
            {
                ushort capacityLoss = mInventory.CalcStorageCapacityLoss(skinnable.GetSkinAttribute(SkinAttribute.SA_CAPACITY));
                if (!mInventory.IsStorageCapacityFree(capacityLoss))
                {
                    if (!mInventory.FreeStorageCapacity(capacityLoss))
                        return false;

                    HandleStorageChanged();
                }
            }

            if (!DropItem(slot, item.GetCount(), br))
                return false;

            HandleWeaponDropped(item);
            HandleWeaponsChanged();

            return true;
        }

        protected bool DropFromEquipment(ushort pos, BinaryReader br)
        {
            // Same guard for equipment, counting its own capacity plus its skin capacity.
            ItemSlot slot = mInventory.GetEquipmentSlot(pos);
            if (slot == null)
                return false;

            Item item = slot.GetItem();
            if (item == null)
                return false;

            ItemEquipment equipment = item as ItemEquipment;
            if (equipment != null)
            {
                ushort capacityLoss = mInventory.CalcStorageCapacityLoss(equipment.GetCapacity() + equipment.GetSkinAttribute(SkinAttribute.SA_CAPACITY));
                if (!mInventory.IsStorageCapacityFree(capacityLoss))
                {
                    if (!mInventory.FreeStorageCapacity(capacityLoss))
                        return false;

                    HandleStorageChanged();
                }
            }

            if (!DropItem(slot, item.GetCount(), br))
                return false;

            if (equipment != null)
                equipment.HandleDropFromUnit(this);

            HandleEquipmentsChanged();

            return true;
        }

        protected bool DropFromAttachment(ushort hostPos, ushort pos, BinaryReader br)
        {
            ItemSlot hs = mInventory.GetWeaponSlot(hostPos);
            if (hs == null)
                return false;

            ItemGun hw = hs.GetItem() as ItemGun;
            if (hw == null)
                return false;

            ItemSlot slot = hw.GetAttachmentSlot(pos);
            if (slot == null)
                return false;

            Item item = slot.GetItem();
            if (item == null)
                return false;

            if (!DropItem(slot, item.GetCount(), br))
                return false;

            HandleWeaponChanged(hw);

            return true;
        }

        #endregion

        #region Move

        protected bool MoveStorageToStorage(ushort srcPos, ushort destPos, uint count, BinaryReader br)
        {
            // Swapping is allowed, so moving onto a different item exchanges the two slots.
            ItemSlot src = mInventory.GetStorageSlot(srcPos);
            if (src == null)
                return false;

            ItemSlot dest = mInventory.GetStorageSlot(destPos);
            if (dest == null)
                return false;

            if (src == dest)
                return false;

            if (!MoveItem(src, dest, count, true, br))
                return false;

            HandleStorageChanged();

            return true;
        }

        protected bool MoveStorageToAttachment(ushort srcPos, ushort destHostPos, ushort destPos, BinaryReader br)
        {
            // The whole stack moves. An attachment already in the gun slot is swapped back into
            // storage.
            ItemSlot src = mInventory.GetStorageSlot(srcPos);
            if (src == null)
                return false;

            ItemAttachment item = src.GetItem() as ItemAttachment;
            if (item == null)
                return false;

            ItemSlot hs = mInventory.GetWeaponSlot(destHostPos);
            if (hs == null)
                return false;

            ItemGun hw = hs.GetItem() as ItemGun;
            if (hw == null)
                return false;

            if (!Utility.IsSuitable(item.GetData(), hw.GetData(), destPos))
                return false;

            ItemSlot dest = hw.GetAttachmentSlot(destPos);
            if (dest == null)
                return false;

            if (!MoveItem(src, dest, item.GetCount(), true, br))
                return false;

            HandleStorageChanged();
            HandleWeaponChanged(hw);

            return true;
        }

        protected bool MoveWeaponToWeapon(ushort srcPos, ushort destPos, BinaryReader br)
        {
            ItemSlot src = mInventory.GetWeaponSlot(srcPos);
            if (src == null)
                return false;

            Item item = src.GetItem();
            if (item == null)
                return false;

            if (!Utility.IsSuitable(item.GetItemType(), item.GetSubType(), (WeaponSlot)destPos))
                return false;

            ItemSlot dest = mInventory.GetWeaponSlot(destPos);
            if (dest == null)
                return false;

            if (src == dest)
                return false;

            if (!MoveItem(src, dest, item.GetCount(), true, br))
                return false;

            HandleWeaponsChanged();

            return true;
        }

        protected bool MoveAttachmentToStorage(ushort srcHostPos, ushort srcPos, ushort destPos, BinaryReader br)
        {
            // An item already in the target storage slot would be swapped onto the gun, so it must
            // be an attachment suited to the source slot; anything else blocks the move.
            ItemSlot hs = mInventory.GetWeaponSlot(srcHostPos);
            if (hs == null)
                return false;

            ItemGun hw = hs.GetItem() as ItemGun;
            if (hw == null)
                return false;

            ItemSlot src = hw.GetAttachmentSlot(srcPos);
            if (src == null)
                return false;

            Item item = src.GetItem();
            if (item == null)
                return false;

            ItemSlot dest = mInventory.GetStorageSlot(destPos);
            if (dest == null)
                return false;

            if (dest.GetItem() != null)
            {
                ItemAttachment incompatible = dest.GetItem() as ItemAttachment;
                if (incompatible != null)
                {
                    if (!Utility.IsSuitable(incompatible.GetData(), hw.GetData(), srcPos))
                        return false;
                }
                else
                    return false;
            }

            if (!MoveItem(src, dest, item.GetCount(), true, br))
                return false;

            HandleWeaponChanged(hw);
            HandleStorageChanged();

            return true;
        }

        protected bool MoveAttachmentToAttachment(ushort srcHostPos, ushort srcPos, ushort destHostPos, ushort destPos, BinaryReader br)
        {
            // Both directions are checked because the items swap: the source must fit the
            // destination slot, and any attachment there must fit the source slot.
            ItemSlot hsSrc = mInventory.GetWeaponSlot(srcHostPos);
            if (hsSrc == null)
                return false;

            ItemGun hwSrc = hsSrc.GetItem() as ItemGun;
            if (hwSrc == null)
                return false;

            ItemSlot src = hwSrc.GetAttachmentSlot(srcPos);
            if (src == null)
                return false;

            ItemAttachment itemSrc = src.GetItem() as ItemAttachment;
            if (itemSrc == null)
                return false;

            ItemSlot hsDest = mInventory.GetWeaponSlot(destHostPos);
            if (hsDest == null)
                return false;

            ItemGun hwDest = hsDest.GetItem() as ItemGun;
            if (hwDest == null)
                return false;

            if (!Utility.IsSuitable(itemSrc.GetData(), hwDest.GetData(), destPos))
                return false;

            ItemSlot dest = hwDest.GetAttachmentSlot(destPos);
            if (dest == null)
                return false;

            ItemAttachment itemDest = dest.GetItem() as ItemAttachment;
            if (itemDest != null && !Utility.IsSuitable(itemDest.GetData(), hwSrc.GetData(), srcPos))
                return false;

            if (src == dest)
                return false;

            if (!MoveItem(src, dest, itemSrc.GetCount(), true, br))
                return false;

            HandleWeaponChanged(hwSrc);
            HandleWeaponChanged(hwDest);

            return true;
        }

        protected void TryAutoUseAttachment(ItemAttachment attachment)
        {
            // Looks up the attachment's storage slot and, when a gun has a free compatible slot,
            // asks the local controller to move it there.
            LocalController controller = Utility.GetLocalController();
            Unit unit = controller.GetUnit();
            ItemSlot storageSlot = unit.GetInventory().GetStorageSlotByItem(attachment.GetID());
            ushort hostPos = 0;
            ushort pos = 0;
            if (controller.GetUnit().PickFreeSlotForAttachment(attachment, ref hostPos, ref pos))
            {
                controller.MoveItem(
                    ItemSlotType.IST_STORAGE,
                    0,
                    storageSlot.GetPosition(),
                    ItemSlotType.IST_ATTACHMENT,
                    hostPos,
                    pos,
                    attachment.GetCount());
            }
        }

        protected void TryAutoUseAttachmentForWeapon(ItemSlot weaponSlot)
        {
            // For each attachment in storage, finds a free compatible slot on this gun and asks
            // the controller to move it. Here hostPos holds the attachment slot position and
            // destPos the weapon slot position. Requested attachment slots are remembered, so two
            // storage items are not sent to the same slot in one pass.
            LocalController controller = Utility.GetLocalController();
            Unit unit = controller.GetUnit();
            ItemGun gun = weaponSlot.GetItem() as ItemGun;
            if (gun == null)
            {
                return;
            }

            ushort destPos = weaponSlot.GetPosition();
            List<ushort> conflictAttachmentPos = new List<ushort>();

            ItemSlotManager sm = unit.GetInventory().GetStorageSlots();
            List<ItemSlot> storageItemSlots = new List<ItemSlot>();
            sm.GetSlotsWithItem(ref storageItemSlots);
            foreach (ItemSlot storageSlot in storageItemSlots)
            {
                Item storageItem = storageSlot.GetItem();

                if (storageItem.GetItemType() == ItemType.IT_ATTACHMENT)
                {
                    ItemSlot destSlot = gun.GetFreeAttachmentSlotForItem(storageItem as ItemAttachment);
                    if (destSlot != null)
                    {
                        ushort hostPos = destSlot.GetPosition();
                        if (!conflictAttachmentPos.Contains(hostPos))
                        {
                            controller.MoveItem(
                                ItemSlotType.IST_STORAGE,
                                0,
                                storageSlot.GetPosition(),
                                ItemSlotType.IST_ATTACHMENT,
                                destPos,
                                hostPos,
                                storageItem.GetCount());
                            conflictAttachmentPos.Add(hostPos);
                        }
                    }
                }
            }
        }

        #endregion

        protected bool DropItem(ItemSlot slot, uint count, BinaryReader br)
        {
            // A whole stack moves the item object itself into the loot. A partial drop reads a new
            // item id from br, creates a stack of count and reduces the original. Example:
            // dropping 10 from 30 sends a new 10 to the loot and leaves 20. br then supplies the
            // loot id and data, the loot is shown, and the open GUIs are told.
            if (slot.GetItem() == null)
                return false;

            if (count > slot.GetItem().GetCount())
                return false;

            Item item = null;
            if (count == slot.GetItem().GetCount())
            {
                item = slot.GetItem();
                slot.SetItem(null);
            }
            else
            {
                uint id = br.ReadUInt32();
                item = mBattle.AddItem(id, slot.GetItem().GetItemType(), slot.GetItem().GetKind());
                item.SetCount(count);

                slot.GetItem().SetCount(slot.GetItem().GetCount() - count);
            }

            uint lootID = br.ReadUInt32();
            Loot l = mBattle.AddLoot(lootID, true);
            l.Read(br);
            l.AddSlot(item);
            l.GetVisual().Load();

            GUIEntityLoot loot = GUISystem.Instance.GetEntity<GUIEntityLoot>();
            if (loot != null)
                loot.HandleAddLoot(l);

            GUIEntityInventory inv = GUISystem.Instance.GetEntity<GUIEntityInventory>();
            if (inv != null)
                inv.HandleLootChanged(l);

            GUIEntityInventoryLoots invs = GUISystem.Instance.GetEntity<GUIEntityInventoryLoots>();
            if (invs != null)
                invs.HandleLootChanged(l);

            GUIEntityActionTip tip = GUISystem.Instance.GetEntity<GUIEntityActionTip>();
            if (tip != null)
                tip.HandleLootChanged(l);

            return true;
        }

        protected bool MoveItem(ItemSlot src, ItemSlot dest, uint count, bool swap, BinaryReader br)
        {
            // Moves count items between slots. Into an empty slot, the whole stack moves, or a
            // split reads a new id from br and may take up to one stack's worth. Onto the same
            // kind, items merge if room remains; a full destination instead swaps, or without swap
            // drops the occupant to the ground. Onto a different kind only a whole stack moves,
            // with the same swap-or-drop choice. Example: moving 8 onto 20 of 30 gives 28 and
            // leaves 7 of 15; moving all 15 fails, since only 10 fit.
            if (src.GetItem() == null)
                return false;

            if (count > src.GetItem().GetCount())
                return false;

            if (dest.GetItem() == null)
            {
                if (count == src.GetItem().GetCount())
                {
                    dest.SetItem(src.GetItem());
                    src.SetItem(null);
                }
                else if (count <= src.GetItem().GetStackable())
                {
                    uint id = br.ReadUInt32();

                    Item item = mBattle.AddItem(id, src.GetItem().GetItemType(), src.GetItem().GetKind());
                    item.SetCount(count);
                    dest.SetItem(item);

                    src.GetItem().SetCount(src.GetItem().GetCount() - count);
                }
                else
                    return false;
            }
            else
            {
                if (src.GetItem().IsSameKind(dest.GetItem()))
                {
                    if (dest.GetItem().GetCount() >= dest.GetItem().GetStackable())
                    {
                        if (count == src.GetItem().GetCount())
                        {
                            if (swap)
                            {
                                Item temp = dest.GetItem();
                                dest.SetItem(src.GetItem());
                                src.SetItem(temp);
                            }
                            else
                            {
                                DropItem(dest, dest.GetItem().GetCount(), br);
                                dest.SetItem(src.GetItem());
                                src.SetItem(null);
                            }
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        if (count <= dest.GetItem().GetStackable() - dest.GetItem().GetCount())
                        {
                            dest.GetItem().SetCount(dest.GetItem().GetCount() + count);
                            src.GetItem().SetCount(src.GetItem().GetCount() - count);

                            if (src.GetItem().GetCount() <= 0)
                            {
                                mBattle.RemoveItem(src.GetItem().GetID());
                                src.SetItem(null);
                            }
                        }
                        else
                            return false;
                    }
                }
                else
                {
                    if (count == src.GetItem().GetCount())
                    {
                        if (swap)
                        {
                            Item temp = dest.GetItem();
                            dest.SetItem(src.GetItem());
                            src.SetItem(temp);
                        }
                        else
                        {
                            DropItem(dest, dest.GetItem().GetCount(), br);
                            dest.SetItem(src.GetItem());
                            src.SetItem(null);
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        #endregion
    }
}
