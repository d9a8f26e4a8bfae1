// Stand-in for UnityEngine.Camera (engine not available here): a perspective camera that renders nothing but maps
// between screen and world from its field of view, the screen size and its transform.
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }

    [System.Flags]
    public enum DepthTextureMode { None = 0, Depth = 1, DepthNormals = 2, MotionVectors = 4 }

    public class Camera : Behaviour
    {
        float mAspect = -1f;
        readonly List<KeyValuePair<CameraEvent, CommandBuffer>> mCommandBuffers = new List<KeyValuePair<CameraEvent, CommandBuffer>>();

        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public int cullingMask { get; set; } = -1;
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
        public DepthTextureMode depthTextureMode { get; set; }
        public RenderTexture targetTexture { get; set; }

        // Width over height: the screen's unless set.
        public float aspect
        {
            get => mAspect > 0f ? mAspect : Screen.height > 0 ? (float)Screen.width / Screen.height : 1f;
            set => mAspect = value;
        }

        // The first enabled camera tagged MainCamera, or null.
        public static Camera main
        {
            get
            {
                foreach (Camera c in Object.FindObjectsOfType<Camera>())
                    if (c.enabled && c.gameObject.tag == "MainCamera")
                        return c;
                return null;
            }
        }

        public void AddCommandBuffer(CameraEvent evt, CommandBuffer buffer) { mCommandBuffers.Add(new KeyValuePair<CameraEvent, CommandBuffer>(evt, buffer)); }
        public void RemoveCommandBuffer(CameraEvent evt, CommandBuffer buffer) { mCommandBuffers.Remove(new KeyValuePair<CameraEvent, CommandBuffer>(evt, buffer)); }

        float TanHalfFov => Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);

        // Pixel position (origin bottom left) to a world ray from the near plane through that pixel.
        public Ray ScreenPointToRay(Vector3 position)
        {
            float tan = TanHalfFov;
            Vector3 local = new Vector3(
                (2f * position.x / Screen.width - 1f) * tan * aspect,
                (2f * position.y / Screen.height - 1f) * tan,
                1f);
            Quaternion rotation = transform.rotation;
            return new Ray(transform.position + rotation * (local * nearClipPlane), rotation * local);
        }

        // World point to pixel position; z is the depth in front of the camera in world units.
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float tan = TanHalfFov;
            return new Vector3(
                (local.x / (local.z * tan * aspect) + 1f) * 0.5f * Screen.width,
                (local.y / (local.z * tan) + 1f) * 0.5f * Screen.height,
                local.z);
        }
    }
}
