/*
 * Shows a whole-second countdown that Start arms and Update reduces by each frame's delta time.
 * The text is cleared once the countdown reaches zero. Until Start is called the countdown is
 * zero, so the text stays empty.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CS
{
    /// <summary>
    /// 対戦進行 GUI の表示担当です。
    /// </summary>
    /// <seealso cref="CS.GUIEntity" />
    [AddComponentMenu("")]
    public class GUIEntityBattleCountdown : GUIEntity
    {
        #region Instance members

        protected GameObject mWindow;
        protected Text mText;
        /// <summary>
        /// Seconds left. The value goes negative after expiry, because Update keeps subtracting
        /// from it.
        /// </summary>
        protected float mCountdown;

        /// <summary>
        /// インスタンスを初期化します。
        /// </summary>
        public GUIEntityBattleCountdown()
            : base()
        {
        }

        /// <summary>
        /// 初期化処理を行います。
        /// </summary>
        public override void Initialise()
        {
            // Setup window.
            mWindow = GameObject.Instantiate(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("BattleCountdown")) as GameObject;
            mWindow.transform.SetParent(GUISystem.Instance.GetGUIRoot().transform, false);
            
            mText = mWindow.transform.Find("Text").GetComponent<Text>();
        }

        /// <summary>
        /// 後処理を行います。
        /// </summary>
        public override void Destroy()
        {
            GameObject.Destroy(mWindow);
        }

        /// <summary>
        /// このエンティティのフレーム更新処理です。
        /// </summary>
        public override void Update(float deltaTime)
        {
            mCountdown -= deltaTime;

            // Rounds up, so 2.3 s shows 3 and 0.01 s still shows 1. Negative values clamp to 0,
            // which blanks the text.
            int remaining = Mathf.CeilToInt(Mathf.Max(mCountdown, 0.0f));

            if (remaining > 0)
            {
                mText.text = string.Format(TextDataManager.Instance.GetData(TextDefines.TEXT_WSTR_COUNTDOWN_N, true), remaining.ToString());
            }
            else
            {
                mText.text = string.Empty;
            }
        }

        /// <summary>
        /// カウントダウンする秒数をセットします。
        /// </summary>
        public void Start(float countdown)
        {
            // Can be called again at any time to restart the countdown from a new value.
            mCountdown = countdown;
        }

        #endregion
    }
}
