/*
 * Parses character skin records keyed by kind, one per line. Each line holds a name text id,
 * applicability, unlock rule and a fixed number of stat entries, followed by version, gender, body
 * type and the asset names for model, eye, animator, the Show variants of model and animator, icon
 * and portrait. The column order is fixed, so every line must carry all of these fields in
 * sequence.
 */
using System;
using System.IO;

namespace CS
{
	public class CharacterSkinDataManager
	{
		private static readonly CharacterSkinDataManager instance = new CharacterSkinDataManager();
		public static Char[]                             Separators;

		protected Boolean mLoaded;

		static CharacterSkinDataManager()
		{
			Separators = new Char[] { ' ', '\t' };
		}

		protected System.Collections.Generic.Dictionary<UInt32, CharacterSkinData> mDataList = new System.Collections.Generic.Dictionary<UInt32, CharacterSkinData>();

		private CharacterSkinDataManager()
		{
		}

		public static CharacterSkinDataManager Instance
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
					CharacterSkinData data = new CharacterSkinData();
					data.mKind = UInt32.Parse(items[i++]);
					UInt32 nameData = UInt32.Parse(items[i++]);
					data.mName = TextDataManager.Instance.GetData(nameData, true);
					data.mApplicable = UInt32.Parse(items[i++]);
					data.mUnlockType = UInt16.Parse(items[i++]);
					data.mUnlockData = Int64.Parse(items[i++]);
					// StatData.Read takes i by reference, so the version and later fields are read
					// from wherever Read leaves the index. The number of stat entries comes from
					// the length of mStats.
					for(UInt16 j = 0; j < data.mStats.Length; ++j)
					{
						StatData stat = new StatData();
						stat.Read(items, ref i);
						data.mStats[j] = stat;
					}
					// The number is cast to CharacterSkinVersion without a range check, so an
					// undefined value is kept as it is.
					data.mVersion     = (CharacterSkinVersion)UInt16.Parse(items[i++]);
					data.mGender      = UInt16.Parse(items[i++]);
					data.mBodyType    = UInt16.Parse(items[i++]);
					// The asset fields are raw strings and are stored exactly as given.
					data.mModel       = items[i++];
					data.mEye         = items[i++];
					data.mAnimator    = items[i++];
					data.mModelShow     = items[i++];
					data.mAnimatorShow  = items[i++];
					data.mIcon          = items[i++];
					data.mPortrait      = items[i++];

					AddData(data);
				}
			}

			mLoaded = true;
			return true;
		}

		public CharacterSkinData GetData(UInt32 kind)
		{
			CharacterSkinData data = null;
			if(mDataList.TryGetValue(kind, out data))
			{
				return data;
			}
			return null;
		}

		public System.Collections.Generic.Dictionary<UInt32, CharacterSkinData> GetDataList()
		{
			return mDataList;
		}

		protected void AddData(CharacterSkinData data)
		{
			if(mDataList.ContainsKey(data.mKind))
				UnityEngine.Debug.LogWarning("A character skin data with the same kind " + data.mKind + " already exists, will overwrite it with the new value.");

			mDataList[data.mKind] = data;
		}
	}
}
