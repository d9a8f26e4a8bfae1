// Stand-in for the effect package's UV-scrolling component (nothing is drawn here, so its calls do nothing).
using UnityEngine;

public class NcUvAnimation : MonoBehaviour
{
    public void OnUpdateToolData()
    {
    }

    public void SetFixedTileSize(bool bFixedTileSize)
    {
    }
}
