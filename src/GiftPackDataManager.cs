/*
 * Keeps one table of gift pack records keyed by kind. Each text line holds the kind, a cost, and a
 * fixed number of reward records. Load reads the rewards one after another, with each Reward.Read
 * call taking its own tokens. AddData stores the finished pack, and a repeated kind overwrites the
 * earlier one. The shared instance then serves lookups by kind and exposes the full map.
 */
namespace CS
{
	public class GiftPackDataManager
	{
		//------------------------------------------------------------------------
		// singleton
		//------------------------------------------------------------------------
		private static readonly GiftPackDataManager instance = new GiftPackDataManager();
		public static GiftPackDataManager Instance { get { return instance; } }

		//------------------------------------------------------------------------
		// constructor
		//------------------------------------------------------------------------
		private GiftPackDataManager() { }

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

					var data = new GiftPackData();

					data.mKind = uint.Parse(tokens[idx++]);
					// The cost is read as a 64-bit integer, so values beyond the int range are
					// accepted.
					data.mCost = long.Parse(tokens[idx++]);
					// Every line must supply exactly Defines.GIFT_PACK_MAX_REWARDS reward records,
					// and mRewards must have at least that many slots or the store below throws.
					for (ushort i = 0; i < Defines.GIFT_PACK_MAX_REWARDS; ++i)
					{
						var reward = new Reward();
						// Read moves idx past the tokens of one reward, so the next reward starts
						// where this one ended.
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
		protected System.Collections.Generic.Dictionary<uint, GiftPackData> mDataList = new System.Collections.Generic.Dictionary<uint, GiftPackData>();
		
		public GiftPackData GetData(uint kind)
		{
			GiftPackData data = null;
			if (mDataList.TryGetValue(kind, out data))
				return data;
			
			return null;
		}

		public System.Collections.Generic.Dictionary<uint, GiftPackData> GetDataList() { return mDataList; }

		//------------------------------------------------------------------------
		// data manipulation
		//------------------------------------------------------------------------
		protected void AddData(GiftPackData data)
		{
			if (mDataList.ContainsKey(data.mKind))
				UnityEngine.Debug.LogWarning ("A gift pack data with the same kind " + data.mKind + " already exists, will overwrite it with the new value.");
			
			mDataList [data.mKind] = data;
		}
		
		protected bool mLoaded = false;
	}
}
