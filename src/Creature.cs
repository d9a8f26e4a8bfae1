/*
 * Simulates one creature in battle: it holds health, death state, position and rotation, and
 * drives a physics body that moves it along a navigation path, toward a target and away from other
 * creatures. Update advances the death timer, then for a living creature ages the extra impulse,
 * computes a new velocity and faces the target; CreatureVisual is updated last and trails the
 * simulated pose. Load builds the collider and rigidbody and must run before movement does
 * anything, since UpdateMove returns while there is no game object. Pose can also be set from a
 * binary stream through ReadStatus.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;

namespace CS
{

public class Creature
{
    public enum DeathState : int
    {
        NONE = 0,
        ALIVE,
        DEAD,
        EXPIRE
    }

    protected Battle mBattle;
    protected uint mID = Defines.INVALID_ID;
    protected CreatureData mData;
    protected DeathState mDeathState = DeathState.ALIVE;
    /// <summary>
    /// Seconds spent in the current death state, reset to 0 by SetDeathState and grown in every
    /// Update.
    /// </summary>
    protected float mDeathStateDelta;
    protected float mMaxHealth;
    protected float mHealth;
    protected Vector3 mPosition = Vector3.zero;
    protected Quaternion mRotation = Quaternion.identity;
    protected GameObject mGameObject;
    protected GameObject mDummy;
    protected CapsuleCollider mCollider;
    protected Rigidbody mRigidbody;
    protected bool mExtraImpulseApplying;
    /// <summary>
    /// Seconds left on the extra impulse; mExtraImpulse is added to the velocity while
    /// mExtraImpulseApplying is true.
    /// </summary>
    protected float mExtraImpulseDelta;
    protected Vector3 mExtraImpulse;

    protected CS.Navigation.Graph mNavigationGraph;
    /// <summary>
    /// Corner points of the current path on the ground plane; mPathCorner is the index of the
    /// corner being walked to and reaches Count once the last corner is passed.
    /// </summary>
    protected List<Vector2> mPath = new List<Vector2> ();
    protected int mPathCorner;
    protected Unit mTarget;

    protected CreatureVisual mVisual;

    public Creature (Battle battle, uint id, uint kind)
    {
        mBattle = battle;
        mID = id;
        mData = CreatureDataManager.Instance.GetData (kind);
        mVisual = new CreatureVisual (this);
    }

    public void Load ()
    {
        if (!StageBattle.IsLoaded ())
            return;

        mGameObject = new GameObject ("Creature");
        Utility.SetGameObjectLayer (mGameObject, LayerMask.NameToLayer (CollideLayer.CL_CREATURE));

        // Friction 0 with Multiply combining keeps the capsule from sticking to walls or other
        // bodies while it slides.
        mCollider = mGameObject.AddComponent<CapsuleCollider> ();
        PhysicMaterial mat = new PhysicMaterial ();
        mat.dynamicFriction = 0.0f;
        mat.staticFriction = 0.0f;
        mat.frictionCombine = PhysicMaterialCombine.Multiply;
        mCollider.material = mat;
        // The capsule stands on its base: with radius 0.5 and length 1, center y is 1 and height
        // is 2, so its bottom sits at the origin.
        mCollider.center = new Vector3 (0, mData.mRadius + mData.mLength * 0.5f, 0);
        mCollider.radius = mData.mRadius;
        mCollider.height = mData.mRadius * 2.0f + mData.mLength;

        mRigidbody = mGameObject.AddComponent<Rigidbody> ();
        // Only horizontal motion is left to physics; height is held by freezing Y and by
        // UpdateMove resetting y to the map height.
        mRigidbody.constraints = (RigidbodyConstraints.FreezePositionY | RigidbodyConstraints.FreezeRotation);

        SetPosition (mPosition);
        SetRotation (mRotation);
    }

    public void Destroy ()
    {
        mVisual.Destroy ();

        Object.Destroy (mGameObject);
    }

    public void Update (float deltaTime)
    {
        // The death timer runs in every state, while movement and turning run only while alive.
        UpdateDeathState (deltaTime);

        if (IsAlive ())
        {
            UpdateExtraImpulse (deltaTime);
            UpdateMove (deltaTime);
            UpdateTurn (deltaTime);
        }

        mVisual.Update (deltaTime);
    }

    public Battle GetBattle ()
    {
        return mBattle;
    }

    public uint GetID ()
    {
        return mID;
    }

    public CreatureData GetData ()
    {
        return mData;
    }

    public bool IsHostile (Unit u)
    {
        return true;
    }

    public bool IsFriendly (Unit u)
    {
        return false;
    }

    public DeathState GetDeathState ()
    {
        return mDeathState;
    }

    public void SetDeathState (DeathState state)
    {
        mDeathState = state;
        mDeathStateDelta = 0.0f;
    }

    public float GetDeathStateDelta ()
    {
        return mDeathStateDelta;
    }

    public bool IsAlive ()
    {
        return (mDeathState == DeathState.ALIVE);
    }

    public bool IsExpired ()
    {
        return (mDeathState == DeathState.EXPIRE);
    }

    public void Spawn ()
    {
    }

    public void SetDeath ()
    {
        SetDeathState (DeathState.DEAD);
        // The collider is turned off and the body made kinematic so the corpse neither blocks nor
        // gets pushed.
        EnableCollider (false);
    }

    public float GetMaxHealth ()
    {
        return mMaxHealth;
    }

    public void SetMaxHealth (float health)
    {
        mHealth = mMaxHealth = health;
    }

    public float GetHealth ()
    {
        return mHealth;
    }

    public void SetHealth (float health)
    {
        mHealth = health;
    }

    public void TakeDamage (float damage)
    {
        // Health is clamped at zero; only a living creature goes through SetDeath and
        // HandleDeath.
        mHealth = Mathf.Max (0.0f, mHealth - damage);

        if (mHealth <= 0.0f && IsAlive ())
        {
            SetDeath ();

            mVisual.HandleDeath ();
        }
    }

    public Vector3 GetPosition ()
    {
        return mPosition;
    }

    public void SetPosition (Vector3 pos)
    {
        mPosition = pos;
        if (mGameObject != null)
            mGameObject.transform.position = pos;

        HandleMoved ();
    }

    public Quaternion GetRotation ()
    {
        return mRotation;
    }

    public void SetRotation (Quaternion rot)
    {
        // Measured before the assignment so HandleTurned fires only for a real change of angle.
        bool turned = !Mathf.Approximately (Quaternion.Angle (mRotation, rot), 0.0f);

        mRotation = rot;
        if (mGameObject != null)
            mGameObject.transform.rotation = rot;

        if (turned)
            HandleTurned ();
    }

    public Vector3 GetFirePosition ()
    {
        return mPosition + mRotation * new Vector3 (0, mData.mFireHeight, 0);
    }

    public void ShowDummy (bool show)
    {
        if (mGameObject != null)
        {
            if (show)
            {
                if (mDummy == null)
                {
                    mDummy = (GameObject)Object.Instantiate (Resources.Load<GameObject> ("Model/Dummy/Capsule"));
                    mDummy.transform.SetParent (mGameObject.transform, false);
                    // Scale divides by 0.5 and 2, so the model is taken to be a capsule of radius
                    // 0.5 and height 2; radius 1 and length 2 give a total height of 4, scale (2,
                    // 2, 2) and a center at y 2.
                    mDummy.transform.localScale = new Vector3 (mData.mRadius / 0.5f, (mData.mRadius * 2.0f + mData.mLength) / 2.0f, mData.mRadius / 0.5f);
                    mDummy.transform.localPosition = new Vector3 (0, (mData.mRadius * 2.0f + mData.mLength) * 0.5f, 0);
                }
            }
            else
            {
                if (mDummy != null)
                {
                    Object.Destroy (mDummy);
                    mDummy = null;
                }
            }
        }
    }

    public CapsuleCollider GetCollider ()
    {
        return mCollider;
    }

    public void EnableCollider (bool enable)
    {
        if (mGameObject != null)
        {
            mCollider.enabled = enable;
            // A kinematic body ignores forces, so a disabled creature is not moved by collisions.
            mRigidbody.isKinematic = !enable;
        }
    }

    public void ApplyImpulse (Vector3 impulse)
    {
        // Moves instantly by the whole vector, unlike ApplyExtraImpulse, which adds a velocity
        // over time.
        SetPosition (mPosition + impulse);
    }

    public void ApplyExtraImpulse (Vector3 impulse, float duration)
    {
        mExtraImpulseApplying = true;
        mExtraImpulseDelta = duration;
        mExtraImpulse = impulse;
    }

    public void SetPath (Vector3 target)
    {
        EnsureNavigationGraph ();
        if (mNavigationGraph != null)
        {
            List<Vector2> path = new List<Vector2> ();

            // mRadius + 1 is passed as the clearance; when no path is found the old path and
            // corner are kept.
            if (mNavigationGraph.CalcPath (MathHelper.Vector3To2 (GetPosition ()), MathHelper.Vector3To2 (target), mData.mRadius + 1, ref path))
            {
                mPath = path;
                mPathCorner = 0;
            }
        }
    }

    public void SetPathCorner (int corner)
    {
        mPathCorner = corner;
    }

    public void Melee ()
    {
        mVisual.HandleMelee ();
    }

    public void SetTarget (Unit target)
    {
        mTarget = target;
    }

    public void HandleUnitMoved (Unit u)
    {
        // do nothing
    }

    public void HandleUnitDown (Unit u)
    {
        // do nothing
    }

    public void HandleUnitKilled (Unit u)
    {
        // do nothing
    }

    public void ReadStats (BinaryReader br)
    {
        float maxHealth = br.ReadSingle();
        SetMaxHealth (maxHealth);
    }

    public void ReadStatus (BinaryReader br, bool rot)
    {
        float px = br.ReadSingle ();
        float py = br.ReadSingle ();
        float pz = br.ReadSingle ();
        Vector3 pos = new Vector3 (px, py, pz);
        SetPosition (pos);

        if (rot)
        {
            // Stream order is w, x, y, z, while the Quaternion constructor takes x, y, z, w.
            float qw = br.ReadSingle ();
            float qx = br.ReadSingle ();
            float qy = br.ReadSingle ();
            float qz = br.ReadSingle ();
            Quaternion rot2 = new Quaternion (qx, qy, qz, qw);
            SetRotation (rot2);
        }
    }

    public CreatureVisual GetVisual ()
    {
        return mVisual;
    }

    protected void UpdateDeathState (float deltaTime)
    {
        mDeathStateDelta += deltaTime;
    }

    protected void UpdateExtraImpulse (float deltaTime)
    {
        if (mExtraImpulseApplying)
        {
            mExtraImpulseDelta -= deltaTime;
            // The timer is counted down before UpdateMove runs in the same Update, so an impulse
            // of duration 0 is dropped before it is ever added when deltaTime is above 0.
            if (mExtraImpulseDelta < 0.0f)
                mExtraImpulseApplying = false;
        }
    }

    protected void UpdateMove (float deltaTime)
    {
        if (mGameObject == null)
            return;

        // Non-zero velocity left from the last physics step means the body was pushed, so the
        // transform's position is taken as the new position, with y reset to the map height.
        Vector3 velocity = mRigidbody.velocity;
        bool collide = Mathf.Approximately (velocity.magnitude, 0.0f) == false;
        if (collide)
        {
            Vector3 pos = mGameObject.transform.position;
            pos.y = mBattle.GetMap ().mHeight;
            SetPosition (pos);
        }

        // Velocity is rebuilt from zero every frame, so nothing carries over between frames except
        // through position.
        mRigidbody.velocity = Vector3.zero;

        // At ENDED or later states no new movement is added, so the creature stops.
        if (mBattle.GetState () < Battle.State.ENDED)
        {
            Vector3 move = Vector3.zero;

            if (mExtraImpulseApplying)
                move += mExtraImpulse;

            Vector3 pathVelocity = Vector3.zero;
            // Within mRadius of a corner, the creature moves on to the next one and adds no path
            // velocity this frame.
            if (mPathCorner < mPath.Count)
            {
                Vector3 mp = GetPosition ();
                Vector3 p = MathHelper.Vector2To3 (mPath[mPathCorner], 0f) + Vector3.up * mBattle.GetMap ().mHeight;

                if (Vector3.Distance (mp, p) < mData.mRadius)
                {
                    mPathCorner++;
                }
                else
                {
                    Vector3 np = Vector3.MoveTowards (mp, p, mData.mSpeed * deltaTime);
                    // MoveTowards caps the step at mSpeed * deltaTime, so this velocity is at most
                    // mSpeed.
                    pathVelocity = (np - mp) / deltaTime;
                }
            }

            Vector3 targetVelocity = Vector3.zero;
            // Chasing the target starts only on the last corner or after the path ends, and stops
            // once the two radii touch.
            if (mPathCorner + 1 >= mPath.Count && mTarget != null && !mTarget.IsDead ())
            {
                Vector3 mp = GetPosition ();
                Vector3 p = mTarget.GetPosition ();
                if (Vector3.Distance (mp, p) > mData.mRadius + mTarget.GetData ().mRadius)
                {
                    Vector3 np = Vector3.MoveTowards (mp, p, mData.mSpeed * deltaTime);
                    targetVelocity = (np - mp) / deltaTime;
                }
            }

            Vector3 totalVelocity = pathVelocity + targetVelocity;
            // Path and target velocities can point the same way, so their sum is capped back to
            // mSpeed.
            if (totalVelocity.magnitude > mData.mSpeed)
                totalVelocity = totalVelocity.normalized * mData.mSpeed;

            move += totalVelocity;

            Vector3 avoidVelocity = Vector3.zero;
            // Each living neighbour closer than both radii plus 2 pushes away in proportion to the
            // overlap: radii 0.5 and 0.5 give a reach of 3, so a neighbour at distance 1 adds a
            // push of length 2.
            foreach (Creature c in mBattle.GetCreatures ())
            {
                if (c != this && c.IsAlive ())
                {
                    Vector3 fromC = GetPosition () - c.GetPosition ();
                    float distC = fromC.magnitude;
                    float factorC = 2.0f;

                    float maxDistC = GetData ().mRadius + c.GetData ().mRadius + factorC;
                    if (distC < maxDistC)
                    {
                        avoidVelocity += fromC.normalized * (maxDistC - distC);
                    }
                }
            }
            // The summed push is then reset to length mSpeed whatever its size, so its strength
            // depends only on having a neighbour in reach.
            if (!Mathf.Approximately (avoidVelocity.magnitude, 0.0f))
            {
                avoidVelocity.Normalize ();
                avoidVelocity *= mData.mSpeed;
            }

            move += avoidVelocity;

            mRigidbody.velocity += move;
        }

        // The animation follows the velocity actually set, so a creature held still once the
        // battle has ended plays its stop-move state.
        velocity = mRigidbody.velocity;
        if (Mathf.Approximately (velocity.magnitude, 0.0f) == false)
            mVisual.HandleMove ();
        else
            mVisual.HandleStopMove ();
    }

    protected void UpdateTurn (float deltaTime)
    {
        if (mBattle.GetState () < Battle.State.ENDED)
        {
            if (mTarget != null)
            {
                // Faces the target's visual entity rather than its simulated position, turning
                // only about the up axis.
                float yaw = MathHelper.AngleAroundAxis (Vector3.forward,
                    mTarget.GetVisual ().GetEntity ().GetPosition () - GetPosition (),
                    Vector3.up);
                Quaternion _rot = Quaternion.Euler (new Vector3 (0, yaw, 0));

                SetRotation (_rot);
            }
        }
    }

    protected virtual void HandleMoved ()
    {
    }

    protected virtual void HandleTurned ()
    {
    }

    protected void EnsureNavigationGraph ()
    {
        if (mNavigationGraph == null)
        {
            // The graph is chosen once, from the position at the first SetPath call, and reused
            // after that.
            mNavigationGraph = mBattle.GetNavigation ().LocateGraph (MathHelper.Vector3To2 (GetPosition ()));
        }
    }
}

}
