using System;
using System.IO;
using UnityEngine;
using System.Collections.Generic;
using CS.Navigation;

namespace CS
{
	/// <summary>
	/// Base battle: the protected Handle* lifecycle hooks (HandlePrepared, HandleLoaded,
	/// HandleBegin, HandlePreEnd, HandleEnd, HandleUnitDown and others) are empty or minimal here
	/// and are virtual, as are Setup, Destroy, Update, HandleMessages and NeedPreload, so a derived
	/// battle extends behaviour by overriding them and calling back into this class where needed.
	/// </summary>
	public class Battle
	{
		/// <summary>
		/// mState starts at PREPARING, the default enum value. The transitions made in this class
		/// are BattlePrepared to PREPARED, MSG_BATTLE_PRELOADED to PRELOADED, BattleLoaded to
		/// LOADED, BattleBegin to RUNNING, BattleEnd to ENDED and BattleClose to CLOSED; SetState
		/// itself accepts any value in any order.
		/// </summary>
		public enum State { PREPARING, PREPARED, PRELOADED, LOADED, RUNNING, ENDED, CLOSED }

        public static float LoadingTime = 60;

		/// <summary>
		/// Starts at INVALID_ID and is replaced by the id given to the constructor.
		/// </summary>
		protected uint mID = Defines.INVALID_ID;
		protected BattleInfo mInfo;
        /// <summary>
        /// Rule switches read and written through the paired Is/Set accessors. Defaults: ammo is
        /// consumed, knockdown and spectating are on, loot and vehicle expiry are off; this class
        /// only stores them.
        /// </summary>
        protected bool mAmmoConsumable = true;
        protected bool mKnockdownEnabled = true;
        protected bool mLootExpireEnabled = false;
        protected bool mVehicleExpireEnabled = false;
        protected bool mSpectateEnabled = true;
		/// <summary>
		/// mStateTimeStamp holds the realtime clock reading at the last SetState and is what
		/// GetStateDelta measures from. mStateDelta is a separate counter: both SetState overloads
		/// and SetStateDelta assign it and UpdateState adds frame time to it.
		/// </summary>
		protected State mState;
		protected float mStateDelta;
		protected float mStateTimeStamp;
        protected float mTime;
		protected MapData mMap;
		protected BoxCollider mTerrain;
        /// <summary>
        /// Scene objects are keyed by their marker ID; a repeated ID replaces the earlier entry
        /// rather than adding a second one.
        /// </summary>
        protected Dictionary<uint, Obstacle> mObstacles = new Dictionary<uint, Obstacle>();
        protected Dictionary<uint, ObstacleGroup> mObstacleGroups = new Dictionary<uint, ObstacleGroup>();
        protected List<Shelter> mShelters = new List<Shelter>();
        protected Dictionary<uint, Doorway> mDoorways = new Dictionary<uint, Doorway>();
        /// <summary>
        /// Server-created entities live in lists and are found by walking the list and comparing
        /// GetID, so each lookup is one pass and a repeated ID resolves to the earliest entry.
        /// </summary>
        protected List<Loot> mLoots = new List<Loot>();
        protected List<Item> mItems = new List<Item>();
		protected List<Unit> mUnits = new List<Unit>();
		protected List<Bullet> mBullets = new List<Bullet>();
		protected List<Throwable> mThrowables = new List<Throwable>();
		protected List<Vehicle> mVehicles = new List<Vehicle>();
		protected List<Creature> mCreatures = new List<Creature>();
		protected List<Player> mPlayers = new List<Player>();
		protected List<Bot> mBots = new List<Bot>();
        /// <summary>
        /// Built by SetupNavigation during HandleSceneLoaded; until the scene has loaded
        /// GetNavigation returns null.
        /// </summary>
        protected CS.Navigation.GraphManager mNavigation;
        protected BattleVisual mVisual;
        /// <summary>
        /// Cache written by Calt_SmalleartAngleEnemy and SetLineSmalleartAngleEnemy and read back
        /// by GetLineSmallestAngleEnemy.
        /// </summary>
        private Creature m_smallestangleenemy = null;

        /// <summary>
        /// The map data is fetched once from MapDataManager using the map field of the BattleInfo;
        /// mMap is not reassigned anywhere else in this class, so the map is fixed for the battle's
        /// lifetime.
        /// </summary>
        public Battle(uint id, BattleInfo info)
        {
            mID = id;
            mInfo = info;
            mMap = MapDataManager.Instance.GetData(mInfo.mMap);
        }

        /// <summary>
        /// mVisual is created here, and Update, Destroy and HandleSceneLoaded dereference it, so
        /// Setup has to run before any of them.
        /// </summary>
        public virtual void Setup()
        {
            mVisual = new BattleVisual(this);
        }

        /// <summary>
        /// Tears the world down in a fixed order: obstacles, obstacle groups, loots, units,
        /// bullets, throwables, vehicles, creatures, each collection destroyed element by element
        /// and then cleared, and the battle visual last. Destroying inside foreach is fine because
        /// the collection is only cleared after its loop ends.
        /// </summary>
        public virtual void Destroy()
        {
            foreach (var elem in mObstacles)
            {
                Obstacle obstacle = elem.Value;
                obstacle.Destroy();
            }
            mObstacles.Clear();
            foreach (var elem in mObstacleGroups)
            {
                ObstacleGroup obstacleGroup = elem.Value;
                obstacleGroup.Destroy();
            }
            mObstacleGroups.Clear();
            foreach (Loot loot in mLoots)
            {
                loot.Destroy();
            }
            mLoots.Clear();
            foreach (Unit unit in mUnits)
            {
                unit.Destroy();
            }
            mUnits.Clear();
            foreach (Bullet bullet in mBullets)
            {
                bullet.Destroy();
            }
            mBullets.Clear();
            foreach (Throwable throwable in mThrowables)
            {
                throwable.Destroy();
            }
            mThrowables.Clear();
            foreach (Vehicle vehicle in mVehicles)
            {
                vehicle.Destroy();
            }
            mVehicles.Clear();
            foreach (Creature creature in mCreatures)
            {
                creature.Destroy();
            }
            mCreatures.Clear();

            mVisual.Destroy();
        }

        public uint GetID()
        {
            return mID;
        }

        public BattleInfo GetInfo()
        {
            return mInfo;
        }

        public bool IsLootExpireEnabled()
        {
            return mLootExpireEnabled;
        }

        public void SetLootExpireEnabled(bool enabled)
        {
            mLootExpireEnabled = enabled;
        }

        public bool IsAmmoConsumable()
        {
            return mAmmoConsumable;
        }

        public void SetAmmoConsumable(bool consumable)
        {
            mAmmoConsumable = consumable;
        }

        public bool IsKnockdownEnabled()
        {
            return mKnockdownEnabled;
        }

        public void SetKnockdownEnabled(bool enabled)
        {
            mKnockdownEnabled = enabled;
        }

        public bool IsVehicleExpireEnabled()
        {
            return mVehicleExpireEnabled;
        }

        public void SetVehicleExpireEnabled(bool enabled)
        {
            mVehicleExpireEnabled = enabled;
        }

        public bool IsSpectateEnabled()
        {
            return mSpectateEnabled;
        }

        public void SetSpectateEnabled(bool enabled)
        {
            mSpectateEnabled = enabled;
        }

        public State GetState()
        {
            return mState;
        }

        /// <summary>
        /// Restarts the state clock: the counter is zeroed and the timestamp taken from the
        /// realtime clock, so GetStateDelta starts again from 0.
        /// </summary>
        public void SetState(State state)
        {
            mState = state;
            mStateDelta = 0;
            mStateTimeStamp = Time.realtimeSinceStartup;
        }

        /// <summary>
        /// Elapsed real time since the last SetState. Example: SetState at realtime 100.0 and a
        /// call at 102.5 returns 2.5. Because realtimeSinceStartup ignores Time.timeScale, the
        /// value keeps counting while the game is paused or slowed.
        /// </summary>
        public float GetStateDelta()
        {
            return Time.realtimeSinceStartup - mStateTimeStamp;
        }

        public void SetStateDelta(float stateDelta)
        {
            mStateDelta = stateDelta;
        }

        /// <summary>
        /// Used by BattlePrepared with the elapsed time sent by the server. The timestamp is still
        /// taken now, so GetStateDelta counts from this call; the stateDelta argument lives on only
        /// in mStateDelta.
        /// </summary>
        public void SetState(State state, float stateDelta)
        {
            mState = state;
            mStateDelta = stateDelta;
            mStateTimeStamp = Time.realtimeSinceStartup;
        }

        public float GetTime()
        {
            return mTime;
        }

        public void SetTime(float time)
        {
            mTime = time;
        }

        public virtual bool NeedPreload()
        {
            return false;
        }

        public MapData GetMap()
        {
            return mMap;
        }

        public Obstacle GetObstacle(uint id)
        {
            Obstacle obstacle = null;
            if (mObstacles.TryGetValue(id, out obstacle))
            {
                return obstacle;
            }
            return null;
        }

        /// <summary>
        /// Maps a physics collider back to its obstacle through the ObstacleMarker on the
        /// collider's own GameObject; a collider on a child object with no marker of its own yields
        /// null, as does a marker whose ID was never registered.
        /// </summary>
        public Obstacle GetObstacle(Collider collider)
        {
            Obstacle obstacle = null;
            ObstacleMarker marker = collider.gameObject.GetComponent<ObstacleMarker>();
            if (marker != null)
            {
                obstacle = GetObstacle(marker.id);
            }
            return obstacle;
        }

        /// <summary>
        /// GetComponentInParent searches the marker's own object and then its ancestors, so the
        /// nearest ObstacleGroupMarker at or above it decides the group. The group must already be
        /// registered, which is why HandleSceneLoaded runs SetupObstacleGroups before
        /// SetupObstacles; if it is not, the obstacle gets no destroyable from a group.
        /// </summary>
        public Obstacle AddObstacle(ObstacleMarker marker)
        {
            Obstacle obstacle = new Obstacle(this, marker);
            ObstacleGroupMarker groupMarker = marker.GetComponentInParent<ObstacleGroupMarker>();
            if (groupMarker != null)
            {
                ObstacleGroup group = GetObstacleGroup(groupMarker.id);
                if (group != null)
                {
                    obstacle.SetDestroyable(group);
                }
            }
            mObstacles[marker.id] = obstacle;
            return obstacle;
        }

        public ObstacleGroup GetObstacleGroup(uint id)
        {
            ObstacleGroup obstacleGroup = null;
            if (mObstacleGroups.TryGetValue(id, out obstacleGroup))
            {
                return obstacleGroup;
            }
            return null;
        }

        public ObstacleGroup AddObstacleGroup(ObstacleGroupMarker marker)
        {
            ObstacleGroup obstacleGroup = new ObstacleGroup(this, marker);
            mObstacleGroups[marker.id] = obstacleGroup;
            return obstacleGroup;
        }

        public List<Shelter> GetShelters()
        {
            return mShelters;
        }

        /// <summary>
        /// Finds every shelter whose volume contains the point: a zero-radius OverlapSphere on the
        /// shelter layer, with trigger colliders included, returns the colliders at the point, and
        /// each collider is matched to the first shelter that contains it. The HashSet keeps a
        /// shelter once even when several of its colliders are hit, and an empty set means the
        /// point is outside all shelters.
        /// </summary>
        public HashSet<Shelter> GetShelters(Vector3 point)
        {
            HashSet<Shelter> shelters = new HashSet<Shelter>();
            Collider[] colliders = Physics.OverlapSphere(point, 0.0f, LayerMask.GetMask(CollideLayer.CL_SHELTER), QueryTriggerInteraction.Collide);
            foreach (Collider collider in colliders)
            {
                foreach (Shelter shelter in mShelters)
                {
                    if (shelter.Contains(collider))
                    {
                        shelters.Add(shelter);
                        break;
                    }
                }
            }
            return shelters;
        }

        public Doorway GetDoorway(uint id)
        {
            Doorway doorway = null;
            if (mDoorways.TryGetValue(id, out doorway))
            {
                return doorway;
            }
            return null;
        }

        public Doorway AddDoorway(DoorwayMarker marker)
        {
            Doorway doorway = new Doorway(this, marker);
            mDoorways[marker.id] = doorway;
            return doorway;
        }

        public Dictionary<uint, Doorway> GetDoorways()
        {
            return mDoorways;
        }

        public GraphManager GetNavigation()
        {
            return mNavigation;
        }

        public Loot GetLoot(uint id)
        {
            Loot loot = null;
            foreach (Loot elem in mLoots)
            {
                if (elem.GetID() == id)
                {
                    loot = elem;
                    break;
                }
            }
            return loot;
        }

        /// <summary>
        /// IDs are not checked for repeats; GetLoot and RemoveLoot act on the first loot with a
        /// matching ID in insertion order.
        /// </summary>
        public Loot AddLoot(uint id, bool isdroped = false)
        {
            Loot loot = new Loot(this, id, isdroped);
            mLoots.Add(loot);
            return loot;
        }

        /// <summary>
        /// Removes the loot and everything in it: each occupied slot's item is taken out of mItems
        /// and the slot emptied, then the loot is destroyed and dropped from mLoots. An ID not in
        /// the list does nothing.
        /// </summary>
        public void RemoveLoot(uint id)
        {
            foreach (Loot loot in mLoots)
            {
                if (loot.GetID() == id)
                {
                    // The slot count is read once into i and n counts up to it; both are ushort,
                    // so the count is expected to fit in 65535.
                    for (ushort i = (ushort)loot.GetNumSlots(), n = 0; n < i; ++n)
                    {
                        ItemSlot slot = loot.GetSlot(n);
                        if (slot.GetItem() != null)
                        {
                            RemoveItem(slot.GetItem().GetID());
                            slot.SetItem(null);
                        }
                    }
                    loot.Destroy();
                    // The break right after Remove is needed: continuing a foreach over a List
                    // that was just modified makes the next step throw InvalidOperationException.
                    mLoots.Remove(loot);
                    break;
                }
            }
        }

        public List<Loot> GetLoots()
        {
            return mLoots;
        }

        public Item GetItem(uint id)
        {
            Item is2 = null;
            foreach (Item elem in mItems)
            {
                if (elem.GetID() == id)
                {
                    is2 = elem;
                    break;
                }
            }
            return is2;
        }

        /// <summary>
        /// Factory keyed by ItemType, with kind passed to the chosen subclass. Equipment is
        /// resolved through EquipmentDataManager first because its subtype picks the class. The new
        /// item is appended to mItems so GetItem, RemoveItem and the gun ammo handler can find it.
        /// </summary>
        public Item AddItem(uint id, ItemType type, uint kind)
        {
            Item item = null;
            if (type == ItemType.IT_MELEE)                item = new ItemMelee(id, kind);
            else if (type == ItemType.IT_GUN)             item = new ItemGun(id, kind);
            else if (type == ItemType.IT_EQUIPMENT)       
            {
                EquipmentData data = EquipmentDataManager.Instance.GetData(kind);
                // Vests and helmets become ItemArmor, any other equipment subtype ItemEquipment;
                // both receive the looked-up data rather than the kind.
                if( data.mSubType == (int)EquipmentType.ET_VEST ||
                    data.mSubType == (int)EquipmentType.ET_HELMET)
                    item = new ItemArmor(id, data);
                else
                    item = new ItemEquipment(id, data);
            }       
            else if (type == ItemType.IT_THROWABLE)       item = new ItemThrowable(id, kind);
            else if (type == ItemType.IT_CONSUMABLE)      item = new ItemConsumable(id, kind);
            else if (type == ItemType.IT_ATTACHMENT)      item = new ItemAttachment(id, kind);
            else if (type == ItemType.IT_AMMUNITION)      item = new ItemAmmunition(id, kind);

            mItems.Add(item);
            return item;
        }

        /// <summary>
        /// Only unlinks the item from mItems; the item object is not destroyed here, and callers
        /// such as RemoveLoot clear the slot that held it themselves.
        /// </summary>
        public void RemoveItem(uint id)
        {
            foreach (Item item in mItems)
            {
                if (item.GetID() == id)
                {
                    mItems.Remove(item);
                    break;
                }
            }
        }

        public Unit GetUnit(uint id)
        {
            Unit unit = null;
            foreach (Unit elem in mUnits)
            {
                if (elem.GetID() == id)
                {
                    unit = elem;
                    break;
                }
            }
            return unit;
        }

        /// <summary>
        /// Expects the local player to be present in mPlayers, since the player returned by
        /// GetLocalPlayer is dereferenced without a check; the result can still be null if that
        /// player has no unit.
        /// </summary>
        public Unit GetLocalUnit()
        {
            Player player = GetLocalPlayer();
            return player.GetUnit();
        }

        public Unit AddUnit(uint id, uint kind, uint skin)
        {
            Unit unit = new Unit(this, id, kind, skin);
            mUnits.Add(unit);
            return unit;
        }

        public List<Unit> GetUnits()
        {
            return mUnits;
        }

        public ushort GetNumUnits()
        {
            return (ushort)mUnits.Count;
        }

        /// <summary>
        /// Counts units for which IsDead is false across every team, so units that are down but not
        /// dead are included.
        /// </summary>
        public ushort GetNumSurvivors()
        {
            ushort members = 0;
            foreach (var elem in mUnits)
            {
                if (!elem.IsDead())
                {
                    ++members;
                }
            }
            return members;
        }

        public ushort GetTeamSize(ushort team)
        {
            ushort members = 0;
            foreach (var elem in mUnits)
            {
                if (elem.GetTeam() == team)
                {
                    ++members;
                }
            }
            return members;
        }

        public List<Unit> GetTeamMembers(ushort team)
        {
            List<Unit> members = new List<Unit>();
            foreach (var elem in mUnits)
            {
                if (elem.GetTeam() == team)
                {
                    members.Add(elem);
                }
            }
            return members;
        }
        /// <summary>
        /// Stricter than GetTeamSurvivors: a unit must report IsAlive rather than merely not
        /// IsDead. EliminateKnockeddownTeammates uses this count to decide that a team has no alive
        /// member left.
        /// </summary>
        public ushort GetTeamAlives(ushort team)
        {
            ushort alives = 0;
            foreach (var elem in mUnits)
            {
                if (elem.GetTeam() == team && elem.IsAlive())
                {
                    ++alives;
                }
            }
            return alives;
        }

        public ushort GetTeamSurvivors(ushort team)
        {
            ushort survivors = 0;
            foreach (var elem in mUnits)
            {
                if (elem.GetTeam() == team && !elem.IsDead())
                {
                    ++survivors;
                }
            }
            return survivors;
        }

        /// <summary>
        /// 1-based rank of the unit among its teammates in mUnits order. Example: mUnits = [A team
        /// 1, B team 2, C team 1]; A gives 1, C gives 2, B gives 1. A unit not in mUnits runs the
        /// loop to the end and gives its team's size.
        /// </summary>
        public ushort GetTeamPosition(Unit unit)
        {
            ushort position = 0;
            foreach (var elem in mUnits)
            {
                if (elem.GetTeam() == unit.GetTeam())
                {
                    ++position;
                }
                if (elem == unit)
                {
                    break;
                }
            }
            return position;
        }

        /// <summary>
        /// Counts distinct team values among all units, dead ones included; the HashSet ignores
        /// repeats.
        /// </summary>
        public ushort GetNumTeams()
        {
            HashSet<ushort> teams = new HashSet<ushort>();
            foreach (var elem in mUnits)
            {
                if (!teams.Contains(elem.GetTeam()))
                {
                    teams.Add(elem.GetTeam());
                }
            }
            return (ushort)teams.Count;
        }

        /// <summary>
        /// Counts distinct teams that still have at least one unit which is not dead, so a team
        /// whose members are all dead drops out. Example: team 1 with one down unit and team 2
        /// fully dead gives 1.
        /// </summary>
        public ushort GetSurvivedTeams()
        {
            HashSet<ushort> teams = new HashSet<ushort>();
            foreach (var elem in mUnits)
            {
                if (!elem.IsDead() && !teams.Contains(elem.GetTeam()))
                {
                    teams.Add(elem.GetTeam());
                }
            }
            return (ushort)teams.Count;
        }

        /// <summary>
        /// Team of the first unit in mUnits that is not dead; 0 when every unit is dead. When
        /// several teams survive, the earliest such unit in mUnits order decides the result.
        /// </summary>
        public ushort GetSurvivedTeam()
        {
            ushort team = 0;
            foreach (var elem in mUnits)
            {
                if (!elem.IsDead())
                {
                    team = elem.GetTeam();
                    break;
                }
            }
            return team;
        }

        public Bullet GetBullet(uint id)
        {
            Bullet bullet = null;
            foreach (Bullet elem in mBullets)
            {
                if (elem.GetID() == id)
                {
                    bullet = elem;
                    break;
                }
            }
            return bullet;
        }

