/*
 * Shows a name-entry window for creating a player, checks the name locally and sends a create
 * request to the world server. HandleCreatePlayer takes the server's result. The Create button is
 * disabled while a request is pending; it is re-enabled on failure, and the window is removed on
 * success.
 */
namespace CS
{
    public class GUIEntityCreatePlayer : GUIEntity
    {
        protected UnityEngine.GameObject mWindow;
        protected UnityEngine.UI.InputField mEditor;
        protected UnityEngine.UI.Button mButtonCreate;

        public override void Initialise()
        {
            // create
            mWindow = UnityEngine.Object.Instantiate<UnityEngine.GameObject>(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<UnityEngine.GameObject>("CreatePlayer"));
            mWindow.transform.SetParent(GUISystem.Instance.GetGUIRoot().transform, false);
            // As the first child of the GUI root, the window is drawn behind the other GUI
            // entities.
            mWindow.transform.SetAsFirstSibling();

            // texts
            UnityEngine.UI.Text titleText = mWindow.transform.Find("Panel/Title").GetComponent<UnityEngine.UI.Text>();
            titleText.text = TextDataManager.Instance.GetData(10120);

            UnityEngine.UI.Text descriptionText = mWindow.transform.Find("Panel/Description").GetComponent<UnityEngine.UI.Text>();
            descriptionText.text = TextDataManager.Instance.GetData(10121);

            mEditor = mWindow.transform.Find("Panel/InputField").GetComponent<UnityEngine.UI.InputField>();
            // characterLimit counts characters in the field, while the length check on Create
            // counts encoded bytes, so both limits apply.
            mEditor.characterLimit = Defines.MAX_PLAYER_NAME_WSTR;

            UnityEngine.UI.Text placeHolder = mEditor.transform.Find("Placeholder").GetComponent<UnityEngine.UI.Text>();
            placeHolder.text = TextDataManager.Instance.GetData(10122);

            // button
            mButtonCreate = mWindow.transform.Find("Panel/ButtonCreate").GetComponent<UnityEngine.UI.Button>();
            Utility.AssembleStandardButton(mButtonCreate, TextDataManager.Instance.GetData(10123));
            mButtonCreate.onClick.AddListener(HandleButtonCreateClicked);
        }

        public override void Destroy()
        {
            UnityEngine.Object.Destroy(mWindow);
        }

        /// <summary>
        /// ERR_NULL means success. An existing name gets its own message, any other code gets the
        /// generic unknown-error text, and both are placed into message 10126.
        /// </summary>
        public void HandleCreatePlayer(NetErrorCode res)
        {
            if (res != NetErrorCode.ERR_NULL)
            {
                string resText = string.Empty;
                if (res == NetErrorCode.ERR_PLAYER_ALREADY_EXIST)
                {
                    resText = TextDataManager.Instance.GetData(10127);
                }
                else
                {
                    resText = TextDataManager.Instance.GetData(TextDefines.TEXT_ERROR_UNKNOWN);
                }
                MessageboxManager.Instance.Show(string.Format(TextDataManager.Instance.GetData(10126), resText)
                    , Messagebox.Buttons.None);

                // re-enable
                mButtonCreate.interactable = true;
            }
            else // success
            {
                // close self
                GUISystem.Instance.RemoveEntity<GUIEntityCreatePlayer>();
            }
        }

        #region Events
        protected void HandleButtonCreateClicked()
        {
            // check name
            string name = mEditor.text;
            // Trimming first makes a name made only of whitespace count as empty.
            name = name.Trim();

            if (string.IsNullOrEmpty(name))
            {
                MessageboxManager.Instance.Show(TextDataManager.Instance.GetData(10124), Messagebox.Buttons.None);
                return;
            }

            // Length is measured in bytes under Encoding.Default, not in characters. A character
            // that encodes to two bytes counts twice; for example, four such characters count as
            // 8. Too short, too long and empty names all show message 10124.
            int nameLength = System.Text.Encoding.Default.GetByteCount(name);
            if (nameLength < Defines.MIN_PLAYER_NAME_STR || nameLength > Defines.MAX_PLAYER_NAME_STR)
            {
                MessageboxManager.Instance.Show(TextDataManager.Instance.GetData(10124), Messagebox.Buttons.None);
                return;
            }

            // valid?
            if (!BlockedTextDataManager.Instance.IsValid(name))
            {
                // A name that fails the blocked-text check is rejected with message 10125 before
                // any request is sent.
                MessageboxManager.Instance.Show(TextDataManager.Instance.GetData(10125), Messagebox.Buttons.None);
                return;
            }


            RequestCreate(name);
            // The button stays disabled until HandleCreatePlayer gets the reply, so further clicks
            // send no duplicate request.
            mButtonCreate.interactable = false;
        }
        #endregion

        #region Requests
        public static void RequestCreate(string name)
        {
            NetPacket packet = new NetPacket();

            packet.Push((ushort)NetMessage.MSG_PLAYER_CREATE);
            packet.Push(name);

            packet.UpdateHeader();

            // send to world-server
            ServerProxyManager.Instance.GetWorldServerProxy().Send(packet.Base);
        }
        #endregion
    }

}
