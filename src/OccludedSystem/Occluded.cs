using UnityEngine;
using UnityEngine.Rendering;

namespace OccludedSystem
{
    /// <summary>
    /// Marks the renderers under its object for the Occluding camera: as occluded (outlined in
    /// color where hidden), as occluder, or neither. Only the mode, the colour and the renderer
    /// list are kept; no renderer is queued for drawing, since nothing is drawn here.
    /// </summary>
    [DisallowMultipleComponent]
    public class Occluded : MonoBehaviour
    {
        protected static Shader _opaqueShader;
        protected static Shader _transparentShader;

        public static Shader opaqueShader
        {
            get
            {
                if (_opaqueShader == null)
                {
                    _opaqueShader = Shader.Find("Hidden/Occluded/Opaque");
                }
                return _opaqueShader;
            }
        }

        public static Shader transparentShader
        {
            get
            {
                if (_transparentShader == null)
                {
                    _transparentShader = Shader.Find("Hidden/Occluded/Transparent");
                }
                return _transparentShader;
            }
        }

        protected Occluding.Mode mode = Occluding.Mode.None;
        protected Color color = Color.cyan;
        protected Renderer[] renderers;

        /// <summary>
        /// Would add the draw calls of every Occluded in the given mode to buffer; draws nothing.
        /// </summary>
        public static void FillBuffer(CommandBuffer buffer, Occluding.Mode mode)
        {
        }

        public void ConstantParams(Color c)
        {
            color = c;
        }

        public void ConstantOnImmediate()
        {
            mode = Occluding.Mode.Occluded;
        }

        public void ConstantOnImmediate(Color c)
        {
            ConstantParams(c);
            ConstantOnImmediate();
        }

        public void ConstantOffImmediate()
        {
            mode = Occluding.Mode.None;
        }

        public void OccluderOn()
        {
            mode = Occluding.Mode.Occluder;
        }

        /// <summary>
        /// Collects the renderers again (after a model change), leaving out those under an
        /// OccludedBlocker.
        /// </summary>
        public void ReinitMaterials(bool includeInactive)
        {
            renderers = System.Array.FindAll(GetComponentsInChildren<Renderer>(includeInactive),
                r => r.GetComponentInParent<OccludedBlocker>() == null);
        }
    }
}
