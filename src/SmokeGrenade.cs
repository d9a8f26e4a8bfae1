/*
 * Implements a smoke grenade whose cloud grows in steps after exploding and covers positions
 * within its current radius until the duration runs out. Explode records the centre and enters
 * EFFECT. Update then enlarges mRange once per ExpandPeriod up to MaxRange, and asks
 * SmokeGrenadeVisual.Expand to scatter puffs around the new radius.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CS {
    public class SmokeGrenade : Throwable {
        public enum StatField {
            MaxRange,
            Duration,
            ExpandPeriod,
            ExpandDist
        }

        protected float mDuration;
        protected float mRange;
        protected float mExpandDelta;
        protected Vector3 mEffectPosition = Vector3.zero;

        public SmokeGrenade(Unit thrower, uint id) : base(thrower, id, false) {
            mDuration = mData.mStats[(int)StatField.Duration] * (1 + thrower.GetThrowableDurationBonus());
            mVisual = new SmokeGrenadeVisual(this);
        }

        public override void Update(float deltaTime) {
            base.Update(deltaTime);
            if(mState == State.EFFECT) {
                if(mStateDelta > mDuration) {
                    SetState(State.EXPIRE);
                } else {
                    mExpandDelta += deltaTime;
                    if(mExpandDelta > mData.mStats[(int)StatField.ExpandPeriod]) {
                        // Each step adds ExpandDist times MaxRange: with MaxRange 10 and
                        // ExpandDist 0.25, the radius goes 2.5, 5, 7.5, 10 and then stays there.
                        mRange += mData.mStats[(int)StatField.MaxRange] * mData.mStats[(int)StatField.ExpandDist];
                        mRange = Mathf.Min(mRange, mData.mStats[(int)StatField.MaxRange]);
                        (mVisual as SmokeGrenadeVisual).Expand(mRange);
                        // Restarting at zero discards any time beyond the period.
                        mExpandDelta = 0.0f;
                    }
                }
            }
        }

        public override void Explode(Vector3 position) {
            base.Explode(position);
            mEffectPosition = position;
            SetState(State.EFFECT);
            (mVisual as SmokeGrenadeVisual).Expand(mRange);
        }

        public Vector3 GetEffectPosition() {
            return mEffectPosition;
        }

        public float GetRange() {
            return mRange;
        }

        public bool IsCovered(Vector3 position) {
            // Covers only during EFFECT, and the distance check is strict, so a point exactly on
            // the edge is not covered.
            return mState == State.EFFECT && Vector3.Distance(mEffectPosition, position) < mRange;
        }

    }

    public class SmokeGrenadeVisual : ThrowableVisual {
        protected float mLastExpand = float.MinValue;
        protected List<GameObject> mEmits = new List<GameObject>();

        public SmokeGrenadeVisual(Throwable throwable) : base(throwable) {
        }

        public override void Destroy() {
            base.Destroy();
            foreach(var emit in mEmits) {
                Utility.SetParticleEnabled(emit, false, false);
                GameObject.Destroy(emit, Defines.BattleEffectDuration);
            }
            mEmits.Clear();
        }

        public void Expand(float range) {
            // An unchanged radius, such as once it is capped at MaxRange, emits nothing and only
            // deactivates the grenade model.
            if(!Mathf.Approximately(mLastExpand, range)) {
                // Puffs come in multiples of three, evenly spaced: a radius of 7 gives ceil(7/3) ×
                // 3 = 9 rays 40° apart, and radius 0 at the explosion still gives one.
                int rayNums = Mathf.Max(Mathf.CeilToInt(range / 3.0f) * 3, 1);
                float rayGap = 360.0f / rayNums;
                for(int i = 0; i < rayNums; ++i) {
                    Emit(range, rayGap * i);
                }
                mLastExpand = range;
            } else if(mGameObject != null) {
                mGameObject.SetActive(false);
            }
        }

        protected void Emit(float radius, float angle) {
            if(mGameObject != null) {
                var grenade = (mThrowable as SmokeGrenade);
                radius += Random.Range(-0.75f, 0.75f);
                angle += Random.Range(-12.0f, 12.0f);
                // Puffs nearer the centre sit higher: the base height is 0.3 at radius 0 and 0 at
                // MaxRange, plus a random -0.3 to 0.7.
                float height = (1.0f - Mathf.Clamp01(radius / grenade.GetData().mStats[(int)SmokeGrenade.StatField.MaxRange])) * 0.3f + Random.Range(-0.3f, 0.7f);
                Vector3 position = grenade.GetEffectPosition() + (Quaternion.AngleAxis(angle, Vector3.up) * Vector3.forward).normalized * radius + new Vector3(0.0f, height, 0.0f);
                GameObject emit = GameObject.Instantiate(AssetBundleManager.Instance.Retrieve(AssetBundleNames.Effect).GetAsset<GameObject>("CS_Effect_Smoke_Grenade"), position, Quaternion.identity);
                mEmits.Add(emit);
            }
        }
    }

}
