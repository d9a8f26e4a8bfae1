using System;
using System.Collections.Generic;

namespace CS
{
  /// <summary>
  /// Data structure used to save navigation graph at runtime.
  /// </summary>
  [Serializable]
  public class NodeInfo
  {
    public int mID;
    /// <summary>
    /// Adjacency is stored as node ids, so each id must match an mID in the same graph's mNodes.
    /// </summary>
    public List<int> mNodes; // List of accessible node ids from the current node.
  }

  /// <summary>
  /// Data structure used to save navigation graph at runtime.
  /// </summary>
  [Serializable]
  public class GraphInfo
  {
    public int mID;
    public List<NodeInfo> mNodes;
    /// <summary>
    /// mVertx and mVerty are parallel arrays. Index i of each gives the x and y of vertex i, so
    /// both must have the same length.
    /// </summary>
    public float[] mVertx;
    public float[] mVerty;
    /// <summary>
    /// Entries index into the mVertx/mVerty arrays.
    /// </summary>
    public int[] mIndices;
  }

  /// <summary>
  /// Data structure used to save navigation graph at runtime.
  /// </summary>
  [Serializable]
  public class NavigationInfo
  {
    public List<GraphInfo> mGraphs;
  }
}
