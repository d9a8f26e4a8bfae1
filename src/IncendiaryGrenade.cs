/*
 * Defines a fire grenade and its visual. After exploding, the grenade stays in EFFECT for a scaled
 * duration before expiring, and the visual shows a fuse, a blast and a burning area for that time.
 * Explode switches the logic to EFFECT, and Update expires it once the state time exceeds the
 * duration plus Throwable.DestroyDelay. The visual reads the same duration through GetDuration, so
 * the fire effect, the burning sound and the logic share one length.
 */
using UnityEngine;

namespace CS {
    public class IncendiaryGrenade : Throwable {
        public enum StatField {
            Range,
            Duration,
            Period,
            Damage
        }

        protected float mDuration;

        public IncendiaryGrenade(Unit thrower, uint id) : base(thrower, id, false) {
            // The duration stat is scaled by the thrower's bonus: a stat of 8 with a bonus of 0.25
            // gives 8 × 1.25 = 10.
            mDuration = mData.mStats[(int)StatField.Duration] * (1 + thrower.GetThrowableDurationBonus());
            mVisual = new IncendiaryGrenadeVisual(this);
        }

        public override void Update(float deltaTime) {
            base.Update(deltaTime);
            if(mState == State.EFFECT) {
                if(mStateDelta > mDuration + Throwable.DestroyDelay) {
                    SetState(State.EXPIRE);
                }
            }
        }

        public override void Explode(Vector3 position) {
            base.Explode(position);
            SetState(State.EFFECT);
        }

        public float GetDuration() {
            return mDuration;
        }

    }

    public class IncendiaryGrenadeVisual : ThrowableVisual {

        public IncendiaryGrenadeVisual(Throwable throwable) : base(throwable) {
        }

        public override void Load() {
            base.Load();
            if(mGameObject != null) {
                var dummy = Utility.FindGameObjectByName(mGameObject, Defines.ItemDummyNames[(uint)ItemDummyType.IDT_BUBBLE], false);
                if(dummy != null) {
                    GameObject fuse = GameObject.Instantiate(AssetBundleManager.Instance.Retrieve(AssetBundleNames.Effect).GetAsset<GameObject>("CS_Effect_Incendiary_Grenade_Fuse"));
                    // Parenting with worldPositionStays false puts the fuse at the dummy's local
                    // placement; when the named dummy is not found, no fuse is created.
                    fuse.transform.SetParent(dummy.transform, false);
                }
            }
        }

        public override void Explode(Vector3 position) {
            base.Explode(position);
            if(mGameObject != null) {
                mGameObject.SetActive(false);
                GameObject effect = GameObject.Instantiate(AssetBundleManager.Instance.Retrieve(AssetBundleNames.Effect).GetAsset<GameObject>("CS_Effect_Incendiary_Explode"), position, Quaternion.identity);
                GameObject.Destroy(effect, Defines.BattleEffectDuration);
                GameObject fire = GameObject.Instantiate(AssetBundleManager.Instance.Retrieve(AssetBundleNames.Effect).GetAsset<GameObject>("CS_Effect_Incendiary"), position, Quaternion.identity);
                // The cast assumes this visual belongs to an IncendiaryGrenade; the fire lingers
                // BattleEffectDuration past the burn duration.
                GameObject.Destroy(fire, (mThrowable as IncendiaryGrenade).GetDuration() + Defines.BattleEffectDuration);
                SoundSystem.Instance.QuickPlay(SoundType.Sound, AssetBundleManager.Instance.Retrieve(AssetBundleNames.Sound).GetAsset<AudioClip>("CS_Sound_Grenade_Incendiary_Burning"), true, (mThrowable as IncendiaryGrenade).GetDuration(), position);
            }
        }
    }
}