        public Bullet AddBullet(Unit shooter, uint id)
        {
            Bullet bullet = new Bullet(shooter, id);
            mBullets.Add(bullet);
            return bullet;
        }

		public Throwable GetThrowable(uint id)
        {
            Throwable throwable = null;
            foreach (Throwable elem in mThrowables)
            {
                if (elem.GetID() == id)
                {
                    throwable = elem;
                    break;
                }
            }
            return throwable;
        }

        /// <summary>
        /// Expects the thrower's current weapon to be an ItemThrowable, because its sub type picks
        /// the class: frag, incendiary and smoke grenades get their subclasses. This is why
        /// HandleThrow has to run while the thrower still holds the item.
        /// </summary>
        public Throwable AddThrowable(Unit thrower, uint id)
        {
            Throwable throwable = null;
            ItemThrowable item = thrower.GetWeapon() as ItemThrowable;
            if(item.GetSubType() == (int)ThrowableType.TT_FRAG_GRENADE)
            {
                throwable = new FragGrenade(thrower, id);
            }
            else if(item.GetSubType() == (int)ThrowableType.TT_INCENDIARY_GRENADE)
            {
                throwable = new IncendiaryGrenade(thrower, id);
            }
            else if (item.GetSubType() == (int)ThrowableType.TT_SMOKE_GRENADE)
            {
                throwable = new SmokeGrenade(thrower, id);
            }
            else
            {
                // Any other throwable sub type gets a plain Throwable.
                throwable = new Throwable(thrower, id, true);
            }
            mThrowables.Add(throwable);
            return throwable;
        }

        public Vehicle GetVehicle(uint id)
        {
            Vehicle vehicle = null;
            foreach (Vehicle elem in mVehicles)
            {
                if (elem.GetID() == id)
                {
                    vehicle = elem;
                    break;
                }
            }
            return vehicle;
        }

        public Vehicle AddVehicle(uint id, uint kind)
        {
            Vehicle vehicle = new Vehicle(this, id, kind);
            mVehicles.Add(vehicle);
            return vehicle;
        }

        /// <summary>
        /// Destroys the first vehicle with the ID and then removes it; the break that follows
        /// Remove ends the foreach before the modified list is stepped again.
        /// </summary>
        public void RemoveVehicle(uint id)
        {
            foreach (Vehicle vehicle in mVehicles)
            {
                if (vehicle.GetID() == id)
                {
                    vehicle.Destroy();
                    mVehicles.Remove(vehicle);
                    break;
                }
            }
        }

        public List<Vehicle> GetVehicles()
        {
            return mVehicles;
        }

        public Creature GetCreature(uint id)
        {
            Creature creature = null;
            foreach (Creature elem in mCreatures)
            {
                if (elem.GetID() == id)
                {
                    creature = elem;
                    break;
                }
            }
            return creature;
        }

        public Creature AddCreature(uint id, uint kind)
        {
            Creature creature = new Creature(this, id, kind);
            mCreatures.Add(creature);
            return creature;
        }

        /// <summary>
        /// Same pattern as RemoveVehicle: destroy, remove, and leave the loop at once.
        /// </summary>
        public void RemoveCreature(uint id)
        {
            foreach (Creature creature in mCreatures)
            {
                if (creature.GetID() == id)
                {
                    creature.Destroy();
                    mCreatures.Remove(creature);
                    break;
                }
            }
        }

        public List<Creature> GetCreatures()
        {
            return mCreatures;
        }

        public Player GetPlayer(uint id)
        {
            Player player = null;
            foreach (Player elem in mPlayers)
            {
                if (elem.GetID() == id)
                {
                    player = elem;
                    break;
                }
            }
            return player;
        }

        public Player GetPlayer(DUID duid)
        {
            Player player = null;
            foreach (Player elem in mPlayers)
            {
                if (elem.GetDUID() == duid)
                {
                    player = elem;
                    break;
                }
            }
            return player;
        }

        /// <summary>
        /// Resolved by the DUID held by LocalPlayer; null when the local player is not in mPlayers,
        /// which IsInformativeEffectPlayable checks for.
        /// </summary>
        public Player GetLocalPlayer()
        {
            return GetPlayer(LocalPlayer.Instance.GetDUID());
        }

        public Player AddPlayer(uint id, DUID duid)
        {
            Player player = new Player(this, id, duid);
            mPlayers.Add(player);
            return player;
        }

        /// <summary>
        /// Removes the first player with that DUID from mPlayers without destroying it or touching
        /// its unit, which stays in mUnits.
        /// </summary>
        public void RemovePlayer(DUID duid)
        {
            foreach (Player player in mPlayers)
            {
                if (player.GetDUID() == duid)
                {
                    mPlayers.Remove(player);
                    break;
                }
            }
        }

        public List<Player> GetPlayers()
        {
            return mPlayers;
        }

        /// <summary>
        /// Strictly greater wealth is needed to replace the current leader, so on a tie the earlier
        /// player in mPlayers wins. Example: wealth 50, 80, 80 returns the second player. An empty
        /// list returns null.
        /// </summary>
        public Player GetTopWealthPlayer()
        {
            Player winner = null;
            foreach (var elem in mPlayers)
            {
                if (winner == null || elem.GetBattleInfo().mWealth > winner.GetBattleInfo().mWealth)
                {
                    winner = elem;
                }
            }
            return winner;
        }

        public Bot GetBot(uint id)
        {
            Bot bot = null;
            foreach (Bot elem in mBots)
            {
                if (elem.GetID() == id)
                {
                    bot = elem;
                    break;
                }
            }
            return bot;
        }

        public Bot AddBot(uint id)
        {
            Bot bot = new Bot(this, id);
            mBots.Add(bot);
            return bot;
        }

        /// <summary>
        /// Removes the bot from mBots only; its unit stays in mUnits.
        /// </summary>
        public void RemoveBot(uint id)
        {
            foreach (Bot elem in mBots)
            {
                if (elem.GetID() == id)
                {
                    mBots.Remove(elem);
                    break;
                }
            }
        }

        public List<Bot> GetBots()
        {
            return mBots;
        }

		/// <summary>
		/// Players plus bots, regardless of loading state; the loading text divides
		/// GetNumLoadedCombatants by this.
		/// </summary>
		public uint GetNumCombatants()
		{
			return (uint)(mPlayers.Count + mBots.Count);
		}

		/// <summary>
		/// Players count only when IsLoaded is true, while every bot counts as loaded. Example: 4
		/// players of whom 1 has loaded plus 2 bots gives 3.
		/// </summary>
		public uint GetNumLoadedCombatants()
		{
			uint n = 0;
			foreach(Player player in mPlayers)
			{
				if(player.IsLoaded())
				{
					++n;
				}
			}
			return n + (uint)mBots.Count;
		}

        public float GetInformativeEffectPlayDist()
        {
            return 90.0f;
        }

