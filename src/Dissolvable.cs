/*
 * Fades every renderer under this object out and back in by swapping each one's material for a
 * dissolve material and stepping one shared threshold each frame. On Awake it builds, per child
 * renderer, a replacement material that copies the original's color and main texture and adds the
 * dissolve texture. DissolveOut assigns the replacement materials and raises the threshold toward
 * 1, then disables the renderers. DissolveIn re-enables them, lowers the threshold toward 0, then
 * restores the original materials. FinishDissolve jumps a running transition straight to its end.
 */
using UnityEngine;
using System.Collections.Generic;

namespace CS
{
	[DisallowMultipleComponent]
	public class Dissolvable : MonoBehaviour
	{
		/// <summary>
		/// In Hide the renderers are disabled but still hold the replacement materials, which
		/// DissolveIn relies on.
		/// </summary>
		protected enum State
		{
			Normal,
			DissolveOut,
			Hide,
			DissolveIn
		}

		/// <summary>
		/// Threshold units per second; at 2.0 a full pass from 0 to 1 takes about half a second.
		/// </summary>
		public float mDissolveSpeed = 2.0f;

		protected State mState = State.Normal;

		protected struct RenderCache
		{
			public Renderer mRenderer;
			public Material mMaterial;
			public Material mReplacementMaterail;
		}

		protected int mDissolveThresholdID = 0;
		/// <summary>
		/// 0 means fully shown and 1 fully dissolved; it is kept between calls, so reversing
		/// mid-transition continues from the current value.
		/// </summary>
		protected float mDissolveThreshold = 0;

		protected List<RenderCache> mRenderers = new List<RenderCache>();

		void Awake()
		{
			CacheRenderers();
			mDissolveThresholdID = Shader.PropertyToID("_DissolveThreshold");
		}

		void Update()
		{
			PerformDissolve(false);
		}

		public void DissolveOut()
		{
			SetState(State.DissolveOut);
			SetRenderer(true);
		}

		public void DissolveIn()
		{
			SetState(State.DissolveIn);
			// From Normal the threshold is already 0, so the next Update ends the transition at
			// once and restores the originals.
			SetVisible(true);
		}

		public void FinishDissolve()
		{
			PerformDissolve(true);
		}

		public void SetDissolveTextureScale(Vector2 scale)
		{
			foreach (RenderCache renderCache in mRenderers)
			{
				renderCache.mReplacementMaterail.SetTextureScale("_DissolveTex", scale);
			}
		}

		protected void SetState(State state)
		{
			mState = state;
		}

		protected void CacheRenderers()
		{
			mRenderers.Clear();
			var renderers = gameObject.GetComponentsInChildren<Renderer>(true);
			foreach (var r in renderers)
			{
				RenderCache rc = new RenderCache();
				rc.mRenderer = r;
				// Reading material gives this renderer its own instance, stored so
				// SetRenderer(false) can put it back.
				rc.mMaterial = r.material;

				//create a replacement material
				var dissolveMaterial = new Material(Shader.Find("CrazyShooter/Dissolve"));
				//copy original material variables over to replacement material
				int colorID = Shader.PropertyToID("_Color");
				if (rc.mMaterial.HasProperty(colorID))
				{
					dissolveMaterial.SetColor(colorID, rc.mMaterial.color);
				}

				string mainTexName = "_MainTex";
				int mainTexID = Shader.PropertyToID(mainTexName);
				if (rc.mMaterial.HasProperty(mainTexID))
				{
					dissolveMaterial.SetTexture(mainTexID, rc.mMaterial.mainTexture);
					dissolveMaterial.SetTextureOffset(mainTexName, rc.mMaterial.mainTextureOffset);
					dissolveMaterial.SetTextureScale(mainTexName, rc.mMaterial.mainTextureScale);
				}
				int dissovleTexID = Shader.PropertyToID("_DissolveTex");
				Texture dissolveTexture = Resources.Load<Texture2D>("Dissolve");
				dissolveMaterial.SetTexture(dissovleTexID, dissolveTexture);
				rc.mReplacementMaterail = dissolveMaterial;
				mRenderers.Add(rc);
			}
		}

		protected void SetVisible(bool visible)
		{
			foreach (RenderCache renderCache in mRenderers)
			{
				renderCache.mRenderer.enabled = visible;
			}
		}

		protected void SetRenderer(bool dissolve)
		{
			foreach (RenderCache renderCache in mRenderers)
			{
				if (dissolve)
				{
					renderCache.mRenderer.material = renderCache.mReplacementMaterail;
				}
				else
				{
					renderCache.mRenderer.material = renderCache.mMaterial;
				}
			}
		}

		protected void SetDissolveThreshold(float threshold)
		{
			foreach (RenderCache renderCache in mRenderers)
			{
				renderCache.mReplacementMaterail.SetFloat(mDissolveThresholdID, threshold);
			}
		}

		protected void PerformDissolve(bool instant)
		{
			//transition over all child materials
			if (mState == State.DissolveOut)
			{
				// At 60 fps with speed 2 this adds about 0.033 per frame; Clamp01 stops it at
				// exactly 1 so the check below succeeds.
				mDissolveThreshold = instant ? 1.0f : Mathf.Clamp01(mDissolveThreshold + Time.deltaTime * mDissolveSpeed);
				SetDissolveThreshold(mDissolveThreshold);

				//dissolve out finished
				if (Mathf.Approximately(mDissolveThreshold, 1.0f))
				{
					SetState(State.Hide);
					// Update does nothing further in Hide until DissolveIn is called.
					SetVisible(false);
				}
			}
			//transition materials back in
			else if (mState == State.DissolveIn)
			{
				mDissolveThreshold = instant ? 0.0f : Mathf.Clamp01(mDissolveThreshold - Time.deltaTime * mDissolveSpeed);
				SetDissolveThreshold(mDissolveThreshold);

				//dissolve in finished
				if (Mathf.Approximately(mDissolveThreshold, 0))
				{
					SetState(State.Normal);
					// Originals return only once the threshold reaches 0, so the fade-in stays
					// visible until then.
					SetRenderer(false);
				}
			}
		}
	}
}
