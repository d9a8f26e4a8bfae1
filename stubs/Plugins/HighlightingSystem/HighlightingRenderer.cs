// Stand-in for the HighlightingSystem plug-in's camera component (nothing is drawn here): holds the blur settings.
using UnityEngine;

namespace HighlightingSystem
{
    public class HighlightingRenderer : MonoBehaviour
    {
        public int downsampleFactor;
        public int iterations;
        public float blurMinSpread;
        public float blurSpread;
        public float blurIntensity;
    }
}
