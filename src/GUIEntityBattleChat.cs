using UnityEngine;
using UnityEngine.UI;

namespace CS
{
    /// <summary>
    /// GUI entity for battle chat.
    /// </summary>
    /// <seealso cref="CS.GUIEntity"/>
    [AddComponentMenu("")]
    public class GUIEntityBattleChat : GUIEntity
    {
        #region Instance member

        protected GameObject mWindow;
        /// <summary>
        /// Header portion for whisper.
        /// </summary>
        protected GameObject mInputHeaderGroup;
        /// <summary>
        /// Whisper header name.
        /// </summary>
        protected Text mInputHeader;
        protected InputField mInput;
        /// <summary>
        /// Whether or not to ignore focus.
        /// @note Focus change on InputField.OnEndeEdit callback be done one LateUpdate, however other user may check focus on Update.
        /// </summary>
        protected bool mDeactivateThisFrame;
        /// <summary>
        /// Whisper target.
        /// </summary>
        protected ChatCache.Chatter mChannel;
        /// <summary>
        /// Constructor.
        /// </summary>
        public GUIEntityBattleChat()
            : base()
        {
        }

        #region GUIEntity

        /// <summary>
        /// Initialize.
        /// </summary>
        public override void Initialise()
        {
            // Setup window.
            mWindow = GameObject.Instantiate(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("BattleChat")) as GameObject;
            mWindow.transform.SetParent(GUISystem.Instance.GetGUIRoot().transform, false);
            mInputHeaderGroup = mWindow.transform.Find("InputHeader").gameObject;
            Button buttonClose = mInputHeaderGroup.transform.Find("ButtonClose").GetComponent<Button>();
            buttonClose.gameObject.AddComponent<ButtonSoundHandler>();
            buttonClose.onClick.AddListener(this.HandleButtonInputHeaderCloseClicked);
            mInputHeader = mInputHeaderGroup.transform.Find("Title").GetComponent<Text>();
            mInput = mWindow.transform.Find("InputField").GetComponent<InputField>();
            // Limits the number of characters the field accepts to the chat message maximum.
            mInput.characterLimit = Defines.MAX_CHAT_MESSAGE_WSTR;
            mInput.onEndEdit.AddListener(this.HandleSubmit);
            // The window starts hidden and with no whisper target, so team chat is the default.
            SetFocus(false);
            SetChannel(null);
        }

        /// <summary>
        /// Destroy.
        /// </summary>
        public override void Destroy()
        {
            GameObject.Destroy(mWindow);
        }

        /// <summary>
        /// Update.
        /// </summary>
        /// <param name="deltaTime"></param>
        public override void Update(float deltaTime)
        {
        }

        /// <summary>
        /// LateUpdate.
        /// </summary>
        /// <param name="deltaTime"></param>
        public override void LateUpdate(float deltaTime)
        {
            // Cleared once per frame, so IsFocused stays true through the frame in which input was
            // submitted.
            mDeactivateThisFrame = false;
        }

        #endregion GUIEntity

        /// <summary>
        /// Whether or not to focused.
        /// </summary>
        public bool IsFocused()
        {
            // Reports focus for the rest of the submitting frame as well, so other code checking
            // on Update does not act on the same key press.
            return (mInput.isFocused || mDeactivateThisFrame);
        }

        /// <summary>
        /// Set focus.
        /// </summary>
        /// <param name="focus"></param>
        public void SetFocus(bool focus)
        {
            mWindow.SetActive(focus);
            if (focus)
            {
                mInput.ActivateInputField();
            }
        }

        /// <summary>
        /// Whisper to.
        /// </summary>
        public void Whisper(ChatCache.Chatter channel)
        {
            // The chatter is cached before the header is built from its stats.
            LocalPlayer.Instance.GetChatCache().CacheChatter(channel.mGUID, channel.mStats);
            if (!IsFocused())
            {
                SetFocus(true);
            }
            SetChannel(channel);
        }

        /// <summary>
        /// Set channel to whisper.
        /// </summary>
        /// <param name="channel">Whisper target.</param>
        protected void SetChannel(ChatCache.Chatter channel)
        {
            mChannel = channel;
            if (mChannel != null)
            {
                mInputHeaderGroup.SetActive(true);

                string name = TextDataManager.Instance.GetData(TextDefines.TEXT_WHISPER_INPUT_PREFIX, true);
                name += mChannel.mStats.mName;
                name += TextDataManager.Instance.GetData(TextDefines.TEXT_COLON, true);
                mInputHeader.text = Utility.GetColoredText(Defines.ColorWhisper, name);

                // The input field starts right after the end of the header text, so a longer name
                // leaves less room for input.
                float x = (mInputHeaderGroup.transform as RectTransform).anchoredPosition.x + (mInputHeader.rectTransform.anchoredPosition.x + mInputHeader.preferredWidth);
                RectTransform inputTransform = mInput.transform as RectTransform;
                inputTransform.offsetMin = new Vector2(x, inputTransform.offsetMin.y);
            }
            else
            {
                mInputHeaderGroup.SetActive(false);

                // Without a whisper target the input field starts where the header would begin.
                float x = (mInputHeaderGroup.transform as RectTransform).anchoredPosition.x;
                RectTransform inputTransform = mInput.transform as RectTransform;
                inputTransform.offsetMin = new Vector2(x, inputTransform.offsetMin.y);
            }
        }

        /// <summary>
        /// Event handler for click on whisper target close button.
        /// </summary>
        protected void HandleButtonInputHeaderCloseClicked()
        {
            SetChannel(null);
            // Focus returns to the field after closing the whisper target, so typing can go on.
            mInput.ActivateInputField();
        }

        /// <summary>
        /// Event handler for submition.
        /// </summary>
        /// <param name="text">Input text.</param>
        protected void HandleSubmit(string text)
        {
            // End of edit also fires when focus is lost; only an edit ended with Return is sent.
            if (Input.GetKey(KeyCode.Return))
            {
                SubmitChat(text);
            }
        }

        /// <summary>
        /// Submit chat message.
        /// </summary>
        /// <param name="text">Content.</param>
        protected void SubmitChat(string text)
        {
            if (!string.IsNullOrEmpty(text))
            {
                if (mChannel != null)
                {
                    GUIEntityChat.RequestChat(ChatChannel.CC_WHISPER, text, mChannel);
                }
                else
                {
                    RequestBattleChat(BattleChatChannel.BCC_TEAM, text);
                }
                // The text is cleared only when something was sent, but the window always closes.
                mInput.text = string.Empty;
            }
            SetFocus(false);
            // Set after closing so IsFocused still holds for this frame.
            mDeactivateThisFrame = true;
        }

        /// <summary>
        /// Request Chat.
        /// </summary>
        /// <param name="channel">Channel.</param>
        /// <param name="msg">Content.</param>
        public static void RequestBattleChat(BattleChatChannel channel, string msg)
        {
            NetPacket packet = new NetPacket();
            // Fields are written as command, channel, then message, and the header is updated
            // after all pushes.
            packet.Push((ushort)NetMessage.MSG_BATTLE_CHAT);
            packet.Push((ushort)channel);
            packet.Push(msg);
            packet.UpdateHeader();
            ServerProxyManager.Instance.GetBattleTcpServerProxy().Send(packet.Base);
        }

        #endregion
    }
}
