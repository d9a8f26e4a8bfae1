/*
 * Parses a space- or tab-separated text table of map rows into MapData objects and keeps them in
 * one process-wide instance keyed by mKind. Load reads the text line by line, builds one MapData
 * per non-empty line and passes it to AddData. When a kind repeats, AddData logs a warning and the
 * later row replaces the earlier one. GetData returns null for an unknown kind, and GetDataList
 * hands out the live dictionary rather than a copy.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using UnityEngine;

namespace CS
{
    /// <summary> 地图数据管理器。</summary>
    public class MapDataManager
    {
        private static readonly MapDataManager instance = new MapDataManager();
        public static char[] Separators = new char[] { ' ', '\t' };

        /// <summary>
        /// Set only after every line has parsed; a Parse exception leaves it false while the rows
        /// added before the failing line stay in mDataList.
        /// </summary>
        protected bool mLoaded = false;
        protected Dictionary<uint, MapData> mDataList = new Dictionary<uint, MapData>();

        private MapDataManager() {}

        public static MapDataManager Instance
        {
            get { return instance; }
        }

        public bool IsLoaded()
        {
            return mLoaded;
        }

        public bool Load(string stream)
        {
            using (StringReader sr = new StringReader(stream))
            {
                // The dictionary is not cleared first, so a second Load merges into the existing
                // rows and replaces only the kinds it repeats.
                for (string line = sr.ReadLine(); line != null; line = sr.ReadLine())
                {
                    if (string.IsNullOrEmpty(line)) { continue; }

                    // Every separator character splits, so two adjacent spaces or tabs produce an
                    // empty field that the next Parse rejects with a FormatException.
                    string[] vals = line.Split(Separators);
                    int index = 0;
                    MapData data = new MapData();
                    data.mKind = uint.Parse(vals[index++]);
                    // InvariantCulture makes '.' the decimal mark on every device, so "1.5" reads
                    // as 1.5 even under a locale that uses commas.
                    float centerX = float.Parse(vals[index++], CultureInfo.InvariantCulture);
                    float centerZ = float.Parse(vals[index++], CultureInfo.InvariantCulture);
                    data.mCenter = new Vector2(centerX, centerZ);
                    float sizeX = float.Parse(vals[index++], CultureInfo.InvariantCulture);
                    float sizeZ = float.Parse(vals[index++], CultureInfo.InvariantCulture);
                    data.mSize = new Vector2(sizeX, sizeZ);
                    data.mHeight = float.Parse(vals[index++], CultureInfo.InvariantCulture);
                    // The seventh column is stepped over without being read, and the scene name
                    // comes from the eighth. A row needs at least 14 columns; any beyond those are
                    // ignored, and fewer throw IndexOutOfRangeException.
                    index++;
                    data.mSceneName = vals[index++];
                    data.mCameraYaw = float.Parse(vals[index++], CultureInfo.InvariantCulture);
                    float minimapCenterX = float.Parse(vals[index++], CultureInfo.InvariantCulture);
                    float minimapCenterY = float.Parse(vals[index++], CultureInfo.InvariantCulture);
                    data.mMinimapCenter = new Vector2(minimapCenterX, minimapCenterY);
                    float minimapSizeX = float.Parse(vals[index++], CultureInfo.InvariantCulture);
                    float minimapSizeY = float.Parse(vals[index++], CultureInfo.InvariantCulture);
                    data.mMinimapSize = new Vector2(minimapSizeX, minimapSizeY);
                    data.mMinimap = vals[index++];

                    AddData(data);
                }
            }

            mLoaded = true;

            return true;
        }

        public MapData GetData(uint kind)
        {
            MapData data = null;
            if (mDataList.TryGetValue(kind, out data))
            {
                return data;
            }

            return null;
        }

        public Dictionary<uint, MapData> GetDataList()
        {
            return mDataList;
        }

        protected void AddData(MapData data)
        {
            if (mDataList.ContainsKey(data.mKind))
            {
                UnityEngine.Debug.LogWarning("A map data with the same kind " + data.mKind + " already exists, will overwrite it with the new value.");
            }

            // The indexer assignment both adds and overwrites, where Dictionary.Add would throw on
            // a repeated kind.
            mDataList[data.mKind] = data;
        }
    }
}
