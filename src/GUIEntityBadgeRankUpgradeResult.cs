/*
 * Shows a modal popup that animates a badge's rank going up. Initialise builds the window from the
 * GUI bundle prefab, caches one background, star and glow image per rank slot, sets up a 13-frame
 * effect, and hides the title, background and stars; it also hides the profile and badge entities
 * until Destroy shows them again. SetData must come after Initialise because it writes to those
 * cached images. It shows the border for the old rank, lays out the stars, and pushes six states
 * onto mStateMachine, which Update advances each frame. A click anywhere on the window removes the
 * entity.
 */
namespace CS
{
	using System;
	using System.Collections;

	
	public class GUIEntityBadgeRankUpgradeResult : GUIEntity, GUIEntity.IModal, GUIEntity.IPopup
	{
        protected		UnityEngine.GameObject			mWindow				= null;
		protected		UnityEngine.CanvasGroup			mBackgroundCanvasGroup      = null;
        protected		UnityEngine.UI.Text				mTitle				= null;
		protected		UnityEngine.RectTransform		mIconGroup			= null;
		protected		UnityEngine.UI.Image			mBorder				= null;
		protected		UnityEngine.UI.Image			mIcon				= null;
		protected		UnityEngine.CanvasGroup			mRankCanvasGroup    = null;
		protected		UnityEngine.RectTransform		mRankGroup			= null;
		protected		UnityEngine.UI.Image[]			mRankBG				= null;
		protected		UnityEngine.UI.Image[]			mRank				= null;
		protected		UnityEngine.UI.Image[]			mRankEffect			= null;
		protected		FrameAnimator					mEffect				= null;

		/// <summary>
		/// The badge whose stats already hold the new rank; the states below read mStats.mRank from
		/// it again.
		/// </summary>
		protected		Badge							mBadge				= null;
		/// <summary>
		/// Rank before the upgrade, used for the first border sprite and for the stars that start
		/// out filled.
		/// </summary>
		protected		ushort							mBadgeSrcRank		= 0;

		
        protected		StateMachine					mStateMachine		= new StateMachine();


		public GUIEntityBadgeRankUpgradeResult()
		{
			
		}

		public override void Initialise()
		{
			// The window is parented with worldPositionStays false so it takes the GUI root's
			// layout and does not keep its prefab world position.
			mWindow							= UnityEngine.Object.Instantiate(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<UnityEngine.GameObject>("BadgeRankUpgradeResult"));
			mWindow.transform.SetParent(GUISystem.Instance.GetGUIRoot().transform, false);
			mWindow.AddComponent<PointerClickHandler>().handler.AddListener(HandleClicked);

			UnityEngine.Transform panel		= mWindow.transform.Find("Panel");
			mBackgroundCanvasGroup			= panel.Find("Background").GetComponent<UnityEngine.CanvasGroup>();
			mTitle							= panel.transform.Find("Title").GetComponent<UnityEngine.UI.Text>();
			mTitle.text						= TextDataManager.Instance.GetData(15297);
			mIconGroup						= panel.Find("IconGroup") as UnityEngine.RectTransform;
			mBorder							= mIconGroup.GetComponent<UnityEngine.UI.Image>();
			mIcon							= mBorder.transform.Find("Icon").GetComponent<UnityEngine.UI.Image>();

			mRankGroup						= panel.Find("RankGroup") as UnityEngine.RectTransform;
			mRankCanvasGroup				= mRankGroup.GetComponent<UnityEngine.CanvasGroup>();
			mRankBG							= new UnityEngine.UI.Image[ Defines.BADGE_MAX_RANKS ];
			mRank							= new UnityEngine.UI.Image[ mRankBG.Length ];
			mRankEffect						= new UnityEngine.UI.Image[ mRankBG.Length ];
			// Each slot i is expected to exist as "StarBG_i" under RankGroup, with "Star" and
			// "Effect" children; a missing child throws here.
			for( ushort i = 0; i < mRankBG.Length; i++ )
			{
				mRankBG[i]					= mRankGroup.Find("StarBG_" + i).GetComponent<UnityEngine.UI.Image>();
				mRank[i]					= mRankBG[i].transform.Find( "Star" ).GetComponent<UnityEngine.UI.Image>();
				mRankEffect[i]				= mRankBG[i].transform.Find( "Effect" ).GetComponent<UnityEngine.UI.Image>();
			}

			// Frames are named with suffixes 0 to 12; at 0.077 s each the effect lasts about 1.0 s
			// (13 × 0.077).
			UnityEngine.Sprite[] sprites	= new UnityEngine.Sprite[13];
			for( int i = 0; i < sprites.Length; ++i )
				sprites[i]								= AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<UnityEngine.Sprite>( "CS_UI_Badge_Effect_Upgrade_" + i );
			
			mEffect							= panel.gameObject.AddComponent<FrameAnimator>();
			mEffect.Setup(sprites, 0.077f, false);

			UnityEngine.RectTransform rect = mEffect.GetAnimator().rectTransform;
			rect.sizeDelta					= new UnityEngine.Vector2( 1600.0f, 900.0f );

			// Everything that StatePlayUpgrade and StatePopTitle reveal starts hidden or at zero
			// alpha, so nothing shows before the states run.
			mTitle.enabled					= false;
			mBackgroundCanvasGroup.alpha	= 0.0f;
			mRankCanvasGroup.alpha			= 0.0f;
			mEffect.SetPlaying(false);

			ShowEntitiesReferenced(false);
		}

