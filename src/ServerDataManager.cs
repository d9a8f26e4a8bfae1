/*
 * Parses a tab-separated text table of servers into ServerData objects held by a single shared
 * instance keyed by mID. Blank lines and lines starting with "//" are skipped, and so are lines
 * that contain no tab. Each remaining line supplies an id, an address string and a port. A
 * repeated id replaces the earlier entry after a warning.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using UnityEngine;

namespace CS
{
    /// <summary> 服务器数据管理器。</summary>
    public class ServerDataManager
    {
        private static readonly ServerDataManager instance = new ServerDataManager();
        /// <summary>
        /// Only tabs split, so a space inside a field stays part of that field.
        /// </summary>
        public static char[] Separator = new char[] { '\t' };
        public static string Comment = "//";

        protected bool mLoaded = false;
        protected Dictionary<ushort, ServerData> mDataList = new Dictionary<ushort, ServerData>();

        private ServerDataManager() {}

        public static ServerDataManager Instance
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
                for (string line = sr.ReadLine(); line != null; line = sr.ReadLine())
                {
                    if (string.IsNullOrEmpty(line)) { continue; }

                    // Ignore the lines that are commented out.
                    if (line.IndexOf(Comment) == 0) { continue; }

                    string[] vals = line.Split(Separator);
                    // A line with no tab splits into a single field and is skipped silently
                    // instead of failing.
                    if (vals.Length > 1)
                    {
                        int index = 0;
                        ServerData data = new ServerData();
                        // Columns in order: id, address, port; anything after the port is ignored.
                        data.mID = ushort.Parse(vals[index++]);
                        data.mIP = vals[index++];
                        data.mPort = int.Parse(vals[index++]);

                        AddData(data);
                    }
                }
            }

            mLoaded = true;

            return true;
        }

        public ServerData GetData(ushort id)
        {
            ServerData data = null;
            if (mDataList.TryGetValue(id, out data))
            {
                return data;
            }

            return null;
        }

        public Dictionary<ushort, ServerData> GetDataList()
        {
            return mDataList;
        }

        protected void AddData(ServerData data)
        {
            if (mDataList.ContainsKey(data.mID))
            {
                UnityEngine.Debug.LogWarning("A server data with the same id " + data.mID + " already exists, will overwrite it with the new value.");
            }

            mDataList[data.mID] = data;
        }
    }
}
