/*
 * Holds badge ability records parsed from a whitespace-separated text table, one record per line,
 * keyed by kind in a single shared instance. Load fills the dictionary through AddData and
 * resolves the name and description ids through TextDataManager, so that manager must be loaded
 * first. GetData and GetDataList then read the result, and GetData returns null for an unknown
 * kind.
 */
using System;
using System.IO;

namespace CS
{
	public class BadgeAbilityDataManager
	{
		private static readonly BadgeAbilityDataManager instance = new BadgeAbilityDataManager();
		public static Char[]                            Separators;

		protected Boolean mLoaded;

		static BadgeAbilityDataManager()
		{
			Separators = new Char[] { ' ', '\t' };
		}

		protected System.Collections.Generic.Dictionary<UInt32, BadgeAbilityData> mDataList = new System.Collections.Generic.Dictionary<UInt32, BadgeAbilityData>();

		private BadgeAbilityDataManager()
		{
		}

		public static BadgeAbilityDataManager Instance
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

					// Splits on every single space or tab, so two separators in a row produce an
					// empty item, and the Parse that reads it throws.
					String[] items = line.Split(Separators);

					Int32 i = 0;
					BadgeAbilityData data = new BadgeAbilityData();
					data.mKind = UInt32.Parse(items[i++]);
					UInt32 nameData = UInt32.Parse(items[i++]);
					data.mName = TextDataManager.Instance.GetData(nameData, true);
					UInt32 descData = UInt32.Parse(items[i++]);
					data.mDescription = TextDataManager.Instance.GetData(descData, true);
					// The number of float columns comes from the length of the mData array the new
					// record starts with. A line shorter than that throws IndexOutOfRangeException
					// out of Load before mLoaded is set.
					for(UInt16 j = 0; j < data.mData.Length; ++j)
					{
						data.mData[j] = Single.Parse(items[i++], System.Globalization.CultureInfo.InvariantCulture);
					}

					AddData(data);
				}
			}

			mLoaded = true;
			return true;
		}

		public BadgeAbilityData GetData(UInt32 kind)
		{
			BadgeAbilityData data = null;
			if(mDataList.TryGetValue(kind, out data))
			{
				return data;
			}
			return null;
		}

		public System.Collections.Generic.Dictionary<UInt32, BadgeAbilityData> GetDataList()
		{
			return mDataList;
		}

		protected void AddData(BadgeAbilityData data)
		{
			// Later lines win: after the warning, a repeated kind replaces the earlier record.
			if(mDataList.ContainsKey(data.mKind))
				UnityEngine.Debug.LogWarning("A badge ability data with the same kind " + data.mKind + " already exists, will overwrite it with the new value.");

			mDataList[data.mKind] = data;
		}
	}
}
