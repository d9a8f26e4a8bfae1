/*
 * Builds a navigation graph from a triangle mesh in the x–z plane and finds paths across it. Setup
 * copies vertices and indices, flips triangles to one winding, makes one Node per triangle, and
 * links triangles that share an edge through portals. CalcPath snaps the start and target onto the
 * mesh and runs A* over the triangles. It then pulls a tight corner path through the shared edges
 * with a funnel pass, and finally pushes each inner corner away from its bend by a given spacing.
 * Search costs live on the Node objects, so only one search may run on a graph at a time.
 */
using UnityEngine;
using System.Collections.Generic;

namespace CS.Navigation
{
    public class Graph
    {
        public Graph(int id)
        {
            mID = id;
        }

        /// <summary>
        /// The input arrays are copied, so later changes by the caller do not affect the graph. The
        /// index count is expected to be a multiple of three; a leftover one or two indices form no
        /// node.
        /// </summary>
        public void Setup(Vector2[] vertices, int[] indices)
        {
            //copy vertices
            mVertices = new Vector2[vertices.Length];
            for (int i = 0; i < mVertices.Length; i++)
            {
                mVertices[i] = vertices[i];
            }

            //calculate boundings
            bool b = false;
            
            // The first vertex seeds a zero-size box and every later vertex grows it, all at y 0.
            foreach (var vertex in mVertices)
            {
                if (!b)
                {
                    mBound = new Bounds(MathHelper.Vector2To3(vertex), Vector3.zero);
                    b = true;
                }
                else
                {
                    mBound.Encapsulate(MathHelper.Vector2To3(vertex));
                }
            }

			// Pushing y to half of float.MinValue and float.MaxValue makes the bounds span all heights, so
			// tests against the 3D bounds depend only on x and z. mVertices[0] throws when there
			// are no vertices.
			mBound.Encapsulate(MathHelper.Vector2To3(mVertices[0], float.MinValue * 0.5f));
			mBound.Encapsulate(MathHelper.Vector2To3(mVertices[0], float.MaxValue * 0.5f));
			
			//copy indices
			mIndices = new int[indices.Length];
			for (int i = 0; i < mIndices.Length; i++)
			{
				mIndices[i] = indices[i];
			}
			
			//triangle normal adjusting
			for (int ii = mIndices.Length / 3, i = 0; i < ii; i++)
			{
				// Vertices map to (x, 0, y), so the cross product points straight up or down. A
				// downward normal swaps the first and third index. This gives every triangle the
				// same winding, which keeps the left and right corners of portals on consistent
				// sides for the funnel.
				int index = i* 3;
			    Vector3 triNormal = MathHelper.CalculateBasicFaceNormalWithoutNormalize(
                    MathHelper.Vector2To3(mVertices[mIndices[index]]), MathHelper.Vector2To3(mVertices[mIndices[index + 1]]), MathHelper.Vector2To3(mVertices[mIndices[index + 2]]));
			    bool faceDown = Vector3.Dot(triNormal, Vector3.up) <0f;
			    if (faceDown) 
				{
					int temp = mIndices[index];
					mIndices[index] = mIndices[index+2];
					mIndices[index+2] = temp;
				}
			}

            //build nodes
            for (int ii = mIndices.Length / 3, i = 0; i < ii; i++)
            {
                // The node id is the triangle's position in the index array, which also serves as
                // its key in mNodes.
                Node s = new Node(this, i);
                for (int j = 0; j < 3; j++)
                {
                    s.mIndices[j] = mIndices[i * 3 + j];
                }

                // The centre must be set before portals are built, because portal costs are
                // centre-to-centre distances.
                s.CalcCenter();

                AddNode(s);
            }

            // The nodes are compared pairwise in both orders, so each side of a shared edge gets
            // its own portal.
            BuildPortals();
        }
        
