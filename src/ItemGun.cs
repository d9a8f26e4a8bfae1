/*
 * Represents a gun whose working stats are rebuilt into mStats from either the base GunData or,
 * when modified, the GunModifyData of the same kind. The result is then raised by the skin's
 * damage attribute and by every attached item's stats. Attachment slots are indexed by positions
 * in the data's attachment list, and any change to modification or skin goes through RecalcStats.
 * Read restores count and skin through the base, then the modification flag, then the loaded ammo,
 * so the stream must follow that order.
 */
using System.IO;
using System.Collections.Generic;
using UnityEngine;

namespace CS
{
    //! @brief 총 아이템 정보를 관리한다.
    public class ItemGun : ItemSkinnable
    {
        protected GunData                       mData = null;    //!< 총 아이템 데이타.
        /// <summary>
        /// When non-null, RecalcStats takes its base values from this record instead of mData,
        /// while the attachment layout and kind still come from mData.
        /// </summary>
        protected GunModifyData                 mModifyData = null;   //!< 개조된 아이템의 총 아이템 데이타로 mData Override 한다
        protected uint                          mAmmo = 0;    //!< 장전되어 있는 탄약 갯수.
        /// <summary>
        /// Replaced by a fresh object on each RecalcStats, so a reference taken from GetStats
        /// earlier keeps the old values.
        /// </summary>
        protected GunStats                      mStats = new GunStats();    //!< 총 아이템의 실제 능력치.
        /// <summary>
        /// Slot positions line up with indexes of mData.mAttachments, and GetAttachmentSlot refuses
        /// positions past that length.
        /// </summary>
        protected ItemSlotManager               mAttachments = new ItemSlotManager();    //!< 총 아이템의 부착 슬롯.
        public ItemGun(uint id, uint kind)
            : base(id, ItemType.IT_GUN)
        {
            mData = GunDataManager.Instance.GetData(kind);
            // Stats are computed right away with no skin and no modification, so they equal the
            // plain data values until SetSkin, SetModify or Read run.
            RecalcStats();
        }
        public GunData GetData()
        {
            return mData;
        }
        public GunModifyData GetModifyData()
        {
            return mModifyData;
        }
        //! @brief 총 아이템이 개조 되어 있는지 설정한다.
        public void SetModify(bool modify)
        {
            // The modify record is looked up by the gun's own kind, and passing false drops it;
            // either way the stats are rebuilt.
            if (modify == true)
                mModifyData = GunModifyDataManager.Instance.GetData(mData.mKind);
            else
                mModifyData = null;

            RecalcStats();
        }
        //! @brief 총 아이템의 능력치를 반환한다.
        public GunStats GetStats()
        {
            return mStats;
        }
        //! @brief 총 아이템에 부착되어 있는 부착물 타입이 일치하는지 알려준다. ex) 소음기...
        public bool HasAttachMentType(ushort type)
        {
            // Walks every attachment position and returns true at the first attached item whose
            // sub type equals type; empty slots and non-attachment items are skipped.
            if (mData != null && mData.mAttachments != null)
            {
                for (ushort i = 0; i < mData.mAttachments.Length; ++i)
                {
                    ItemAttachment attachMent = GetAttachmentSlot(i).GetItem() as ItemAttachment;
                    if (attachMent != null && attachMent.GetSubType() == type)
                    {
                        return true;
                    }
                }                
            }
            return false;
        }
        //! @brief 아이템의 기본 능력치와 부착물의 능력치를 계산해서 단일 능력치에 설정 한다
        public void RecalcStats()
        {
            // Starting from a new GunStats stops bonuses from a previous call from piling up. For
            // example, calling twice with a +10 magazine attachment still yields base + 10, not
            // base + 20.
            mStats = new GunStats();

            //아이템의 기본 능력치를 계산
            if (mModifyData != null)
            {
                //개조 능력치 - 개조후 GunModifyData의 능력치가 0인 경우도 있을 것으로 보임 (ex:탄창)
                mStats.mMagazineSize        = mModifyData.mMagazineSize;
                mStats.mReloadTime          = mModifyData.mReloadTime;
                mStats.mShotSize            = mModifyData.mShotSize;
                mStats.mFireRecoveryTime    = mModifyData.mFireRecoveryTime; 
                mStats.mDriftMin            = mModifyData.mDriftMin; 
                mStats.mDriftMax            = mModifyData.mDriftMax; 
                mStats.mDriftRecoverySpeed  = mModifyData.mDriftRecoverySpeed; 
                mStats.mFireDrift           = mModifyData.mFireDrift;
                //관리가 GunModifyData도 기본 능력치로 설정
                mStats.mEffectiveRange      = mModifyData.mRange;
                mStats.mRange               = mModifyData.mRange;
                mStats.mBulletSpeed         = mModifyData.mBulletSpeed;
                mStats.mDamage              = mModifyData.mDamage;
                mStats.mCriticalChance      = mModifyData.mCriticalChance;
                mStats.mArmorPenetration    = mModifyData.mArmorPenetration;

                //Function Parameter 복사
                for (ushort i = 0; i < mStats.mSpecialFunctionData.Length; ++i)
                    mStats.mSpecialFunctionData[i] = mModifyData.mSpecialFunctionData[i];
            }
            else
            {
                // An unmodified gun copies every base value from mData. Both branches fill the
                // same fields, so a stat added to one branch must be added to the other.
                mStats.mMagazineSize        = mData.mMagazineSize;
                mStats.mReloadTime          = mData.mReloadTime;
                mStats.mShotSize            = mData.mShotSize;
                mStats.mFireRecoveryTime    = mData.mFireRecoveryTime;
                mStats.mDriftMin            = mData.mDriftMin;
                mStats.mDriftMax            = mData.mDriftMax;
                mStats.mDriftRecoverySpeed  = mData.mDriftRecoverySpeed;
                mStats.mFireDrift           = mData.mFireDrift;
                // Effective range and range both begin at the same data range; attachments then
                // adjust them separately through IS_RANGE_EFFECTIVE and IS_RANGE.
                mStats.mEffectiveRange      = mData.mRange;
                mStats.mRange               = mData.mRange;
                mStats.mBulletSpeed         = mData.mBulletSpeed;
                mStats.mDamage              = mData.mDamage;
                mStats.mCriticalChance      = mData.mCriticalChance;
                mStats.mArmorPenetration    = mData.mArmorPenetration;

                //Function Parameter 복사
                for (ushort i = 0; i < mStats.mSpecialFunctionData.Length; ++i)
                    mStats.mSpecialFunctionData[i] = mData.mSpecialFunctionData[i];
            }

            //스킨추가 능력치.
            mStats.mDamage += mStats.mDamage * GetSkinAttribute(SkinAttribute.SA_DAMAGE);

            //부착물 능력치 적용.
            for (ushort i = 0; i < mData.mAttachments.Length; ++i)
            {
                // Skin damage has already been applied as a share of the base damage (40 with
                // attribute 0.1 gives 44). Attachment damage added below is flat and is not scaled
                // by the skin. Each attachment position is read in order, and empty slots and
                // non-attachment items are skipped.
                ItemAttachment attachMent = GetAttachmentSlot(i).GetItem() as ItemAttachment;
                if (attachMent != null)
                {
                    AttachmentData attachMentData = attachMent.GetData();
                    // Every stat entry of the attachment is applied, so one attachment can change
                    // several fields, and two attachments with the same stat type add together.
                    for (ushort j = 0; j < attachMentData.mStats.Length; ++j)
                    {
                        if (attachMentData.mStats[j].mType == (int)ItemStat.IS_MAGAZINE_SIZE)
                        {
                            // Integer stats take the value cast to uint, so 10.7 adds 10.
                            mStats.mMagazineSize += (uint)attachMentData.mStats[j].mValue;
                        }
                        else if (attachMentData.mStats[j].mType == (int)ItemStat.IS_RELOAD_TIME)
                        {
                            mStats.mReloadTime += attachMentData.mStats[j].mValue;
                        }
                        else if (attachMentData.mStats[j].mType == (int)ItemStat.IS_SHOT_SIZE)
                        {
                            mStats.mShotSize += (uint)attachMentData.mStats[j].mValue;
                        }
                        else if (attachMentData.mStats[j].mType == (int)ItemStat.IS_FIRE_RECOVERY_TIME)
                        {
                            mStats.mFireRecoveryTime += attachMentData.mStats[j].mValue;
                        }
                        else if (attachMentData.mStats[j].mType == (int)ItemStat.IS_RANGE_DRIFT_MIN)
                        {
                            mStats.mDriftMin += attachMentData.mStats[j].mValue;
                        }
                        else if (attachMentData.mStats[j].mType == (int)ItemStat.IS_RANGE_DRIFT_MAX)
                        {
                            mStats.mDriftMax += attachMentData.mStats[j].mValue;
                        }
                        else if (attachMentData.mStats[j].mType == (int)ItemStat.IS_EFFECTIVE_DRIFT)
                        {
                            mStats.mDriftRecoverySpeed += attachMentData.mStats[j].mValue;
                        }
                        else if (attachMentData.mStats[j].mType == (int)ItemStat.IS_FIRE_DRIFT)
                        {
                            mStats.mFireDrift += attachMentData.mStats[j].mValue;
                        }
                        else if (attachMentData.mStats[j].mType == (int)ItemStat.IS_TRACE_SPEED)
                        {
                            // Trace speed counts only for guns whose mSpecialFunction is 1, and it
                            // then goes into entry 2 of the special function data; otherwise the
                            // entry is ignored.
                            if (mData.mSpecialFunction == 1)
                            {
                                mStats.mSpecialFunctionData[2] += attachMentData.mStats[j].mValue;
                            }
                        }
                        else if (attachMentData.mStats[j].mType == (int)ItemStat.IS_RANGE_EFFECTIVE)
                        {
                            mStats.mEffectiveRange += attachMentData.mStats[j].mValue;
                        }
                        else if (attachMentData.mStats[j].mType == (int)ItemStat.IS_RANGE)
                        {
                            mStats.mRange += attachMentData.mStats[j].mValue;
                        }
                        else if (attachMentData.mStats[j].mType == (int)ItemStat.IS_BULLET_SPEED)
                        {
                            mStats.mBulletSpeed += attachMentData.mStats[j].mValue;
                        }
                        else if (attachMentData.mStats[j].mType == (int)ItemStat.IS_DAMAGE_GUN)
                        {
                            // A flat bonus added after the skin share, so 44 + 5 gives 49.
                            mStats.mDamage += attachMentData.mStats[j].mValue;
                        }
                        else if (attachMentData.mStats[j].mType == (int)ItemStat.IS_CRITICAL_RATE)
                        {
                            mStats.mCriticalChance += attachMentData.mStats[j].mValue;
                        }
                        else if (attachMentData.mStats[j].mType == (int)ItemStat.IS_ARMOR_PENETRATION)
                        {
                            mStats.mArmorPenetration += attachMentData.mStats[j].mValue;
                        }
                    }
                }
            }
        }
        public uint GetAmmo()
        {
            return mAmmo;
        }
        //! @brief 탄창의 남은 용량을 계산한다.
        public uint GetAmmoCapacity(uint extraMagazineSize = 0)
        {
            // With magazine 30 and extraMagazineSize 5 the size is 35. With 20 loaded it returns
            // 15, and with 40 loaded it returns 0 rather than wrapping the unsigned subtraction.
            uint magazineSize = (mStats.mMagazineSize + extraMagazineSize);

            if (mAmmo < magazineSize)
                return magazineSize - mAmmo;

            return 0;
        }
        
