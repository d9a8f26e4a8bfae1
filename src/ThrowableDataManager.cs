/*
 * Loads throwable item records from text lines into a singleton dictionary keyed by kind. Each
 * non-empty line is split on spaces and tabs and read left to right through the running index f.
 * The name comes from TextDataManager, so text should be loaded first. A repeated kind logs a
 * warning, and the later line wins.
 */
using UnityEngine;
using System.IO;
using System.Collections.Generic;
using System.Globalization;

namespace CS
{
    public class ThrowableDataManager
    {
        private static readonly ThrowableDataManager instance = new ThrowableDataManager();
        public static char[] Separators = { ' ', '\t' };
        protected Dictionary<uint, ThrowableData> mDataList = new Dictionary<uint, ThrowableData>();
        protected bool mLoaded = false;

        private ThrowableDataManager() { }
        public static ThrowableDataManager Instance { get { return instance; } }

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

                    ThrowableData data = new ThrowableData();
                    // Field order is kind, name text kind, subtype, equip time, mass, size x, y
                    // and z, prepare, toss and complete times, explode delay, THROWABLE_STATS stat
                    // values, default skin, then four sound names and two icon names. With N
                    // stats, a line needs 19 + N fields. Extra fields are ignored, and too few
                    // throw IndexOutOfRangeException.
                    data.mKind = uint.Parse(fields[f++]);
                    uint nameKind = uint.Parse(fields[f++]);
                    data.mName = TextDataManager.Instance.GetData(nameKind);
                    data.mSubType = ushort.Parse(fields[f++]);
                    data.mEquipTime = float.Parse(fields[f++], CultureInfo.InvariantCulture);
                    data.mMass = float.Parse(fields[f++], CultureInfo.InvariantCulture);
                    float sizeX = float.Parse(fields[f++], CultureInfo.InvariantCulture);
                    float sizeY = float.Parse(fields[f++], CultureInfo.InvariantCulture);
                    float sizeZ = float.Parse(fields[f++], CultureInfo.InvariantCulture);
                    data.mSize = new Vector3(sizeX, sizeY, sizeZ);
                    data.mThrowPrepareTime = float.Parse(fields[f++], CultureInfo.InvariantCulture);
                    data.mThrowTossTime = float.Parse(fields[f++], CultureInfo.InvariantCulture);
                    data.mThrowCompleteTime = float.Parse(fields[f++], CultureInfo.InvariantCulture);
                    data.mExplodeDelay = float.Parse(fields[f++], CultureInfo.InvariantCulture);
                    // The loop bound is the array length, so changing THROWABLE_STATS changes how
                    // many columns every line must have.
                    for (ushort i = 0; i < data.mStats.Length; ++i)
                        data.mStats[i] = float.Parse(fields[f++], CultureInfo.InvariantCulture);
                    data.mDefaultSkin = uint.Parse(fields[f++]);
                    // String fields are stored as written, with no lookup in TextDataManager, and
                    // cannot contain spaces or tabs.
                    data.mEquipSound = fields[f++];
                    data.mThrowPrepareSound = fields[f++];
                    data.mThrowTossSound = fields[f++];
                    data.mExplodeSound = fields[f++];
                    data.mSkinApplicableIcon = fields[f++];
                    data.mFlatIcon = fields[f++];
                    AddData(data);
                }
            }
            // Only reached when every line parsed; an exception on any line leaves mLoaded false
            // and keeps the records added before it.
            mLoaded = true;
            return true;
        }
        /// <summary>
        /// Returns null for an unknown kind.
        /// </summary>
        public ThrowableData GetData(uint kind)
        {
            ThrowableData throwableData;
            if (mDataList.TryGetValue(kind, out throwableData))
                return throwableData;
            return null;
        }
        /// <summary>
        /// Returns the live dictionary rather than a copy.
        /// </summary>
        public Dictionary<uint, ThrowableData> GetDataList() { return mDataList; }

        protected void AddData(ThrowableData data)
        {
            if (mDataList.ContainsKey(data.mKind)) {
                Debug.LogWarning("A throwable data with the same kind " + data.mKind + " already exists, will overwrite it with the new value.");
            }
            mDataList[data.mKind] = data;
        }
    }
}
