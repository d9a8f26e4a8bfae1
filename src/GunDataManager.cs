/*
 * Keeps one table of gun records keyed by kind, parsed from text with one long record per line.
 * Load reads a variable-length attachment list whose count is given on the line. It skips any
 * empty tokens after that list, then reads the fixed firing, drift, range and damage stats and the
 * sound and icon strings. It then derives the explosive flag from the explode range before storing
 * the record through AddData. GetDataListByAmmunition filters the shared map by ammunition id.
 */
namespace CS
{
	public class GunDataManager
	{
		//------------------------------------------------------------------------
		// singleton
		//------------------------------------------------------------------------
		private static readonly GunDataManager instance = new GunDataManager();
		public static GunDataManager Instance { get { return instance; } }

		//------------------------------------------------------------------------
		// constructor
		//------------------------------------------------------------------------
		private GunDataManager() { }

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

					var data = new GunData();

					data.mKind = uint.Parse(tokens[idx++]);
					var nameID = uint.Parse(tokens[idx++]);
					data.mName = TextDataManager.Instance.GetData(nameID, true);
					data.mSubType = ushort.Parse(tokens[idx++]);
					data.mEquipTime = float.Parse(tokens[idx++], System.Globalization.CultureInfo.InvariantCulture);
					data.mAmmunition = uint.Parse(tokens[idx++]);
					// The attachment count comes first and decides how many ids follow. For
					// example, "3 7 8 9" gives three attachments with ids 7, 8 and 9.
					ushort attachments = ushort.Parse(tokens[idx++]);
					data.mAttachments = new ushort[attachments];
					for (ushort i = 0; i < data.mAttachments.Length; ++i)
					{
						data.mAttachments[i] = ushort.Parse(tokens[idx++]);
					}
					// Split leaves empty strings where separators repeat. This loop steps over
					// them only at this point, so the magazine size may be padded with extra
					// spaces after the list. If no non-empty token follows, indexing throws.
					while (string.IsNullOrEmpty(tokens[idx])) { idx += 1; }
					data.mMagazineSize = uint.Parse(tokens[idx++]);
					data.mReloadTime = float.Parse(tokens[idx++], System.Globalization.CultureInfo.InvariantCulture);
					data.mFireMode = ushort.Parse(tokens[idx++]);
					data.mShotSize = uint.Parse(tokens[idx++]);
					data.mFireRecoveryTime = float.Parse(tokens[idx++], System.Globalization.CultureInfo.InvariantCulture);
					data.mDriftMin = float.Parse(tokens[idx++], System.Globalization.CultureInfo.InvariantCulture);
					data.mDriftMax = float.Parse(tokens[idx++], System.Globalization.CultureInfo.InvariantCulture);
					data.mDriftRecoverySpeed = float.Parse(tokens[idx++], System.Globalization.CultureInfo.InvariantCulture);
					data.mFireDrift = float.Parse(tokens[idx++], System.Globalization.CultureInfo.InvariantCulture);
					data.mEffectiveRange = float.Parse(tokens[idx++], System.Globalization.CultureInfo.InvariantCulture);
					data.mRange = float.Parse(tokens[idx++], System.Globalization.CultureInfo.InvariantCulture);
					data.mBulletSpeed = float.Parse(tokens[idx++], System.Globalization.CultureInfo.InvariantCulture);
					data.mExplodeRange = float.Parse(tokens[idx++], System.Globalization.CultureInfo.InvariantCulture);
					data.mDamage = float.Parse(tokens[idx++], System.Globalization.CultureInfo.InvariantCulture);
					data.mCriticalChance = float.Parse(tokens[idx++], System.Globalization.CultureInfo.InvariantCulture);
					data.mArmorPenetration = float.Parse(tokens[idx++], System.Globalization.CultureInfo.InvariantCulture);
					// Any non-zero integer counts as true, so "2" enables prediction just as "1"
					// does.
					data.mBulletPredict = (ushort.Parse(tokens[idx++]) != 0);
					data.mMissileStartDistance = float.Parse(tokens[idx++], System.Globalization.CultureInfo.InvariantCulture);
					data.mMissileUpdateDistance = float.Parse(tokens[idx++], System.Globalization.CultureInfo.InvariantCulture);
					data.mSpecialFunction = ushort.Parse(tokens[idx++]);
					// How many special-function values are read is set by the array length that
					// GunData gives mSpecialFunctionData, not by the line.
					for (ushort i = 0; i < data.mSpecialFunctionData.Length; ++i)
					{
						data.mSpecialFunctionData[i] = float.Parse(tokens[idx++], System.Globalization.CultureInfo.InvariantCulture);
					}
					data.mDefaultSkin = uint.Parse(tokens[idx++]);
					data.mEquipSound = tokens[idx++];
					data.mFireSound = tokens[idx++];
					data.mReloadSound = tokens[idx++];
					data.mSkinApplicableIcon = tokens[idx++];
					data.mFlatIcon = tokens[idx++];

					// The explosive flag has no column of its own. It is derived from the explode
					// range, so a range of 0 or less means the gun is not explosive.
					data.mExplosive = (data.mExplodeRange > 0.0f);
					// Prediction is turned off for explosive guns. For example, an explode range
					// of 2.5 with a prediction token of 1 ends with mExplosive true and
					// mBulletPredict false.
					data.mBulletPredict &= !data.mExplosive;

					AddData(data);
				}
			}

			mLoaded = true;
			return true;
		}

		//------------------------------------------------------------------------
		// data retrieval
		//------------------------------------------------------------------------
		protected System.Collections.Generic.Dictionary<uint, GunData> mDataList = new System.Collections.Generic.Dictionary<uint, GunData>();
		
		public GunData GetData(uint kind)
		{
			GunData data = null;
			if (mDataList.TryGetValue(kind, out data))
				return data;
			
			return null;
		}

		public System.Collections.Generic.Dictionary<uint, GunData> GetDataList() { return mDataList; }

		/// <summary>
		/// A new list is built on every call, in the map's enumeration order. It is empty when no
		/// gun uses that ammunition.
		/// </summary>
		public System.Collections.Generic.List<GunData> GetDataListByAmmunition(uint ammo)
		{
			var dataList = new System.Collections.Generic.List<GunData>();
			foreach (var pair in mDataList)
			{
				if (pair.Value.mAmmunition == ammo)
					dataList.Add(pair.Value);
			}
			return dataList;
		}

		//------------------------------------------------------------------------
		// data manipulation
		//------------------------------------------------------------------------
		protected void AddData(GunData data)
		{
			if (mDataList.ContainsKey(data.mKind))
				UnityEngine.Debug.LogWarning ("A gun data with the same kind " + data.mKind + " already exists, will overwrite it with the new value.");
			
			mDataList [data.mKind] = data;
		}
		
		protected bool mLoaded = false;
	}
}
