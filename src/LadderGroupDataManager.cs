/*
 * Keeps the ladder group table keyed by group, parsed from text with a group number, a name text
 * id and an icon name per line. After parsing, Load calls CollectLadders, which takes every rank
 * from LadderDataManager and appends it to its group's mLadders list. LadderDataManager must
 * therefore be loaded first, or the groups stay without ladders. Lookups by group and the full map
 * come from the shared instance.
 */
namespace CS
{
	using GroupMap = System.Collections.Generic.Dictionary<uint, LadderGroupData>;

	public class LadderGroupDataManager
	{
		//------------------------------------------------------------------------
		// singleton
		//------------------------------------------------------------------------
		private static readonly LadderGroupDataManager instance = new LadderGroupDataManager();
		public static LadderGroupDataManager Instance { get { return instance; } }

		//------------------------------------------------------------------------
		// constructor
		//------------------------------------------------------------------------
		private LadderGroupDataManager() { }
		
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
					
					var data = new LadderGroupData();

					// The group is parsed as a ushort and stored in a uint-keyed map, and
					// GetData's ushort argument widens to the same key.
					data.mGroup = ushort.Parse(tokens[idx++]);
					var nameID = uint.Parse(tokens[idx++]);
					data.mName = TextDataManager.Instance.GetData(nameID, true);
					data.mIcon = tokens[idx++];

					AddData(data);
				}
			}

			// This runs only after every group line is stored, so each ladder can find its group
			// no matter where that group appears in the text.
			CollectLadders();

			mLoaded = true;
			return true;
		}

		//------------------------------------------------------------------------
		// data retrieval
		//------------------------------------------------------------------------
		protected GroupMap mDataList = new GroupMap();

		public LadderGroupData GetData(ushort group)
		{
			LadderGroupData data = null;
			if (mDataList.TryGetValue(group, out data))
				return data;

			return null;
		}

		public GroupMap GetDataList() { return mDataList; }

		//------------------------------------------------------------------------
		// data manipulation
		//------------------------------------------------------------------------
		protected void AddData(LadderGroupData data)
		{
			if (mDataList.ContainsKey(data.mGroup))
				UnityEngine.Debug.LogWarning ("A ladder group data with the same group " + data.mGroup + " already exists, will overwrite it with the new value.");
			
			mDataList [data.mGroup] = data;
		}
		
		protected void CollectLadders()
		{
			var ladderDataList = LadderDataManager.Instance.GetDataList();
			foreach (var pair in ladderDataList)
			{
				// A ladder whose mRankGroup has no group line is left out of every group's list.
				var groupData = GetData(pair.Value.mRankGroup);
				// Ladders are added in the ladder map's enumeration order, so each group's list
				// follows that order.
				if (groupData != null)
					groupData.mLadders.Add(pair.Value);
			}
		}
		
		protected bool mLoaded = false;
	}
}
