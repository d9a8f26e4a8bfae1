/*
 * Shows a static notice window on the GUI root; the only wired control is a close button that asks
 * the GUI system to remove this entity.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace CS
{
	public class GUIEntityNotice : GUIEntity
	{
		public GUIEntityNotice()
		{
		}

		public override void Initialise()
		{
			// Setup window
			mWindow = (GameObject)Object.Instantiate(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("Notice"));
			mWindow.transform.SetParent(GUISystem.Instance.GetGUIRoot().transform, false);
			// Setup controls
			Button buttonClose = mWindow.transform.Find("Panel/ButtonClose").GetComponent<Button>();
			buttonClose.onClick.AddListener(HandleButtonCloseClicked);
		}

		public override void Destroy()
		{
			Object.Destroy(mWindow);
		}

		public override void Update(float deltaTime)
		{
		}


		protected void HandleButtonCloseClicked()
		{
			// Removal goes through GUISystem by entity type instead of destroying mWindow directly
			// here.
			GUISystem.Instance.RemoveEntity<GUIEntityNotice>();
		}


		protected GameObject mWindow;
	}
}
