/*
 * Builds an outline for the objects drawn as Occluded, tested against depth from the objects drawn
 * as Occluder, on the camera this component sits on. A static Initialize loads three hidden
 * shaders once and builds template materials. Each enabled instance clones those materials,
 * registers its camera in a shared set, forces a depth texture and attaches a command buffer that
 * runs before opaque image effects. RebuildCommandBuffer records the two draw passes plus cut and
 * outline blits into occludedBuffer, and OnRenderImage composites the camera image through
 * compMaterial.
 */
using UnityEngine;
using UnityEngine.Rendering;
using System.Collections.Generic;

namespace OccludedSystem
{
    [DisallowMultipleComponent]
    [RequireComponent(typeof(Camera))]
    public class Occluding : MonoBehaviour
    {
        /// <summary>
        /// Command Buffer Queue Position (built-in)
        /// </summary>
        protected const CameraEvent queue = CameraEvent.BeforeImageEffectsOpaque;

        protected static readonly Color colorClear = new Color(0.0f, 0.0f, 0.0f, 0.0f);
        protected static readonly string renderBufferName = "OccludedSystem";

        /// <summary>
        /// Stays GraphicsDeviceType.Null until Initialize runs, so uvStartsAtTop reports false
        /// before then.
        /// </summary>
        protected static GraphicsDeviceType device = GraphicsDeviceType.Null; // cached in Initialize
        /// <summary>
        /// True only for the listed device types and false for every other device.
        /// </summary>
        protected static bool uvStartsAtTop
        {
            get
            {
                // Direct3D 9
                // Xbox 360
                // PlayStation 3
                // Direct3D 11
                // PlayStation Vita
                // PlayStation 4
                // Metal
                return device == GraphicsDeviceType.Direct3D9
                    || device == GraphicsDeviceType.Xbox360
                    || device == GraphicsDeviceType.PlayStation3
                    || device == GraphicsDeviceType.Direct3D11
                    || device == GraphicsDeviceType.PlayStationVita
                    || device == GraphicsDeviceType.PlayStation4
                    || device == GraphicsDeviceType.Metal;
            }
        }

        /// <summary>
        /// Passed to Occluded.FillBuffer to select which pass RebuildCommandBuffer is recording.
        /// </summary>
        public enum Mode
        {
            None,
            Occluded,
            Occluder
        }

        /// <summary>
        /// Created in OnEnable and attached to cam at queue. OnDisable detaches it and sets it to
        /// null, so re-enabling gets a fresh buffer.
        /// </summary>
        protected CommandBuffer renderBuffer;

        /// <summary>
        /// occludedBuffer is the color target for both draw passes and ends up holding the outlined
        /// result. The two depth buffers keep occluder and occluded depth apart.
        /// </summary>
        protected RenderTargetIdentifier occludedBufferID;
        protected RenderTexture occludedBuffer;
        protected RenderTargetIdentifier occludedDepthBufferID;
        protected RenderTexture occludedDepthBuffer;
        protected RenderTargetIdentifier occluderDepthBufferID;
        protected RenderTexture occluderDepthBuffer;

        /// <summary>
        /// Shared by all instances. It holds the camera of each enabled component, added in
        /// OnEnable and removed in OnDisable.
        /// </summary>
        protected static HashSet<Camera> cameras = new HashSet<Camera>();

        protected Camera cam;

        /// <summary>
        /// Runs the same checks as OnEnable without logging. It depends on Initialize having filled
        /// the static shaders array.
        /// </summary>
        public bool isSupported
        {
            get
            {
                return CheckSupported(false);
            }
        }

        /// <summary>
        /// These are indices into shaderPaths, shaders and materials, so they must follow the order
        /// of shaderPaths.
        /// </summary>
        protected const int CUT = 0;
        protected const int OUTLINE = 1;
        protected const int COMP = 2;

        /// <summary>
        /// Filled once by Initialize. The materials are templates that OnEnable copies, so
        /// per-instance settings such as the outline width never touch them.
        /// </summary>
        protected static Shader[] shaders;
        protected static Material[] materials;

        protected Material cutMaterial;
        protected Material outlineMaterial;
        protected Material compMaterial;

