/*
 * Draws the tutorial's scene effects: a poison fog sized to the current safe zone, a target
 * marker, and a row of arrows from the local unit to that marker. BattleTutorial drives it through
 * HandleSafeZoneChanged, SetTarget and HideTarget. Update reads the zone from the battle each
 * frame. Load has to run before those calls, because it creates the fog and marker objects they
 * use.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace CS
{
    public class BattleVisualTutorial : BattleVisual
    {
        /// <summary>
        /// This is the zone diameter that maps to fog scale 1. For example, a radius of 150 gives a
        /// scale of 300 / 200 = 1.5 on x and z.
        /// </summary>
        public static float SafeZoneEffectSize = 200f;

        /// <summary>
        /// World distance between neighbouring arrows along the path to the marker.
        /// </summary>
        public static float ArrowSpacing = 2f;

        protected BattleTutorial mBattleTutorial;

        protected GameObject mSafeZone;

        protected GameObject mTarget;

        protected List<GameObject> mArrows = new List<GameObject>();

        public BattleVisualTutorial(BattleTutorial battle)
            : base(battle)
        {
            mBattleTutorial = battle;
        }

        public override void Load()
        {
            base.Load();

            // The fog starts hidden, and HandleSafeZoneChanged turns it on once a zone exists.
            mSafeZone = UnityEngine.Object.Instantiate<GameObject>(AssetBundleManager.Instance.Retrieve(AssetBundleNames.Effect).GetAsset<GameObject>("CS_Effect_Poison_Fog"));
            mSafeZone.SetActive(false);

            NcUvAnimation ncUvAnimation = mSafeZone.transform.Find("Part_1/zhu_2").GetComponent<NcUvAnimation>();
            ncUvAnimation.OnUpdateToolData();
            ncUvAnimation.SetFixedTileSize(true);

            mTarget = UnityEngine.Object.Instantiate<GameObject>(AssetBundleManager.Instance.Retrieve(AssetBundleNames.Effect).GetAsset<GameObject>("CS_Effect_Tutorial_Target"));
            mTarget.SetActive(false);
        }

        public override void Destroy()
        {
            UnityEngine.Object.Destroy(mSafeZone);

            base.Destroy();
        }

        public override void Update(float deltaTime)
        {
            base.Update(deltaTime);

            if (mSafeZone.activeSelf)
            {
                Vector3 position = mBattleTutorial.GetSafeZone().mCenter;
                mSafeZone.transform.position = position;

                float scale = mBattleTutorial.GetSafeZone().mRadius * 2f / SafeZoneEffectSize;
                mSafeZone.transform.localScale = new Vector3(scale, 1f, scale);
            }

            if(mTarget != null && mTarget.activeSelf)
            {
                Vector3 endPosition = mTarget.transform.position;
                Vector3 startPosition = mBattle.GetLocalUnit().GetPosition();
                // Flattening the start to the marker's height keeps the arrows level and their
                // rotation horizontal.
                startPosition.y = endPosition.y;

                // The flat distance is divided by the spacing and truncated. For example, 9.5
                // units at spacing 2 gives 4 arrows, placed 2, 4, 6 and 8 units back from the
                // marker toward the unit.
                int arrowCount = (int)((endPosition - startPosition).magnitude / ArrowSpacing);
                Quaternion rotation = Quaternion.LookRotation(endPosition - startPosition, Vector3.up);

                for (int i = 0; i < arrowCount; i++)
                {
                    // Arrows are pooled: existing ones are reactivated, and new ones are
                    // instantiated only when the count exceeds the pool. The loop below
                    // deactivates surplus arrows rather than destroying them.
                    if(i < mArrows.Count)
                    {
                        if(!mArrows[i].activeSelf)
                        {
                            mArrows[i].SetActive(true);
                        }
                    }
                    else
                    {
                        GameObject arrow = UnityEngine.Object.Instantiate<GameObject>(AssetBundleManager.Instance.Retrieve(AssetBundleNames.Effect).GetAsset<GameObject>("CS_Effect_Tutorial_Arrow"));
                        mArrows.Add(arrow);
                    }

                    Vector3 position = endPosition + ((float)(i + 1) * ((startPosition - endPosition).normalized * ArrowSpacing));
                    mArrows[i].transform.position = position;
                    mArrows[i].transform.rotation = rotation;
                }
                
                for (int i = arrowCount; i < mArrows.Count; i++)
                {
                    if (mArrows[i].activeSelf)
                    {
                        mArrows[i].SetActive(false);
                    }
                }
            }
        }

        public void HandleSafeZoneChanged()
        {
            BattleSurvival.SafeZoneState state = mBattleTutorial.GetSafeZoneState();
            mSafeZone.SetActive(state != BattleSurvival.SafeZoneState.SZ_NONE);
        }

        public void SetTarget(Vector3 position)
        {
            // A hidden marker is moved and shown. A visible marker moves only when the position
            // differs.
            if (!mTarget.activeSelf)
            {
                mTarget.transform.position = position;
                mTarget.SetActive(true);
            }
            else if (mTarget.transform.position != position)
            {
                mTarget.transform.position = position;
            }
        }

        public void HideTarget()
        {
            mTarget.SetActive(false);
        }
    }
}
