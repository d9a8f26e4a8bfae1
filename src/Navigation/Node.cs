/*
 * Represents one triangle of a navigation Graph as three indices into the graph's vertex array. It
 * also holds the portals to neighbouring triangles and the scratch costs A* writes during a
 * search. Containment, centroid, closest border point and random interior points are all computed
 * from those three vertices.
 */
using UnityEngine;
using System.Collections.Generic;

namespace CS.Navigation
{
    public class Node
    {
        public Node(Graph graph, int id)
        {
            mGraph = graph;
            mID = id;
        }

        public bool Contains(Vector2 point)
        {
            return MathHelper.PointInTri2D(point, mGraph.mVertices[mIndices[0]], mGraph.mVertices[mIndices[1]], mGraph.mVertices[mIndices[2]]);
        }

        public void CalcCenter()
        {
            mCenter = Vector2.zero;
            for (int i = 0; i < mIndices.Length; i++)
            {
                mCenter += mGraph.mVertices[mIndices[i]];
            }
            // Averages the three vertices. For example, (0,0), (3,0) and (0,3) give (1,1).
            mCenter *= (1f / mIndices.Length);
        }

        public void CalcPortal(Node target)
        {
            for (int edge = 0; edge < Edges.GetLength(0); edge++)
            {
                for (int i = 0; i < Edges.GetLength(0); i++)
                {
                    // Edges match when both index pairs agree in either direction, so opposite
                    // windings still connect.
                    if ((mIndices[Edges[edge, 0]] == target.mIndices[Edges[i, 0]] &&
                        mIndices[Edges[edge, 1]] == target.mIndices[Edges[i, 1]])
                        ||
                        (mIndices[Edges[edge, 0]] == target.mIndices[Edges[i, 1]] &&
                         mIndices[Edges[edge, 1]] == target.mIndices[Edges[i, 0]]))
                    {
                        var portal = new NodePortal();
                        portal.mNode = target;
                        portal.mIndices[0] = mIndices[Edges[edge, 0]];
                        portal.mIndices[1] = mIndices[Edges[edge, 1]];
                        // The portal is added only to this node, using this node's edge order. The
                        // neighbour needs its own call to link back.
                        portal.mCost = Vector2.Distance(this.mCenter, target.mCenter);
                        this.mPortals.Add(portal);

                        // The marked edge is left out of FindClosestPoint, so snapping only lands
                        // on the mesh border.
                        mPortalEdges[edge] = true;

                        // Only the first shared edge with a given neighbour becomes a portal.
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Gives null when this node has no portal to target.
        /// </summary>
        public NodePortal GetPortal(Node target)
        {
            NodePortal ret = null;

            foreach (var portal in mPortals)
            {
                if (portal.mNode == target)
                {
                    ret = portal;
                    break;
                }
            }

            return ret;
        }

        public KeyValuePair<bool,Vector2> FindClosestPoint(Vector2 point)
        {
            KeyValuePair<bool, Vector2> result = new KeyValuePair<bool, Vector2>(false, Vector2.zero);
            float minDist = float.MaxValue;

            for (int i = 0; i < Edges.GetLength(0); i++)
            {
                // The Key stays false when all three edges are portals.
                if (!mPortalEdges[i])
                {
                    Vector2 temp = MathHelper.ClosestPointOnSegment(mGraph.mVertices[mIndices[Edges[i, 0]]], mGraph.mVertices[mIndices[Edges[i, 1]]], point);
                    float dist = Vector2.Distance(point, temp);
                    if (dist < minDist)
                    {
                        result = new KeyValuePair<bool, Vector2>(true,temp);
                        minDist = dist;
                    }
                }
            }
            return result;
        }

        public Vector2 RandomPosition()
        {
            float[] weights = new float[mIndices.Length];
            // The three weights are non-negative and always sum to 1, so the weighted sum lies
            // inside the triangle.
            weights[0] = Random.Range(0f, 1f);
            weights[1] = Random.Range(0f, 1f - weights[0]);
            weights[2] = 1f - weights[0] - weights[1];
            Vector2 pos = Vector2.zero;
            for (int i = 0; i < mIndices.Length; i++)
            {
                pos += mGraph.mVertices[mIndices[i]] * weights[i];
            }

            return pos;
        }

        public Graph mGraph;
        public int mID;
        public Vector2 mCenter;
        public int[] mIndices = new int[3];
        public List<NodePortal> mPortals = new List<NodePortal>();
        /// <summary>
        /// mParent and the cost fields are written by Graph's A* search and are only meaningful
        /// during or right after a search.
        /// </summary>
        public Node mParent;
        public float mFCost;
        public float mGCost;
        public float mHCost;

        /// <summary>
        /// Edge k runs from corner Edges[k,0] to corner Edges[k,1]. The table is shared by every
        /// node.
        /// </summary>
        public static int[,] Edges = new int[,] { { 0, 1 }, { 1, 2 }, { 2, 0 } };
        /// <summary>
        /// Entry k is set when edge k is shared with a neighbour.
        /// </summary>
        public bool[] mPortalEdges = new bool[3];
    }
}
