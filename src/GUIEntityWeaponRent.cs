/*
 * Shows a window listing rentable weapon skins and rents one at a fixed gold price. Initialise
 * builds the window, adds one Item per id in Weapons laid out left to right, and wires the close
 * and rent buttons. The rent button opens a confirmation message box; on OK the player's gold is
 * checked locally, a rent request is sent to the world server, and the window removes itself.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CS
{
    public class GUIEntityWeaponRent : GUIEntity
    {
        /// <summary>
        /// Skin ids shown in the list; each becomes one Item, and the array order is the
        /// left-to-right order on screen.
        /// </summary>
        public static uint[] Weapons = { 10006, 10206, 10406, 10606, 10806, 11006, 11207, 11406, 11607, 11806, 12006 };

        /// <summary>
        /// Keeps no state: Setup instantiates one item prefab under the given parent and fills it,
        /// and the item object lives as a child of that parent.
        /// </summary>
        public class Item
        {
            public Item()
            {
            }

            public void Setup(RectTransform parent, Vector2 location, uint skin)
            {
                SkinData data = SkinDataManager.Instance.GetData(skin);

                GameObject itemObj = GameObject.Instantiate(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("WeaponRentItem"));
                // worldPositionStays is false so the item keeps its prefab layout before its
                // anchored position is set.
                itemObj.transform.SetParent(parent, false);
                (itemObj.transform as RectTransform).anchoredPosition = location;
                itemObj.transform.Find("Name").GetComponent<Text>().text = data.mName;
                itemObj.transform.Find("Icon").GetComponent<Image>().sprite = AssetBundleManager.Instance.Retrieve(AssetBundleNames.Icon).GetAsset<Sprite>(data.mIcon);
                itemObj.transform.Find("Wealth").GetComponent<Text>().text = TextDataManager.Instance.GetData(15173, true);
                // Each row pairs a skin attribute name plus a colon with a fixed text entry; the
                // values come from text data, not from the skin's own data.
                itemObj.transform.Find("Title_0").GetComponent<Text>().text = TextDataManager.Instance.GetData(Utility.GetSkinAttributeName(SkinAttribute.SA_MONEY_BONUS), true) + TextDataManager.Instance.GetData(TextDefines.TEXT_COLON, true);
                itemObj.transform.Find("Data_0").GetComponent<Text>().text = TextDataManager.Instance.GetData(15174, true);
                itemObj.transform.Find("Title_1").GetComponent<Text>().text = TextDataManager.Instance.GetData(Utility.GetSkinAttributeName(SkinAttribute.SA_CAPACITY), true) + TextDataManager.Instance.GetData(TextDefines.TEXT_COLON, true);
                itemObj.transform.Find("Data_1").GetComponent<Text>().text = TextDataManager.Instance.GetData(15175, true);
                itemObj.transform.Find("Title_2").GetComponent<Text>().text = TextDataManager.Instance.GetData(Utility.GetSkinAttributeName(SkinAttribute.SA_DAMAGE), true) + TextDataManager.Instance.GetData(TextDefines.TEXT_COLON, true);
                itemObj.transform.Find("Data_2").GetComponent<Text>().text = TextDataManager.Instance.GetData(15176, true);
            }
        };

        protected GameObject mWindow = null;
        protected RectTransform mItemGroup = null;

        public GUIEntityWeaponRent()
        {
        }

        public override void Initialise()
        {
            mWindow = GameObject.Instantiate(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("WeaponRent"));
            mWindow.transform.SetParent(GUISystem.Instance.GetGUIRoot().transform, false);

            Button buttonClose = mWindow.transform.Find("Panel/ButtonClose/Button").GetComponent<Button>();
            buttonClose.gameObject.AddComponent<ButtonSoundHandler>();
            buttonClose.onClick.AddListener(HandleButtonCloseClicked);

            // The same rent price is shown in the description and on the rent button.
            mWindow.transform.Find("Panel/Description/Price").GetComponent<Text>().text = Defines.WEAPON_RENT_PRICE.ToString();
            mWindow.transform.Find("Panel/Description/Text").GetComponent<Text>().text = TextDataManager.Instance.GetData(15172, true);
            mItemGroup = mWindow.transform.Find("Panel/Scroll View/Viewport/Content") as RectTransform;

            {
                Button button = mWindow.transform.Find("Panel/ButtonYellow").GetComponent<Button>();
                button.gameObject.AddComponent<ButtonSoundHandler>();
                button.onClick.AddListener(HandleButtonRentClicked);
                button.transform.Find("Text").GetComponent<Text>().text = TextDataManager.Instance.GetData(TextDefines.TEXT_PURCHASE, true);
                button.transform.Find("Price").GetComponent<Text>().text = Defines.WEAPON_RENT_PRICE.ToString();
            }

            {
                // Items start at x 33 and step 247 apart; with the 11 ids in Weapons, x ends at 33
                // + 11 × 247 = 2750, and that becomes the content width so the scroll view reaches
                // the last item.
                float x = 33.0f;
                foreach (uint skin in Weapons)
                {
                    Item item = new Item();
                    item.Setup(mItemGroup, new Vector2(x, 0.0f), skin);
                    x += 247.0f;
                }
                mItemGroup.sizeDelta = new Vector2(x, mItemGroup.sizeDelta.y);
            }
        }

        public override void Destroy()
        {
            GameObject.Destroy(mWindow);
        }

        public override void Update(float deltaTime)
        {
        }

        protected void HandleButtonCloseClicked()
        {
            GUISystem.Instance.RemoveEntity<GUIEntityWeaponRent>();
        }

        protected void HandleButtonRentClicked()
        {
            long cost = Defines.WEAPON_RENT_PRICE;
            // The confirmation text nests the gold name and the comma-grouped price inside the
            // confirmation format; the result handler is attached to the returned box.
            Messagebox messagebox = MessageboxManager.Instance.Show(string.Format(TextDataManager.Instance.GetData(10097, true), string.Format(TextDataManager.Instance.GetData(TextDefines.TEXT_NAME_X_COUNT, true), TextDataManager.Instance.GetData(Utility.GetCurrencyName(CurrencyType.CRT_GOLD), true), cost.ToString("N0"))), Messagebox.Buttons.None);
            messagebox.HandleResult += HandleRentConfirm;
        }

        protected void HandleRentConfirm(Messagebox.Result res, object data)
        {
            if (res == Messagebox.Result.OK)
            {
                long cost = Defines.WEAPON_RENT_PRICE;
                // With too little gold an error box is shown and the window stays open; no request
                // is sent.
                if (LocalPlayer.Instance.GetMoney(CurrencyType.CRT_GOLD) < cost)
                {
                    MessageboxManager.Instance.Show(string.Format(TextDataManager.Instance.GetData(TextDefines.TEXT_NOT_ENOUGH_MONEY, true), TextDataManager.Instance.GetData(Utility.GetCurrencyName(CurrencyType.CRT_GOLD), true)), Messagebox.Buttons.OK);
                    return;
                }

                RequestWeaponRent();
                GUISystem.Instance.RemoveEntity<GUIEntityWeaponRent>();
            }
        }

        /// <summary>
        /// Static, so it can be called without an open window. The packet carries only the message
        /// id, and UpdateHeader runs after the last Push, before the packet is sent.
        /// </summary>
        public static void RequestWeaponRent()
        {
            NetPacket packet = new NetPacket();
            packet.Push((ushort)NetMessage.MSG_WEAPON_RENT);
            packet.UpdateHeader();
            ServerProxyManager.Instance.GetWorldServerProxy().Send(packet.Base);
        }
    }
}
