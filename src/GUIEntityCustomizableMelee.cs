/*
 * Fills a customization screen with melee weapons. Initialise turns each key of the type table
 * into a category. Choosing a category collects the id of every melee entry whose sub type matches
 * and passes that list to the item widget. Category icons are loaded from the GUI bundle, and item
 * icons are the icon of each item's default skin, loaded from the Icon bundle.
 */
using System.Collections.Generic;

using UnityEngine;

namespace CS {

    public class GUIEntityCustomizableMelee : GUIEntityCustomizableItem {

        /// <summary>
        /// Each key serves both as the category label shown by the widget and as the lookup key in
        /// GetCategoryIcon and OnSelectCategory, so renaming a key changes both.
        /// </summary>
        protected Dictionary<string, MeleeType>             mMeleeTypeTable                     = new Dictionary<string, MeleeType>() {
            { "machete", MeleeType.MT_MACHETE },
        };

        public override void Initialise() {
            base.Initialise();

            mItemSkinWidget.Initialise(this, SkinApplicableType.SAT_MELEE);

            List<string>    categories                                  = new List<string>();

            foreach (KeyValuePair<string, MeleeType> pair in mMeleeTypeTable) {
                categories.Add(pair.Key);
            }

            mCategoryWidget.SetupCategories(categories);
        }

        public override Sprite GetCategoryIcon(string category) {
            // An unknown category gives a null sprite rather than an exception.
            if (mMeleeTypeTable.ContainsKey(category)) {
                string  icon                = Utility.GetMeleeTypeIcon(mMeleeTypeTable[category]);
                return  AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<Sprite>(icon);
            }

            return null;
        }

        public override Sprite GetItemIcon(uint item) {
            MeleeData   data                = MeleeDataManager.Instance.GetData(item);
            // The icon comes from the item's default skin, not from any skin the player may have
            // applied.
            string      icon                = SkinDataManager.Instance.GetData(data.mDefaultSkin).mIcon;
            return AssetBundleManager.Instance.Retrieve(AssetBundleNames.Icon).GetAsset<Sprite>(icon);
        }

        protected override void OnSelectCategory(string category) {
            if (mMeleeTypeTable.ContainsKey(category)) {
                MeleeType           type        = mMeleeTypeTable[category];

                List<uint>          melees      = new List<uint>();

                foreach (KeyValuePair<uint, MeleeData> pair in MeleeDataManager.Instance.GetDataList()) {
                    // Sub types are stored as plain ints, so the enum is cast before comparing;
                    // for example, MT_MACHETE matches only entries whose mSubType holds its
                    // numeric value.
                    if (pair.Value.mSubType == (int)type) {
                        melees.Add(pair.Key);
                    }
                }

                mItemWidget.SetupItems(melees);
                // The skin widget is switched off each time the item list is rebuilt.
                mItemSkinWidget.SetActive(false);
            }
            else {
                Debug.LogError("Unknown Melee Type");
            }
        }
    }
}
