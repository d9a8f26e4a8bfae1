/*
 * Spawns floating combat text from a GUI prefab and removes it once its fade ends.
 * CombatTextManager.Pop picks a start offset, spreading new Spread items around recent ones, and
 * CombatText.Setup starts separate tweens for hold and fade, optional pop scaling, and drift. The
 * fade clears the alive flag; the manager's Update, called each frame, ages live items and
 * destroys and removes dead ones. The life counter only feeds spread placement.
 */
using UnityEngine;
using UnityEngine.UI;

using System.Collections.Generic;

namespace CS {
    public class CombatText {
        /// <summary>
        /// Bit flags that can be combined; Raise takes precedence over Fall when both are set, and
        /// Spread only affects placement in the manager.
        /// </summary>
        public enum Style {
            None = 0,
            Raise = 1 << 0,
            Fall = 1 << 1,
            Pop = 1 << 2,
            Spread = 1 << 3,
        }

        protected GameObject mGroup;
        protected CanvasGroup mCanvasGroup;
        protected Text mText;

        protected Style mStyle;
        protected Vector2 mOffset;
        /// <summary>
        /// Seconds summed through Update; the manager reads it to find items younger than 0.2 s.
        /// </summary>
        protected float mLife;
        protected bool mAlive = true;

        public CombatText() {}

        public void Setup(Transform parent, string text, Color color, Style style, Vector2 offset) {
            mGroup = Object.Instantiate<GameObject>(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("CombatText"));
            mGroup.transform.SetParent(parent, false);
            mCanvasGroup = mGroup.GetComponent<CanvasGroup>();

            mText = mGroup.GetComponent<Text>();
            mText.text = text;
            mText.color = color;

            mStyle = style;
            mOffset = offset;

            var runner = new TweenRunner<EaseTween>();
            runner.Init(mText);

            EaseTween tween0;
            // A 0.5 s hold with no change callback whose completion starts a 0.25 s alpha fade;
            // only the fade's end marks the item dead, so each item lives about 0.75 s even though
            // the drift tween lasts 10 s.
            tween0 = new EaseTween() {
                duration = 0.5f,
                startValue = 0.0f,
                targetValue = 1.0f,
                ease = Ease.Linear
            };
            tween0.AddOnCompleteCallback(() => {
                var runner1 = new TweenRunner<EaseTween>();
                runner1.Init(mText);

                EaseTween tween1 = new EaseTween() {
                    duration = 0.25f,
                    startValue = 1.0f,
                    targetValue = 0.0f,
                    ease = Ease.Linear
                };
                tween1.AddOnChangedCallback((float value) => {
                    mCanvasGroup.alpha = value;
                });
                tween1.AddOnCompleteCallback(() => {
                    SetAlive(false);
                });
                runner1.StartTween(tween1);
            });
            runner.StartTween(tween0);

            // Pop.
            if((mStyle & Style.Pop) != 0) {
                var runnerSc0 = new TweenRunner<EaseTween>();
                runnerSc0.Init(mText);

                // Starts at 1.7 times normal size and shrinks to normal over 0.35 s, alongside the
                // hold.
                tween0 = new EaseTween() {
                    duration = 0.35f,
                    startValue = 1.7f,
                    targetValue = 1.0f,
                    ease = Ease.Linear
                };
                tween0.AddOnChangedCallback((float value) => {
                    mGroup.transform.localScale = new Vector3(value, value, 1.0f);
                });
                runnerSc0.StartTween(tween0);
            }

            var rect = mGroup.transform as RectTransform;
            // The offset is added to the prefab's own anchored position, so it is relative to
            // where the prefab sits under the parent.
            rect.anchoredPosition = rect.anchoredPosition + mOffset;

            // Raise.
            float speedX = 0.0f, accelX = 0.0f, speedY = 0.0f, accelY = 0.0f;
            // With no Raise or Fall flag, all speeds and accelerations stay zero and the text does
            // not move.
            if ((mStyle & Style.Raise) != 0) {
                speedY = 5.5f;
            }
            // Fall.
            else if ((mStyle & Style.Fall) != 0) {
                speedX = 6f;
                accelX = 2f;
                speedY = 12.0f;
                accelY = -60f;
            }

            var runnerPos = new TweenRunner<EaseTween>();
            runnerPos.Init(mText);

            float duration = 10.0f;
            // The value runs linearly from 0 to 10 over 10 s, so it tracks elapsed seconds.
            tween0 = new EaseTween() {
                duration = duration,
                startValue = 0.0f,
                targetValue = duration,
                ease = Ease.Linear
            };
            tween0.AddOnChangedCallback((float value) => {
                var rectTf = mGroup.transform as RectTransform;
                // The displacement for the elapsed time is added to the current position on every
                // callback, so movement accumulates frame by frame; with Raise at value 0.5, y
                // grows by 2.75 that frame. For Fall, y's term 12v - 30v² turns negative after v =
                // 0.4.
                float x = rectTf.anchoredPosition.x + speedX * value + accelX * Mathf.Pow(value, 2) * 0.5f;
                float y = rectTf.anchoredPosition.y + speedY * value + accelY * Mathf.Pow(value, 2) * 0.5f;
                rectTf.anchoredPosition = new Vector2(x, y);
            });
            runnerPos.StartTween(tween0);
        }

