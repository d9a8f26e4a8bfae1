/*
 * Lists the local unit's teammates as stacked rows showing team position, name, a health bar and a
 * status icon for down, dead or mounted. Setup adds one Item per team member, and HandleBotSpawn
 * adds rows for bots that join as teammates. Each Item instantiates its own prefab directly under
 * the GUI root. On every Update, each Item compares its unit's death state and mount flag with the
 * last values it drew and redraws its health bar. When any row reports a change, the panel
 * restacks every row from the top, because dead rows are shorter than living ones.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace CS {
    public class GUIEntityTeamPanel : GUIEntity {
        public class Item {
            protected GameObject mWindow;
            protected CanvasGroup mCanvasGroup;
            protected GameObject mStatusGroup;
            protected Image mStatus;
            protected Image mPositionGroup;
            protected Text mPosition;
            protected Text mName;
            protected Image mHealthBar;
            protected float mHealthBarWidth;
            protected Unit mUnit;
            /// <summary>
            /// mDeathState and mMounted cache what the row last drew. They start at the enum's
            /// default value and false, so a unit that matches both is not restyled until one of
            /// them changes.
            /// </summary>
            protected Unit.DeathState mDeathState;
            protected bool mMounted;

            public Item() {
            }

            public void Setup(Unit unit) {
                mUnit = unit;

                mWindow = Object.Instantiate(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("TeamPanelItem"));
                mWindow.transform.SetParent(GUISystem.Instance.GetGUIRoot().transform, false);
                // Places the row at a fixed sibling index under the GUI root, which sets its draw
                // order among the other battle GUI.
                mWindow.transform.SetSiblingIndex(Defines.BattleGUILayerBack);
                mCanvasGroup = mWindow.GetComponent<CanvasGroup>();
                mStatusGroup = mWindow.transform.Find("StatusGroup").gameObject;
                mStatus = mStatusGroup.transform.Find("Status").GetComponent<Image>();
                mPositionGroup = mWindow.transform.Find("PositionGroup").GetComponent<Image>();
                mPosition = mPositionGroup.transform.Find("Position").GetComponent<Text>();
                mName = mWindow.transform.Find("Name").GetComponent<Text>();
                mHealthBar = mWindow.transform.Find("HealthBar").GetComponent<Image>();
                // The full health bar width is read from the prefab once, so the bar can be scaled
                // down from it later.
                mHealthBarWidth = mHealthBar.rectTransform.sizeDelta.x;

                Refresh();
            }

            public void Destroy() {
                Object.Destroy(mWindow);
            }

            public bool Update(float deltaTime) {
                bool changed = false;

                Unit.DeathState deathState = mUnit.GetDeathState();
                if (mDeathState != deathState) {
                    changed = true;
                    mDeathState = deathState;
                }
                bool mount = mUnit.IsMounted();
                if (mMounted != mount) {
                    changed = true;
                    mMounted = mount;
                }

                if (changed) {
                    // A dead row is faded to half alpha, shows the dead icon with a white position
                    // badge, hides the health bar and shrinks to a height of 18.
                    if (deathState == Unit.DeathState.DEAD) {
                        mCanvasGroup.alpha = 0.5f;
                        mStatusGroup.SetActive(true);
                        mStatus.sprite = AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<Sprite>("CS_UI_TeamPanel_Dead");
                        mPositionGroup.color = Color.white;
                        mHealthBar.gameObject.SetActive(false);
                        RectTransform tf = mWindow.transform as RectTransform;
                        tf.sizeDelta = new Vector2(tf.sizeDelta.x, 18f);
                    }
                    else {
                        // A living or downed row is opaque, takes its team position colour, shows
                        // the health bar and is 23 high. An alive, unmounted row has no icon,
                        // while a mounted one shows the mount icon. A downed row shows the down
                        // icon and turns the bar red. Any other state leaves the icon and bar
                        // colour as they were.
                        mCanvasGroup.alpha = 1f;
                        if (deathState == Unit.DeathState.ALIVE) {
                            if (mMounted == false) {
                                // show nothing when in other status (none for now)
                                mStatusGroup.SetActive(false);
                            }
                            else {
                                mStatusGroup.SetActive(true);
                                mStatus.sprite = AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<Sprite>("CS_UI_TeamPanel_Status_Mount");
                            }
                            mHealthBar.color = Color.white;
                        }
                        else if (deathState == Unit.DeathState.DOWN) {
                            mStatusGroup.SetActive(true);
                            mStatus.sprite = AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<Sprite>("CS_UI_TeamPanel_Status_Down");
                            mHealthBar.color = Color.red;
                        }
                        mPositionGroup.color = Utility.GetTeamMemberColor(mUnit.GetBattle().GetTeamPosition(mUnit));
                        mHealthBar.gameObject.SetActive(true);
                        RectTransform tf = mWindow.transform as RectTransform;
                        tf.sizeDelta = new Vector2(tf.sizeDelta.x, 23f);
                    }
                }

                // no change in size, so refresh health bar all the time
                if (mHealthBar.gameObject.activeSelf) {
                    // The bar width scales by health over max health; at 30 of 120, a 200-wide bar
                    // becomes 50.
                    float ratio = mUnit.GetHealth() / mUnit.GetMaxHealth();
                    mHealthBar.rectTransform.sizeDelta = new Vector2(mHealthBarWidth * ratio, mHealthBar.rectTransform.sizeDelta.y);
                }

                // Returns true only when the death state or mount flag changed, which tells the
                // panel to restack.
                return changed;
            }

            public float GetHeight() {
                return (mWindow.transform as RectTransform).sizeDelta.y;
            }

            public void SetLocation(Vector2 location) {
                (mWindow.transform as RectTransform).anchoredPosition = location;
            }

            /// <summary>
            /// Name and team position text are set only once, from Setup, and are not updated
            /// afterwards.
            /// </summary>
            protected void Refresh() {
                mName.text = mUnit.GetCombatant().GetName();
                mPosition.text = mUnit.GetBattle().GetTeamPosition(mUnit).ToString();
            }
        }

        protected Battle mBattle;
        protected List<Item> mItems = new List<Item>();

        public GUIEntityTeamPanel() {
        }

        public override void Initialise() {
            
        }

        /// <summary>
        /// The panel has no window of its own, matching the empty Initialise, so Destroy only
        /// removes the rows.
        /// </summary>
        public override void Destroy() {
            foreach (Item item in mItems) {
                item.Destroy();
            }
            mItems.Clear();
        }

        public override void Update(float deltaTime) {
            bool changed = false;

            foreach (Item item in mItems) {
                // The OR-assignment makes every row run its Update even after one row has already
                // reported a change.
                changed |= item.Update(deltaTime);
            }

            if (changed == true) { 
                // Rows stack downward from y -280 at x 29. Each step subtracts the row's height
                // plus a 7-unit gap. Two living rows of height 23 put the second row at -310. A
                // dead first row of height 18 puts the second at -305.
                float location = -280f;
                foreach (Item item in mItems) {
                    item.SetLocation(new Vector2(29f, location));
                    location -= item.GetHeight();
                    // add division line (margin) height
                    location -= 7f;
                }
            }
        }

        public void Setup(Battle battle) {
            mBattle = battle;

            // The local unit must exist when Setup is called. Rows follow the order in which the
            // battle returns the members of that unit's team.
            Unit unit = mBattle.GetLocalUnit();
            foreach (Unit member in mBattle.GetTeamMembers(unit.GetTeam())) {
                Item item = new Item();
                item.Setup(member);
                mItems.Add(item);
            }
        }

        public void HandleBotSpawn(Bot bot) {
            Unit unit = bot.GetUnit();
            Unit local = mBattle.GetLocalUnit();
            // Only bots that are teammates of the local unit get a row. A new row is first
            // positioned by the panel's next Update in which some row reports a change.
            if (unit.IsTeammate(local) == true) {
                Item item = new Item();
                item.Setup(unit);
                mItems.Add(item);
            }
        }
    }
}
