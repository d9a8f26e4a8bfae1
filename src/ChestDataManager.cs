/*
 * Loads chest records keyed by kind, then runs SelfTest over the whole table before marking it
 * loaded. Each record holds text ids, type, quality, a purchase flag, prices, a rebate, assets and
 * a fixed number of loot entries. SelfTest only logs warnings. It checks that loot chances sum to
 * one, that loot rewards name records in the skin, unit, chest, badge and chip managers, and that
 * premium chests map to valid purchase and open indices. The cross-checks read other managers, so
 * they give meaningful results only if those tables were loaded first.
 */
using System;
using System.IO;

namespace CS
{
	public class ChestDataManager
	{
		private static readonly ChestDataManager instance = new ChestDataManager();
		public static Char[]                     Separators;

		protected Boolean mLoaded;

		static ChestDataManager()
		{
			Separators = new Char[] { ' ', '\t' };
		}

		protected System.Collections.Generic.Dictionary<UInt32, ChestData> mDataList = new System.Collections.Generic.Dictionary<UInt32, ChestData>();

		private ChestDataManager()
		{
		}

		public static ChestDataManager Instance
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
					ChestData data = new ChestData();
					data.mKind = UInt32.Parse(items[i++]);
					UInt32 nameData = UInt32.Parse(items[i++]);
					data.mName = TextDataManager.Instance.GetData(nameData, true);
					UInt32 descData = UInt32.Parse(items[i++]);
					data.mDescription = TextDataManager.Instance.GetData(descData, true);
					UInt32 tipData = UInt32.Parse(items[i++]);
					data.mTip = TextDataManager.Instance.GetData(tipData, true);
					data.mType = UInt16.Parse(items[i++]);
					data.mQuality = UInt16.Parse(items[i++]);
					// Any nonzero number counts as true.
					data.mPurchasable = UInt16.Parse(items[i++]) != 0 ? true : false;
					for(UInt16 j = 0; j < data.mPrice.Length; ++j)
					{
						data.mPrice[j] = Single.Parse(items[i++], System.Globalization.CultureInfo.InvariantCulture);
					}
					data.mRebate = Int64.Parse(items[i++]);
					data.mModel = items[i++];
					data.mIcon  = items[i++];
					// Each loot entry is a guarantee flag, a chance and a reward. The reward's
					// Read consumes columns through the ref index, so each later loot entry starts
					// where the previous reward ended.
					for(UInt16 j = 0; j < data.mLoots.Length; ++j)
					{
						ChestLootData chestLootData = new ChestLootData();
						chestLootData.mGuarantee = UInt16.Parse(items[i++]) != 0 ? true : false;
						chestLootData.mChance    = Single.Parse(items[i++], System.Globalization.CultureInfo.InvariantCulture);
						chestLootData.mReward.Read(items, ref i);

						data.mLoots[j] = chestLootData;
					}

