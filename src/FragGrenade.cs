/*
 * Defines a grenade whose logic only waits out a delay after exploding, and a visual that replaces
 * the thrown model with a timed explosion effect. FragGrenade.Update lets the base Throwable
 * advance first. It then moves EXPLODE to EXPIRE once the state time passes
 * Throwable.DestroyDelay, while FragGrenadeVisual.Explode hides the model and spawns the effect.
 */
using UnityEngine;

namespace CS {
    public class FragGrenade : Throwable {
        public enum StatField {
            Range,
            Damage
        }

        public FragGrenade(Unit thrower, uint id) : base(thrower, id, false) {
            mVisual = new FragGrenadeVisual(this);
        }

        public override void Update(float deltaTime) {
            base.Update(deltaTime);
            if(mState == State.EXPLODE) {
                if(mStateDelta > Throwable.DestroyDelay) {
                    SetState(State.EXPIRE);
                }
            }
        }

    }

    public class FragGrenadeVisual : ThrowableVisual {

        public FragGrenadeVisual(Throwable throwable) : base(throwable) {
        }

        public override void Explode(Vector3 position) {
            base.Explode(position);
            if(mGameObject != null) {
                mGameObject.SetActive(false);
                GameObject effect = GameObject.Instantiate(AssetBundleManager.Instance.Retrieve(AssetBundleNames.Effect).GetAsset<GameObject>("CS_Effect_Explosion"), position, Quaternion.identity);
                // The effect removes itself after BattleEffectDuration, apart from when the
                // grenade itself expires.
                GameObject.Destroy(effect, Defines.BattleEffectDuration);
            }
        }
    }

}
