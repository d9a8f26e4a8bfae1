/*
 * Loads badge set records keyed by kind into one shared instance. Each line holds kind, name text
 * id, description text id and a fixed number of float values. Names and descriptions are looked up
 * in TextDataManager during Load, so that table must already be loaded. GetData returns null for
 * an unknown kind.
 */
using System;
using System.IO;

namespace CS
{
	public class BadgeSetDataManager
	{
		private static readonly BadgeSetDataManager instance = new BadgeSetDataManager();
		public static Char[]                        Separators;

		protected Boolean mLoaded;

		static BadgeSetDataManager()
		{
			Separators = new Char[] { ' ', '\t' };
		}

		protected System.Collections.Generic.Dictionary<UInt32, BadgeSetData> mDataList = new System.Collections.Generic.Dictionary<UInt32, BadgeSetData>();

		private BadgeSetDataManager()
		{
		}

		public static BadgeSetDataManager Instance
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

					// Splits on each single space or tab, so repeated separators produce empty
					// items, and those items fail to parse.
					String[] items = line.Split(Separators);

					Int32 i = 0;
					BadgeSetData data = new BadgeSetData();
					data.mKind = UInt32.Parse(items[i++]);
					UInt32 nameData = UInt32.Parse(items[i++]);
					data.mName = TextDataManager.Instance.GetData(nameData, true);
					UInt32 descData = UInt32.Parse(items[i++]);
					data.mDescription = TextDataManager.Instance.GetData(descData, true);
					// Reads exactly mData.Length float columns after the description, with decimal
					// points whatever the current culture.
					for(UInt16 j = 0; j < data.mData.Length; ++j)
					{
						data.mData[j] = Single.Parse(items[i++], System.Globalization.CultureInfo.InvariantCulture);
					}

					AddData(data);
				}
			}

			mLoaded = true;
			// Returns true whenever the loop completes. Malformed input shows up only as an
			// exception thrown before mLoaded is set.
			return true;
		}

		public BadgeSetData GetData(UInt32 kind)
		{
			BadgeSetData data = null;
			if(mDataList.TryGetValue(kind, out data))
			{
				return data;
			}
			return null;
		}

		public System.Collections.Generic.Dictionary<UInt32, BadgeSetData> GetDataList()
		{
			return mDataList;
		}

		protected void AddData(BadgeSetData data)
		{
			// A repeated kind is logged and then overwritten by the later line.
			if(mDataList.ContainsKey(data.mKind))
				UnityEngine.Debug.LogWarning("A badge set data with the same kind " + data.mKind + " already exists, will overwrite it with the new value.");

			mDataList[data.mKind] = data;
		}
	}
}
