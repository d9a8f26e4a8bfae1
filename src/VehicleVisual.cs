/*
 * Draws a Vehicle in the battle scene by easing its model toward the vehicle's rotation, speed and
 * position rather than copying them each frame. Load creates the root object, the model, an
 * attachment node and a looping driving sound, then snaps to the vehicle's current state. The
 * NeedUpdate methods only set dirty flags. Update, called per frame, then works through those
 * flags in a fixed order: angular speed is settled before rotation and speed before position, so
 * each movement uses the rate worked out in that same frame. Event handlers swap the model on a
 * skin change, play hit and explosion effects, tint the model on death, and set outline state.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace CS
{
  public class VehicleVisual
  {
    /// <summary>
    /// Pitch and roll are lerped by this factor times deltaTime, so they ease in exponentially and
    /// do not move at a fixed rate.
    /// </summary>
    public static float SmoothingPitchSpeed = 5.0f;

    public static float SmoothingRollSpeed = 5.0f;

    /// <summary>
    /// Rotation counts as settled once Quaternion.Dot between the shown and target rotation is
    /// above this value.
    /// </summary>
    public static float SmoothingRotationTolerance = 0.999995f;

    /// <summary>
    /// The per-second rate at which mAngularSpeed moves toward its goal is this minimum plus the
    /// gap times SmoothingAngularSpeedScalar.
    /// </summary>
    public static float SmoothingAngularSpeedMin = 1500.0f;

    public static float SmoothingAngularSpeedScalar = 80.0f;

    /// <summary>
    /// The shown position stops chasing once it is within this distance of the vehicle's position.
    /// </summary>
    public static float SmoothingPositionTolerance = 0.001f;

    /// <summary>
    /// At a gap of this distance or more, the model jumps straight to the target position instead
    /// of sliding there.
    /// </summary>
    public static float SnapPositionTolerance = 9.0f;

    /// <summary>
    /// Works like the angular pair: the rate at which mSpeed approaches mSpeedGoal is this minimum
    /// plus gap times SmoothingSpeedScalar.
    /// </summary>
    public static float SmoothingSpeedMin = 1.0f;

    public static float SmoothingSpeedScalar = 80.0f;

    public static Color DeathColor = new Color32(25, 25, 25, 255);

    /// <summary>
    /// The burning effect is raised by this height above the engine collision point.
    /// </summary>
    public static float DestroyedEffectOffset = 1.0f;

    /// <summary>
    /// Steering angle in degrees for the front wheel wrappers. Left turns use its negative.
    /// </summary>
    public static float MaxWheelYaw = 20.0f;

    public static float WheelYawSpeed = 80.0f;

    /// <summary>
    /// The driving sound is stopped only when the absolute vehicle speed is below this value and
    /// the vehicle reports it is not moving.
    /// </summary>
    public static float DrivingSoundStopSpeed = 0.01f;

    protected Vehicle mVehicle;

    protected GameObject mGameObject;

    protected GameObject mEntity;

    /// <summary>
    /// Yaw rate in degrees per second that UpdateRotation uses to turn mYaw.
    /// </summary>
    protected float mAngularSpeed;

    protected bool mAngularSpeedDirty;

    protected float mAngularSpeedGoal;

    protected bool mAngularSpeedGoalDirty;

    /// <summary>
    /// Yaw gap divided by the time since the last measurement. It lets the goal rate rise when the
    /// shown yaw falls behind.
    /// </summary>
    protected float mLeapAngularSpeed;

    /// <summary>
    /// Seconds gathered since the last leap measurement. The same pattern is used by
    /// mLeapSpeedDelta for position.
    /// </summary>
    protected float mLeapAngularSpeedDelta;

    protected bool mLeapAngularSpeedDirty;

    protected float mYaw;

    protected float mPitch;

    protected float mRoll;

    /// <summary>
    /// Starts true, so a visual that was never synced chases the vehicle's rotation on its first
    /// Update.
    /// </summary>
    protected bool mRotationDirty = true;

    protected float mSpeed;

    protected bool mSpeedDirty;

    protected float mSpeedGoal;

    protected bool mSpeedGoalDirty;

    protected float mLeapSpeed;

    protected float mLeapSpeedDelta;

    protected bool mLeapSpeedDirty;

    protected bool mPositionDirty = true;

    /// <summary>
    /// Starts true, so the outline components rebuild their materials on the first Update.
    /// </summary>
    protected bool mRenderersDirty = true;

    /// <summary>
    /// Holds the wrapper objects made in ApplyEntity, not the wheel meshes, so steering and spin
    /// stay on separate transforms.
    /// </summary>
    protected List<GameObject> mFrontWheels = new List<GameObject>();

    protected List<GameObject> mWheels = new List<GameObject>();

    /// <summary>
    /// Kept parallel to mWheels: index i of one belongs to index i of the other.
    /// </summary>
    protected List<float> mWheelRadiuses = new List<float>();

    protected HighlightingSystem.Highlighter[] mHighlighting;

    /// <summary>
    /// Indexed by seat and read against mHighlighting at the same index.
    /// </summary>
    protected bool[] mHighlightingEnabled;

    protected OccludedSystem.Occluded mOccluded;

    protected Color mOccludedColor;

    protected bool mOccludedEnabled;

    protected GameObject mAttachmentNode;

    protected Sound mDrivingSound;

    public VehicleVisual(Vehicle vehicle)
    {
      mVehicle = vehicle;
    }
    
    public void Load()
    {
      // Outside a loaded battle stage nothing is built and mGameObject stays null. The getters and
      // event handlers check for that, but Update assumes Load has created the root.
      if (!StageBattle.IsLoaded())
      {
        return;
      }
      
      mGameObject = new GameObject("VehicleVisual");
      
      // ApplyEntity parents the model under mGameObject, so the root has to exist first.
      ApplyEntity();
      
      mAttachmentNode = new GameObject("AttachmentNode");
      mAttachmentNode.transform.SetParent(mGameObject.transform, false);
      
      mDrivingSound = SoundSystem.Instance.CreateSound(SoundType.Sound);
      mDrivingSound.GetGameObject().transform.SetParent(mGameObject.transform, false);
      mDrivingSound.GetAudioSource().clip = AssetBundleManager.Instance.Retrieve(AssetBundleNames.Sound).GetAsset<AudioClip>("CS_Sound_Vehicle_Driving");
      mDrivingSound.GetAudioSource().loop = true;
      mDrivingSound.GetAudioSource().spatialBlend = 1.0f;
      mDrivingSound.GetAudioSource().minDistance = 10.0f;
      mDrivingSound.GetAudioSource().maxDistance = 100.0f;
      // Fully 3D looping source, heard between 10 and 100 units along the source's custom rolloff
      // curve.
      mDrivingSound.GetAudioSource().rolloffMode = AudioRolloffMode.Custom;
      
      // Snapping here stops the first frames from sliding the model in from the world origin.
      SyncImmediately();
    }
    
    public void Destroy()
    {
      UnityEngine.Object.Destroy(mGameObject);
    }

    /// <summary>
    /// Order matters: each Update step reads rates or state that the step before it has just set in
    /// this frame.
    /// </summary>
    public void Update(float deltaTime)
    {
      UpdateAngularSpeed(deltaTime);
      UpdateRotation(deltaTime);
      UpdateSpeed(deltaTime);
      UpdatePosition(deltaTime);
      UpdateRenderersDirty(deltaTime);
      UpdateWheels(deltaTime);
      UpdateSounds(deltaTime);
    }

    /// <summary>
    /// Before Load, or outside battle, this falls back to the origin. GetRotation and GetForward
    /// fall back to identity and world forward in the same way.
    /// </summary>
    public Vector3 GetPosition()
    {
      if (mGameObject != null)
      {
        return mGameObject.transform.position;
      }
      return Vector3.zero;
    }

    public Quaternion GetRotation()
    {
      if (mGameObject != null)
      {
        return mGameObject.transform.rotation;
      }
      return Quaternion.identity;
    }

    public Vector3 GetForward()
    {
      if (mGameObject != null)
      {
        return mGameObject.transform.forward;
      }
      return Vector3.forward;
    }

    /// <summary>
    /// Called when the vehicle's rotation changes. It asks for a new yaw-rate measurement and
    /// restarts the rotation chase.
    /// </summary>
    public void RotationNeedUpdate()
    {
      mLeapAngularSpeedDirty = true;
      mRotationDirty = true;
    }
    
    /// <summary>
    /// Only the speed goal is recomputed; the leap measurement stays as it is.
    /// </summary>
    public void SpeedNeedUpdate()
    {
      mSpeedGoalDirty = true;
    }
    
    /// <summary>
    /// Called when the vehicle's position changes. It measures a new leap speed and restarts the
    /// position chase.
    /// </summary>
    public void PositionNeedUpdate()
    {
      mLeapSpeedDirty = true;
      mPositionDirty = true;
    }
    
    /// <summary>
    /// Drops all smoothing state: the yaw rate goes back to the vehicle's max turn speed, leap
    /// values are zeroed, and the transform takes the vehicle's exact rotation and position.
    /// </summary>
    public void SyncImmediately()
    {
      mAngularSpeed = mVehicle.GetStats().mMaxTurnSpeed;
      mAngularSpeedGoal = mAngularSpeed;
      mLeapAngularSpeed = 0.0f;
      mLeapAngularSpeedDelta = 0.0f;
      
      Quaternion rotation = mVehicle.GetRotation();
      Vector3 eulerAngles = rotation.eulerAngles;
 
      mYaw = eulerAngles.y;
      mPitch = eulerAngles.x;
      mRoll = eulerAngles.z;
      
      if (mGameObject != null)
      {
        mGameObject.transform.rotation = rotation;
      }
      
      mRotationDirty = false;
      
      mSpeed = mVehicle.GetSpeed();
      mSpeedGoal = mSpeed;
      mLeapSpeed = 0.0f;
      mLeapSpeedDelta = 0.0f;
      
      if (mGameObject != null)
      {
        mGameObject.transform.position = mVehicle.GetPosition();
      }
      
      mPositionDirty = false;
    }

    public void SetHighlighting(ushort seat, bool highlighting)
    {
      // A seat past the array end is ignored, yet every seat's highlight is still applied again
      // below.
      if (mHighlightingEnabled != null && seat < mHighlightingEnabled.Length)
      {
        mHighlightingEnabled[seat] = highlighting;
      }
      ApplyHighlighting();
    }
    
    public GameObject GetmAttachmentNode()
    {
      return mAttachmentNode;
    }
    
    public void HandleHitObstacle(Obstacle obstacle, Vector3 point)
    {
    }
    
    public void HandleHitUnit(Unit unit, Vector3 point)
    {
      if (mGameObject != null)
      {
        // The int overload of Random.Range excludes its upper bound, so index is 0 or 1 and one of
        // two clips is picked.
        int index = UnityEngine.Random.Range(0, 2);
        string name = "CS_Sound_Vehicle_Hit_Unit_" + index;
        SoundSystem.Instance.QuickPlay(SoundType.Sound, AssetBundleManager.Instance.Retrieve(AssetBundleNames.Sound).GetAsset<AudioClip>(name), point);
      }
    }
    
    public void HandleHitVehicle(Vehicle vehicle, Vector3 point)
    {
      if (mGameObject != null)
      {
        // Uses the same two unit-hit clips as HandleHitUnit.
        int index = UnityEngine.Random.Range(0, 2);
        string name = "CS_Sound_Vehicle_Hit_Unit_" + index;
        SoundSystem.Instance.QuickPlay(SoundType.Sound, AssetBundleManager.Instance.Retrieve(AssetBundleNames.Sound).GetAsset<AudioClip>(name), point);
      }
    }
    
    public void HandleHitCreature(Creature creature, Vector3 point)
    {
      if (mGameObject != null)
      {
        // Uses the same two unit-hit clips as HandleHitUnit.
        int index = UnityEngine.Random.Range(0, 2);
        string name = "CS_Sound_Vehicle_Hit_Unit_" + index;
        SoundSystem.Instance.QuickPlay(SoundType.Sound, AssetBundleManager.Instance.Retrieve(AssetBundleNames.Sound).GetAsset<AudioClip>(name), point);
      }
    }
    
    public void HandleDeath()
    {
      if (mGameObject != null)
      {
        Utility.SetGameObjectColor(mGameObject, DeathColor);
      }
    }
    
    public void HandleSkinChanged()
    {
      if (mGameObject != null)
      {
        // Rebuilds the model from the new skin data. ApplyEntity destroys the old model together
        // with its wheel wrappers and exhaust effects.
        ApplyEntity();
      }
    }
    
    public void HandleDrive()
    {
      // Only starts the loop, and only if it is not already playing. UpdateSounds is the place
      // that stops it.
      if (mDrivingSound != null && mVehicle.IsMoving() && mDrivingSound.GetAudioSource().isPlaying == false)
      {
        mDrivingSound.GetAudioSource().Play();
      }
    }
    
    public void HandlePassengersChanged()
    {
      // The outline colour depends on how the passenger relates to the battle's local unit. With
      // no passenger the outline is turned off.
      Unit passenger = mVehicle.GetPassenger();
      if (passenger != null)
      {
        if (mVehicle.GetBattle().GetLocalUnit().IsFriendly(passenger))
        {
          mOccludedColor = Defines.ColorFriendly;
        }
        else
        {
          mOccludedColor = Defines.ColorHostile;
        }
        mOccludedEnabled = true;
      }
      else
      {
        mOccludedEnabled = false;
      }
      ApplyOccluded();
    }
    
    public void HandleExplode()
    {
      if (mGameObject != null)
      {
        Vector3 exhaustPosition = mVehicle.GetPointPosition(mVehicle.GetCollisionData().mEngine);
        
        // The explosion has no parent and is destroyed after the battle effect duration, so it
        // stays where the blast happened.
        GameObject effectExplodeGameObject = UnityEngine.Object.Instantiate(AssetBundleManager.Instance.Retrieve(AssetBundleNames.Effect).GetAsset<GameObject>("CS_Effect_Vehicle_Explode"), GetPosition(), Quaternion.identity, null);
        effectExplodeGameObject.AddComponent<OccludedSystem.OccludedBlocker>();
        UnityEngine.Object.Destroy(effectExplodeGameObject, Defines.BattleEffectDuration);

        // The burning effect is parented to the root. It follows the wreck and lasts until the
        // visual is destroyed.
        GameObject effectBurnningGameObject = UnityEngine.Object.Instantiate(AssetBundleManager.Instance.Retrieve(AssetBundleNames.Effect).GetAsset<GameObject>("CS_Effect_Vehicle_Burning"), exhaustPosition + Vector3.up * DestroyedEffectOffset, Quaternion.identity, mGameObject.transform);
        effectBurnningGameObject.AddComponent<OccludedSystem.OccludedBlocker>();
        
        SoundSystem.Instance.QuickPlay(SoundType.Sound, AssetBundleManager.Instance.Retrieve(AssetBundleNames.Sound).GetAsset<AudioClip>("CS_Sound_Grenade_Frag_Explode"), exhaustPosition);
      }
    }
    
    protected void UpdateAngularSpeed(float deltaTime)
    {
      // Time keeps building up between measurements, so a leap divides by the full gap since the
      // last one.
      mLeapAngularSpeedDelta += deltaTime;
      if (mLeapAngularSpeedDirty)
      {
        // If no time has gone by, the division is skipped and the last leap speed is kept, while
        // the gathered time carries over.
        if (Mathf.Approximately(mLeapAngularSpeedDelta, 0.0f) == false)
        {
          mLeapAngularSpeed = Mathf.Abs(Mathf.DeltaAngle(mYaw, mVehicle.GetRotation().eulerAngles.y)) / mLeapAngularSpeedDelta;
          mLeapAngularSpeedDelta = 0.0f;
        }
        mAngularSpeedGoalDirty = true;
        mLeapAngularSpeedDirty = false;
      }
      if (mAngularSpeedGoalDirty)
      {
        // Example: the shown yaw is 10, the vehicle's yaw is 40, and 0.1 s has passed, which gives
        // a leap of 300 deg/s. With a max turn speed of 90, the goal is max(90, 150) = 150.
        mAngularSpeedGoal = Mathf.Max(mVehicle.GetStats().mMaxTurnSpeed, mLeapAngularSpeed * 0.5f);
        mAngularSpeedDirty = true;
        mAngularSpeedGoalDirty = false;
      }
      if (mAngularSpeedDirty)
      {
        float distance = Mathf.Abs(mAngularSpeedGoal - mAngularSpeed);
        // Example: going from 90 to 150, the gap is 60, so the rate is 1500 + 60*80 = 6300. At
        // deltaTime 0.02 the step is 126, which reaches the goal in one frame.
        mAngularSpeed = Mathf.MoveTowards(mAngularSpeed, mAngularSpeedGoal, (SmoothingAngularSpeedMin + distance * SmoothingAngularSpeedScalar) * deltaTime);
        if (Mathf.Approximately(mAngularSpeed, mAngularSpeedGoal))
        {
          mAngularSpeedDirty = false;
        }
      }
    }
    
    protected void UpdateRotation(float deltaTime)
    {
      if (mRotationDirty)
      {
        Quaternion rotation = mVehicle.GetRotation();
        Vector3 eulerAngles = rotation.eulerAngles;

        // Yaw turns at the linear rate mAngularSpeed along the shortest way around. Pitch and roll
        // ease in by lerp instead.
        mYaw = Mathf.MoveTowardsAngle(mYaw, eulerAngles.y, mAngularSpeed * deltaTime);
        mPitch = Mathf.LerpAngle(mPitch, eulerAngles.x, SmoothingPitchSpeed * deltaTime);
        mRoll = Mathf.LerpAngle(mRoll, eulerAngles.z, SmoothingRollSpeed * deltaTime);

        mGameObject.transform.rotation = Quaternion.Euler(mPitch, mYaw, mRoll);

        // The check compares the transform's final rotation with the target, so all three axes
        // have to settle before the flag clears.
        if (Quaternion.Dot(mGameObject.transform.rotation, rotation) > SmoothingRotationTolerance)
        {
          mRotationDirty = false;
        }
      }
    }
    
    protected void UpdateSpeed(float deltaTime)
    {
      mLeapSpeedDelta += deltaTime;
      if (mLeapSpeedDirty)
      {
        if (Mathf.Approximately(mLeapSpeedDelta, 0.0f) == false)
        {
          // The leap is measured as the distance still to cover (from the shown position to the
          // vehicle's position) divided by the elapsed time. It is not the distance the vehicle
          // travelled.
          mLeapSpeed = (mGameObject.transform.position - mVehicle.GetPosition()).magnitude / mLeapSpeedDelta;
          mLeapSpeedDelta = 0.0f;
        }
        mSpeedGoalDirty = true;
        mLeapSpeedDirty = false;
      }
      if (mSpeedGoalDirty)
      {
        // Half the leap speed can lift the goal above the vehicle's own speed, so the model
        // catches up when it lags behind.
        mSpeedGoal = Mathf.Max(mVehicle.GetSpeed(), mLeapSpeed * 0.5f);
        mSpeedDirty = true;
        mSpeedGoalDirty = false;
      }
      if (mSpeedDirty)
      {
        float distance = Mathf.Abs(mSpeedGoal - mSpeed);
        mSpeed = Mathf.MoveTowards(mSpeed, mSpeedGoal, (SmoothingSpeedMin + distance * SmoothingSpeedScalar) * deltaTime);
        if (Mathf.Approximately(mSpeed, mSpeedGoal))
        {
          mSpeedDirty = false;
        }
      }
    }
    
    protected void UpdatePosition(float deltaTime)
    {
      if (mPositionDirty)
      {
        Vector3 position = mVehicle.GetPosition();
        // Example: with a gap of 4 units, a speed of 10 and deltaTime 0.02, the model moves 0.2
        // units. A gap of 12 is over 9, so it snaps straight to the target.
        if (Vector3.SqrMagnitude(mGameObject.transform.position - position) < SnapPositionTolerance * SnapPositionTolerance)
        {
          mGameObject.transform.position = Vector3.MoveTowards(mGameObject.transform.position, position, mSpeed * deltaTime);
        }
        else
        {
          mGameObject.transform.position = position;
        }

        if (Vector3.SqrMagnitude(mGameObject.transform.position - position) < SmoothingPositionTolerance * SmoothingPositionTolerance)
        {
          mPositionDirty = false;
        }
      }
    }
    
    protected void UpdateRenderersDirty(float deltaTime)
    {
      if (mRenderersDirty)
      {
        if (mOccluded != null)
        {
          // The outline components reload materials because ApplyEntity may have replaced every
          // renderer.
          mOccluded.ReinitMaterials(true);
        }
        if (mHighlighting != null)
        {
          foreach (HighlightingSystem.Highlighter highlighter in mHighlighting)
          {
            highlighter.ReinitMaterials(true);
          }
        }
        mRenderersDirty = false;
      }
    }
    
    protected void UpdateWheels(float deltaTime)
    {
      float targetAngle = 0.0f;
      // Left takes priority if both turn queries are true.
      if (mVehicle.IsTurningLeft())
      {
        targetAngle = -MaxWheelYaw;
      }
      else if (mVehicle.IsTurningRight())
      {
        targetAngle = MaxWheelYaw;
      }
      
      foreach (GameObject frontWheel in mFrontWheels)
      {
        // Only the wrapper's y angle changes. The wheel's spin about x is applied to the child
        // wheel, so steering and spin do not overwrite each other.
        frontWheel.transform.localEulerAngles = new Vector3(frontWheel.transform.localEulerAngles.x, Mathf.MoveTowardsAngle(frontWheel.transform.localEulerAngles.y, targetAngle, WheelYawSpeed * deltaTime), frontWheel.transform.localEulerAngles.z);
      }
      
      for (ushort i = 0; i < mWheels.Count; i++)
      {
        // Angular speed in rad/s is the linear speed divided by the radius. For example, speed 5
        // and radius 0.5 give 10 rad/s, about 573 degrees per second.
        float amount = (mVehicle.GetSpeed() / mWheelRadiuses[i]) * Mathf.Rad2Deg;
        mWheels[i].transform.Rotate(new Vector3(amount * deltaTime, 0.0f, 0.0f), Space.Self);
      }
    }
    
    protected void UpdateSounds(float deltaTime)
    {
      if (mDrivingSound != null && mVehicle.IsMoving() == false && Mathf.Abs(mVehicle.GetSpeed()) < DrivingSoundStopSpeed && mDrivingSound.GetAudioSource().isPlaying)
      {
        mDrivingSound.GetAudioSource().Stop();
      }
    }

    protected void HandleEntityChanged()
    {
      // Puts the new model on the Entity render layer and marks renderers so their materials are
      // rebuilt on the next Update.
      Utility.SetGameObjectLayer(mGameObject, LayerMask.NameToLayer(RenderLayer.Entity));
      mRenderersDirty = true;
    }
    
    protected void ApplyEntity()
    {
      if (mEntity != null)
      {
        UnityEngine.Object.Destroy(mEntity);
      }
      
      // The first model entry of the vehicle's current skin is used.
      mEntity = UnityEngine.Object.Instantiate(AssetBundleManager.Instance.Retrieve(AssetBundleNames.Vehicle).GetAsset<GameObject>(mVehicle.GetSkinData().mModel[0]));
      mEntity.transform.SetParent(mGameObject.transform, false);
      
      mFrontWheels.Clear();
      mWheels.Clear();
      mWheelRadiuses.Clear();
      
      // Wheels are found by the name Wheel_ plus their index. The first mFrontWheels indices are
      // treated as steerable.
      for (ushort i = 0; i < mVehicle.GetData().mFrontWheels; i++)
      {
        GameObject wheel = Utility.FindGameObjectByName(mEntity, "Wheel_" + i, false);
        if (wheel != null)
        {
          GameObject wrapper = new GameObject("WheelWrapper_" + i);
          wrapper.transform.SetParent(wheel.transform.parent, false);
          // The wrapper copies the wheel's local transform, so it sits exactly where the wheel was
          // inside the same parent.
          wrapper.transform.localPosition = wheel.transform.localPosition;
          wrapper.transform.localRotation = wheel.transform.localRotation;
          wrapper.transform.localScale = wheel.transform.localScale;
          
          // SetParent keeps the wheel's world pose by default, so it does not move visibly when
          // placed under the wrapper.
          wheel.transform.SetParent(wrapper.transform);
          mFrontWheels.Add(wrapper);
        }
      }
      
      // Wheels from the front-wheel count up to the total count each get an exhaust effect at
      // their world position, parented to the model.
      for (ushort i = mVehicle.GetData().mFrontWheels; i < mVehicle.GetData().mWheels; i++)
      {
        GameObject wheel = Utility.FindGameObjectByName(mEntity, "Wheel_" + i, false);
        if (wheel != null)
        {
          GameObject exhaust = UnityEngine.Object.Instantiate(AssetBundleManager.Instance.Retrieve(AssetBundleNames.Effect).GetAsset<GameObject>("CS_Effect_Vehicle_Exhaust"));
          exhaust.transform.position = wheel.transform.position;
          exhaust.transform.SetParent(mEntity.transform, true);
          exhaust.AddComponent<OccludedSystem.OccludedBlocker>();
        }
      }
      
      for (ushort i = 0; i < mVehicle.GetData().mWheels; i++)
      {
        // This still finds front wheels after they were moved under wrappers, so mWheels holds the
        // wheel meshes while mFrontWheels holds their wrappers.
        GameObject wheel = Utility.FindGameObjectByName(mEntity, "Wheel_" + i, false);
        if (wheel != null)
        {
          mWheels.Add(wheel);
          
          Bounds bounds = Utility.GetGameObjectBounds(wheel);
          // Half the bounds depth along z is used as the radius, to match the spin about the x
          // axis. Wheels that are not found add nothing to either list, which keeps the two lists
          // aligned.
          mWheelRadiuses.Add(bounds.extents.z);
        }
      }
      
      HandleEntityChanged();
    }
    
    protected void ApplyHighlighting()
    {
      if (mHighlighting != null && mHighlightingEnabled != null)
      {
        for (ushort i = 0; i < mHighlightingEnabled.Length; i++)
        {
          // Seats beyond the highlighter array, and null highlighters, are skipped.
          if (i < mHighlighting.Length && mHighlighting[i] != null)
          {
            if (mHighlightingEnabled[i])
            {
              mHighlighting[i].ConstantOnImmediate();
            }
            else
            {
              mHighlighting[i].ConstantOffImmediate();
            }
          }
        }
      }
    }

    protected void ApplyOccluded()
    {
      if (mOccluded != null)
      {
        // The colour is set before switching on or off, so turning the outline on shows the
        // current friendly or hostile colour.
        mOccluded.ConstantParams(mOccludedColor);
        if (mOccludedEnabled)
        {
          mOccluded.ConstantOnImmediate();
        }
        else
        {
          mOccluded.ConstantOffImmediate();
        }
      }
    }
  }
}
