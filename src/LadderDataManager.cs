/*
 * Holds the ladder rank table keyed by rank, plus its own ScoreDataManager that is loaded
 * separately through LoadScoreData. Load parses rank, name, group and threshold points for each
 * line. AddData stores each rank and raises mMaxRank to the highest rank seen. GetRank,
 * GetRankPoint and GetRankUpgradePoint then turn a point total into a rank, the progress within
 * that rank, and the gap to the next rank, all using the thresholds in the map.
 */
namespace CS
{
	using LadderMap = System.Collections.Generic.Dictionary<ushort, LadderData>;

	public class LadderDataManager
	{
		//------------------------------------------------------------------------
		// singleton
		//------------------------------------------------------------------------
		private static readonly LadderDataManager instance = new LadderDataManager();
		public static LadderDataManager Instance { get { return instance; } }

		//------------------------------------------------------------------------
		// constructor
		//------------------------------------------------------------------------
		private LadderDataManager() { }
		
		//------------------------------------------------------------------------
		// load data
		//------------------------------------------------------------------------
		public static char[] Separators = { ' ', '\t' };
		
		public bool IsScoreDataLoaded() { return mScoreDataLoaded; }

		/// <summary>
		/// The result of the score manager's Load is stored, so IsScoreDataLoaded reflects the last
		/// score load, not this table's Load.
		/// </summary>
		public bool LoadScoreData(string stream)
		{
			mScoreDataLoaded = mScoreDataMgr.Load(stream);
			return mScoreDataLoaded;
		}

		public ScoreDataManager GetScoreDataManager()
		{
			return mScoreDataMgr;
		}
		
		public bool IsLoaded() { return mLoaded; }

		public bool Load(string stream)
		{
			using (var reader = new System.IO.StringReader(stream))
			{
				string line;
				while ((line = reader.ReadLine()) != null)
				{
					if (string.IsNullOrEmpty(line))
						continue;

					var tokens = line.Split(Separators);
					var idx    = 0;
					
					var data = new LadderData();
					
					data.mRank = ushort.Parse(tokens[idx++]);
					var nameID = uint.Parse(tokens[idx++]);
					data.mName = TextDataManager.Instance.GetData(nameID, true);
					data.mRankGroup = ushort.Parse(tokens[idx++]);
					data.mPoint = long.Parse(tokens[idx++]);

					AddData(data);
				}
			}
			
			mLoaded = true;
			return true;
		}

		//------------------------------------------------------------------------
		// data retrieval
		//------------------------------------------------------------------------
		protected ScoreDataManager mScoreDataMgr = new ScoreDataManager();
		
		protected LadderMap mDataList = new LadderMap();
		
		public LadderData GetData(ushort rank)
		{
			LadderData data = null;
			if (mDataList.TryGetValue(rank, out data))
				return data;
			
			return null;
		}

		public LadderMap GetDataList() { return mDataList; }

		/// <summary>
		/// This keeps the rank of the last entry whose threshold the point reaches and stops at the
		/// first entry it does not reach, so it relies on entries being visited in rising point
		/// order. With thresholds 0, 100 and 250, a total of 180 gives rank 2. A total below every
		/// threshold, or an empty table, gives the default rank.
		/// </summary>
		public ushort GetRank(long point)
		{
			ushort rank = Defines.DEFAULT_LADDER_RANK;
			foreach (var pair in mDataList)
			{
				if (point >= pair.Value.mPoint)
					rank = pair.Value.mRank;
				else
					break;
			}
			return rank;
		}

		/// <summary>
		/// For rank 2 with a threshold of 100, a total of 180 returns 80. A total below the
		/// threshold returns 0, and an unknown rank returns the total unchanged.
		/// </summary>
		public long GetRankPoint(ushort rank, long totalPoint)
		{
			var point = totalPoint;
			var data = GetData(rank);
			if (data != null)
				point = System.Math.Max(0, point - data.mPoint);
			return point;
		}
		
		/// <summary>
		/// This needs entries for both rank and rank + 1 whenever rank is below the maximum. With
		/// thresholds 100 and 250 it returns 150, and at or above the maximum rank it returns 0.
		/// </summary>
		public long GetRankUpgradePoint(ushort rank)
		{
			long point = 0;
			if (rank < mMaxRank)
			{
				var dataCurrent = GetData(rank);
				var dataNext = GetData((ushort)(rank + 1));
				point = dataNext.mPoint - dataCurrent.mPoint;
			}
			return point;
		}
		
		public ushort GetMaxRank() { return mMaxRank; }
		
		//------------------------------------------------------------------------
		// data manipulation
		//------------------------------------------------------------------------
		protected void AddData(LadderData data)
		{
			if (mDataList.ContainsKey(data.mRank))
				UnityEngine.Debug.LogWarning ("A ladder data with the same rank " + data.mRank + " already exists, will overwrite it with the new value.");
			
			mDataList [data.mRank] = data;
			
			// mMaxRank only ever rises, because overwriting a rank with a repeated entry never
			// lowers it.
			if (data.mRank > mMaxRank)
				mMaxRank = data.mRank;
		}
		
		protected bool mScoreDataLoaded = false;

		protected bool mLoaded = false;

		protected ushort mMaxRank = 0;
	}
}
