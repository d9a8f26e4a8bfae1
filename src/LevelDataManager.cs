/*
 * Keeps the player level table keyed by level, with the experience threshold for each level, plus
 * a separate ScoreDataManager loaded through LoadScoreData. AddData stores each level and keeps
 * mMaxLevel at the highest level seen. GetLevel, GetLevelExperience and GetLevelUpgradeExperience
 * turn a total experience into a level, the progress within it, and the experience needed for the
 * next level, all from the thresholds in the map.
 */
namespace CS
{
	using LevelMap = System.Collections.Generic.Dictionary<ushort, LevelData>;

	public class LevelDataManager
	{
		//------------------------------------------------------------------------
		// singleton
		//------------------------------------------------------------------------
		private static readonly LevelDataManager instance = new LevelDataManager();
		public static LevelDataManager Instance { get { return instance; } }

		//------------------------------------------------------------------------
		// constructor
		//------------------------------------------------------------------------
		private LevelDataManager() { }
		
		//------------------------------------------------------------------------
		// load data
		//------------------------------------------------------------------------
		public static char[] Separators = { ' ', '\t' };
		
		public bool IsScoreDataLoaded() { return mScoreDataLoaded; }

		public bool LoadScoreData(string stream)
		{
			// IsScoreDataLoaded reports this result, kept apart from mLoaded, so the two tables
			// can be loaded in either order.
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
					
					var data = new LevelData();
					
					data.mLevel = ushort.Parse(tokens[idx++]);
					data.mExperience = long.Parse(tokens[idx++]);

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
		
		protected LevelMap mDataList = new LevelMap();
		
		public LevelData GetData(ushort level)
		{
			LevelData data = null;
			if (mDataList.TryGetValue(level, out data))
				return data;
			
			return null;
		}

		public LevelMap GetDataList() { return mDataList; }

		/// <summary>
		/// This keeps the last level whose threshold the experience reaches and stops at the first
		/// one it does not reach, so it relies on entries being visited in rising experience order.
		/// With thresholds 0, 50 and 120, an experience of 90 gives level 2. An empty table gives
		/// the default level.
		/// </summary>
		public ushort GetLevel(long experience)
		{
			ushort level = Defines.DEFAULT_LEVEL;
			foreach (var pair in mDataList)
			{
				if (experience >= pair.Value.mExperience)
					level = pair.Value.mLevel;
				else
					break;
			}
			return level;
		}

		/// <summary>
		/// For level 2 with a threshold of 50, a total of 90 returns 40. The result is clamped to
		/// 0, and an unknown level returns the total as is.
		/// </summary>
		public long GetLevelExperience(ushort level, long totalExperience)
		{
			var experience = totalExperience;
			var data = GetData(level);
			if (data != null)
				experience = System.Math.Max(0, experience - data.mExperience);
			return experience;
		}
		
		/// <summary>
		/// This needs both level and level + 1 to exist whenever level is below the maximum. With
		/// thresholds 50 and 120 it returns 70, and at the maximum level it returns 0.
		/// </summary>
		public long GetLevelUpgradeExperience(ushort level)
		{
			long exp = 0;
			if (level < mMaxLevel)
			{
				var dataCurrent = GetData(level);
				var dataNext = GetData((ushort)(level + 1));
				exp = dataNext.mExperience - dataCurrent.mExperience;
			}
			return exp;
		}
		
		public ushort GetMaxLevel() { return mMaxLevel; }
		
		//------------------------------------------------------------------------
		// data manipulation
		//------------------------------------------------------------------------
		protected void AddData(LevelData data)
		{
			if (mDataList.ContainsKey(data.mLevel))
				UnityEngine.Debug.LogWarning ("A level data with the same level " + data.mLevel + " already exists, will overwrite it with the new value.");
			
			mDataList [data.mLevel] = data;
			
			// A repeated level never lowers mMaxLevel. It only rises when a higher level is added.
			if (data.mLevel > mMaxLevel)
				mMaxLevel = data.mLevel;
		}
		
		protected bool mScoreDataLoaded = false;

		protected bool mLoaded = false;

		protected ushort mMaxLevel = 0;
	}
}
