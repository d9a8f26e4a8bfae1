/*
 * Models one battle vehicle: the constructor loads its data by kind and derives its stats, Load
 * builds the physics objects, and ReadStats and ReadStatus apply skin and transform data read from
 * a stream. Durability, mobility and damage stats are recalculated from base data whenever the
 * skin or driver changes. Driving flags, passengers and state changes are forwarded to a
 * VehicleVisual, which Update advances each frame. Position, rotation and speed are never
 * simulated here; they come only from ReadStatus.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;

namespace CS {
public class Vehicle {
    /// <summary>
    /// SetDeath enters DESTROYED and Explode enters EXPLODED; both go through SetState, which
    /// restarts the state timer.
    /// </summary>
    public enum State : int {
        ALIVE,
        DESTROYED,
        EXPLODING,
        EXPLODED,
    }

    protected Battle mBattle;
    protected uint mID = Defines.INVALID_ID;
    protected VehicleData mData;
    protected VehicleCollisionData mCollisionData;
    protected Vehicle.State mState;
    /// <summary>
    /// Seconds since the last SetState call, accumulated by Update.
    /// </summary>
    protected float mStateDelta;
    /// <summary>
    /// Derived stats, rebuilt from mData plus skin and driver bonuses by the Calc methods.
    /// </summary>
    protected VehicleStats mStats = new VehicleStats();
    protected float mDurability;
    protected SkinStats mSkin;
    protected SkinData mSkinData;
    protected GameObject mGameObject;
    protected BoxCollider[] mColliders;
    protected Rigidbody mRigidbody;
    protected bool mGoingForward = false;
    protected bool mGoingBack = false;
    protected bool mTurningLeft = false;
    protected bool mTurningRight = false;
    protected float mSpeed;
    /// <summary>
    /// Indexed by seat number, sized to the collision data's seat count; null means an empty seat.
    /// </summary>
    protected Unit[] mPassengers;
    protected Unit mDestroyer;
    protected VehicleVisual mVisual;

    public Vehicle(Battle battle, uint id, uint kind) {
        mBattle = battle;
        mID = id;
        mData = VehicleDataManager.Instance.GetData(kind);
        mCollisionData = VehicleDataManager.Instance.GetCollisionData(kind);
        // The array must exist before CalcMaxDurability, because that method reads the driver
        // seat.
        mPassengers = new Unit[mCollisionData.mSeats.Length];
        CalcMaxDurability();
        CalcMobility();
        CalcDamage();
        mVisual = new VehicleVisual(this);
    }

    /// <summary>
    /// If the stage is not loaded this returns early and mGameObject stays null, so the transform
    /// getters return zero or identity values and ReadStatus skips the transform.
    /// </summary>
    public void Load() {
        if (!StageBattle.IsLoaded()) {
            return;
        }
        mGameObject = new GameObject("Vehicle");
        mColliders = new BoxCollider[mCollisionData.mCollisions.Length];
        // Each collision box becomes a child object whose local position, rotation and scale come
        // from the collision data, so the boxes move with the vehicle root.
        for (ushort i = 0; i < mCollisionData.mCollisions.Length; ++i) {
            GameObject collider = new GameObject("Collider");
            collider.transform.SetParent(mGameObject.transform, false);
            collider.transform.localPosition = mCollisionData.mCollisions[i].mPosition;
            collider.transform.localEulerAngles = mCollisionData.mCollisions[i].mRotation;
            collider.transform.localScale = mCollisionData.mCollisions[i].mSize;
            mColliders[i] = collider.AddComponent<BoxCollider>();
        }
        mRigidbody = mGameObject.AddComponent<Rigidbody>();
        // Kinematic, so physics never moves the body; ReadStatus sets the transform directly.
        mRigidbody.isKinematic = true;
        Utility.SetGameObjectLayer(mGameObject, LayerMask.NameToLayer(CollideLayer.CL_VEHICLE));
    }

    public void Destroy() {
        mVisual.Destroy();
        GameObject.Destroy(mGameObject);
    }

    /// <summary>
    /// Without these calls GetStateDelta stops growing and the visual stops updating.
    /// </summary>
    public void Update(float deltaTime) {
        mStateDelta += deltaTime;
        mVisual.Update(deltaTime);
    }

    public Battle GetBattle() {
        return mBattle;
    }

    public uint GetID() {
        return mID;
    }

    public VehicleData GetData() {
        return mData;
    }

    public VehicleCollisionData GetCollisionData() {
        return mCollisionData;
    }

    public VehicleStats GetStats() {
        return mStats;
    }

    /// <summary>
    /// Keeps the current durability fraction across a change of maximum. Example: 50 of 100 gives
    /// rate 0.5; with base 200 and a skin rate of 0.2 the new maximum is 240 and durability becomes
    /// 120. If the stored maximum is about zero, the rate is 1 and durability starts full.
    /// </summary>
    public void CalcMaxDurability() {
        float rate = !Mathf.Approximately(mStats.mMaxDurability, 0.0f) ?
                     mDurability / mStats.mMaxDurability : 1.0f;
        float skinRate = GetSkinAttribute(SkinAttribute.SA_VEHICLE_DURABILITY);
        Unit driver = GetDriver();
        // When the driver's ability kind is 10, the first value of its ability data is added to
        // the skin rate.
        if (driver != null && driver.GetAbility().mKind == 10u) {
            skinRate += mPassengers[Defines.VEHICLE_SEAT_DRIVER].GetAbility().mData[0];
        }
        mStats.mMaxDurability = mData.mMaxDurability * (1.0f + skinRate);
        mDurability = mStats.mMaxDurability * rate;
    }

    /// <summary>
    /// Every stat is reset from base data before the bonus is added, so repeated calls never
    /// compound. With rate 0.1 and a base forward speed of 10 the result is 11. Turn damping gets
    /// no bonus.
    /// </summary>
    public void CalcMobility() {
        mStats.mMaxForwardSpeed = mData.mMaxForwardSpeed;
        mStats.mMaxBackSpeed = mData.mMaxBackSpeed;
        mStats.mEngineForwardPower = mData.mEngineForwardPower;
        mStats.mEngineBackPower = mData.mEngineBackPower;
        mStats.mTurnDamping = mData.mTurnDamping;
        mStats.mMaxTurnSpeed = mData.mMaxTurnSpeed;
        float rate = 0.0f;
        Unit driver = GetDriver();
        if (driver != null) {
            KeyValuePair<BadgeAbilityData, float> pair =
                driver.HasBadgeAbility(BadgeAbilityKind.BAK_15);
            if (pair.Key != null) {
                rate += pair.Value;
            }
        }
        if (!Mathf.Approximately(rate, 0.0f)) {
            mStats.mMaxForwardSpeed += mData.mMaxForwardSpeed * rate;
            mStats.mMaxBackSpeed += mData.mMaxBackSpeed * rate;
            mStats.mEngineForwardPower += mData.mEngineForwardPower * rate;
            mStats.mEngineBackPower += mData.mEngineBackPower * rate;
            mStats.mMaxTurnSpeed += mData.mMaxTurnSpeed * rate;
        }
    }

    public void CalcDamage() {
        // Reset first so each call reflects only the current skin.
        mStats.mDamage = 0.0f;
        mStats.mDamage += GetSkinAttribute(SkinAttribute.SA_VEHICLE_DAMAGE);
    }

    public Vehicle.State GetState() {
        return mState;
    }

    /// <summary>
    /// Every state change restarts the elapsed-time counter.
    /// </summary>
    public void SetState(Vehicle.State state) {
        mState = state;
        mStateDelta = 0.0f;
    }

    public float GetStateDelta() {
        return mStateDelta;
    }

    public bool IsAlive() {
        return mState == Vehicle.State.ALIVE;
    }

    /// <summary>
    /// Movement is cleared before the state change, and passengers are unmounted after the vehicle
    /// is already marked DESTROYED.
    /// </summary>
    public void SetDeath() {
        StopMoving();
        SetState(Vehicle.State.DESTROYED);
        UnmountPassengers();
    }

    public float GetDurability() {
        return mDurability;
    }

    public void TakeDamage(float damage) {
        // Clamped at zero. Death handling runs whenever a hit leaves durability at zero.
        mDurability = Mathf.Max(0.0f, mDurability - damage);
        if (mDurability <= 0.0f) {
            SetDeath();
            mVisual.HandleDeath();
        }
    }

    public void Recover(float durability) {
        // Capped at the current maximum durability.
        mDurability = Mathf.Min(mStats.mMaxDurability, mDurability + durability);
    }

    public SkinStats GetSkin() {
        return mSkin;
    }

    /// <summary>
    /// When there is no skin or its data is not found, the skin data falls back to the vehicle's
    /// default skin. GetSkinAttribute still reads only mSkin, so the fallback adds no attribute
    /// bonus. Mobility is not recalculated here because it depends only on the driver.
    /// </summary>
    public void SetSkin(SkinStats skin) {
        mSkin = skin;
        mSkinData = null;
        if (mSkin != null) {
            mSkinData = SkinDataManager.Instance.GetData(mSkin.mKind);
        }
        if (mSkinData == null) {
            mSkinData = SkinDataManager.Instance.GetData(mData.mDefaultSkin);
        }
        CalcMaxDurability();
        CalcDamage();
    }

    public float GetSkinAttribute(SkinAttribute attribute) {
        float value = 0.0f;
        if (mSkin != null) {
            value = Utility.GetSkinAttribute(mSkin, attribute);
        }
        return value;
    }

    public SkinData GetSkinData() {
        return mSkinData;
    }

    public Vector3 GetPosition() {
        if (mGameObject != null) {
            return mGameObject.transform.position;
        }
        return Vector3.zero;
    }

    public Quaternion GetRotation() {
        if (mGameObject != null) {
            return mGameObject.transform.rotation;
        }
        return Quaternion.identity;
    }

    /// <summary>
    /// Converts a point in vehicle-local space to world space.
    /// </summary>
    public Vector3 GetPointPosition(Vector3 point) {
        if (mGameObject != null) {
            return mGameObject.transform.TransformPoint(point);
        }
        return Vector3.zero;
    }

    public BoxCollider[] GetColliders() {
        return mColliders;
    }

    public bool IsMovingForward() {
        return mGoingForward;
    }

    public void MoveForward() {
        mGoingForward = true;
        mVisual.HandleDrive();
    }

    public void StopMoveForward() {
        mGoingForward = false;
        mVisual.HandleDrive();
    }

    public bool IsMovingBack() {
        return mGoingBack;
    }

    public void MoveBack() {
        mGoingBack = true;
        mVisual.HandleDrive();
    }

    public void StopMoveBack() {
        mGoingBack = false;
        mVisual.HandleDrive();
    }

    public bool IsTurningLeft() {
        return mTurningLeft;
    }

    public void TurnLeft() {
        mTurningLeft = true;
        mVisual.HandleDrive();
    }

    public void StopTurnLeft() {
        mTurningLeft = false;
        mVisual.HandleDrive();
    }

    public bool IsTurningRight() {
        return mTurningRight;
    }

    public void TurnRight() {
        mTurningRight = true;
        mVisual.HandleDrive();
    }

    public void StopTurnRight() {
        mTurningRight = false;
        mVisual.HandleDrive();
    }

    public bool IsMoving() {
        return mGoingForward || mGoingBack ||
               mTurningLeft || mTurningRight;
    }

    /// <summary>
    /// Clears all four flags and notifies the visual once.
    /// </summary>
    public void StopMoving() {
        mGoingForward = false;
        mGoingBack = false;
        mTurningLeft = false;
        mTurningRight = false;
        mVisual.HandleDrive();
    }

    public float GetSpeed() {
        return mSpeed;
    }

    public bool IsValidSeat(ushort seat) {
        return seat < mCollisionData.mSeats.Length;
    }

    public bool IsDriver(Unit passenger) {
        return GetDriver() == passenger;
    }

    public Unit GetDriver() {
        return GetPassenger(Defines.VEHICLE_SEAT_DRIVER);
    }

    public Unit GetPassenger(ushort seat) {
        Unit passenger = null;
        if (IsValidSeat(seat)) {
            passenger = mPassengers[seat];
        }
        return passenger;
    }

    /// <summary>
    /// Returns the occupant of the lowest-numbered occupied seat, or null if every seat is empty.
    /// </summary>
    public Unit GetPassenger() {
        Unit passenger = null;
        for (ushort i = 0;
             i < mCollisionData.mSeats.Length;
             ++i) {
            passenger = GetPassenger(i);
            if (passenger != null) {
                break;
            }
        }
        return passenger;
    }

    /// <summary>
    /// An invalid seat changes nothing, but the visual and name board are still notified.
    /// </summary>
    public void SetPassenger(ushort seat,
                             Unit passenger) {
        if (IsValidSeat(seat)) {
            mPassengers[seat] = passenger;
            if (passenger != null) {
                // Lets the new occupant sync to the vehicle's current position.
                passenger.HandleMountMoved();
            }
            // Durability and mobility depend on the driver, so a driver change stops movement and
            // rebuilds both.
            if (seat == Defines.VEHICLE_SEAT_DRIVER) {
                StopMoving();
                CalcMaxDurability();
                CalcMobility();
            }
        }
        mVisual.HandlePassengersChanged();
        GUIEntityVehicleNameBoard board =
            GUISystem.Instance.GetEntity<GUIEntityVehicleNameBoard>();
        if (board != null) {
            board.HandleVehiclePassengersChanged(this);
        }
    }

    /// <summary>
    /// Each occupied seat's unit is asked to unmount itself; this method does not clear the array.
    /// </summary>
    public void UnmountPassengers() {
        for (ushort i = 0; i < mCollisionData.mSeats.Length; ++i) {
            if (mPassengers[i] != null) {
                mPassengers[i].Unmount();
            }
        }
    }

    public void Explode() {
        SetState(Vehicle.State.EXPLODED);
        mVisual.HandleExplode();
    }

    public Unit GetDestroyer() {
        return mDestroyer;
    }

    public void SetDestroyer(Unit destroyer) {
        mDestroyer = destroyer;
    }

    public void HandleSkinChanged() {
        mVisual.HandleSkinChanged();
    }

    /// <summary>
    /// Stream layout: a boolean flag, then a SkinStats record only when the flag is true.
    /// </summary>
    public void ReadStats(BinaryReader br) {
        SkinStats skin = null;
        bool hasSkin = br.ReadBoolean();
        if (hasSkin) {
            skin = new SkinStats();
            skin.Read(br);
        }
        SetSkin(skin);
    }

    /// <summary>
    /// Stream layout: position x, y, z, then rotation w, x, y, z, then speed, eight floats in all.
    /// The rotation is read with w first and passed to the Quaternion constructor in x, y, z, w
    /// order.
    /// </summary>
    public void ReadStatus(BinaryReader br) {
        Vector3 position;
        float x = br.ReadSingle();
        float y = br.ReadSingle();
        float z = br.ReadSingle();
        position = new Vector3(x, y, z);
        Quaternion rotation;
        float w = br.ReadSingle();
        x = br.ReadSingle(); y = br.ReadSingle(); z = br.ReadSingle();
        rotation = new Quaternion(x, y, z, w);
        mSpeed = br.ReadSingle();
        // Before Load, only speed is stored, but the visual is still flagged and passengers are
        // still notified.
        if (mGameObject != null) {
            mGameObject.transform.position = position;
            mGameObject.transform.rotation = rotation;
        }
        mVisual.RotationNeedUpdate();
        mVisual.SpeedNeedUpdate();
        mVisual.PositionNeedUpdate();
        HandleMoved();
    }

    public VehicleVisual GetVisual() {
        return mVisual;
    }

    /// <summary>
    /// Called after every status read so seated units follow the vehicle.
    /// </summary>
    protected void HandleMoved() {
        for (ushort i = 0; i < mPassengers.Length; ++i) {
            if (mPassengers[i] != null) {
                mPassengers[i].HandleMountMoved();
            }
        }
    }
}
}
