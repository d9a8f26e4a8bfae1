/*
 * Splits a thrown item into two parts: Throwable owns the physics body and state, and
 * ThrowableVisual owns the weapon model that follows it. The constructor copies data and skin from
 * the thrower's weapon, Load builds the collider and rigidbody, and ReadStatus pushes received
 * physics state onto them. Each frame Update advances the state timer and, while in SPAWN, lets
 * the model ease toward the body. Explode switches state and plays the sound.
 */
using UnityEngine;
using System.IO;

namespace CS
{
public class Throwable {
	static public float DestroyDelay = 1.0f;
	public enum State {
		SPAWN,
		EXPLODE,
		EFFECT,
		EXPIRE,
	};

	// logic data
	protected Unit mThrower;
	protected uint mID;
	protected ThrowableData mData;
	protected SkinData mSkin;
	protected State mState;
	/// <summary>
	/// Seconds since the last SetState; SetState resets it and Update adds to it.
	/// </summary>
	protected float mStateDelta;

	// visual & physics data
	protected GameObject mGameObject;
	protected GameObject mDummy;
	protected BoxCollider mCollider;
	protected Rigidbody mRigidbody;
	protected ThrowableVisual mVisual;

	public Throwable (Unit thrower, uint id, bool defaultVisual) {
		mThrower = thrower;
		mID = id;
		// 위어폰으로부터 아이템 정보를 가져온다
		ItemThrowable weapon = mThrower.GetWeapon() as ItemThrowable;
		mData = weapon.GetData();	// 스로우어블 내 아이템정보를 함수로 입수
		mSkin = weapon.GetSkinData();	// 스로우어블 내 아이템 스킨데이터를 함수로 입수

		if (defaultVisual) {
			mVisual = new ThrowableVisual(this);
		}
	}

	public void Load ()	// 막 만들어 낸 순간
	{
		// Outside a loaded battle stage no body is made, so the position getters return their
		// defaults and ReadStatus and ShowDummy do nothing.
		if (!StageBattle.IsLoaded()) {
			return;
		}
		// 빈 게임오브젝트를 생성
		mGameObject = new GameObject("Throwable");
		Utility.SetGameObjectLayer(mGameObject, LayerMask.NameToLayer(CollideLayer.CL_THROWABLE));

		mCollider = mGameObject.AddComponent<BoxCollider>();	// 콜라이더 생성
		PhysicMaterial material = new PhysicMaterial();
		material.dynamicFriction = 0.0f;
		material.staticFriction = 0.0f;
		// Multiply with zero friction makes the combined friction zero against any surface, so the
		// body slides instead of gripping.
		material.frictionCombine = PhysicMaterialCombine.Multiply;
		mCollider.material = material;
		// The dummy cube is scaled by the same size, so it outlines this collider.
		mCollider.size = mData.mSize;

		mRigidbody = mGameObject.AddComponent<Rigidbody>();
		mRigidbody.mass = mData.mMass;
	}

	public virtual void Destroy () {
		mVisual.Destroy();

		Object.Destroy(mGameObject);
	}

	public virtual void Update (float deltaTime) {	// 못 터졌을 때, 구체 유닛의 비쥬얼을 그림
		mStateDelta += deltaTime;
		if (mState == State.SPAWN) {
			mVisual.Update(deltaTime);
		}
	}

	public Unit GetThrower () {
		return mThrower;
	}

	public uint GetID () {
		return mID;
	}

	public ThrowableData GetData () {
		return mData;
	}

	public SkinData GetSkin () {
		return mSkin;
	}

	public State GetState () {
		return mState;
	}

	public bool IsAlive () {
		return mState != State.EXPIRE;
	}

	public void SetState (State state) {
		mState = state;
		mStateDelta = 0.0f;
	}

	public Vector3 GetPosition () {
		if (mGameObject != null) {
			return mGameObject.transform.position;	// 아무튼 게임 오브젝트에 따라
		} else {
			return Vector3.zero;
		}
	}

	public Quaternion GetRotation () {
		if (mGameObject != null) {
			return mGameObject.transform.rotation;
		} else {
			return Quaternion.identity;
		}
	}

