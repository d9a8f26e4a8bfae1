/*
 * Keeps two tables for battle ratings. One is a rank list of point thresholds and icons loaded
 * from text lines. The other is a separate ScoreDataManager owned by this instance and loaded
 * through LoadScoreData. Each has its own loaded flag, so one can be ready while the other is not.
 * GetRank maps a point total to a rank using the thresholds.
 */
using System;
using System.IO;

namespace CS
{
	public class BattleRatingDataManager
	{
		private static readonly BattleRatingDataManager instance = new BattleRatingDataManager();
		public static Char[]                            Separators;

		protected Boolean mScoreDataLoaded;
		protected Boolean mLoaded;

		static BattleRatingDataManager()
		{
			Separators = new Char[] { ' ', '\t' };
		}

		/// <summary>
		/// Created together with this instance and never replaced, so GetScoreDataManager always
		/// hands out this same object.
		/// </summary>
		protected ScoreDataManager mScoreDataMgr = new ScoreDataManager();
		protected System.Collections.Generic.Dictionary<UInt16, BattleRatingData> mDataList = new System.Collections.Generic.Dictionary<UInt16, BattleRatingData>();

		private BattleRatingDataManager()
		{
		}

		public static BattleRatingDataManager Instance
		{
			get
			{
				return instance;
			}
		}

		public Boolean IsScoreDataLoaded()
		{
			return mScoreDataLoaded;
		}

		/// <summary>
		/// Sets the score-loaded flag from the result of loading the score table, so
		/// IsScoreDataLoaded reflects this call.
		/// </summary>
		public Boolean LoadScoreData(String stream)
		{
			mScoreDataLoaded = mScoreDataMgr.Load(stream);
			return mScoreDataLoaded;
		}

		public ScoreDataManager GetScoreDataManager()
		{
			return mScoreDataMgr;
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
					BattleRatingData data = new BattleRatingData();
					data.mRank  = UInt16.Parse(items[i++]);
					data.mPoint = UInt32.Parse(items[i++]);
					data.mIcon   = items[i++];

					AddData(data);
				}
			}

			mLoaded = true;
			return true;
		}

		public BattleRatingData GetData(UInt16 rank)
		{
			BattleRatingData data = null;
			if(mDataList.TryGetValue(rank, out data))
			{
				return data;
			}
			return null;
		}

		public System.Collections.Generic.Dictionary<UInt16, BattleRatingData> GetDataList()
		{
			return mDataList;
		}

		/// <summary>
		/// Walks the entries in dictionary enumeration order, keeping the rank of each entry whose
		/// threshold the point meets, and stops at the first threshold it does not meet. The result
		/// therefore relies on entries arriving in rising point order. With thresholds 0, 100 and
		/// 300, a point of 250 gives the second rank. A point below the first threshold, or an
		/// empty table, gives 0.
		/// </summary>
		public UInt16 GetRank(Int64 point)
		{
			UInt16 rank = 0;
			foreach(System.Collections.Generic.KeyValuePair<UInt16, BattleRatingData> pair in mDataList)
			{
				if(point >= pair.Value.mPoint)
				{
					rank = pair.Value.mRank;
				}
				else
				{
					break;
				}
			}
			return rank;
		}

		protected void AddData(BattleRatingData data)
		{
			if(mDataList.ContainsKey(data.mRank))
				UnityEngine.Debug.LogWarning("A battle rating data with the same rank " + data.mRank + " already exists, will overwrite it with the new value.");

			mDataList[data.mRank] = data;
		}
	}
}
