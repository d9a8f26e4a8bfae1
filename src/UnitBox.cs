/*
 * Renders a unit's model offscreen into a RenderTexture. Setup builds a scene root 2000 units
 * below the origin with a camera and a directional light, both culled to the UnitBox layer. It
 * then places the DressingRoom's unit entity at that root. Populate loads a unit's data, skin and
 * items into that entity, Update advances it, and GetTexture exposes the camera's output. Setup
 * must run before Populate and GetTexture, since it creates the texture and the scene.
 */
using UnityEngine;

namespace CS
{
    public class UnitBox
    {
        protected RenderTexture mTexture;
        protected GameObject mScene;
        protected DressingRoom mDressingRoom = new DressingRoom();

        public UnitBox()
        {
            
        }

        public void Setup(int width, int height, float scale = 2.0f)
        {
            // The texture is the requested size times scale, for example 200×100 at the default
            // 2.0 gives 400×200, with a 24-bit depth buffer.
            mTexture = new RenderTexture((int)(width * scale), (int)(height * scale), 24, RenderTextureFormat.ARGB32);

            mScene = new GameObject("UnitBox");
            mScene.transform.position = new Vector3(0.0f, -2000.0f, 0.0f);

            GameObject cameraObject = new GameObject("Camera");
            cameraObject.transform.SetParent(mScene.transform, false);
            cameraObject.transform.localPosition = new Vector3(2.83f, 2.79f, 6.21f);
            cameraObject.transform.localEulerAngles = new Vector3(6.95f, 204.06f, 0);
            Camera camera = cameraObject.AddComponent<Camera>();
            camera.clearFlags = CameraClearFlags.SolidColor;
            // A fully transparent clear colour leaves every pixel outside the unit with alpha 0 in
            // the texture.
            camera.backgroundColor = new Color(0f, 0f, 0f, 0f);
            camera.cullingMask = 1 << LayerMask.NameToLayer(RenderLayer.UnitBox);
            // Aspect uses the unscaled size, which gives the same ratio as the scaled texture,
            // apart from integer truncation.
            camera.aspect = (float)width / (float)height;
            camera.fieldOfView = 45f;
            camera.nearClipPlane = 0.05f;
            camera.farClipPlane = 100f;
            camera.targetTexture = mTexture;

            GameObject lightObject = new GameObject("Light");
            lightObject.transform.SetParent(mScene.transform, false);
            lightObject.transform.localEulerAngles = new Vector3(23.634f, 112.544f, 24.471f);
            Light light = lightObject.AddComponent<Light>();
            light.type = LightType.Directional;
            light.color = new Color32(255, 222, 186, 255);
            light.intensity = 0.8f;
            light.shadows = LightShadows.Hard;
            light.shadowStrength = 0.8f;
            light.shadowBias = 0.25f;
            // The light also affects only the UnitBox layer, so it does not light the rest of the
            // scene.
            light.cullingMask = 1 << LayerMask.NameToLayer(RenderLayer.UnitBox);

            mDressingRoom.SetLayer(RenderLayer.UnitBox);
            // The entity sits at the scene root, which the camera's local offset of about (2.8,
            // 2.8, 6.2) frames.
            mDressingRoom.GetUnitEntity().SetPosition(mScene.transform.position);
            mDressingRoom.GetUnitEntity().SetRotation(Quaternion.Euler(new Vector3(0.0f, 0.0f, 0.0f)));
            mDressingRoom.GetUnitEntity().SetCombat(true);
            mDressingRoom.GetUnitEntity().SetIdle(0);
        }

        /// <summary>
        /// The null checks let Destroy run even when Setup never created the scene or the texture.
        /// The dressing room is destroyed in either case.
        /// </summary>
        public void Destroy()
        {
            mDressingRoom.Destroy();
            if (mScene != null)
                GameObject.Destroy(mScene);
            if (mTexture != null)
                GameObject.Destroy(mTexture);
        }

        public void Update(float deltaTime)
        {
            mDressingRoom.Update(deltaTime);
        }

        public Texture GetTexture()
        {
            return mTexture;
        }

        public DressingRoom GetDressingRoom()
        {
            return mDressingRoom;
        }

        public void Populate(Unit unit)
        {
            // The three UnitVisual static helpers dress this preview entity the same way a battle
            // unit is dressed. They run after the first loading pass, and StartLoading is called
            // again after them.
            mDressingRoom.GetUnitEntity().SetUnit(unit.GetData(), unit.GetSkin(), false);
            mDressingRoom.StartLoading();
            mDressingRoom.CheckLoading();
            UnitVisual.ApplyArmedWeapon(unit, mDressingRoom.GetUnitEntity());
            UnitVisual.ApplyWeapons(unit, mDressingRoom.GetUnitEntity());
            UnitVisual.ApplyEquipments(unit, mDressingRoom.GetUnitEntity());
            mDressingRoom.StartLoading();
        }
    }
}
