using System;
using System.Collections.Generic;
using UnityEngine;

namespace CS.Navigation
{
  /// <summary>
  /// Holds the walkable-area graphs keyed by graph id and answers which graph a 2D point belongs
  /// to.
  /// </summary>
  public class GraphManager
  {
    protected Dictionary<int, Graph> mGraphs = new Dictionary<int, Graph>();

    public GraphManager()
    {
    }

    /// <summary>
    /// Retrieve the graph with the given id.
    /// </summary>
    public Graph GetGraph(int id)
    {
      Graph graph = null;
      if (mGraphs.TryGetValue(id, out graph) == true) return graph;
      return null;
    }

    /// <summary>
    /// Add specified graph.
    /// </summary>
    public void AddGraph(Graph graph)
    {
      // A graph with an id already present replaces the earlier one instead of throwing.
      mGraphs[graph.mID] = graph;
    }

    /// <summary>
    /// Locate the graph containing the given point.
    /// </summary>
    public Graph LocateGraph(Vector2 point)
    {
      // The point is lifted into 3D with 0 as the third coordinate so it can be tested against the
      // graph's Vector3 bounds.
      Vector3 p = MathHelper.Vector2To3(point, 0.0f);

      Graph graph = null;
      // The cheap bounds test runs before the exact Contains test. If several graphs contain the
      // point, the one returned depends on the dictionary's enumeration order.
      foreach (KeyValuePair<int, Graph> graphPair in mGraphs)
      {
        if (graphPair.Value.mBound.Contains(p) && graphPair.Value.Contains(point))
        {
          graph = graphPair.Value;
          break;
        }
      }
      // Still did not locate the graph, try to find the graph closest to the given point.
      if (graph == null)
      {
        // Fallback: pick the graph whose bounds centre is closest, so any point maps to some
        // graph. The result is null only when no graph has been added.
        Graph g = null;
        float d = float.MaxValue;
        foreach (KeyValuePair<int, Graph> graphPair in mGraphs)
        {
          float e = Vector3.Distance(graphPair.Value.mBound.center, p);
          if (e < d)
          {
            g = graphPair.Value;
            d = e;
          }
        }
        graph = g;
      }

      return graph;
    }
  }
}
