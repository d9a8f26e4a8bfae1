/*
 * Keeps one table of gun modification records keyed by kind. Each line carries a fixed run of
 * magazine, timing, drift, range, damage and special-function values. The numeric fields follow
 * the order of the gun table's stats but leave out fire mode, explode range, prediction, missile
 * fields and strings. Load parses each line into a record and AddData stores it, so a repeated
 * kind overwrites the earlier record. Lookups go through the one shared instance.
 */
namespace CS
{
	public class GunModifyDataManager
	{
		//------------------------------------------------------------------------
		// singleton
		//------------------------------------------------------------------------
		private static readonly GunModifyDataManager instance = new GunModifyDataManager();
		public static GunModifyDataManager Instance { get { return instance; } }

		//------------------------------------------------------------------------
		// constructor
		//------------------------------------------------------------------------
		private GunModifyDataManager() { }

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

					var data = new GunModifyData();
					
					// Fields must appear in exactly this order, because each Parse takes the next
					// token with no field names in the text.
					data.mKind = uint.Parse(tokens[idx++]);
					// Magazine size and shot size are unsigned, so a negative value in the file
					// makes uint.Parse throw rather than store a reduction.
					data.mMagazineSize = uint.Parse(tokens[idx++]);
					data.mReloadTime = float.Parse(tokens[idx++], System.Globalization.CultureInfo.InvariantCulture);
					data.mShotSize = uint.Parse(tokens[idx++]);
					data.mFireRecoveryTime = float.Parse(tokens[idx++], System.Globalization.CultureInfo.InvariantCulture);
					data.mDriftMin = float.Parse(tokens[idx++], System.Globalization.CultureInfo.InvariantCulture);
					data.mDriftMax = float.Parse(tokens[idx++], System.Globalization.CultureInfo.InvariantCulture);
					data.mDriftRecoverySpeed = float.Parse(tokens[idx++], System.Globalization.CultureInfo.InvariantCulture);
					data.mFireDrift = float.Parse(tokens[idx++], System.Globalization.CultureInfo.InvariantCulture);
					data.mEffectiveRange = float.Parse(tokens[idx++], System.Globalization.CultureInfo.InvariantCulture);
					data.mRange = float.Parse(tokens[idx++], System.Globalization.CultureInfo.InvariantCulture);
					data.mBulletSpeed = float.Parse(tokens[idx++], System.Globalization.CultureInfo.InvariantCulture);
					data.mDamage = float.Parse(tokens[idx++], System.Globalization.CultureInfo.InvariantCulture);
					data.mCriticalChance = float.Parse(tokens[idx++], System.Globalization.CultureInfo.InvariantCulture);
					data.mArmorPenetration = float.Parse(tokens[idx++], System.Globalization.CultureInfo.InvariantCulture);
					// The preset length of mSpecialFunctionData decides how many trailing floats
					// are read. Extra tokens after them are ignored, and too few make indexing
					// throw.
					for (ushort i = 0; i < data.mSpecialFunctionData.Length; ++i)
					{
						data.mSpecialFunctionData[i] = float.Parse(tokens[idx++], System.Globalization.CultureInfo.InvariantCulture);
					}
					
					// Load keeps adding to the existing map, so loading another text keeps earlier
					// kinds that the new text does not repeat.
					AddData(data);
				}
			}
			
			mLoaded = true;
			return true;
		}

		//------------------------------------------------------------------------
		// data retrieval
		//------------------------------------------------------------------------
		protected System.Collections.Generic.Dictionary<uint, GunModifyData> mDataList = new System.Collections.Generic.Dictionary<uint, GunModifyData>();
		
		public GunModifyData GetData(uint kind)
		{
			GunModifyData data = null;
			if (mDataList.TryGetValue(kind, out data))
				return data;

			return null;
		}

		public System.Collections.Generic.Dictionary<uint, GunModifyData> GetDataList() { return mDataList; }

		//------------------------------------------------------------------------
		// data manipulation
		//------------------------------------------------------------------------
		protected void AddData(GunModifyData data)
		{
			if (mDataList.ContainsKey(data.mKind))
				UnityEngine.Debug.LogWarning ("A gun modify data with the same kind " + data.mKind + " already exists, will overwrite it with the new value.");
			
			mDataList [data.mKind] = data;
		}
		
		protected bool mLoaded = false;
	}
}
