using UnityEngine;
using UnityEngine.UI;

namespace CS
{
    /// <summary>
    /// The local players battle score entity.
    /// Shown when in a battle.
    /// </summary>
    public class GUIEntityBattleScore : GUIEntity
    {
        /// <summary>
        /// The join information.
        /// </summary>
		protected Item mJoin;
        
        /// <summary>
        /// The alive information.
        /// </summary>
        protected Item mAlive;
        
        /// <summary>
        /// The kill count.
        /// </summary>
		protected Item mKill;
        
        /// <summary>
        /// The battle we are attached to.
        /// </summary>
        protected Battle mBattle;
        
        /// <summary>
        /// The corresponding local player.
        /// </summary>
        protected LocalController mLocal;

        /// <summary>
        /// Initialise this instance.
        /// </summary>
        public override void Initialise()
        {
            // setup sub instances
			mJoin = new Item();
			// Each item instantiates its own copy of the "BattleScore" prefab under the GUI root.
			mJoin.Setup ();
			mJoin.SetTitle(TextDataManager.Instance.GetData(15021,true));
			// All three start hidden; callers show them with the SetXVisible methods.
			mJoin.SetVisible (false);
			
            // setup sub instances
            mAlive = new Item();
            mAlive.Setup ();
			mAlive.SetTitle(TextDataManager.Instance.GetData(10022,true));
            mAlive.SetVisible (false);
            
            // setup sub instances
            mKill = new Item();
            mKill.Setup ();
			mKill.SetTitle(TextDataManager.Instance.GetData(10021,true));
            mKill.SetVisible (false);

            // move ourselves to the front as we are quite important
            BringToFront();
        }

		/// <summary>
		/// Destroy this instance.
		/// </summary>
		public override void Destroy()
		{
			// Each item owns its own window, so each must be destroyed separately.
			mJoin.Destroy ();
			mAlive.Destroy ();
			mKill.Destroy ();
        }

		/// <summary>
		/// Update the specified deltaTime.
		/// </summary>
		/// <param name="deltaTime">Delta time.</param>
		public override void Update(float deltaTime)
		{

		}

		/// <summary>
		/// Setup a specified battle and controller.
		/// </summary>
		/// <param name="battle">Battle.</param>
		/// <param name="controller">Controller.</param>
		public void Setup(Battle battle,LocalController controller)
		{
			mBattle = battle;
			mLocal = controller;
			// Refresh reads the battle through the controller, so Setup must run before any
			// Refresh.
			Refresh ();
		}

		/// <summary>
		/// Brings everything to front.
		/// </summary>
		public void BringToFront()
		{
			// Order matters: the kill item ends up topmost.
			mJoin.BringToFront ();
			mAlive.BringToFront ();
			mKill.BringToFront ();
		}

		/// <summary>
		/// Sets the join visible.
		/// </summary>
		/// <param name="visible">If set to <c>true</c> visible.</param>
		public void SetJoinVisible(bool visible)
		{
			mJoin.SetVisible (visible);
			// Join and alive visibility change the layout, so the row is laid out again; kill is
			// last in the row and needs no relayout.
			Refresh ();
		}

		/// <summary>
		/// Sets the alive visible.
		/// </summary>
		/// <param name="visible">If set to <c>true</c> visible.</param>
		public void SetAliveVisible(bool visible)
		{
			mAlive.SetVisible (visible);
			Refresh ();
		}
		
		/// <summary>
		/// Sets the kill visible.
		/// </summary>
		/// <param name="visible">If set to <c>true</c> visible.</param>
		public void SetKillVisible(bool visible)
		{
			mKill.SetVisible (visible);
		}

		/// <summary>
		/// Flashs the kill.
		/// </summary>
		public void FlashKill ()
		{
			mKill.Flash ();
		}
		
		/// <summary>
		/// Refresh Layout.
		/// </summary>
		public void Refresh()
		{
			// The join item's own position is the row's anchor; items are placed leftwards from
			// it.
			float x = mJoin.GetLocation ().x;
			float y = mJoin.GetLocation ().y;
			
			// join
			mJoin.SetScore(mLocal.GetBattle().GetNumLoadedCombatants().ToString());
			mJoin.AdjustSize ();
			// Hidden items take no space. Each visible one shifts x left by its width plus a 25
			// unit gap, e.g. a 90 wide join item moves the next item to x - 115.
			if (mJoin.IsVisible())
				x -= mJoin.GetSize().x + 25.0f;
			
			// setup widths
			mAlive.SetScore(mLocal.GetBattle().GetNumSurvivors().ToString());
			mAlive.AdjustSize ();
			mAlive.SetLocation (new Vector2(x,y));
			// Visibility is read from the alpha, so a kill item mid-flash still counts.
			if (mAlive.IsVisible())
				x -= mAlive.GetSize().x + 25.0f;
			
			// setup widths
			mKill.SetScore(mLocal.GetBattle().GetLocalPlayer().GetBattleScore().mKills.ToString());
			mKill.AdjustSize ();
			mKill.SetLocation (new Vector2(x,y));
		}
		
		/// <summary>
		/// The data the drives individual widgets.
		/// </summary>
		public class Item
		{
			/// <summary>
			/// The window.
			/// </summary>
			protected GameObject mWindow;
			
			/// <summary>
			/// The group.
			/// </summary>
			protected CanvasGroup mGroup;
			
			/// <summary>
			/// The title background.
			/// </summary>
			protected Image mTitleBG;
			
			/// <summary>
			/// The title.
			/// </summary>
			protected Text mTitle;
			
			/// <summary>
			/// The score background.
			/// </summary>
			protected Image mScoreBG;
			
			/// <summary>
			/// The score.
			/// </summary>
			protected Text mScore;
			