        protected int _width = 2;  //outline width
        /// <summary>
        /// Setting an unchanged value does nothing. Otherwise the new width reaches the shader at
        /// once only while playing with outlineMaterial present, and OnEnable applies _width when
        /// it creates the material. For example, setting width = 4 at runtime calls SetInt(_Width,
        /// 4) immediately.
        /// </summary>
        public int width
        {
            set
            {
                if (_width != value)
                {
                    _width = value;

                    if (Application.isPlaying && outlineMaterial != null)
                    {
                        outlineMaterial.SetInt(ShaderPropertyID._Width, _width);
                    }
                }
            }
            get
            {
                return _width;
            }
        }

        protected static readonly string[] shaderPaths = new string[]
        {
            "Hidden/Occluded/Cut",
            "Hidden/Occluded/Outline",
            "Hidden/Occluded/Composite"
        };

        protected static bool initialized = false;
        /// <summary>
        /// The static flag makes this run once, however many components are enabled. It also
        /// initializes the ShaderPropertyID ids used by the materials and the command buffer.
        /// </summary>
        protected static void Initialize()
        {
            if (initialized)
            {
                return;
            }

            // Cached first so uvStartsAtTop reflects the active graphics API.
            device = SystemInfo.graphicsDeviceType;

            ShaderPropertyID.Initialize();

            int count = shaderPaths.Length;

            shaders = new Shader[count];
            materials = new Material[count];

            for (int i = 0; i < count; i++)
            {
                string path = shaderPaths[i];

                // Find
                Shader shader = Shader.Find(path);
                shaders[i] = shader;

                // Material
                Material material = new Material(shader);
                materials[i] = material;
            }

            initialized = true;
        }


        protected int cachedWidth = -1;

        protected int cachedHeight = -1;

        /// <summary>
        /// Initialize must come before CheckSupported, because the shader loop reads the static
        /// shaders array. On failure the component disables itself and returns before creating
        /// materials or the command buffer.
        /// </summary>
        protected virtual void OnEnable()
        {
            Initialize();

            if (!CheckSupported(true))
            {
                enabled = false;
                Debug.LogError("OccludedSystem : Occluded System has been disabled due to unsupported Unity features on the current platform!");
                return;
            }

            // material init
            cutMaterial = new Material(materials[CUT]);
            outlineMaterial = new Material(materials[OUTLINE]);
            compMaterial = new Material(materials[COMP]);

            // The fresh copy starts from the template's value, so the current width has to be
            // pushed here.
            outlineMaterial.SetInt(ShaderPropertyID._Width, _width);

            // renderBuffer init
            renderBuffer = new CommandBuffer();
            renderBuffer.name = renderBufferName;

            // cam init
            cam = GetComponent<Camera>();
            cameras.Add(cam);
            // ORing keeps any depth-texture flags already set on the camera.
            cam.depthTextureMode |= DepthTextureMode.Depth;
            cam.AddCommandBuffer(queue, renderBuffer);
        }

        protected virtual void OnDisable()
        {
            // After this removal, IsOccludingCamera reports false for this camera.
            cameras.Remove(cam);

            // renderBuffer is null if OnEnable returned early or the buffer was already removed,
            // so the removal is skipped then.
            if (renderBuffer != null)
            {
                cam.RemoveCommandBuffer(queue, renderBuffer);
                renderBuffer = null;
            }

            // Each texture is released and its reference dropped only if it exists and was
            // created. An uncreated one keeps its reference.
            if (occludedBuffer != null && occludedBuffer.IsCreated())
            {
                occludedBuffer.Release();
                occludedBuffer = null;
            }

            if (occludedDepthBuffer != null && occludedDepthBuffer.IsCreated())
            {
                occludedDepthBuffer.Release();
                occludedDepthBuffer = null;
            }

            if (occluderDepthBuffer != null && occluderDepthBuffer.IsCreated())
            {
                occluderDepthBuffer.Release();
                occluderDepthBuffer = null;
            }
        }

        protected virtual void OnPreRender()
        {
        }

        /// <summary>
        /// Routes the camera image through the virtual Blit, so a subclass can change the composite
        /// step.
        /// </summary>
        protected virtual void OnRenderImage(RenderTexture src, RenderTexture dst)
        {
            Blit(src, dst);
        }

        /// <summary>
        /// True only while an enabled component is on that camera. A camera never appears twice,
        /// because the set ignores duplicates.
        /// </summary>
        public static bool IsOccludingCamera(Camera cam)           
        {
            return cameras.Contains(cam);
        }

