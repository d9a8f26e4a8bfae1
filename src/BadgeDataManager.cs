/*
 * Parses the badge table into a dictionary keyed by kind, held by one shared instance. Each line
 * holds the columns kind, name text id, description text id, quality, slot, max rank, set and
 * icon. Text ids are resolved through TextDataManager while loading. ChestDataManager's self-test
 * looks badge rewards up here, so this table should be loaded before chests.
 */
using System;
using System.IO;

namespace CS
{
	public class BadgeDataManager
	{
		private static readonly BadgeDataManager instance = new BadgeDataManager();
		public static Char[]                     Separators;

		protected Boolean mLoaded;

		static BadgeDataManager()
		{
			Separators = new Char[] { ' ', '\t' };
		}

		protected System.Collections.Generic.Dictionary<UInt32, BadgeData> mDataList = new System.Collections.Generic.Dictionary<UInt32, BadgeData>();

		private BadgeDataManager()
		{
		}

		public static BadgeDataManager Instance
		{
			get
			{
				return instance;
			}
		}

		public Boolean IsLoaded()
		{
			return mLoaded;
		}

		public Boolean Load(String stream)
		{
			using(StringReader reader = new StringReader(stream))
			{
				String line;
				while((line = reader.ReadLine()) != null)
				{
					if(String.IsNullOrEmpty(line))
						continue;

					String[] items = line.Split(Separators);

					Int32 i = 0;
					BadgeData data = new BadgeData();
					// A line with fewer than eight items, or a column that fails to parse, throws
					// out of Load. Records added from earlier lines stay in the dictionary.
					data.mKind = UInt32.Parse(items[i++]);
					UInt32 nameData = UInt32.Parse(items[i++]);
					data.mName = TextDataManager.Instance.GetData(nameData, true);
					UInt32 descData = UInt32.Parse(items[i++]);
					data.mDescription = TextDataManager.Instance.GetData(descData, true);
					data.mQuality = UInt16.Parse(items[i++]);
					data.mSlot = UInt16.Parse(items[i++]);
					data.mMaxRank = UInt16.Parse(items[i++]);
					data.mSet = UInt32.Parse(items[i++]);
					// The icon column is stored as raw text, with no parsing.
					data.mIcon = items[i++];

					AddData(data);
				}
			}

			mLoaded = true;
			return true;
		}

		public BadgeData GetData(UInt32 kind)
		{
			BadgeData data = null;
			if(mDataList.TryGetValue(kind, out data))
			{
				return data;
			}
			return null;
		}

		public System.Collections.Generic.Dictionary<UInt32, BadgeData> GetDataList()
		{
			// Returns the live dictionary, not a copy, so a caller that changes it changes what
			// GetData sees.
			return mDataList;
		}

		protected void AddData(BadgeData data)
		{
			if(mDataList.ContainsKey(data.mKind))
				UnityEngine.Debug.LogWarning("A badge data with the same kind " + data.mKind + " already exists, will overwrite it with the new value.");

			mDataList[data.mKind] = data;
		}
	}
}
