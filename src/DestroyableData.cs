/*
 * Shared data records for items, units, vehicles, maps and hits. CollisionData and StatData are
 * the two with parsing code. CollisionData reads three text lines per box from a StringReader.
 * StatData reads two consecutive fields from an already split line and advances a shared index.
 * The other classes only hold values; the item classes derive from ItemData for the name and
 * subtype they share, and HitInfo pairs a hit type with the object hit.
 */
using UnityEngine;
using System.IO;
using System.Globalization;

namespace CS
{
    public class CollisionData
    {
        public Vector3 mPosition;
        public Vector3 mRotation;
        public Vector3 mSize;

        /// <summary>
        /// Consumes exactly three lines from the reader, each with at least three numbers split by
        /// the given separators. A missing line gives null, and the Split on it throws. The caller
        /// relies on exactly three lines being consumed so that the next record starts on the right
        /// line. Numbers are parsed with the invariant culture, so decimal points are expected
        /// whatever the system culture. Rotation is stored as read, as three separate values, without
        /// conversion to a quaternion.
        /// </summary>
        public void Read(StringReader reader, char[] separator)
        {
            string line;
            string[] fields;

            // Split does not merge separators, so two spaces in a row leave an empty field, which
            // shifts the values and makes float.Parse throw. Fields after the third are ignored.
            line = reader.ReadLine();
            fields = line.Split(separator);
            float positionX = float.Parse(fields[0], CultureInfo.InvariantCulture);
            float positionY = float.Parse(fields[1], CultureInfo.InvariantCulture);
            float positionZ = float.Parse(fields[2], CultureInfo.InvariantCulture);
            mPosition = new Vector3(positionX,positionY,positionZ);

            line = reader.ReadLine();
            fields = line.Split(separator);
            float rotationX = float.Parse(fields[0], CultureInfo.InvariantCulture);
            float rotationY = float.Parse(fields[1], CultureInfo.InvariantCulture);
            float rotationZ = float.Parse(fields[2], CultureInfo.InvariantCulture);
            mRotation = new Vector3(rotationX,rotationY,rotationZ);

            line = reader.ReadLine();
            fields = line.Split(separator);
            float sizeX = float.Parse(fields[0], CultureInfo.InvariantCulture);
            float sizeY = float.Parse(fields[1], CultureInfo.InvariantCulture);
            float sizeZ = float.Parse(fields[2], CultureInfo.InvariantCulture);
            mSize = new Vector3(sizeX,sizeY,sizeZ);
        }
    }

    /// <summary>
    /// A type code and value pair, read from two adjacent fields so that several StatData can be
    /// read back to back from one split line.
    /// </summary>
    public class StatData
    {
        public ushort mType;
        public float mValue;

