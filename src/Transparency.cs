/*
 * Fades every child renderer between normal, transparent and invisible looks. Awake copies each
 * renderer's material into a replacement that uses the CS/Transparent shader. SetState picks a
 * target alpha and starts a transition, and Update moves the replacement alpha toward it. When the
 * transition ends, Normal swaps the original materials back and Invisible disables the renderers.
 */
using System.Collections.Generic;
using UnityEngine;


namespace CS
{
    [DisallowMultipleComponent]
    public class Transparency : MonoBehaviour
    {
        /// <summary>
        /// Alpha targets for each state, and the alpha change per second during fades.
        /// </summary>
        public float NormalAlpha = 0.85f;
        public float TransparentAlpha = 0.5f;
        public float TransitionSpeed = 1.5f;

        protected struct RenderCache
        {
            public Renderer mRenderer;
            public Material mMaterial;
            public Material mReplacementMaterail;
        };

        public enum State
        {
            Normal,
            Transparent,
            Invisible,
        }

        protected List<RenderCache> mRenderers = new List<RenderCache>();
        /// <summary>
        /// Starts as Normal, the enum's first value, so the first SetState away from Normal swaps
        /// in the replacement materials.
        /// </summary>
        protected State mState;
        protected float mAlpha;
        protected float mAlphaDest;
        protected bool mTransition;

        private void Awake()
        {
            mAlpha = mAlphaDest = NormalAlpha;
            CacheRenderers();
        }

        void Update()
        {
            if (mTransition)
            {
                // Going back to Normal snaps at once, so the original materials return on the next
                // Update instead of after a fade.
                if (mState == State.Normal)
                {
                    mAlpha = mAlphaDest;
                }
                else
                {
                    // E.g. with the default values, a fade from 0.85 to 0.5 lasts 0.35 / 1.5 ≈
                    // 0.23 s, and a fade from 0.85 to 0 lasts about 0.57 s.
                    mAlpha = Mathf.MoveTowards(mAlpha, mAlphaDest, Time.deltaTime * TransitionSpeed);
                }

                SetTransparent(mAlpha);

                // The end actions for Normal and Invisible run only once the alpha reaches its
                // target, and mTransition then stops further work.
                if (Mathf.Approximately(mAlpha, mAlphaDest))
                {
                    if (mState == State.Normal)
                    {
                        SetRenderer(false);
                    }
                    else if (mState == State.Invisible)
                    {
                        SetVisible(false);
                    }

                    mTransition = false;
                }
            }
        }

        public void SetState(State state)
        {
            if (mState != state)
            {
                // During a transition the previous state's end action has not run yet, so
                // materials are still replaced and renderers still enabled; undoing them again is
                // skipped.
                if (!mTransition)
                {
                    if (mState == State.Normal)
                    {
                        SetRenderer(true);
                    }
                    else if (mState == State.Invisible)
                    {
                        SetVisible(true);
                    }
                }

                if (state == State.Normal)
                {
                    mAlphaDest = NormalAlpha;
                }
                else if (state == State.Transparent)
                {
                    mAlphaDest = TransparentAlpha;
                }
                else if (state == State.Invisible)
                {
                    mAlphaDest = 0.0f;
                }

                mTransition = true;
                mState = state;
            }
        }

        protected void CacheRenderers()
        {
            mRenderers.Clear();
            Renderer[] renderers = gameObject.GetComponentsInChildren<Renderer>(true);
            foreach (var r in renderers)
            {
                RenderCache cache;
                cache = new RenderCache();
                cache.mRenderer = r;

                // Renderer.material gives this renderer its own material instance, and
                // SetRenderer(false) restores that instance.
                cache.mMaterial = r.material;
                Material renderMaterial = new Material(Shader.Find("CS/Transparent"));
                Color copyColor = Color.white;
                if (cache.mMaterial.HasProperty("_Color"))
                {
                    copyColor = cache.mMaterial.color;
                }
                // Multiplying a Color scales alpha too, but SetTransparent overwrites alpha on
                // each transition frame; only RGB keeps the 0.6 dimming.
                copyColor *= 0.6f;
                renderMaterial.color = copyColor;

                string _mainTex = "_MainTex";
                int ID = Shader.PropertyToID(_mainTex);
                // The texture, offset and scale are copied only when the source material has
                // _MainTex.
                if (cache.mMaterial.HasProperty(ID))
                {
                    renderMaterial.SetTexture(ID, cache.mMaterial.mainTexture);
                    renderMaterial.SetTextureOffset(_mainTex, cache.mMaterial.mainTextureOffset);
                    renderMaterial.SetTextureScale(_mainTex, cache.mMaterial.mainTextureScale);
                }

                cache.mReplacementMaterail = renderMaterial;
                mRenderers.Add(cache);
            }
        }

        protected void SetVisible(bool visible)
        {
            foreach (var v in mRenderers)
            {
                // Used only for Invisible: disabled at the end of the fade, and enabled again by
                // SetState.
                v.mRenderer.enabled = visible;
            }
        }

        protected void SetRenderer(bool transparent)
        {
            foreach (var v in mRenderers)
            {
                if (transparent)
                {
                    v.mRenderer.material = v.mReplacementMaterail;
                }
                else
                {
                    v.mRenderer.material = v.mMaterial;
                }
            }
        }

        protected void SetTransparent(float transparent)
        {
            foreach (var v in mRenderers)
            {
                // Only replacement materials change, so the alpha is visible only while
                // SetRenderer(true) has swapped them in.
                var c = v.mReplacementMaterail.color;
                c.a = transparent;
                v.mReplacementMaterail.color = c;
            }
        }
    }
}
