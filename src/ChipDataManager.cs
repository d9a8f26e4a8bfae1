/*
 * Loads chip records keyed by kind into one shared instance. Each line holds kind, type, prototype
 * kind and exchange requirement, all plain integers with no text lookups. ChestDataManager's
 * self-test looks chip rewards up here, so chips must be loaded before chests for that check to
 * find them.
 */
using System;
using System.IO;

namespace CS
{
	public class ChipDataManager
	{
		private static readonly ChipDataManager instance = new ChipDataManager();
		public static Char[]                     Separators;

		protected Boolean mLoaded;

		static ChipDataManager()
		{
			Separators = new Char[] { ' ', '\t' };
		}

		protected System.Collections.Generic.Dictionary<UInt32, ChipData> mDataList = new System.Collections.Generic.Dictionary<UInt32, ChipData>();

		private ChipDataManager()
		{
		}

		public static ChipDataManager Instance
		{
			get
			{
				return instance;
			}
		}

		public Boolean IsLoaded()
		{
			return mLoaded;
		}

		public Boolean Load(String stream)
		{
			using(StringReader reader = new StringReader(stream))
			{
				String line;
				while((line = reader.ReadLine()) != null)
				{
					if(String.IsNullOrEmpty(line))
						continue;

					String[] items = line.Split(Separators);

					Int32 i = 0;
					ChipData data = new ChipData();
					data.mKind                 = UInt32.Parse(items[i++]);
					data.mType                 = UInt16.Parse(items[i++]);
					data.mPrototypeKind        = UInt32.Parse(items[i++]);
					// Columns beyond the fourth are ignored. A shorter line or a non-numeric item
					// throws out of Load before mLoaded is set.
					data.mExchangeRequires     = UInt32.Parse(items[i++]);

					AddData(data);
				}
			}

			mLoaded = true;
			return true;
		}

		public ChipData GetData(UInt32 kind)
		{
			ChipData data = null;
			if(mDataList.TryGetValue(kind, out data))
			{
				return data;
			}
			return null;
		}

		public System.Collections.Generic.Dictionary<UInt32, ChipData> GetDataList()
		{
			return mDataList;
		}

		protected void AddData(ChipData data)
		{
			// A repeated kind is logged and then replaced by the later line.
			if(mDataList.ContainsKey(data.mKind))
				UnityEngine.Debug.LogWarning("A chip data with the same kind " + data.mKind + " already exists, will overwrite it with the new value.");

			mDataList[data.mKind] = data;
		}
	}
}
