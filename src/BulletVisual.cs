/*
 * Draws a bullet as a scene object that follows the bullet's simulated position. Load builds the
 * model: a rocket with a flame for explosive ammunition, a round with a trail for the pistol
 * subtype, or a plain round otherwise. The object starts hidden at the bullet's last position.
 * When the battle stage is not loaded, nothing is built, and Update, Explode and SyncImmediately
 * then do nothing because they check for a null object. Update snaps the object to the bullet only
 * when it has drifted too far, and shows it only once it is clear of the fire point. Explode hides
 * it and spawns an explosion effect and sound.
 */
using UnityEngine;

namespace CS
{
    public class BulletVisual
    {
        protected Bullet mBullet;
        protected GameObject mGameObject;

        public BulletVisual(Bullet bullet)
        {
            mBullet = bullet;
        }

        public void Load()
        {
            // Without a loaded battle stage, mGameObject stays null.
            if (!StageBattle.IsLoaded())
            {
                return;
            }

            mGameObject = new GameObject("BulletVisual");

            // Explosive ammunition is checked first, so it takes priority over the pistol subtype
            // check.
            if(mBullet.GetData().mExplosive)
            {
                AmmunitionData ammunition = AmmunitionDataManager.Instance.GetData(mBullet.GetData().mAmmunition);

                GameObject rocket = Object.Instantiate(AssetBundleManager.Instance.Retrieve(AssetBundleNames.Item).GetAsset<GameObject>(ammunition.mModel)) as GameObject;
                rocket.transform.SetParent(mGameObject.transform, false);

                GameObject flame = Object.Instantiate(AssetBundleManager.Instance.Retrieve(AssetBundleNames.Effect).GetAsset<GameObject>("CS_Effect_Missle_RPG")) as GameObject;
                flame.transform.SetParent(mGameObject.transform, false);

            }
            else if(mBullet.GetData().mSubType == (byte) GunSubType.GST_PISTOL)
            {
                GameObject bullet = Object.Instantiate(AssetBundleManager.Instance.Retrieve(AssetBundleNames.Effect).GetAsset<GameObject>("CS_Effect_Missle_Pistol")) as GameObject;
                bullet.transform.SetParent(mGameObject.transform, false);
                
                GameObject trail = Object.Instantiate(AssetBundleManager.Instance.Retrieve(AssetBundleNames.Effect).GetAsset<GameObject>("CS_Effect_Missle_SniperRifle_98K")) as GameObject;
                trail.transform.SetParent(mGameObject.transform, false);
            }
            else
            {
                GameObject bullet = Object.Instantiate(AssetBundleManager.Instance.Retrieve(AssetBundleNames.Effect).GetAsset<GameObject>("CS_Effect_Missle_Pistol")) as GameObject;
                bullet.transform.SetParent(mGameObject.transform, false);
            }

            // The direction is set once at load; Update changes only the position, never the
            // rotation.
            mGameObject.transform.forward = mBullet.GetDirection();
            // The object starts hidden and is turned on by Update once it is past the start
            // distance.
            mGameObject.SetActive(false);

            SyncImmediately();
        }

        public void Destroy()
        {
            Object.Destroy(mGameObject);
        }

        public void Update(float deltaTime)
        {
            if (mGameObject != null && mBullet.GetState() == Bullet.State.SPAWN)
            {
                // The position is resynced only when the gap exceeds mMissileUpdateDistance. With
                // a limit of 2.0, a gap of 1.5 keeps the old position and a gap of 2.5 snaps it.
                if (Vector3.Distance(mGameObject.transform.position, mBullet.GetLastPosition()) > mBullet.GetData().mMissileUpdateDistance)
                {
                    SyncImmediately();
                }

                // The distance is measured from the visual's current position, so the bullet stays
                // hidden until the visual is farther than mMissileStartDistance from the fire
                // point.
                bool active = Vector3.Distance(mGameObject.transform.position, mBullet.GetFirePosition()) > mBullet.GetData().mMissileStartDistance;
                if (mGameObject.activeSelf != active)
                {
                    mGameObject.SetActive(active);
                }
            }
        }

        public void Explode(Vector3 position)
        {
            if (mGameObject != null)
            {
                mGameObject.SetActive(false);

                GameObject effect = Object.Instantiate(AssetBundleManager.Instance.Retrieve(AssetBundleNames.Effect).GetAsset<GameObject>("CS_Effect_Explosion"), position, Quaternion.identity, null) as GameObject;
                // The effect has no parent and is destroyed after the battle effect duration,
                // independently of this visual.
                Object.Destroy(effect, Defines.BattleEffectDuration);

                SoundSystem.Instance.QuickPlay(SoundType.Sound, AssetBundleManager.Instance.Retrieve(AssetBundleNames.Sound).GetAsset<AudioClip>("CS_Sound_Grenade_Frag_Explode"), position);
            }
        }

        protected void SyncImmediately()
        {
            if(mGameObject != null)
            {
                mGameObject.transform.position = mBullet.GetLastPosition();
            }
        }
    }
}