        protected virtual bool CheckSupported(bool verbose)
        {
            // Every check runs even after a failure, so with verbose set each missing feature is
            // logged, not just the first.
            bool allCheck = true;

            // "OnRenderImage" function
            if (!SystemInfo.supportsImageEffects)
            {
                if (verbose)
                {
                    Debug.LogError("OccludedSystem : Image effects is not supported on this platform!");
                }
                allCheck = false;
            }

            // "RenderTexture" supported
            if (!SystemInfo.supportsRenderTextures)
            {
                if (verbose)
                {
                    Debug.LogError("OccludedSystem : RenderTextures is not supported on this platform!");
                }
                allCheck = false;
            }

            // "ARGB32" supported
            if (!SystemInfo.SupportsRenderTextureFormat(RenderTextureFormat.ARGB32))
            {
                if (verbose)
                {
                    Debug.LogError("OccludedSystem : RenderTextureFormat.ARGB32 is not supported on this platform!");
                }

                allCheck = false;
            }

            // "Depth" supported
            if (!SystemInfo.SupportsRenderTextureFormat(RenderTextureFormat.Depth))
            {
                if (verbose)
                {
                    Debug.LogError("OccludedSystem : RenderTextureFormat.Depth is not supported on this platform!");
                }

                allCheck = false;
            }

            // "Occluded Opaque Shader" supported
            if (!Occluded.opaqueShader.isSupported)
            {
                if (verbose)
                {
                    Debug.LogError("OccludedSystem : OccludedOpaque shader is not supported on this platform!");
                }

                allCheck = false;
            }

            // "Occluded Transparent Shader" supported
            if (!Occluded.transparentShader.isSupported)
            {
                if (verbose)
                {
                    Debug.LogError("OccludedSystem : OccludedTransparent shader is not supported on this platform!");
                }

                allCheck = false;
            }

            // "Shaders" supported
            for (int i = 0; i < shaders.Length; i++)
            {
                Shader shader = shaders[i];

                if (!shader.isSupported)
                {
                    if (verbose)
                    {
                        Debug.LogError("OccludedSystem : Shader '" + shader.name + "' is not supported on this platform!");
                    }

                    allCheck = false;
                }
            }


            return allCheck;
        }

        /// <summary>
        /// Needs occludedBuffer and all three target identifiers assigned, since it reads
        /// occludedBuffer's size and binds them as targets.
        /// </summary>
        protected virtual void RebuildCommandBuffer()
        {
            // command reset
            renderBuffer.Clear();

            // draw Occluder First!!
            renderBuffer.SetRenderTarget(occludedBufferID, occluderDepthBufferID);
            // The command list is cleared above, so a rebuild replaces the commands instead of
            // appending to them. Occluders draw first, writing their depth into
            // occluderDepthBuffer.
            renderBuffer.ClearRenderTarget(true, true, colorClear);
            Occluded.FillBuffer(renderBuffer, Mode.Occluder);

            // draw Occluded Later ~~
            renderBuffer.SetRenderTarget(occludedBufferID, occludedDepthBufferID);
            // This clear also wipes the color from the occluder pass, so occluderDepthBuffer is
            // the only output of that pass still held.
            renderBuffer.ClearRenderTarget(true, true, colorClear);
            Occluded.FillBuffer(renderBuffer, Mode.Occluded);

            // setting ...
            RenderTargetIdentifier tmpID = new RenderTargetIdentifier(ShaderPropertyID._OccludedTmp);
            // The temporary target copies occludedBuffer's size, e.g. 1920x1080, with no depth
            // bits. The cut material draws occludedBuffer into it and the outline material draws
            // it back, so occludedBuffer ends with the outlined result.
            int tmpWidth = occludedBuffer.width;
            int tmpHeight = occludedBuffer.height;

            // RT
            renderBuffer.GetTemporaryRT(ShaderPropertyID._OccludedTmp, tmpWidth, tmpHeight, 0, FilterMode.Bilinear, RenderTextureFormat.ARGB32, RenderTextureReadWrite.Default);

            // Cut
            renderBuffer.Blit(occludedBufferID, tmpID, cutMaterial);
                        
            // Outline
            renderBuffer.Blit(tmpID, occludedBufferID, outlineMaterial);

            // Releasing at the end of the recorded commands frees the temporary target after the
            // blits have executed.
            renderBuffer.ReleaseTemporaryRT(ShaderPropertyID._OccludedTmp);
        }


        /// <summary>
        /// Graphics.Blit binds src as compMaterial's main texture and writes the composited image
        /// into dst.
        /// </summary>
        public virtual void Blit(RenderTexture src, RenderTexture dst)
        {
            Graphics.Blit(src, dst, compMaterial);
        }

    }
}