        public void Destroy() {
            Object.Destroy(mGroup);
        }

        public void Update(float deltaTime) {
            mLife += deltaTime;
        }


        public Style GetStyle() {
            return mStyle;
        }

        public Vector2 GetOffset() {
            return mOffset;
        }

        public bool IsAlive() {
            return mAlive;
        }

        public void SetAlive(bool alive) {
            mAlive = alive;
        }

        public float GetLife() {
            return mLife;
        }
    }

    public class CombatTextManager {
        protected Transform mParent;
        protected List<CombatText> mItems = new List<CombatText>();

        public CombatTextManager() {
        }

        public void Initialise(Transform parent) {
            mParent = parent;
        }

        public void Destroy() {
            foreach(var item in mItems) {
                item.Destroy();
            }
            mItems.Clear();
        }

        public void Update(float deltaTime) {
            // Walks backwards so RemoveAt never shifts an item that has not been visited yet.
            for(int i = mItems.Count - 1; i >= 0; i--) {
                var item = mItems[i];
                if(item.IsAlive()) {
                    item.Update(deltaTime);
                }
                else {
                    item.Destroy();
                    mItems.RemoveAt(i);
                }
            }
        }

        public void Pop(string text, Color color, CombatText.Style style) {
            var pos = Vector2.zero;

            // Spread.
            if((style & CombatText.Style.Spread) != 0) {
                // Neighbours are Spread items younger than 0.2 s; with none, the new text starts
                // at offset zero.
                var neighbors = new List<CombatText>();
                foreach(var item in mItems) {
                    if((item.GetStyle() & CombatText.Style.Spread) != 0 && item.GetLife() < 0.2f) {
                        neighbors.Add(item);
                    }
                }

                var num = neighbors.Count;
                if(num > 0) {
                    var offset = Vector2.zero;
                    foreach(var item in neighbors) {
                        offset = offset + item.GetOffset();
                    }
                    // Centroid of the neighbours' offsets; num is at least 1 here.
                    offset = offset / num;

                    var range = 0.0f;
                    foreach(var item in neighbors) {
                        // Range becomes the largest distance from the centroid; offsets (0,0) and
                        // (40,0) give centroid (20,0) and range 20, so the new text lands 40 to 50
                        // units from (20,0).
                        var dist = Vector3.Distance(offset, item.GetOffset());
                        if(range < dist) {
                            range = dist;
                        }
                    }

                    // Rotating the x axis by a random angle about z gives a random unit direction
                    // in the UI plane.
                    var dir = Quaternion.AngleAxis(Random.Range(0.000f, 360.000f), Vector3.forward) * Vector3.right;
                    pos = dir.normalized * (range + Random.Range(20.0f, 30.0f));
                    pos += offset;
                }
            }

            var item1 = new CombatText();
            item1.Setup(mParent, text, color, style, pos);
            mItems.Add(item1);
        }
    }
}