	public void ShowDummy (bool show) {	// 더미 보이기
		if (mGameObject != null) {
			if (show) {
				if (mDummy == null) {
					mDummy = Object.Instantiate(Resources.Load<GameObject>("Model/Dummy/Cube"));
					// Passing false keeps the local pose, so the cube sits at the body's origin.
					mDummy.transform.SetParent(mGameObject.transform, false);
					mDummy.transform.localScale = mData.mSize;
				}
			} else {
				if (mDummy != null) {
					Object.Destroy(mDummy);
					mDummy = null;
				}
			}
		}
	}

	public void Toss () {
		mVisual.SyncImmediately();
	}

	/// <summary>
	/// Only moves the state to EXPLODE and plays the sound, without touching the body.
	/// </summary>
	public virtual void Explode (Vector3 position) {	// 터졌을 때 처리
		SetState(State.EXPLODE);
		mVisual.Explode(position);
	}

	public void ReadStatus (BinaryReader br) {
		Vector3 position = new Vector3(br.ReadSingle(), br.ReadSingle(), br.ReadSingle());	// 위치를 돌려주신다고요
		Vector3 velocity = new Vector3(br.ReadSingle(), br.ReadSingle(), br.ReadSingle());	// 이동 속력을 돌려주신다고요
		// The quaternion arrives w first, then x, y, z; the message is 13 floats in all.
		float rotationW = br.ReadSingle();
		Quaternion rotation = new Quaternion(br.ReadSingle(), br.ReadSingle(), br.ReadSingle(), rotationW);	// 회전을 돌려주신다고요
		Vector3 angularVelocity = new Vector3(br.ReadSingle(), br.ReadSingle(), br.ReadSingle());	// 회전 속도를 돌려주신다고요 (스핀)

		// All values are read even without a body, so the stream stays aligned for whatever
		// follows.
		if (mGameObject != null) {
			mGameObject.transform.position = position;
			mGameObject.transform.rotation = rotation;
			mRigidbody.velocity = velocity;
			mRigidbody.angularVelocity = angularVelocity;
		}
	}

	public ThrowableVisual GetVisual () {
		return mVisual;
	}

}

public class ThrowableVisual {
	protected Throwable mThrowable;
	protected GameObject mGameObject;

	public ThrowableVisual (Throwable throwable) {
		mThrowable = throwable;
	}

	public virtual void Load () {
		if (!StageBattle.IsLoaded()) {
			return;
		}
		// 위에서 만들어진 무기의 정보에서 게임오브젝트(모델)를 따와서 비쥬얼(모델)에 연결시킴
		mGameObject = Object.Instantiate(AssetBundleManager.Instance.Retrieve(AssetBundleNames.Item).GetAsset<GameObject>(mThrowable.GetSkin().mModel[(int)mThrowable.GetThrower().GetSkin().mBodyType]));	// 무기 모델을 불러옴.
		Utility.SetGameObjectLayer(mGameObject, LayerMask.NameToLayer(RenderLayer.Entity));

		// Snaps to the body right away, so the model does not ease in from the origin.
		SyncImmediately();
	}

	public virtual void Destroy () {
		Object.Destroy(mGameObject);	// 비쥬얼 닫기
	}

	public void Update (float deltaTime) {
		if (mGameObject != null) {
			// The blend factor is deltaTime times 30: at 60 fps it is 0.5, closing half the gap
			// each frame, and from 1/30 s upward it reaches 1 and the model snaps.
			mGameObject.transform.position = Vector3.Lerp(mGameObject.transform.position, mThrowable.GetPosition(), deltaTime * 30.0f);	// 스로우어블의 위치와 회전을 부드럽게 따라감
			mGameObject.transform.rotation = Quaternion.Slerp(mGameObject.transform.rotation, mThrowable.GetRotation(), deltaTime * 30.0f);
		}
	}

	public virtual void Explode (Vector3 position) {	// 여기서는 소리만 재생시킴
		if (mGameObject != null) {
			SoundSystem.Instance.QuickPlay(SoundType.Sound, AssetBundleManager.Instance.Retrieve(AssetBundleNames.Sound).GetAsset<AudioClip>(mThrowable.GetData().mExplodeSound), position);
		}
	}

	/// <summary>
	/// Used by Toss to skip easing when the throw starts.
	/// </summary>
	public void SyncImmediately () {	// 비쥬얼상 위치 변경
		if (mGameObject != null) {
			mGameObject.transform.position = mThrowable.GetPosition();
			mGameObject.transform.rotation = mThrowable.GetRotation();
		}
	}

}
}
