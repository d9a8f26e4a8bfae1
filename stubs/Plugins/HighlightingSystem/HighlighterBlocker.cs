// Stand-in for the HighlightingSystem plug-in's HighlighterBlocker: a marker; renderers under it are not highlighted.
using UnityEngine;

namespace HighlightingSystem
{
    public class HighlighterBlocker : MonoBehaviour
    {
    }
}
