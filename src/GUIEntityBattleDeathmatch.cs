/*
 * Shows the deathmatch panel: the local team's score, the opposing score, the goal and a
 * minutes:seconds clock. Setup stores the battle, writes the goal and calls Refresh. Refresh must
 * be called again whenever scores change, while Update drives the clock every frame. Before Setup
 * the clock stays blank, because UpdateTimer skips a null battle.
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
    public class GUIEntityBattleDeathmatch : GUIEntity
    {
        #region Static members

        /// <summary>
        /// The remaining time in seconds at or below which the clock turns red. It is static, so
        /// changing it affects every instance.
        /// </summary>
        public static float AlarmTime = 30.0f;
        #endregion Static members
        #region Instance members

        protected GameObject mWindow;
        /// <summary>
        /// One label per team slot, found as the children Score_0, Score_1 and so on. Refresh fills
        /// only the first two.
        /// </summary>
        protected Text[] mScore = new Text[Defines.VTEAM_NUM];
        protected Text mGoal;
        protected Text mTimer;
        protected BattleDeathmatch mBattle;

        /// <summary>
        /// インスタンスを初期化します。
        /// </summary>
        public GUIEntityBattleDeathmatch()
            : base()
        {
        }

        /// <summary>
        /// 初期化処理を行います。
        /// </summary>
        public override void Initialise()
        {
            // Setup window.
            mWindow = GameObject.Instantiate(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("BattleDeathmatch")) as GameObject;
            mWindow.transform.SetParent(GUISystem.Instance.GetGUIRoot().transform, false);

            for (int i = 0; i < mScore.Length; ++i)
            {
                mScore[i] = mWindow.transform.Find("Score_" + i.ToString()).GetComponent<Text>();
            }
            mGoal = mWindow.transform.Find("Goal").GetComponent<Text>();
            mTimer = mWindow.transform.Find("Timer").GetComponent<Text>();
            mTimer.text = string.Empty;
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
            UpdateTimer(deltaTime);
        }

        /// <summary>
        /// 対戦情報をセットアップします。
        /// </summary>
        public void Setup(BattleDeathmatch battle)
        {
            mBattle = battle;
            mGoal.text = mBattle.GetGoal().ToString();

            Refresh();
        }

        /// <summary>
        /// 点数表示を更新します。
        /// </summary>
        public void Refresh()
        {
            // Slot 0 always shows the local unit's team and slot 1 the opposition, whatever the
            // team numbers are.
            ushort team = mBattle.GetLocalUnit().GetTeam();
            mScore[0].text = mBattle.GetScore(team).ToString();
            mScore[1].text = mBattle.GetOppositeScore(team).ToString();
        }

        /// <summary>
        /// 残り時間表示を更新します。
        /// </summary>
        protected void UpdateTimer(float deltaTime)
        {
            // States are ordered, so this covers every state up to RUNNING. After that, the clock
            // freezes on its last value.
            if (mBattle != null && mBattle.GetState() <= Battle.State.RUNNING)
            {
                float remaining = 0.0f;

                if (mBattle.GetState() < Battle.State.RUNNING)
                {
                    // Before the match runs, the full duration is shown.
                    remaining = mBattle.GetInfo().mDuration;
                }
                else if (mBattle.GetState() == Battle.State.RUNNING)
                {
                    // For example, a duration of 300 with 42.5 s spent in the state gives 257.5.
                    remaining = mBattle.GetInfo().mDuration - mBattle.GetStateDelta();
                }

                if (remaining > AlarmTime)
                {
                    mTimer.color = new Color32(0xFF, 0x9C, 0, 0xFF);
                }
                else
                {
                    mTimer.color = Color.red;
                }

                // The value is clamped and then rounded up, so 257.5 shows 4:18 and an overrun
                // shows 0:00.
                remaining = Mathf.Max(remaining, 0.0f);
                System.TimeSpan time = System.TimeSpan.FromSeconds(Mathf.CeilToInt(remaining));
                mTimer.text = time.Minutes.ToString("D") + ":" + time.Seconds.ToString("D2");
            }
        }

        #endregion
    }
}
