/*
 * Represents a consumable item whose data is looked up by kind and whose model and icons come from
 * the skin chosen in ApplySkin. Read adds nothing to the base stream layout. Applying a skin
 * changes only the displayed skin data, not any stat.
 */
using System.IO;

namespace CS
{
    //! @brief 소비 아이템 정보를 관리한다.
    public class ItemConsumable : ItemSkinnable
    {
        protected ConsumableData                mData;  //!< 소비 아이템 데이타.
        public ItemConsumable(uint id, uint kind)
            : base(id, ItemType.IT_CONSUMABLE)
        {
            mData = ConsumableDataManager.Instance.GetData(kind);
        }
        //! @brief 소비 아이템 데이타 반환한다.
        public ConsumableData GetData()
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
        public override uint GetStackable()
        {
            return Defines.ITEM_STACK_SINGLE;
        }
        public override string GetFlatIcon()
        {
            return mData.mFlatIcon;
        }

        public override void Read(BinaryReader br)
        {
            base.Read(br);
        }
        protected override void ApplySkin()
        {
            // Reset first so that a lookup miss for the set skin falls through to the data's
            // default skin instead of keeping the previous record.
            mSkinData = null;
            if (mSkin != null)
                mSkinData = SkinDataManager.Instance.GetData(mSkin.mKind);
            
            if(mSkinData == null)   
                mSkinData = SkinDataManager.Instance.GetData(mData.mDefaultSkin);
        }
    }
}
