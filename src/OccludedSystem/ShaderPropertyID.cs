/*
 * Converts two shader property names into integer ids once, so later code can pass the ids instead
 * of the strings.
 */
using UnityEngine;

namespace OccludedSystem
{
    /// <summary>
    /// Shader property ids; zero until Initialize has run.
    /// </summary>
    public static class ShaderPropertyID
    {
        public static int _Width;
        public static int _OccludedTmp;

        private static bool initialized = false;

        public static void Initialize()
        {
            // Repeated calls return early, keeping the ids computed by the first call.
            if (initialized)
            {
                return;
            }

            _Width = Shader.PropertyToID("_Width");
            _OccludedTmp = Shader.PropertyToID("_OccludedTmp");

            initialized = true;
        }
    }
}
