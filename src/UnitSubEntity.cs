/*
 * Wraps a GameObject spawned for a unit and caches its renderer and particle components, so that
 * visibility can be toggled and particles restarted without searching the hierarchy again. The
 * generic Instantiate factories set mEntity and then fill the caches. The switchable subclass also
 * parents the object to an attach point and records the skin and body that IsMatch compares.
 * Destroy removes the entity together with any objects registered through Divide.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CS
{
	/// <summary>
	/// A child entity of a unit.
	/// </summary>
	public class UnitSubEntity
	{
		public static T Instantiate<T>(GameObject go) where T : UnitSubEntity, new()
		{
			var ret = new T();
			ret.mEntity = go;
			ret.CacheRenderers();
			return ret;
		}

		public static T Instantiate<T>(string bundle, string name) where T : UnitSubEntity, new()
		{
			// Looks up the prefab by name in the given bundle, clones it, and wraps the clone.
			return Instantiate<T>(Object.Instantiate<GameObject>(AssetBundleManager.Instance.Retrieve(bundle).GetAsset<GameObject>(name)));
		}

		public void Destroy()
		{
			if (mEntity != null)
			{
				// The caches are emptied so the wrapper keeps no references to components of the
				// destroyed object.
				mRenderers = new Renderer[0];
				mParticleSystems = new ParticleSystem[0];
				mParticleEmitters = new ParticleEmitter[0];
				mParticleRenderers = new ParticleRenderer[0];

				Object.Destroy(mEntity);
				mEntity = null;
			}

			// Divisions are destroyed even when mEntity was already null.
			foreach (var div in mDivisions)
			{
				Object.Destroy(div);
			}

			mDivisions.Clear();
		}

		public GameObject GetEntity()
		{
			return mEntity;
		}

		public void Divide(GameObject division)
		{
			mDivisions.Add(division);
		}

		public void CacheRenderers()
		{
			if (mEntity != null)
			{
				// Passing true includes inactive children, so components under objects that are
				// currently disabled are cached as well.
				mRenderers = mEntity.GetComponentsInChildren<Renderer>(true);
				mParticleSystems = mEntity.GetComponentsInChildren<ParticleSystem>(true);
				mParticleEmitters = mEntity.GetComponentsInChildren<ParticleEmitter>(true);
				mParticleRenderers = mEntity.GetComponentsInChildren<ParticleRenderer>(true);
			}
		}

		public void ExcludeRenderers(UnitSubEntity eny)
		{
			// Drops any component that eny also caches, leaving it for eny to control. For
			// example, if this wrapper caches {A,B,C} and eny caches {B}, the result is {A,C}.
			mRenderers = Exclude(mRenderers, eny.mRenderers).ToArray();
			mParticleSystems = Exclude(mParticleSystems, eny.mParticleSystems).ToArray();
			mParticleEmitters = Exclude(mParticleEmitters, eny.mParticleEmitters).ToArray();
			mParticleRenderers = Exclude(mParticleRenderers, eny.mParticleRenderers).ToArray();
		}

		public bool IsVisible()
		{
			return mVisible;
		}

		public void SetVisible(bool visible)
		{
			mVisible = visible;
		}

		public void ApplyVisibility(bool visible)
		{
			// The result is visible only if both the entity's own flag and the caller's value are
			// true. Particles are not cleared here, so stopped systems keep their existing
			// particles until those die out.
			ApplyVisibleImp(mVisible && visible, false);
		}

		public void ResetParticles()
		{
			if (mEntity != null)
			{
				foreach (var v in mParticleSystems)
				{
					// Only systems that are already playing are restarted, so a hidden entity is
					// not made to play again.
					if (v != null && v.isPlaying)
					{
						v.Stop();
						v.Clear();
						v.Play();
					}
				}

				foreach (var v in mParticleEmitters)
				{
					if (v != null && v.enabled)
					{
						v.enabled = false;
						v.ClearParticles();
						v.enabled = true;
					}
				}
			}
		}

		protected void ApplyVisibleImp(bool hierarchyVisible, bool immediately)
		{
			if (mEntity != null)
			{
				foreach (var v in mRenderers)
				{
					if (v != null)
					{
						v.enabled = hierarchyVisible;
					}
				}

				foreach (var v in mParticleSystems)
				{
					if (v != null)
					{
						if (hierarchyVisible)
						{
							v.Play();
						}
						else
						{
							v.Stop();
							if (immediately)
							{
								v.Clear();
							}
						}
					}
				}

				foreach (var v in mParticleEmitters)
				{
					if (v != null)
					{
						// With immediately set, live particles are cleared before the emitter is
						// disabled.
						if (!hierarchyVisible)
						{
							if (immediately)
							{
								v.ClearParticles();
							}
						}
						v.enabled = hierarchyVisible;
					}
				}

				foreach (var v in mParticleRenderers)
				{
					if (v != null)
					{
						v.enabled = hierarchyVisible;
					}
				}
			}
		}

		/// <summary>
		/// Keeps the order of t1 and any duplicates in it. Matching uses UnityEngine.Object
		/// equality and checks every pair, so the cost grows with the length of t1 times the length
		/// of t2.
		/// </summary>
		protected static List<T> Exclude<T>(T[] t1, T[] t2) where T : UnityEngine.Object
		{
			var ret = new List<T>();
			foreach (var e1 in t1)
			{
				var suc = false;
				foreach (var e2 in t2)
				{
					if (e1 == e2)
					{
						suc = true;
						break;
					}
				}
				if (!suc)
				{
					ret.Add(e1);
				}
			}
			return ret;
		}

		protected GameObject mEntity;
		protected List<GameObject> mDivisions = new List<GameObject>();
		protected Renderer[] mRenderers = new Renderer[0];
		protected ParticleSystem[] mParticleSystems = new ParticleSystem[0];
		protected ParticleEmitter[] mParticleEmitters = new ParticleEmitter[0];
		protected ParticleRenderer[] mParticleRenderers = new ParticleRenderer[0];
		protected bool mVisible = true;
	}

	/// <summary>
	/// A child entity prefab of a unit with switchable skin.
	/// </summary>
	public class UnitSwitchableSubEntity : UnitSubEntity
	{
		public static UnitSwitchableSubEntity Instantiate(Transform attachPoint, SkinData skin, BodyType body)
		{
			// The body value, cast to ushort, indexes skin.mModel to choose the prefab name from
			// the Item bundle.
			var ret = UnitSubEntity.Instantiate<UnitSwitchableSubEntity>(AssetBundleNames.Item, skin.mModel[(ushort)body]);
			ret.mAttachPoint = attachPoint;
			ret.mSkin = skin;
			ret.mBody = body;
			// Passing false keeps the prefab's local transform relative to the attach point.
			ret.GetEntity().transform.SetParent(attachPoint, false);
			return ret;
		}

		public SkinData GetSkin()
		{
			return mSkin;
		}

		public bool IsMatch(Transform attachPoint, SkinData skin, BodyType body)
		{
			// The skin is compared by reference, so a different SkinData object with equal
			// contents does not match.
			return attachPoint == mAttachPoint && (object)skin == (object)mSkin && body == mBody;
		}

		public bool IsMatch(UnitSwitchableSubEntity eny)
		{
			return IsMatch(eny.mAttachPoint, eny.mSkin, eny.mBody);
		}

		public bool IsSwitchable()
		{
			return mSwitchable;
		}

		public void SetSwitchable(bool switchable)
		{
			mSwitchable = switchable;
		}

		protected Transform mAttachPoint;
		protected SkinData mSkin;
		protected bool mSwitchable;

		/// <summary>
		/// Holds BT_COUNT until the switchable Instantiate assigns the real body.
		/// </summary>
		protected BodyType mBody = BodyType.BT_COUNT;
	}
}
