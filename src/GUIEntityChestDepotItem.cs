/*
 * Wraps one depot entry: a clickable widget for a single chest kind that shows its quality colour,
 * icon, name and owned count, and on click opens the chest-opening screen for one chest of that
 * kind. Setup instantiates the widget under the given parent, wires the pointer and click handlers
 * and fills it through Refresh; the owner calls Destroy on it before each rebuild. The OpeningBox
 * flag lets each built item start at most one successful opening.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace CS
{
    public partial class GUIEntityChest
    {
        public class DepotItem
        {
            protected GameObject mGroup;
            protected Button mButton;
            protected Image mQuality;
            protected Image mIcon;
            protected Text mName;
            protected Text mCount;
            protected HighlightingWidget mOpenBGHighlighting;
            protected HighlightingWidget mOpenTextHighlighting;

            protected uint mKind;
            /// <summary>
            /// True from Setup until this item starts an opening; the fresh item created by the
            /// next depot rebuild starts true again.
            /// </summary>
            protected bool mOpeningBox;
            protected bool OpeningBox
            {
                get { return mOpeningBox; }
                set { mOpeningBox = value; }
            }

            public void Setup(uint kind, Transform parent, Vector2 location)
            {
                OpeningBox = true;

                mKind = kind;
                mGroup = GameObject.Instantiate(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("ChestDepotItem")) as GameObject;
                mGroup.transform.SetParent(parent, false);
                (mGroup.transform as RectTransform).anchoredPosition = location;

                mButton = mGroup.GetComponent<Button>();
                mButton.gameObject.AddComponent<ButtonSoundHandler>();
                mButton.gameObject.AddComponent<PointerEnterHandler>().handler.AddListener(HandlePointerEnter);
                mButton.gameObject.AddComponent<PointerExitHandler>().handler.AddListener(HandlePointerExit);
                mButton.onClick.AddListener(HandleClicked);
                mQuality = mGroup.transform.Find("Item/Quality").GetComponent<Image>();
                mIcon = mGroup.transform.Find("Item/Icon").GetComponent<Image>();
                mName = mGroup.transform.Find("Item/Name").GetComponent<Text>();
                mCount = mGroup.transform.Find("Item/Count").GetComponent<Text>();

                Image bg = mGroup.transform.Find("Item/OpenBG").GetComponent<Image>();
                mOpenBGHighlighting = bg.gameObject.AddComponent<HighlightingWidget>();

                Text open = mGroup.transform.Find("Item/OpenBG/Text").GetComponent<Text>();
                open.text = TextDataManager.Instance.GetData(10070);
                mOpenTextHighlighting = open.gameObject.AddComponent<HighlightingWidget>();

                Refresh();
            }

            public void Destroy()
            {
                GameObject.Destroy(mGroup);
            }

            protected void Refresh()
            {
                ChestData chest = ChestDataManager.Instance.GetData(mKind);
                mQuality.color = Utility.GetQualityColor((Quality)chest.mQuality);
                mIcon.sprite = AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<Sprite>(chest.mIcon);
                mName.text = chest.mName;
                uint numChests = LocalPlayer.Instance.GetDepot().GetNumChests(mKind);
                // The count is read once at Setup, so three chests of this kind show x3 until the
                // parent rebuilds the depot.
                mCount.text = "x" + numChests.ToString();
            }

            protected void HandlePointerEnter(PointerEventData eventData)
            {
                mOpenBGHighlighting.SetHighlighting(true, false);
                mOpenTextHighlighting.SetHighlighting(true, false);
            }

            protected void HandlePointerExit(PointerEventData eventData)
            {
                mOpenBGHighlighting.SetHighlighting(false, false);
                mOpenTextHighlighting.SetHighlighting(false, false);
            }

            protected void HandleClicked()
            {
                if (!OpeningBox)
                {
                    return;
                }

                // The depot is queried again at click time because the chest may be gone since the
                // list was built. If none is left, message 10098 is shown and the flag stays set.
                Chest chest = LocalPlayer.Instance.GetDepot().GetChestByKind(mKind);
                if (chest == null)
                {
                    MessageboxManager.Instance.Show(TextDataManager.Instance.GetData(10098), Messagebox.Buttons.OK);
                    return;
                }

                // Any existing opening screen is removed first, so the new one starts as a fresh
                // entity.
                GUISystem.Instance.RemoveEntity<GUIEntityChestOpen2>();

                GUIEntityChestOpen2 entity = GUISystem.Instance.AddEntity<GUIEntityChestOpen2>();
                if (entity != null)
                {
                    // The flag is cleared only when the screen was actually created, so a failed
                    // add leaves the item clickable.
                    OpeningBox = false;
                    entity.Open(chest);
                }

                // The store panel is hidden even when the opening screen could not be added.
                GUIEntityChest parent = GUISystem.Instance.GetEntity<GUIEntityChest>();
                if (parent != null)
                {
                    parent.StoreUI(false);
                }
            }
        }
    }
}
