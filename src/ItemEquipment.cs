using System.IO;
using UnityEngine;

namespace CS
{
    //! @brief 장비 아이템 정보를 관리한다.
    public class ItemEquipment : ItemSkinnable
    {
        protected EquipmentData                mData = null;    //!< 장비 아이템 데이타.
        protected ushort                       mCapacity = 0;    //!< 장비 아이템이 제공하는 용량.
        protected BodyType                     mBody;  //!< 착용한 캐릭터의 몸타입.
        public ItemEquipment(uint id, EquipmentData data)
            : base(id, ItemType.IT_EQUIPMENT)
        {
            mData = data;
            // Capacity is read once when the item is built and is not changed later.
            mCapacity = (ushort)GetStat(ItemStat.IS_CAPACITY);

            //캐릭터가 착용하지 않은 상태이므로 몸타입에 맞는 장비 스킨 적용은 하지 않는다. 
        }
        //! @brief 장비 아이템 데이타를 반환한다.
        public EquipmentData GetData()
        {
            return mData;
        }
        //! @brief 장비의 능력치를 반환한다.
        public float GetStat(ItemStat stat)
        {
            float value = 0f;
            // Returns the first entry that matches the stat, or 0 when the stat is not listed.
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
        //! @brief 장비가 제공하는 용량을 반환한다.
        public ushort GetCapacity()
        {
            return mCapacity;
        }
        //! @brief 착용한 캐릭터의 몸타입을 반환한다.
        public BodyType GetBody()
        {
            return mBody;
        }
        //! @brief 착용한 캐릭터의 몸타입을 설정한다.
        public void SetBody(BodyType body)
        {
            mBody = body;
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
            // The body type is read before the skin is applied because the default skin is chosen
            // per body type.
            BodyType mBody = (BodyType)br.ReadUInt16();
            SetBody(mBody);

            // Applies the skin a second time, after the base Read already did it, now that mBody
            // is set.
            ApplySkin();
        }
        //! @brief 캐릭터가 루팅하거나 착용했을때 아이템에 반영할 것은 한다.
        public virtual void HandleLootToUnit(Unit unit)
        {
        }
        //! @brief 캐릭터가 드랍하거나 탈착했을때 아이템에 반영할 것은 한다.
        public virtual void HandleDropFromUnit(Unit unit)
        {
        }
        protected override void ApplySkin()
        {
            mSkinData = null;
            if (mSkin != null)
                mSkinData = SkinDataManager.Instance.GetData(mSkin.mKind);

            if (mSkinData == null)
                mSkinData = SkinDataManager.Instance.GetData(mData.mDefaultSkin[(ushort)mBody]);
        }
    }
}
