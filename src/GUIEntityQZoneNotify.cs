/*
 * Shows a clickable text notice under the GUI root that includes the player's last login account
 * and opens a forum page in a window when clicked; Destroy removes it.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CS
{
	public class GUIEntityQZoneNotify : GUIEntity
	{
		protected GameObject mWindow = null;

		public GUIEntityQZoneNotify() : base()
		{
		}

		public override void Initialise()
		{
			mWindow = GameObject.Instantiate(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("QZoneNotify"));
			mWindow.transform.SetParent(GUISystem.Instance.GetGUIRoot().transform, false);
			// As the first sibling it is drawn before every other child of the GUI root, so any
			// window opened there covers it.
			mWindow.transform.SetAsFirstSibling();

			Text text = mWindow.GetComponent<Text>();
			text.text = string.Format(TextDataManager.Instance.GetData(15171u, true), LocalPlayer.Instance.GetCachedInfo().mLastLoginAccount);
			// Sizing the rect to the text's preferred size makes the clickable area match the
			// visible text.
			text.rectTransform.sizeDelta = new Vector2(text.preferredWidth, text.preferredHeight);
			text.gameObject.AddComponent<PointerClickHandler>().handler.AddListener((UnityEngine.EventSystems.PointerEventData eventData)=>
			                                                                                {
				Environment.Instance.OpenWindow("http://bbs.forum.example/forum.php?mod=forumdisplay&fid=36");
			});
		}

		public override void Destroy()
		{
			GameObject.Destroy(mWindow);
		}
	}
}
