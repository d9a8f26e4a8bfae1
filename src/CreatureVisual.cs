/*
 * Renders a creature as a model that trails the simulated Creature: Load instantiates the model
 * from the creature asset bundle under a wrapper object, hashes the animator parameter names and
 * snaps to the creature's pose. While the creature lives, Update eases the wrapper toward the
 * simulated position and rotation; after death it stays where it was. The Handle methods turn
 * hits, death, moves and melee into animator parameters, hit effects and sounds. Before Load, or
 * when the battle stage is not loaded, there is no game object and most calls fall back to
 * defaults or do nothing.
 */
using UnityEngine;

namespace CS
{ 

public class CreatureVisual
{
    protected Creature mCreature;
    protected GameObject mGameObject;
    protected Animator mAnimator;
    protected OccludedSystem.Occluded mOccluded;
    /// <summary>
    /// Hashed animator parameter ids, indexed by CreatureAnimatorParam and filled in Load from
    /// Defines.CreatureAnimatorParamNames in the same order.
    /// </summary>
    protected int[] mAnimatorParams = new int[4];

    public CreatureVisual (Creature creature)
    {
        mCreature = creature;
    }

    public void Prepare ()
    {
        // do nothing
    }

    public void Load ()
    {
        if (!StageBattle.IsLoaded ())
            return;

        mGameObject = new GameObject ("CreatureVisual");

        GameObject model = Object.Instantiate (AssetBundleManager.Instance.Retrieve (AssetBundleNames.Creature)
            .GetAsset<GameObject> (mCreature.GetData ().mModel));
        model.transform.SetParent (mGameObject.transform, false);

        mAnimator = model.GetComponent<Animator> ();

        for (int i = 0; i < mAnimatorParams.Length; ++i)
            mAnimatorParams[i] = Animator.StringToHash (Defines.CreatureAnimatorParamNames[i]);

        SyncImmediately ();
    }

    public void Destroy ()
    {
        Object.Destroy (mGameObject);
    }

    public void Update (float deltaTime)
    {
        if (mCreature.IsAlive ())
        {
            UpdateInterpolation (deltaTime);
        }
    }

    public Vector3 GetPosition ()
    {
        if (mGameObject != null)
            return mGameObject.transform.position;
        return Vector3.zero;
    }

    public Quaternion GetRotation ()
    {
        if (mGameObject != null)
            return mGameObject.transform.rotation;
        return Quaternion.identity;
    }

    public Vector3 GetForward ()
    {
        if (mGameObject != null)
            return mGameObject.transform.forward;
        return Vector3.forward;
    }

    public Vector3 GetFirePosition ()
    {
        // Unlike Creature.GetFirePosition, this uses the displayed pose, so it lags behind the
        // simulation.
        return GetPosition () + GetRotation () * new Vector3 (0, mCreature.GetData ().mFireHeight, 0);
    }

    public void SyncImmediately ()
    {
        if (mGameObject != null)
        {
            mGameObject.transform.position = mCreature.GetPosition ();
            mGameObject.transform.rotation = mCreature.GetRotation ();
        }
    }

    public void SetAnimatorTrigger (CreatureAnimatorParam param)
    {
        if (mAnimator != null)
        {
            // A trigger still pending is cleared before being set, so repeated calls each leave
            // one set trigger.
            mAnimator.ResetTrigger (mAnimatorParams[(int)param]);
            mAnimator.SetTrigger (mAnimatorParams[(int)param]);
        }
    }

    public void SetAnimatorBool (CreatureAnimatorParam param, bool value)
    {
        if (mAnimator != null)
            mAnimator.SetBool (mAnimatorParams[(int)param], value);
    }

    public void SetAnimatorInt (CreatureAnimatorParam param, int value)
    {
        if (mAnimator != null)
            mAnimator.SetInteger (mAnimatorParams[(int)param], value);
    }

    public void SetOccludedColor (Color color)
    {
        if (mOccluded != null)
            mOccluded.ConstantParams (color);
    }

