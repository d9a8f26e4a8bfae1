/*
 * Keeps one table of consumable item records, built from text in which each non-empty line holds
 * one record of space- or tab-separated fields. Load reads the fields in a fixed order, looks up
 * the display name in the text table from its id, and lets the stat reader take its own run of
 * tokens. It then passes each record to AddData, which keys it by kind. GetData and GetDataList
 * read that shared map afterwards, and IsLoaded only reports that a Load call reached its end.
 */
namespace CS
{
	public class ConsumableDataManager
	{
		//------------------------------------------------------------------------
		// singleton
		//------------------------------------------------------------------------
		private static readonly ConsumableDataManager instance = new ConsumableDataManager();
		public static ConsumableDataManager Instance { get { return instance; } }

		//------------------------------------------------------------------------
		// constructor
		//------------------------------------------------------------------------
		private ConsumableDataManager() { }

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

					// Split keeps empty entries, so two separators in a row produce an empty token
					// that the next Parse rejects. Fields must therefore be separated by exactly
					// one space or tab.
					var tokens = line.Split(Separators);
					var idx    = 0;

					var data = new ConsumableData();

					// The field order here is the file format: kind, name text id, subtype, equip
					// time, cast time, the stat block, default skin, then three strings.
					data.mKind = uint.Parse(tokens[idx++]);
					var nameID = uint.Parse(tokens[idx++]);
					data.mName = TextDataManager.Instance.GetData(nameID, true);
					data.mSubType = ushort.Parse(tokens[idx++]);
					data.mEquipTime = float.Parse(tokens[idx++], System.Globalization.CultureInfo.InvariantCulture);
					data.mCastTime = float.Parse(tokens[idx++], System.Globalization.CultureInfo.InvariantCulture);
					// Read advances idx past however many tokens the stat block uses, so every
					// field after it is taken from wherever the stat reader stopped.
					data.mStat.Read(tokens, ref idx);
					data.mDefaultSkin = uint.Parse(tokens[idx++]);
					data.mEquipSound = tokens[idx++];
					data.mSkinApplicableIcon = tokens[idx++];
					data.mFlatIcon = tokens[idx++];

					AddData(data);
				}
			}

			// Reached only if every line parsed. A bad field throws out of Load, which leaves the
			// records added so far in the map and the flag still false.
			mLoaded = true;
			return true;
		}

		//------------------------------------------------------------------------
		// data retrieval
		//------------------------------------------------------------------------
		protected System.Collections.Generic.Dictionary<uint, ConsumableData> mDataList = new System.Collections.Generic.Dictionary<uint,ConsumableData>();
		
		public ConsumableData GetData(uint kind)
		{
			ConsumableData data = null;
			if (mDataList.TryGetValue(kind, out data))
				return data;
			
			return null;
		}

		public System.Collections.Generic.Dictionary<uint, ConsumableData> GetDataList() { return mDataList; }

		//------------------------------------------------------------------------
		// data manipulation
		//------------------------------------------------------------------------
		protected void AddData(ConsumableData data)
		{
			// When a kind repeats, the later line wins. For example, two lines with kind 7 leave
			// only the second record, and one warning is logged.
			if (mDataList.ContainsKey(data.mKind))
				UnityEngine.Debug.LogWarning ("A consumable data with the same kind " + data.mKind + " already exists, will overwrite it with the new value.");
			
			mDataList [data.mKind] = data;
		}
		
		protected bool mLoaded = false;
	}
}
