/*
 * Base for items whose look comes from a skin: it holds the optional SkinStats and the SkinData
 * resolved from it, and serves model and icons from that SkinData. Setting a skin, directly or
 * through Read, calls the subclass's ApplySkin. That call fills mSkinData and may recalculate
 * stats.
 */
using System.IO;
using UnityEngine;

namespace CS
{
    //! @brief 스킨이 적용 가능한 아이템 정보를 관리한다.
    public abstract class ItemSkinnable : Item
    {
        protected SkinStats       mSkin = null;    //!< 스킨 능력치.
        protected SkinData        mSkinData = null;    //!< 스킨 데이타.
        public ItemSkinnable(uint id, ItemType type)
            : base(id, type)
        {
            
        }
        //! @brief 스킨 능력치를 반환한다.
        public SkinStats GetSkin()
        {
            return mSkin;
        }
        //! @brief 스킨 능력치를 설정한다.
        public void SetSkin(SkinStats skin)
        {
            mSkin = skin;
            ApplySkin();
        }
        //! @brief 스킨 속성을 반환한다.
        public float GetSkinAttribute(SkinAttribute attribute)
        {
            float result = 0.0f;
            // Without a skin every attribute counts as 0, so a bonus such as damage * attribute
            // adds nothing.
            if (mSkin != null)
                result = Utility.GetSkinAttribute(mSkin, attribute);
            
            return result;
        }
        //! @brief 스킨 데이타 반환한다.
        public SkinData GetSkinData()
        {
            return mSkinData;
        }
        public override string GetModel(BodyType body)
        {
            // Reads mSkinData, which only ApplySkin fills, so SetSkin or Read must have run first.
            return mSkinData.mModel[(ushort)body];
        }
        public override string GetIcon()
        {
            return mSkinData.mIcon;
        }
        public override string GetExhibitIcon()
        {
            return mSkinData.mExhibitIcon;
        }

        public override void Read(BinaryReader br)
        {
            base.Read(br);

            SkinStats skin = null;
            // The stream holds a presence flag, followed by the skin fields only when it is true.
            // A false flag still calls SetSkin(null), so ApplySkin falls back to the default skin.
            bool exist = br.ReadBoolean();
            if (exist)
            {
                skin = new SkinStats();
                skin.Read(br);
            }
            SetSkin(skin);
        }
        //! @brief 아이템에 스킨을 적용한다.
        protected abstract void ApplySkin();
    }
}
