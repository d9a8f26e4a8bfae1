using System.Collections.Generic;
using UnityEngine;

namespace CS
{
    //! @brief 방어구 아이템 정보를 관리한다.
    public class ItemArmor : ItemEquipment
    {
        //ItemEquipment의 mData.mStats.mValue는 내구도의 최대치 이기 때문에, mMaxDurability는 내구도에 영향을 주는 배지, 스킨등을 적용한 최대치가 된다.
        protected float mMaxDurability = 0f;    //!< 방어구의 최대 내구도.
        /// <summary>
        /// Current durability; it is always kept between 0 and mMaxDurability by CalcMaxDurability
        /// and TakeDamage.
        /// </summary>
        protected float mDurability = 0f;    //!< 방어구의 내구도.
        //ItemEquipment의 mData.mStats.mValue는 데미지감소량 이기 때문에, mDamageReduction는 데미지 감소량에 영향을 주는 배지, 스킨등을 적용한 값이 된다.
        protected float mDamageReduction = 0f;    //!< 방어구의 데미지 감소량.
        public ItemArmor(uint id, EquipmentData data)
            : base(id, data)
        {
            // A new armor piece starts at full durability because the ratio is taken as 1 while
            // the maximum is still 0.
            CalcMaxDurability(null);    //캐릭터가 착용하지 않은 상태이므로 배지 효과는 없다고 보고 계산.
            CalcDamageReduction();    //스킨은 능력치가 강화되지 않는다.
        }
        //! @brief 방어구의 최대 내구도를 반환한다.
        public float GetMaxDurability()
        {
            return mMaxDurability;
        }
        //! @brief 방어구의 내구도를 반환한다.
        public float GetDurability()
        {
            return mDurability;
        }
        //! @brief 방어구가 파괴되었는지 알린다.
        public bool IsBroken()
        {
            return mDurability <= 0f;
        }
        //! @brief 방어구에 데미지를 가한다(내구도 감소).
        public void TakeDamage(float damage)
        {
            // Clamped at 0 so that IsBroken stays true and later ratios are not negative.
            mDurability = Mathf.Max(0f, mDurability - damage);
        }
        //! @brief 방어구의 데미지 감소량을 반환한다.
        public float GetDamageReduction()
        {
            return mDamageReduction;
        }
        //! @brief 캐릭터가 루팅하거나 착용했을때 아이템에 반영할 것은 한다.
        public override void HandleLootToUnit(Unit unit)
        {
            // Picking up or wearing the armor adds the unit's badge bonus to the maximum while
            // keeping the current ratio.
            CalcMaxDurability(unit);
        }
        //! @brief 캐릭터가 드랍하거나 탈착했을때 아이템에 반영할 것은 한다.
        public override void HandleDropFromUnit(Unit unit)
        {
            CalcMaxDurability(null);    //캐릭터가 착용하지 않은 상태이므로 배지 효과는 없다고 보고 계산.
        }
        //! @brief 아이템에 스킨을 적용한다.
        protected override void ApplySkin()
        {
            base.ApplySkin();
            CalcMaxDurability(null); //캐릭터가 착용하지 않은 상태이므로 배지 효과는 없다고 보고 계산.
        }
        //! @brief 방어구의 내구도를 계산한다.
        protected void CalcMaxDurability(Unit unit)
        {
            // Keeps the current fraction through the recalculation; with 50 of 100 and a new
            // maximum of 120, durability becomes 60.
            float currentRatio = !Mathf.Approximately(mMaxDurability, 0) ? (mDurability / mMaxDurability) : 1f;
            //ItemEquipment의 mData.mStats.mValue는 내구도의 최대치 이기 때문에 mData.mStats.mValue를 계산에 적용한다.
            float durability = GetStat(ItemStat.IS_DURABILITY);

            //스킨추가 능력치.
            float skinAttribute = GetSkinAttribute(SkinAttribute.SA_DURABILITY);

            //배지 내구도 추가 능력치.
            float badgeAbility = 0f;
            if(unit != null)
            {
                KeyValuePair<BadgeAbilityData, float> badgeAbilityTuple = unit.HasBadgeAbility(BadgeAbilityKind.BAK_1);
                if(badgeAbilityTuple.Key != null)
                    badgeAbility += badgeAbilityTuple.Value;
            }

            // The badge bonus scales the base stat and the skin bonus is added after; base 100,
            // badge 0.2 and skin 10 give 130.
            mMaxDurability = (durability * (1f + badgeAbility)) + skinAttribute;
            mDurability = mMaxDurability * currentRatio;
        }
        //! @brief 데미지 감소량을 계산한다.
        protected void CalcDamageReduction()
        {
            //ItemEquipment의 mData.mStats.mValue는 데미지감소량 이기 때문에 mData.mStats.mValue를 계산에 적용한다.
            mDamageReduction = GetStat(ItemStat.IS_DAMAGE_REDUCTION);    //스킨은 능력치가 강화되지 않는다.
        }
    }
}
