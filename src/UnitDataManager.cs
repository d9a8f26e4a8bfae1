/*
 * Loads unit records from text lines into a singleton dictionary keyed by kind. Each non-empty
 * line is split on spaces and tabs and consumed left to right through the running index f. Name
 * and description are numeric kinds looked up in TextDataManager, so text must be loaded first or
 * the digits appear instead. A repeated kind logs a warning and replaces the earlier record.
 */
using UnityEngine;
using System.IO;
using System.Collections.Generic;

namespace CS
{
    public class UnitDataManager
    {
        private static readonly UnitDataManager instance = new UnitDataManager();
        public static char[] Separators = { ' ', '\t' };
        protected Dictionary<uint, UnitData> mDataList = new Dictionary<uint, UnitData>();
        protected bool mLoaded = false;

        private UnitDataManager() { }
        public static UnitDataManager Instance { get { return instance; } }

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
                    // Split does not merge separators, so a doubled space adds an empty field that
                    // shifts every later column and makes the next numeric parse throw.
                    string[] fields = line.Split(Separators);
                    int f = 0;

                    UnitData data = new UnitData();
                    // Field order is kind, name kind, description kind, unlock type, unlock data,
                    // class, CHARACTER_RATING_NUM ratings, ability, eight float stats from max
                    // health to sight, inventory capacity, radius, length, fire height and default
                    // skin. With R ratings, a line needs 20 + R fields.
                    data.mKind = uint.Parse(fields[f++]);
                    uint nameKind = uint.Parse(fields[f++]);
                    data.mName = TextDataManager.Instance.GetData(nameKind);
                    uint descriptionKind = uint.Parse(fields[f++]);
                    data.mDescription = TextDataManager.Instance.GetData(descriptionKind);
                    data.mUnlockType = ushort.Parse(fields[f++]);
                    // Parsed as a long, so unlike the ushort and uint columns it accepts a minus
                    // sign and values beyond uint range.
                    data.mUnlockData = long.Parse(fields[f++]);
                    data.mClass = ushort.Parse(fields[f++]);
                    // For example, with 4 ratings, fields 6 through 9 fill mStatRating, and
                    // mAbility comes from field 10.
                    for (ushort i = 0; i < data.mStatRating.Length; ++i)
                        data.mStatRating[i] = float.Parse(fields[f++], System.Globalization.CultureInfo.InvariantCulture);
                    data.mAbility = uint.Parse(fields[f++]);
                    data.mMaxHealth = float.Parse(fields[f++], System.Globalization.CultureInfo.InvariantCulture);
                    data.mMaxDownHealth = float.Parse(fields[f++], System.Globalization.CultureInfo.InvariantCulture);
                    data.mDownHealthLossSpeed = float.Parse(fields[f++], System.Globalization.CultureInfo.InvariantCulture);
                    data.mReviveHealth = float.Parse(fields[f++], System.Globalization.CultureInfo.InvariantCulture);
                    data.mResilience = float.Parse(fields[f++], System.Globalization.CultureInfo.InvariantCulture);
                    data.mSpeed = float.Parse(fields[f++], System.Globalization.CultureInfo.InvariantCulture);
                    data.mDownSpeed = float.Parse(fields[f++], System.Globalization.CultureInfo.InvariantCulture);
                    data.mSight = float.Parse(fields[f++], System.Globalization.CultureInfo.InvariantCulture);
                    // ushort.Parse throws for capacities above 65535.
                    data.mInventoryCapacity = ushort.Parse(fields[f++]);
                    data.mRadius = float.Parse(fields[f++], System.Globalization.CultureInfo.InvariantCulture);
                    data.mLength = float.Parse(fields[f++], System.Globalization.CultureInfo.InvariantCulture);
                    data.mFireHeight = float.Parse(fields[f++], System.Globalization.CultureInfo.InvariantCulture);
                    data.mDefaultSkin = uint.Parse(fields[f++]);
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
        public UnitData GetData(uint kind)
        {
            UnitData unitData;
            if (mDataList.TryGetValue(kind, out unitData))
                return unitData;
            return null;
        }
        /// <summary>
        /// Returns the live dictionary rather than a copy.
        /// </summary>
        public Dictionary<uint, UnitData> GetDataList() { return mDataList; }

        protected void AddData(UnitData data)
        {
            if (mDataList.ContainsKey(data.mKind)) {
                Debug.LogWarning("An unit data with the same kind " + data.mKind + " already exists, will overwrite it with the new value.");
            }
            mDataList[data.mKind] = data;
        }
    }
}
