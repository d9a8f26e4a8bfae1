/*
 * Drives the battle camera. Setup parents the main camera to a pivot node tilted 45 degrees at the
 * map's yaw, removes its AudioListener, and adds highlighting, occlusion and a disabled blur
 * effect. Each Update moves the pivot onto the spectated unit or its mount, eases the camera's
 * height toward the requested distance, and flags rooms hit by the view ray as sight-occluded.
 * Shadow distance follows the target distance but is only written while a dirty flag is set. Setup
 * must run first, because every other method uses the camera and pivot it stores.
 */
using System.Collections.Generic;
using UnityEngine;
using HighlightingSystem;
using OccludedSystem;
using UnityStandardAssets.ImageEffects;

namespace CS
{

public class CameraController
{
	protected GameObject		mCameraNode;
	protected Camera			mCamera;

	protected LocalController	mLocal = new LocalController();

	/// <summary>
	/// Target local height of the camera above the pivot; UpdateZoom moves the actual height toward
	/// it.
	/// </summary>
	protected float				mCameraDistance = Defines.BATTLE_SIGHT_DEFAULT;
	protected float				mCameraZoomSpeed = Defines.BATTLE_SIGHT_ZOOM_SPEED_DEFAULT;
	/// <summary>
	/// Set on each distance change and cleared once AdjustShadowDistance writes the new value.
	/// </summary>
	protected bool				mShadowDistanceDirty;

	public static float			AudioListenerOffset = 5f;

	public void Setup(LocalController local)
	{
		mLocal = local;

		mCameraNode = new GameObject("CameraNode");
		mCameraNode.transform.localEulerAngles = new Vector3(45f, mLocal.GetBattle().GetMap().mCameraYaw, 0f);

		mCamera = Camera.main;
		mCamera.fieldOfView = 10f;
		mCamera.transform.SetParent(mCameraNode.transform, false);
		mCamera.transform.localPosition = new Vector3(0f, mCameraDistance, 0f);
		mCamera.transform.localEulerAngles = Vector3.zero;
		mCamera.transform.localScale = Vector3.one;

		Object.Destroy(mCamera.GetComponent<AudioListener>());

		SetupHighlighting();
		SetupOccluded();
		SetupBlur();
	}

	public Camera GetCamera()
	{
		return Camera.main;
	}

	public void SetCameraDistance(float dist, float speed = 0f)
	{
		mCameraDistance = dist;
		// A speed of zero keeps the previous zoom speed.
		if (!Mathf.Approximately(speed, 0f))
		{
			mCameraZoomSpeed = speed;
		}
		mShadowDistanceDirty = true;

		float state = mCamera.transform.localPosition.y;
		// When zooming out, shadows extend at once; when zooming in, they shrink only after
		// UpdateZoom reaches the target. Example: height 20, new distance 30 gives a shadow
		// distance of 100 immediately.
		if (state < dist)
		{
			AdjustShadowDistance();
		}
	}

	public void SetBlurEnabled(bool enabled)
	{
		Blur blur = mCamera.gameObject.GetComponent<Blur>();
		if (blur != null)
		{
			blur.enabled = enabled;
		}
	}

	public void Update(float deltaTime)
	{
		UpdateFollow(deltaTime);
		UpdateZoom(deltaTime);
		UpdateSightOccluded(deltaTime);
	}

	public void FollowImmediately()
	{
		// UpdateFollow ignores its time step, so this just snaps the pivot onto the target.
		UpdateFollow(0f);
	}

	public void SetCameraDistanceImmediately(float dist)
	{
		mCameraDistance = dist;
		mShadowDistanceDirty = true;

		float state = mCamera.transform.localPosition.y;
		if (state < dist)
		{
			AdjustShadowDistance();
		}
		// With the height already at the target, the next UpdateZoom applies any pending shadow
		// distance.
		mCamera.transform.localPosition = new Vector3(0f, dist, 0f);
	}

	#region Update

	protected void UpdateFollow(float deltaTime)
	{
		Vector3 target = Vector3.zero;

		Unit unit = mLocal.GetBattle().GetLocalPlayer().GetSpectate();
		if (!unit.IsMounted())
		{
			target = unit.GetVisual().GetEntity().GetPosition();
		}
		else
		{
			target = unit.GetMount().GetVisual().GetPosition();
		}

		mCameraNode.transform.position = target;
		// The camera sits straight above the pivot in local space, so LookAt aims it down at the
		// followed unit.
		mCamera.transform.LookAt(target);
	}

	protected void UpdateZoom(float deltaTime)
	{
		float cur = mCamera.transform.localPosition.y;
		if (!Mathf.Approximately(cur, mCameraDistance))
		{
			// Example: height 20, target 30, speed 10, step 0.1 gives 21.
			cur = Mathf.MoveTowards(cur, mCameraDistance, mCameraZoomSpeed * deltaTime);
			mCamera.transform.localPosition = new Vector3(0f, cur, 0f);
		}
		else
		{
			AdjustShadowDistance();
		}
	}

	protected void UpdateSightOccluded(float deltaTime)
	{
		List<Shelter> shelters = mLocal.GetBattle().GetShelters();
		HashSet<Room> occluded = new HashSet<Room>();

		Vector3 origin = mCamera.transform.position;
		Vector3 direction = mCamera.transform.forward;
		// The pivot keeps unit scale, so this height is the world distance to the followed unit,
		// and the ray stops there.
		float distance = mCamera.transform.localPosition.y;
		int layerMask = LayerMask.GetMask(CollideLayer.CL_SHELTER);

		RaycastHit[] hits = Physics.RaycastAll(origin, direction, distance, layerMask, QueryTriggerInteraction.Ignore);
		if (hits != null)
		{
			foreach (RaycastHit hit in hits)
			{
				foreach (Shelter shelter in shelters)
				{
					if (shelter is Room && shelter.Contains(hit.collider))
					{
						Room room = shelter as Room;
						occluded.Add(room);
						// A hit collider counts toward the first room that contains it.
						break;
					}
				}
			}
		}

		// Every room is reset each frame, so rooms that leave the ray become visible again.
		foreach (Shelter shelter in shelters)
		{
			if (shelter is Room)
			{
				Room room = shelter as Room;
				if (occluded.Contains(room))
				{
					room.SetSightOccluded(true);
				}
				else
				{
					room.SetSightOccluded(false);
				}
			}
		}
	}

	#endregion

	#region Effect

	protected void SetupHighlighting()
	{
		HighlightingRenderer renderer = mCamera.gameObject.AddComponent<HighlightingRenderer>();
		renderer.downsampleFactor = 1;
		renderer.iterations = 2;
		renderer.blurMinSpread = 1f;
		renderer.blurSpread = 0f;
		renderer.blurIntensity = 1f;
	}

	protected void SetupOccluded()
	{
		mCamera.gameObject.AddComponent<Occluding>();
	}

	protected void SetupBlur()
	{
		Blur blur = mCamera.gameObject.AddComponent<Blur>();
		blur.blurShader = Shader.Find("Hidden/BlurEffectConeTap");
		blur.enabled = false;
	}

	#endregion

	protected void AdjustShadowDistance()
	{
		if (mShadowDistanceDirty)
		{
			// Example: a target distance of 30 gives a shadow distance of 100.
			QualitySettings.shadowDistance = mCameraDistance + 70f;
			mShadowDistanceDirty = false;
		}
	}
}
}