			/// <summary>
			/// The tween runner.
			/// </summary>
			private TweenRunner<EaseTween> mTween;

			/// <summary>
			/// Setup this instance.
			/// </summary>
			public void Setup()
			{
				// get the prefabs for this window
				GameObject goWindow = AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("BattleScore");
				// Each item clones the shared prefab; the clone is owned here and freed in
				// Destroy.
				mWindow = GameObject.Instantiate (goWindow);
				
				// locate our parent gameobject then attach the window to it
				mWindow.transform.SetParent(GUISystem.Instance.GetGUIRoot().gameObject.transform,false);
				
				// get the user interface elements
				mGroup = mWindow.GetComponent<CanvasGroup>();
				mTitleBG = mWindow.transform.Find("TitleBG").GetComponent<Image> ();
				mTitle = mTitleBG.transform.Find("Title").GetComponent<Text> ();
				mScoreBG = mWindow.transform.Find("ScoreBG").GetComponent<Image> ();
				mScore = mScoreBG.transform.Find("Score").GetComponent<Text> ();

				// setup the tween
				mTween = new TweenRunner<EaseTween>();
				// The runner is bound to the score text.
				mTween.Init (mScore);
			}
			
			/// <summary>
			/// Destroy this instance.
			/// </summary>
			public void Destroy()
			{
		        UnityEngine.GameObject.Destroy(mWindow);
		    }
		    
		    /// <summary>
		    /// Brings to front.
		    /// </summary>
			public void BringToFront()
			{
				mWindow.transform.SetAsLastSibling();
			}
			
			/// <summary>
			/// Sets the title.
			/// </summary>
			public void SetTitle(string title)
			{
				mTitle.text = title;
			}
			
			/// <summary>
			/// Sets the score.
			/// </summary>
			public void SetScore(string score)
			{
				mScore.text = score;
			}
			
			/// <summary>
			/// Gets the size.
			/// </summary>
			public Vector2 GetSize()
			{
				return (mWindow.transform as RectTransform).sizeDelta;
			}
			
			/// <summary>
			/// Adjusts the size.
			/// </summary>
			public void AdjustSize()
			{
				// determine how wide our text needs to be
				float titleWidth = mTitle.preferredWidth + 6.0f;
				// Backgrounds pad the text by 6 units in width and 10 in height.
				float titleHeight = mTitle.preferredHeight + 10.0f;
				mTitleBG.rectTransform.sizeDelta = new Vector2(titleWidth,titleHeight);
				
				// determine how wide our text needs to be
				float scoreWidth = mScore.preferredWidth + 6.0f;
				float scoreHeight = mScore.preferredHeight + 10.0f;
				mScoreBG.rectTransform.sizeDelta = new Vector2(scoreWidth,scoreHeight);
				// Score background is placed left of the title by the title's width, so the title
				// must be sized first.
				mScoreBG.rectTransform.anchoredPosition = new Vector2((0.0f - mTitleBG.rectTransform.sizeDelta.x),mScoreBG.rectTransform.anchoredPosition.y);
				
				// size the window to hold both backgrounds
				(mWindow.transform as RectTransform).sizeDelta = new Vector2(mTitleBG.rectTransform.sizeDelta.x + mScoreBG.rectTransform.sizeDelta.x,Mathf.Max(mTitleBG.rectTransform.sizeDelta.y,mScoreBG.rectTransform.sizeDelta.y));
			}
			
			/// <summary>
			/// Gets the location.
			/// </summary>
			public Vector2 GetLocation()
			{
				return (mWindow.transform as RectTransform).anchoredPosition;
			}

			/// <summary>
			/// Sets the location.
			/// </summary>
			public void SetLocation(Vector2 location)
			{
				(mWindow.transform as RectTransform).anchoredPosition = location;
			}

			/// <summary>
			/// Determines whether this instance is visible.
			/// </summary>
			public bool IsVisible()
			{
				// An alpha near zero counts as hidden, including a fade that has nearly finished.
				return !Mathf.Approximately(mGroup.alpha,0.0f);
			}
			
			/// <summary>
			/// Toggles the visible with no tween.
			/// </summary>
			/// <param name="visible">If set to <c>true</c> visible.</param>
			public void SetVisible(bool visible)
			{
				// Stops any running flash, which would otherwise override the alpha set here.
				mTween.StopTween ();
				
				if (visible)
					mGroup.alpha = 1.0f;
				else
					mGroup.alpha = 0.0f;
			}
			
			/// <summary>
			/// Shows and hides the widget.
			/// </summary>
			public void Flash()
			{
				// Fade in time scales with remaining alpha: from 0.5 it takes 0.05 seconds, and
				// from fully visible zero.
				EaseTween tween = new EaseTween { duration = 0.1f * Mathf.Max(0.0f,(1.0f - mGroup.alpha)), startValue = mGroup.alpha, targetValue = 1.0f, ease = Ease.Linear };
				tween.AddOnChangedCallback((float a) => { mGroup.alpha = a; });
				tween.AddOnCompleteCallback(() => { 
					// Holds fully visible for five seconds, then fades out over 0.2 seconds;
					// calling Flash again restarts this chain from the current alpha.
					EaseTween t = new EaseTween { duration = 5.0f, ease = Ease.Linear };
					t.AddOnCompleteCallback(
						() => { 
						EaseTween r = new EaseTween { duration = 0.2f, startValue = 1.0f, targetValue = 0.0f, ease = Ease.Linear };
						r.AddOnChangedCallback((float a)=>{ mGroup.alpha = a; });
						mTween.StartTween(r);
					});
					mTween.StartTween(t); });
				mTween.StartTween(tween);
			}
		}
    }
}
