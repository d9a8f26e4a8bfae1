/*
 * Keeps one table of login bonus records keyed by kind. Each line gives the kind, a day count and
 * a fixed number of rewards. Load reads the rewards in sequence, each Reward.Read call advancing
 * the shared token index, and passes the record to AddData, where a repeated kind replaces the
 * earlier one. The single shared instance serves lookups by kind and the full map.
 */
namespace CS
{
	public class LoginBonusDataManager
	{
		//------------------------------------------------------------------------
		// singleton
		//------------------------------------------------------------------------
		private static readonly LoginBonusDataManager instance = new LoginBonusDataManager();
		public static LoginBonusDataManager Instance { get { return instance; } }

		//------------------------------------------------------------------------
		// constructor
		//------------------------------------------------------------------------
		private LoginBonusDataManager() { }

		//------------------------------------------------------------------------
		// load data
		//------------------------------------------------------------------------
		public static char[] Separators = { ' ', '\t' };
		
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

					var data = new LoginBonusData();

					data.mKind = uint.Parse(tokens[idx++]);
					// The day count is a ushort, so values above 65535 make Parse throw.
					data.mDays = ushort.Parse(tokens[idx++]);
					// Every line must hold exactly Defines.LOGIN_BONUS_MAX_REWARDS rewards, and
					// mRewards must have that many slots. A short line throws partway through,
					// once a token is missing.
					for (ushort i = 0; i < Defines.LOGIN_BONUS_MAX_REWARDS; ++i)
					{
						var reward = new Reward();
						reward.Read(tokens, ref idx);
						data.mRewards[i] = reward;
					}

					AddData(data);
				}
			}

			mLoaded = true;
			return true;
		}

		//------------------------------------------------------------------------
		// data retrieval
		//------------------------------------------------------------------------
		protected System.Collections.Generic.Dictionary<uint, LoginBonusData> mDataList = new System.Collections.Generic.Dictionary<uint, LoginBonusData>();
		
		public LoginBonusData GetData(uint kind)
		{
			LoginBonusData data = null;
			if (mDataList.TryGetValue(kind, out data))
				return data;
			
			return null;
		}

		public System.Collections.Generic.Dictionary<uint, LoginBonusData> GetDataList() { return mDataList; }

		//------------------------------------------------------------------------
		// data manipulation
		//------------------------------------------------------------------------
		protected void AddData(LoginBonusData data)
		{
			if (mDataList.ContainsKey(data.mKind))
				UnityEngine.Debug.LogWarning ("A login bonus data with the same kind " + data.mKind + " already exists, will overwrite it with the new value.");
			
			// Because the map is never cleared, a second Load adds to the table and replaces only
			// the kinds it repeats.
			mDataList [data.mKind] = data;
		}
		
		protected bool mLoaded = false;
	}
}