					AddData(data);
				}
			}

			// SelfTest runs after all lines are in, so a chest reward may name a chest defined
			// further down the file. Its warnings never stop Load from returning true.
			SelfTest();
			mLoaded = true;
			return true;
		}

		public ChestData GetData(UInt32 kind)
		{
			ChestData data = null;
			if(mDataList.TryGetValue(kind, out data))
			{
				return data;
			}
			return null;
		}

		public System.Collections.Generic.Dictionary<UInt32, ChestData> GetDataList()
		{
			return mDataList;
		}

		protected void AddData(ChestData data)
		{
			if(mDataList.ContainsKey(data.mKind))
				UnityEngine.Debug.LogWarning("A chest data with the same kind " + data.mKind + " already exists, will overwrite it with the new value.");

			mDataList[data.mKind] = data;
		}

		protected void SelfTest()
		{
			foreach(System.Collections.Generic.KeyValuePair<UInt32, ChestData> pair in mDataList)
			{
				// Sums the chances of all loot slots, with zero-chance slots adding nothing, and
				// warns when the total differs from 1 by more than 0.00001. For example, chances
				// of 0.5, 0.3 and 0.1 total 0.9, which triggers a warning.
				Single total = 0.0f;
				for (UInt16 i = 0; i < pair.Value.mLoots.Length; ++i)
				{
					total += pair.Value.mLoots[i].mChance;
				}
				if(UnityEngine.Mathf.Abs(total - 1.0f) > 0.00001f)
					UnityEngine.Debug.LogWarning("Chest data loots total chance is not equal to one: " + pair.Value.mKind + ", " + total + ".");
			}

			foreach(System.Collections.Generic.KeyValuePair<UInt32, ChestData> pair in mDataList)
			{
				for (UInt16 i = 0; i < pair.Value.mLoots.Length; ++i)
				{
					// A loot entry with a nonzero chance must name a reward type other than
					// RT_NONE.
					if(!UnityEngine.Mathf.Approximately(pair.Value.mLoots[i].mChance, 0.0f) && pair.Value.mLoots[i].mReward.mType == (UInt16)RewardType.RT_NONE)
						UnityEngine.Debug.LogWarning("Chest data with invalid loot type: " + pair.Value.mKind + ", " + pair.Value.mLoots[i].mReward.mType + ".");

					// For skin, character, chest, badge and chip rewards, the first reward data
					// value is the kind looked up in the matching manager. Other reward types are
					// not checked.
					if(pair.Value.mLoots[i].mReward.mType == (UInt16)RewardType.RT_SKIN)
					{
						if(SkinDataManager.Instance.GetData(pair.Value.mLoots[i].mReward.mData[0]) == null)
							UnityEngine.Debug.LogWarning("Chest data with invalid skin loot: " + pair.Value.mKind + ", " + pair.Value.mLoots[i].mReward.mData[0] + ".");
					}
					else if(pair.Value.mLoots[i].mReward.mType == (UInt16)RewardType.RT_CHARACTER)
					{
						if(UnitDataManager.Instance.GetData(pair.Value.mLoots[i].mReward.mData[0]) == null)
							UnityEngine.Debug.LogWarning("Chest data with invalid character loot: " + pair.Value.mKind + ", " + pair.Value.mLoots[i].mReward.mData[0] + ".");
					}
					else if(pair.Value.mLoots[i].mReward.mType == (UInt16)RewardType.RT_CHEST)
					{
						// Instance is this same singleton, which already holds every chest from
						// this load.
						if(Instance.GetData(pair.Value.mLoots[i].mReward.mData[0]) == null)
							UnityEngine.Debug.LogWarning("Chest data with invalid chest loot: " + pair.Value.mKind + ", " + pair.Value.mLoots[i].mReward.mData[0] + ".");
					}
					else if(pair.Value.mLoots[i].mReward.mType == (UInt16)RewardType.RT_BADGE)
					{
						if(BadgeDataManager.Instance.GetData(pair.Value.mLoots[i].mReward.mData[0]) == null)
							UnityEngine.Debug.LogWarning("Chest data with invalid badge loot: " + pair.Value.mKind + ", " + pair.Value.mLoots[i].mReward.mData[0] + ".");
					}
					else if(pair.Value.mLoots[i].mReward.mType == (UInt16)RewardType.RT_CHIP)
					{
						if(ChipDataManager.Instance.GetData(pair.Value.mLoots[i].mReward.mData[0]) == null)
							UnityEngine.Debug.LogWarning("Chest data with invalid chip loot: " + pair.Value.mKind + ", " + pair.Value.mLoots[i].mReward.mData[0] + ".");
					}
				}
			}

			foreach(System.Collections.Generic.KeyValuePair<UInt32, ChestData> pair in mDataList)
			{
				// Only premium chests are checked. Utility maps each one's kind to a purchase
				// index, which must be below CHEST_PREMIUM_PURCHASE_COUNT, and to an open index,
				// which must be below CHEST_PREMIUM_OPEN_COUNT.
				if(pair.Value.mType == (UInt16)ChestType.CT_PREMIUM)
				{
					UInt16 purchaseIndex = Utility.GetPremiumChestPurchaseIndex(pair.Value.mKind);
					if(purchaseIndex >= Defines.CHEST_PREMIUM_PURCHASE_COUNT)
						UnityEngine.Debug.LogWarning("Premium chest with invalid purchase index: " + purchaseIndex  + ".");

					UInt16 openIndex = Utility.GetPremiumChestOpenIndex(pair.Value.mKind);
					if(openIndex >= Defines.CHEST_PREMIUM_OPEN_COUNT)
						UnityEngine.Debug.LogWarning("Premium chest with invalid open index: " + openIndex  + ".");
				}
			}
		}
	}
}