        public void SetAmmo(uint ammo)
        {
            mAmmo = ammo;
        }
        //! @brief 탄을 소모 한다.
        public void ConsumeAmmo()
        {
            // The guard keeps the unsigned count from wrapping below zero, so firing with an empty
            // magazine leaves it at 0.
            if (mAmmo > 0)
            {
                mAmmo--;
            }
        }
        //! @brief 총 아이템의 부착물 슬롯을 관리하는 객체를 반환한다.
        public ItemSlotManager GetAttachmentSlots()
        {
            return mAttachments;
        }
        //! @brief 총 아이템의 부착물 슬롯을 반환한다.
        public ItemSlot GetAttachmentSlot(ushort pos)
        {
            // Positions at or beyond the data's attachment count return null, so loops bounded by
            // mData.mAttachments.Length get a slot at every index.
            if (pos < mData.mAttachments.Length)
                return mAttachments.GetSlot(pos);
            return null;
        }
        //! @brief 아이템 완전 호환(타입과 서브타입이 같은)인 슬롯을 반환한다.
        public ItemSlot GetAttachmentSlotForItem(ItemAttachment item)
        {
            ItemSlot attachmentSlot = null;
            // Returns the first position that Utility.IsSuitable accepts for this attachment's
            // data, whether or not it is occupied, and null when none fits.
            for (ushort i = 0; i < mData.mAttachments.Length; ++i)
            {
                if (Utility.IsSuitable(item.GetData(), mData, i))
                {
                    attachmentSlot = GetAttachmentSlot(i);
                    break;
                }
            }
            return attachmentSlot;
        }
        //! @brief 아이템 완전 호환인 비어 있는 슬롯을 반환한다.
        public ItemSlot GetFreeAttachmentSlotForItem(ItemAttachment item)
        {
            ItemSlot attachmentSlot = null;
            // Like GetAttachmentSlotForItem but skips compatible slots that already hold an item.
            // Null means every compatible slot is full or none exists.
            for (ushort i = 0; i < mData.mAttachments.Length; ++i)
            {
                if (Utility.IsSuitable(item.GetData(), mData, i))
                {
                    var slot = GetAttachmentSlot(i);
                    if (slot.GetItem() == null)
                    {
                        attachmentSlot = slot;
                        break;
                    }
                }
            }
            return attachmentSlot;
        }
        //! @brief 총 아이템이 가진 부착물들을 반환한다.
        public void GetAttachments(List<Item> items)
        {
            // The caller supplies the list that receives the attached items.
            mAttachments.GetItems(items);
        }
        //! @brief 총 아이템의 부착물들을 모두 비운다.
        public void ClearAttachments()
        {
            mAttachments.ClearItems();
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
            // The base read consumes the count and the skin block, which already runs ApplySkin
            // and RecalcStats. The modification flag follows, and SetModify recalculates again
            // with both in place.
            base.Read(br);

            bool mod = br.ReadBoolean();
            SetModify(mod);

            // Loaded ammo is the last field of the stream and is stored as read.
            mAmmo = br.ReadUInt32();
        }
        protected override void ApplySkin()
        {
            // Cleared first so that a failed lookup for the set skin falls back to the default
            // skin rather than keeping the old one.
            mSkinData = null;
            if (mSkin != null)
                mSkinData = SkinDataManager.Instance.GetData(mSkin.mKind);

            if (mSkinData == null)
                mSkinData = SkinDataManager.Instance.GetData(mData.mDefaultSkin);

            // Stats are rebuilt because damage depends on the skin's SA_DAMAGE attribute.
            RecalcStats();
        }
    }
}
