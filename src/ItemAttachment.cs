/*
 * Represents a gun attachment backed by an AttachmentData record looked up by kind. ItemGun reads
 * its data to add stat bonuses and reads its sub type to check attachment types. It uses the
 * single-stack limit and has no exhibit or flat icon.
 */
using UnityEngine;

namespace CS
{
    //! @brief 부착물 아이템 정보를 관리한다.
    public class ItemAttachment : Item
    {
        protected AttachmentData                mData;  //!< 부착물 아이템 데이타.
        public ItemAttachment(uint id, uint kind)
            : base(id, ItemType.IT_ATTACHMENT)
        {
            mData = AttachmentDataManager.Instance.GetData(kind);
        }
        //! @brief 부착물 아이템 데이타 반환한다.
        public AttachmentData GetData()
        {
            return mData;
        }
        //! @brief 부착물의 능력치를 반환한다.
        public float GetStat(ItemStat stat)
        {
            float value = 0f;
            // Scans the stat list in order and returns the value of the first entry whose type
            // matches, or 0 when none does. For example, stats {range 5, damage 2} asked for
            // reload time give 0, and a duplicated type yields only its first value.
            for (ushort i = 0; i < mData.mStats.Length; ++i)
            {
                if ((ItemStat)mData.mStats[i].mType == stat)
                {
                    value = mData.mStats[i].mValue;
                    break;
                }
            }

            return value;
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
        public override uint GetStackable()
        {
            // Uses the shared single-stack limit whatever the kind, instead of a value from the
            // data record.
            return Defines.ITEM_STACK_SINGLE;
        }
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
