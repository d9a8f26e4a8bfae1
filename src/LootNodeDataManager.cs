/*
 * Keeps one table of loot node records keyed by kind, where each text line supplies only the kind
 * number. Load creates a record per non-empty line and AddData stores it, logging a warning and
 * overwriting when a kind repeats. The shared instance then serves lookups by kind and the full
 * map.
 */
namespace CS
{
	public class LootNodeDataManager
	{
		//------------------------------------------------------------------------
		// singleton
		//------------------------------------------------------------------------
		private static readonly LootNodeDataManager instance = new LootNodeDataManager();
		public static LootNodeDataManager Instance { get { return instance; } }

		//------------------------------------------------------------------------
		// constructor
		//------------------------------------------------------------------------
		private LootNodeDataManager() { }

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
					
					var data = new LootNodeData();
					
					// Only the first token is read, so any further fields on the line are ignored.
					data.mKind = uint.Parse(tokens[idx++]);

					AddData(data);
				}
			}

			mLoaded = true;
			return true;
		}
		
		//------------------------------------------------------------------------
		// data retrieval
		//------------------------------------------------------------------------
		protected System.Collections.Generic.Dictionary<uint, LootNodeData> mDataList = new System.Collections.Generic.Dictionary<uint, LootNodeData>();
		
		public LootNodeData GetData(uint kind)
		{
			LootNodeData data = null;
			if (mDataList.TryGetValue(kind, out data))
				return data;
			
			// An unknown kind gives null, so callers must check the result before using it.
			return null;
		}

		public System.Collections.Generic.Dictionary<uint, LootNodeData> GetDataList() { return mDataList; }

		//------------------------------------------------------------------------
		// data manipulation
		//------------------------------------------------------------------------
		protected void AddData(LootNodeData data)
		{
			if (mDataList.ContainsKey(data.mKind))
				UnityEngine.Debug.LogWarning ("A lootNode data with the same kind " + data.mKind + " already exists, will overwrite it with the new value.");
			
			// With two lines of kind 4, the second record replaces the first and one warning is
			// logged.
			mDataList [data.mKind] = data;
		}
		
		protected bool mLoaded = false;
	}
}
