// Stand-in for the effect package's UV-scrolling component (nothing is drawn here): keeps the fixed-tile-size flag.
using UnityEngine;

public class NcUvAnimation : MonoBehaviour
{
    private bool fixedTileSize;

    public void OnUpdateToolData()
    {
    }

    public void SetFixedTileSize(bool bFixedTileSize)
    {
        fixedTileSize = bFixedTileSize;
    }
}
