/*
 * A battle participant driven by code instead of a connection: it plans a path across the
 * navigation graph that holds its unit, walks that path corner by corner on each update, and turns
 * to face a chosen target. SetBattleInfo looks the display name up in the text table, so GetName
 * returns an empty string until it has run. Teleport drops the cached graph, the current path and
 * the target, so the next SetPath finds the graph again at the unit's new position. Each update
 * moves the unit first, then faces and fires only while the unit is alive and a target is set.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CS
{
    public class Bot : Combatant
    {
        protected BotBattleInfo mBattleInfo = new BotBattleInfo();

        protected string mName = string.Empty;

        /// <summary>
        /// Found lazily from the unit's position by GetNavigationGraph. It is null until first
        /// requested and again after Teleport.
        /// </summary>
        protected Navigation.Graph mNavigationGraph;

        protected List<Vector2> mPath = new List<Vector2>();
        /// <summary>
        /// Index into mPath of the next corner to walk to. The path counts as finished once this
        /// reaches mPath.Count, so an empty path is always finished.
        /// </summary>
        protected int mPathCorner;

        protected Unit mTarget;

        public Bot(Battle battle, uint id) : base(battle, id)
        {
        }

        public override string GetName()
        {
            return mName;
        }

        public override ushort GetNameplate()
        {
            return mBattleInfo.mNameplate;
        }

        public BotBattleInfo GetBattleInfo()
        {
            return mBattleInfo;
        }

        public void SetBattleInfo(BotBattleInfo info)
        {
            mBattleInfo = info;
            mName = TextDataManager.Instance.GetData(mBattleInfo.mName, true);
        }

        public Navigation.Graph GetNavigationGraph()
        {
            // The graph is looked up once and then cached. If LocateGraph returns null, the lookup
            // is repeated on every call.
            if (mNavigationGraph == null)
            {
                mNavigationGraph = mBattle.GetNavigation().LocateGraph(MathHelper.Vector3To2(mUnit.GetPosition()));
            }

            return mNavigationGraph;
        }

        public void SetPath(Vector3 target)
        {
            if (GetNavigationGraph() != null)
            {
                List<Vector2> path = new List<Vector2>();
                // The path is planned with the unit's radius plus 1 as clearance; a radius of 0.5
                // plans with 1.5. If planning fails, the previous path and corner index stay
                // unchanged.
                if (GetNavigationGraph().CalcPath(MathHelper.Vector3To2(mUnit.GetPosition()), MathHelper.Vector3To2(target), mUnit.GetData().mRadius + 1.0f, ref path))
                {
                    mPath = path;
                    mPathCorner = 0;
                }
            }
        }

        /// <summary>
        /// Any value at or past mPath.Count makes IsPathFinished true, which stops UpdateMove from
        /// steering.
        /// </summary>
        public void SetPathCorner(int corner)
        {
            mPathCorner = corner;
        }

        public bool IsPathFinished()
        {
            return mPathCorner >= mPath.Count;
        }

        public void SetTarget(Unit target)
        {
            mTarget = target;
        }

        public void Teleport()
        {
            // Clearing the cache forces GetNavigationGraph to locate the graph at the unit's new
            // position.
            mNavigationGraph = null;

            if (!IsPathFinished())
            {
                // Movement is stopped only when a path was still in progress; a unit with no path
                // is left alone.
                mUnit.StopMove();

                mPath.Clear();
                mPathCorner = 0;
            }

            if (mTarget != null)
            {
                SetTarget(null);
            }
        }

        public override void Update(float deltaTime)
        {
            base.Update(deltaTime);

            if (mUnit.IsAlive())
            {
                UpdateMove(deltaTime);

                if (mTarget != null)
                {
                    UpdateFaceTowardsTarget();
                    UpdateFire(deltaTime);
                }
            }
        }

        protected void UpdateMove(float deltaTime)
        {
            if (!IsPathFinished())
            {
                Vector3 position = mUnit.GetPosition();
                // Corners are stored in 2D. This rebuilds a 3D point at the map's height before
                // the distance to the unit is measured.
                Vector3 corner = MathHelper.Vector2To3(mPath[mPathCorner], 0.0f) + Vector3.up * mBattle.GetMap().mHeight;
                // A corner counts as reached once the unit is within its radius of it. With radius
                // 0.5 and a distance of 0.4, the unit stops and the index moves on; the next
                // corner is steered toward on the following update.
                if (Vector3.Distance(position, corner) < mUnit.GetData().mRadius)
                {
                    mUnit.StopMove();

                    // To corner.
                    mPathCorner++;
                }
                else
                {
                    Vector3 v = corner - position;
                    // The heading is the angle around the up axis, measured from world forward,
                    // which is the form Move takes.
                    float angle = MathHelper.AngleAroundAxis(Vector3.forward, v, Vector3.up);

                    // Face to move.
                    mUnit.Move(angle);
                }
            }
        }

        protected void UpdateFaceTowardsTarget()
        {
            Vector3 v = mTarget.GetPosition() - mUnit.GetPosition();
            // Zeroing the height keeps a height difference from tilting the computed heading.
            v.y = 0.0f;

            float angle = MathHelper.AngleAroundAxis(Vector3.forward, v, Vector3.up);
            mUnit.SetFaceDirection(angle);
        }

        protected void UpdateFire(float deltaTime)
        {

        }
    }
}
