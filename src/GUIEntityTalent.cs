/*
 * Shows the talent selection window as a grid: each row is one talent slot, unlocked in steps of
 * five levels, and each column is one of the choices for that slot. Initialise wraps every prefab
 * button in an Item. It fills the items in the order of the talent data list, copies the player's
 * current talents into mTalents, and marks the chosen ones. A click on an item finds this window
 * through the GUI system and calls SelectTalent. SelectTalent checks the required level, updates
 * the local choice for that row, and sends only the slots that differ from the player's stored
 * talents to the world server.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace CS {

    public class GUIEntityTalent : GUIEntity, GUIEntity.IModal, GUIEntity.IPopup
    {
        /// <summary>
        /// Wraps one talent button; Setup must run before SetData, since SetData writes into the
        /// tooltip, icon and name components that Setup looks up.
        /// </summary>
        public class Item {
            protected Transform         mGroup                                  = null;
            protected Button            mButton                                 = null;
            protected TooltipTrigger    mTooltip                                = null;
            protected Image             mIcon                                   = null;
            protected Text              mName                                   = null;
            protected Image             mHighlighting                           = null;

            /// <summary>
            /// Holds the row (talent slot) this item belongs to, which the item passes back to
            /// SelectTalent on click.
            /// </summary>
            protected ushort            mIdx                                    = 0;
            protected TalentData        mTalent                                 = null;
            protected bool              mSelected                               = false;

            public void Setup(Transform group) {
                mGroup                  = group;
                mButton                 = mGroup.GetComponent<Button>();

                mButton.gameObject.AddComponent<ButtonSoundHandler>();
                mButton.onClick.AddListener(HandleClicked);
                mButton.gameObject.AddComponent<PointerEnterHandler>().handler.AddListener(HandlePointerEnter);
                mButton.gameObject.AddComponent<PointerExitHandler>().handler.AddListener(HandlePointerExit);

                mTooltip                = mButton.gameObject.AddComponent<TooltipTrigger>();
                mTooltip.tooltipName    = StandardTooltip.Name;

                

                mIcon                   = mGroup.Find("Icon").GetComponent<Image>();
                mName                   = mGroup.Find("Name").GetComponent<Text>();
                mHighlighting           = mButton.transform.Find("Highlighting").GetComponent<Image>();
            }

            public void SetData(ushort idx, TalentData talent) {
                mIdx                            = idx;
                mTalent                         = talent;

                // The tooltip shows the talent's name as title and its description as body.
                mTooltip.userData[StandardTooltip.DataTitle]            = talent.mName;
                mTooltip.userData[StandardTooltip.DataDescription]      = talent.mDescription;

                mIcon.sprite                    = AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<Sprite>(mTalent.mIcon);
                mName.text                      = mTalent.mName;
            }

            public void SetSelected(bool selected) {
                mSelected                       = selected;
                SetHighlighting(mSelected);
            }

            public ushort GetIndex() {
                return mIdx;
            }

            public TalentData GetTalent() {
                return mTalent;
            }

            /// <summary>
            /// Hover and selection share one look: a white icon, dark name text and the highlight
            /// image.
            /// </summary>
            protected void SetHighlighting(bool highlighting) {
                if (highlighting) {

                    mIcon.color                 = Color.white;
                    mName.color                 = new Color32(0, 0, 0, 204);
                    mHighlighting.enabled       = true;
                }
                else {
                    
                    // The unselected look dims the icon slightly and gives the name a pale tint at
                    // alpha 204.
                    mIcon.color                 = new Color32(224, 225, 227, 255);
                    mName.color                 = new Color32(186, 204, 218, 204);
                    mHighlighting.enabled       = false;
                }
            }

            /// <summary>
            /// The item reaches its window through GUISystem rather than a stored reference; if no
            /// talent window is found, the click is ignored.
            /// </summary>
            protected void HandleClicked() {
                GUIEntityTalent gui             = GUISystem.Instance.GetEntity<GUIEntityTalent>();

                if (gui != null) {
                    gui.SelectTalent(mIdx, mTalent.mKind);
                }
            }

            protected void HandlePointerEnter(PointerEventData eventData) {
                SetHighlighting(true);
            }

            protected void HandlePointerExit(PointerEventData eventData) {
                // A selected item keeps its highlight when the pointer leaves.
                if (!mSelected) {
                    SetHighlighting(false);
                }                
            }
        }

        protected GameObject        mWindow                                 = null;

        /// <summary>
        /// One Item per slot and choice; mItems.Length / mTalents.Length gives the number of
        /// choices per row, for example 12 items over 4 slots gives 3.
        /// </summary>
        protected Item[,]           mItems                                  = new Item[Defines.NUM_TALENTS, Defines.NUM_AVAILABLE_TALENT_PER_LEVEL];
        /// <summary>
        /// Holds the talent kind currently chosen for each slot, which RequestUpdateTalent compares
        /// with the player's stored talents.
        /// </summary>
        protected uint[]            mTalents                                = new uint[Defines.NUM_TALENTS];

        public override void Initialise() {
            mWindow                             = Object.Instantiate(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("Talent"));
            mWindow.transform.SetParent(GUISystem.Instance.GetGUIRoot().transform, false);

            for (ushort i = 0; i < mTalents.Length; ++i) {
                Transform group                 = mWindow.transform.Find("Group_" + i);
                // Row i shows the level (i + 1) * 5 in the text template, so row 0 shows 5 and row
                // 2 shows 15.
                group.transform.Find("Level").GetComponent<Text>().text = string.Format(TextDataManager.Instance.GetData(15204), (i + 1) * 5);

                for (ushort j = 0; j < (mItems.Length / mTalents.Length); ++j) {
                    Item item                   = new Item();
                    item.Setup(group.Find("Item_" + j));

                    mItems[i, j]                = item;
                }
            }

            ushort k = 0;

            // Talents fill the grid in list order: entry k goes to row k / columns and column k %
            // columns, so with 3 columns entry 4 lands in row 1, column 1; this loop and Refresh
            // rely on the list holding exactly rows × columns entries.
            foreach (KeyValuePair<uint, TalentData> pair in TalentDataManager.Instance.GetDataList()) {
                int h                           = k / (mItems.Length / mTalents.Length);
                int l                           = k % (mItems.Length / mTalents.Length);
                // The row h is passed as the index, so a later click reports which slot the talent
                // belongs to.
                mItems[h, l].SetData((ushort)h, pair.Value);
                ++k;
            }

            for (ushort m = 0; m < mTalents.Length; ++m) {
                // A copy, so choices stay local until they are compared and sent.
                mTalents[m]                     = LocalPlayer.Instance.GetPlayerInfo().mTalents[m];
            }

            Refresh();
        }

        public override void Destroy() {
            Object.Destroy(mWindow);
        }

        public override void Update(float deltaTime) {

        }

        public void Refresh() {
            for (ushort i = 0; i < mTalents.Length; ++i) {
                for (ushort j = 0; j < (mItems.Length / mTalents.Length); ++j) {
                    // An item is selected when its talent kind equals the kind chosen for its row.
                    mItems[i, j].SetSelected(mTalents[i] == mItems[i, j].GetTalent().mKind);
                }
            }
        }

        public void SelectTalent(ushort idx, uint talent) {            
            TalentData talentData                   = TalentDataManager.Instance.GetData(talent);

            if (talentData != null) {
                // The talent is applied only if the player's level meets its requirement;
                // otherwise a system message is shown and nothing changes.
                if (LocalPlayer.Instance.GetPlayerInfo().mLevel >= talentData.mLevelRequired) {
                    mTalents[idx]                   = talent;

                    // Only the row of the changed slot is repainted.
                    for (ushort i = 0; i < (mItems.Length / mTalents.Length); ++i) {
                        mItems[idx, i].SetSelected(mTalents[idx] == mItems[idx, i].GetTalent().mKind);
                    }

                    RequestUpdateTalent();
                }
                else {
                    GUIEntitySystemMessage  gui             = GUISystem.Instance.GetEntity<GUIEntitySystemMessage>();

                    if (gui != null) {
                        gui.Pop(TextDataManager.Instance.GetData(15250), Defines.SystemMessageNormal, true);
                    }
                }
            }
        }

        /// <summary>
        /// Builds a list of slot and kind pairs for the slots whose local choice differs from the
        /// player info, and sends nothing when none differ.
        /// </summary>
        protected void RequestUpdateTalent() {
            List<KeyValuePair<ushort, uint>> changes        = new List<KeyValuePair<ushort, uint>>();

            for (ushort i = 0; i < mTalents.Length; ++i) {
                if (mTalents[i] != LocalPlayer.Instance.GetPlayerInfo().mTalents[i]) {
                    changes.Add(new KeyValuePair<ushort, uint>(i, mTalents[i]));
                }                
            }

            if (changes.Count > 0) {
                RequestUpdateTalent(changes);
            }
        }

        /// <summary>
        /// Packet layout: a ushort 171, a ushort count, then for each change a ushort slot followed
        /// by a uint talent kind; UpdateHeader runs after all fields are pushed and before the
        /// packet goes to the world server.
        /// </summary>
        public static void RequestUpdateTalent(List<KeyValuePair<ushort, uint>> talents) {
            NetPacket packet    = new NetPacket();

            packet.Push((ushort)171);
            packet.Push((ushort)talents.Count);

            foreach (KeyValuePair<ushort, uint> pair in talents) {
                packet.Push(pair.Key);
                packet.Push(pair.Value);
            }

            packet.UpdateHeader();

            ServerProxyManager.Instance.GetWorldServerProxy().Send(packet.Base);
        }
    }
}
