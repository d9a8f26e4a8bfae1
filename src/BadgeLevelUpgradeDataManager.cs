/*
 * Maps each badge level to the experience needed to leave it, loaded from lines of "level
 * experience". It also sums those steps to give the total experience for reaching a level.
 * GetTotalExperience reads through GetData, so it returns 0 until Load has filled the table.
 */
using System;
using System.IO;

namespace CS
{
	public class BadgeLevelUpgradeDataManager
	{
		private static readonly BadgeLevelUpgradeDataManager instance = new BadgeLevelUpgradeDataManager();
		public static Char[]                                 Separators;

		protected Boolean mLoaded;

		static BadgeLevelUpgradeDataManager()
		{
			Separators = new Char[] { ' ', '\t' };
		}

		protected System.Collections.Generic.Dictionary<UInt16, BadgeLevelUpgradeData> mDataList = new System.Collections.Generic.Dictionary<UInt16, BadgeLevelUpgradeData>();

		private BadgeLevelUpgradeDataManager()
		{
		}

		public static BadgeLevelUpgradeDataManager Instance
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
					BadgeLevelUpgradeData data = new BadgeLevelUpgradeData();
					// Only the first two items are read, and any further columns on the line are
					// ignored.
					data.mLevel      = UInt16.Parse(items[i++]);
					data.mExperience = Int64.Parse(items[i++]);

					AddData(data);
				}
			}

			mLoaded = true;
			return true;
		}

		public BadgeLevelUpgradeData GetData(UInt16 level)
		{
			BadgeLevelUpgradeData data = null;
			if(mDataList.TryGetValue(level, out data))
			{
				return data;
			}
			return null;
		}

		public System.Collections.Generic.Dictionary<UInt16, BadgeLevelUpgradeData> GetDataList()
		{
			return mDataList;
		}

		/// <summary>
		/// Adds the step of each level from Defines.BADGE_DEFAULT_LEVEL up to level - 1. If the
		/// default level were 1, level 4 would sum the entries for 1, 2 and 3. A level at or below
		/// the default gives 0, and levels missing from the table add nothing.
		/// </summary>
		public Int64 GetTotalExperience(UInt16 level)
		{
			Int64 experience = 0;
			for (UInt16 i = Defines.BADGE_DEFAULT_LEVEL; i < level; ++i)
			{
				BadgeLevelUpgradeData upgradeData = GetData(i);
				if(upgradeData != null)
				{
					experience += upgradeData.mExperience;
				}
			}
			return experience;
		}

		protected void AddData(BadgeLevelUpgradeData data)
		{
			if(mDataList.ContainsKey(data.mLevel))
				UnityEngine.Debug.LogWarning("A badge level upgrade data with the same level " + data.mLevel + " already exists, will overwrite it with the new value.");

			mDataList[data.mLevel] = data;
		}
	}
}
