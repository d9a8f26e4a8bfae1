/*
 * Adds a battle-screen button that closes the inventory if it is open and otherwise opens the
 * local player's settings. Initialise loads the EscapeBattle window under the GUI root and
 * attaches a pointer-up handler to its escbattle image. Destroy removes the window, and the
 * handler on its child goes with it.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace CS
{
    /// <summary>
    /// 行動ガイド GUI の表示担当です。
    /// </summary>
    /// <seealso cref="CS.GUIEntity" />
    [AddComponentMenu("")]
    public class GUIEntityActionEscBattle : GUIEntity
    {
        #region Instance members

        protected GameObject mWindow;
        protected LocalController mLocal;
        protected Image mIconBattle;
        /// <summary>
        /// インスタンスを初期化します。
        /// </summary>
        public GUIEntityActionEscBattle()
            : base()
        {
        }

        /// <summary>
        /// 初期化処理を行います。
        /// </summary>
        public override void Initialise()
        {
            // Setup window.
            mWindow = GameObject.Instantiate(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("EscapeBattle")) as GameObject;
            mWindow.transform.SetParent(GUISystem.Instance.GetGUIRoot().transform, false);
            mIconBattle = mWindow.transform.Find("escbattle").GetComponent<Image>();
            mIconBattle.gameObject.AddComponent<PointerUpHandler>().handler.AddListener(this.HandlePointerUp);

         

        }

        /// <summary>
        /// Runs when the pointer is released over the icon. An open inventory takes precedence, so
        /// the first press closes it and a second press opens settings.
        /// </summary>
        protected void HandlePointerUp(PointerEventData eventData) {
           
            GUIEntityInventory Inventory = GUISystem.Instance.GetEntity<GUIEntityInventory>();
            // The cast gives null outside battle stages, so there, with no inventory open, a press
            // does nothing.
            StageBattle stage = StageManager.Instance.GetCurrentStage() as StageBattle;

            if (Inventory != null)
            { 
                GUISystem.Instance.RemoveEntity<GUIEntityInventory>();  
            }
            else if (stage != null)
            {
                // The controller comes from the current stage rather than from mLocal, so this
                // path does not depend on SetLocal having been called.
                LocalController controller = stage.GetLocalController();
                controller.OpenSetting();
            }
        }
        /// <summary>
        /// 表示するプレイヤーをセットします。
        /// </summary>
        /// <param name="controller">ローカルプレイヤーの制御。</param>
        public void SetLocal(LocalController controller)
        {
            mLocal = controller;
            Refresh();
        }

        /// <summary>
        /// GUI の表示を更新します。
        /// </summary>
        public void Refresh()
        {
        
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
            
        }

        #endregion
    }
}
