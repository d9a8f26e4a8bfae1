/*
 * Shows a modal popup that animates a badge's level-up. An effect plays, the icon and title pop
 * in, and then the experience bar fills level by level, from the old level and experience up to
 * the badge's current stats. Initialise builds the window from the GUI asset bundle, starts it
 * hidden and hides the profile and badge screens, which Destroy shows again. SetData must follow
 * Initialise: it sets sprites on widgets that Initialise looked up and pushes the animation states
 * onto a state machine, which Update advances. A click anywhere on the window removes the entity.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;


namespace CS
{

// Class definition ////////////////////////////////////////////////////////////////////////////////
public class GUIEntityBadgeLevelUpgradeResult : GUIEntity, GUIEntity.IModal, GUIEntity.IPopup
{
    protected GameObject            mWindow;
    protected CanvasGroup           mBackgroundCanvasGroup;

    protected Text                  mTitle;
    protected RectTransform         mIconGroup;
    protected Image                 mBorder;
    protected Image                 mIcon;

    protected CanvasGroup           mExperienceCanvasGroup;
    protected Text                  mCurrenctLevel;
    protected Text                  mExperience;
    protected Text                  mExperienceOverflow;
    protected Image                 mExperienceBar;
    /// <summary>
    /// Full width of the fill bar, read once from the layout; the fill is drawn as this width times
    /// a fraction in 0..1.
    /// </summary>
    protected float                 mExperienceBarWidth;

    protected FrameAnimator         mEffect;

    protected Badge                 mBadge;
    /// <summary>
    /// Level and experience before the upgrade; the bar animation starts from these and runs to the
    /// badge's current stats.
    /// </summary>
    protected ushort                mBadgeSrcLevel;
    protected long                  mBadgeSrcExperience;

    /// <summary>
    /// Drives the animation sequence that SetData pushes; it only advances when Update is called.
    /// </summary>
    protected StateMachine          mStateMachine = new StateMachine();


// Public functions ////////////////////////////////////////////////////////////////////////////////
public override void Initialise()
{
    // The window is parented with worldPositionStays false, so it keeps the prefab's local layout
    // under the GUI root.
    mWindow = GameObject.Instantiate(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("BadgeLevelUpgradeResult")) as GameObject;
    mWindow.transform.SetParent(GUISystem.Instance.GetGUIRoot().transform, false);
    // The listener sits on the whole window, so a click anywhere closes the popup.
    mWindow.AddComponent<PointerClickHandler>().handler.AddListener(HandleClicked);

    Transform panel = mWindow.transform.Find("Panel");
    mBackgroundCanvasGroup = panel.Find("Background").GetComponent<CanvasGroup>();

    mTitle = panel.Find("Title").GetComponent<Text>();
    mTitle.text = TextDataManager.Instance.GetData(15296);

    mIconGroup = panel.Find("IconGroup") as RectTransform;
    mBorder = mIconGroup.GetComponent<Image>();
    mIcon = mBorder.transform.Find("Icon").GetComponent<Image>();

    Transform experiencGroup = panel.Find("ExperienceGroup");
    mExperienceCanvasGroup = experiencGroup.GetComponent<CanvasGroup>();
    mCurrenctLevel = experiencGroup.Find("Level").GetComponent<Text>();
    mExperience = experiencGroup.Find("Experience").GetComponent<Text>();
    mExperienceOverflow = experiencGroup.Find("Overflow").GetComponent<Text>();
    mExperienceOverflow.text = TextDataManager.Instance.GetData(15239);
    Transform experienceBarGroup = experiencGroup.Find("ExperienceBarGroup");
    mExperienceBar = experienceBarGroup.Find("Bar").GetComponent<Image>();
    // Read before anything resizes the bar, so later fills always scale against the full width.
    mExperienceBarWidth = mExperienceBar.rectTransform.sizeDelta.x;

    // Loads the 13 effect frames by numeric suffix, 0 to 12.
    Sprite[] effects = new Sprite[13];
    for (int index = 0; index < effects.Length; ++index)
    {
        effects[index] = AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<Sprite>("CS_UI_Badge_Effect_Upgrade_" + index.ToString());
    }
    mEffect = panel.gameObject.AddComponent<FrameAnimator>();
    // At 0.077 s per frame, the 13 frames last about one second.
    mEffect.Setup(effects, 0.077f, false);
    mEffect.GetAnimator().rectTransform.sizeDelta = new Vector2(1600.0f, 900.0f);

    // Everything starts hidden or stopped; the states pushed in SetData reveal the title, fade in
    // the groups and start the effect.
    mTitle.enabled = false;
        mBackgroundCanvasGroup.alpha = 0.0f;
        mExperienceCanvasGroup.alpha = 0.0f;
    mEffect.SetPlaying(false);

    // Hides the profile and badge screens while the popup is open; Destroy passes true to show
    // them again.
    ShowEntitiesReferenced(false);
}
//----------------------------------------------------------------------------------------------------
public override void Destroy()
{
    GameObject.Destroy(mWindow);

    ShowEntitiesReferenced(true);
}
//----------------------------------------------------------------------------------------------------
public override void Update(float deltaTime)
{
    mStateMachine.Update();    
}
//----------------------------------------------------------------------------------------------------
public void SetData(Badge badge, ushort srcLevel, long srcExperience)
{
    mBadge = badge;
    mBadgeSrcLevel = srcLevel;
    mBadgeSrcExperience = srcExperience;

    // The border depends on the badge kind and its current rank; the icon depends on the kind
    // alone.
    BadgeData badgeData = BadgeDataManager.Instance.GetData(mBadge.GetInstance().mStats.mKind);
    mBorder.sprite = AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<Sprite>(Utility.GetBadgeBorder(badgeData, mBadge.GetInstance().mStats.mRank));
    mIcon.sprite = AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<Sprite>(badgeData.mIcon);

    // Five states are pushed: the effect, a 0.55 s delay, the icon pop, the title pop and the
    // experience fill. The order they run in is decided by StateMachine.
    mStateMachine.PushState(StatePlayEffect());
    mStateMachine.PushState(UtilityStates.Delay(0.55f));
    mStateMachine.PushState(StateTweenIcon());
    mStateMachine.PushState(StatePopTitle());
    mStateMachine.PushState(StatePlayUpgrade());
}


// Protected functions /////////////////////////////////////////////////////////////////////////////
protected IEnumerable StatePlayEffect()
{
    mEffect.SetPlaying(true);

    // The state exits right after starting the effect; the frames keep playing on the
    // FrameAnimator component.
    yield return StateMachine.InnerState.OnExit;
}
//----------------------------------------------------------------------------------------------------
protected IEnumerable StateTweenIcon()
{
    var tweenRunner = new TweenRunner<EaseTween>();
    tweenRunner.Init(mTitle);
    {
        // Scales the icon from 1 to 2.3 in 0.1 s. On completion, an elastic tween brings it back
        // to 1 over 1.2 s. The state exits at once, while the tweens keep running in the runner.
        EaseTween tween = new EaseTween { duration = 0.1f, startValue = 1.0f, targetValue = 2.3f, ease = Ease.Linear };
        tween.AddOnChangedCallback((float val) => { mIconGroup.localScale = new Vector3(val, val, val); });
        tween.AddOnCompleteCallback(() => 
        {
            EaseTween tween1 = new EaseTween { duration = 1.2f, startValue = 2.3f, targetValue = 1.0f, ease = Ease.EaseOutElastic };
            tween1.AddOnChangedCallback((float val) => { mIconGroup.localScale = new Vector3(val, val, val); });
            tweenRunner.StartTween(tween1);
        });
        tweenRunner.StartTween(tween);
    }

    yield return StateMachine.InnerState.OnExit;
}
//----------------------------------------------------------------------------------------------------
protected IEnumerable StatePopTitle()
{
    var tweenRunner = new TweenRunner<EaseTween>();
    tweenRunner.Init(mTitle);
    {
        // No start or target values are set, so this tween serves only as a 0.2 s wait before its
        // completion callback.
        EaseTween tween = new EaseTween { duration = 0.2f, ease = Ease.Linear };
        tween.AddOnCompleteCallback(() =>
            {
        // The title appears only after the wait, scaling from 0 to 2.5 in 0.1 s and then settling
        // from 2.5 to 1 in 0.35 s.
        mTitle.enabled = true;

                EaseTween tween1 = new EaseTween { duration = 0.1f, startValue = 0.0f, targetValue = 2.5f, ease = Ease.Linear };
                tween1.AddOnChangedCallback((float val) => { mTitle.rectTransform.localScale = new Vector3(val, val, val); });
                tween1.AddOnCompleteCallback(() =>
                    {
                        EaseTween tween2 = new EaseTween { duration = 0.35f, startValue = 2.5f, targetValue = 1.0f, ease = Ease.Linear };
                        tween2.AddOnChangedCallback((float val) => { mTitle.rectTransform.localScale = new Vector3(val, val, val); });
                        tweenRunner.StartTween(tween2);
                    });
                tweenRunner.StartTween(tween1);
            });
        tweenRunner.StartTween(tween);
    }

    yield return StateMachine.InnerState.OnExit;
}
//----------------------------------------------------------------------------------------------------
protected IEnumerable StatePlayUpgrade()
{
    // Needed only so RefreshExperience can show the overflow label at max level.
    ushort maxLevel = Utility.GetBadgeMaxLevel(mBadge.GetInstance().mStats.mRank);
    ushort level = mBadgeSrcLevel;
    long experience = mBadgeSrcExperience;

    BadgeLevelUpgradeData dataLevel = BadgeLevelUpgradeDataManager.Instance.GetData(level);
    // If the badge is already at this level, the fill stops at its current experience; otherwise
    // it fills the whole requirement of the level.
    long destExperience = level == mBadge.GetInstance().mStats.mLevel ? mBadge.GetInstance().mStats.mExperience : dataLevel.mExperience;
    // Progress is a fraction of this level's requirement. For a requirement of 1000 and a start of
    // 250, progress is 0.25; if the badge went past this level, destProgress is 1.0.
    float progress = experience / (float)dataLevel.mExperience;
    float destProgress = destExperience / (float)dataLevel.mExperience;

    RefreshExperience(level, experience, maxLevel, dataLevel.mExperience);

    {
        var tweenRunner = new TweenRunner<EaseTween>();
        tweenRunner.Init(mTitle);
        // Fades the background and the experience group together from 0 to 1 over 0.2 s.
        EaseTween tween = new EaseTween { duration = 0.2f, startValue = 0.0f, targetValue = 1.0f, ease = Ease.Linear };
        tween.AddOnChangedCallback((float value) => 
        { 
            mBackgroundCanvasGroup.alpha = value;
            mExperienceCanvasGroup.alpha = value;
        });      
        tweenRunner.StartTween(tween);
    }
        
    yield return UtilityStates.Delay(0.1f);

    while (true)
    {
        // Experience is recomputed from progress on every pass, so the label counts up in step
        // with the bar.
        experience = (long)(dataLevel.mExperience * progress);
        mExperience.text = experience.ToString("N0") + "/" + dataLevel.mExperience.ToString("N0");
        mExperienceBar.rectTransform.sizeDelta = new Vector2(mExperienceBarWidth * Mathf.Clamp01(progress), mExperienceBar.rectTransform.sizeDelta.y);

        // Once the bar reaches the target, it either moves on to the next level or ends. Example:
        // going from level 3 to level 5, levels 3 and 4 fill to full and level 5 fills to the
        // current experience.
        if (Mathf.Approximately(progress, destProgress))
        {
            if (level < mBadge.GetInstance().mStats.mLevel)
            {              
                ++level;
                experience = 0;
                // Starting the next level resets experience to 0, loads that level's requirement
                // and recomputes both fractions before redrawing.
                dataLevel = BadgeLevelUpgradeDataManager.Instance.GetData(level);
                destExperience = level == mBadge.GetInstance().mStats.mLevel ? mBadge.GetInstance().mStats.mExperience : dataLevel.mExperience;
                progress = experience / (float)dataLevel.mExperience;
                destProgress = destExperience / (float)dataLevel.mExperience;
                RefreshExperience(level, experience, maxLevel, dataLevel.mExperience);
            }
            else
            {
                break;
            }
        }
        else
        {
            // Advances by 5 level-fractions per second, so a full level takes 0.2 s. Min stops it
            // at the target, which the check above then detects.
            progress = Mathf.Min(progress + Time.deltaTime * 5.0f, destProgress);
        }

        // Keeps this state alive until the next update.
        yield return StateMachine.InnerState.OnUpdate;
    }

    yield return StateMachine.InnerState.OnExit;
}
//----------------------------------------------------------------------------------------------------
protected void RefreshExperience(ushort level, long experience, ushort maxLevel, long maxExperience)
{
    mCurrenctLevel.text = string.Format(TextDataManager.Instance.GetData(TextDefines.TEXT_BADGE_LEVEL), level.ToString());

    // The overflow label is shown only at max level. The experience text then moves left by the
    // label's width plus 10 px, and otherwise sits at the label's x.
    mExperienceOverflow.enabled = (level == maxLevel);
    mExperience.text = experience.ToString("N0") + "/" + maxExperience.ToString("N0");

    float x = mExperienceOverflow.rectTransform.anchoredPosition.x;
    if (mExperienceOverflow.enabled)
    {
        x -= mExperienceOverflow.preferredWidth + 10.0f;
    }
    mExperience.rectTransform.anchoredPosition = new Vector2(x, mExperience.rectTransform.anchoredPosition.y);

    // Clamp01 keeps the fill within 0 and the full bar width.
    mExperienceBar.rectTransform.sizeDelta = new Vector2(mExperienceBarWidth * Mathf.Clamp01(experience / (float)maxExperience), mExperienceBar.rectTransform.sizeDelta.y);
}
//----------------------------------------------------------------------------------------------------
protected void ShowEntitiesReferenced(bool show)
{
    // Each screen may not exist, so each one is toggled only if found.
    GUIEntityProfile profile = GUISystem.Instance.GetEntity<GUIEntityProfile>();
    if (profile != null)
    {
        profile.SetVisible(show);
    }    

    GUIEntityBadge badgeProfile = GUISystem.Instance.GetEntity<GUIEntityBadge>();
    if (badgeProfile != null)
    {
        badgeProfile.SetVisible(show);
    }
}
//----------------------------------------------------------------------------------------------------
protected void HandleClicked(UnityEngine.EventSystems.PointerEventData eventData)
{
    // Any click removes this entity type from the GUI system.
    GUISystem.Instance.RemoveEntity<GUIEntityBadgeLevelUpgradeResult>();
}
//----------------------------------------------------------------------------------------------------
}

}  // namespace CS
