/*
 * Pins the main camera to one of two fixed lobby poses chosen by mode, rewriting position and
 * rotation on every Update. It also owns a blur effect added to that camera at Setup, which starts
 * disabled and is toggled by SetBlurEnabled. Setup must run first because it captures Camera.main.
 */
using UnityEngine;

namespace CS
{
    public class CampCameraController
    {
        public enum Mode
        {
            Center,
            Left,
        }

        protected Camera mCamera;

        /// <summary>
        /// Defaults to Center, the first enum value, until SetMode is called.
        /// </summary>
        protected Mode mMode;

        public void Setup()
        {
            mCamera = Camera.main;
            SetupBlur();
        }

        public void Update(float deltaTime)
        {
            Vector3 position = Vector3.zero;
            Quaternion rotation = Quaternion.identity;

            if(mMode == Mode.Left)
            {
                position = new Vector3(9.2f, 4.0f, 3.10f);
                rotation = Quaternion.Euler(new Vector3(6.77f, -108.716f, 0.0f));
            }
            else if(mMode == Mode.Center)
            {
                position = new Vector3(10.5f, 4.0f, 1.60f);
                rotation = Quaternion.Euler(new Vector3(6.781f, -113.56f, 0.0f));
            }

            // The pose is written every frame, so any other change to the camera transform is
            // overwritten on the next Update.
            mCamera.transform.position = position;
            mCamera.transform.rotation = rotation;
        }

        public void SetMode(Mode mode)
        {
            mMode = mode;
        }

        public void SetBlurEnabled(bool enabled)
        {
            // Looks the component up each time instead of caching it, and does nothing if the blur
            // is missing.
            UnityStandardAssets.ImageEffects.Blur blur = mCamera.gameObject.GetComponent<UnityStandardAssets.ImageEffects.Blur>();
            if(blur != null)
            {
                blur.enabled = enabled;
            }
        }

        protected void SetupBlur()
        {
            UnityStandardAssets.ImageEffects.Blur blur = mCamera.gameObject.AddComponent<UnityStandardAssets.ImageEffects.Blur>();
            blur.iterations = 10;
            blur.blurSpread = 1.0f;
            blur.blurShader = Shader.Find("Hidden/BlurEffectConeTap");
            blur.enabled = false;
        }
    }
}
