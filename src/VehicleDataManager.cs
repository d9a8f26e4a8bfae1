/*
 * Keeps two singleton dictionaries keyed by vehicle kind: vehicle records parsed from one text
 * table, and collision layouts parsed from per-vehicle text assets. Load must run first, because
 * the parameterless LoadCollisionData walks the loaded records and fetches each one's
 * mCollisionFilename asset from the Database bundle before parsing it. Table lines are split on
 * spaces and tabs and read through a running index, with names taken from TextDataManager. A
 * duplicate kind in either dictionary logs a warning and replaces the earlier entry.
 */
using UnityEngine;
using System.IO;
using System.Collections.Generic;

namespace CS
{
    public class VehicleDataManager
    {
        private static readonly VehicleDataManager instance = new VehicleDataManager();
        public static char[] Separators = { ' ', '\t' };
        protected Dictionary<uint, VehicleData> mDataList = new Dictionary<uint, VehicleData>();
        protected Dictionary<uint, VehicleCollisionData> mCollisionDataList = new Dictionary<uint, VehicleCollisionData>();
        /// <summary>
        /// The two flags are set independently: mLoaded at the end of Load, and
        /// mCollisionDataLoaded after any single collision parse.
        /// </summary>
        protected bool mLoaded = false;
        protected bool mCollisionDataLoaded = false;

        private VehicleDataManager() { }
        public static VehicleDataManager Instance { get { return instance; } }

        public bool IsLoaded()
        {
            return mLoaded;
        }

        public bool Load(string stream)
        {
            using (StringReader reader = new StringReader(stream)) {
                string line;
                while ((line = reader.ReadLine()) != null) {
                    if (string.IsNullOrEmpty(line))
                        continue;
                    string[] fields = line.Split(Separators);
                    int f = 0;

                    VehicleData data = new VehicleData();
                    // Field order is kind, name kind, subtype, thirteen float values from max
                    // durability to density, collision file name, front wheels, wheels, default
                    // skin and skin icon, 21 fields in all; for example, the collision file name
                    // is fields[16].
                    data.mKind = uint.Parse(fields[f++]);
                    uint nameKind = uint.Parse(fields[f++]);
                    data.mName = TextDataManager.Instance.GetData(nameKind);
                    data.mSubType = ushort.Parse(fields[f++]);
                    data.mMaxDurability = float.Parse(fields[f++], System.Globalization.CultureInfo.InvariantCulture);
                    data.mMaxAutoForwardSpeed = float.Parse(fields[f++], System.Globalization.CultureInfo.InvariantCulture);
                    data.mMaxForwardSpeed = float.Parse(fields[f++], System.Globalization.CultureInfo.InvariantCulture);
                    data.mMaxBackSpeed = float.Parse(fields[f++], System.Globalization.CultureInfo.InvariantCulture);
                    data.mEngineForwardPower = float.Parse(fields[f++], System.Globalization.CultureInfo.InvariantCulture);
                    data.mEngineBackPower = float.Parse(fields[f++], System.Globalization.CultureInfo.InvariantCulture);
                    data.mBaseDamping = float.Parse(fields[f++], System.Globalization.CultureInfo.InvariantCulture);
                    data.mTurnDamping = float.Parse(fields[f++], System.Globalization.CultureInfo.InvariantCulture);
                    data.mMaxTurnSpeed = float.Parse(fields[f++], System.Globalization.CultureInfo.InvariantCulture);
                    data.mEngineTurnPower = float.Parse(fields[f++], System.Globalization.CultureInfo.InvariantCulture);
                    data.mExplodeRange = float.Parse(fields[f++], System.Globalization.CultureInfo.InvariantCulture);
                    data.mExplodeDamage = float.Parse(fields[f++], System.Globalization.CultureInfo.InvariantCulture);
                    data.mDensity = float.Parse(fields[f++], System.Globalization.CultureInfo.InvariantCulture);
                    // Used verbatim as an asset name by LoadCollisionData; a space inside it would
                    // split it into two fields and shift every later column.
                    data.mCollisionFilename = fields[f++];
                    data.mFrontWheels = ushort.Parse(fields[f++]);
                    data.mWheels = ushort.Parse(fields[f++]);
                    data.mDefaultSkin = uint.Parse(fields[f++]);
                    data.mSkinApplicableIcon = fields[f++];
                    AddData(data);
                }
            }
            mLoaded = true;
            return true;
        }
        public VehicleData GetData(uint kind)
        {
            VehicleData vehicleData;
            if (mDataList.TryGetValue(kind, out vehicleData))
                return vehicleData;
            return null;
        }
        public Dictionary<uint, VehicleData> GetDataList() { return mDataList; }

        public bool IsCollisionDataLoaded()
        {
            return mCollisionDataLoaded;
        }

