/*
 * Keeps one table of event records keyed by their ushort type, filled from text with three fields
 * per line: type, begin value and end value. Load parses each line and passes the record to
 * AddData, which replaces any earlier event of the same type after logging a warning. Callers read
 * single events by type or the whole map through the one shared instance.
 */
namespace CS
{
	using EventMap = System.Collections.Generic.Dictionary<ushort, EventData>;

	public class EventDataManager
	{
		//------------------------------------------------------------------------
		// singleton
		//------------------------------------------------------------------------
		private static readonly EventDataManager instance = new EventDataManager();
		public static EventDataManager Instance { get { return instance; } }

		//------------------------------------------------------------------------
		// constructor
		//------------------------------------------------------------------------
		private EventDataManager() { }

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
					
					var data = new EventData();

					// Type is both the record's first field and its map key, so it must fit in a
					// ushort (0 to 65535); a larger value makes Parse throw.
					data.mType = ushort.Parse(tokens[idx++]);
					// Begin and end are parsed as 64-bit integers and stored as given, without
					// being compared to each other.
					data.mBeginTime = long.Parse(tokens[idx++]);
					data.mEndTime = long.Parse(tokens[idx++]);

					AddData(data);
				}
			}

			mLoaded = true;
			return true;
		}

		//------------------------------------------------------------------------
		// data retrieval
		//------------------------------------------------------------------------
		protected EventMap mDataList = new EventMap();

		public EventData GetData(ushort type)
		{
			EventData data = null;
			if (mDataList.TryGetValue(type, out data))
				return data;
			
			return null;
		}

		/// <summary>
		/// This returns the alias-typed live map, so any caller edits affect later GetData results.
		/// </summary>
		public EventMap GetDataList() { return mDataList; }

		//------------------------------------------------------------------------
		// data manipulation
		//------------------------------------------------------------------------
		protected void AddData(EventData data)
		{
			// A repeated type keeps only the last line read for it.
			if (mDataList.ContainsKey(data.mType))
				UnityEngine.Debug.LogWarning ("An event data with the same type " + data.mType + " already exists, will overwrite it with the new value.");
			
			mDataList [data.mType] = data;
		}
		
		protected bool mLoaded = false;
	}
}