    public void HandleHitByMelee (Unit attacker)
    {
        if (mGameObject != null)
        {
            Vector3 from = attacker.GetVisual ().GetFirePosition ();
            // The ray starts at the attacker's fire point and points from the attacker toward this
            // creature; hitting the collider finds where the effect goes, and the effect faces
            // back along the ray.
            Ray ray = new Ray (from, (mCreature.GetPosition () - attacker.GetVisual ().GetEntity ().GetPosition ()).normalized);
            RaycastHit hit;
            if (mCreature.GetCollider ().Raycast (ray, out hit, float.MaxValue))
            {
                if (mCreature.GetBattle ().IsInformativeEffectPlayable (hit.point))
                {
                    GameObject effect = (GameObject)Object.Instantiate (AssetBundleManager.Instance.Retrieve (AssetBundleNames.Effect)
                        .GetAsset<GameObject> ("CS_Effect_Bullet_Hit_Unit_Pistol_White"));
                    effect.transform.position = hit.point;
                    effect.transform.forward = -ray.direction;
                    // Each effect removes itself after Defines.BattleEffectDuration seconds.
                    Object.Destroy (effect, Defines.BattleEffectDuration);
                }
            }
        }

        // The wound trigger is set even when no effect is shown.
        SetAnimatorTrigger (CreatureAnimatorParam.Wound);
    }

    public void HandleHitByBullet (Unit attacker, Vector3 point)
    {
        if (mGameObject != null)
        {
            // point is in this visual's local space and is turned into a world point before use;
            // the effect faces toward the attacker's fire point.
            Vector3 hitPoint = mGameObject.transform.TransformPoint (point);
            Vector3 hitDirection = (attacker.GetVisual ().GetFirePosition () - hitPoint).normalized;
            if (mCreature.GetBattle ().IsInformativeEffectPlayable (hitPoint))
            {
                GameObject effect = (GameObject)Object.Instantiate (AssetBundleManager.Instance.Retrieve (AssetBundleNames.Effect)
                    .GetAsset<GameObject> ("CS_Effect_Bullet_Hit_Unit_Pistol_White"));
                effect.transform.position = hitPoint;
                effect.transform.forward = hitDirection;
                Object.Destroy (effect, Defines.BattleEffectDuration);
            }
        }

        SetAnimatorTrigger (CreatureAnimatorParam.Wound);
    }

    public void HandleHitByVehicle (Vehicle attacker)
    {
        SetAnimatorTrigger (CreatureAnimatorParam.Wound);
    }

    public void HandleDeath ()
    {
        SetAnimatorBool (CreatureAnimatorParam.Dead, true);

        if (mOccluded != null)
            mOccluded.ConstantOffImmediate ();
    }

    public void HandleMove ()
    {
        SetAnimatorBool (CreatureAnimatorParam.Run, true);
    }

    public void HandleStopMove ()
    {
        SetAnimatorBool (CreatureAnimatorParam.Run, false);
    }

    public void HandleMelee ()
    {
        SetAnimatorTrigger (CreatureAnimatorParam.Attack);

        if (mGameObject != null)
        {

            // The int overload excludes 3, so one of three sounds with suffix 0, 1 or 2 is played
            // at the displayed position.
            int i = Random.Range (0, 3);

            string name = "CS_Sound_Zombie_Melee_" + i;
            SoundSystem.Instance.QuickPlay (SoundType.Sound, AssetBundleManager.Instance.Retrieve (AssetBundleNames.Sound).GetAsset<AudioClip> (name), GetPosition ());
        }
    }

    public void HandleMeleeHitUnit (Unit unit)
    {
        // do nothing
    }

    protected void UpdateInterpolation (float deltaTime)
    {
        if (mGameObject != null)
        {
            // Lerp by deltaTime * 3.8 gives a step of a fraction of the gap, then it is capped at
            // 1.5 times the creature's speed per frame: with deltaTime 0.02, a gap of 10 and speed
            // 4, the lerp step is 0.76 but the cap makes it 0.12.
            Vector3 mp = Vector3.Lerp (mGameObject.transform.position, mCreature.GetPosition (), deltaTime * 3.8f);
            float distance = Mathf.Min ((mp - mGameObject.transform.position).magnitude, mCreature.GetData ().mSpeed * deltaTime * 1.5f);
            mGameObject.transform.position = Vector3.MoveTowards (mGameObject.transform.position, mCreature.GetPosition (), distance);
            // Rotation eases with the same factor and no cap.
            mGameObject.transform.rotation = Quaternion.Slerp (mGameObject.transform.rotation, mCreature.GetRotation (), deltaTime * 3.8f);
        }
    }
}

}
