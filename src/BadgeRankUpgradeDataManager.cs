/*
 * Stores badge rank upgrade costs, keyed by the triple of quality, slot and rank, in a list that
 * is searched linearly rather than in a dictionary. Each line gives the triple followed by pairs
 * of currency type and cost. GetData finds a row by its triple, and GetUpgradeCost picks the cost
 * for one currency from that row.
 */
using System;
using System.IO;

namespace CS
{
	public class BadgeRankUpgradeDataManager
	{
		private static readonly BadgeRankUpgradeDataManager instance = new BadgeRankUpgradeDataManager();
		public static Char[]                                Separators;

		protected Boolean mLoaded;

		static BadgeRankUpgradeDataManager()
		{
			Separators = new Char[] { ' ', '\t' };
		}

		protected System.Collections.Generic.List<BadgeRankUpgradeData> mDataList = new System.Collections.Generic.List<BadgeRankUpgradeData>();

		private BadgeRankUpgradeDataManager()
		{
		}

		public static BadgeRankUpgradeDataManager Instance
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
					BadgeRankUpgradeData data = new BadgeRankUpgradeData();
					data.mQuality = UInt16.Parse(items[i++]);
					data.mSlot    = UInt16.Parse(items[i++]);
					data.mRank    = UInt16.Parse(items[i++]);
					// Type and cost are read as interleaved pairs, one pair per element of
					// mCostType, so a line needs 3 + 2 × mCostType.Length items. mCost is indexed
					// by the same j, so it must be at least as long as mCostType.
					for(UInt16 j = 0; j < data.mCostType.Length; ++j)
					{
						data.mCostType[j] = UInt16.Parse(items[i++]);
						data.mCost[j]     = Int64.Parse(items[i++]);
					}

					AddData(data);
				}
			}

			mLoaded = true;
			return true;
		}

		public BadgeRankUpgradeData GetData(UInt16 quality, UInt16 slot, UInt16 rank)
		{
			BadgeRankUpgradeData retData = null;

			// Returns the first row whose quality, slot and rank all match, or null if none do.
			foreach(BadgeRankUpgradeData data in mDataList)
			{
				if(data.mQuality == quality && data.mSlot == slot && data.mRank == rank)
				{
					retData = data;
					break;
				}
			}

			return retData;
		}

		public System.Collections.Generic.List<BadgeRankUpgradeData> GetDataList()
		{
			return mDataList;
		}

		/// <summary>
		/// Returns the cost in the first slot whose type equals the currency's numeric value, or 0
		/// when no slot matches. A currency absent from the row therefore reads as a cost of 0.
		/// </summary>
		public Int64 GetUpgradeCost(BadgeRankUpgradeData data, CurrencyType currency)
		{
			Int64 retCost = 0;

			for(UInt16 i = 0; i < data.mCostType.Length; ++i)
			{
				if(data.mCostType[i] == (Int32)currency)
				{
					retCost = data.mCost[i];
					break;
				}
			}

			return retCost;
		}

		protected void AddData(BadgeRankUpgradeData data)
		{
			// Unlike the other tables, a duplicate triple keeps the first row and drops the later
			// one.
			if(GetData(data.mQuality, data.mSlot, data.mRank) != null)
				UnityEngine.Debug.LogWarning("A badge rank upgrade data with the same quality, slot, rank " + data.mQuality + ", " + data.mSlot + ", " + data.mRank + " already exists, will ignore the new one.");
			else
				mDataList.Add(data);
		}
	}
}
