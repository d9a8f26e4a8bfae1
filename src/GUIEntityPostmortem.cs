/*
 * Runs the screen shown after the local player's death. Initialise clones the Postmortem prefab on
 * top of the GUI, labels and wires the spectate and exit buttons, and fades the screen in after a
 * delay. SetPlayer then fills in the player's name and, when the unit has a killer, builds a
 * KillerBox that renders the killer's avatar through a UnitBox. TransmitKiller hands that box off,
 * after which this screen no longer updates or destroys it.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace CS
{
	public class GUIEntityPostmortem
		: GUIEntity
	{
		/// <summary>
		/// Fills the prefab's Killer group with a title, nameplate, name and rendered avatar; Setup
		/// must precede SetKiller, and Update and Destroy only act once SetKiller has created the
		/// UnitBox.
		/// </summary>
		public class KillerBox
		{
			protected GameObject mGroup;
			protected Text mTitle;
			protected RawImage mAvatar;
			protected Image mNameplate;
			protected Text mName;
			protected UnitBox mUnitBox;

			public KillerBox()
			{
			}

			public void Setup( Transform parent )
			{
				// Re-activates the Killer group that Initialise hides, so it stays hidden when the
				// player has no killer.
				mGroup = parent.Find( "Killer" ).gameObject;
				mGroup.SetActive( true );

				mTitle = mGroup.transform.Find( "Title" ).GetComponent<Text>();
				mTitle.text = TextDataManager.Instance.GetData( 10278, true );

				mAvatar = mGroup.transform.Find( "Avatar" ).GetComponent<RawImage>();
				mNameplate = mGroup.transform.Find( "Nameplate" ).GetComponent<Image>();
				mName = mGroup.transform.Find( "Nameplate/Name" ).GetComponent<Text>();
			}

			public void Destroy()
			{
				if ( mUnitBox != null )
				{
					mUnitBox.Destroy();
				}
			}

			public void Update( float deltaTime )
			{
				if ( mUnitBox != null )
				{
					mUnitBox.Update( deltaTime );
				}
			}

			public RectTransform GetGroup()
			{
				return mGroup.transform as RectTransform;
			}

			public void SetKiller( Combatant killer )
			{
				if ( killer.GetNameplate() == (ushort)Nameplate.NP_NONE )
				{
					mNameplate.enabled = false;
				}
				else
				{
					mNameplate.enabled = true;
					mNameplate.sprite = AssetBundleManager.Instance.Retrieve( AssetBundleNames.GUI ).GetAsset<Sprite>( "CS_UI_Nameplate_" + ( int )killer.GetNameplate() );
				}

				mName.text = killer.GetName();

				mUnitBox = new UnitBox();
				// The avatar render is sized to the avatar rect, truncated to whole pixels, and
				// its texture is shown through the RawImage.
				mUnitBox.Setup( ( int )mAvatar.rectTransform.sizeDelta.x, ( int )mAvatar.rectTransform.sizeDelta.y, 2.0f );
				mUnitBox.Populate( killer.GetUnit() );
				mAvatar.texture = mUnitBox.GetTexture();
			}
		}

		protected GameObject mWindow;
		protected CanvasGroup mGroup;
		protected Text mName;
		protected KillerBox mKillerBox;
		protected Player mPlayer;

		public GUIEntityPostmortem()
		{
		}

		public override void Initialise()
		{
			mWindow = GameObject.Instantiate( AssetBundleManager.Instance.Retrieve( AssetBundleNames.GUI ).GetAsset<GameObject>( "Postmortem" ) );
			mWindow.transform.SetParent( GUISystem.Instance.GetGUIRoot().transform, false );
			// As last sibling the screen draws above the other GUI children.
			mWindow.transform.SetAsLastSibling();

			mGroup = mWindow.GetComponent<CanvasGroup>();

			mName = mWindow.transform.Find( "Name" ).GetComponent<Text>();
			// Hidden until SetPlayer finds a killer.
			mWindow.transform.Find( "Killer" ).gameObject.SetActive( false );

			Button buttonSpectate = mWindow.transform.Find( "ButtonSpectate" ).GetComponent<Button>();
			buttonSpectate.transform.Find( "Text" ).GetComponent<Text>().text = TextDataManager.Instance.GetData( 10276, true );
			buttonSpectate.gameObject.AddComponent<ButtonSoundHandler>();
			buttonSpectate.onClick.AddListener( HandleButtonSpectateClicked );

			Button buttonExit = mWindow.transform.Find( "ButtonExit" ).GetComponent<Button>();
			buttonExit.transform.Find( "Text" ).GetComponent<Text>().text = TextDataManager.Instance.GetData( 10026, true );
			buttonExit.gameObject.AddComponent<ButtonSoundHandler>();
			buttonExit.onClick.AddListener( HandleButtonExitClicked );

			{
				// Alpha starts at 0; the first 3-second tween sets no values and acts as a delay,
				// and its completion starts a 1.5-second linear fade from 0 to 1 written into the
				// canvas group alpha.
				mGroup.alpha = 0.0f;

				TweenRunner<EaseTween> runner = new TweenRunner<EaseTween>();
				runner.Init( mName );

				EaseTween tween = new EaseTween();
				tween.duration = 3.0f;
				tween.ease = Ease.Linear;
				tween.AddOnCompleteCallback( () =>
				{
					EaseTween tween2 = new EaseTween();
					tween2.duration = 1.5f;
					tween2.startValue = 0.0f;
					tween2.targetValue = 1.0f;
					tween2.ease = Ease.Linear;
					tween2.AddOnChangedCallback( ( float v ) =>
					{
						mGroup.alpha = v;
					} );
					runner.StartTween( tween2 );
				} );

				runner.StartTween( tween );
			}
		}

		public override void Destroy()
		{
			if ( mKillerBox != null )
			{
				mKillerBox.Destroy();
			}

			GameObject.Destroy( mWindow );
		}

		public override void Update( float deltaTime )
		{
			if ( mKillerBox != null )
			{
				mKillerBox.Update( deltaTime );
			}
		}

		/// <summary>
		/// Must run after Initialise, since it writes into mName and the cloned window.
		/// </summary>
		public void SetPlayer( Player player )
		{
			mPlayer = player;
			mName.text = mPlayer.GetBattleInfo().mName;

			Unit killer = mPlayer.GetUnit().GetKiller();
			if ( killer != null )
			{
				mKillerBox = new KillerBox();
				mKillerBox.Setup( mWindow.transform );
				mKillerBox.SetKiller( killer.GetCombatant() );
			}
		}
		/// <summary>
		/// Hands the killer box to the caller and clears the field, so this screen's Update and
		/// Destroy stop touching it; the caller then owns its Destroy.
		/// </summary>
		public KillerBox TransmitKiller()
		{
			KillerBox box = mKillerBox;
			mKillerBox = null;
			return box;
		}

		/// <summary>
		/// Passes the same player to the spectate screen before removing this one; if OpenEntity
		/// returns null, SetPlayer is skipped but this screen is still removed.
		/// </summary>
		protected void HandleButtonSpectateClicked()
		{
			GUIEntitySpectate spectate = GUISystem.Instance.OpenEntity<GUIEntitySpectate>();
			if ( spectate != null )
			{
				spectate.SetPlayer( mPlayer );
			}

			GUISystem.Instance.RemoveEntity<GUIEntityPostmortem>();
		}

		/// <summary>
		/// Does nothing if the current stage is not a StageBattle or has no LocalController.
		/// </summary>
		protected void HandleButtonExitClicked()
		{
			StageBattle stage = StageManager.Instance.GetCurrentStage() as StageBattle;
			if ( stage != null )
			{
				LocalController controller = stage.GetLocalController() as LocalController;
				if ( controller != null )
				{
					controller.LeaveBattle();
				}
			}
		}
	}
}
