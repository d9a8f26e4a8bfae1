/*
 * Default login screen built from the LoginDefault prefab. Its only active control is a login
 * button that hands the login to QuickSDK, and the account input field is set up but then hidden.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using quicksdk;
 
namespace CS
{
	/// <summary>
	/// 默认登录界面
	/// </summary>
	public class GUIEntityLoginDefault : GUIEntityLogin
	{
		protected GameObject mWindow;
		protected InputField mEditor;

		protected Button mButtonLogin;

		public GUIEntityLoginDefault()
			: base()
		{
		}

		public override void Initialise()
		{
			mWindow = GameObject.Instantiate(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("LoginDefault"));
			mWindow.transform.SetParent(GUISystem.Instance.GetGUIRoot().transform, false);

			mWindow.transform.SetAsFirstSibling();

			// 账号输入框
			mEditor = mWindow.transform.Find("Panel/InputField").GetComponent<InputField>();
			// Input is capped at MAX_ACCOUNT_WSTR characters, and the placeholder and button
			// captions come from text data.
			mEditor.characterLimit = Defines.MAX_ACCOUNT_WSTR;

			// 账号输入框提示
			Text text = mEditor.transform.Find("Placeholder").GetComponent<Text>();
			text.text = TextDataManager.Instance.GetData(10087u, true);

			//手动输入登录
			mButtonLogin = mWindow.transform.Find("Panel/ButtonLogin").GetComponent<Button>();

			Utility.AssembleStandardButton(mButtonLogin, TextDataManager.Instance.GetData(10088u, true));

			mButtonLogin.onClick.AddListener(HandleButtonLoginClicked);

			// Hiding the input field leaves the button as the only way to log in; the login result
			// is not handled in this class.
			mWindow.transform.Find("Panel/InputField").gameObject.SetActive(false);
		}

		public override void Destroy()
		{
			GameObject.Destroy(mWindow);
		}

		protected void HandleButtonLoginClicked()
		{ 
			quicksdk.QuickSDK.getInstance().login();
		}
	}
}
