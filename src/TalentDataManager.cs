/*
 * Loads talent records from text into a singleton dictionary keyed by kind. Each non-empty line is
 * split on spaces and tabs and read left to right through a running field index. Name and
 * description are stored in the line as numbers and looked up in TextDataManager, so text must be
 * loaded first or the kinds' digits show in their place. A repeated kind logs a warning and
 * replaces the earlier record.
 */
using UnityEngine;
using System.IO;
using System.Collections.Generic;

namespace CS
{
    public class TalentDataManager
    {
        private static readonly TalentDataManager instance = new TalentDataManager();
        /// <summary>
        /// Split does not merge separators, so two separators in a row give an empty field, and
        /// parsing that field throws.
        /// </summary>
        public static char[] Separators = { ' ', '\t' };
        protected Dictionary<uint, TalentData> mDataList = new Dictionary<uint, TalentData>();
        protected bool mLoaded = false;

        private TalentDataManager() { }
        public static TalentDataManager Instance { get { return instance; } }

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

                    TalentData data = new TalentData();
                    // Line layout is kind, name text kind, description text kind, level required,
                    // five data values, then icon. For example, "7 100 101 3 1 2 3 4 5 icon" gives
                    // mKind 7, mLevelRequired 3 and mIcon "icon".
                    data.mKind = uint.Parse(fields[f++]);
                    uint nameKind = uint.Parse(fields[f++]);
                    data.mName = TextDataManager.Instance.GetData(nameKind);
                    uint descriptionKind = uint.Parse(fields[f++]);
                    data.mDescription = TextDataManager.Instance.GetData(descriptionKind);
                    data.mLevelRequired = ushort.Parse(fields[f++]);
                    for (ushort i = 0; i < data.mData.Length; ++i)
                        data.mData[i] = float.Parse(fields[f++], System.Globalization.CultureInfo.InvariantCulture);
                    data.mIcon = fields[f++];
                    AddData(data);
                }
            }
            // A parse error throws out of Load before this point, so mLoaded stays false while the
            // records added before it stay in the dictionary.
            mLoaded = true;
            return true;
        }
        /// <summary>
        /// Returns null for an unknown kind.
        /// </summary>
        public TalentData GetData(uint kind)
        {
            TalentData talentData;
            if (mDataList.TryGetValue(kind, out talentData))
                return talentData;
            return null;
        }
        /// <summary>
        /// Returns the live dictionary rather than a copy, so callers' changes affect later
        /// lookups.
        /// </summary>
        public Dictionary<uint, TalentData> GetDataList() { return mDataList; }

        protected void AddData(TalentData data)
        {
            if (mDataList.ContainsKey(data.mKind)) {
                Debug.LogWarning("A talent data with the same kind " + data.mKind + " already exists, will overwrite it with the new value.");
            }
            mDataList[data.mKind] = data;
        }
    }
}
