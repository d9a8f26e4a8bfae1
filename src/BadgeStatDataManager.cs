/*
 * Holds growth factors and a display format for each badge stat, keyed by stat id. CalcStat turns
 * a level into a value by spending the level across the factor array in fixed-size segments.
 * FormatStat renders either a level or a ready value with the stat's format string, which is
 * resolved through TextDataManager at load time.
 */
using System;
using System.IO;

namespace CS
{
	public class BadgeStatDataManager
	{
		private static readonly BadgeStatDataManager instance = new BadgeStatDataManager();
		public static Char[]                         Separators;

		protected Boolean mLoaded;

		static BadgeStatDataManager()
		{
			Separators = new Char[] { ' ', '\t' };
		}

		protected System.Collections.Generic.Dictionary<UInt16, BadgeStatData> mDataList = new System.Collections.Generic.Dictionary<UInt16, BadgeStatData>();

		private BadgeStatDataManager()
		{
		}

		public static BadgeStatDataManager Instance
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
					BadgeStatData data = new BadgeStatData();
					data.mStat = UInt16.Parse(items[i++]);
					UInt32 nameData = UInt32.Parse(items[i++]);
					data.mName = TextDataManager.Instance.GetData(nameData, true);
					// The factor columns sit between the name id and the display format id. The
					// display format id is therefore read from item 2 + mFactor.Length.
					for(UInt16 j = 0; j < data.mFactor.Length; ++j)
					{
						data.mFactor[j] = Single.Parse(items[i++], System.Globalization.CultureInfo.InvariantCulture);
					}
					UInt32 displayFormatData = UInt32.Parse(items[i++]);
					data.mDisplayFormat = TextDataManager.Instance.GetData(displayFormatData, true);

					AddData(data);
				}
			}

			mLoaded = true;
			return true;
		}

		public BadgeStatData GetData(UInt16 stat)
		{
			BadgeStatData data = null;
			if(mDataList.TryGetValue(stat, out data))
			{
				return data;
			}
			return null;
		}

		public System.Collections.Generic.Dictionary<UInt16, BadgeStatData> GetDataList()
		{
			return mDataList;
		}

		/// <summary>
		/// Each factor applies, in order, to at most Defines.BADGE_STAT_LEVEL_PER_SEGMENT levels.
		/// If the segment were 10 and the factors were a, b and c, level 25 would give 10a + 10b +
		/// 5c. Levels beyond the last segment add nothing, and an unknown stat or level 0 gives 0.
		/// </summary>
		public Single CalcStat(BadgeStat stat, UInt16 level)
		{
			Single value = 0;
			BadgeStatData statData = GetData((UInt16)stat);
			if(statData != null)
			{
				for(UInt16 i = 0; i < statData.mFactor.Length; ++i)
				{
					if(level >= Defines.BADGE_STAT_LEVEL_PER_SEGMENT)
					{
						value += statData.mFactor[i] * Defines.BADGE_STAT_LEVEL_PER_SEGMENT;
						level -= Defines.BADGE_STAT_LEVEL_PER_SEGMENT;
					}
					else
					{
						value += statData.mFactor[i] * level;
						level = 0;
					}
					// level is unsigned, so this stops only when it reaches exactly 0.
					if(level <= 0)
						break;
				}
			}
			return value;
		}

		public String FormatStat(BadgeStat stat, UInt16 level)
		{
			return FormatStat(stat, CalcStat(stat, level));
		}

		/// <summary>
		/// An unknown stat leaves the format empty, and float.ToString treats an empty format as
		/// the general format.
		/// </summary>
		public String FormatStat(BadgeStat stat, Single value)
		{
			String format = String.Empty;
			BadgeStatData statData = GetData((UInt16)stat);
			if(statData != null)
			{
				format = statData.mDisplayFormat;
			}
			return value.ToString(format);
		}

		protected void AddData(BadgeStatData data)
		{
			if(mDataList.ContainsKey(data.mStat))
				UnityEngine.Debug.LogWarning("A badge stat data with the same stat " + data.mStat + " already exists, will overwrite it with the new value.");

			mDataList[data.mStat] = data;
		}
	}
}
