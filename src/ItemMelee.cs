using System.IO;
using UnityEngine;

namespace CS
{
    //! @brief 근접 무기 아이템 정보를 관리한다.
    public class ItemMelee : ItemSkinnable
    {
        protected MeleeData                       mData = null;    //!< 근접 무기 아이템 데이타.
        protected MeleeStats                      mStats = new MeleeStats();    //!< 근접 무기 아이템의 실제 능력치.
        public ItemMelee(uint id, uint kind)
            : base(id, ItemType.IT_MELEE)
        {
            mData = MeleeDataManager.Instance.GetData(kind);
            // Computed at build time with no skin; ApplySkin rebuilds it later.
            RecalcStats();
        }
        public MeleeData GetData()
        {
            return mData;
        }
        //! @brief 근접 무기 아이템의 능력치를 반환한다.
        public MeleeStats GetStats()
        {
            return mStats;
        }
        //! @brief 근접 무기 아이템의 기본 능력치와 스킨 능력치를 계산해서 단일 능력치에 설정 한다
        public void RecalcStats()
        {
            mStats = new MeleeStats();
            // Rebuilt from the base data each time, so the skin bonus is never added twice.
            mStats.mDamage = mData.mDamage;

            //스킨추가 능력치.
            mStats.mDamage += mStats.mDamage * GetSkinAttribute(SkinAttribute.SA_DAMAGE);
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

            if (mSkinData == null)
                mSkinData = SkinDataManager.Instance.GetData(mData.mDefaultSkin);

            // Recalculated because the new skin may change the damage bonus.
            RecalcStats();
        }
    }
}