        /// <summary>
        /// True when the point is strictly closer than 90 to the unit the local player is
        /// spectating, measured from the mount's visual when that unit is mounted and from the
        /// unit's own visual entity otherwise. Example: 89.9 away is playable, 90.0 is not. With no
        /// local player or no spectate target it returns false.
        /// </summary>
        public bool IsInformativeEffectPlayable(Vector3 position)
        {
            Player player = GetLocalPlayer();
            if (player != null)
            {
                Unit spectate = player.GetSpectate();
                if (spectate != null)
                {
                    Vector3 thispos = Vector3.zero;
                    if (!spectate.IsMounted())
                    {
                        thispos = spectate.GetVisual().GetEntity().GetPosition();
                    }
                    else
                    {
                        thispos = spectate.GetMount().GetVisual().GetPosition();
                    }

                    float dis = Vector3.Distance(thispos, position);
                    if (dis < GetInformativeEffectPlayDist())
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Starts loading the item, unit, vehicle and creature asset bundles (items with a
        /// different second argument than the others) and then prepares each existing unit's
        /// visual; units added after this call are not prepared by it.
        /// </summary>
        public virtual void PrepareEntities()
        {
            AssetBundleManager.Instance.Load(AssetBundleNames.Item, false);
            AssetBundleManager.Instance.Load(AssetBundleNames.Unit, true);
            AssetBundleManager.Instance.Load(AssetBundleNames.Vehicle, true);
            AssetBundleManager.Instance.Load(AssetBundleNames.Creature, true);

			foreach (Unit unit in mUnits)
			{
				unit.GetVisual().Prepare();
			}
		}

		/// <summary>
		/// Dispatches on msg alone and hands br to the matching handler, which reads its own
		/// fields. Values not listed fall out of the switch with br unread. Being virtual, it can
		/// be overridden by a derived battle to take further messages.
		/// </summary>
		public virtual void HandleMessages(NetMessage msg, BinaryReader br)
		{
            switch (msg)
            {
                case NetMessage.MSG_PLAYERS_BATTLE_INFO:
                    HandlePlayersBattleInfo(br);
                    break;
                case NetMessage.MSG_LOADING_PROGRESS:
                    HandlePlayerLoadingProgress(br);
                    break;
                case NetMessage.MSG_BATTLE_PRELOADED:
                    HandleBattlePreloaded(br);
                    break;
                case NetMessage.MSG_BATTLE_LOADED:
                    HandleBattleLoaded(br);
                    break;
                case NetMessage.MSG_BATTLE_BEGIN:
                    HandleBattleBegin(br);
                    break;
                case NetMessage.MSG_BATTLE_END:
                    HandleBattleEnd(br);
                    break;
                case NetMessage.MSG_BATTLE_CLOSE:
                    HandleBattleClose(br);
                    break;
                case NetMessage.MSG_LOOTS_SPAWN:
                    HandleLootsSpawn(br);
                    break;
                case NetMessage.MSG_LOOT_SPAWN:
                    HandleLootSpawn(br);
                    break;
                case NetMessage.MSG_LOOT_EXPIRE:
                    HandleLootExpire(br);
                    break;
                case NetMessage.MSG_GUN_AMMO:
                    HandleGunAmmo(br);
                    break;
                case NetMessage.MSG_UNIT_RECOVER:
                    HandleUnitRecover(br);
                    break;
                case NetMessage.MSG_UNIT_SHIELD_RECOVER:
                    HandleUnitShieldRecover(br);
                    break;
                case NetMessage.MSG_UNIT_DIE:
                    HandleUnitDie(br);
                    break;
                case NetMessage.MSG_UNIT_RESPAWN:
                    HandleUnitRespawn(br);
                    break;
                case NetMessage.MSG_UNIT_FALL:
                    HandleUnitFall(br);
                    break;
                case NetMessage.MSG_UNIT_CHEAT_FIX:
                    HandleUnitCheatFix(br);
                    break;
                case NetMessage.MSG_AURA_ADD:
                    HandleAddAura(br);
                    break;
                case NetMessage.MSG_AURA_REMOVE:
                    HandleRemoveAura(br);
                    break;
                case NetMessage.MSG_MELEE_HIT_UNIT:
                    HandleMeleeHitUnit(br);
                    break;
                case NetMessage.MSG_MELEE_HIT_CREATURE:
                    HandleMeleeHitCreature(br);
                    break;
                case NetMessage.MSG_BULLETS_FIRE:
                    HandleFireBullets(br);
                    break;
                case NetMessage.MSG_BULLET_HIT_OBSTACLE:
                    HandleBulletHitObstacle(br);
                    break;
                case NetMessage.MSG_BULLET_HIT_UNIT:
                    HandleBulletHitUnit(br);
                    break;
                case NetMessage.MSG_BULLET_HIT_VEHICLE:
                    HandleBulletHitVehicle(br);
                    break;
                case NetMessage.MSG_BULLET_HIT_CREATURE:
                    HandleBulletHitCreature(br);
                    break;
                case NetMessage.MSG_BULLET_EXPLODE:
                    HandleBulletExplode(br);
                    break;
                case NetMessage.MSG_BULLET_EXPLOSION_HIT_OBSTACLE:
                    HandleBulletExplosionHitObstacle(br);
                    break;
                case NetMessage.MSG_BULLET_EXPLOSION_HIT_UNIT:
                    HandleBulletExplosionHitUnit(br);
                    break;
                case NetMessage.MSG_BULLET_EXPLOSION_HIT_VEHICLE:
                    HandleBulletExplosionHitVehicle(br);
                    break;
                case NetMessage.MSG_BULLET_EXPLOSION_HIT_CREATURE:
                    HandleBulletExplosionHitCreature(br);
                    break;
                case NetMessage.MSG_THROWABLE_STATUS:
                    HandleThrowableStatus(br);
                    break;
                case NetMessage.MSG_THROWABLE_EXPLODE:
                    HandleThrowableExplode(br);
                    break;
                case NetMessage.MSG_THROWABLE_EXPLOSION_HIT_OBSTACLE:
                    HandleThrowableExplosionHitObstacle(br);
                    break;
                case NetMessage.MSG_THROWABLE_EXPLOSION_HIT_UNIT:
                    HandleThrowableExplosionHitUnit(br);
                    break;
                case NetMessage.MSG_THROWABLE_EXPLOSION_HIT_VEHICLE:
                    HandleThrowableExplosionHitVehicle(br);
                    break;
                case NetMessage.MSG_THROWABLE_EXPLOSION_HIT_CREATURE:
                    HandleThrowableExplosionHitCreature(br);
                    break;
                case NetMessage.MSG_THROWABLE_INCENDIARY_HIT_UNIT:
                    HandleThrowableIncendiaryHitUnit(br);
                    break;
                case NetMessage.MSG_THROWABLE_INCENDIARY_HIT_VEHICLE:
                    HandleThrowableIncendiaryHitVehicle(br);
                    break;
                case NetMessage.MSG_THROWABLE_INCENDIARY_HIT_CREATURE:
                    HandleThrowableIncendiaryHitCreature(br);
                    break;
                case NetMessage.MSG_VEHICLES_SPAWN:
                    HandleVehiclesSpawn(br);
                    break;
                case NetMessage.MSG_VEHICLES_STATUS:
                    HandleVehiclesStatus(br);
                    break;
                case NetMessage.MSG_VEHICLE_SPAWN:
                    HandleVehicleSpawn(br);
                    break;
                case NetMessage.MSG_VEHICLE_EXPIRE:
                    HandleVehicleExpire(br);
                    break;
                case NetMessage.MSG_VEHICLE_RECOVER:
                    HandleVehicleRecover(br);
                    break;
                case NetMessage.MSG_VEHICLE_HIT_OBSTACLE:
                    HandleVehicleHitObstacle(br);
                    break;
                case NetMessage.MSG_VEHICLE_HIT_UNIT:
                    HandleVehicleHitUnit(br);
                    break;
                case NetMessage.MSG_VEHICLE_HIT_VEHICLE:
                    HandleVehicleHitVehicle(br);
                    break;
                case NetMessage.MSG_VEHICLE_HIT_CREATURE:
                    HandleVehicleHitCreature(br);
                    break;
                case NetMessage.MSG_VEHICLE_EXPLODE:
                    HandleVehicleExplode(br);
                    break;
                case NetMessage.MSG_VEHICLE_EXPLOSION_HIT_OBSTACLE:
                    HandleVehicleExplosionHitObstacle(br);
                    break;
                case NetMessage.MSG_VEHICLE_EXPLOSION_HIT_UNIT:
                    HandleVehicleExplosionHitUnit(br);
                    break;
                case NetMessage.MSG_VEHICLE_EXPLOSION_HIT_VEHICLE:
                    HandleVehicleExplosionHitVehicle(br);
                    break;
                case NetMessage.MSG_VEHICLE_EXPLOSION_HIT_CREATURE:
                    HandleVehicleExplosionHitCreature(br);
                    break;
                case NetMessage.MSG_CREATURES_STATUS:
                    HandleCreaturesStatus(br);
                    break;
                case NetMessage.MSG_CREATURE_SPAWN:
                    HandleCreatureSpawn(br);
                    break;
                case NetMessage.MSG_CREATURE_EXPIRE:
                    HandleCreatureExpire(br);
                    break;
                case NetMessage.MSG_CREATURE_PATH:
                    HandleCreaturePath(br);
                    break;
                case NetMessage.MSG_CREATURE_MELEE:
                    HandleCreatureMelee(br);
                    break;
                case NetMessage.MSG_CREATURE_TARGET:
                    HandleCreatureTarget(br);
                    break;
                case NetMessage.MSG_CREATURE_MELEE_HIT_UNIT:
                    HandleCreatureMeleeHitUnit(br);
                    break;
                case NetMessage.MSG_BOTS_STATUS:
                    HandleBotsStatus(br);
                    break;
                case NetMessage.MSG_BOT_SPAWN:
                    HandleBotSpawn(br);
                    break;
                case NetMessage.MSG_BOT_TELEPORT:
                    HandleBotTeleport(br);
                    break;
                case NetMessage.MSG_BOT_PATH:
                    HandleBotPath(br);
                    break;
                case NetMessage.MSG_BOT_TARGET:
                    HandleBotTarget(br);
                    break;
                case NetMessage.MSG_BOT_OPERATE:
                    HandleBotOperate(br);
                    break;
                case NetMessage.MSG_BOT_OPERATE_STOP:
                    HandleBotStopOperate(br);
                    break;
                case NetMessage.MSG_PLAYERS_STATUS:
                    HandlePlayersStatus(br);
                    break;
                case NetMessage.MSG_MOVE:
                    HandleMove(br);
                    break;
                case NetMessage.MSG_MOVE_STOP:
                    HandleStopMove(br);
                    break;
                case NetMessage.MSG_LOOT:
                    HandleLoot(br);
                    break;
                case NetMessage.MSG_DROP:
                    HandleDrop(br);
                    break;
                case NetMessage.MSG_DROP_ALL:
                    HandleDropAll(br);
                    break;
                case NetMessage.MSG_MOVE_ITEM:
                    HandleMoveItem(br);
                    break;
                case NetMessage.MSG_SWITCH_WEAPON:
                    HandleSwitchWeapon(br);
                    break;
                case NetMessage.MSG_OPERATE:
                    HandleOperate(br);
                    break;
                case NetMessage.MSG_OPERATE_STOP:
                    HandleStopOperate(br);
                    break;
                case NetMessage.MSG_SPECIAL_OPERATE:
                    HandleSpecialOperate(br);
                    break;
                case NetMessage.MSG_RELOAD:
                    HandleReload(br);
                    break;
                case NetMessage.MSG_RELOAD_STOP:
                    HandleStopReload(br);
                    break;
                case NetMessage.MSG_RELOADED:
                    HandleReloaded(br);
                    break;
                case NetMessage.MSG_THROW:
                    HandleThrow(br);
                    break;
                case NetMessage.MSG_USE:
                    HandleUse(br);
                    break;
                case NetMessage.MSG_REVIVE_BEGIN:
                    HandleReviveBegin(br);
                    break;
                case NetMessage.MSG_REVIVE_INTERRUPT:
                    HandleReviveInterrupt(br);
                    break;
                case NetMessage.MSG_REVIVE_CANCEL:
                    HandleReviveCancel(br);
                    break;
                case NetMessage.MSG_REVIVE_END:
                    HandleReviveEnd(br);
                    break;
                case NetMessage.MSG_OPEN_DOOR:
                    HandleOpenDoor(br);
                    break;
                case NetMessage.MSG_CLOSE_DOOR:
                    HandleCloseDoor(br);
                    break;
                case NetMessage.MSG_MOUNT_VEHICLE:
                    HandleMountVehicle(br);
                    break;
                case NetMessage.MSG_UNMOUNT_VEHICLE:
                    HandleUnmountVehicle(br);
                    break;
                // The eight drive start/stop messages share one handler, which receives msg to
                // tell them apart.
                case NetMessage.MSG_DRIVE_FORWARD_START:
                case NetMessage.MSG_DRIVE_FORWARD_END:
                case NetMessage.MSG_DRIVE_BACK_START:
                case NetMessage.MSG_DRIVE_BACK_END:
                case NetMessage.MSG_DRIVE_LEFT_START:
                case NetMessage.MSG_DRIVE_LEFT_END:
                case NetMessage.MSG_DRIVE_RIGHT_START:
                case NetMessage.MSG_DRIVE_RIGHT_END:
                    HandleDriveVehicle(msg, br);
                    break;
                case NetMessage.MSG_SPECTATE:
                    HandleSpectate(br);
                    break;
                case NetMessage.MSG_BATTLE_CHAT:
                    HandleBattleChat(br);
                    break;
            }
        }

        /// <summary>
        /// SceneLoaded and StageLoaded are public entry points onto the protected hooks, so a
        /// derived battle can extend the scene and stage setup while callers keep the same call.
        /// </summary>
        public void SceneLoaded()
        {
            HandleSceneLoaded();
        }

        public void StageLoaded()
        {
            HandleStageLoaded();
        }

        /// <summary>
        /// Sets PREPARED with the server's elapsed state time, then runs the hook, which is empty
        /// in this class.
        /// </summary>
        public void BattlePrepared(float stateDelta)
        {
            SetState(State.PREPARED, stateDelta);
            HandlePrepared();
        }

		/// <summary>
		/// HandlePreLoaded runs while the state is still the earlier one, then LOADED is set and
		/// HandleLoaded runs; HandleBattleLoaded calls this before reading the fresh unit data, so
		/// the cleanup has to come first.
		/// </summary>
		public void BattleLoaded()
		{
            HandlePreLoaded();
            SetState(State.LOADED);
            HandleLoaded();
		}

		public void BattleBegin()
		{
            SetState(State.RUNNING);
            HandleBegin();
		}

		/// <summary>
		/// Each unit's HandleBattlePreEnd runs before the battle-level HandlePreEnd, both while the
		/// state is still the earlier one; only then is ENDED set and HandleEnd called.
		/// </summary>
		public void BattleEnd()
		{
            foreach (Unit unit in mUnits)
            {
                unit.HandleBattlePreEnd();
            }
            HandlePreEnd();
            SetState(State.ENDED);
            HandleEnd();
		}

		/// <summary>
		/// Only the state changes here; disconnecting and leaving the stage are done by
		/// HandleBattleClose.
		/// </summary>
		public void BattleClose()
		{
            SetState(State.CLOSED);
        }

        /// <summary>
        /// Adds frame time to mStateDelta, the counter seeded by SetState and SetStateDelta.
        /// </summary>
        public virtual void UpdateState(float deltaTime)
        {
            mStateDelta += deltaTime;
        }

		/// <summary>
		/// Per frame, in this order: the battle visual, players and bots, units, bullets (with
		/// local collision), throwables, vehicles and creatures. The lighter visibility work
		/// follows only on selected frames.
		/// </summary>
		public virtual void Update(float deltaTime)
		{
            mVisual.Update(deltaTime);
            UpdateCombatants(deltaTime);
            UpdateUnits(deltaTime);
            UpdateBullets(deltaTime);
            UpdateThrowables(deltaTime);
            UpdateVehicles(deltaTime);
            UpdateCreatures(deltaTime);
            // Time.frameCount % 15 lets the rest run on one frame in fifteen: frames 0, 15, 30 and
            // so on pass, which at 60 frames per second is four refreshes a second. Loot updates,
            // smoke cover and unit visibility can therefore trail movement by up to fourteen
            // frames.
            if (Time.frameCount % 15 != 0)
                return;
            UpdateLoots(deltaTime);
            UpdateUnitsTakeScreenCover();
            UpdateUnitsVisibility(deltaTime);
        }

        public virtual void LateUpdate(float deltaTime)
        {
        }

        public virtual void FixedUpdate(float deltaTime)
        {
        }

		/// <summary>
		/// Re-evaluates the moved unit's shelters first and then tells each creature, in mCreatures
		/// order, that the unit moved.
		/// </summary>
		public virtual void HandleUnitMoved(Unit u)
		{
			UpdateUnitTakeShelter(u);

			foreach (Creature creature in mCreatures)
			{
				creature.HandleUnitMoved(u);
			}
		}

        public virtual void HandleUnitTurned(Unit u)
		{
		}

		/// <summary>
		/// Shared path for unit hits after the caller has applied TakeDamage; deathStateChanged is
		/// that call's result. The attacker, null for falls, creature melee and forced deaths, gets
		/// HandleDamage with a HitInfo naming the victim, the victim gets HandleDamaged, and only a
		/// change of death state goes on to the knockdown or kill branch.
		/// </summary>
		public virtual void HandleUnitDamaged(Unit attacker, Unit victim, float damage, bool deathStateChanged)
		{
            if (attacker != null)
            {
                attacker.HandleDamage(new HitInfo(HitType.HT_UNIT, victim), damage);
            }

            victim.HandleDamaged(attacker);

			if (deathStateChanged)
			{
				// IsDown is tested before IsDead, so a change into the downed state takes this
				// branch: SetKnockdown records the attacker, the HandleUnitDown hook runs, and
				// then every unit and creature is told, in list order.
				if (victim.IsDown())
				{
                    victim.SetKnockdown(attacker);
					HandleUnitDown(victim);

					foreach (Unit unit in mUnits)
					{
						unit.HandleUnitDown(victim);
					}

					foreach (Creature creature in mCreatures)
					{
						creature.HandleUnitDown(victim);
					}
				}
				else if (victim.IsDead())
				{
                    // CalcKiller picks who gets credit from the final attacker, which may be null,
                    // so the scored unit is its result and not necessarily attacker. A hostile
                    // killer gets mKills and HandleKill; a non-hostile one gets mAlliesKills
                    // instead.
                    Unit lastkiller = victim.CalcKiller(attacker);
                    if (lastkiller != null)
                    {
                        // credit killer
                        if (lastkiller.IsHostile(victim))
                        {
                            ++lastkiller.GetCombatant().GetBattleScore().mKills;
                            lastkiller.HandleKill(new HitInfo(HitType.HT_UNIT, victim));
                        }
                        else
                        {
                            ++lastkiller.GetCombatant().GetBattleScore().mAlliesKills;
                        }
                    }
					// SetKiller runs even when lastkiller is null, so the killer that the message
					// and notify GUIs later read back with GetKiller is the one decided here.
					victim.SetKiller(lastkiller);
						
					HandleUnitKilled(victim);

					foreach (Unit unit in mUnits)
					{
						unit.HandleUnitKilled(victim);
					}

					foreach (Creature creature in mCreatures)
					{
						creature.HandleUnitKilled(victim);
					}
				}
			}
		}

		public virtual void HandleThrowableExploded(Throwable throwable)
		{
		}

		public virtual void HandleThrowableExpired(Throwable throwable)
		{
		}

		public virtual void HandleVehicleDamaged(Unit attacker, Vehicle victim, float damage)
		{
            // Only a vehicle that is no longer alive records its destroyer. Callers skip hits on
            // a wreck, so the destroyer is set once.
            if (!victim.IsAlive())
			{
                victim.SetDestroyer(attacker);
				HandleVehicleDestroyed(victim);
			}
		}

		/// <summary>
		/// Creature counterpart of HandleUnitDamaged with no knockdown and no CalcKiller: the
		/// attacker passed in is credited directly, kills when hostile and mAlliesKills otherwise.
		/// The callers in this class skip creatures that were already dead before TakeDamage, so
		/// the killed branch fires for the hit that takes a creature from alive to not alive. A
		/// null attacker still leads to HandleCreatureKilled but scores nobody.
		/// </summary>
		public virtual void HandleCreatureDamaged(Unit attacker, Creature victim, float damage)
		{
            if (attacker != null)
            {
                attacker.HandleDamage(new HitInfo(HitType.HT_CREATURE, victim), damage);
            }

            if (!victim.IsAlive())
			{
                if (attacker != null)
                {
                    // credit killer
                    if (attacker.IsHostile(victim))
                    {
                        ++attacker.GetCombatant().GetBattleScore().mKills;
                        attacker.HandleKill(new HitInfo(HitType.HT_CREATURE, victim));
                    }
                    else
                    {
                        ++attacker.GetCombatant().GetBattleScore().mAlliesKills;
                    }
                }

                HandleCreatureKilled(victim);
			}
		}

        /// <summary>
        /// Builds the logical world from scene markers in dependency order: lights, obstacle groups
        /// before obstacles (AddObstacle looks groups up by ID), doorways, navigation and shelters,
        /// and the battle visual last.
        /// </summary>
        protected virtual void HandleSceneLoaded()
        {
            SetupLights();
            SetupObstacleGroups();
            SetupObstacles();
            SetupDoorways();
            SetupNavigation();
            SetupShelters();
            mVisual.Load();
        }

        /// <summary>
        /// Loads entities that were created before the stage existed: loot visuals, then units,
        /// vehicles and creatures, each with its logic Load before its visual Load. Vehicles,
        /// creatures, bots, loots and throwables spawned later are loaded in their own spawn
        /// handlers.
        /// </summary>
        protected virtual void HandleStageLoaded()
        {
            foreach(var loot in mLoots)
            {
                loot.GetVisual().Load();
            }
            foreach(var unit in mUnits)
            {
                unit.Load();
                unit.GetVisual().Load();
            }
            foreach(var vehicle in mVehicles)
            {
                vehicle.Load();
                vehicle.GetVisual().Load();
            }
            foreach(var creature in mCreatures)
            {
                creature.Load();
                creature.GetVisual().Load();
            }
        }

        protected virtual void HandlePrepared()
        {

        }

        /// <summary>
        /// Discards the prepared-phase world: each loot's items leave mItems and their slots are
        /// emptied, each loot is destroyed, and mLoots is cleared once the loop is over. Units
        /// controlled by players then lose their items; bot units keep theirs.
        /// </summary>
        protected virtual void HandlePreLoaded()
        {
            foreach (Loot loot in mLoots)
            {
                for (ushort num = (ushort)loot.GetNumSlots(), i = 0; i < num; ++i)
                {
                    ItemSlot slot = loot.GetSlot(i);
                    if (slot.GetItem() != null)
                    {
                        RemoveItem(slot.GetItem().GetID());
                        slot.SetItem(null);
                    }
                }
                loot.Destroy();
            }
            mLoots.Clear();
            foreach (Unit unit in mUnits)
            {
                if (unit.GetCombatant() is Player)
                {
                    // The ~ inverts the listed flags, so the call clears every slot type except
                    // equipment and the scope, muzzle, magazine and stock attachments.
                    // HandleBattleLoaded and HandleUnitRespawn refill exactly this mask.
                    unit.ClearItems(~(InventorySlotFlags.ISF_EQUIP | InventorySlotFlags.ISF_SCOPE | InventorySlotFlags.ISF_MUZZLE | InventorySlotFlags.ISF_MAGAZINE | InventorySlotFlags.ISF_STOCK));
                }
            }
        }

        protected virtual void HandleLoaded()
        {

        }

        protected virtual void HandleBegin()
        {

        }

        protected virtual void HandlePreEnd()
        {

        }

        protected virtual void HandleEnd()
        {

        }

        protected virtual void HandleUnitDown(Unit u)
        {
        }

        protected virtual void HandleUnitKilled(Unit u)
        {
            // Runs before any GUI work; it can finish downed teammates, which re-enters
            // HandleUnitDamaged and this method for each of them.
            EliminateKnockeddownTeammates(u);
            // When the local unit dies a postmortem GUI is opened for the local player. If a
            // battle result GUI is already open, the postmortem passes its killer information to
            // it and is removed again.
            if (u == GetLocalUnit())
            {
                GUIEntityPostmortem postmortem = GUISystem.Instance.OpenEntity<GUIEntityPostmortem>();
                postmortem.SetPlayer(GetLocalPlayer());
                GUIEntityBattleResult original = GUISystem.Instance.GetEntity<GUIEntityBattleResult>();
                if (original != null)
                {
                    original.TransmitKiller(postmortem);
                    GUISystem.Instance.RemoveEntity<GUIEntityPostmortem>();
                }
            }
            Unit killer = u.GetKiller();
            if (killer != null && killer.IsHostile(u))
            {
            }
            // The score board, when open, refreshes for any killed unit, not only the local one.
            GUIEntityBattleScore score = GUISystem.Instance.GetEntity<GUIEntityBattleScore>();
            if (score != null)
            {
                score.Refresh();
            }
        }

        protected virtual void HandleVehicleDestroyed(Vehicle v)
        {

        }

        protected virtual void HandleVehicleExpire(Vehicle v)
        {

        }

        protected virtual void HandleCreatureKilled(Creature c)
        {

        }

        protected virtual void HandleCreatureExpire(Creature c)
        {

        }

        /// <summary>
        /// Reads the snapshot sent with MSG_PLAYERS_BATTLE_INFO in four sections, each prefixed by
        /// a ushort count: loots with their slots, units, players and bots. The order matters
        /// because players and bots name their unit by ID, so units must already be in mUnits; an
        /// ID absent from the snapshot links the player or bot to null.
        /// </summary>
        protected virtual void ReadInfo(BinaryReader br)
        {
            ushort numLoots = br.ReadUInt16();
            for (ushort n = 0; n < numLoots; ++n)
            { //read loots
                uint lootID = br.ReadUInt32();
                Loot loot = AddLoot(lootID);
                loot.Read(br);

                ushort numSlots = br.ReadUInt16();
                for (ushort i = 0; i < numSlots; ++i)
                {
                    uint itemID = br.ReadUInt32();
                    // A slot ID equal to INVALID_ID marks an empty slot and carries no type or
                    // kind fields, so that branch reads nothing more. An occupied slot is the ID,
                    // a ushort type, a uint kind and then the item's own data.
                    if (itemID != Defines.INVALID_ID)
                    {
                        ItemType itemType = (ItemType)br.ReadUInt16();
                        uint itemKind = br.ReadUInt32();
                        Item item = AddItem(itemID, itemType, itemKind);
                        item.Read(br);
                        loot.AddSlot(item);
                    }
                    else
                    {
                        loot.AddSlot(null);
                    }
                }
            }

            ushort numUnits = br.ReadUInt16();
            for (ushort n = 0; n < numUnits; ++n)
            { //read unites
                uint unitID = br.ReadUInt32();
                uint unitKind = br.ReadUInt32();
                uint skinKind = br.ReadUInt32();
                Unit unit = AddUnit(unitID, unitKind, skinKind);

                // The skin count is a uint, unlike the ushort section counts; each SkinStats reads
                // its own block and is added to the unit in order.
                uint skinCount = br.ReadUInt32();
                for (uint i = 0; i < skinCount; ++i)
                {
                    SkinStats stats = new SkinStats();
                    stats.Read(br);
                    unit.AddSkin(stats);
                }

                ushort team = br.ReadUInt16();
                unit.SetTeam(team);

                // Stats, status with the true flag, then items for ISF_ALL slots; the reader has
                // to advance in exactly this order to reach the next unit's ID.
                unit.ReadStats(br);
                unit.ReadStatus(br, true);
                unit.ReadItems(br, InventorySlotFlags.ISF_ALL);
            }

            ushort numPlayers = br.ReadUInt16();
            for (int n = 0; n < numPlayers; ++n)
            { //read players
                uint playerID = br.ReadUInt32();
                // A DUID is rebuilt from a ushort and a uint read in that order; GetPlayer(DUID)
                // and the local-player lookup match players by it.
                ushort gaddr = br.ReadUInt16();
                uint socket = br.ReadUInt32();
                DUID duid = new DUID(gaddr, socket);

                Player player = AddPlayer(playerID, duid);
                PlayerBattleInfo battleInfo = new PlayerBattleInfo();
                battleInfo.Read(br);
                player.SetBattleInfo(battleInfo);

                uint unitID = br.ReadUInt32();
                Unit unit = GetUnit(unitID);
                player.SetUnit(unit);
            }

            ushort numBots = br.ReadUInt16();
            for (int n = 0; n < numBots; ++n)
            { //read bots
                uint botID = br.ReadUInt32();
                Bot bot = AddBot(botID);
                BotBattleInfo battleInfo = new BotBattleInfo();
                battleInfo.Read(br);
                bot.SetBattleInfo(battleInfo);

                uint unitID = br.ReadUInt32();
                Unit unit = GetUnit(unitID);
                bot.SetUnit(unit);
            }
        }

        /// <summary>
        /// Opens the prepared phase. The first float is the elapsed state time; ReadInfo then
        /// builds the whole roster before BattlePrepared changes the state, so the PREPARED hook
        /// runs with populated lists. A battle report is then created for this battle through the
        /// local player's report manager.
        /// </summary>
        protected void HandlePlayersBattleInfo(BinaryReader br)
        {
            float stateDelta = br.ReadSingle();

            ReadInfo(br);

            BattlePrepared(stateDelta);

            BattleReport report = LocalPlayer.Instance.GetBattleReportManager().CreateReport(this);
            GUIEntityLoading entity = GUISystem.Instance.GetEntity<GUIEntityLoading>();
            if (entity != null)
            {
                // The text fetched from TextDataManager is used as a format string with the loaded
                // combatant count as argument 0 and the total as argument 1. Example: 4 players
                // with 1 loaded plus 2 bots gives 3 and 6.
                entity.SetText(string.Format(TextDataManager.Instance.GetData(10165u, true), GetNumLoadedCombatants(), GetNumCombatants()));
            }
        }

        /// <summary>
        /// Payload is a DUID and a float progress. A known player's progress is stored; the loading
        /// text and score board are recomputed either way, so they refresh even for an unknown
        /// DUID.
        /// </summary>
        protected void HandlePlayerLoadingProgress(BinaryReader br)
        {
            DUID lpduid = new DUID();
            lpduid.Read(br);
            float progress = br.ReadSingle();

            Player player = GetPlayer(lpduid);
            if (player != null)
            {
                player.SetLoadingProgress(progress);
            }
            GUIEntityLoading loading = GUISystem.Instance.GetEntity<GUIEntityLoading>();
            if (loading != null)
            {
                loading.SetText(string.Format(TextDataManager.Instance.GetData(10165u, true), GetNumLoadedCombatants(), GetNumCombatants()));
            }
            GUIEntityBattleScore score = GUISystem.Instance.GetEntity<GUIEntityBattleScore>();
            if (score != null)
            {
                score.Refresh();
            }
        }

        protected virtual void HandleBattlePreloaded(BinaryReader br)
        {
            SetState(State.PRELOADED);
        }

        /// <summary>
        /// BattleLoaded runs first: its HandlePreLoaded drops every loot and clears player units'
        /// non-equipment slots, so what follows lands in emptied inventories. Each entry is a uint
        /// unit ID, a full status block and an item block under the same slot mask that was
        /// cleared.
        /// </summary>
        protected void HandleBattleLoaded(BinaryReader br)
        {
            BattleLoaded();

            ushort numUnits = br.ReadUInt16();
            for (int i = 0; i < numUnits; ++i)
            {
                uint uid = br.ReadUInt32();
                Unit unit = GetUnit(uid);
                if (unit != null)
                {
                    unit.ReadStatus(br, true);
                    unit.ReadItems(br, ~(InventorySlotFlags.ISF_EQUIP | InventorySlotFlags.ISF_SCOPE | InventorySlotFlags.ISF_MUZZLE | InventorySlotFlags.ISF_MAGAZINE | InventorySlotFlags.ISF_STOCK));
                    // Weapon selection and the visual sync come after the reads so they act on the
                    // new status and items.
                    unit.SwitchWeapon(true, Defines.INVALID_ID);

                    unit.GetVisual().SyncImmediately();
                }
            }

            GUISystem.Instance.RemoveEntity<GUIEntityBattleCountdown>();

            // With the countdown GUI gone, the client connects to the battle server's UDP address
            // and port held by LocalPlayer; on success one MSG_NULL packet, its header filled in
            // by UpdateHeader, is sent on that link. A failed connection skips the send.
            if (ServerProxyManager.Instance.ConnectToBattleUdpServer(LocalPlayer.Instance.GetBattleServerInfo().mAddress,
                LocalPlayer.Instance.GetBattleServerInfo().mUdpPort))
            {
                NetPacket packet = new BattleUdpPacket(NetMessage.MSG_NULL);
                packet.UpdateHeader();
                ServerProxyManager.Instance.GetBattleUdpServerProxy().Send(packet.Base);
            }
        }

        protected void HandleBattleBegin(BinaryReader br)
        {
            BattleBegin();
            GUIEntityBattleScore entity = GUISystem.Instance.GetEntity<GUIEntityBattleScore>();
            if (entity != null)
            {
                entity.SetAliveVisible(true);
                entity.SetKillVisible(true);
                entity.SetJoinVisible(false);
            }
        }

        /// <summary>
        /// Runs the end sequence, then turns off pinging on the TCP link; the connection itself
        /// stays open until MSG_BATTLE_CLOSE.
        /// </summary>
        protected void HandleBattleEnd(BinaryReader br)
        {
            BattleEnd();
            ServerProxyManager.Instance.GetBattleTcpServerProxy().SetPingEnabled(false);
        }

        /// <summary>
        /// The state becomes CLOSED first, then both battle connections are dropped and the current
        /// stage switches to StageHall.
        /// </summary>
        protected void HandleBattleClose(BinaryReader br)
        {
            BattleClose();
            ServerProxyManager.Instance.DisconnectWithBattleTcpServer();
            ServerProxyManager.Instance.DisconnectWithBattleUdpServer();
            StageManager.Instance.SetCurrentStage<StageHall>();
        }

        /// <summary>
        /// Batch form of HandleLootSpawn: a uint flags word, a uint loot count, then per loot its
        /// ID, the loot's own data, a ushort slot count and the slots. Reading the flags moves the
        /// reader past them to the count.
        /// </summary>
        protected void HandleLootsSpawn(BinaryReader br)
        {
            NetPacketBatchFlags flags = (NetPacketBatchFlags)br.ReadUInt32();
            uint numLoots = br.ReadUInt32();
            for (int n = 0; n < numLoots; ++n)
            {
                uint lootID = br.ReadUInt32();
                Loot loot = AddLoot(lootID);
                loot.Read(br);

                ushort numSlots = br.ReadUInt16();
                for (ushort i = 0; i < numSlots; ++i)
                {
                    // Unlike ReadInfo, a slot here has no INVALID_ID marker: every slot carries
                    // ID, type and kind, and each one gets an item.
                    uint itemID = br.ReadUInt32();
                    ItemType itemType = (ItemType)br.ReadUInt16();
                    uint itemKind = br.ReadUInt32();
                    Item item = AddItem(itemID, itemType, itemKind);
                    item.Read(br);
                    loot.AddSlot(item);
                }

                // Each new loot has its visual loaded at once and is announced to whichever of the
                // loot, inventory, inventory-loots and action-tip GUIs are open.
                loot.GetVisual().Load();
                GUIEntityLoot lootGUI = GUISystem.Instance.GetEntity<GUIEntityLoot>();
                if (lootGUI != null)
                {
                    lootGUI.HandleAddLoot(loot);
                }
                GUIEntityInventory inventory = GUISystem.Instance.GetEntity<GUIEntityInventory>();
                if (inventory != null)
                {
                    inventory.HandleLootChanged(loot);
                }
                GUIEntityInventoryLoots inventoryLoots = GUISystem.Instance.GetEntity<GUIEntityInventoryLoots>();
                if (inventoryLoots != null)
                {
                    inventoryLoots.HandleLootChanged(loot);
                }
                GUIEntityActionTip actionTip = GUISystem.Instance.GetEntity<GUIEntityActionTip>();
                if (actionTip != null)
                {
                    actionTip.HandleLootChanged(loot);
                }
            }
        }

        /// <summary>
        /// Single-loot version with the same slot layout as the batch handler but no flags or count
        /// prefix.
        /// </summary>
        protected void HandleLootSpawn(BinaryReader br)
        {
            uint lootID = br.ReadUInt32();
            Loot loot = AddLoot(lootID);
            loot.Read(br);

            ushort numSlots = br.ReadUInt16();
            for (ushort i = 0; i < numSlots; ++i)
            {
                uint itemID = br.ReadUInt32();
                ItemType itemType = (ItemType)br.ReadUInt16();
                uint itemKind = br.ReadUInt32();
                Item item = AddItem(itemID, itemType, itemKind);
                item.Read(br);
                loot.AddSlot(item);
            }

            loot.GetVisual().Load();
            GUIEntityLoot lootGUI = GUISystem.Instance.GetEntity<GUIEntityLoot>();
            if (lootGUI != null)
            {
                lootGUI.HandleAddLoot(loot);
            }
            GUIEntityInventory inventory = GUISystem.Instance.GetEntity<GUIEntityInventory>();
            if (inventory != null)
            {
                inventory.HandleLootChanged(loot);
            }
            GUIEntityInventoryLoots inventoryLoots = GUISystem.Instance.GetEntity<GUIEntityInventoryLoots>();
            if (inventoryLoots != null)
            {
                inventoryLoots.HandleLootChanged(loot);
            }
            GUIEntityActionTip actionTip = GUISystem.Instance.GetEntity<GUIEntityActionTip>();
            if (actionTip != null)
            {
                actionTip.HandleLootChanged(loot);
            }
        }

        /// <summary>
        /// RemoveLoot empties the slots, drops their items from mItems and destroys the loot before
        /// the GUIs are told, so the GUI calls receive a loot that is already destroyed and out of
        /// mLoots. An unknown ID is ignored.
        /// </summary>
        protected void HandleLootExpire(BinaryReader br)
        {
            uint lootID = br.ReadUInt32();
            Loot loot = GetLoot(lootID);
            if (loot != null)
            {
                RemoveLoot(loot.GetID());
                GUIEntityLoot lootGUI = GUISystem.Instance.GetEntity<GUIEntityLoot>();
                if (lootGUI != null)
                {
                    lootGUI.HandleRemoveLoot(loot);
                }
                GUIEntityInventory inventory = GUISystem.Instance.GetEntity<GUIEntityInventory>();
                if (inventory != null)
                {
                    inventory.HandleLootChanged(loot);
                }
                GUIEntityInventoryLoots inventoryLoots = GUISystem.Instance.GetEntity<GUIEntityInventoryLoots>();
                if (inventoryLoots != null)
                {
                    inventoryLoots.HandleLootChanged(loot);
                }
                GUIEntityActionTip actionTip = GUISystem.Instance.GetEntity<GUIEntityActionTip>();
                if (actionTip != null)
                {
                    actionTip.HandleLootChanged(loot);
                }
            }
        }

        /// <summary>
        /// Both fields are read before the lookup; only an ItemGun takes the ammo count, and an
        /// unknown ID or other item type is ignored.
        /// </summary>
        protected void HandleGunAmmo(BinaryReader br)
        {
            uint id = br.ReadUInt32();
            uint ammo = br.ReadUInt32();

            Item item = GetItem(id);
            ItemGun gun = item as ItemGun;
            if (gun != null)
            {
                gun.SetAmmo(ammo);
            }
        }

        /// <summary>
        /// Health and amount are both read before the lookup. The reported health is set, Heal is
        /// then called with the amount, and the name board shows the amount.
        /// </summary>
        protected void HandleUnitRecover(BinaryReader br)
        {
            uint unitID = br.ReadUInt32();
            float health = br.ReadSingle();
            float amount = br.ReadSingle();

            Unit unit = GetUnit(unitID);
            if (unit != null)
            {
                unit.SetHealth(health);
                unit.Heal(amount);
                GUIEntityNameBoard entity = GUISystem.Instance.GetEntity<GUIEntityNameBoard>();
                if (entity != null)
                {
                    entity.HandleUnitRecover(unit, amount);
                }
            }
        }

        /// <summary>
        /// Shield recovery carries only an amount, which goes to RecoverShield and to the name
        /// board.
        /// </summary>
        protected void HandleUnitShieldRecover(BinaryReader br)
        {
            uint unitID = br.ReadUInt32();
            float amount = br.ReadSingle();

            Unit unit = GetUnit(unitID);
            if (unit != null)
            {
                unit.RecoverShield(amount);
                GUIEntityNameBoard entity = GUISystem.Instance.GetEntity<GUIEntityNameBoard>();
                if (entity != null)
                {
                    entity.HandleUnitShieldRecover(unit, amount);
                }
            }
        }

        /// <summary>
        /// Forced death: the damage equals the unit's current health, so TakeDamage removes exactly
        /// what is left (a unit at 37 takes 37). The attacker is null, so credit rests on
        /// CalcKiller; the message and notify GUIs are told only when the unit ended up dead rather
        /// than down.
        /// </summary>
        protected void HandleUnitDie(BinaryReader br)
        {
            uint victimID = br.ReadUInt32();

            Unit victim = GetUnit(victimID);
            if (victim != null)
            {
                float damage = victim.GetHealth();
                bool deathStateChanged = victim.TakeDamage(damage, 0, false);
                HandleUnitDamaged(null, victim, damage, deathStateChanged);
                if (deathStateChanged)
                {
                    if (victim.IsDead())
                    {
                        GUIEntityBattleMessage message = GUISystem.Instance.GetEntity<GUIEntityBattleMessage>();
                        if (message != null)
                        {
                            message.HandleUnitDie(victim);
                        }
                        GUIEntityBattleNotify notify = GUISystem.Instance.GetEntity<GUIEntityBattleNotify>();
                        if (notify != null)
                        {
                            notify.HandleUnitDie(victim, victim.GetKiller());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Respawn resets the unit, then the non-equipment slots are cleared and refilled from the
        /// message in the same way as in HandleBattleLoaded: full status, items under the same
        /// mask, weapon selection, visual sync. The respawn GUI closes when the unit is the local
        /// one.
        /// </summary>
        protected void HandleUnitRespawn(BinaryReader br)
        {
            uint uid = br.ReadUInt32();

            Unit unit = GetUnit(uid);
            if (unit != null)
            {
                unit.Respawn();

                unit.GetVisual().HandleRespawn();
                unit.ClearItems(~(InventorySlotFlags.ISF_EQUIP | InventorySlotFlags.ISF_SCOPE | InventorySlotFlags.ISF_MUZZLE | InventorySlotFlags.ISF_MAGAZINE | InventorySlotFlags.ISF_STOCK));
                unit.ReadStatus(br, true);
                unit.ReadItems(br, ~(InventorySlotFlags.ISF_EQUIP | InventorySlotFlags.ISF_SCOPE | InventorySlotFlags.ISF_MUZZLE | InventorySlotFlags.ISF_MAGAZINE | InventorySlotFlags.ISF_STOCK));
                unit.SwitchWeapon(true, Defines.INVALID_ID);

                unit.GetVisual().SyncImmediately();

                if (unit == GetLocalUnit())
                {
                    GUISystem.Instance.RemoveEntity<GUIEntityRespawn>();
                }
            }
        }

        /// <summary>
        /// Payload is unit ID, health and damage. The reported health is applied first and the fall
        /// damage taken from it with a null attacker; the name board always sees the damage, while
        /// down and dead results get the fall-specific message and notify calls.
        /// </summary>
        protected void HandleUnitFall(BinaryReader br)
        {
            uint victimID = br.ReadUInt32();
            float health = br.ReadSingle();
            float damage = br.ReadSingle();

            Unit victim = GetUnit(victimID);
            if (victim != null)
            {
                victim.SetHealth(health);

                bool deathStateChanged = victim.TakeDamage(damage, 0, false);
                HandleUnitDamaged(null, victim, damage, deathStateChanged);
                GUIEntityNameBoard nameBoard = GUISystem.Instance.GetEntity<GUIEntityNameBoard>();
                if (nameBoard != null)
                {
                    nameBoard.HandleUnitFall(victim, damage);
                }
                if (deathStateChanged)
                {
                    if (victim.IsDown())
                    {
                        GUIEntityBattleMessage message = GUISystem.Instance.GetEntity<GUIEntityBattleMessage>();
                        if (message != null)
                        {
                            message.HandleFallDownUnit(victim);
                        }
                        GUIEntityBattleNotify notify = GUISystem.Instance.GetEntity<GUIEntityBattleNotify>();
                        if (notify != null)
                        {
                            notify.HandleFallDownUnit(victim);
                        }
                    }
                    else if (victim.IsDead())
                    {
                        GUIEntityBattleMessage message = GUISystem.Instance.GetEntity<GUIEntityBattleMessage>();
                        if (message != null)
                        {
                            message.HandleFallKillUnit(victim);
                        }
                        GUIEntityBattleNotify notify = GUISystem.Instance.GetEntity<GUIEntityBattleNotify>();
                        if (notify != null)
                        {
                            notify.HandleFallKillUnit(victim, victim.GetKiller());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Overwrites the unit's status with the server's full status block; nothing else is
        /// touched.
        /// </summary>
        protected void HandleUnitCheatFix(BinaryReader br)
        {
            uint unitID = br.ReadUInt32();

            Unit unit = GetUnit(unitID);
            if (unit != null)
            {
                unit.ReadStatus(br, true);
            }
        }

        /// <summary>
        /// The aura is read before the unit lookup so the reader is past it even when the unit is
        /// unknown.
        /// </summary>
        protected void HandleAddAura(BinaryReader br)
        {
            uint unitID = br.ReadUInt32();

            Aura aura = new Aura();
            aura.Read(br);

            Unit unit = GetUnit(unitID);
            if (unit != null)
            {
                unit.InsertAura(aura);
            }
        }

        /// <summary>
        /// Auras are removed by type, not by instance.
        /// </summary>
        protected void HandleRemoveAura(BinaryReader br)
        {
            uint unitID = br.ReadUInt32();
            AuraType type = (AuraType)br.ReadUInt32();

            Unit unit = GetUnit(unitID);
            if (unit != null)
            {
                unit.RemoveAura(type);
            }
        }

        /// <summary>
        /// Payload: attacker, gun and bullet IDs, hit flags, victim, health, damage; all fields are
        /// read before the lookups. Both units must exist, and the victim's melee-hit visual plays
        /// before any health changes.
        /// </summary>
        protected void HandleMeleeHitUnit(BinaryReader br)
        {
            uint attackerID = br.ReadUInt32();
            uint gunID = br.ReadUInt32();
            uint bulletID = br.ReadUInt32();
            uint hitFlags = br.ReadUInt32();
            uint victimID = br.ReadUInt32();
            float health = br.ReadSingle();
            float damage = br.ReadSingle();

            Unit attacker = GetUnit(attackerID);
            Unit victim = GetUnit(victimID);
            if (attacker != null && victim != null)
            {
                victim.GetVisual().HandleHitByMelee(attacker);

                // Set from the message before TakeDamage so the death-state test starts from the
                // server's health figure; the other unit hit handlers use the same set-then-damage
                // order.
                victim.SetHealth(health);

                bool deathStateChanged = victim.TakeDamage(damage, 0, false);
                HandleUnitDamaged(attacker, victim, damage, deathStateChanged);

                GUIEntityNameBoard nameBoard = GUISystem.Instance.GetEntity<GUIEntityNameBoard>();
                if (nameBoard != null)
                {
                    nameBoard.HandleMeleeHitUnit(attacker, victim, damage);
                }

                if (deathStateChanged)
                {
                    if (victim.IsDown())
                    {
                        GUIEntityBattleMessage message = GUISystem.Instance.GetEntity<GUIEntityBattleMessage>();
                        if (message != null)
                        {
                            message.HandleMeleeDownUnit(attacker, gunID, bulletID, victim);
                        }
                        GUIEntityBattleNotify notify = GUISystem.Instance.GetEntity<GUIEntityBattleNotify>();
                        if (notify != null)
                        {
                            notify.HandleMeleeDownUnit(attacker, gunID, bulletID, victim);
                        }
                    }
                    else if (victim.IsDead())
                    {
                        GUIEntityBattleMessage message = GUISystem.Instance.GetEntity<GUIEntityBattleMessage>();
                        if (message != null)
                        {
                            message.HandleMeleeKillUnit(attacker, gunID, bulletID, victim);
                        }
                        GUIEntityBattleNotify notify = GUISystem.Instance.GetEntity<GUIEntityBattleNotify>();
                        if (notify != null)
                        {
                            notify.HandleMeleeKillUnit(attacker, gunID, bulletID, victim, victim.GetKiller());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The victim must still be alive, so a late hit on a dead creature is dropped with no
        /// damage or credit; creature hits carry no health value.
        /// </summary>
        protected void HandleMeleeHitCreature(BinaryReader br)
        {
            uint attackerID = br.ReadUInt32();
            uint gunID = br.ReadUInt32();
            uint bulletID = br.ReadUInt32();
            uint hitFlags = br.ReadUInt32();
            uint victimID = br.ReadUInt32();
            float damage = br.ReadSingle();

            Unit attacker = GetUnit(attackerID);
            Creature victim = GetCreature(victimID);
            if (attacker != null && victim != null && victim.IsAlive())
            {
                victim.GetVisual().HandleHitByMelee(attacker);

                victim.TakeDamage(damage);
                HandleCreatureDamaged(attacker, victim, damage);

                GUIEntityCreatureNameBoard entity = GUISystem.Instance.GetEntity<GUIEntityCreatureNameBoard>();
                if (entity != null)
                {
                    entity.HandleMeleeHitCreature(attacker, victim, damage);
                }
            }
        }

        /// <summary>
        /// After the shooter ID the reader is passed to Unit.Fire for the rest of the message.
        /// </summary>
        protected void HandleFireBullets(BinaryReader br)
        {
            uint shooterID = br.ReadUInt32();
            Unit shooter = GetUnit(shooterID);
            if (shooter != null)
            {
                shooter.Fire(br);
            }
        }

        /// <summary>
        /// Payload: shooter, bullet, obstacle, hit point, damage. Only an obstacle with a
        /// Destroyable takes the damage and the bullet-hit effect at that point.
        /// </summary>
        protected void HandleBulletHitObstacle(BinaryReader br)
        {
            uint shooterID = br.ReadUInt32();
            uint bulletID = br.ReadUInt32();
            uint obstacleID = br.ReadUInt32();
            Vector3 position;
            {
                float x = br.ReadSingle();
                float y = br.ReadSingle();
                float z = br.ReadSingle();
                position = new Vector3(x, y, z);
            }
            float damage = br.ReadSingle();

            Unit shooter = GetUnit(shooterID);
            Obstacle obstacle = GetObstacle(obstacleID);
            if (shooter != null && obstacle != null)
            {
                Destroyable destroyable = obstacle.GetDestroyable();
                if (destroyable != null)
                {
                    destroyable.TakeDamage(damage);
                    destroyable.HitByBullet(shooter, position);
                }
            }
        }

        /// <summary>
        /// Payload order: shooter, gun, bullet, hit flags, victim, health, hit point, damage flags,
        /// damage, damage rate. The hit point drives the victim's hit visual and the damage rate is
        /// passed to TakeDamage.
        /// </summary>
        protected void HandleBulletHitUnit(BinaryReader br)
        {
            uint shooterID = br.ReadUInt32();
            uint gunID = br.ReadUInt32();
            uint bulletID = br.ReadUInt32();
            uint hitFlags = br.ReadUInt32();
            uint victimID = br.ReadUInt32();
            float health = br.ReadSingle();
            Vector3 position;
            {
                float x = br.ReadSingle();
                float y = br.ReadSingle();
                float z = br.ReadSingle();
                position = new Vector3(x, y, z);
            }
            DamageFlags flags = (DamageFlags)br.ReadUInt32();
            float damage = br.ReadSingle();
            float damageRate = br.ReadSingle();

            Unit shooter = GetUnit(shooterID);
            Unit victim = GetUnit(victimID);

            if (shooter != null && victim != null)
            {
                victim.GetVisual().HandleHitByBullet(shooter, position);

                victim.SetHealth(health);

                bool deathStateChanged = victim.TakeDamage(damage, damageRate, false);
                HandleUnitDamaged(shooter, victim, damage, deathStateChanged);
                // The shooter's hit, critical and kill callbacks are each gated on hostility, so a
                // hit on a non-hostile unit still applies damage and HandleUnitDamaged but raises
                // none of them. A critical also needs the DF_CRITICAL bit in the damage flags.
                if (true == shooter.IsHostile(victim))
                    shooter.HandleHitWithBullet(new HitInfo(HitType.HT_UNIT, victim), bulletID);
                if ((flags & DamageFlags.DF_CRITICAL) != 0 && true == shooter.IsHostile(victim))
                    shooter.HandleCriticalHitWithBullet(new HitInfo(HitType.HT_UNIT, victim), bulletID);
                // deathStateChanged is true for a knockdown as well as a death, so
                // HandleKillWithBullet is raised for either.
                if (deathStateChanged && true == shooter.IsHostile(victim))
                    shooter.HandleKillWithBullet(new HitInfo(HitType.HT_UNIT, victim), bulletID);

                GUIEntityNameBoard nameBoard = GUISystem.Instance.GetEntity<GUIEntityNameBoard>();
                if (nameBoard != null)
                {
                    nameBoard.HandleBulletHitUnit(shooter, gunID, victim, flags, damage);
                }

                if (deathStateChanged)
                {
                    if (victim.IsDown())
                    {
                        GUIEntityBattleMessage message = GUISystem.Instance.GetEntity<GUIEntityBattleMessage>();
                        if (message != null)
                        {
                            message.HandleBulletDownUnit(shooter, gunID, bulletID, victim);
                        }
                        GUIEntityBattleNotify notify = GUISystem.Instance.GetEntity<GUIEntityBattleNotify>();
                        if (notify != null)
                        {
                            notify.HandleBulletDownUnit(shooter, gunID, bulletID, victim);
                        }
                    }
                    else if (victim.IsDead())
                    {
                        GUIEntityBattleMessage message = GUISystem.Instance.GetEntity<GUIEntityBattleMessage>();
                        if (message != null)
                        {
                            message.HandleBulletKillUnit(shooter, gunID, bulletID, victim);
                        }
                        GUIEntityBattleNotify notify = GUISystem.Instance.GetEntity<GUIEntityBattleNotify>();
                        if (notify != null)
                        {
                            notify.HandleBulletKillUnit(shooter, gunID, bulletID, victim, victim.GetKiller());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Wrecks are skipped by the IsAlive test; HandleVehicleDamaged records the shooter as
        /// destroyer when this hit finishes the vehicle.
        /// </summary>
        protected void HandleBulletHitVehicle(BinaryReader br)
        {
            uint shooterID = br.ReadUInt32();
            uint bulletID = br.ReadUInt32();
            uint victimID = br.ReadUInt32();
            float damage = br.ReadSingle();

            Unit shooter = GetUnit(shooterID);
            Vehicle victim = GetVehicle(victimID);

            if (shooter != null && victim != null && victim.IsAlive())
            {
                victim.TakeDamage(damage);
                HandleVehicleDamaged(shooter, victim, damage);
            }
        }

        /// <summary>
        /// Same layout as the unit hit without health and damage rate.
        /// </summary>
        protected void HandleBulletHitCreature(BinaryReader br)
        {
            uint shooterID = br.ReadUInt32();
            uint gunID = br.ReadUInt32();
            uint bulletID = br.ReadUInt32();
            uint hitFlags = br.ReadUInt32();
            uint victimID = br.ReadUInt32();
            Vector3 position;
            {
                float x = br.ReadSingle();
                float y = br.ReadSingle();
                float z = br.ReadSingle();
                position = new Vector3(x, y, z);
            }
            DamageFlags flags = (DamageFlags)br.ReadUInt32();
            float damage = br.ReadSingle();

            Unit shooter = GetUnit(shooterID);
            Creature victim = GetCreature(victimID);

            if (shooter != null && victim != null && victim.IsAlive())
            {
                victim.GetVisual().HandleHitByBullet(shooter, position);

                victim.TakeDamage(damage);
                HandleCreatureDamaged(shooter, victim, damage);
                if (true == shooter.IsHostile(victim))
                    shooter.HandleHitWithBullet(new HitInfo(HitType.HT_CREATURE, victim), bulletID);
                if ((flags & DamageFlags.DF_CRITICAL) != 0 && true == shooter.IsHostile(victim))
                    shooter.HandleCriticalHitWithBullet(new HitInfo(HitType.HT_CREATURE, victim), bulletID);
                // The victim was alive on entry, so IsAlive false now means this bullet killed it;
                // a hostile shooter then gets HandleKillWithBullet.
                if (victim.IsAlive() == false && true == shooter.IsHostile(victim))
                    shooter.HandleKillWithBullet(new HitInfo(HitType.HT_CREATURE, victim), bulletID);

                GUIEntityCreatureNameBoard entity = GUISystem.Instance.GetEntity<GUIEntityCreatureNameBoard>();
                if (entity != null)
                {
                    entity.HandleBulletHitCreature(shooter, gunID, victim, flags, damage);
                }
            }
        }

        /// <summary>
        /// Explode receives the server's position; an unknown bullet ID is ignored.
        /// </summary>
        protected void HandleBulletExplode(BinaryReader br)
        {
            uint bulletID = br.ReadUInt32();
            Vector3 position;
            {
                float x = br.ReadSingle();
                float y = br.ReadSingle();
                float z = br.ReadSingle();
                position = new Vector3(x, y, z);
            }

            Bullet bullet = GetBullet(bulletID);
            if (bullet != null)
            {
                bullet.Explode(position);
            }
        }

        /// <summary>
        /// Payload: bullet, obstacle, position, force, damage. Damage and the explosion push at
        /// that position go to the obstacle's Destroyable when it has one.
        /// </summary>
        protected void HandleBulletExplosionHitObstacle(BinaryReader br)
        {
            uint bulletID = br.ReadUInt32();
            uint obstacleID = br.ReadUInt32();
            Vector3 position;
            {
                float x = br.ReadSingle();
                float y = br.ReadSingle();
                float z = br.ReadSingle();
                position = new Vector3(x, y, z);
            }
            float force = br.ReadSingle();
            float damage = br.ReadSingle();

            Bullet bullet = GetBullet(bulletID);
            Obstacle obstacle = GetObstacle(obstacleID);

            if (bullet != null && obstacle != null)
            {
                Destroyable destroyable = obstacle.GetDestroyable();
                if (destroyable != null)
                {
                    destroyable.TakeDamage(damage);
                    destroyable.HitByExplosion(position, force);
                }
            }
        }

        /// <summary>
        /// Credit goes to the bullet's shooter. A hostile shooter's kill callback receives the
        /// bullet's gun ID here, where the direct hit passes the bullet ID.
        /// </summary>
        protected void HandleBulletExplosionHitUnit(BinaryReader br)
        {
            uint bulletID = br.ReadUInt32();
            uint victimID = br.ReadUInt32();
            float health = br.ReadSingle();
            float damage = br.ReadSingle();

            Bullet bullet = GetBullet(bulletID);
            Unit victim = GetUnit(victimID);
            if (bullet != null && victim != null)
            {
                victim.SetHealth(health);

                bool deathStateChanged = victim.TakeDamage(damage, 0, false);
                HandleUnitDamaged(bullet.GetShooter(), victim, damage, deathStateChanged);
                if (deathStateChanged && true == bullet.GetShooter().IsHostile(victim))
                    bullet.GetShooter().HandleKillWithBullet(new HitInfo(HitType.HT_UNIT, victim), bullet.GetGunID());

                GUIEntityNameBoard nameBoard = GUISystem.Instance.GetEntity<GUIEntityNameBoard>();
                if (nameBoard != null)
                {
                    nameBoard.HandleBulletExplosionHitUnit(bullet, victim, damage);
                }

                if (deathStateChanged)
                {
                    if (victim.IsDown())
                    {
                        GUIEntityBattleMessage message = GUISystem.Instance.GetEntity<GUIEntityBattleMessage>();
                        if (message != null)
                        {
                            message.HandleBulletExplosionDownUnit(bullet, victim);
                        }
                        GUIEntityBattleNotify notify = GUISystem.Instance.GetEntity<GUIEntityBattleNotify>();
                        if (notify != null)
                        {
                            notify.HandleBulletExplosionDownUnit(bullet, victim);
                        }
                    }
                    else if (victim.IsDead())
                    {
                        GUIEntityBattleMessage message = GUISystem.Instance.GetEntity<GUIEntityBattleMessage>();
                        if (message != null)
                        {
                            message.HandleBulletExplosionKillUnit(bullet, victim);
                        }
                        GUIEntityBattleNotify notify = GUISystem.Instance.GetEntity<GUIEntityBattleNotify>();
                        if (notify != null)
                        {
                            notify.HandleBulletExplosionKillUnit(bullet, victim, victim.GetKiller());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Explosion damage to a vehicle is credited to the bullet's shooter and skipped for
        /// wrecks.
        /// </summary>
        protected void HandleBulletExplosionHitVehicle(BinaryReader br)
        {
            uint bulletID = br.ReadUInt32();
            uint victimID = br.ReadUInt32();
            float damage = br.ReadSingle();

            Bullet bullet = GetBullet(bulletID);
            Vehicle victim = GetVehicle(victimID);

            if (bullet != null && victim != null && victim.IsAlive())
            {
                victim.TakeDamage(damage);
                HandleVehicleDamaged(bullet.GetShooter(), victim, damage);
            }
        }

        /// <summary>
        /// Like the direct creature hit, a creature alive on entry and not alive after the damage
        /// counts as killed by this explosion.
        /// </summary>
        protected void HandleBulletExplosionHitCreature(BinaryReader br)
        {
            uint bulletID = br.ReadUInt32();
            uint victimID = br.ReadUInt32();
            float damage = br.ReadSingle();

            Bullet bullet = GetBullet(bulletID);
            Creature victim = GetCreature(victimID);

            if (bullet != null && victim != null && victim.IsAlive())
            {
                victim.TakeDamage(damage);
                HandleCreatureDamaged(bullet.GetShooter(), victim, damage);
                if (false == victim.IsAlive() && true == bullet.GetShooter().IsHostile(victim))
                    bullet.GetShooter().HandleKillWithBullet(new HitInfo(HitType.HT_CREATURE, victim), bullet.GetGunID());

                GUIEntityCreatureNameBoard entity = GUISystem.Instance.GetEntity<GUIEntityCreatureNameBoard>();
                if (entity != null)
                {
                    entity.HandleBulletExplosionHitCreature(bullet, victim, damage);
                }
            }
        }

        /// <summary>
        /// Only the throwable ID precedes the status block that Throwable.ReadStatus is given.
        /// </summary>
        protected void HandleThrowableStatus(BinaryReader br)
        {
            uint tid = br.ReadUInt32();

            Throwable throwable = GetThrowable(tid);
            if (throwable != null)
            {
                throwable.ReadStatus(br);
            }
        }

        /// <summary>
        /// Explode is applied first, then the virtual HandleThrowableExploded hook, empty here,
        /// lets a derived battle react.
        /// </summary>
        protected void HandleThrowableExplode(BinaryReader br)
        {
            uint throwableID = br.ReadUInt32();
            Vector3 position;
            {
                float x = br.ReadSingle();
                float y = br.ReadSingle();
                float z = br.ReadSingle();
                position = new Vector3(x, y, z);
            }

            Throwable throwable = GetThrowable(throwableID);
            if (throwable != null)
            {
                throwable.Explode(position);
                HandleThrowableExploded(throwable);
            }
        }

        /// <summary>
        /// Same layout and handling as the bullet explosion on an obstacle, keyed by throwable ID.
        /// </summary>
        protected void HandleThrowableExplosionHitObstacle(BinaryReader br)
        {
            uint throwableID = br.ReadUInt32();
            uint obstacleID = br.ReadUInt32();
            Vector3 position;
            {
                float x = br.ReadSingle();
                float y = br.ReadSingle();
                float z = br.ReadSingle();
                position = new Vector3(x, y, z);
            }
            float force = br.ReadSingle();
            float damage = br.ReadSingle();

            Throwable throwable = GetThrowable(throwableID);
            Obstacle obstacle = GetObstacle(obstacleID);

            if (throwable != null && obstacle != null)
            {
                Destroyable destroyable = obstacle.GetDestroyable();
                if (destroyable != null)
                {
                    destroyable.TakeDamage(damage);
                    destroyable.HitByExplosion(position, force);
                }
            }
        }

        /// <summary>
        /// Mirrors the bullet explosion on a unit, with the thrower as attacker for damage and kill
        /// credit.
        /// </summary>
        protected void HandleThrowableExplosionHitUnit(BinaryReader br)
        {
            uint throwableID = br.ReadUInt32();
            uint victimID = br.ReadUInt32();
            float health = br.ReadSingle();
            float damage = br.ReadSingle();

            Throwable throwable = GetThrowable(throwableID);
            Unit victim = GetUnit(victimID);
            if (throwable != null && victim != null)
            {
                victim.SetHealth(health);

                bool deathStateChanged = victim.TakeDamage(damage, 0, false);
                HandleUnitDamaged(throwable.GetThrower(), victim, damage, deathStateChanged);

                GUIEntityNameBoard nameBoard = GUISystem.Instance.GetEntity<GUIEntityNameBoard>();
                if (nameBoard != null)
                {
                    nameBoard.HandleThrowableExplosionHitUnit(throwable, victim, damage);
                }

                if (deathStateChanged)
                {
                    if (victim.IsDown())
                    {
                        GUIEntityBattleMessage message = GUISystem.Instance.GetEntity<GUIEntityBattleMessage>();
                        if (message != null)
                        {
                            message.HandleThrowableExplosionDownUnit(throwable, victim);
                        }
                        GUIEntityBattleNotify notify = GUISystem.Instance.GetEntity<GUIEntityBattleNotify>();
                        if (notify != null)
                        {
                            notify.HandleThrowableExplosionDownUnit(throwable, victim);
                        }
                    }
                    else if (victim.IsDead())
                    {
                        GUIEntityBattleMessage message = GUISystem.Instance.GetEntity<GUIEntityBattleMessage>();
                        if (message != null)
                        {
                            message.HandleThrowableExplosionKillUnit(throwable, victim);
                        }
                        GUIEntityBattleNotify notify = GUISystem.Instance.GetEntity<GUIEntityBattleNotify>();
                        if (notify != null)
                        {
                            notify.HandleThrowableExplosionKillUnit(throwable, victim, victim.GetKiller());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Wrecks are skipped; the thrower becomes destroyer if this explosion finishes the
        /// vehicle.
        /// </summary>
        protected void HandleThrowableExplosionHitVehicle(BinaryReader br)
        {
            uint throwableID = br.ReadUInt32();
            uint victimID = br.ReadUInt32();
            float damage = br.ReadSingle();

            Throwable throwable = GetThrowable(throwableID);
            Vehicle victim = GetVehicle(victimID);

            if (throwable != null && victim != null && victim.IsAlive())
            {
                victim.TakeDamage(damage);
                HandleVehicleDamaged(throwable.GetThrower(), victim, damage);
            }
        }

        protected void HandleThrowableExplosionHitCreature(BinaryReader br)
        {
            uint throwableID = br.ReadUInt32();
            uint victimID = br.ReadUInt32();
            float damage = br.ReadSingle();

            Throwable throwable = GetThrowable(throwableID);
            Creature victim = GetCreature(victimID);

            if (throwable != null && victim != null && victim.IsAlive())
            {
                victim.TakeDamage(damage);
                HandleCreatureDamaged(throwable.GetThrower(), victim, damage);

                GUIEntityCreatureNameBoard entity = GUISystem.Instance.GetEntity<GUIEntityCreatureNameBoard>();
                if (entity != null)
                {
                    entity.HandleThrowableExplosionHitCreature(throwable, victim, damage);
                }
            }
        }

        /// <summary>
        /// Incendiary damage follows the explosion path with its own name board, message and notify
        /// calls, so burns are reported apart from blasts.
        /// </summary>
        protected void HandleThrowableIncendiaryHitUnit(BinaryReader br)
        {
            uint throwableID = br.ReadUInt32();
            uint victimID = br.ReadUInt32();
            float health = br.ReadSingle();
            float damage = br.ReadSingle();

            Throwable throwable = GetThrowable(throwableID);
            Unit victim = GetUnit(victimID);
            if (throwable != null && victim != null)
            {
                victim.SetHealth(health);

                bool deathStateChanged = victim.TakeDamage(damage, 0, false);
                HandleUnitDamaged(throwable.GetThrower(), victim, damage, deathStateChanged);

                GUIEntityNameBoard nameBoard = GUISystem.Instance.GetEntity<GUIEntityNameBoard>();
                if (nameBoard != null)
                {
                    nameBoard.HandleThrowableIncendiaryHitUnit(throwable, victim, damage);
                }

                if (deathStateChanged)
                {
                    if (victim.IsDown())
                    {
                        GUIEntityBattleMessage message = GUISystem.Instance.GetEntity<GUIEntityBattleMessage>();
                        if (message != null)
                        {
                            message.HandleThrowableIncendiaryDownUnit(throwable, victim);
                        }
                        GUIEntityBattleNotify notify = GUISystem.Instance.GetEntity<GUIEntityBattleNotify>();
                        if (notify != null)
                        {
                            notify.HandleThrowableIncendiaryDownUnit(throwable, victim);
                        }
                    }
                    else if (victim.IsDead())
                    {
                        GUIEntityBattleMessage message = GUISystem.Instance.GetEntity<GUIEntityBattleMessage>();
                        if (message != null)
                        {
                            message.HandleThrowableIncendiaryKillUnit(throwable, victim);
                        }
                        GUIEntityBattleNotify notify = GUISystem.Instance.GetEntity<GUIEntityBattleNotify>();
                        if (notify != null)
                        {
                            notify.HandleThrowableIncendiaryKillUnit(throwable, victim, victim.GetKiller());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same as the explosion on a vehicle, credited to the thrower.
        /// </summary>
        protected void HandleThrowableIncendiaryHitVehicle(BinaryReader br)
        {
            uint throwableID = br.ReadUInt32();
            uint victimID = br.ReadUInt32();
            float damage = br.ReadSingle();

            Throwable throwable = GetThrowable(throwableID);
            Vehicle victim = GetVehicle(victimID);
            if (throwable != null && victim != null && victim.IsAlive())
            {
                victim.TakeDamage(damage);
                HandleVehicleDamaged(throwable.GetThrower(), victim, damage);
            }
        }

        /// <summary>
        /// Creatures already dead are skipped; a kill is credited to the thrower through
        /// HandleCreatureDamaged.
        /// </summary>
        protected void HandleThrowableIncendiaryHitCreature(BinaryReader br)
        {
            uint throwableID = br.ReadUInt32();
            uint victimID = br.ReadUInt32();
            float damage = br.ReadSingle();

            Throwable throwable = GetThrowable(throwableID);
            Creature victim = GetCreature(victimID);

            if (throwable != null && victim != null && victim.IsAlive())
            {
                victim.TakeDamage(damage);
                HandleCreatureDamaged(throwable.GetThrower(), victim, damage);

                GUIEntityCreatureNameBoard entity = GUISystem.Instance.GetEntity<GUIEntityCreatureNameBoard>();
                if (entity != null)
                {
                    entity.HandleThrowableIncendiaryHitCreature(throwable, victim, damage);
                }
            }
        }

        /// <summary>
        /// Each vehicle is its ID and kind, stats, then the status block; Load and the visual load
        /// sit between stats and status, so the status is read into a loaded vehicle before
        /// SyncImmediately. The count is a uint here.
        /// </summary>
        protected void HandleVehiclesSpawn(BinaryReader br)
        {
            NetPacketBatchFlags flags = (NetPacketBatchFlags)br.ReadUInt32();
            uint numVehicles = br.ReadUInt32();
            for (uint n = 0; n < numVehicles; ++n)
            {
                uint vehicleID = br.ReadUInt32();
                uint vehicleKind = br.ReadUInt32();
                Vehicle vehicle = AddVehicle(vehicleID, vehicleKind);
                vehicle.ReadStats(br);
                vehicle.Load();

                vehicle.GetVisual().Load();
                
                vehicle.ReadStatus(br);
                vehicle.GetVisual().SyncImmediately();
                GUIEntityVehicleNameBoard entity = GUISystem.Instance.GetEntity<GUIEntityVehicleNameBoard>();
                if (entity != null)
                {
                    entity.HandleVehicleSpawn(vehicle);
                }
            }
        }

        /// <summary>
        /// The count is a ushort here. For an unknown ID the skip has to stay equal to what
        /// Vehicle.ReadStatus consumes, 32 bytes, or every later entry is misread.
        /// </summary>
        protected void HandleVehiclesStatus(BinaryReader br)
        {
            ushort numVehicles = br.ReadUInt16();
            for (ushort n = 0; n < numVehicles; ++n)
            {
                uint vehicleID = br.ReadUInt32();
                Vehicle vehicle = GetVehicle(vehicleID);
                if (vehicle != null)
                {
                    vehicle.ReadStatus(br);
                }
                else
                {
                    // An unknown vehicle's status (position, rotation, speed) is skipped, so later entries stay aligned.
                    br.ReadBytes(sizeof(float) * 8);
                }
            }
        }

        /// <summary>
        /// Single-vehicle form of HandleVehiclesSpawn without flags or count.
        /// </summary>
        protected void HandleVehicleSpawn(BinaryReader br)
        {
            uint vehicleID = br.ReadUInt32();
            uint vehicleKind = br.ReadUInt32();
            Vehicle vehicle = AddVehicle(vehicleID, vehicleKind);
            vehicle.ReadStats(br);
            vehicle.Load();

            vehicle.GetVisual().Load();

            vehicle.ReadStatus(br);
            vehicle.GetVisual().SyncImmediately();
            GUIEntityVehicleNameBoard entity = GUISystem.Instance.GetEntity<GUIEntityVehicleNameBoard>();
            if (entity != null)
            {
                entity.HandleVehicleSpawn(vehicle);
            }
        }

        /// <summary>
        /// The virtual HandleVehicleExpire(Vehicle) hook runs while the vehicle is still in
        /// mVehicles; RemoveVehicle then destroys it, and the name board receives the destroyed
        /// object.
        /// </summary>
        protected void HandleVehicleExpire(BinaryReader br)
        {
            uint vehicleID = br.ReadUInt32();

            Vehicle vehicle = GetVehicle(vehicleID);
            if (vehicle != null)
            {
                HandleVehicleExpire(vehicle);
                RemoveVehicle(vehicle.GetID());
                GUIEntityVehicleNameBoard entity = GUISystem.Instance.GetEntity<GUIEntityVehicleNameBoard>();
                if (entity != null)
                {
                    entity.HandleVehicleExpire(vehicle);
                }
            }
        }

        /// <summary>
        /// Recover gets the server's health value for the vehicle.
        /// </summary>
        protected void HandleVehicleRecover(BinaryReader br)
        {
            uint vehicleID = br.ReadUInt32();
            float health = br.ReadSingle();

            Vehicle vehicle = GetVehicle(vehicleID);
            if (vehicle != null)
            {
                vehicle.Recover(health);
            }
        }

        /// <summary>
        /// Payload: vehicle, obstacle, impulse, damage. The vehicle's visual reacts to the impulse
        /// and a destroyable obstacle takes the damage; the obstacle gets no hit effect of its own.
        /// </summary>
        protected void HandleVehicleHitObstacle(BinaryReader br)
        {
            uint vehicleID = br.ReadUInt32();
            uint obstacleID = br.ReadUInt32();
            Vector3 impulse;
            {
                float x = br.ReadSingle();
                float y = br.ReadSingle();
                float z = br.ReadSingle();
                impulse = new Vector3(x, y, z);
            }
            float damage = br.ReadSingle();

            Vehicle vehicle = GetVehicle(vehicleID);
            Obstacle obstacle = GetObstacle(obstacleID);

            if (vehicle != null && obstacle != null)
            {
                vehicle.GetVisual().HandleHitObstacle(obstacle, impulse);

                if (obstacle != null)
                {
                    Destroyable destroyable = obstacle.GetDestroyable();
                    if (destroyable != null)
                    {
                        destroyable.TakeDamage(damage);
                    }
                }
            }
        }

        /// <summary>
        /// Two impulses travel in the message: the first drives the vehicle's hit reaction, the
        /// second with the force pushes the victim through ApplyExtraImpulse. Health and damage
        /// then follow the usual set-then-damage order.
        /// </summary>
        protected void HandleVehicleHitUnit(BinaryReader br)
        {
            uint vehicleID = br.ReadUInt32();
            uint victimID = br.ReadUInt32();
            float health = br.ReadSingle();
            Vector3 impulse1;
            {
                float x = br.ReadSingle();
                float y = br.ReadSingle();
                float z = br.ReadSingle();
                impulse1 = new Vector3(x, y, z);
            }
            float damage = br.ReadSingle();
            Vector3 impulse2;
            {
                float x = br.ReadSingle();
                float y = br.ReadSingle();
                float z = br.ReadSingle();
                impulse2 = new Vector3(x, y, z);
            }
            float force = br.ReadSingle();

            Vehicle vehicle = GetVehicle(vehicleID);
            Unit victim = GetUnit(victimID);

            if (vehicle != null && victim != null)
            {
                vehicle.GetVisual().HandleHitUnit(victim, impulse1);

                victim.GetVisual().HandleHitByVehicle(vehicle);

                victim.ApplyExtraImpulse(impulse2, force);

                victim.SetHealth(health);

                bool deathStateChanged = victim.TakeDamage(damage, 0, false);
                // The driver is the attacker; whatever GetDriver returns, possibly null, decides
                // who is credited.
                HandleUnitDamaged(vehicle.GetDriver(), victim, damage, deathStateChanged);

                GUIEntityNameBoard nameBoard = GUISystem.Instance.GetEntity<GUIEntityNameBoard>();
                if (nameBoard != null)
                {
                    nameBoard.HandleVehicleHitUnit(vehicle, victim, damage);
                }

                if (deathStateChanged)
                {
                    if (victim.IsDown())
                    {
                        GUIEntityBattleMessage message = GUISystem.Instance.GetEntity<GUIEntityBattleMessage>();
                        if (message != null)
                        {
                            message.HandleVehicleDownUnit(vehicle, victim);
                        }
                        GUIEntityBattleNotify notify = GUISystem.Instance.GetEntity<GUIEntityBattleNotify>();
                        if (notify != null)
                        {
                            notify.HandleVehicleDownUnit(vehicle, victim);
                        }
                    }
                    else if (victim.IsDead())
                    {
                        GUIEntityBattleMessage message = GUISystem.Instance.GetEntity<GUIEntityBattleMessage>();
                        if (message != null)
                        {
                            message.HandleVehicleKillUnit(vehicle, victim);
                        }
                        GUIEntityBattleNotify notify = GUISystem.Instance.GetEntity<GUIEntityBattleNotify>();
                        if (notify != null)
                        {
                            notify.HandleVehicleKillUnit(vehicle, victim, victim.GetKiller());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Both vehicles take the same damage, each only while still alive, and each is credited to
        /// the other's driver. Example: A rams B for 30, so A takes 30 credited to B's driver and B
        /// takes 30 credited to A's driver. Only the first vehicle's visual reacts to the impulse.
        /// </summary>
        protected void HandleVehicleHitVehicle(BinaryReader br)
        {
            uint vehicleID = br.ReadUInt32();
            uint victimID = br.ReadUInt32();
            Vector3 impulse;
            {
                float x = br.ReadSingle();
                float y = br.ReadSingle();
                float z = br.ReadSingle();
                impulse = new Vector3(x, y, z);
            }
            float damage = br.ReadSingle();

            Vehicle vehicle = GetVehicle(vehicleID);
            Vehicle victim = GetVehicle(victimID);

            if (vehicle != null && victim != null)
            {
                vehicle.GetVisual().HandleHitVehicle(victim, impulse);

                if (vehicle.IsAlive())
                {
                    vehicle.TakeDamage(damage);
                    HandleVehicleDamaged(victim.GetDriver(), vehicle, damage);
                }
                if (victim.IsAlive())
                {
                    victim.TakeDamage(damage);
                    HandleVehicleDamaged(vehicle.GetDriver(), victim, damage);
                }
            }
        }

        /// <summary>
        /// Same two-impulse layout as the unit case; a creature already dead is skipped and a kill
        /// is credited to the driver.
        /// </summary>
        protected void HandleVehicleHitCreature(BinaryReader br)
        {
            uint vehicleID = br.ReadUInt32();
            uint victimID = br.ReadUInt32();
            Vector3 impulse1;
            {
                float x = br.ReadSingle();
                float y = br.ReadSingle();
                float z = br.ReadSingle();
                impulse1 = new Vector3(x, y, z);
            }
            float damage = br.ReadSingle();
            Vector3 impulse2;
            {
                float x = br.ReadSingle();
                float y = br.ReadSingle();
                float z = br.ReadSingle();
                impulse2 = new Vector3(x, y, z);
            }
            float force = br.ReadSingle();

            Vehicle vehicle = GetVehicle(vehicleID);
            Creature victim = GetCreature(victimID);
            if (vehicle != null && victim != null && victim.IsAlive())
            {
                vehicle.GetVisual().HandleHitCreature(victim, impulse1);

                victim.GetVisual().HandleHitByVehicle(vehicle);

                victim.ApplyExtraImpulse(impulse2, force);

                victim.TakeDamage(damage);
                HandleCreatureDamaged(vehicle.GetDriver(), victim, damage);

                GUIEntityCreatureNameBoard entity = GUISystem.Instance.GetEntity<GUIEntityCreatureNameBoard>();
                if (entity != null)
                {
                    entity.HandleVehicleHitCreature(vehicle, victim, damage);
                }
            }
        }

        /// <summary>
        /// Plays the explosion; damage arrives in the separate explosion-hit messages.
        /// </summary>
        protected void HandleVehicleExplode(BinaryReader br)
        {
            uint vehicleID = br.ReadUInt32();

            Vehicle vehicle = GetVehicle(vehicleID);
            if (vehicle != null)
            {
                vehicle.Explode();
            }
        }

        /// <summary>
        /// Same obstacle handling as the bullet and throwable explosions, keyed by vehicle ID.
        /// </summary>
        protected void HandleVehicleExplosionHitObstacle(BinaryReader br)
        {
            uint vehicleID = br.ReadUInt32();
            uint obstacleID = br.ReadUInt32();
            Vector3 position;
            {
                float x = br.ReadSingle();
                float y = br.ReadSingle();
                float z = br.ReadSingle();
                position = new Vector3(x, y, z);
            }
            float force = br.ReadSingle();
            float damage = br.ReadSingle();

            Vehicle vehicle = GetVehicle(vehicleID);
            Obstacle obstacle = GetObstacle(obstacleID);

            if (vehicle != null && obstacle != null)
            {
                Destroyable destroyable = obstacle.GetDestroyable();
                if (destroyable != null)
                {
                    destroyable.TakeDamage(damage);
                    destroyable.HitByExplosion(position, force);
                }
            }
        }

        /// <summary>
        /// Credit goes to GetDestroyer, the unit recorded by HandleVehicleDamaged when the vehicle
        /// was finished; without a recorded destroyer the attacker is null.
        /// </summary>
        protected void HandleVehicleExplosionHitUnit(BinaryReader br)
        {
            uint vehicleID = br.ReadUInt32();
            uint victimID = br.ReadUInt32();
            float health = br.ReadSingle();
            float damage = br.ReadSingle();

            Vehicle vehicle = GetVehicle(vehicleID);
            Unit victim = GetUnit(victimID);
            if (vehicle != null && victim != null)
            {
                victim.SetHealth(health);

                bool deathStateChanged = victim.TakeDamage(damage, 0, false);
                HandleUnitDamaged(vehicle.GetDestroyer(), victim, damage, deathStateChanged);

                GUIEntityNameBoard nameBoard = GUISystem.Instance.GetEntity<GUIEntityNameBoard>();
                if (nameBoard != null)
                {
                    nameBoard.HandleVehicleExplosionHitUnit(vehicle, victim, damage);
                }

                if (deathStateChanged)
                {
                    if (victim.IsDown())
                    {
                        GUIEntityBattleMessage message = GUISystem.Instance.GetEntity<GUIEntityBattleMessage>();
                        if (message != null)
                        {
                            message.HandleVehicleExplosionDownUnit(vehicle, victim);
                        }
                        GUIEntityBattleNotify notify = GUISystem.Instance.GetEntity<GUIEntityBattleNotify>();
                        if (notify != null)
                        {
                            notify.HandleVehicleExplosionDownUnit(vehicle, victim);
                        }
                    }
                    else if (victim.IsDead())
                    {
                        GUIEntityBattleMessage message = GUISystem.Instance.GetEntity<GUIEntityBattleMessage>();
                        if (message != null)
                        {
                            message.HandleVehicleExplosionKillUnit(vehicle, victim);
                        }
                        GUIEntityBattleNotify notify = GUISystem.Instance.GetEntity<GUIEntityBattleNotify>();
                        if (notify != null)
                        {
                            notify.HandleVehicleExplosionKillUnit(vehicle, victim, victim.GetKiller());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Chain explosions are credited to the exploding vehicle's destroyer, and the victim's own
        /// destroyer is set if this finishes it.
        /// </summary>
        protected void HandleVehicleExplosionHitVehicle(BinaryReader br)
        {
            uint vehicleID = br.ReadUInt32();
            uint victimID = br.ReadUInt32();
            float damage = br.ReadSingle();

            Vehicle vehicle = GetVehicle(vehicleID);
            Vehicle victim = GetVehicle(victimID);

            if (vehicle != null && victim != null && victim.IsAlive())
            {
                victim.TakeDamage(damage);
                HandleVehicleDamaged(vehicle.GetDestroyer(), victim, damage);
            }
        }

        /// <summary>
        /// Creatures hit by a vehicle explosion are credited to that vehicle's destroyer.
        /// </summary>
        protected void HandleVehicleExplosionHitCreature(BinaryReader br)
        {
            uint vehicleID = br.ReadUInt32();
            uint victimID = br.ReadUInt32();
            float damage = br.ReadSingle();

            Vehicle vehicle = GetVehicle(vehicleID);
            Creature victim = GetCreature(victimID);

            if (vehicle != null && victim != null && victim.IsAlive())
            {
                victim.TakeDamage(damage);
                HandleCreatureDamaged(vehicle.GetDestroyer(), victim, damage);

                GUIEntityCreatureNameBoard entity = GUISystem.Instance.GetEntity<GUIEntityCreatureNameBoard>();
                if (entity != null)
                {
                    entity.HandleVehicleExplosionHitCreature(vehicle, victim, damage);
                }
            }
        }

        /// <summary>
        /// Each record is a uint creature ID followed by the status and a path corner. The skip for
        /// an unknown ID is 16 bytes, three floats and an int, and has to stay equal to what
        /// ReadStatus(false) plus the corner read consume.
        /// </summary>
        protected void HandleCreaturesStatus(BinaryReader br)
        {
            ushort numCreatures = br.ReadUInt16();
            for (ushort n = 0; n < numCreatures; ++n)
            {
                uint cid = br.ReadUInt32();

                Creature creature = GetCreature(cid);
                if (creature != null)
                {//sync
                    // Each creature record is a status block followed by a path corner.
                    creature.ReadStatus(br, false);
                    int cornerId = br.ReadInt32();
                    creature.SetPathCorner(cornerId);
                }
                else
                {
                    // An unknown creature's position and path corner are skipped, so later entries stay aligned.
                    br.ReadBytes(sizeof(float) * 3 + sizeof(int));
                }
            }
        }

        /// <summary>
        /// Reads in order: ID, kind, stats, status, then the target ID; Load and the visual load
        /// sit between stats and status so the status is synced to a loaded visual before Spawn. A
        /// target ID not found among units sets a null target.
        /// </summary>
        protected void HandleCreatureSpawn(BinaryReader br)
        {
            uint creatureID = br.ReadUInt32();
            uint creatureKind = br.ReadUInt32();
            Creature creature = AddCreature(creatureID, creatureKind);
            creature.ReadStats(br);
            creature.Load();

            creature.GetVisual().Load();
            creature.ReadStatus(br, true);
            creature.GetVisual().SyncImmediately();
            creature.Spawn();

            uint targetID = br.ReadUInt32();
            Unit target = GetUnit(targetID);
            creature.SetTarget(target);
            GUIEntityCreatureNameBoard entity = GUISystem.Instance.GetEntity<GUIEntityCreatureNameBoard>();
            if (entity != null)
            {
                entity.HandleCreatureSpawn(creature);
            }
        }

        /// <summary>
        /// The expiry hook runs while the creature is still in mCreatures, then RemoveCreature
        /// destroys it and the name board gets the destroyed object.
        /// </summary>
        protected void HandleCreatureExpire(BinaryReader br)
        {
            uint creatureID = br.ReadUInt32();

            Creature creature = GetCreature(creatureID);
            if (creature != null)
            {
                HandleCreatureExpire(creature);
                RemoveCreature(creature.GetID());
                GUIEntityCreatureNameBoard entity = GUISystem.Instance.GetEntity<GUIEntityCreatureNameBoard>();
                if (entity != null)
                {
                    entity.HandleCreatureExpire(creature);
                }
            }
        }

        /// <summary>
        /// The status block precedes the target point, so ReadStatus has to run before the three
        /// floats are read.
        /// </summary>
        protected void HandleCreaturePath(BinaryReader br)
        {
            uint creatureID = br.ReadUInt32();

            Creature creature = GetCreature(creatureID);
            if (creature != null)
            {
                creature.ReadStatus(br, false);

                Vector3 target;
                {
                    float x = br.ReadSingle();
                    float y = br.ReadSingle();
                    float z = br.ReadSingle();
                    target = new Vector3(x, y, z);
                }

                creature.SetPath(target);
            }
        }

        protected void HandleCreatureMelee(BinaryReader br)
        {
            uint creatureID = br.ReadUInt32();

            Creature creature = GetCreature(creatureID);
            if (creature != null)
            {
                creature.Melee();
            }
        }

        /// <summary>
        /// An ID not found among units sets a null target rather than being ignored.
        /// </summary>
        protected void HandleCreatureTarget(BinaryReader br)
        {
            uint creatureID = br.ReadUInt32();
            uint targetID = br.ReadUInt32();

            Creature creature = GetCreature(creatureID);
            if (creature != null)
            {
                Unit target = GetUnit(targetID);
                creature.SetTarget(target);
            }
        }

        /// <summary>
        /// A creature is not a Unit, so HandleUnitDamaged gets a null attacker and scores nobody
        /// directly; the damage rate goes to TakeDamage and the visuals of both sides react first.
        /// </summary>
        protected void HandleCreatureMeleeHitUnit(BinaryReader br)
        {
            uint attackerID = br.ReadUInt32();
            uint hitFlags = br.ReadUInt32();
            uint victimID = br.ReadUInt32();
            float health = br.ReadSingle();
            float damage = br.ReadSingle();
            float damageRate = br.ReadSingle();

            Creature attacker = GetCreature(attackerID);
            Unit victim = GetUnit(victimID);
            if (attacker != null && victim != null)
            {
                attacker.GetVisual().HandleMeleeHitUnit(victim);

                victim.GetVisual().HandleHitByCreatureMelee(attacker);

                victim.SetHealth(health);
                bool deathStateChanged = victim.TakeDamage(damage, damageRate, false);
                HandleUnitDamaged(null, victim, damage, deathStateChanged);

                GUIEntityNameBoard entity = GUISystem.Instance.GetEntity<GUIEntityNameBoard>();
                if (entity != null)
                {
                    entity.HandleCreatureMeleeHitUnit(attacker, victim, damage);
                }
            }
        }

        /// <summary>
        /// Bot records mirror the creature ones but with a unit status block; the unknown-ID skip
        /// is 24 bytes, five floats and an int. A known bot must have a unit, since GetUnit() is
        /// dereferenced.
        /// </summary>
        protected void HandleBotsStatus(BinaryReader br)
        {
            ushort numBots = br.ReadUInt16();
            for (ushort n = 0; n < numBots; ++n)
            {
                uint bid = br.ReadUInt32();

                Bot bot = GetBot(bid);
                if (bot != null)
                {//sync
                    bot.GetUnit().ReadStatus(br, false);
                    int cornerId = br.ReadInt32();
                    bot.SetPathCorner(cornerId);
                }
                else
                {
                    // Like the creature sync, an unknown bot's status block and path corner are skipped.
                    br.ReadBytes(sizeof(float) * 5 + sizeof(int));
                }
            }
        }

        /// <summary>
        /// Two blocks in sequence: a unit laid out as in ReadInfo, then loaded with its visual and
        /// a weapon chosen, followed by the bot's ID and battle info. The unit comes first so
        /// SetUnit can link it; the name board, team panel and minimap then hear of the bot.
        /// </summary>
        protected void HandleBotSpawn(BinaryReader br)
        {
            Unit unit = null;
            {
                uint uid = br.ReadUInt32();
                uint kind = br.ReadUInt32();
                uint skin = br.ReadUInt32();
                unit = AddUnit(uid, kind, skin);

                uint skinCount = br.ReadUInt32();
                for (uint i = 0; i < skinCount; ++i)
                {
                    SkinStats stats = new SkinStats();
                    stats.Read(br);
                    unit.AddSkin(stats);
                }

                ushort team = br.ReadUInt16();
                unit.SetTeam(team);

                unit.ReadStats(br);
                unit.ReadStatus(br, true);
                unit.ReadItems(br, InventorySlotFlags.ISF_ALL);

                unit.Load();
                unit.GetVisual().Load();
                unit.SwitchWeapon(true, Defines.INVALID_ID);
            }

            Bot bot = null;
            {
                uint id = br.ReadUInt32();
                bot = AddBot(id);
                BotBattleInfo info = new BotBattleInfo();
                info.Read(br);
                bot.SetBattleInfo(info);
                bot.SetUnit(unit);
            }

            GUIEntityNameBoard nameBoard = GUISystem.Instance.GetEntity<GUIEntityNameBoard>();
            if (nameBoard != null)
            {
                nameBoard.HandleBotSpawn(bot);
            }
            GUIEntityTeamPanel teamPanel = GUISystem.Instance.GetEntity<GUIEntityTeamPanel>();
            if (teamPanel != null)
            {
                teamPanel.HandleBotSpawn(bot);
            }

            GUIEntityMinimap minimap = GUISystem.Instance.GetEntity<GUIEntityMinimap>();
            if (minimap != null)
            {
                minimap.HandleBotSpawn(bot);
            }
        }

        /// <summary>
        /// Reads a full status (true flag), syncs the visual at once, then calls Teleport.
        /// </summary>
        protected void HandleBotTeleport(BinaryReader br)
        {
            uint botID = br.ReadUInt32();

            Bot bot = GetBot(botID);
            if (bot != null)
            {
                bot.GetUnit().ReadStatus(br, true);
                bot.GetUnit().GetVisual().SyncImmediately();
                bot.Teleport();
            }
        }

        /// <summary>
        /// The status block precedes the path target point, as in HandleCreaturePath.
        /// </summary>
        protected void HandleBotPath(BinaryReader br)
        {
            uint botID = br.ReadUInt32();

            Bot bot = GetBot(botID);
            if (bot != null)
            {
                bot.GetUnit().ReadStatus(br, false);

                Vector3 target;
                {
                    float x = br.ReadSingle();
                    float y = br.ReadSingle();
                    float z = br.ReadSingle();
                    target = new Vector3(x, y, z);
                }

                bot.SetPath(target);
            }
        }

        /// <summary>
        /// An unknown target ID gives the bot a null target.
        /// </summary>
        protected void HandleBotTarget(BinaryReader br)
        {
            uint botID = br.ReadUInt32();
            uint targetID = br.ReadUInt32();

            Bot bot = GetBot(botID);
            if (bot != null)
            {
                Unit target = GetUnit(targetID);
                bot.SetTarget(target);
            }
        }

        protected void HandleBotOperate(BinaryReader br)
        {
            uint botID = br.ReadUInt32();

            Bot bot = GetBot(botID);
            if (bot != null)
            {
                bot.GetUnit().Operate();
            }
        }

        protected void HandleBotStopOperate(BinaryReader br)
        {
            uint botID = br.ReadUInt32();

            Bot bot = GetBot(botID);
            if (bot != null)
            {
                bot.GetUnit().StopOperate();
            }
        }

        /// <summary>
        /// Keyed by player ID, not unit ID. Known players' units read a status block; unknown ones
        /// skip 20 bytes, five floats, the same as the bot skip without its corner.
        /// </summary>
        protected void HandlePlayersStatus(BinaryReader br)
        {//sync
            ushort numPlayers = br.ReadUInt16();
            for (ushort n = 0; n < numPlayers; ++n)
            {
                uint pid = br.ReadUInt32();

                Player player = GetPlayer(pid);
                if (player != null)
                {
                    player.GetUnit().ReadStatus(br, false);
                }
                else
                {
                    // An unknown player's status block is skipped, so later entries stay aligned.
                    br.ReadBytes(sizeof(float) * 5);
                }
            }
        }

        /// <summary>
        /// Payload: unit ID, yaw, a boolean and, when it is true, a status block. The status
        /// applies whatever the sync mode, but Move with the yaw runs only for Remote units.
        /// </summary>
        protected void HandleMove(BinaryReader br)
        {
            uint unitID = br.ReadUInt32();
            float yaw = br.ReadSingle();

            Unit unit = GetUnit(unitID);
            if (unit != null)
            {
                if (br.ReadBoolean())
                {
                    unit.ReadStatus(br, false);
                }

                if (unit.GetSyncMode() == Unit.SyncMode.Remote)
                {
                    unit.Move(yaw);
                }
            }
        }

        /// <summary>
        /// Same optional-status rule as HandleMove; StopMove runs only for Remote units.
        /// </summary>
        protected void HandleStopMove(BinaryReader br)
        {
            uint unitID = br.ReadUInt32();

            Unit unit = GetUnit(unitID);
            if (unit != null)
            {
                if (br.ReadBoolean())
                {
                    unit.ReadStatus(br, false);
                }

                if (unit.GetSyncMode() == Unit.SyncMode.Remote)
                {
                    unit.StopMove();
                }
            }
        }

        /// <summary>
        /// Loot ID, slot index, slot type, item index and destination slot index follow the unit
        /// ID, and Unit.Loot is passed the reader for the rest. For the local unit the controller's
        /// auto-pick flag is set and the item-move sound plays.
        /// </summary>
        protected void HandleLoot(BinaryReader br)
        {
            uint unitID = br.ReadUInt32();

            Unit unit = GetUnit(unitID);
            if (unit != null)
            {
                uint lootID = br.ReadUInt32();
                ushort slotIndex = br.ReadUInt16();
                ItemSlotType itemType = (ItemSlotType)br.ReadUInt16();
                ushort itemIndex = br.ReadUInt16();
                ushort toSlotIndex = br.ReadUInt16();
                unit.Loot(lootID, slotIndex, itemType, itemIndex, toSlotIndex, br);

                if (unit == GetLocalUnit())
                {
                    Utility.GetLocalController().mAutoPickFlag = true;
                    SoundSystem.Instance.QuickPlay(SoundType.Sound, AssetBundleManager.Instance.Retrieve(AssetBundleNames.Sound).GetAsset<AudioClip>("CS_Sound_Item_Move"));
                }
            }
        }

        /// <summary>
        /// Drop gets the slot type, index, count and the receiving loot ID; the drop sound plays
        /// only for the local unit.
        /// </summary>
        protected void HandleDrop(BinaryReader br)
        {
            uint unitID = br.ReadUInt32();

            Unit unit = GetUnit(unitID);
            if (unit != null)
            {
                ItemSlotType itemType = (ItemSlotType)br.ReadUInt16();
                ushort itemIndex = br.ReadUInt16();
                ushort num = br.ReadUInt16();
                uint lootID = br.ReadUInt32();
                unit.Drop(itemType, itemIndex, num, lootID, br);

                if (unit == GetLocalUnit())
                {
                    SoundSystem.Instance.QuickPlay(SoundType.Sound, AssetBundleManager.Instance.Retrieve(AssetBundleNames.Sound).GetAsset<AudioClip>("CS_Sound_Item_Drop"));
                }
            }
        }

        protected void HandleDropAll(BinaryReader br)
        {
            uint unitID = br.ReadUInt32();

            Unit unit = GetUnit(unitID);
            if (unit != null)
            {
                unit.DropAll(br);
            }
        }

        /// <summary>
        /// Every field is read before the lookup: type, index and count for the source, the same
        /// for the destination, then a loot ID; MoveItem is passed the reader afterwards.
        /// </summary>
        protected void HandleMoveItem(BinaryReader br)
        {
            uint unitID = br.ReadUInt32();
            ItemSlotType itemType = (ItemSlotType)br.ReadUInt16();
            ushort itemIndex = br.ReadUInt16();
            ushort itemNum = br.ReadUInt16();
            ItemSlotType toItemType = (ItemSlotType)br.ReadUInt16();
            ushort toItemIndex = br.ReadUInt16();
            ushort toItemNum = br.ReadUInt16();
            uint lootID = br.ReadUInt32();

            Unit unit = GetUnit(unitID);
            if (unit != null)
            {
                unit.MoveItem(itemType, itemIndex, itemNum, toItemType, toItemIndex, toItemNum, lootID, br);

                if (unit == GetLocalUnit())
                {
                    SoundSystem.Instance.QuickPlay(SoundType.Sound, AssetBundleManager.Instance.Retrieve(AssetBundleNames.Sound).GetAsset<AudioClip>("CS_Sound_Item_Move"));
                }
            }
        }

        /// <summary>
        /// Passes false with the server's equipment ID, where the load, respawn and bot spawn paths
        /// pass true with INVALID_ID.
        /// </summary>
        protected void HandleSwitchWeapon(BinaryReader br)
        {
            uint unitID = br.ReadUInt32();
            uint equipID = br.ReadUInt32();

            Unit unit = GetUnit(unitID);
            if (unit != null)
            {
                unit.SwitchWeapon(false, equipID);
            }
        }

        /// <summary>
        /// Optional status as in HandleMove, then Operate; unlike movement it runs regardless of
        /// sync mode.
        /// </summary>
        protected void HandleOperate(BinaryReader br)
        {
            uint unitID = br.ReadUInt32();

            Unit unit = GetUnit(unitID);
            bool operateOK = false;
            if (unit != null)
            {
                if (br.ReadBoolean())
                {
                    unit.ReadStatus(br, false);
                }

                operateOK = unit.Operate();
            }
        }

        protected void HandleStopOperate(BinaryReader br)
        {
            uint unitID = br.ReadUInt32();

            Unit unit = GetUnit(unitID);
            if (unit != null)
            {
                if (br.ReadBoolean())
                {
                    unit.ReadStatus(br, false);
                }

                unit.StopOperate();
            }
        }

        protected void HandleSpecialOperate(BinaryReader br)
        {
            uint unitID = br.ReadUInt32();

            Unit unit = GetUnit(unitID);
            if (unit != null)
            {
                unit.SpecialOperate();
            }
        }

        protected void HandleReload(BinaryReader br)
        {
            uint unitID = br.ReadUInt32();

            Unit unit = GetUnit(unitID);
            if (unit != null)
            {
                unit.Reload();
            }
        }

        protected void HandleStopReload(BinaryReader br)
        {
            uint unitID = br.ReadUInt32();

            Unit unit = GetUnit(unitID);
            if (unit != null)
            {
                unit.StopReload();
            }
        }

        /// <summary>
        /// Reloaded is passed the reader for the reload result.
        /// </summary>
        protected void HandleReloaded(BinaryReader br)
        {
            uint unitID = br.ReadUInt32();

            Unit unit = GetUnit(unitID);
            if (unit != null)
            {
                unit.Reloaded(br);
            }
        }

        /// <summary>
        /// AddThrowable picks the subclass from the unit's current weapon, so the unit must still
        /// hold the thrown item when this arrives. Load and visual load come before ReadStatus,
        /// then Toss hands the throwable to the unit.
        /// </summary>
        protected void HandleThrow(BinaryReader br)
        {
            uint unitID = br.ReadUInt32();
            uint throwableID = br.ReadUInt32();

            Unit unit = GetUnit(unitID);
            if (unit != null)
            {
                Throwable throwable = AddThrowable(unit, throwableID);
                throwable.Load();

                throwable.GetVisual().Load();

                throwable.ReadStatus(br);
                unit.Toss(throwable);
            }
        }

        /// <summary>
        /// Kind and lifetime are read before the lookup; Use is passed the reader for anything
        /// further.
        /// </summary>
        protected void HandleUse(BinaryReader br)
        {
            uint unitID = br.ReadUInt32();
            uint kind = br.ReadUInt32();
            uint lifetime = br.ReadUInt32();

            Unit unit = GetUnit(unitID);
            if (unit != null)
            {
                unit.Use(kind, lifetime, br);
            }
        }

        /// <summary>
        /// Begin needs both the reviver and the downed unit; interrupt, cancel and end name only
        /// the reviver.
        /// </summary>
        protected void HandleReviveBegin(BinaryReader br)
        {
            uint unitID = br.ReadUInt32();
            uint victimID = br.ReadUInt32();

            Unit unit = GetUnit(unitID);
            Unit victim = GetUnit(victimID);
            if (unit != null && victim != null)
            {
                unit.ReviveBegin(victim);
            }
        }

        protected void HandleReviveInterrupt(BinaryReader br)
        {
            uint unitID = br.ReadUInt32();

            Unit unit = GetUnit(unitID);
            if (unit != null)
            {
                unit.ReviveInterrupt();
            }
        }

        protected void HandleReviveCancel(BinaryReader br)
        {
            uint unitID = br.ReadUInt32();

            Unit unit = GetUnit(unitID);
            if (unit != null)
            {
                unit.ReviveCancel();
            }
        }

        protected void HandleReviveEnd(BinaryReader br)
        {
            uint unitID = br.ReadUInt32();

            Unit unit = GetUnit(unitID);
            if (unit != null)
            {
                unit.ReviveEnd();
            }
        }

        /// <summary>
        /// Both the unit and the doorway must exist, though only the doorway is acted on; the
        /// action tip is refreshed for it.
        /// </summary>
        protected void HandleOpenDoor(BinaryReader br)
        {
            uint unitID = br.ReadUInt32();
            uint doorwayID = br.ReadUInt32();

            Unit unit = GetUnit(unitID);
            Doorway doorway = GetDoorway(doorwayID);
            if (unit != null && doorway != null)
            {
                doorway.Open();
                GUIEntityActionTip entity = GUISystem.Instance.GetEntity<GUIEntityActionTip>();
                if (entity != null)
                {
                    entity.HandleDoorwayChanged(doorway);
                }
            }
        }

        protected void HandleCloseDoor(BinaryReader br)
        {
            uint unitID = br.ReadUInt32();
            uint doorwayID = br.ReadUInt32();

            Unit unit = GetUnit(unitID);
            Doorway doorway = GetDoorway(doorwayID);
            if (unit != null && doorway != null)
            {
                doorway.Close();
                GUIEntityActionTip entity = GUISystem.Instance.GetEntity<GUIEntityActionTip>();
                if (entity != null)
                {
                    entity.HandleDoorwayChanged(doorway);
                }
            }
        }

        /// <summary>
        /// Mount is given the reader after the seat. For the local unit the drive interface is
        /// shown and the action bar told.
        /// </summary>
        protected void HandleMountVehicle(BinaryReader br)
        {
            uint unitID = br.ReadUInt32();
            uint vehicleID = br.ReadUInt32();
            ushort seat = br.ReadUInt16();

            Unit unit = GetUnit(unitID);
            Vehicle vehicle = GetVehicle(vehicleID);
            if (unit != null && vehicle != null)
            {
                unit.Mount(vehicle, seat, br);
                GUIEntityActionTip actionTip = GUISystem.Instance.GetEntity<GUIEntityActionTip>();
                if (actionTip != null)
                {
                    actionTip.HandleVehicleChanged(vehicle);
                }

                if (unit == Utility.GetLocalUnit())
                {
                    GUIEntityActionDriveAndRide.ShowDriveInterface(true);
                    GUIEntityActionBar actionBar = GUISystem.Instance.GetEntity<GUIEntityActionBar>();
                    if (actionBar != null)
                    {
                        actionBar.HandleMounted();
                    }
                }
            }
        }

        /// <summary>
        /// The mount is captured before Unmount so the action tip can still be told which vehicle
        /// changed.
        /// </summary>
        protected void HandleUnmountVehicle(BinaryReader br)
        {
            uint unitID = br.ReadUInt32();

            Unit unit = GetUnit(unitID);
            if (unit != null)
            {
                Vehicle vehicle = unit.GetMount();
                unit.Unmount();

                if (vehicle != null)
                {
                    GUIEntityActionTip entity = GUISystem.Instance.GetEntity<GUIEntityActionTip>();
                    if (entity != null)
                    {
                        entity.HandleVehicleChanged(vehicle);
                    }
                }
            }
        }

        /// <summary>
        /// Each start message begins a motion and the matching end stops it, so forward, back, left
        /// and right are four independent start/stop pairs.
        /// </summary>
        protected void HandleDriveVehicle(NetMessage op, BinaryReader br)
        {
            uint vehicleID = br.ReadUInt32();

            Vehicle vehicle = GetVehicle(vehicleID);
            if (vehicle != null)
            {
                if (op == NetMessage.MSG_DRIVE_FORWARD_START)
                {
                    vehicle.MoveForward();
                }
                else if (op == NetMessage.MSG_DRIVE_FORWARD_END)
                {
                    vehicle.StopMoveForward();
                }
                else if (op == NetMessage.MSG_DRIVE_BACK_START)
                {
                    vehicle.MoveBack();
                }
                else if (op == NetMessage.MSG_DRIVE_BACK_END)
                {
                    vehicle.StopMoveBack();
                }
                else if (op == NetMessage.MSG_DRIVE_LEFT_START)
                {
                    vehicle.TurnLeft();
                }
                else if (op == NetMessage.MSG_DRIVE_LEFT_END)
                {
                    vehicle.StopTurnLeft();
                }
                else if (op == NetMessage.MSG_DRIVE_RIGHT_START)
                {
                    vehicle.TurnRight();
                }
                else if (op == NetMessage.MSG_DRIVE_RIGHT_END)
                {
                    vehicle.StopTurnRight();
                }
            }
        }

        /// <summary>
        /// Payload: the spectator's DUID and the watched unit's ID. Another player's target is just
        /// stored. For the local player, shelter membership is moved from the old target to the new
        /// one so shelter-based effects follow the camera.
        /// </summary>
        protected void HandleSpectate(BinaryReader br)
        {
            DUID duid = new DUID();
            duid.Read(br);
            uint spectateUnitID = br.ReadUInt32();

            Player player = GetPlayer(duid);
            Unit spectateUnit = GetUnit(spectateUnitID);
            if (player != null && spectateUnit != null)
            {
                if (player != GetLocalPlayer())
                {
                    player.SetSpectate(spectateUnit);
                }
                else
                {
                    // Expects the local player to have a current spectate target, since it is
                    // dereferenced for its shelters.
                    Unit spectate = player.GetSpectate();
                    HashSet<Shelter> leaveSet = spectate.GetShelters();
                    HashSet<Shelter> enterSet = spectateUnit.GetShelters();
                    // Leave holds shelters of the old target that the new one is not in, enter the
                    // reverse. Example: old in {A,B}, new in {B,C}: A is left, C is entered, B
                    // hears nothing.
                    List<Shelter> leaveShelters = new List<Shelter>();
                    foreach (var elemA in leaveSet)
                    {
                        bool inB = false;
                        foreach (var elemB in enterSet)
                        {
                            if (elemA == elemB)
                            {
                                inB = true;
                                break;
                            }
                        }
                        if (false == inB)
                        {
                            leaveShelters.Add(elemA);
                        }
                    }
                    List<Shelter> enterShelters = new List<Shelter>();
                    foreach (var elemB in enterSet)
                    {
                        bool inA = false;
                        foreach (var elemA in leaveSet)
                        {
                            if (elemB == elemA)
                            {
                                inA = true;
                                break;
                            }
                        }
                        if (false == inA)
                        {
                            enterShelters.Add(elemB);
                        }
                    }
                    // Leave events go to the old target before SetSpectate and enter events to the
                    // new one after it, with the spectate GUI refreshed in between; only the
                    // shelters are told, not the units.
                    foreach (var elem in leaveShelters)
                    {
                        elem.HandleLeave(spectate);
                    }
                    player.SetSpectate(spectateUnit);
                    GUIEntitySpectate entity = GUISystem.Instance.GetEntity<GUIEntitySpectate>();
                    if (entity != null)
                    {
                        entity.Refresh();
                    }
                    foreach (var elem in enterShelters)
                    {
                        elem.HandleEnter(spectateUnit);
                    }
                }
            }
        }

        /// <summary>
        /// Payload: DUID, ushort channel, ushort byte count, then that many bytes of UTF-16
        /// little-endian text. Example: 10 bytes decode to 5 UTF-16 code units. Chat from an
        /// unknown DUID is dropped.
        /// </summary>
        protected void HandleBattleChat(BinaryReader br)
        {
            DUID duid = new DUID();
            duid.Read(br);

            ushort channel = br.ReadUInt16();
            ushort numBytes = br.ReadUInt16();
            byte[] byteArray = br.ReadBytes(numBytes);
            string message = System.Text.Encoding.Unicode.GetString(byteArray);

            Player player = GetPlayer(duid);
            if (player != null)
            {
                GUIEntityBattleMessage entity = GUISystem.Instance.GetEntity<GUIEntityBattleMessage>();
                if (entity != null)
                {
                    entity.HandleBattleChat(player, (BattleChatChannel)channel, message);
                }
            }
        }

        protected void UpdateDoorways(float deltaTime)
        {
        }

        /// <summary>
        /// Called from Update on one frame in fifteen. Each loot is shown when the local unit is
        /// under the same shelters as the loot, then updated; with no local unit neither happens.
        /// </summary>
        protected void UpdateLoots(float deltaTime)
        {
            Unit unit = GetLocalUnit();
            if (unit != null)
            {
                for (int i = 0; i < mLoots.Count; ++i)
                {
                    Loot loot = mLoots[i];
                    loot.SetVisible(unit.UnderSameShelters(loot.GetShelters()));
                    loot.Update(deltaTime);
                }
            }
        }

        /// <summary>
        /// Applies the same visibility rule as UpdateLoots without calling Loot.Update.
        /// </summary>
        protected void UpdateLootsVisibility(float deltaTime)
        {
            Unit unit = GetLocalUnit();
            if (unit != null)
            {
                for (int i = 0; i < mLoots.Count; ++i)
                {
                    Loot loot = mLoots[i];
                    loot.SetVisible(unit.UnderSameShelters(loot.GetShelters()));
                }
            }
        }

        /// <summary>
        /// Index loop that re-reads Count each step, so a unit appended during an Update is reached
        /// in the same pass.
        /// </summary>
        protected void UpdateUnits(float deltaTime)
        {
            for (int i = 0; i < mUnits.Count; ++i)
            {
                Unit unit = mUnits[i];
                unit.Update(deltaTime);
            }
        }

        /// <summary>
        /// A unit is visible to the local player when friendly, or when it shares the local unit's
        /// shelters and is not inside a smoke screen, so friendliness overrides both walls and
        /// smoke. The screen sets come from UpdateUnitsTakeScreenCover, which Update runs just
        /// before this.
        /// </summary>
        protected void UpdateUnitsVisibility(float deltaTime)
        {
            Unit local = GetLocalUnit();
            if (local != null)
            {
                for (int i = 0; i < mUnits.Count; ++i)
                {
                    Unit target = mUnits[i];
                    target.SetVisible(local.IsFriendly(target) || (local.UnderSameShelters(target.GetShelters()) && !target.UnderScreens()));
                }
            }
        }

        /// <summary>
        /// Called from HandleUnitMoved: the shelters recorded on the unit are compared with those
        /// found at its current position, and the differences become leave and enter events.
        /// </summary>
        protected void UpdateUnitTakeShelter(Unit unit)
        {
            HashSet<Shelter> leaveSet = unit.GetShelters();
            // The probe point sits 0.1 above the unit's position; a unit at y = 2.0 is tested at y
            // = 2.1.
            HashSet<Shelter> enterSet = GetShelters(unit.GetPosition() + new Vector3(0.0f, 0.1f, 0.0f));
            List<Shelter> leaveShelters = new List<Shelter>();
            foreach (var elemA in leaveSet)
            {
                bool inB = false;
                foreach (var elemB in enterSet)
                {
                    if (elemA == elemB)
                    {
                        inB = true;
                        break;
                    }
                }
                if (false == inB)
                {
                    leaveShelters.Add(elemA);
                }
            }
            List<Shelter> enterShelters = new List<Shelter>();
            foreach (var elemB in enterSet)
            {
                bool inA = false;
                foreach (var elemA in leaveSet)
                {
                    if (elemB == elemA)
                    {
                        inA = true;
                        break;
                    }
                }
                if (false == inA)
                {
                    enterShelters.Add(elemB);
                }
            }
            // Leave events precede enter events, and for each one the shelter is told before the
            // unit, so moving from room A to room B takes the unit out of A before it is placed in
            // B.
            foreach (var elem in leaveShelters)
            {
                elem.HandleLeave(unit);
                unit.HandleLeaveShelter(elem);
            }
            foreach (var elem in enterShelters)
            {
                elem.HandleEnter(unit);
                unit.HandleEnterShelter(elem);
            }
        }

        /// <summary>
        /// Each unit gets a fresh set of the smoke grenades whose IsCovered includes its position,
        /// replacing the old set; an empty set means no cover. The work is units times throwables
        /// per refresh.
        /// </summary>
        protected void UpdateUnitsTakeScreenCover()
        {
            for (int i = 0; i < mUnits.Count; ++i)
            {
                Unit unit = mUnits[i];
                HashSet<SmokeGrenade> screens = new HashSet<SmokeGrenade>();
                for (int n = 0; n < mThrowables.Count; ++n)
                {
                    Throwable throwable = mThrowables[n];
                    if (throwable is SmokeGrenade)
                    {
                        SmokeGrenade smoke = throwable as SmokeGrenade;
                        if (smoke.IsCovered(unit.GetPosition()))
                        {
                            screens.Add(smoke);
                        }
                    }
                }
                unit.SetScreens(screens);
            }
        }

        /// <summary>
        /// The index only advances past a live bullet, so RemoveAt never skips the next one. Dead
        /// bullets are destroyed and removed in the same pass, and explosive bullets are not
        /// ray-tested locally.
        /// </summary>
        protected void UpdateBullets(float deltaTime)
        {
            int i = 0;
            while (i < mBullets.Count)
            {
                Bullet bullet = mBullets[i];
                if (bullet.IsAlive())
                {
                    bullet.Update(deltaTime);

                    if (false == bullet.GetData().mExplosive)
                    {
                        UpdateBulletCollision(bullet);
                    }

                    ++i;
                }
                else
                {
                    bullet.Destroy();
                    mBullets.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// CalcTrajectory yields the ray (Key) and the length to test (Value). Terrain, obstacles,
        /// units, vehicles and creatures are each raycast over that length and the nearest hit
        /// wins.
        /// </summary>
        protected void UpdateBulletCollision(Bullet bullet)
        {
            var track = bullet.CalcTrajectory();

            // min.Key says whether anything was hit and min.Value holds the nearest distance so
            // far. The first hit is accepted outright and later ones must be strictly closer, so
            // at equal distance the earlier test wins: terrain, then obstacles, units, vehicles,
            // creatures.
            KeyValuePair<bool, float> min = new KeyValuePair<bool, float>(false, 0.0f);
            object target = null;
            Vector3 effectPosition = Vector3.zero;
            Vector3 effectDirection = Vector3.up;

            // Terrain
            {
                RaycastHit hit;
                if (mTerrain.Raycast(track.Key, out hit, track.Value))
                {
                    if (false == min.Key || hit.distance < min.Value)
                    {
                        min = new KeyValuePair<bool, float>(true, hit.distance);
                        target = mTerrain;
                        effectPosition = hit.point;
                        effectDirection = hit.normal;
                    }
                }
            }

            {
                // RaycastAll on the obstacle layer, triggers included, returns every collider
                // along the ray; colliders without an ObstacleMarker map to no obstacle and are
                // ignored.
                RaycastHit[] hits = Physics.RaycastAll(track.Key, track.Value, LayerMask.GetMask(CollideLayer.CL_OBSTACLE), QueryTriggerInteraction.Collide);
                if (hits != null)
                {
                    for (int i = 0; i < hits.Length; ++i)
                    {
                        RaycastHit hit = hits[i];
                        Obstacle obstacle = GetObstacle(hit.collider);
                        if (obstacle != null)
                        {
                            Destroyable destroyable = obstacle.GetDestroyable();
                            // Obstacles without a Destroyable stop the bullet; destroyable ones
                            // stop it while alive unless flagged OF_BULLET_THROUGH, so destroyed
                            // obstacles let bullets through.
                            if (destroyable == null || (!destroyable.HasFlag(ObstacleFlags.OF_BULLET_THROUGH) && destroyable.IsAlive()))
                            {
                                if (false == min.Key || hit.distance < min.Value)
                                {
                                    min = new KeyValuePair<bool, float>(true, hit.distance);
                                    target = obstacle;
                                    effectPosition = hit.point;
                                    effectDirection = hit.normal;
                                }
                            }
                        }
                    }
                }
            }

            // Units
            {
                for (int i = 0; i < mUnits.Count; ++i)
                {
                    Unit unit = mUnits[i];
                    {
                        RaycastHit hit;
                        // Dead units and units not hostile to the shooter are not tested, so
                        // bullets pass through them.
                        if (false == unit.IsDead() && bullet.GetShooter().IsHostile(unit) && unit.GetCollider().Raycast(track.Key, out hit, track.Value))
                        {
                            if (false == min.Key || hit.distance < min.Value)
                            {
                                min = new KeyValuePair<bool, float>(true, hit.distance);
                                target = unit;
                                effectPosition = hit.point;
                                effectDirection = hit.normal;
                            }
                        }
                    }
                }
                // Vehicles are tested on each of their box colliders, with no alive or hostility
                // filter.
                for (int i = 0; i < mVehicles.Count; ++i)
                {
                    Vehicle vehicle = mVehicles[i];
                    BoxCollider[] colliders = vehicle.GetColliders();
                    if (colliders != null)
                    {
                        for (int n = 0; n < colliders.Length; ++n)
                        {
                            BoxCollider collider = colliders[n];
                            {
                                RaycastHit hit;
                                if (collider.Raycast(track.Key, out hit, track.Value))
                                {
                                    if (false == min.Key || hit.distance < min.Value)
                                    {
                                        min = new KeyValuePair<bool, float>(true, hit.distance);
                                        target = vehicle;
                                        effectPosition = hit.point;
                                        effectDirection = hit.normal;
                                    }
                                }
                            }
                        }
                    }
                }
                // Creatures must be alive and hostile to the shooter to stop a bullet, as with
                // units.
                for (int i = 0; i < mCreatures.Count; ++i)
                {
                    Creature creature = mCreatures[i];
                    {
                        RaycastHit hit;
                        if (creature.IsAlive() && bullet.GetShooter().IsHostile(creature) && creature.GetCollider().Raycast(track.Key, out hit, track.Value))
                        {
                            if (false == min.Key || hit.distance < min.Value)
                            {
                                min = new KeyValuePair<bool, float>(true, hit.distance);
                                target = creature;
                                effectPosition = hit.point;
                                effectDirection = hit.normal;
                            }
                        }
                    }
                }
            }

            // Any hit ends the bullet through SetDeath. Marks are made for terrain, obstacles and
            // vehicles when IsInformativeEffectPlayable allows, while the impact sound plays at
            // the hit point either way; unit and creature hits get no mark or sound here.
            if (min.Key)
            {
                bullet.SetDeath();
                if (target == mTerrain)
                {
                    if (IsInformativeEffectPlayable(effectPosition))
                    {
                        GameObject mark = CreateBulletMark(effectPosition, effectDirection);
                        mark.transform.SetParent(mTerrain.gameObject.transform);
                    }
                    SoundSystem.Instance.QuickPlay(SoundType.Sound, AssetBundleManager.Instance.Retrieve(AssetBundleNames.Sound).GetAsset<AudioClip>("CS_Sound_Bullet_Hit_Obstacle"), effectPosition);
                }
                else if (target is Obstacle)
                {
                    Obstacle obstacle = target as Obstacle;
                    if (IsInformativeEffectPlayable(effectPosition))
                    {
                        GameObject mark = CreateBulletMark(effectPosition, effectDirection);
                        mark.transform.SetParent(obstacle.GetVisual().GetmAttachmentNode().transform);
                    }
                    SoundSystem.Instance.QuickPlay(SoundType.Sound, AssetBundleManager.Instance.Retrieve(AssetBundleNames.Sound).GetAsset<AudioClip>("CS_Sound_Bullet_Hit_Obstacle"), effectPosition);
                }
                else if (target is Unit)
                {
                    Unit unit = target as Unit;
                }
                else if (target is Vehicle)
                {
                    Vehicle vehicle = target as Vehicle;
                    if (IsInformativeEffectPlayable(effectPosition))
                    {
                        GameObject mark = CreateBulletMark(effectPosition, effectDirection);
                        // The hit was found on the logical colliders, so the mark is shifted by
                        // the gap between the vehicle's visual and logical pose before parenting.
                        // Example: logical at (10,0,0) and visual at (10.3,0,0) move the mark 0.3
                        // along x. SetParent keeps the world pose, so the shifted position
                        // survives the reparent.
                        mark.transform.position += vehicle.GetVisual().GetPosition() - vehicle.GetPosition();
                        mark.transform.rotation *= vehicle.GetVisual().GetRotation() * Quaternion.Inverse(vehicle.GetRotation());
                        mark.transform.SetParent(vehicle.GetVisual().GetmAttachmentNode().transform);
                    }

                    SoundSystem.Instance.QuickPlay(SoundType.Sound, AssetBundleManager.Instance.Retrieve(AssetBundleNames.Sound).GetAsset<AudioClip>("CS_Sound_Bullet_Hit_Vehicle"), effectPosition);
                }
                else if (target is Creature)
                {
                    Creature unit = target as Creature;
                }
            }
        }

        /// <summary>
        /// Same index pattern as UpdateBullets. The expiry hook runs before Destroy, so a derived
        /// battle sees the throwable intact.
        /// </summary>
        protected void UpdateThrowables(float deltaTime)
        {
            int i = 0;
            while (i < mThrowables.Count)
            {
                Throwable throwable = mThrowables[i];
                if (throwable.IsAlive())
                {
                    throwable.Update(deltaTime);
                    ++i;
                }
                else
                {
                    HandleThrowableExpired(throwable);
                    throwable.Destroy();
                    mThrowables.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Vehicles and creatures use index loops that re-read Count each step.
        /// </summary>
        protected void UpdateVehicles(float deltaTime)
        {
            for (int i = 0; i < mVehicles.Count; ++i)
            {
                Vehicle vehicle = mVehicles[i];
                vehicle.Update(deltaTime);
            }
        }

        protected void UpdateCreatures(float deltaTime)
        {
            for (int i = 0; i < mCreatures.Count; ++i)
            {
                Creature creature = mCreatures[i];
                creature.Update(deltaTime);
            }
        }

        /// <summary>
        /// Players update before bots. Both loops use foreach, so an Update here must not add to or
        /// remove from mPlayers or mBots.
        /// </summary>
        protected void UpdateCombatants(float deltaTime)
        {
            foreach (Player player in mPlayers)
            {
                player.Update(deltaTime);
            }

            foreach (Bot bot in mBots)
            {
                bot.Update(deltaTime);
            }
        }

        /// <summary>
        /// Picks the live creature within range whose flattened direction from the unit is closest
        /// to the facing, where the facing is vface minus the unit's position, so vface acts as a
        /// point the unit looks toward. Only dot products above 0.99, about 8.1 degrees off the
        /// facing, qualify; the result, null included, replaces the cached value.
        /// </summary>
        public Creature Calt_SmalleartAngleEnemy(Unit myUnit, float range, Vector3 vface)
        {
            Creature target = null;
            float mindot = -999;
            Vector2 uface = MathHelper.Vector3To2(vface);
            foreach (Creature creature in mCreatures)
            {
                if (creature.GetID() == GetID())
                    continue;
                if (!creature.IsAlive())
                    continue;
                var distance = Vector3.Distance(myUnit.GetPosition(), creature.GetPosition());
                if (distance <= range)
                {
                    Vector2 myface = uface - MathHelper.Vector3To2(myUnit.GetPosition());
                    float dot = Vector2.Dot(myface.normalized, (MathHelper.Vector3To2(creature.GetPosition()) - MathHelper.Vector3To2(myUnit.GetPosition())).normalized);
                    // Example: a creature 5 degrees off has dot 0.996 and qualifies, one 10
                    // degrees off has 0.985 and does not; among qualifiers the highest dot, the
                    // smallest angle, wins.
                    if (dot > mindot && dot > 0.99f)
                    {
                        mindot = dot;
                        target = creature;
                    }                    
                }

            }
            m_smallestangleenemy = target;
            return target;
        }

        /// <summary>
        /// Lets a caller set or clear the cached target directly.
        /// </summary>
        public void SetLineSmalleartAngleEnemy(Creature unit)
        {
            m_smallestangleenemy = unit;
        }

        public Creature GetLineSmallestAngleEnemy()
        {
            return m_smallestangleenemy;
        }

        /// <summary>
        /// The search radius starts at range and shrinks to each closer creature; &lt;= lets a
        /// later creature at equal distance replace an earlier one. Example with range 20:
        /// creatures at 25, 15 and 12 give the one at 12. Dead creatures are skipped, and none in
        /// range returns null.
        /// </summary>
        public Creature GetNearstEnemy(Unit myUnit, float range)
        {
            Creature target = null;
            float mindistance = range;
            for (int i = 0; i < mCreatures.Count; ++i)
            {
                Creature creature = mCreatures[i];
                if (creature.GetID() == GetID())
                    continue;
                if (!creature.IsAlive())
                    continue;
                var distance = Vector3.Distance(myUnit.GetPosition(), creature.GetPosition());
                if (distance <= mindistance)
                {
                    mindistance = distance;
                    target = creature;
                }
            }
            return target;
        }

        /// <summary>
        /// bits is the one-bit mask of the UnitBox render layer; a layer index of 8 gives 256. A
        /// light whose culling mask is exactly that bit keeps it, and every other light has the bit
        /// cleared so it stops lighting that layer.
        /// </summary>
        protected void SetupLights()
        {
            Light[] lights = GameObject.FindObjectsOfType<Light>();
            foreach (Light light in lights)
            {
                int bits = 1 << LayerMask.NameToLayer(RenderLayer.UnitBox);
                if (light.cullingMask != bits)
                {
                    light.cullingMask &= ~(bits);
                }
            }
        }

		/// <summary>
		/// Runs after SetupObstacleGroups in HandleSceneLoaded. Each ObstacleMarker in the scene
		/// becomes an obstacle, which is then loaded together with its visual.
		/// </summary>
		protected void SetupObstacles()
		{
			ObstacleMarker[] markers = GameObject.FindObjectsOfType<ObstacleMarker>();
			foreach(ObstacleMarker marker in markers)
			{
				Obstacle obstacle = AddObstacle(marker);
				obstacle.Load();
                obstacle.GetVisual().Load();
			}
		}

		/// <summary>
		/// Groups are registered by marker ID and loaded so SetupObstacles can attach obstacles to
		/// them.
		/// </summary>
		protected void SetupObstacleGroups()
		{
			ObstacleGroupMarker[] markers = GameObject.FindObjectsOfType<ObstacleGroupMarker>();
			foreach(ObstacleGroupMarker marker in markers)
			{
				ObstacleGroup group = AddObstacleGroup(marker);
				group.Load();
                group.GetVisual().Load();
			}
		}

		/// <summary>
		/// A RoomMarker yields a Room and any other ShelterMarker a plain Shelter; all go into
		/// mShelters, which GetShelters(point) searches.
		/// </summary>
		protected void SetupShelters()
		{
			ShelterMarker[] markers = GameObject.FindObjectsOfType<ShelterMarker>();
			foreach(ShelterMarker marker in markers)
			{
				Shelter shelter = null;
				if (marker is RoomMarker)
				{
					shelter = new Room(marker);
				}
				else
				{
					shelter = new Shelter(marker);
				}
				mShelters.Add(shelter);
			}
		}

		/// <summary>
		/// Each DoorwayMarker becomes a doorway keyed by its marker ID and is loaded; the door
		/// message handlers find it by that ID.
		/// </summary>
		protected void SetupDoorways()
		{
			DoorwayMarker[] markers = GameObject.FindObjectsOfType<DoorwayMarker>();
			foreach(DoorwayMarker marker in markers)
			{
				Doorway doorway = AddDoorway(marker);
				doorway.Load();
			}
        }

		/// <summary>
		/// The scene's NavigationInfoKeeper holds the graph data as JSON; it is parsed, indexed by
		/// graph ID, and one Graph is built for each navigation mesh marker that has a MeshFilter
		/// with a mesh. A scene without a keeper makes infoKeeper null and the first dereference
		/// throws.
		/// </summary>
		protected void SetupNavigation()
		{
			NavigationInfoKeeper infoKeeper = GameObject.FindObjectOfType<NavigationInfoKeeper>();
			NavigationInfo info = JsonUtility.FromJson<NavigationInfo>(infoKeeper.mGraphText);
			Dictionary<int, GraphInfo> dicGraph = new Dictionary<int, GraphInfo>();
			foreach (GraphInfo graph in info.mGraphs)
			{
				// Dictionary.Add throws on a repeated graph ID, so each graph in the JSON needs a
				// unique mID.
				dicGraph.Add(graph.mID, graph);
			}
			mNavigation = new CS.Navigation.GraphManager();
			{
				NavigationMeshMarker[] markers = GameObject.FindObjectsOfType<NavigationMeshMarker>();
				foreach (NavigationMeshMarker marker in markers)
				{
					MeshFilter filter = marker.gameObject.GetComponent<MeshFilter>();
					if (filter != null)
					{
						Mesh mesh = filter.sharedMesh;
						if (mesh != null)
						{
							Graph graph = new Graph((int)marker.id);
							// The marker ID must exist among the JSON graphs; a missing one makes
							// the indexer throw KeyNotFoundException.
							graph.Setup(dicGraph[graph.mID]);
							mNavigation.AddGraph(graph);
						}
					}
				}
				// The keeper object is destroyed once its JSON has been consumed.
				GameObject.Destroy(infoKeeper.gameObject);
			}
		}

        /// <summary>
        /// When the killed unit's team has no alive member, each downed teammate is finished off
        /// with a null attacker. Finishing one goes back through HandleUnitDamaged and, on death,
        /// HandleUnitKilled, which calls this method again for the same team.
        /// </summary>
        protected void EliminateKnockeddownTeammates(Unit killed)
        {
            if (GetTeamAlives(killed.GetTeam()) <= 0)
            {
                foreach (var elem in mUnits)
                {
                    if (elem.GetTeam() == killed.GetTeam()
                        && elem.IsDown())
                    {
                        // The damage equals the remaining health, as in HandleUnitDie, so a downed
                        // unit at 12 takes 12.
                        float damage = elem.GetHealth();
                        bool deathStateChanged = elem.TakeDamage(damage, 0, false);
                        HandleUnitDamaged(null, elem, damage, deathStateChanged);
                        if (deathStateChanged)
                        {
                            if (elem.IsDead())
                            {
                                GUIEntityBattleMessage message = GUISystem.Instance.GetEntity<GUIEntityBattleMessage>();
                                if (message != null)
                                {
                                    message.HandleUnitDie(elem);
                                }
                                GUIEntityBattleNotify notify = GUISystem.Instance.GetEntity<GUIEntityBattleNotify>();
                                if (notify != null)
                                {
                                    notify.HandleUnitDie(elem, elem.GetKiller());
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Spawns the bullet impact effect at the hit point, schedules its removal after
        /// Defines.BattleEffectDuration, and returns it so the caller can parent it to the hit
        /// surface.
        /// </summary>
        protected GameObject CreateBulletMark(Vector3 position, Vector3 normal)
        {
            GameObject impactObject = GameObject.Instantiate(AssetBundleManager.Instance.Retrieve(AssetBundleNames.Effect).GetAsset<GameObject>("CS_Effect_Bullet_Hit_Obstacle_Pistol"));
            impactObject.transform.position = position;
            // FromToRotation points the effect's forward axis along the surface normal, and the
            // random 0 to 360 degree roll about that axis keeps neighbouring marks from looking
            // identical.
            impactObject.transform.rotation = Quaternion.FromToRotation(Vector3.forward, normal) * Quaternion.AngleAxis(UnityEngine.Random.Range(0.0f, 360.0f), Vector3.forward);
            GameObject.Destroy(impactObject, Defines.BattleEffectDuration);
            return impactObject;
        }
	}
}
