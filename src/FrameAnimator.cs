/*
 * Plays a sprite sequence on a child Image: Setup creates the child, gives it the first frame's
 * sprite and size and leaves it hidden, and SetPlaying shows or hides it while gating Update,
 * which advances frames on a fixed interval.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CS {
    public class FrameAnimator : MonoBehaviour {
        protected Sprite[] mFrames;
        protected float mFrameInterval;
        protected bool mLoop = true;

        protected Image mAnimator;
        protected bool mPlaying;

        // Animate.
        protected int mFrame = 0;
        protected float mDelta = 0;

        public FrameAnimator() {}

        public void Setup(Sprite[] frames, float frameInterval, bool loop) {
            mFrames = frames;
            mFrameInterval = frameInterval;
            mLoop = loop;

            var group = Utility.CreateUIObject("Animator", base.gameObject);
            mAnimator = group.AddComponent<Image>();
            mAnimator.raycastTarget = false;

            if(mFrames.Length > 0) {
                mAnimator.sprite = mFrames[0];
                mAnimator.rectTransform.sizeDelta = mAnimator.sprite.rect.size;
            }

            mAnimator.enabled = false;
        }

        private void Update() {
            if(mPlaying) {
                mDelta += Time.deltaTime;
                // At most one frame advances per Update and leftover time is dropped; with a 0.1 s
                // interval and 0.06 s frames, the switch happens at 0.12 s and counting restarts
                // from zero.
                if(mDelta > mFrameInterval) {
                    ++mFrame;
                    if(mFrame >= mFrames.Length) {
                        mFrame = 0;
                    }
                    SwitchFrame();

                    // A non-looping run stops, and hides the image, after wrapping back to frame
                    // 0.
                    if(!mLoop && mFrame == 0) {
                        SetPlaying(false);
                    }

                    mDelta = 0.0f;
                }
            }
        }

        public Image GetAnimator() {
            return mAnimator;
        }

        public bool IsPlaying() {
            return mPlaying;
        }

        public void SetPlaying(bool playing) {
            mPlaying = playing;
            mAnimator.enabled = mPlaying;
        }

        public void Reset() {
            mFrame = 0;
            mDelta = 0;
            
            // While stopped, the sprite stays as it is until the next frame switch.
            if(mPlaying) {
                SwitchFrame();
            }
        }

        protected void SwitchFrame() {
            mAnimator.sprite = mFrames[mFrame];
        }
    }
}
