/*
 * Drives a customization screen that lists guns and melee weapons together. Initialise builds one
 * category list from both type tables, gun categories first, and then triggers the default
 * selections. Choosing a category switches the skin widget's applicable type between gun and melee
 * and fills the item widget with matching ids. GetItemIcon later reads that same type to decide
 * which data manager resolves an id. The skin type set by the last OnSelectCategory is therefore
 * the state that ties the two methods together.
 */
using System.Collections.Generic;

using UnityEngine;

namespace CS {
               
    public class GUIEntityCustomizableWeapon : GUIEntityCustomizableItem {

        /// <summary>
        /// Gun categories map to GunType; the same key must not also appear in the melee table,
        /// because the gun table is checked first everywhere and would shadow it.
        /// </summary>
        protected Dictionary<string, GunType>               mGunTypeTable                               = new Dictionary<string, GunType>() {
            { "pistol", GunType.GT_PISTOL },
            { "sub machine gun", GunType.GT_SUBMACHINE_GUN },
            { "rifle", GunType.GT_RIFLE },
            { "shot gun", GunType.GT_SHOTGUN },
            { "sniper rifle", GunType.GT_SNIPER_RIFLE },
            { "light machine gun", GunType.GT_LIGHT_MACHINE_GUN },
            { "rpg", GunType.GT_RPG },
        };

        /// <summary>
        /// Melee categories share the screen with guns but switch the skin type to SAT_MELEE when
        /// chosen.
        /// </summary>
        protected Dictionary<string, MeleeType>             mMeleeTypeTable                             = new Dictionary<string, MeleeType>() {
            { "machete", MeleeType.MT_MACHETE },
        };

        public override void Initialise() {
            base.Initialise();

            // The skin widget starts in the gun mode, so GetItemIcon resolves ids through
            // GunDataManager until a melee category is chosen.
            mItemSkinWidget.Initialise(this, SkinApplicableType.SAT_GUN);

            List<string>    categories                                  = new List<string>();

            foreach (KeyValuePair<string, GunType> pair in mGunTypeTable) {
                categories.Add(pair.Key);                
            }

            // Melee categories are appended after all gun categories, so guns come first in the
            // list given to the widget.
            foreach (KeyValuePair<string, MeleeType> pair in mMeleeTypeTable) {
                categories.Add(pair.Key);                
            }

            mCategoryWidget.SetupCategories(categories);
            mCategoryWidget.DefaultSelect();

            DefaultSelect();
        }
        
        public override Sprite GetCategoryIcon(string category) {
            // The gun table is tried before the melee table, and a name in neither gives null.
            if (mGunTypeTable.ContainsKey(category)) {
                string  icon                = Utility.GetGunTypeIcon(mGunTypeTable[category]);
                return  AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<Sprite>(icon);
            }
            else if (mMeleeTypeTable.ContainsKey(category)) {
                string  icon                = Utility.GetMeleeTypeIcon(mMeleeTypeTable[category]);
                return  AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<Sprite>(icon);
            }

            return null;
        }

        public override Sprite GetItemIcon(uint item) {
            // Any skin type other than SAT_GUN is treated as melee, so the id must belong to
            // whichever list was built last.
            switch (mItemSkinWidget.GetSkinApplicableType()) {
                case SkinApplicableType.SAT_GUN: {
                        GunData data    = GunDataManager.Instance.GetData(item);
                        string icon     = SkinDataManager.Instance.GetData(data.mDefaultSkin).mIcon;
                        return AssetBundleManager.Instance.Retrieve(AssetBundleNames.Icon).GetAsset<Sprite>(icon);
                    }

                default: {
                        MeleeData data  = MeleeDataManager.Instance.GetData(item);
                        string icon     = SkinDataManager.Instance.GetData(data.mDefaultSkin).mIcon;
                        return AssetBundleManager.Instance.Retrieve(AssetBundleNames.Icon).GetAsset<Sprite>(icon);
                    }
            }
        }

        protected override void OnSelectCategory(string category) {
            if (mGunTypeTable.ContainsKey(category)) {
                // The skin type is set before the list is built, so that GetItemIcon looks up
                // these ids in the gun data rather than the melee data.
                mItemSkinWidget.SetSkinApplicableType(SkinApplicableType.SAT_GUN);

                GunType              type            = mGunTypeTable[category];

                List<uint>           guns            = new List<uint>();

                foreach (KeyValuePair<uint, GunData> pair in GunDataManager.Instance.GetDataList()) {
                    // Gun sub types are ints compared against the cast enum value.
                    if (pair.Value.mSubType == (int)type) {
                        guns.Add(pair.Key);
                    }
                }

                mItemWidget.SetupItems(guns);
                mItemSkinWidget.SetActive(false);
            }
            else if (mMeleeTypeTable.ContainsKey(category)) {
                // The type is switched to melee first, for the same reason as in the gun branch.
                mItemSkinWidget.SetSkinApplicableType(SkinApplicableType.SAT_MELEE);

                MeleeType           type        = mMeleeTypeTable[category];

                List<uint>          melees      = new List<uint>();

                foreach (KeyValuePair<uint, MeleeData> pair in MeleeDataManager.Instance.GetDataList()) {
                    if (pair.Value.mSubType == (int)type) {
                        melees.Add(pair.Key);
                    }
                }

                mItemWidget.SetupItems(melees);
                mItemSkinWidget.SetActive(false);
            }
            else {
                // Reached for any name found in neither table; no list is rebuilt and the skin
                // type stays as before.
                Debug.LogError("Unknown Gun Type");
            }
        }
    }
}