		public override void Destroy()
		{
			UnityEngine.Object.Destroy(mWindow);
			ShowEntitiesReferenced(true);
		}
		
		public override void Update(float deltaTime)
		{
			mStateMachine.Update();
		}

		public void SetData( Badge badge, ushort srcRank )
		{
			mBadge							= badge;
			mBadgeSrcRank					= srcRank;

			BadgeData data					= BadgeDataManager.Instance.GetData(mBadge.GetInstance().mStats.mKind);
			mBorder.sprite					= AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<UnityEngine.Sprite>( Utility.GetBadgeBorder(data, mBadgeSrcRank) );
			mIcon.sprite					= AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<UnityEngine.Sprite>( data.mIcon );
			int numRank						= 0;
			// Slots at or beyond data.mMaxRank are hidden, and only slots below the old rank show
			// a filled star; numRank counts the visible slots for centering.
			for( ushort i = 0; i < mRankBG.Length; i++ )
			{
				mRankBG[i].enabled			= i < data.mMaxRank;
				mRank[i].enabled			= i < mBadgeSrcRank;
				mRankEffect[i].enabled		= false;

				if( mRankBG[i].enabled )
					++numRank;
			}

			// Centers the visible slots at 65 units apart: with 5 slots xPos starts at -(4 × 65 ×
			// 0.5) = -130, giving -130, -65, 0, 65, 130; with 0 or 1 slot it starts at 0.
			float xPos						= -Math.Max( 0, numRank - 1 ) * 65.0f * 0.5f;
			for( ushort i = 0; i < mRankBG.Length; i++ )
			{
				if( mRankBG[i].enabled )
				{
					mRankBG[i].rectTransform.anchoredPosition	= new UnityEngine.Vector2( xPos, mRankBG[i].rectTransform.anchoredPosition.y );
					xPos										+= 65.0f;
				}
			}

			
			mStateMachine.PushState( StatePlayEffect() );
			mStateMachine.PushState( UtilityStates.Delay( 0.55f ) );
			mStateMachine.PushState( StateTweenIcon() );
			mStateMachine.PushState( StatePopTitle() );
			mStateMachine.PushState( UtilityStates.Delay( 0.45f ) );
			mStateMachine.PushState( StatePlayUpgrade() );
		}

		protected IEnumerable	StatePlayEffect()
		{
			mEffect.SetPlaying(true);
			yield return StateMachine.InnerState.OnExit;
		}

		protected IEnumerable	StateTweenIcon()
		{
			BadgeData data					= BadgeDataManager.Instance.GetData(mBadge.GetInstance().mStats.mKind);
			// Switches the border to the one for the current, already raised rank, so the border
			// changes as the icon pops.
			mBorder.sprite					= AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<UnityEngine.Sprite>( Utility.GetBadgeBorder(data, mBadge.GetInstance().mStats.mRank) );

			TweenRunner<EaseTween> runner	= new TweenRunner<EaseTween>();
			runner.Init( mTitle );

			// The icon grows linearly from 1 to 2.3 in 0.1 s, then its completion callback starts
			// a 1.2 s elastic ease back to 1 on the same runner.
			EaseTween tween					= new EaseTween();
			tween.duration					= 0.1f;
			tween.startValue				= 1.0f;
			tween.targetValue				= 2.30f;
			tween.ease						= Ease.Linear;
			tween.AddOnChangedCallback( delegate(float v)
			                           {
					mIconGroup.localScale = new UnityEngine.Vector3( v, v, v );
			} );
			tween.AddOnCompleteCallback( delegate()
			                            {
					EaseTween e1					= new EaseTween();
					e1.duration						= 1.2f;
					e1.startValue					= 2.30f;
					e1.targetValue					= 1.00f;
					e1.ease							= Ease.EaseOutElastic;
					e1.AddOnChangedCallback( delegate(float v)
					                        {
							mIconGroup.localScale = new UnityEngine.Vector3( v, v, v );
					} );

					runner.StartTween( e1 );
			} );

			runner.StartTween( tween );

			// The tweens keep running on their runner; the state yields OnExit as soon as they are
			// started.
			yield return StateMachine.InnerState.OnExit;
		}