        /// <summary>
        /// Stops at the first false and returns false, keeping the kinds already parsed. The
        /// per-kind overload either returns true or throws, so in practice a failure arrives as an
        /// exception. With no vehicles loaded it returns true without parsing anything, and
        /// mCollisionDataLoaded stays false.
        /// </summary>
        public bool LoadCollisionData()
        {
            foreach (var dat in mDataList) {
                if (!LoadCollisionData(
                    dat.Value.mKind,
                    AssetBundleManager.Instance.Retrieve(AssetBundleNames.Database).GetAsset<TextAsset>(dat.Value.mCollisionFilename).text))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Stream layout is a box count, three lines for each box, one engine line, a point count,
        /// then that many mount point, seat and unmount point lines. For example, counts 2 and 3
        /// consume 1 + 6 + 1 + 1 + 9 = 18 lines.
        /// </summary>
        public bool LoadCollisionData(uint kind, string stream)
        {
            using (StringReader reader = new StringReader(stream)) {
                VehicleCollisionData data = new VehicleCollisionData();

                string line = reader.ReadLine();
                // A count of 0 gives an empty array and reads no box lines.
                ushort count = ushort.Parse(line);
                data.mCollisions = new CollisionData[(int)count];
                ushort loop = 0;
                // Each Read consumes exactly three lines, so the engine line is reached only if
                // every box has all three.
                for (; loop < data.mCollisions.Length; ++loop) {
                    data.mCollisions[(int)loop] = new CollisionData();
                    data.mCollisions[(int)loop].Read(reader, Separators);
                }

                line = reader.ReadLine();
                string[] fields = line.Split(Separators);
                float engineX = float.Parse(fields[0], System.Globalization.CultureInfo.InvariantCulture);
                float engineY = float.Parse(fields[1], System.Globalization.CultureInfo.InvariantCulture);
                float engineZ = float.Parse(fields[2], System.Globalization.CultureInfo.InvariantCulture);
                data.mEngine=new Vector3(engineX,engineY,engineZ);

                line = reader.ReadLine();
                // This one count sizes all three point arrays, so each vehicle file must list as
                // many seats and unmount points as mount points.
                count = ushort.Parse(line);
                data.mMountPoints = new Vector3[(int)count];
                for (ushort i = 0; i < data.mMountPoints.Length;++i) {
                    line = reader.ReadLine();
                    fields = line.Split(Separators);
                    float mountX = float.Parse(fields[0], System.Globalization.CultureInfo.InvariantCulture);
                    float mountY = float.Parse(fields[1], System.Globalization.CultureInfo.InvariantCulture);
                    float mountZ = float.Parse(fields[2], System.Globalization.CultureInfo.InvariantCulture);
                    data.mMountPoints[(int)i]=new Vector3(mountX,mountY,mountZ);
                }

                data.mSeats = new Vector3[(int)count];
                for (ushort i = 0; i < data.mSeats.Length;++i) {
                    line = reader.ReadLine();
                    fields = line.Split(Separators);
                    float seatX = float.Parse(fields[0], System.Globalization.CultureInfo.InvariantCulture);
                    float seatY = float.Parse(fields[1], System.Globalization.CultureInfo.InvariantCulture);
                    float seatZ = float.Parse(fields[2], System.Globalization.CultureInfo.InvariantCulture);
                    data.mSeats[(int)i]=new Vector3(seatX,seatY,seatZ);
                }

                data.mUnmountPoints = new Vector3[(int)count];
                for (ushort i = 0; i < data.mUnmountPoints.Length;++i) {
                    line = reader.ReadLine();
                    fields = line.Split(Separators);
                    float unmountX = float.Parse(fields[0], System.Globalization.CultureInfo.InvariantCulture);
                    float unmountY = float.Parse(fields[1], System.Globalization.CultureInfo.InvariantCulture);
                    float unmountZ = float.Parse(fields[2], System.Globalization.CultureInfo.InvariantCulture);
                    data.mUnmountPoints[(int)i]=new Vector3(unmountX,unmountY,unmountZ);
                }

                // Stored under the kind argument; the stream itself carries no kind.
                AddCollisionData(kind, data);
            }
            // Set after the first successful parse, even while other kinds are still unloaded.
            mCollisionDataLoaded = true;
            return true;
        }

        /// <summary>
        /// Returns null for a kind with no parsed collision data.
        /// </summary>
        public VehicleCollisionData GetCollisionData(uint kind)
        {
            VehicleCollisionData vehicleCollisionData;
            if (mCollisionDataList.TryGetValue(kind, out vehicleCollisionData))
                return vehicleCollisionData;
            return null;
        }
        /// <summary>
        /// Returns the live dictionary rather than a copy.
        /// </summary>
        public Dictionary<uint, VehicleCollisionData> GetCollisionDataList() { return mCollisionDataList; }

        protected void AddData(VehicleData data)
        {
            if (mDataList.ContainsKey(data.mKind)) {
                Debug.LogWarning("A vehicle data with the same kind " + data.mKind + " already exists, will overwrite it with the new value.");
            }
            mDataList[data.mKind] = data;
        }

        protected void AddCollisionData(uint kind, VehicleCollisionData data)
        {
            if (mCollisionDataList.ContainsKey(kind)) {
                Debug.LogWarning("A vehicle collision data with the same kind " + kind + " already exists, will overwrite it with the new value.");
            }
            mCollisionDataList[kind] = data;
        }
    }
}
