/*
 * Represents a throwable item whose data is looked up by kind. It uses the single-stack limit and
 * takes its model and icons from the skin data that ApplySkin resolves. Setting or reading a skin
 * touches no stats, only the displayed skin.
 */
using System.IO;

namespace CS
{
    //! @brief 투척류 아이템 정보를 관리한다.
    public class ItemThrowable : ItemSkinnable
    {
        protected ThrowableData                mData;  //!< 투척류 아이템 데이타.
        public ItemThrowable(uint id, uint kind)
            : base(id, ItemType.IT_THROWABLE)
        {
            mData = ThrowableDataManager.Instance.GetData(kind);
        }
        //! @brief 투척류 아이템 데이타 반환한다.
        public ThrowableData GetData()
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
            mSkinData = null;
            if (mSkin != null)
                mSkinData = SkinDataManager.Instance.GetData(mSkin.mKind);

            // When no skin is set or its kind has no SkinData, the default skin named in the
            // throwable's data is used, so GetModel and GetIcon read that record instead.
            if (mSkinData == null)
                mSkinData = SkinDataManager.Instance.GetData(mData.mDefaultSkin);
        }
    }
}
