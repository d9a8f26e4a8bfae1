using UnityEngine;

namespace OccludedSystem
{
    /// <summary>
    /// Marker: renderers under it are left out of occlusion and of the bounds Utility computes.
    /// </summary>
    public class OccludedBlocker : MonoBehaviour
    {
    }
}
