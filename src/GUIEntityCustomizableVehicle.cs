/*
 * Fills a customization screen with vehicles. The keys of the type table become the categories,
 * and choosing one lists every vehicle whose sub type equals the mapped VehicleType. Category
 * icons come from the GUI bundle. Item icons come from each vehicle's default skin in the Icon
 * bundle. Selecting a category also turns off the skin widget.
 */
using System.Collections.Generic;

using UnityEngine;

namespace CS {
    
    public class GUIEntityCustomizableVehicle : GUIEntityCustomizableItem {        

        /// <summary>
        /// Keys are compared case-sensitively by the default dictionary comparer, so a category
        /// string must match exactly, for example "Van" with its capital V, or it is logged as
        /// unknown.
        /// </summary>
        protected Dictionary<string, VehicleType>           mVehicleTypeTable                           = new Dictionary<string, VehicleType>() {
            { "car", VehicleType.VT_CAR },
            { "truck", VehicleType.VT_TRUCK },
            { "Van", VehicleType.VT_VAN },
        };

        public override void Initialise() {
            base.Initialise();

            mItemSkinWidget.Initialise(this, SkinApplicableType.SAT_VEHICLE);

            List<string>    categories                                  = new List<string>();

            foreach (KeyValuePair<string, VehicleType> pair in mVehicleTypeTable) {
                categories.Add(pair.Key);
            }

            mCategoryWidget.SetupCategories(categories);
        }

        public override Sprite GetCategoryIcon(string category) {
            if (mVehicleTypeTable.ContainsKey(category)) {
                // Unknown categories skip this branch and return null.
                string  icon            = Utility.GetVehicleTypeIcon(mVehicleTypeTable[category]);
                return  AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<Sprite>(icon);
            }

            return null;
        }

        public override Sprite GetItemIcon(uint item) {
            VehicleData data                = VehicleDataManager.Instance.GetData(item);
            // The item's icon is taken from its default skin record, not from any skin currently
            // applied.
            string      icon                = SkinDataManager.Instance.GetData(data.mDefaultSkin).mIcon;
            return AssetBundleManager.Instance.Retrieve(AssetBundleNames.Icon).GetAsset<Sprite>(icon);
        }

        protected override void OnSelectCategory(string category) {
            if (mVehicleTypeTable.ContainsKey(category)) {
                VehicleType     type        = mVehicleTypeTable[category];

                List<uint>      vehicles    = new List<uint>();

                foreach (KeyValuePair<uint, VehicleData> pair in VehicleDataManager.Instance.GetDataList()) {
                    // mSubType is an int, so the enum is cast; only exact matches are listed, and
                    // a category with no matching vehicles gives an empty list.
                    if (pair.Value.mSubType == (int)type) {
                        vehicles.Add(pair.Key);
                    }
                }

                mItemWidget.SetupItems(vehicles);
                // The skin widget is hidden whenever the vehicle list is replaced.
                mItemSkinWidget.SetActive(false);
            }
            else {
                Debug.LogError("Unknown Vehicle Type");
            }
        }
    }
}
