/*
 * Shows a window comparing a badge's current ability with a new one, both described at the badge's
 * current rank. Initialise builds the window, wires the close, revert and apply buttons, and
 * starts a reward effect. SetData must follow to fill in the text. Close and Revert only remove
 * the entity. Apply sends a confirm request for the badge and closes without waiting for a reply.
 * The two static methods build and send the reforge packets.
 */
namespace CS
{
    using System;
	
    public class GUIEntityBadgeReforge : GUIEntity
    {
        protected UnityEngine.GameObject        mWindow             = null;
        protected UnityEngine.UI.Text           mName               = null;
        protected UnityEngine.UI.Image          mBorder             = null;
        protected UnityEngine.UI.Image          mIcon               = null;
        protected UnityEngine.UI.Text           mAbilityTitle		= null;
        protected UnityEngine.UI.Text           mAbilityDescription = null;
        protected UnityEngine.UI.Text           mNewAbilityTitle       = null;
        protected UnityEngine.UI.Text           mNewAbilityDescription = null;
        protected UnityEngine.UI.Button         mButtonRevert       = null;
        protected UnityEngine.UI.Button         mButtonApply        = null;

        protected Badge			mBadge				= null;
        protected BadgeAbilityData mAbility				= null;


        public GUIEntityBadgeReforge()
        {
        }

        public override void Initialise()
        {
            mWindow             = UnityEngine.Object.Instantiate(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<UnityEngine.GameObject>("BadgeReforge"));
            mWindow.transform.SetParent(GUISystem.Instance.GetGUIRoot().transform, false);

            // Title and button labels come from TextDataManager by fixed text ids.
            mWindow.transform.Find("Panel/Background/Title").GetComponent<UnityEngine.UI.Text>().text = TextDataManager.Instance.GetData(15244);

            UnityEngine.UI.Button go = mWindow.transform.Find("Panel/Background/ButtonClose").GetComponent<UnityEngine.UI.Button>();
            go.gameObject.AddComponent<ButtonSoundHandler>();
            go.onClick.AddListener(HandleButtonCloseClicked);

            // The "AbilityGroup" texts show the badge's current ability and the "AbilityGroup_New"
            // texts show the new one.
            UnityEngine.Transform group		= mWindow.transform.Find("Panel/BadgeGroup");
            mName               = group.Find("Name").GetComponent<UnityEngine.UI.Text>();
              
            UnityEngine.Transform group_ = group.Find("AbilityGroup/Ability");
            mAbilityTitle       = group_.Find("Title").GetComponent<UnityEngine.UI.Text>();
            mAbilityDescription = group_.Find("Ability").GetComponent<UnityEngine.UI.Text>();

            UnityEngine.Transform group_n		= group.Find("AbilityGroup_New/Ability");
            mNewAbilityTitle       = group_n.Find("Title").GetComponent<UnityEngine.UI.Text>();
            mNewAbilityDescription = group_n.Find("Ability").GetComponent<UnityEngine.UI.Text>();



            mButtonRevert		= mWindow.transform.Find("Panel/ButtonRevert").GetComponent<UnityEngine.UI.Button>();
            Utility.AssembleStandardButton(mButtonRevert, TextDataManager.Instance.GetData(15245));
            mButtonRevert.onClick.AddListener(HandleButtonRevertClicked);

            mButtonApply        = mWindow.transform.Find("Panel/ButtonApply").GetComponent<UnityEngine.UI.Button>();
            Utility.AssembleStandardButton(mButtonApply, TextDataManager.Instance.GetData(15246));
            mButtonApply.onClick.AddListener(HandleButtonApplyClicked);

            
			// 16 frames at 0.0625 s each play for 1.0 s in total. Playback starts at once, unlike
			// the hidden start in other popups.
			UnityEngine.Sprite[] sprites	= new UnityEngine.Sprite[16];
			for( int i = 0; i < sprites.Length; ++i )
                sprites[i] = AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<UnityEngine.Sprite>("CS_UI_RewardNotify_Effect_" + i);
			
			FrameAnimator effect			= mWindow.transform.Find("Panel").gameObject.AddComponent<FrameAnimator>();
			effect.Setup(sprites, 0.0625f, false);
			
			UnityEngine.RectTransform rect  = effect.GetAnimator().rectTransform;
			rect.sizeDelta					= new UnityEngine.Vector2( 1000.0f, 480.0f );
			effect.SetPlaying(true);
                      
        }

        public override void Destroy()
        {
            UnityEngine.Object.Destroy(mWindow);
        }

        public override void Update(float deltaTime)
        {
        }

        /// <summary>
        /// The ability argument is an id. It is resolved to BadgeAbilityData here and kept as the
        /// candidate shown in the "new" column.
        /// </summary>
        public void SetData(Badge badge, uint ability)
        {
            mBadge          = badge;
			mAbility		= BadgeAbilityDataManager.Instance.GetData(ability);
            Refresh();
        }

        protected void Refresh()
        {
            BadgeData data		= BadgeDataManager.Instance.GetData(mBadge.GetInstance().mStats.mKind);
            mName.text			= data.mName;
			
            // The current ability is read from the badge's own stats. Both descriptions use the
            // same mRank, so only the ability differs between the two columns.
            BadgeAbilityData abilityData	= BadgeAbilityDataManager.Instance.GetData(mBadge.GetInstance().mStats.mAbility);
            mAbilityTitle.text				= TextDataManager.Instance.GetData(15247);
            mAbilityDescription.text		= Utility.GetBadgeAbilityDescription(abilityData, mBadge.GetInstance().mStats.mRank);

			mNewAbilityTitle.text				= TextDataManager.Instance.GetData(15248);
			mNewAbilityDescription.text		= Utility.GetBadgeAbilityDescription(mAbility, mBadge.GetInstance().mStats.mRank);

        }

        protected void HandleButtonCloseClicked()
        {
            GUISystem.Instance.RemoveEntity<GUIEntityBadgeReforge>();
        }

        /// <summary>
        /// Revert sends nothing to the server; it closes the window just like the close button.
        /// </summary>
        protected void HandleButtonRevertClicked()
        {
            GUISystem.Instance.RemoveEntity<GUIEntityBadgeReforge>();
        }

        protected void HandleButtonApplyClicked()
        {
            // The request carries the badge instance id, not the ability. The window is removed
            // right after sending.
            RequestBadgeReforgeConfirm( mBadge.GetInstance().mID );
            GUISystem.Instance.RemoveEntity<GUIEntityBadgeReforge>();
        }

		public static void RequestBadgeReforge( uint badge )
		{
			// Packet layout is the message id as a ushort, then the badge id as a uint.
			// UpdateHeader runs only after both pushes, just before sending.
			NetPacket packet				= new NetPacket();
			packet.Push( (ushort)NetMessage.MSG_BADGE_REFORGE );
			packet.Push( badge );
			packet.UpdateHeader();
			ServerProxyManager.Instance.GetWorldServerProxy().Send( packet.Base );
		}

		public static void RequestBadgeReforgeConfirm( uint badge )
		{
			NetPacket packet				= new NetPacket();
			packet.Push( (ushort)NetMessage.MSG_BADGE_REFORGE_CONFIRM );
			packet.Push( badge );
			packet.UpdateHeader();
			ServerProxyManager.Instance.GetWorldServerProxy().Send( packet.Base );
		}
    }
}
