/*
 * Shows how long a player still has to wait to respawn in a deathmatch battle, as whole seconds in
 * a localized text. Until SetPlayer is called, or while the battle is not a deathmatch, Update
 * leaves the text unchanged.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CS {
    public class GUIEntityRespawn : GUIEntity {
        protected GameObject mWindow;
        protected Text mText;
        protected Player mPlayer;

        public GUIEntityRespawn() {
        }

        public override void Initialise() {
            mWindow = Object.Instantiate(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("Respawn"));
            mWindow.transform.SetParent(GUISystem.Instance.GetGUIRoot().transform, false);
            mText = mWindow.transform.Find("Text").GetComponent<Text>();
        }

        public override void Destroy() {
            Object.Destroy(mWindow);
        }

        public override void Update(float deltaTime) {
            if (mPlayer != null) {
                BattleDeathmatch battle = mPlayer.GetBattle() as BattleDeathmatch;
                if (battle != null) {
                    // Remaining time is the battle's respawn time minus how long the unit has been
                    // in its death state. With 5 and 3.2 this gives 1.8, which the ceiling shows
                    // as 2.
                    float delta = battle.GetRespawnTime() - mPlayer.GetUnit().GetDeathStateDelta();
                    // use 1 to prevent value jumping over Mathf.CeilToInt alignment
                    delta = Mathf.Max(delta, 1f);
                    mText.text = string.Format(TextDataManager.Instance.GetData(10296), Mathf.CeilToInt(delta).ToString("N0"));
                }
            }
        }

        public void SetPlayer(Player player) {
            mPlayer = player;
        }
    }
}
