// Stand-in for UnityEngine's rendering, animation, audio and particle components, Graphics, SystemInfo,
// QualitySettings, LayerMask, the inspector attributes and UnityEngine.Rendering (engine not available here): they
// hold what is set on them and draw, animate and play nothing.
using System;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    public class Renderer : Component
    {
        Material[] mMaterials;

        public bool enabled { get; set; } = true;
        public bool receiveShadows { get; set; } = true;
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        /// <summary>
        /// The bounds are always a zero-size box at the transform's position in this stub, unlike
        /// Unity, which gives the world-space box around the rendered mesh.
        /// </summary>
        public Bounds bounds => new Bounds(transform.position, Vector3.zero);

        // A blank renderer has one blank material.
        public Material[] materials
        {
            // The getter hands back a copy of the array holding the same Material objects, so a
            // change to one of them is shared by every renderer that holds it; Unity instead makes
            // per-renderer copies of the materials on first access, and material does the same
            // through this getter.
            get { if (mMaterials == null || mMaterials.Length == 0) mMaterials = new[] { new Material((Shader)null) }; return (Material[])mMaterials.Clone(); }
            set => mMaterials = (Material[])value?.Clone();
        }

        public Material material
        {
            get => materials[0];
            set { Material[] m = materials; m[0] = value; mMaterials = m; }
        }
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public Transform[] bones { get; set; } = new Transform[0];
    }

    public class LineRenderer : Renderer
    {
        public void SetColors(Color start, Color end) { }
        public void SetWidth(float start, float end) { }
        public void SetPositions(Vector3[] positions) { }
    }

    public class ParticleRenderer : Renderer { }

    public enum LightType { Spot = 0, Directional = 1, Point = 2, Area = 3 }
    public enum LightShadows { None = 0, Hard = 1, Soft = 2 }

    public class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
        public int cullingMask { get; set; } = -1;
        public LightShadows shadows { get; set; }
        public float shadowStrength { get; set; } = 1f;
        public float shadowBias { get; set; } = 0.05f;
    }

    public class Animation : Behaviour
    {
        public bool playAutomatically { get; set; } = true;
        public bool Play() { return true; }
        /// <summary>
        /// Both Play overloads always return true in this stub, unlike Unity, which returns false
        /// when there is no clip or no clip of that name.
        /// </summary>
        public bool Play(string animation) { return true; }
        public void Stop() { }
    }

    public enum AnimatorCullingMode { AlwaysAnimate = 0, CullUpdateTransforms = 1, CullCompletely = 2 }

    public class Animator : Behaviour
    {
        public AnimatorCullingMode cullingMode { get; set; }
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public void SetBool(int id, bool value) { }
        public void SetInteger(int id, int value) { }
        public void SetTrigger(int id) { }
        public void ResetTrigger(int id) { }
        /// <summary>
        /// Ids are small sequential numbers drawn from the same table as Shader.PropertyToID, in
        /// order of first request (the first name asked for gets 1), unlike Unity's hash of the
        /// string; they stay the same within one run but differ between runs that ask for names in
        /// another order.
        /// </summary>
        public static int StringToHash(string name) { return Shader.PropertyToID(name); }
    }

    public enum AudioRolloffMode { Logarithmic = 0, Linear = 1, Custom = 2 }

    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public bool isPlaying { get; private set; }
        public bool loop { get; set; }
        public float volume { get; set; } = 1f;
        public float spatialBlend { get; set; }
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public AudioRolloffMode rolloffMode { get; set; }
        /// <summary>
        /// isPlaying stays true after Play until Stop is called, even with no clip, unlike Unity,
        /// where it is false without a clip and turns false when a non-looping clip ends.
        /// </summary>
        public void Play() { isPlaying = true; }
        public void Stop() { isPlaying = false; }
    }

    public class AudioListener : Behaviour { }

    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }
        /// <summary>
        /// As with AudioSource here, isPlaying stays true until Stop, unlike Unity, where a system
        /// that is not looping stops playing on its own.
        /// </summary>
        public void Play() { isPlaying = true; }
        public void Stop() { isPlaying = false; }
        public void Clear() { }
    }

    public class ParticleEmitter : Component
    {
        public bool enabled { get; set; } = true;
        public void ClearParticles() { }
    }

    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest, Material mat) { }
    }

    public static class SystemInfo
    {
        /// <summary>
        /// The device type is always Direct3D11 and every support check returns true in this stub,
        /// unlike Unity, which reports the hardware actually in use.
        /// </summary>
        public static GraphicsDeviceType graphicsDeviceType => GraphicsDeviceType.Direct3D11;
        public static bool supportsImageEffects => true;
        public static bool supportsRenderTextures => true;
        public static bool SupportsRenderTextureFormat(RenderTextureFormat format) { return true; }
    }

    public static class QualitySettings
    {
        public static float shadowDistance { get; set; } = 150f;
    }

    // Layers: Unity's built-in ones and the game's, at fixed numbers.
    public struct LayerMask
    {
        static readonly string[] sNames =
        {
            "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null,
            "CL_BLOCK", "CL_TERRAIN", "CL_OBSTACLE", "CL_UNIT", "CL_THROWABLE", "CL_LOOT", "CL_SHELTER", "CL_VEHICLE",
            "CL_DOODAD", "CL_CREATURE", "Layer_2", "Layer_5", "Layer_6", null, null, null,
            null, null, null, null, null, null, null, null,
        };

        int mMask;
        public int value { get => mMask; set => mMask = value; }
        public static implicit operator int(LayerMask mask) { return mask.mMask; }
        public static implicit operator LayerMask(int intVal) { return new LayerMask { mMask = intVal }; }

        public static int NameToLayer(string layerName) { return layerName == null ? -1 : Array.IndexOf(sNames, layerName); }

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string n in layerNames)
            {
                int layer = NameToLayer(n);
                if (layer >= 0) mask |= 1 << layer;
            }
            return mask;
        }
    }

    // ---- Attributes (no effect here but RequireComponent, honoured by AddComponent) ----
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class AddComponentMenu : Attribute { public AddComponentMenu(string menuName) { } }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DisallowMultipleComponent : Attribute { }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0, m_Type1, m_Type2;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RangeAttribute : Attribute
    {
        public readonly float min, max;
        public RangeAttribute(float min, float max) { this.min = min; this.max = max; }
    }
}

