/*
 * Keeps one table of equipment records keyed by kind, parsed from text with one record per line.
 * Each line carries a fixed number of stat blocks and default skins, and those counts come from
 * the array lengths set up by EquipmentData, not from the text. Besides lookup by kind,
 * GetDataByEquipmentSlot scans the table for the first record that Utility.IsSuitable accepts for
 * a slot. Repeated kinds replace earlier ones in AddData.
 */
namespace CS
{
	public class EquipmentDataManager
	{
		//------------------------------------------------------------------------
		// singleton
		//------------------------------------------------------------------------
		private static readonly EquipmentDataManager instance = new EquipmentDataManager();
		public static EquipmentDataManager Instance { get { return instance; } }

		//------------------------------------------------------------------------
		// constructor
		//------------------------------------------------------------------------
		private EquipmentDataManager() { }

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

					var data = new EquipmentData();

					data.mKind = uint.Parse(tokens[idx++]);
					var nameID = uint.Parse(tokens[idx++]);
					data.mName = TextDataManager.Instance.GetData(nameID, true);
					data.mSubType = ushort.Parse(tokens[idx++]);
					// The line must hold exactly as many stat blocks as mStats has slots. Each
					// StatData.Read call consumes its own tokens and moves idx on to the next
					// block.
					for (ushort i = 0; i < data.mStats.Length; ++i)
					{
						var stat = new StatData();
						stat.Read(tokens, ref idx);
						data.mStats[i] = stat;
					}
					// If mDefaultSkin has two slots, the two tokens after the last stat block are
					// read as skin kinds, in slot order.
					for (ushort i = 0; i < data.mDefaultSkin.Length; ++i)
					{
						data.mDefaultSkin[i] = uint.Parse(tokens[idx++]);
					}
					// Both icon strings follow the skins directly. A line that is too short throws
					// IndexOutOfRangeException here.
					data.mSkinApplicableIcon = tokens[idx++];
					data.mFlatIcon = tokens[idx++];

					AddData(data);
				}
			}

			mLoaded = true;
			return true;
		}
		
		public EquipmentData GetData(uint kind)
		{
			EquipmentData data = null;
			if (mDataList.TryGetValue(kind, out data))
				return data;

			return null;
		}

		/// <summary>
		/// This is a linear scan that returns the first match in the dictionary's enumeration
		/// order, or null when no record suits the slot.
		/// </summary>
		public EquipmentData GetDataByEquipmentSlot(EquipmentSlot slot)
		{
			EquipmentData data = null;
			foreach (var pair in mDataList)
			{
				if (Utility.IsSuitable(ItemType.IT_EQUIPMENT, pair.Value.mSubType, slot))
				{
					data = pair.Value;
					break;
				}
			}
			
			return data;
		}

		public System.Collections.Generic.Dictionary<uint, EquipmentData> GetDataList() { return mDataList; }

		//------------------------------------------------------------------------
		// data retrieval
		//------------------------------------------------------------------------
		protected System.Collections.Generic.Dictionary<uint, EquipmentData> mDataList = new System.Collections.Generic.Dictionary<uint,EquipmentData>();
		
		//------------------------------------------------------------------------
		// data manipulation
		//------------------------------------------------------------------------
		protected void AddData(EquipmentData data)
		{
			if (mDataList.ContainsKey(data.mKind))
				UnityEngine.Debug.LogWarning ("An equipment data with the same kind " + data.mKind + " already exists, will overwrite it with the new value.");
			
			mDataList [data.mKind] = data;
		}

		protected bool mLoaded = false;
	}
}