        public void Setup(GraphInfo graphInfo)
        {
            //copy vertices
            mVertices = new Vector2[graphInfo.mVertx.Length];
            for (int i = 0; i < mVertices.Length; i++)
            {
                // The GraphInfo vertices arrive as parallel x and y arrays of equal length.
                mVertices[i] = new Vector2(graphInfo.mVertx[i], graphInfo.mVerty[i]);
            }

            //calculate boundings
            bool b = false;

            foreach (var vertex in mVertices)
            {
                if (!b)
                {
                    mBound = new Bounds(MathHelper.Vector2To3(vertex), Vector3.zero);
                    b = true;
                }
                else
                {
                    mBound.Encapsulate(MathHelper.Vector2To3(vertex));
                }
            }

            mBound.Encapsulate(MathHelper.Vector2To3(mVertices[0], float.MinValue * 0.5f));
            mBound.Encapsulate(MathHelper.Vector2To3(mVertices[0], float.MaxValue * 0.5f));

            //copy indices
            mIndices = new int[graphInfo.mIndices.Length];
            for (int i = 0; i < mIndices.Length; i++)
            {
                mIndices[i] = graphInfo.mIndices[i];
            }

            //triangle normal adjusting
            for (int ii = mIndices.Length / 3, i = 0; i < ii; i++)
            {
                int index = i * 3;
                Vector3 triNormal = MathHelper.CalculateBasicFaceNormalWithoutNormalize(
                    MathHelper.Vector2To3(mVertices[mIndices[index]]), MathHelper.Vector2To3(mVertices[mIndices[index + 1]]), MathHelper.Vector2To3(mVertices[mIndices[index + 2]]));
                bool faceDown = Vector3.Dot(triNormal,Vector3.up)<0f;
                if (faceDown)
                {
                    int temp = mIndices[index];
                    mIndices[index] = mIndices[index + 2];
                    mIndices[index + 2] = temp;
                }
            }

            //build nodes
            for (int ii = mIndices.Length / 3, i = 0; i < ii; i++ )
            {
                Node s = new Node(this, i);
                for (int j = 0; j < 3;j++ )
                {
                    s.mIndices[j] = mIndices[i * 3 + j];
                }

                s.CalcCenter();

                AddNode(s);
            }

            // Adjacency comes from the GraphInfo node lists instead of the all-pairs edge search.
            // Each listed neighbour id must be a key of mNodes.
            BuildPortals(graphInfo);
        }

        public bool Contains(Vector2 point)
        {
            bool found = false;
            // This is a linear scan over all triangles, boundary points included.
            foreach (var node in mNodes)
            {
                if (node.Value.Contains(point))
                {
                    found = true;
                    break;
                }
            }
            return found;
        }

        public Vector2 RandomPosition()
        {
            // The count is an exclusive upper bound, so every triangle is equally likely whatever
            // its area. This throws when the graph has no nodes.
            int index = Random.Range(0, mNodes.Count);
            var node = mNodes[new List<int>(mNodes.Keys)[index]];
            var point = node.RandomPosition();
            return point;
        }

        public bool CalcPath(Vector2 start, Vector2 target,float space, ref List<Vector2> path)
        {
            // GetNode returns the containing triangle, or the nearest triangle with the point
            // snapped onto its outer edge. The Key is null only when no node gives a candidate.
            var node = GetNode(start);
            if (node.Key == null)
                return false;

            var target_node = GetNode(target);
            if (target_node.Key == null)
                return false;

            // Inside one triangle, the path is the raw start and the snapped target, with no
            // funnel or spacing pass.
            if (node.Key == target_node.Key)
            {
                path.Add(start);
                path.Add(target_node.Value);

                return true;
            }
            
            var nodes = new List<Node>();
            // nodes receives the triangle chain from start to target, both included.
            if (CalcPath(node.Key, target_node.Key, ref nodes))
            {
                var portals = new List<Portal>();
                // A ClosedPortal at each end lets the funnel treat the snapped start and end
                // points as zero-width portals.
                portals.Add(new ClosedPortal(node.Value));
                for (int i = 0; i < nodes.Count - 1; i++)
                {
                    // Each step of the chain came from a portal owned by nodes[i], so this lookup
                    // finds it.
                    var portal = nodes[i].GetPortal(nodes[i + 1]);
                    portals.Add(portal);
                }
                portals.Add(new ClosedPortal(target_node.Value));

                // Both passes receive the caller's list by ref, and the spacing pass replaces it
                // with a new list.
                CalcPath(portals, ref path);
                CalcPath(space,ref path);

                return true;
            }

            return false;
        }

        protected void AddNode(Node node)
        {
            // A node with an id already present replaces the earlier one.
            mNodes[node.mID] = node;
        }

