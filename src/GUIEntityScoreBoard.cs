/*
 * Shows a scoreboard row for every player and bot in a battle, ordered by kills. Setup creates one
 * Item per combatant under the window and draws once. Kill and respawn notifications re-sort and
 * redraw all rows, while Update does nothing visible. Each Item owns its own prefab instance and
 * is coloured once in Setup, by whether it is the local player, an ally or an enemy. After that,
 * only its alive state, kill count and name are refreshed.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace CS {
    public class GUIEntityScoreBoard : GUIEntity {
        /// <summary>
        /// One scoreboard row tied to a single combatant. Setup must run before the other members,
        /// since they all use the objects it instantiates and looks up.
        /// </summary>
        public class Item {
            public static Color PortraitColorFriendly = new Color32(105, 186, 121, 255);
            public static Color PortraitColorHostile = new Color32(186, 105, 105, 255);
            public static Color ScoreColor = new Color32(170, 170, 170, 255);
            public static Color ColorLocal = new Color32(255, 255, 255, 255);

            protected GameObject mGroup;
            protected Image mPortrait;
            protected Image mPortraitDeath;
            protected Image mPortraitBorder;
            protected Text mScore;
            protected Text mName;
            protected Combatant mCombatant;

            public Item() {
            }

            public void Setup(Transform parent, Combatant combatant) {
                mCombatant = combatant;

                mGroup = Object.Instantiate(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("ScoreBoardItem"));
                mGroup.transform.SetParent(parent, false);

                Transform group = mGroup.transform.Find("PortraitGroup");
                mPortrait = group.Find("Portrait").GetComponent<Image>();
                mPortraitDeath = group.Find("Death").GetComponent<Image>();
                mPortraitBorder = group.Find("Border").GetComponent<Image>();

                group = mGroup.transform.Find("ScoreGroup");
                mScore = group.Find("Score").GetComponent<Text>();

                mName = mGroup.transform.Find("Name").GetComponent<Text>();

                // The local player's row is entirely white. Other rows tint the portrait, death
                // icon and border green for allies and red for enemies, with grey score and name
                // text. Hostility is judged against the battle's local unit.
                bool local = combatant.GetBattle().GetLocalPlayer() == combatant;
                bool hostile = combatant.GetBattle().GetLocalUnit().IsHostile(combatant.GetUnit());
                if (local) {
                    mPortrait.color = ColorLocal;
                    mPortraitDeath.color = ColorLocal;
                    mPortraitBorder.color = ColorLocal;
                    mScore.color = ColorLocal;
                    mName.color = ColorLocal;
                }
                else {
                    mPortrait.color = hostile == false ? PortraitColorFriendly : PortraitColorHostile;
                    mPortraitDeath.color = hostile == false ? PortraitColorFriendly : PortraitColorHostile;
                    mPortraitBorder.color = hostile == false ? PortraitColorFriendly : PortraitColorHostile;
                    mScore.color = ScoreColor;
                    mName.color = ScoreColor;
                }
            }

            public void Destroy() {
                Object.Destroy(mGroup);
            }

            public void Update(float deltaTime) {

            }

            public void Refresh() {
                // The alive portrait and the death portrait are toggled as a pair, so exactly one
                // of them is shown. The score text is the combatant's kill count.
                bool alive = mCombatant.GetUnit().IsAlive();
                mPortrait.enabled = alive;
                mPortraitDeath.enabled = !alive;
                mScore.text = mCombatant.GetBattleScore().mKills.ToString();
                mName.text = mCombatant.GetName();
            }

            public Combatant GetCombatant() {
                return mCombatant;
            }

            public void SetRank(ushort rank, ushort ranks) {
                // Highest ranking level is 1, the higher the number the lower the rank is
                // Display from right to left

                bool local = mCombatant.GetBattle().GetLocalPlayer() == mCombatant;
                // Rows are offset leftward by 48 for each place above the last rank. With 5 ranks,
                // rank 5 sits at x 0 and rank 1 at x -192. The y position is kept. Only the local
                // player's row and the first-ranked row keep their names.
                bool first = rank == 1;
                RectTransform tf = mGroup.transform as RectTransform;
                tf.anchoredPosition = new Vector2((ranks - rank) * -48f, tf.anchoredPosition.y);
                // hide name to save space
                mName.enabled = local || first;
            }
        }

        protected GameObject mWindow;
        protected Battle mBattle;
        protected List<Item> mItems = new List<Item>();

        public GUIEntityScoreBoard() {
        }

        public override void Initialise() {
            mWindow = Object.Instantiate(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("ScoreBoard"));
            mWindow.transform.SetParent(GUISystem.Instance.GetGUIRoot().transform, false);
        }

        /// <summary>
        /// Rows are destroyed before the window they are parented to, and the list is emptied so no
        /// row is destroyed twice.
        /// </summary>
        public override void Destroy() {
            foreach (Item item in mItems) {
                item.Destroy();
            }
            mItems.Clear();

            Object.Destroy(mWindow);
        }

        public override void Update(float deltaTime) {
            foreach (Item item in mItems) {
                item.Update(deltaTime);
            }
        }

        public void Setup(Battle battle) {
            mBattle = battle;

            // Players are added before bots, and mItems keeps this creation order for the whole
            // life of the board.
            foreach (Player player in mBattle.GetPlayers()) {
                Item item = new Item();
                item.Setup(mWindow.transform, player);
                mItems.Add(item);
            }

            foreach (Bot bot in mBattle.GetBots()) {
                Item item = new Item();
                item.Setup(mWindow.transform, bot);
                mItems.Add(item);
            }

            Refresh();
        }

        /// <summary>
        /// Either event re-sorts and redraws every row, whatever unit it concerns.
        /// </summary>
        public void HandleUnitKilled(Unit unit) {
            Refresh();
        }

        public void HandleUnitRespawn(Unit unit) {
            Refresh();
        }

        protected void Refresh() {
            // sort by kills
            List<Item> sorted = new List<Item>(mItems);
            sorted.Sort(delegate (Item lhs, Item rhs) {
                return Combatant.CompareByKills(lhs.GetCombatant(), rhs.GetCombatant());
            });

            // set rankings
            ushort rank = 0;
            foreach (Item item in sorted) {
                // Pre-increment gives the first item after sorting rank 1 and the last item a rank
                // equal to the row count.
                item.SetRank(++rank, (ushort)sorted.Count);
            }

            // refresh display
            foreach (Item item in mItems) {
                // Text and portraits are refreshed after positions are set, for every row in
                // creation order.
                item.Refresh();
            }
        }
    }
}