		protected IEnumerable	StatePopTitle()
		{
			TweenRunner<EaseTween> runner	= new TweenRunner<EaseTween>();
			runner.Init( mTitle );

			// This 0.2 s tween has no change callback, so it only delays; afterwards the title is
			// enabled, scaled 0 to 2.5 in 0.1 s, then back to 1 in 0.35 s.
			EaseTween tween					= new EaseTween();
			tween.duration					= 0.20f;
			tween.ease						= Ease.Linear;
			tween.AddOnCompleteCallback( delegate() {
					mTitle.enabled					= true;
					
					EaseTween t1					= new EaseTween();
					t1.duration						= 0.1f;
					t1.startValue					= 0.0f;
					t1.targetValue					= 2.5f;
					t1.ease							= Ease.Linear;
					t1.AddOnChangedCallback( delegate(float v) {
							mTitle.rectTransform.localScale = new UnityEngine.Vector3( v, v, v );
					} );
					t1.AddOnCompleteCallback( delegate() {
							EaseTween t2					= new EaseTween();
							t2.duration						= 0.35f;
							t2.startValue					= 2.5f;
							t2.targetValue					= 1.0f;
							t2.ease							= Ease.Linear;
							t2.AddOnChangedCallback( delegate(float v) {
									mTitle.rectTransform.localScale = new UnityEngine.Vector3( v, v, v );
							} );

							
							runner.StartTween( t2 );
					} );

					runner.StartTween( t1 );
			});
			runner.StartTween( tween );

			yield return StateMachine.InnerState.OnExit;
		}

		protected IEnumerable	StatePlayUpgrade()
		{
			// Index of the star just earned: rank 3 gives slot 2. Math.Max keeps rank 0 at slot 0.
			// The index must be below Defines.BADGE_MAX_RANKS for the array lookups below.
			ushort star						= (ushort)Math.Max( 0, mBadge.GetInstance().mStats.mRank - 1 );

			{
				TweenRunner<EaseTween> runner = new TweenRunner<EaseTween>();
				runner.Init( mTitle );
				// Fades the background and the star row in together from 0 to 1 over 0.2 s.
				EaseTween tween = new EaseTween();
				tween.duration				= 0.2f;
				tween.startValue			= 0.0f;
				tween.targetValue			= 1.0f;
				tween.ease					= Ease.Linear;
				tween.AddOnChangedCallback( delegate(float v) {
						mBackgroundCanvasGroup.alpha = v;
						mRankCanvasGroup.alpha = v;
				} );
				runner.StartTween( tween );
			}
			// Yields a nested 0.3 s delay state before the glow starts.
			yield return UtilityStates.Delay( 0.3f );

			mRankEffect[star].enabled		= true;
			{
				TweenRunner<EaseTween> runner	= new TweenRunner<EaseTween>();
				runner.Init( mRankEffect[star] );
				// The glow fades in over 0.3 s. On completion the filled star is switched on under
				// it, and the glow fades out over 0.3 s.
				EaseTween tween					= new EaseTween();
				tween.duration					= 0.3f;
				tween.startValue				= 0.0f;
				tween.targetValue				= 1.0f;
				tween.ease						= Ease.Linear;
				tween.AddOnChangedCallback( delegate(float v) {
						mRankEffect[star].color = new UnityEngine.Color( 1.0f, 1.0f, 1.0f, v );
				} );
				tween.AddOnCompleteCallback( delegate()
				                            {
						mRank[star].enabled				= true;

						EaseTween t1 = new EaseTween();
						t1.duration						= 0.3f;
						t1.startValue					= 1.0f;
						t1.targetValue					= 0.0f;
						t1.ease							= Ease.Linear;
						t1.AddOnChangedCallback( delegate(float v) {
								mRankEffect[star].color = new UnityEngine.Color( 1.0f, 1.0f, 1.0f, v );
						} );

						runner.StartTween( t1 );
				} );
				runner.StartTween( tween );
			}

			yield return StateMachine.InnerState.OnExit;
		}

		/// <summary>
		/// Both lookups are null-checked because either entity may not be open. Initialise passes
		/// false and Destroy passes true.
		/// </summary>
		protected void ShowEntitiesReferenced( bool show )
		{
			GUIEntityProfile entity			= GUISystem.Instance.GetEntity<GUIEntityProfile>();
			if( entity != null )
				entity.SetVisible(show);
			
			GUIEntityBadge badge			= GUISystem.Instance.GetEntity<GUIEntityBadge>();
			if( badge != null )
				badge.SetVisible(show);
		}

		
		protected void HandleClicked( UnityEngine.EventSystems.PointerEventData eventData )
		{
			GUISystem.Instance.RemoveEntity<GUIEntityBadgeRankUpgradeResult>();
		}
	}
}