        /// <summary>
        /// f is passed by ref so the caller's index moves past both fields. For example, with f =
        /// 4, fields[4] becomes mType, fields[5] becomes mValue, and f comes back as 6.
        /// ushort.Parse throws on negative values or values above 65535.
        /// </summary>
        public void Read(string[] fields, ref int f)
        {
            mType = ushort.Parse(fields[f++]);
            mValue = float.Parse(fields[f++], CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// World area bounds and height, scene name and camera yaw, plus separate minimap bounds and
    /// image name.
    /// </summary>
    public class MapData
    {
        public uint mKind;
        public Vector2 mCenter;
        public Vector2 mSize;
        public float mHeight;
        public string mSceneName;
        public float mCameraYaw;
        public Vector2 mMinimapCenter;
        public Vector2 mMinimapSize;
        public string mMinimap;
    }

    public class DestroyableInfo
    {
        public ObstacleFlags mFlags;
        public float mHealth;
    }

    public class LootNodeData
    {
        public uint mKind;
    }

    /// <summary>
    /// Base for item records, holding the name and subtype shared by melee, gun, equipment,
    /// throwable, consumable, attachment and ammunition data. mKind is declared in each derived
    /// class, not here.
    /// </summary>
    public class ItemData
    {
        public string mName;
        public ushort mSubType;
    }

    public class MeleeData : ItemData
    {
        public uint mKind;
        public float mEquipTime;
        public float mCooldown;
        public float mStartAngle;
        public float mEndAngle;
        public float mSpeed;
        public float mRange;
        public float mDamage;
        public uint mDefaultSkin;
        public string mEquipSound;
        public string mSlashSound;
        public string mSkinApplicableIcon;
        public string mFlatIcon;
    }

    public class MeleeStats
    {
        public float mDamage;
    }

    /// <summary>
    /// mAttachments has no initializer, so it stays null until it is assigned, whereas
    /// mSpecialFunctionData always starts with three slots.
    /// </summary>
    public class GunData : ItemData
    {
        public uint mKind;
        public float mEquipTime;
        public uint mAmmunition;
        public ushort[] mAttachments;
        public uint mMagazineSize;
        public float mReloadTime;
        public ushort mFireMode;
        public uint mShotSize;
        public float mFireRecoveryTime;
        public float mDriftMin;
        public float mDriftMax;
        public float mDriftRecoverySpeed;
        public float mFireDrift;
        public float mEffectiveRange;
        public float mRange;
        public float mBulletSpeed;
        public bool mExplosive;
        public float mExplodeRange;
        public float mDamage;
        public float mCriticalChance;
        public float mArmorPenetration;
        public bool mBulletPredict;
        public float mMissileStartDistance;
        public float mMissileUpdateDistance;
        public ushort mSpecialFunction;
        public float[] mSpecialFunctionData = new float[3];
        public uint mDefaultSkin;
        public string mEquipSound;
        public string mFireSound;
        public string mReloadSound;
        public string mSkinApplicableIcon;
        public string mFlatIcon;
    }

    /// <summary>
    /// Carries the same numeric fields as GunStats plus a kind, so the two line up field for field,
    /// including the three special function values.
    /// </summary>
    public class GunModifyData
    {
        public uint mKind;
        public uint mMagazineSize;
        public float mReloadTime;
        public uint mShotSize;
        public float mFireRecoveryTime;
        public float mDriftMin;
        public float mDriftMax;
        public float mDriftRecoverySpeed;
        public float mFireDrift;
        public float mEffectiveRange;
        public float mRange;
        public float mBulletSpeed;
        public float mDamage;
        public float mCriticalChance;
        public float mArmorPenetration;
        public float[] mSpecialFunctionData = new float[3];
    }

    /// <summary>
    /// Mirrors the numeric subset of GunData, from magazine size to armor penetration, without the
    /// identity, sound or icon fields.
    /// </summary>
    public class GunStats
    {
        public uint mMagazineSize;
        public float mReloadTime;
        public uint mShotSize;
        public float mFireRecoveryTime;
        public float mDriftMin;
        public float mDriftMax;
        public float mDriftRecoverySpeed;
        public float mFireDrift;
        public float mEffectiveRange;
        public float mRange;
        public float mBulletSpeed;
        public float mDamage;
        public float mCriticalChance;
        public float mArmorPenetration;
        public float[] mSpecialFunctionData = new float[3];
    }

    /// <summary>
    /// Its field names match the effective range, range and bullet speed values held in GunStats.
    /// </summary>
    public class BulletStats
    {
        public float mEffectiveRange;
        public float mRange;
        public float mSpeed;
    }

    /// <summary>
    /// Stat slots start null and must each be created before use; mDefaultSkin always has exactly
    /// two entries.
    /// </summary>
    public class EquipmentData : ItemData
    {
        public uint mKind;
        public StatData[] mStats = new StatData[(int)Defines.EQUIPMENT_STATS];
        public uint[] mDefaultSkin = new uint[2];
        public string mSkinApplicableIcon;
        public string mFlatIcon;
    }

    /// <summary>
    /// ThrowableDataManager.Load fills this from one text line and reads exactly as many stat
    /// values as mStats holds.
    /// </summary>
    public class ThrowableData : ItemData
    {
        public uint mKind;
        public float mEquipTime;
        public float[] mStats = new float[(int)Defines.THROWABLE_STATS];
        public float mMass;
        public Vector3 mSize;
        public float mThrowPrepareTime;
        public float mThrowTossTime;
        public float mThrowCompleteTime;
        public float mExplodeDelay;
        public uint mDefaultSkin;
        public string mEquipSound;
        public string mThrowPrepareSound;
        public string mThrowTossSound;
        public string mExplodeSound;
        public string mSkinApplicableIcon;
        public string mFlatIcon;
    }

    /// <summary>
    /// Unlike the array-based records, mStat is created up front, so its Read can be called at
    /// once.
    /// </summary>
    public class ConsumableData : ItemData
    {
        public uint mKind;
        public float mEquipTime;
        public float mCastTime;
        public StatData mStat = new StatData();
        public uint mDefaultSkin;
        public string mEquipSound;
        public string mSkinApplicableIcon;
        public string mFlatIcon;
    }

    /// <summary>
    /// mCompatibles has no initializer and stays null until it is assigned; the mStats slots also
    /// start null.
    /// </summary>
    public class AttachmentData : ItemData
    {
        public uint mKind;
        public uint[] mCompatibles;
        public StatData[] mStats = new StatData[(int)Defines.ATTACHMENT_STATS];
        public string mModel;
        public string mIcon;
    }

    public class AmmunitionData : ItemData
    {
        public uint mKind;
        public uint mStackable;
        public string mModel;
        public string mIcon;
    }

    /// <summary>
    /// UnitDataManager.Load fills this from one text line and reads mStatRating as exactly
    /// CHARACTER_RATING_NUM consecutive values.
    /// </summary>
    public class UnitData
    {
        public uint mKind;
        public string mName;
        public string mDescription;
        public ushort mUnlockType;
        public long mUnlockData;
        public ushort mClass;
        public float[] mStatRating = new float[(int)Defines.CHARACTER_RATING_NUM];
        public uint mAbility;
        public ushort mGender;
        public ushort mBodyType;
        public float mMaxHealth;
        public float mMaxDownHealth;
        public float mDownHealthLossSpeed;
        public float mReviveHealth;
        public float mResilience;
        public float mSpeed;
        public float mDownSpeed;
        public float mSight;
        public ushort mInventoryCapacity;
        public float mRadius;
        public float mLength;
        public float mFireHeight;
        public uint mDefaultSkin;
    }

    public class UnitStats
    {
        public float mHealth;
        public float mMaxHealth;
        public float mShield;
        public float mMaxShield;
        public float mSpeed;
        public float mRevive;
        public float mRevived;
        public float mMedic;
    }

    public class UnitStatsModifier
    {
        public float mSpeed;
    }

    /// <summary>
    /// mCollisionFilename names the text asset that VehicleDataManager.LoadCollisionData fetches
    /// and parses into a VehicleCollisionData stored under the same kind.
    /// </summary>
    public class VehicleData
    {
        public uint mKind;
        public string mName;
        public ushort mSubType;
        public float mMaxDurability;
        public float mMaxAutoForwardSpeed;
        public float mMaxForwardSpeed;
        public float mMaxBackSpeed;
        public float mEngineForwardPower;
        public float mEngineBackPower;
        public float mBaseDamping;
        public float mTurnDamping;
        public float mMaxTurnSpeed;
        public float mEngineTurnPower;
        public float mExplodeRange;
        public float mExplodeDamage;
        public float mDensity;
        public string mCollisionFilename;

        public ushort mFrontWheels;
        public ushort mWheels;
        public uint mDefaultSkin;
        public string mSkinApplicableIcon;
    }

    /// <summary>
    /// VehicleDataManager.LoadCollisionData creates mMountPoints, mSeats and mUnmountPoints with
    /// one shared length, taken from a single count line.
    /// </summary>
    public class VehicleCollisionData
    {
        public CollisionData[] mCollisions;
        public Vector3 mEngine;
        public Vector3[] mMountPoints;
        public Vector3[] mSeats;
        public Vector3[] mUnmountPoints;
    }

    public class VehicleStats
    {
        public float mMaxDurability;
        public float mMaxForwardSpeed;
        public float mMaxBackSpeed;
        public float mEngineForwardPower;
        public float mEngineBackPower;
        public float mTurnDamping;
        public float mMaxTurnSpeed;
        public float mDamage;
    }

    /// <summary>
    /// mObject is stored as a plain object, so reading it back needs a cast.
    /// </summary>
    public class HitInfo
    {
        public HitType mType;
        public object mObject;

        public HitInfo(HitType type, object obj)
        {
            mType = type;
            mObject = obj;
        }
    }
}
