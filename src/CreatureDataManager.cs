/*
 * Keeps one table of creature records keyed by kind, built from text with one record per line in a
 * fixed field order. Load resolves the name and description through the text table and reads the
 * numeric stats as invariant-culture floats. It then hands each record to AddData, which
 * overwrites any earlier record with the same kind. The single shared instance answers lookups by
 * kind or returns the whole map.
 */
namespace CS
{
	public class CreatureDataManager
	{
		//------------------------------------------------------------------------
		// singleton
		//------------------------------------------------------------------------
		private static readonly CreatureDataManager instance = new CreatureDataManager();
		public static CreatureDataManager Instance { get { return instance; } }

		//------------------------------------------------------------------------
		// constructor
		//------------------------------------------------------------------------
		private CreatureDataManager() { }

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
					// Only zero-length lines are skipped. A line holding just spaces or a tab goes
					// on to uint.Parse and makes Load throw.
					if (string.IsNullOrEmpty(line))
						continue;

					var tokens = line.Split(Separators);
					var idx    = 0;

					var data = new CreatureData();

					data.mKind = uint.Parse(tokens[idx++]);
					var nameID = uint.Parse(tokens[idx++]);
					// Both the name and the description are stored as the text table's result for
					// the id in the file, not as the id itself.
					data.mName = TextDataManager.Instance.GetData(nameID, true);
					var descID = uint.Parse(tokens[idx++]);
					data.mDescription = TextDataManager.Instance.GetData(descID, true);
					// InvariantCulture makes "1.5" parse the same way whatever the device locale
					// is, so decimal fields must use a dot.
					data.mMaxHealth = float.Parse(tokens[idx++], System.Globalization.CultureInfo.InvariantCulture);
					data.mSpeed = float.Parse(tokens[idx++], System.Globalization.CultureInfo.InvariantCulture);
					data.mRadius = float.Parse(tokens[idx++], System.Globalization.CultureInfo.InvariantCulture);
					data.mLength = float.Parse(tokens[idx++], System.Globalization.CultureInfo.InvariantCulture);
					data.mFireHeight = float.Parse(tokens[idx++], System.Globalization.CultureInfo.InvariantCulture);
					data.mMeleeCooldown = float.Parse(tokens[idx++], System.Globalization.CultureInfo.InvariantCulture);
					data.mMeleeRange = float.Parse(tokens[idx++], System.Globalization.CultureInfo.InvariantCulture);
					data.mMeleeCastTime = float.Parse(tokens[idx++], System.Globalization.CultureInfo.InvariantCulture);
					data.mMeleeDamage = float.Parse(tokens[idx++], System.Globalization.CultureInfo.InvariantCulture);
					// The model is the last field; any further tokens on the line are ignored.
					data.mModel = tokens[idx++];

					// Load never clears the map, so a second call merges its lines into the
					// existing table and replaces any kinds that repeat.
					AddData(data);
				}
			}

			mLoaded = true;
			return true;
		}

		//------------------------------------------------------------------------
		// data retrieval
		//------------------------------------------------------------------------
		protected System.Collections.Generic.Dictionary<uint, CreatureData> mDataList = new System.Collections.Generic.Dictionary<uint,CreatureData>();
		
		public CreatureData GetData(uint kind)
		{
			CreatureData data = null;
			if (mDataList.TryGetValue(kind, out data))
				return data;
			
			return null;
		}

		/// <summary>
		/// This returns the live map, so a caller that adds or removes entries changes what GetData
		/// returns.
		/// </summary>
		public System.Collections.Generic.Dictionary<uint, CreatureData> GetDataList() { return mDataList; }

		//------------------------------------------------------------------------
		// data manipulation
		//------------------------------------------------------------------------
		protected void AddData(CreatureData data)
		{
			if (mDataList.ContainsKey(data.mKind))
				UnityEngine.Debug.LogWarning ("A creature data with the same kind " + data.mKind + " already exists, will overwrite it with the new value.");
			
			mDataList [data.mKind] = data;
		}
		
		protected bool mLoaded = false;
	}
}
