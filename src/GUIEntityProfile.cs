/*
 * Shows the profile window with six tab buttons and swaps a sub-screen in the GUI system for
 * whichever tab is active. Initialise clones the prefab and looks up each button by a name taken
 * from a table indexed by the Tab value. It wires click and hover handlers, sets each title from a
 * text id, and opens the Character tab. SetTab highlights the chosen button, removes the
 * sub-screens and money bar, adds the entity for that tab, then adds a money bar if none exists.
 * Hovering highlights any tab, and leaving a tab unhighlights it only when it is not the current
 * one.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace CS {

    public class GUIEntityProfile : GUIEntity {

        /// <summary>
        /// Values 0 to 5 index mTabs, mTabTitles, mTabImages and the name and title tables; Count
        /// sizes the arrays, and None (-1) means no tab is open yet.
        /// </summary>
        public enum Tab {
            None            = -1,
            Character       = 0,
            Badge           = 1,
            Talent          = 2,
            Weapon          = 3,
            Melee           = 4,
            Vehicle         = 5,

            Count           = 6,
        };

        protected GameObject            mWindow                                 = null;
        protected Button[]              mTabs                                   = new Button[(int)Tab.Count];
        protected Text[]                mTabTitles                              = new Text[(int)Tab.Count];
        protected Image[]               mTabImages                              = new Image[(int)Tab.Count];

        /// <summary>
        /// Starting at None makes the SetTab(Tab.Character) call at the end of Initialise pass the
        /// change check, so the first tab is actually opened.
        /// </summary>
        protected Tab                   mTab                                    = Tab.None;

        public override void Initialise() {
            mWindow = Object.Instantiate(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("Profile"));
            mWindow.transform.SetParent(GUISystem.Instance.GetGUIRoot().transform, false);

            // Order must follow the Tab enum, for example index 3 must be "Button_Weapon" for
            // Tab.Weapon, or clicks open the wrong screen.
            string[] names      = {
                "Button_Character",
                "Button_Badge",
                "Button_Talent",
                "Button_Weapon",
                "Button_Melee",
                "Button_Vehicle"
            };

            // Text ids for the tab titles, in the same enum order as the button names.
            uint[] titles       = {
                15201,
                15202,
                15203,
                17000,
                17005,
                17001
            };

            for (int i = 0; i < (int)Tab.Count; ++i) {
                // The loop counter is copied into a local on each pass so that every listener
                // captures its own tab; capturing i directly would leave all the closures sharing
                // one variable, which ends at Count.
                Tab tab             = (Tab)i;
                mTabs[i]            = mWindow.transform.Find(names[i]).GetComponent<Button>();                

                mTabs[i].gameObject.AddComponent<ButtonSoundHandler>();
                mTabs[i].onClick.AddListener(() => { SetTab(tab); });
                mTabs[i].gameObject.AddComponent<PointerEnterHandler>().handler.AddListener((PointerEventData a) => { HandleTabPointerEnter(tab); });
                mTabs[i].gameObject.AddComponent<PointerExitHandler>().handler.AddListener((PointerEventData a) => { HandleTabPointerExit(tab); });
                
                mTabTitles[i]       = mTabs[i].transform.Find("Text").GetComponent<Text>();
                mTabTitles[i].text  = TextDataManager.Instance.GetData(titles[i]);
                mTabImages[i]       = mTabs[i].transform.Find("Image").GetComponent<Image>();
            }

            // Opens the Character tab, which also applies the initial highlighting and adds the
            // money bar.
            SetTab(Tab.Character);
        }

        public override void Destroy() {
            // The sub-screens and money bar are removed before the window itself, so none of them
            // outlive the profile.
            ClearEntitiesReferenced();
            Object.Destroy(mWindow);            
        }

        public override void Update(float deltaTime) {

        }

        public void SetVisible(bool visible) {
            mWindow.SetActive(visible);
        }

        public void SetTab(Tab tab) {
            // Clicking the tab that is already open does nothing, so its screen is not rebuilt.
            if (mTab != tab) {
                mTab                                                    = tab;

                for (int i = 0; i < (int)Tab.Count; ++i) {
                    // Every tab is repainted, so the previous tab loses its highlight even if the
                    // pointer still hovers over it.
                    SetTabHighlighting((Tab)i, (i == (int)mTab));
                }

                // The previous tab's screen and the money bar are cleared before the new screen is
                // added.
                ClearEntitiesReferenced();

                if (mTab == Tab.Character) {                    
                    GUISystem.Instance.AddEntity<GUIEntityCharacter>();
                }
                else if (mTab == Tab.Badge) {                   
                    GUISystem.Instance.AddEntity<GUIEntityBadge>();
                }
                else if (mTab == Tab.Talent) {
                    GUISystem.Instance.AddEntity<GUIEntityTalent>();
                }
                else if (mTab == Tab.Weapon) {
                    GUISystem.Instance.AddEntity<GUIEntityCustomizableWeapon>();
                }
                else if (mTab == Tab.Vehicle) {
                    GUISystem.Instance.AddEntity<GUIEntityCustomizableVehicle>();
                }
                else if (mTab == Tab.Melee) {                   
                    GUISystem.Instance.AddEntity<GUIEntityCustomizableMelee>();
                }

                // A money bar is added only if none is found, and only the Character and Weapon
                // tabs give it a title here; the Weapon tab shows materials instead of money.
                GUIEntityMoneyBar moneyBar  = GUISystem.Instance.GetEntity<GUIEntityMoneyBar>();

                if (moneyBar == null) {
                    moneyBar                = GUISystem.Instance.AddEntity<GUIEntityMoneyBar>();

                    if (mTab == Tab.Character) {
                        moneyBar.SetTitleName(TextDataManager.Instance.GetData(10082));
                    }
                    else if (mTab == Tab.Weapon) {
                        moneyBar.SetTitleName(TextDataManager.Instance.GetData(10046));
                        moneyBar.ShowMoney(false);
                        moneyBar.ShowMaterial(true);
                    }                    
                }
            }
        }

        /// <summary>
        /// The selected look uses the select sprite and dark text and image at alpha 204 of 255,
        /// about 80 percent; the normal look uses the normal sprite with white.
        /// </summary>
        protected void SetTabHighlighting(Tab tab, bool highlighting) {
            if (highlighting) {
                mTabs[(int)tab].image.sprite    = AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<Sprite>("CS_UI_PlayerInfo_Button_Tab_Select");
                mTabTitles[(int)tab].color      = new Color32(0, 0, 0, 204);
                mTabImages[(int)tab].color      = new Color32(0, 0, 0, 204);
            }
            else {                
                mTabs[(int)tab].image.sprite    = AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<Sprite>("CS_UI_PlayerInfo_Button_Tab_Normal");
                mTabTitles[(int)tab].color      = Color.white;
                mTabImages[(int)tab].color      = Color.white;
            }
        }

        protected void ClearEntitiesReferenced() {
            GUISystem.Instance.RemoveEntity<GUIEntityCharacter>();
            GUISystem.Instance.RemoveEntity<GUIEntityTalent>();
            GUISystem.Instance.RemoveEntity<GUIEntityBadge>();
            GUISystem.Instance.RemoveEntity<GUIEntityCustomizableItem>();
            GUISystem.Instance.RemoveEntity<GUIEntityMoneyBar>();
        }

        /// <summary>
        /// Hover highlights a tab even when it is not selected; the click is what changes mTab.
        /// </summary>
        protected void HandleTabPointerEnter(Tab tab) {
            SetTabHighlighting(tab, true);
        }

        protected void HandleTabPointerExit(Tab tab) {
            // The current tab keeps its highlight when the pointer leaves.
            if (mTab != tab) {
                SetTabHighlighting(tab, false);
            }            
        }
    }
}
