/*
 * Builds a queue-waiting window on the GUI root, kept in front of its sibling windows, with a
 * looping six-frame sprite animation and a text line that SetPosition fills with the player's
 * place in the queue. Initialise must run before SetPosition, since only Initialise sets up mText.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CS
{
	public class GUIEntityLoginQueue : GUIEntity
	{
		public GUIEntityLoginQueue()
		{
		}

		public override void Initialise()
		{
			// Setup window
			mWindow = (GameObject)Object.Instantiate(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("LoginQueue"));
			mWindow.transform.SetParent(GUISystem.Instance.GetGUIRoot().transform, false);
			// Always on top
			mWindow.transform.SetAsLastSibling();
			// Setup controls
			Text title = mWindow.transform.Find("Panel/Title").GetComponent<Text>();
			title.text = TextDataManager.Instance.GetData(10118);
			// Streamer
			Sprite[] sprites = new Sprite[6];
			for (int i = 0; i < sprites.Length; ++i)
				sprites[i] = AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<Sprite>("CS_UI_Effect_Run_" + i);

			FrameAnimator animator = mWindow.transform.Find("Panel").gameObject.AddComponent<FrameAnimator>();
			animator.Setup(sprites, 0.0667f, true);
			animator.SetPlaying(true);
			// Position
			mText = mWindow.transform.Find("Panel/Text").GetComponent<Text>();
		}

		public override void Destroy()
		{
			Object.Destroy(mWindow);
		}

		public override void Update(float deltaTime)
		{
		}

		public void SetPosition(uint pos)
		{
			// Text entry 10119 is used as a format string whose {0} slot receives pos; for
			// example, pos 3 puts 3 into that slot.
			mText.text = string.Format(TextDataManager.Instance.GetData(10119), pos);
		}


		protected GameObject mWindow;
		protected Text mText;
	}
}
