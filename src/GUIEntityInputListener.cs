/*
 * Instantiates an input prefab under the GUI root and forwards pointer down and up events on it to
 * the local controller of the current stage. That stage must be a StageBattle, or the casts throw.
 * Enter, exit, application focus and Update do nothing.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace CS
{
	public class GUIEntityInputListener : GUIEntity
	{
		protected GameObject mInputListener;

		public GUIEntityInputListener()
		{
		}

		public override void Initialise()
		{
			mInputListener = GameObject.Instantiate(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("InputListener"));
			mInputListener.transform.SetParent(GUISystem.Instance.GetGUIRoot().transform, false);
			// Each added handler component raises its listener when the EventSystem delivers that
			// pointer event to this object.
			mInputListener.AddComponent<PointerEnterHandler>().handler.AddListener(HandlePointerEnter);
			mInputListener.AddComponent<PointerExitHandler>().handler.AddListener(HandlePointerExit);
			mInputListener.AddComponent<PointerDownHandler>().handler.AddListener(HandlePointerDown);
			mInputListener.AddComponent<PointerUpHandler>().handler.AddListener(HandlePointerUp);
		}

		public override void Destroy()
		{
			GameObject.Destroy(mInputListener);
		}

		public override void Update(float deltaTime)
		{
		}

        public void HandleApplicationFocus(bool focus)
        {
		}

		protected void HandlePointerEnter(PointerEventData eventData)
		{
		}

		protected void HandlePointerExit(PointerEventData eventData)
		{
		}

		/// <summary>
		/// Down passes the pointer id and screen position while up passes only the id, so the
		/// controller pairs presses by id.
		/// </summary>
		protected void HandlePointerDown(PointerEventData eventData)
		{
			((StageBattle)StageManager.Instance.GetCurrentStage()).GetLocalController().InjectPointerDown(eventData.pointerId, eventData.position);
		}

		protected void HandlePointerUp(PointerEventData eventData)
		{
			((StageBattle)StageManager.Instance.GetCurrentStage()).GetLocalController().InjectPointerUp(eventData.pointerId);
		}
	}
}