        protected KeyValuePair<Node, Vector2> GetNode(Vector2 point)
        {
            var target = new KeyValuePair<Node, Vector2>(null, Vector2.zero);
            //1. find the node that point inside
            foreach (var node in mNodes)
            {
                if (node.Value.Contains(point))
                {
                    target = new KeyValuePair<Node, Vector2>(node.Value, point);
                    break;
                }
            }

            //2. find the closest node && point
            if (target.Key == null)
            {
                // Only edges that are not portals are tried, so the snapped point lies on the mesh
                // border. A triangle with all three edges shared contributes nothing.
                float minDist = float.MaxValue;
                foreach(var node in mNodes)
                {
                    var result = node.Value.FindClosestPoint(point);
                    if (result.Key)
                    {
                        float dist = Vector2.Distance(point, result.Value);
                        if (dist < minDist)
                        {
                            target = new KeyValuePair<Node, Vector2>(node.Value, result.Value);
                            minDist = dist;
                        }
                    }
                }
            }

            return target;
        }

        protected void BuildPortals()
        {
            foreach (var node in mNodes)
            {
                foreach (var neis in mNodes)
                {
                    // This is an all-pairs comparison, quadratic in the triangle count.
                    if (node.Value != neis.Value)
                    {
                        node.Value.CalcPortal(neis.Value);
                    }
                }
            }
        }

        protected void BuildPortals(GraphInfo graphInfo)
        {
            foreach (var node in graphInfo.mNodes)
            {
                foreach (var neis in node.mNodes)
                {
                    mNodes[node.mID].CalcPortal(mNodes[neis]);
                }
            }
        }

        protected bool CalcPath(Node start, Node target, ref List<Node> path)
        {
            // Equal nodes give false. The outer CalcPath handles that case before calling.
            if (start == target)
                return false;

            var close = false;
            var open_list = new HashSet<Node>();
            var close_list = new HashSet<Node>();
            // The search state lives on the nodes. Nodes that are never reached keep values from
            // earlier searches, but they are never read because every node is given fresh costs
            // when first opened.
            start.mParent = null;
            start.mGCost = 0f;
            start.mHCost = Vector3.Distance(start.mCenter, target.mCenter);
            start.mFCost = start.mGCost + start.mHCost;
            open_list.Add(start);
            while (true)
            {
                if (open_list.Count > 0)
                {

                    // The open set is scanned linearly for the lowest f. The heuristic is the
                    // straight distance between triangle centres.
                    Node current = null;
                    float minFCost = float.MaxValue;
                    foreach (var node in open_list)
                    {
                        if (node.mFCost < minFCost)
                        {
                            current = node;
                            minFCost = node.mFCost;
                        }
                    }
                    open_list.Remove(current);
                    close_list.Add(current);

                    foreach (var portal in current.mPortals)
                    {
                        if (close_list.Contains(portal.mNode))
                            continue;
                        // A newly seen node is opened with g equal to the parent's g plus the
                        // centre-to-centre portal cost.
                        if (!open_list.Contains(portal.mNode))
                        {
                            portal.mNode.mParent = current;
                            portal.mNode.mGCost = current.mGCost + portal.mCost;
                            portal.mNode.mHCost = Vector3.Distance(portal.mNode.mCenter, target.mCenter);
                            portal.mNode.mFCost = portal.mNode.mGCost + portal.mNode.mHCost;
                            open_list.Add(portal.mNode);
                        }
                        else
                        {
                            float gCost = current.mGCost + portal.mCost;
                            // An already open node is re-parented only when this route is cheaper.
                            // Its h stays as it was.
                            if (gCost < portal.mNode.mGCost)
                            {
                                portal.mNode.mParent = current;
                                portal.mNode.mGCost = gCost;
                                portal.mNode.mFCost = portal.mNode.mGCost + portal.mNode.mHCost;
                            }
                        }
                    }

                }
                else
                {
                    close = false;
                    break;
                }

                // The search stops as soon as the target is closed, or fails when the open set
                // empties first.
                if (close_list.Contains(target))
                {
                    close = true;
                    break;
                }
            }

            if (close)
            {
                // Following mParent from the target ends at start, whose parent was cleared, and
                // inserting at the front gives start-to-target order.
                Node current = target;
                while (true)
                {
                    if (current != null)
                    {
                        path.Insert(0, current);
                        current = current.mParent;
                    }
                    else
                    {
                        break;
                    }
                }
            }

            return close;
        }

