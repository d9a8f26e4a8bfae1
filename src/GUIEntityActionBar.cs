/*
 * Shows and drives the on-screen control compasses for moving, aiming and auto-move, plus the
 * button that switches auto-move on and off. Initialise builds five windows from GUI prefabs under
 * the GUI root. Setup links the LocalController and must run before the first Update, because
 * Update reads mLocal with no null check. Each frame, Update places each compass indicator from
 * the controller's input and swaps which images show while a pointer is held. The auto-move
 * handlers park the aim and motion windows off-screen at mHideAnchore and later restore the
 * anchored positions saved in Initialise.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace CS
{
    //操作杆，包括普攻和移动摇杆
    public class GUIEntityActionBar : GUIEntity
    {
        /// <summary>
        /// Motion compass; Update moves its indicator mMotion.
        /// </summary>
        protected GameObject mMotionWindow;
        protected Image mMotionBackground;
        protected Image mMotion;
        protected Image mFightBg;
        protected Image mMotionHighlighting;

        protected GameObject mAimWindow;
        protected Image mAimBackground;
        protected Image mAim;
        protected Image mAimHighlighting;

        protected GameObject mAutoMoveNoticeWindow;
        protected RectTransform mAutoMoveDirection;
        protected Button mAutoMoveStopButton;
        protected GameObject mAutoMoveSwitchWindow;
        protected Button mAutoMoveButton;
        protected GameObject mAutoMoveControlWindow;
        protected Image mAutoMoveBackground;
        protected Image mAutoMoveIndicator;
        protected Image mAutoMoveHighlighting;

        protected Vector2 mMotionWindowAnchore;
        protected Vector2 mAimWindowAnchore;
        /// <summary>
        /// Off-screen anchored position used to hide a window by moving it instead of deactivating
        /// it.
        /// </summary>
        protected Vector2 mHideAnchore = new Vector2(10000, 10000);
        /// <summary>
        /// Largest distance, in anchored units, that any indicator may sit from its compass centre;
        /// every indicator position passes through Vector2.ClampMagnitude with this value.
        /// </summary>
        protected readonly float mCompassMoveRadius = 60.0f;
        /// <summary>
        /// Lerp rate for the motion indicator only. At deltaTime 0.016 the step is t = 0.064, so
        /// the indicator covers about 6.4% of the remaining gap each frame.
        /// </summary>
        protected readonly float mSmoothFactor = 4.0f;

        protected LocalController mLocal;

        public override void Initialise()
        {
            // Parenting with worldPositionStays false keeps each prefab's authored layout relative
            // to the GUI root.
            mMotionWindow = UnityEngine.Object.Instantiate(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("CompassMove"));
            mMotionWindow.transform.SetParent(GUISystem.Instance.GetGUIRoot().transform, false);

            mMotionBackground = mMotionWindow.GetComponent<Image>();
            mMotion = mMotionWindow.transform.Find("Indicator").gameObject.GetComponent<Image>();
            mMotionHighlighting = mMotion.transform.Find("Highlighting").GetComponent<Image>();

            mAimWindow = UnityEngine.Object.Instantiate(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("CompassAim"));
            mAimWindow.transform.SetParent(GUISystem.Instance.GetGUIRoot().transform, false);

            mAimBackground = mAimWindow.GetComponent<Image>();
            mAim = mAimWindow.transform.Find("Indicator").gameObject.GetComponent<Image>();
            mAimHighlighting = mAim.transform.Find("Highlighting").GetComponent<Image>();
            mFightBg = mAimWindow.transform.Find("fightbg").gameObject.GetComponent<Image>();


            mAutoMoveNoticeWindow = UnityEngine.Object.Instantiate(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("AutoMoveNotice"));
            mAutoMoveNoticeWindow.transform.SetParent(GUISystem.Instance.GetGUIRoot().transform, false);
            mAutoMoveDirection = mAutoMoveNoticeWindow.transform.Find("Direction") as RectTransform;

            mAutoMoveStopButton = mAutoMoveNoticeWindow.transform.Find("Button").GetComponent<Button>();
            // Pressing the notice window's stop button ends auto-move and passes the same touch to
            // the controller as a pointer down, so one press can carry on as a normal drag. The
            // release is forwarded with the matching pointerId.
            mAutoMoveStopButton.gameObject.AddComponent<PointerDownHandler>().handler.AddListener((a) =>
                {
                    Utility.GetLocalController().StopAutoMove();
                    Utility.GetLocalController().InjectPointerDown(a.pointerId, a.position);
                });
            mAutoMoveStopButton.gameObject.AddComponent<PointerUpHandler>().handler.AddListener((a) =>
                {
                    Utility.GetLocalController().InjectPointerUp(a.pointerId);
                });

            mAutoMoveControlWindow = UnityEngine.Object.Instantiate(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("CompassAutoMove"));
            mAutoMoveControlWindow.transform.SetParent(GUISystem.Instance.GetGUIRoot().transform, false);

            mAutoMoveBackground = mAutoMoveControlWindow.GetComponent<Image>();
            mAutoMoveIndicator = mAutoMoveControlWindow.transform.Find("Indicator").GetComponent<Image>();
            mAutoMoveHighlighting = mAutoMoveIndicator.transform.Find("Highlighting").GetComponent<Image>();

            mAutoMoveSwitchWindow = UnityEngine.Object.Instantiate(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("AutoMove"));
            mAutoMoveSwitchWindow.transform.SetParent(GUISystem.Instance.GetGUIRoot().transform, false);

            mAutoMoveButton = mAutoMoveSwitchWindow.transform.Find("Background/Button").GetComponent<Button>();
            mAutoMoveButton.onClick.AddListener(SwitchAutoMoveMode);

            // Anchored positions are saved after parenting and before anything moves the windows.
            // HandleAutoMoveStopped restores these values.
            mMotionWindowAnchore = mMotionWindow.GetComponent<RectTransform>().anchoredPosition;
            mAimWindowAnchore = mAimWindow.GetComponent<RectTransform>().anchoredPosition;
            // Auto-move starts hidden: the control window is inactive and the notice window is
            // parked off-screen.
            HideAutoMoveWindows();
        }

        /// <summary>
        /// Affects only the motion and aim compasses; the auto-move windows keep their state.
        /// </summary>
        public void SetWindowActive(bool active)
        {
            mMotionWindow.SetActive(active);
            mAimWindow.SetActive(active);
        }

        public override void Destroy()
        {
            UnityEngine.Object.Destroy(mMotionWindow);
            UnityEngine.Object.Destroy(mAimWindow);
            UnityEngine.Object.Destroy(mAutoMoveSwitchWindow);
            UnityEngine.Object.Destroy(mAutoMoveControlWindow);
            UnityEngine.Object.Destroy(mAutoMoveNoticeWindow);
        }

        /// <summary>
        /// Fits the aim indicator to its sprite inside a square box, 114 units when isFight is true
        /// and 57 otherwise. The longer side fills the box and the other keeps the aspect ratio: a
        /// 200x100 sprite with isFight gives 114 x 57, and a 50x100 sprite without it gives 28.5 x
        /// 57. Square sprites take the else branch and fill the box on both sides. Nothing happens
        /// before Initialise has set mAim.
        /// </summary>
        public void setFightIcon(Sprite _sprite, bool isFight = true)
        {
            if (mAim == null)
            {
                return;
            }
            mAim.sprite = _sprite;
            float iconw = _sprite.rect.width;
            float iconh = _sprite.rect.height;
            if (isFight)
            {
                if (iconw > iconh)
                {
                    mAim.gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(114, 114 / iconw * iconh); ;
                }
                else
                {
                    mAim.gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(114 / iconh * iconw, 114); ;
                }
            }
            else
            {
                if (iconw > iconh)
                {
                    mAim.gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(57, 57 / iconw * iconh); ;
                }
                else
                {
                    mAim.gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(57 / iconh * iconw, 57); ;
                }
            }
        }


        public override void Update(float deltaTime)
        {
            //move indicator
            bool motionInputActive = !mLocal.IsMuted() && mLocal.GetMotionInput().IsPointerPressed();
            // Muting the controller turns every compass off, whatever the pointer state.
            if (motionInputActive)
            {
                //打断喝药库操作，设置客户端为false，因为意在让服务器状态突然取消。等待当前服务器操作取消后会主动同步客户端状态，也可能当前动作需要打断操作而使得操作中断。
                if (GUIEntityCastingBar.mIsInConsumbleProgring)
                {
                    // Send packet to stop consumble.
                    StageBattle battleStage = StageManager.Instance.GetCurrentStage() as StageBattle;
                    if (battleStage != null)
                    {
                        LocalController tempLocal = (battleStage as StageBattle).GetLocalController();
                        if (tempLocal != null)
                        {
                            if (tempLocal.mUnit.IsAlive() && !tempLocal.mUnit.IsOperationBlocked())
                                tempLocal.RequestStopOperate();
                        }
                        // The flag is cleared whenever a battle stage exists, even when no stop
                        // request was sent because the unit is dead or blocked, so the request is
                        // tried at most once per consumable use.
                        GUIEntityCastingBar.mIsInConsumbleProgring = false;
                    }
                }


                Vector2 motion = mLocal.GetMotion();

                RectTransform motionIndicatorTransform = mMotion.transform as RectTransform;
                // Exponential smoothing toward the controller's motion, clamped afterwards.
                // Example: indicator at (0,0), motion (100,0), deltaTime 0.05 gives t = 0.2, so
                // (20,0). Later frames close in until the clamp holds it at 60. A t of 1 or more
                // makes Lerp jump straight to the target.
                Vector2 anchore = Vector2.Lerp(motionIndicatorTransform.anchoredPosition, motion, mSmoothFactor * deltaTime);
                motionIndicatorTransform.anchoredPosition = Vector2.ClampMagnitude(anchore, mCompassMoveRadius);
            }
            else
            {
                RectTransform motionIndicatorTransform = mMotion.transform as RectTransform;
                // On release the indicator snaps back to centre with no smoothing.
                motionIndicatorTransform.anchoredPosition = Vector2.zero;
            }
            // While held, the background and highlighting show and the plain indicator image is
            // hidden; on release it is the other way round. The highlighting is its own Image
            // component, so disabling mMotion does not hide it.
            mMotionBackground.enabled = motionInputActive;
            mMotion.enabled = !motionInputActive;
            mMotionHighlighting.enabled = motionInputActive;


            bool aimInputActive = !mLocal.IsMuted() && mLocal.GetAimInput().IsPointerPressed();
            if (aimInputActive)
            {
                Vector2 aim = mLocal.GetAim();

                RectTransform aimIndicatorTransform = mAim.transform as RectTransform;
                // Unlike motion, aim is not smoothed and only clamped to the radius.
                aimIndicatorTransform.anchoredPosition = Vector2.ClampMagnitude(aim, mCompassMoveRadius);
            }
            else
            {
                RectTransform aimIndicatorTransform = mAim.transform as RectTransform;
                aimIndicatorTransform.anchoredPosition = Vector2.zero;
            }
            mAimBackground.enabled = aimInputActive;
            mAim.enabled = !aimInputActive;
            mAimHighlighting.enabled = aimInputActive;


            // Auto-move input counts only while the controller is in auto-move mode.
            bool autoMoveInputActive = !mLocal.IsMuted() && mLocal.IsAutoMove() && mLocal.GetAutoMoveInput().IsPointerPressed();
            if (autoMoveInputActive)
            {
                //打断喝药库操作，设置客户端为false，因为意在让服务器状态突然取消。等待当前服务器操作取消后会主动同步客户端状态，也可能当前动作需要打断操作而使得操作中断。
                if (GUIEntityCastingBar.mIsInConsumbleProgring)
                {
                    // Send packet to stop consumble.
                    StageBattle battleStage = StageManager.Instance.GetCurrentStage() as StageBattle;
                    if (battleStage != null)
                    {
                        LocalController tempLocal = (battleStage as StageBattle).GetLocalController();
                        if (tempLocal != null)
                        {
                            if (tempLocal.mUnit.IsAlive() && !tempLocal.mUnit.IsOperationBlocked())
                                tempLocal.RequestStopOperate();
                        }
                        GUIEntityCastingBar.mIsInConsumbleProgring = false;
                    }
                }


                Vector2 autoMoveMotion = mLocal.GetAutoMoveMotion();

                RectTransform motionIndicatorTransform = mAutoMoveIndicator.transform as RectTransform;
                motionIndicatorTransform.anchoredPosition = Vector2.ClampMagnitude(autoMoveMotion, mCompassMoveRadius);
            }
            else
            {
                RectTransform autoMoveIndicatorTransform = mAutoMoveIndicator.transform as RectTransform;
                autoMoveIndicatorTransform.anchoredPosition = Vector2.zero;
            }
            mAutoMoveBackground.enabled = autoMoveInputActive;
            mAutoMoveIndicator.enabled = !autoMoveInputActive;
            mAutoMoveHighlighting.enabled = autoMoveInputActive;
        }

        /// <summary>
        /// Registers this bar on the controller and passes it the compass windows' transform
        /// positions as touch anchors. Base and current anchors start out equal.
        /// </summary>
        public void Setup(LocalController local)
        {
            mLocal = local;
            local.mActionBar = this;
            local.mMotionAnchoreBase = mMotionWindow.transform.position;
            local.mMotionAnchore = mMotionWindow.transform.position;
            local.mAimAnchore = mAimWindow.transform.position;
            local.mAutoMoveAnchore = mAutoMoveControlWindow.transform.position;
            local.mAutoMoveAnchoreBase = mAutoMoveControlWindow.transform.position;
        }


        /// <summary>
        /// Ignored during auto-move, since the motion window is parked off-screen then.
        /// </summary>
        public void HandleMotionAnchoreSet(Vector2 anchore)
        {
            if(!Utility.GetLocalController().IsAutoMove())
                mMotionWindow.transform.position = new Vector3(anchore.x, anchore.y, 0.0f);
        }

        public void HandleAutoMoveAnchoreSet(Vector2 anchore)
        {
            mAutoMoveControlWindow.transform.position = new Vector3(anchore.x, anchore.y, 0.0f);
        }

        /// <summary>
        /// Reverses HandleAutoMoveStarted: hides the auto-move windows and puts both compasses back
        /// at their saved anchored positions.
        /// </summary>
        public void HandleAutoMoveStopped()
        {
            HideAutoMoveWindows();
            mAimWindow.GetComponent<RectTransform>().anchoredPosition = mAimWindowAnchore;
            mMotionWindow.GetComponent<RectTransform>().anchoredPosition = mMotionWindowAnchore;
        }

        /// <summary>
        /// The notice window takes the motion compass's usual spot and the control compass is
        /// shown. The aim and motion windows are only moved off-screen, so they stay active and
        /// Update keeps processing them.
        /// </summary>
        public void HandleAutoMoveStarted()
        {
            (mAutoMoveNoticeWindow.transform as RectTransform).anchoredPosition = mMotionWindowAnchore;
            mAutoMoveControlWindow.SetActive(true);
            mAimWindow.GetComponent<RectTransform>().anchoredPosition = mHideAnchore;
            mMotionWindow.GetComponent<RectTransform>().anchoredPosition = mHideAnchore;
        }

        /// <summary>
        /// The auto-move switch is hidden while mounted and shown again on unmount.
        /// </summary>
        public void HandleMounted()
        {
            mAutoMoveSwitchWindow.SetActive(false);
        }

        public void HandleUnMounted()
        {
            mAutoMoveSwitchWindow.SetActive(true);
        }

        /// <summary>
        /// The button click toggles auto-move on the current local controller, not on mLocal.
        /// </summary>
        protected void SwitchAutoMoveMode()
        {
            if (Utility.GetLocalController().IsAutoMove())
                Utility.GetLocalController().StopAutoMove();
            else
                Utility.GetLocalController().StartAutoMove();
        }

        protected void HideAutoMoveWindows()
        {
            mAutoMoveControlWindow.SetActive(false);
            (mAutoMoveNoticeWindow.transform as RectTransform).anchoredPosition =mHideAnchore;
        }
    }
}
