// Stand-in for the standard assets' Blur image effect (nothing is drawn here): holds its settings.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
    public class Blur : MonoBehaviour
    {
        public Shader blurShader;
        public int iterations;
        public float blurSpread;
    }
}
