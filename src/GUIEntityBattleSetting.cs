using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace CS
{
	/// <summary>
	/// The battle settings entity.
	/// 
	/// Let us set values for various things.
	/// </summary>
    public class GUIEntityBattleSetting : GUIEntity
    {

		/// <summary>
		/// The window.
		/// </summary>
        protected GameObject mWindow;

		/// <summary>
		/// The local.
		/// </summary>
		protected LocalController mLocal;

		/// <summary>
		/// The on sprite.
		/// </summary>
		protected Sprite mOnSprite;

		/// <summary>
		/// The off sprite.
		/// </summary>
		protected Sprite mOffSprite;

		/// <summary>
		/// The auto open door.
		/// </summary>
		static int sAutoOpenDoor = -1;

		/// <summary>
		/// The auto pick.
		/// </summary>
		static int sAutoPick = -1;

		/// <summary>
		/// The limit framerate.
		/// </summary>
		static int sLimitFramerate = -1;

		/// <summary>
		/// Gets a value indicating whether this <see cref="CS.GUIEntityBattleSetting"/> aim assist.
		/// </summary>
		/// <value><c>true</c> if aim assist; otherwise, <c>false</c>.</value>
		public static bool AimAssist
		{
			// Before InitParams runs the stored value is -1, so every getter reads false.
			get
			{
				return sAimAssist == 1;
			}
		}

        /// <summary>
        /// The aim assist.
        /// </summary>
        static int sAimAssist = -1;

		/// <summary>
		/// Gets or sets a value indicating whether this <see cref="CS.GUIEntityBattleSetting"/> auto open door.
		/// </summary>
		/// <value><c>true</c> if auto open door; otherwise, <c>false</c>.</value>
		public static bool AutoOpenDoor
		{
			get
			{
				return sAutoOpenDoor == 1;
			}

			set {
				// The setter only changes the static; it does not save to PlayerPrefs.
				sAutoOpenDoor = (value == false) ? 0 : 1;
			}
		}

		/// <summary>
		/// Gets a value indicating whether this <see cref="CS.GUIEntityBattleSetting"/> auto pick.
		/// </summary>
		/// <value><c>true</c> if auto pick; otherwise, <c>false</c>.</value>
		public static bool AutoPick
		{
			get
			{
				return sAutoPick == 1;
			}
		}

		/// <summary>
		/// Gets a value indicating whether this <see cref="CS.GUIEntityBattleSetting"/> limit framerate.
		/// </summary>
		/// <value><c>true</c> if limit framerate; otherwise, <c>false</c>.</value>
		public static bool LimitFramerate
		{
			get
			{
				return sLimitFramerate == 1;
			}
		}

		/// <summary>
		/// Inits the parameters.
		/// </summary>
		public static void InitParams()
		{
			// -1 means "never saved"; only then are the defaults used: aim assist, auto door and
			// auto pick on, framerate limit off.
			int invalid = -1;
			sAimAssist = PlayerPrefs.GetInt("AimAssist",invalid);
			sAutoOpenDoor = PlayerPrefs.GetInt("AutoOpenDoor",invalid);
			sAutoPick = PlayerPrefs.GetInt("AutoPick",invalid);
			sLimitFramerate = PlayerPrefs.GetInt("LimitFramerate",invalid);

			if (sAimAssist == invalid)
				sAimAssist = 1;
			if (sAutoOpenDoor == invalid)
				sAutoOpenDoor = 1;
			if (sAutoPick == invalid)
				sAutoPick = 1;
			if (sLimitFramerate == invalid)
				sLimitFramerate = 0;
		}

		/// <summary>
		/// Initialise this instance.
		/// </summary>
		public override void Initialise()
        {
            // get the prefabs for this window
			GameObject goWindow = AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("BattleSetting");
			// The settings window is the only screen here that is not brought to the front.
			mWindow = GameObject.Instantiate (goWindow);
			
			// locate our parent gameobject then attach the window to it
			mWindow.transform.SetParent(GUISystem.Instance.GetGUIRoot().gameObject.transform,false);

			// get the sprites to use for on and off
			mOnSprite = AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<Sprite>("CS_UI_Setting_On");
			mOffSprite = AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<Sprite>("CS_UI_Setting_Off");

			// get commands
			Button button = mWindow.transform.Find("BG/QuitGame").GetComponent<Button>();			
			button.onClick.AddListener(HandleButtonQuitGameClicked);
			button = mWindow.transform.Find("BG/Close").GetComponent<Button>();
			button.onClick.AddListener(HandleButtonCloseClicked);
			
			// aim assist
			button = mWindow.transform.Find("BG/AimAssist/On").GetComponent<Button>();
			button.onClick.AddListener(HandleButtonAimAssistOnClicked);
			button = mWindow.transform.Find("BG/AimAssist/Off").GetComponent<Button>();
			button.onClick.AddListener(HandleButtonAimAssistOffClicked);
			
			// auto open door
			button = mWindow.transform.Find("BG/AutoOpenDoor/On").GetComponent<Button>();
			button.onClick.AddListener(HandleButtonAutoOpenDoorOnClicked);
			button = mWindow.transform.Find("BG/AutoOpenDoor/Off").GetComponent<Button>();
			button.onClick.AddListener(HandleButtonAutoOpenDoorOffClicked);
			
			// auto pick
			button = mWindow.transform.Find("BG/AutoPick/On").GetComponent<Button>();
			button.onClick.AddListener(HandleButtonAutoPickOnClicked);
			button = mWindow.transform.Find("BG/AutoPick/Off").GetComponent<Button>();
			button.onClick.AddListener(HandleButtonAutoPickOffClicked);
			
			// limit framerate
			button = mWindow.transform.Find("BG/LimitFramerate/On").GetComponent<Button>();
			button.onClick.AddListener(HandleButtonLimitFramerateOnClicked);
			button = mWindow.transform.Find("BG/LimitFramerate/Off").GetComponent<Button>();
			button.onClick.AddListener(HandleButtonLimitFramerateOffClicked);

			// override defaults and set ui correctly
			ToggleAimAssist(sAimAssist);
			ToggleAutoOpenDoor(sAutoOpenDoor);
			ToggleAutoPick(sAutoPick);
			ToggleLimitFramerate(sLimitFramerate);
		}

		/// <summary>
		/// Sets the local.
		/// </summary>
		/// <param name="controller">Controller.</param>
		public void SetLocal(LocalController controller)
		{
			// The controller is stored for Refresh, which currently does nothing.
			mLocal = controller;
			Refresh();
		}

		/// <summary>
		/// Refresh all user interface.
		/// </summary>
		public void Refresh()
		{

		}
		
		/// <summary>
		/// Destroy this instance.
		/// </summary>
		public override void Destroy()
		{
	        UnityEngine.GameObject.Destroy(mWindow);
	    }
	    
	    /// <summary>
	    /// Update the specified deltaTime.
	    /// </summary>
	    /// <param name="deltaTime">Delta time.</param>
		public override void Update(float deltaTime)
		{

		}

		/// <summary>
		/// Handles the button close clicked.
		/// </summary>
		protected void HandleButtonCloseClicked()
		{
			// Removing the entity leads to Destroy, which frees the window.
			GUISystem.Instance.RemoveEntity<GUIEntityBattleSetting>();
		}

		/// <summary>
		/// Handles the button quit game clicked.
		/// </summary>
		protected void HandleButtonQuitGameClicked()
		{
			// The entity is removed first, so the panel closes even outside a battle stage.
			GUISystem.Instance.RemoveEntity<GUIEntityBattleSetting>();

			StageBattle stageBattle = StageManager.Instance.GetCurrentStage() as StageBattle;
			if(stageBattle != null)
			{
				// abandon battle
				ServerProxyManager.Instance.DisconnectWithBattleTcpServer();
				ServerProxyManager.Instance.DisconnectWithBattleUdpServer();
				StageManager.Instance.SetCurrentStage<StageHall>();
			}
		}

		/// <summary>
		/// Toggles the aim assist.
		/// </summary>
		/// <param name="on">If set to <c>true</c> on.</param>
		protected void ToggleAimAssist(int on)
		{
			// Values other than 1 show the off state but are saved unchanged.
			sAimAssist = on;

			// save
			PlayerPrefs.SetInt("AimAssist",sAimAssist);
			// Saved at once so the choice survives if the app is killed.
			PlayerPrefs.Save();
			
			// update user interface
			mWindow.transform.Find("BG/AimAssist/On").GetComponent<Image>().sprite = (on == 1 ? mOnSprite : mOffSprite);
			mWindow.transform.Find("BG/AimAssist/Off").GetComponent<Image>().sprite = (on == 1 ? mOffSprite : mOnSprite);
		}
		
		/// <summary>
		/// Toggles the auto open door.
		/// </summary>
		/// <param name="on">If set to <c>true</c> on.</param>
		protected void ToggleAutoOpenDoor(int on)
		{
			// The door screen is told to toggle before the stored value changes; it gets no on/off
			// value, so it must follow the button state itself.
			GUIEntityActionDoor entity = GUISystem.Instance.GetEntity<GUIEntityActionDoor>();
			if (entity != null && sAutoOpenDoor != on)
				entity.ToggleAutoOpenDoor();

			sAutoOpenDoor = on;

			// save
			PlayerPrefs.SetInt("AutoOpenDoor",sAutoOpenDoor);
			PlayerPrefs.Save();
			
			// update user interface
			mWindow.transform.Find("BG/AutoOpenDoor/On").GetComponent<Image>().sprite = (on == 1 ? mOnSprite : mOffSprite);
			mWindow.transform.Find("BG/AutoOpenDoor/Off").GetComponent<Image>().sprite = (on == 1 ? mOffSprite : mOnSprite);
		}
		
		/// <summary>
		/// Toggles the auto pick.
		/// </summary>
		/// <param name="on">If set to <c>true</c> on.</param>
		protected void ToggleAutoPick(int on)
		{
			sAutoPick = on;

			// save
			PlayerPrefs.SetInt("AutoPick",sAutoPick);
			PlayerPrefs.Save();
			
			// update user interface
			mWindow.transform.Find("BG/AutoPick/On").GetComponent<Image>().sprite = (on == 1 ? mOnSprite : mOffSprite);
			mWindow.transform.Find("BG/AutoPick/Off").GetComponent<Image>().sprite = (on == 1 ? mOffSprite : mOnSprite);
		}
		
		/// <summary>
		/// Toggles the limit framerate.
		/// </summary>
		/// <param name="on">If set to <c>true</c> on.</param>
		protected void ToggleLimitFramerate(int on)
		{
			sLimitFramerate = on;

			// Unlike the other toggles, this one is not guarded by its click handlers, so repeated
			// clicks save again each time.
			PlayerPrefs.SetInt("LimitFramerate",sLimitFramerate);
			PlayerPrefs.Save();

			// On caps at 30 frames per second; off sets 60, not unlimited.
			UnityEngine.Application.targetFrameRate = (on == 1) ? 30 : 60;

			// update user interface
			mWindow.transform.Find("BG/LimitFramerate/On").GetComponent<Image>().sprite = (on == 1 ? mOnSprite : mOffSprite);
			mWindow.transform.Find("BG/LimitFramerate/Off").GetComponent<Image>().sprite = (on == 1 ? mOffSprite : mOnSprite);
		}

		/// <summary>
		/// Handles the button aim assist on clicked.
		/// </summary>
		protected void HandleButtonAimAssistOnClicked()
		{
			// Guarded so a click on the current state does not save again or toggle the door
			// screen.
			if (sAimAssist != 1)
				ToggleAimAssist(1);
		}

		/// <summary>
		/// Handles the button aim assist off clicked.
		/// </summary>
		protected void HandleButtonAimAssistOffClicked()
		{
			if (sAimAssist != 0)
				ToggleAimAssist(0);
		}
		
		/// <summary>
		/// Handles the button auto open door on clicked.
		/// </summary>
		protected void HandleButtonAutoOpenDoorOnClicked()
		{
			if (sAutoOpenDoor != 1)
				ToggleAutoOpenDoor(1);
		}
		
		/// <summary>
		/// Handles the button auto open door off clicked.
		/// </summary>
		protected void HandleButtonAutoOpenDoorOffClicked()
		{
			if (sAutoOpenDoor != 0)
				ToggleAutoOpenDoor(0);
		}
		
		/// <summary>
		/// Handles the button auto pick on clicked.
		/// </summary>
		protected void HandleButtonAutoPickOnClicked()
		{
			if (sAutoPick != 1)
				ToggleAutoPick(1);
		}
		
		/// <summary>
		/// Handles the button auto pick off clicked.
		/// </summary>
		protected void HandleButtonAutoPickOffClicked()
		{
			if (sAutoPick != 0)
				ToggleAutoPick(0);
		}
		
		/// <summary>
		/// Handles the button limit framerate on clicked.
		/// </summary>
		protected void HandleButtonLimitFramerateOnClicked()
		{
			ToggleLimitFramerate(1);
		}
		
		/// <summary>
		/// Handles the button limit framerate off clicked.
		/// </summary>
		protected void HandleButtonLimitFramerateOffClicked()
		{
			ToggleLimitFramerate(0);
		}
    }
}
