/*
 * Builds an isolated chest-opening stage with its own camera and directional light. Both are
 * limited to the ChestOpen render layer, and the camera clears only depth, so it draws just the
 * stage's own objects over whatever other cameras drew. Play then spawns the chest model and an
 * opening effect into that stage. Setup must run before Play, because Play parents its objects to
 * the stage root.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace CS
{
    public class ChestOpen
    {
        protected GameObject mScene;
        
        public void Setup()
        {
            mScene = new GameObject("ChestOpen");
            // Children are positioned locally, so everything built here sits relative to this
            // offset root.
            mScene.transform.position = new Vector3(0.0f, -1000.0f, 0.0f);

            GameObject camera = new GameObject("Camera");
            camera.transform.SetParent(mScene.transform, false);
            camera.transform.localPosition = new Vector3(-2.98f, 3.20f, 6.60f);
            camera.transform.localEulerAngles = new Vector3(13.338f, 145.000f, 0.000f);

            Camera cameraComponent = camera.AddComponent<Camera>();
            cameraComponent.clearFlags = CameraClearFlags.Depth;
            cameraComponent.cullingMask = 1 << LayerMask.NameToLayer(RenderLayer.ChestOpen);
            cameraComponent.fieldOfView = 45.0f;
            cameraComponent.nearClipPlane = 0.05f;
            cameraComponent.farClipPlane = 100.0f;

            GameObject light = new GameObject("Light");
            light.transform.SetParent(mScene.transform, false);
            light.transform.localEulerAngles = new Vector3(53.075f, -521.254f, -527.380f);

            Light lightComponent = light.AddComponent<Light>();
            lightComponent.type = LightType.Directional;
            lightComponent.color = new Color32(255, 216, 163, 255);
            lightComponent.intensity = 0.97f;
            lightComponent.shadows = LightShadows.Hard;
            lightComponent.cullingMask = 1 << LayerMask.NameToLayer(RenderLayer.ChestOpen);
        }

        public void Destroy()
        {
            if(mScene != null)
            {
                Object.Destroy(mScene);
            }
        }

        public void Play(ChestData chest)
        {
            // Each call adds a new chest and effect under the root without removing earlier ones.
            // They go away only when Destroy removes the root.
            GameObject box = Object.Instantiate(AssetBundleManager.Instance.Retrieve(AssetBundleNames.Chest).GetAsset<GameObject>(chest.mModel), mScene.transform, false);
            // Spawned objects must be moved to the ChestOpen layer; otherwise the stage camera,
            // which culls every other layer, would not render them.
            Utility.SetGameObjectLayer(box, LayerMask.NameToLayer(RenderLayer.ChestOpen));
            GameObject effect = Object.Instantiate(AssetBundleManager.Instance.Retrieve(AssetBundleNames.Effect).GetAsset<GameObject>("CS_Effect_Chest_Open_1"), mScene.transform, false);
            Utility.SetGameObjectLayer(effect, LayerMask.NameToLayer(RenderLayer.ChestOpen));
        }
    }
}
