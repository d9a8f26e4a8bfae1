using UnityEngine;

namespace CS
{
  /// <summary>
  /// Keeps per-graph debug text on a scene object. It is hidden from the inspector but still
  /// serialized.
  /// </summary>
  public class NavigationInfoKeeper : MonoBehaviour
  {
    // Text detailing Graph information for debugging.
    [HideInInspector]
    public string mGraphText;
  }
}
