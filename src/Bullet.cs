/*
 * Simulates one fired bullet as a straight-line projectile. Its speed and maximum range come from
 * the shooter's gun, plus range bonuses from a talent and badge stats. After construction, Fire
 * sets the start point and velocity and loads the visual. Each Update then advances the position
 * until the distance travelled reaches the range. CalcTrajectory returns the segment moved in the
 * last step as a ray and a length. Explode and SetDeath end the flight, and IsAlive turns false
 * only at EXPIRE.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CS
{
    public class Bullet
    {
        public enum State
        {
            SPAWN = 0,
            EXPLODE,
            EXPIRE
        }

        public static float DestroyDelay = 1; // 폭발탄 파괴 시간

        // 주인
        protected Unit mShooter;
        protected uint mID;

        // 총기 및 발사정보
        protected uint mGunID;
        protected GunData mData;
        protected SkinData mSkin;

        // 상태
        protected State mState;
        /// <summary>
        /// Seconds since the last SetState, used to time the delay after an explosion.
        /// </summary>
        protected float mStateDelta;

        // 궤도
        protected float mRange;
        protected Vector3 mFirePosition;    // 발사 위치
        protected Vector3 mDirection;       // 발사 방향
        protected Vector3 mPosition;        // 현재 위치
        protected Vector3 mLastPosition;    // 이전 위치
        protected Vector3 mVelocity;        // 시간당 이동량

        // 능력치
        protected BulletStats mStats = new BulletStats();

        // 시각화정보
        protected BulletVisual mVisual;

        // 생성자
        public Bullet(Unit shooter, uint id)
        {
            mShooter = shooter;
            mID = id;

            // 총기정보
            ItemGun gun = mShooter.GetWeapon() as ItemGun;
            // The shooter's current weapon must be an ItemGun; otherwise the as cast yields null
            // and this call throws.
            mGunID = gun.GetID();
            mData = gun.GetData();
            mSkin = gun.GetSkinData();

            // 능력치 초기화
            GunStats gunStats = gun.GetStats();
            mStats.mEffectiveRange = gunStats.mEffectiveRange;
            mStats.mRange = gunStats.mRange;

            float addEffectiveRange = 0f;
            float addRange = 0f;

            // The base for the range bonus comes from the gun's modify data when it has one, or
            // else from the gun data itself.
            if (gun.GetModifyData() != null)
            {
                addEffectiveRange = gun.GetModifyData().mEffectiveRange;
                addRange = gun.GetModifyData().mRange;
            }
            else
            {
                addEffectiveRange = gun.GetData().mEffectiveRange;
                addRange = gun.GetData().mRange;
            }

            // gunsmithEffect stays 0, which removes the data-range terms below, unless the gun
            // subtype is 3 and the shooter has talent TK_10. In that case it is the talent's
            // mData[1].
            float gunsmithEffect = 0f;
            if (gun.GetData().mSubType == 3)
            {
                TalentData data = mShooter.HasTalent(TalentKind.TK_10);
                if (data != null)
                {
                    gunsmithEffect += data.mData[1];
                }
            }

            // A badge range bonus exists for subtypes 0, 1, 2, 3, 5 and 6. Subtype 4 and any other
            // get none.
            float badgeStat = 0f;
            if (gun.GetData().mSubType == 0)
            {
                badgeStat += mShooter.GetBadgeStat(BadgeStat.BS_RANGE_PISTOL);
            }
            else if (gun.GetData().mSubType == 1)
            {
                badgeStat += mShooter.GetBadgeStat(BadgeStat.BS_RANGE_SUBMACHINE_GUN);
            }
            else if (gun.GetData().mSubType == 2)
            {
                badgeStat += mShooter.GetBadgeStat(BadgeStat.BS_RANGE_SHOTGUN);
            }
            else if (gun.GetData().mSubType == 3)
            {
                badgeStat += mShooter.GetBadgeStat(BadgeStat.BS_RANGE_RIFLE);
            }
            else if (gun.GetData().mSubType == 5)
            {
                badgeStat += mShooter.GetBadgeStat(BadgeStat.BS_RANGE_SNIPER_RIFLE);
            }
            else if (gun.GetData().mSubType == 6)
            {
                badgeStat += mShooter.GetBadgeStat(BadgeStat.BS_RANGE_LIGHT_MACHINE_GUN);
            }

            // For example, effective range 40, added range 20, gunsmith 0.5 and badge 3 give 40 +
            // 10 + 3 = 53. The same badge stat is added to both ranges.
            mStats.mEffectiveRange += (addEffectiveRange * gunsmithEffect) + badgeStat;
            mStats.mRange += (addRange * gunsmithEffect) + badgeStat;
            mStats.mSpeed = gunStats.mBulletSpeed;

            // 시각화정보
            mVisual = new BulletVisual(this);
        }

        // 파괴
        public void Destroy()
        {
            mVisual.Destroy();
        }

        // 이벤트(프레임)
        public void Update(float deltaTime)
        {
            mStateDelta += deltaTime;
            if (mState == State.SPAWN)
            {
                // mRange is the distance travelled so far and grows before the check, so the step
                // that would cross the limit does not move the bullet. At speed 200 and range 100,
                // for example, the bullet flies for about half a second.
                mRange += mStats.mSpeed * deltaTime;
                if (mRange < mStats.mRange)
                {
                    mLastPosition = mPosition;
                    mPosition += mVelocity * deltaTime;
                    mVisual.Update(deltaTime);
                }
                else
                {
                    // An explosive bullet past its range stays in SPAWN without moving. Only
                    // Explode or SetDeath change its state.
                    if (!mData.mExplosive)
                    {
                        SetDeath();
                    }
                }
            }
            else if (mState == State.EXPLODE)
            {
                // An exploded bullet expires once more than DestroyDelay seconds have passed since
                // Explode.
                if (mStateDelta > DestroyDelay)
                {
                    SetDeath();
                }
            }
        }

        // 주인
        public Unit GetShooter()
        {
            return mShooter;
        }

        // 아이디
        public uint GetID()
        {
            return mID;
        }

        // 총
        public uint GetGunID()
        {
            return mGunID;
        }

        // 총기정보
        public GunData GetData()
        {
            return mData;
        }

        // 스킨정보
        public SkinData GetSkin()
        {
            return mSkin;
        }

        // 상태
        public State GetState()
        {
            return mState;
        }

        // 활성화인지
        public bool IsAlive()
        {
            return (mState != State.EXPIRE);
        }

        // 상태 설정
        public void SetState(State state)
        {
            // Every state change restarts mStateDelta.
            mState = state;
            mStateDelta = 0f;
        }

        // 비활성화
        public void SetDeath()
        {
            SetState(State.EXPIRE);
        }

        // 발사
        public void Fire(Vector3 position, Vector3 direction)
        {
            mFirePosition = position;
            mDirection = direction;
            mPosition = position;
            mLastPosition = position;
            // Velocity is direction times speed, so the distance moved each second is the speed
            // times the direction's length.
            mVelocity = direction * mStats.mSpeed;

            // 시각화
            mVisual.Load();
        }

        // 현재 궤도 시작 위치
        public Vector3 GetFirePosition()
        {
            return mFirePosition;
        }

        // 현재 궤도 방향
        public Vector3 GetDirection()
        {
            return mDirection;
        }

        // 현재 위치
        public Vector3 GetPosition()
        {
            return mPosition;
        }

        // 이전 위치
        public Vector3 GetLastPosition()
        {
            return mLastPosition;
        }

        // 이동궤적
        public KeyValuePair<Ray, float> CalcTrajectory()
        {
            // The ray starts at the previous position and points along the fire direction. Its
            // length is the distance moved in the last Update, which is 0 before any move.
            return new KeyValuePair<Ray, float>(new Ray(mLastPosition, mDirection), Vector3.Distance(mPosition, mLastPosition));
        }

        // 폭발
        public void Explode(Vector3 position)
        {
            SetState(State.EXPLODE);

            // 시각화
            mVisual.Explode(position);
        }
    }
}