        //http://gamedev.stackexchange.com/questions/68302/how-does-the-simple-stupid-funnel-algorithm-work
        protected void CalcPath(List<Portal> portals, ref List<Vector2> path)
        {
            Vector2 portalApex, portalLeft, portalRight;
            int apexIndex = 0, leftIndex = 0, rightIndex = 0;

            // Corner 0 serves as the left side and corner 1 as the right. For the first portal, a
            // ClosedPortal, both are the start point.
            portalApex = portals[0].GetCorner(0);
            portalLeft = portals[0].GetCorner(0);
            portalRight = portals[0].GetCorner(1);

            // Add start point.
            path.Add(portalApex);

            for (int i = 1; i < portals.Count; ++i)
            {
                Vector2 left = portals[i].GetCorner(0);
                Vector2 right = portals[i].GetCorner(1);

                // Update right vertex.
                if (MathHelper.TriArea2(portalApex, portalRight, right) <= 0f)
                {
                    // The right corner may move inward only while it does not cross the left side.
                    // If it does cross, the left corner becomes a path point and the new apex.
                    if (MathHelper.Vector2Equal(portalApex, portalRight) || MathHelper.TriArea2(portalApex, portalLeft, right) > 0f)
                    {
                        // Tighten the funnel.
                        portalRight = right;
                        rightIndex = i;
                    }
                    else
                    {
                        // Right over left, insert left to path and restart scan from portal left point.
                        path.Add(portalLeft);

                        // Make current left the new apex.
                        portalApex = portalLeft;
                        apexIndex = leftIndex;

                        // Reset portal
                        portalLeft = portalApex;
                        portalRight = portalApex;
                        leftIndex = apexIndex;
                        rightIndex = apexIndex;

                        // Restart scan
                        i = apexIndex;

                        // With i set to the apex's portal index, the loop's ++i resumes scanning
                        // at the portal after the new apex.
                        continue;
                    }
                }

                // Update left vertex.
                if (MathHelper.TriArea2(portalApex, portalLeft, left) >= 0.0f)
                {
                    // Mirrors the right-side update. When the left side crosses the right, the
                    // right corner becomes a path point and the scan restarts after it.
                    if (MathHelper.Vector2Equal(portalApex, portalLeft) || MathHelper.TriArea2(portalApex, portalRight, left) < 0f)
                    {
                        // Tighten the funnel.
                        portalLeft = left;
                        leftIndex = i;
                    }
                    else
                    {
                        // Left over right, insert right to path and restart scan from portal right point.
                        path.Add(portalRight);

                        // Make current right the new apex.
                        portalApex = portalRight;
                        apexIndex = rightIndex;

                        // Reset portal
                        portalLeft = portalApex;
                        portalRight = portalApex;
                        leftIndex = apexIndex;
                        rightIndex = apexIndex;

                        // Restart scan
                        i = apexIndex;
                    }
                }
            }

            // The last portal is a ClosedPortal, so its corner 1 is the end point.
            path.Add(portals[portals.Count - 1].GetCorner(1));
        }

        protected void CalcPath(float space, ref List<Vector2> path)
        {
            List<Vector2> newpath = new List<Vector2>();

            // The first and last points are kept as they are, and only inner points are moved or
            // dropped.
            newpath.Add(path[0]);
            Vector2 pre= path[0];
            for (int i = 1; i < path.Count - 1; ++i)
            {
                Vector2 p = path[i - 1];
                Vector2 c = path[i];
                Vector2 n = path[i + 1];

                // pre tracks the last point that differs from c, so repeated points from the
                // funnel do not spoil the bend direction.
                if (!MathHelper.Vector2Equal(c, p))
                {
                    pre = p;
                }
                // Inner points equal to their successor or to pre are dropped.
                if (!MathHelper.Vector2Equal(c, n) && !MathHelper.Vector2Equal(c, pre))
                {
                    // The sum of the unit directions to both neighbours points into the turn, and
                    // -space pushes c the other way. For example, c (0,0), pre (-1,0), n (0,1) and
                    // space 0.5 move c to about (0.354, -0.354). A straight run adds a zero
                    // vector.
                    newpath.Add(c+ (((pre - c).normalized + (n - c).normalized).normalized * -space ));
                }
            }
            newpath.Add(path[path.Count - 1]);

            
            // This reassigns the ref parameter rather than editing the old list.
            path = newpath;
        }

        //graph index
        public int mID;
        //local vertex
        public Vector2[] mVertices;
        //local index
        public int[] mIndices;
        //nodes
        public Dictionary<int, Node> mNodes = new Dictionary<int, Node>();
        //boundings
        public Bounds mBound;
    }
}
