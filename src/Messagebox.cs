/*
 * A single dialog built from the Messagebox prefab with a message, an OK button and a Cancel
 * button. A click raises HandleResult with the stored user data, then asks MessageboxManager to
 * hide the box, which destroys the window.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CS
{
	public class Messagebox
	{
		public enum Buttons
		{
			None = 0x00,

			OK = 0x01,
			Cancel = 0x02,

			ShowAgain = 0x04,

			OKCancel = 0x00,
		}

		public enum Result
		{
			None = 0x00,

			OK = 0x01,
			Cancel = 0x02,
		}

		public delegate void ShowAgainHandler(bool show);
		public delegate void ResultHandler(Result res, object data);

		protected GameObject mWindow;

		protected Text mMessage;

		protected Toggle mToggleShowAgain;

		protected Button mButtonOK;
		protected Button mButtonCancel;

		protected object mData;

		public Messagebox(string message, Buttons buttons)
		{
			mWindow = GameObject.Instantiate(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("Messagebox"));
			mWindow.transform.SetParent(GUISystem.Instance.GetGUIRoot().transform, false);

			// Last sibling draws the box above every other child of the GUI root, such as the
			// login screens placed first.
			mWindow.transform.SetAsLastSibling();

			mMessage = mWindow.transform.Find("Panel/Message").GetComponent<Text>();
			mMessage.text = message;

			mButtonOK = mWindow.transform.Find("Panel/ButtonOK").GetComponent<Button>();
			Utility.AssembleStandardButton(mButtonOK, TextDataManager.Instance.GetData(TextDefines.TEXT_OK, true));
			mButtonOK.onClick.AddListener(HandleButtonOKClicked);

			mButtonCancel = mWindow.transform.Find("Panel/ButtonCancel").GetComponent<Button>();
			Utility.AssembleStandardButton(mButtonCancel, TextDataManager.Instance.GetData(TextDefines.TEXT_CANCEL, true));
			mButtonCancel.onClick.AddListener(HandleButtonCancelClicked);
		}

		public event ShowAgainHandler HandleShowAgain;
		public event ResultHandler HandleResult;

		public void Destroy()
		{
			GameObject.Destroy(mWindow);
		}

		/// <summary>
		/// 获取消息内容文本
		/// </summary>
		public Text GetMessage()
		{
			return mMessage;
		}

		/// <summary>
		/// 设置按钮名称
		/// </summary>
		public void SetButtonCaption(Buttons button, string caption)
		{
			// Only one caption changes per call: when both the OK and Cancel bits are set, OK
			// wins.
			if ((button & Buttons.OK) != 0)
			{
				mButtonOK.transform.Find("Text").GetComponent<Text>().text = caption;
			}
			else if ((button & Buttons.Cancel) != 0)
			{
				mButtonCancel.transform.Find("Text").GetComponent<Text>().text = caption;
			}
		}

		public void SetUserData(object data)
		{
			mData = data;
		}

		protected void HandleButtonOKClicked()
		{
			// The show-again state is reported only when a toggle is present and a handler is
			// subscribed, and it sends the inverse of the toggle.
			if (mToggleShowAgain != null)
			{
				if (HandleShowAgain != null)
				{
					HandleShowAgain(!mToggleShowAgain.isOn);
				}
			}

			// Handlers run before Hide, so they can still read the box; Hide destroys it only if
			// the manager tracks it.
			if (HandleResult != null)
			{
				HandleResult(Result.OK, mData);
			}

			// 按钮，点击后隐藏消息框
			MessageboxManager.Instance.Hide(this);
		}

		protected void HandleButtonCancelClicked()
		{
			if (HandleResult != null)
			{
				HandleResult(Result.Cancel, mData);
			}

			// 按钮，点击后隐藏消息框
			MessageboxManager.Instance.Hide(this);
		}
	}
}
