/*
 * Portals give the funnel pass a pair of corners to pass between. A NodePortal's corners are the
 * two ends of a shared triangle edge, and a ClosedPortal collapses both corners to one point to
 * mark a path's start or end.
 */
using UnityEngine;

namespace CS.Navigation
{
    public abstract class Portal
    {
        public abstract Vector2 GetCorner(int corner);
    }

    public class NodePortal : Portal
    {
        public Node mNode;
        public float mCost;

        //indices of mNode
        public int[] mIndices = new int[2];

        public override Vector2 GetCorner(int corner)
        {
            // The indices come from the owning node, but both nodes share one graph vertex array.
            return mNode.mGraph.mVertices[mIndices[corner]];
        }
    }

    public class ClosedPortal : Portal
    {
        public ClosedPortal(Vector2 point)
        {
            mPoint = point;
        }

        public override Vector2 GetCorner(int corner)
        {
            // Both corners are the same point, so the funnel gets zero width there.
            return mPoint;
        }

        public Vector2 mPoint;
    }
}
