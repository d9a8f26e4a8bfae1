/*
 * Shows short system messages stacked on the GUI root. Pop trims older messages, inserts the new
 * one at the front and lays out the whole stack again, starting from a height that depends on
 * whether the current stage is a battle. Each Item builds its own window, sizes its background to
 * the text, waits 1.8 seconds, fades out over 0.5 seconds and then flags itself dead. Update
 * destroys flagged items, and Destroy removes them all.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace CS
{
    public class GUIEntitySystemMessage : GUIEntity
    {
        protected List<Item> mItems = new List<Item>();

        public GUIEntitySystemMessage() : base() { }

        public override void Initialise()
        {
        }

        public override void Destroy()
        {
            foreach (var item in mItems) item.Destroy();
            mItems.Clear();
        }

        public override void Update(float deltaTime)
        {
            // The list is walked backwards so that RemoveAt does not shift entries that have not
            // been visited yet.
            for (int i = mItems.Count - 1; i >= 0; --i)
            {
                Item item = mItems[i];
                if (item.IsAlive() == false)
                {
                    item.Destroy();
                    mItems.RemoveAt(i);
                }
            }
        }

        public void Pop(string text, Color color, bool background)
        {
            // New items go to index 0, so the tail holds the oldest. At most two older items are
            // kept, leaving no more than three on screen after the insert.
            while (mItems.Count > 2)
            {
                int index = mItems.Count - 1;
                mItems[index].Destroy();
                mItems.RemoveAt(index);
            }

            Item item = new Item();
            item.Setup(text, color, background);
            mItems.Insert(0, item);

            // Base height for the newest message; a battle stage raises it to -135.
            float y = -210f;

            // stage battle? offset a little bit
            var currentStage = StageManager.Instance.GetCurrentStage();
            if (currentStage is StageBattle)
            {
                y = -135f;
            }


            // Stacks downward from the newest, with each item placed below the previous one by its
            // height plus a 5-unit gap. For example, a first item 30 units tall at -210 puts the
            // next at -245.
            foreach (var i in mItems)
            {
                i.SetLocation(y);
                y -= (i.GetSize().y + 5f);
            }
        }

        public class Item
        {
            protected GameObject mWindow = null;
            protected CanvasGroup mGroup = null;
            protected Image mBackground = null;
            protected Text mText = null;
            protected bool mAlive = true;

            public Item() { }

            public void Setup(string text, Color color, bool background)
            {
                mWindow = UnityEngine.Object.Instantiate(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("SystemMessage"));
                mWindow.transform.SetParent(GUISystem.Instance.GetGUIRoot().transform, false);

                mGroup = mWindow.GetComponent<CanvasGroup>();
                mBackground = mWindow.GetComponent<Image>();

                // Without a background the image is hidden, any Shadow on the text is enabled and
                // the border becomes zero.
                if (background == false)
                {
                    mBackground.enabled = false;
                }

                mText = mWindow.transform.Find("Text").GetComponent<Text>();
                mText.color = color;
                mText.text = text;

                if (background == false)
                {
                    Shadow shadow = mText.GetComponent<Shadow>();
                    if (shadow != null) shadow.enabled = true;
                }

                float border = 5f;
                if (background == false) border = 0f;
                // The rect is sized even when the image is hidden, because GetSize uses it for
                // layout. For example, text of 100x20 with a background gives 110x30.
                mBackground.rectTransform.sizeDelta = new Vector2(mText.preferredWidth, mText.preferredHeight) + new Vector2(border, border) * 2;

                // run message tween
                TweenRunner<EaseTween> runnerShow = new TweenRunner<EaseTween>();
                runnerShow.Init(mBackground);

                // No change callback is attached, so this tween leaves the group's alpha untouched
                // and only acts as a 1.8-second delay before the fade starts.
                EaseTween tweenShow = new EaseTween()
                {
                    duration = 1.8f,
                    startValue = 0,
                    targetValue = 1,
                    ease = Ease.Linear
                };
                tweenShow.AddOnCompleteCallback(() => {
                    // run hide tween
                    TweenRunner<EaseTween> runnerHide = new TweenRunner<EaseTween>();
                    runnerHide.Init(mBackground);

                    EaseTween tweenHide = new EaseTween()
                    {
                        duration = 0.5f,
                        startValue = 1,
                        targetValue = 0,
                        ease = Ease.Linear
                    };
                    // Drives the CanvasGroup alpha from 1 down to 0 over 0.5 seconds, fading the
                    // text and background together.
                    tweenHide.AddOnChangedCallback((a) => {
                        mGroup.alpha = a;
                    });
                    tweenHide.AddOnCompleteCallback(() => {
                        // This only flags the item; the owner's Update does the actual destroy and
                        // removal.
                        SetAlive(false);
                    });

                    runnerHide.StartTween(tweenHide);
                });

                runnerShow.StartTween(tweenShow);
            }

            public void Destroy()
            {
                UnityEngine.Object.Destroy(mWindow);
            }

            public bool IsAlive()
            {
                return mAlive;
            }

            public void SetAlive(bool alive)
            {
                mAlive = alive;
            }

            public Vector2 GetSize()
            {
                // Returns the background rect size computed in Setup, whether or not the
                // background is shown.
                return mBackground.rectTransform.sizeDelta;
            }

            public void SetLocation(float y)
            {
                RectTransform rt = mWindow.transform as RectTransform;
                // The x position is always 0, so messages share a horizontal anchor and only y
                // varies.
                rt.anchoredPosition = new Vector2(0f, y);
            }
        }
    }
}