namespace UnityEngine.Rendering
{
    public enum CameraEvent { BeforeDepthTexture = 0, AfterDepthTexture, BeforeDepthNormalsTexture, AfterDepthNormalsTexture, BeforeGBuffer, AfterGBuffer, BeforeLighting, AfterLighting, BeforeFinalPass, AfterFinalPass, BeforeForwardOpaque, AfterForwardOpaque, BeforeImageEffectsOpaque, AfterImageEffectsOpaque }
    public enum GraphicsDeviceType { Direct3D9 = 1, Direct3D11 = 2, PlayStation3 = 3, Null = 4, Xbox360 = 6, Metal = 16, PlayStationVita = 12, PlayStation4 = 13 }
    public enum ShadowCastingMode { Off = 0, On = 1, TwoSided = 2, ShadowsOnly = 3 }

    public struct RenderTargetIdentifier
    {
        readonly int mNameID;
        public RenderTargetIdentifier(int nameID) { mNameID = nameID; }
    }

    // Records nothing: no rendering happens here.
    public class CommandBuffer
    {
        public string name { get; set; }
        public void Blit(RenderTargetIdentifier source, RenderTargetIdentifier dest, Material mat) { }
        public void Clear() { }
        public void ClearRenderTarget(bool clearDepth, bool clearColor, Color backgroundColor) { }
        public void GetTemporaryRT(int nameID, int width, int height, int depthBuffer, FilterMode filter, RenderTextureFormat format, RenderTextureReadWrite readWrite) { }
        public void ReleaseTemporaryRT(int nameID) { }
        public void SetRenderTarget(RenderTargetIdentifier color, RenderTargetIdentifier depth) { }
    }
}
