/*
 * Wraps the ammunition record looked up by kind and serves its name, sub type, stack limit, model
 * and icon through the Item interface. It reads model and icon straight from that record instead
 * of from a skin. Its stack limit also comes from the data, so ammunition counts can pile up in
 * one slot.
 */
using UnityEngine;

namespace CS
{
    //! @brief 탄약 아이템 정보를 관리한다.
    public class ItemAmmunition : Item
    {
        protected AmmunitionData                mData;  //!< 탄약 아이템 데이타.
        public ItemAmmunition(uint id, uint kind)
            : base(id, ItemType.IT_AMMUNITION)
        {
            mData = AmmunitionDataManager.Instance.GetData(kind);
        }
        //! @brief 탄약 아이템 데이타 반환한다.
        public AmmunitionData GetData()
        {
            return mData;
        }

        public override uint GetKind()
        {
            return mData.mKind;
        }
        public override string GetName()
        {
            return mData.mName;
        }
        public override ushort GetSubType()
        {
            return mData.mSubType;
        }
        /// <summary>
        /// The limit is taken per kind from the data record rather than from the shared
        /// single-stack value.
        /// </summary>
        public override uint GetStackable()
        {
            return mData.mStackable;
        }
        /// <summary>
        /// The body type is ignored, so every body gets the same model.
        /// </summary>
        public override string GetModel(BodyType body)
        {
            return mData.mModel;
        }
        public override string GetIcon()
        {
            return mData.mIcon;
        }
        public override string GetExhibitIcon()
        {
            return string.Empty;
        }
        public override string GetFlatIcon()
        {
            return string.Empty;
        }
    }
}
