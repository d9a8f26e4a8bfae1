/*
 * Builds a chat window from the GUI asset bundle with two views: a full panel holding the
 * scrolling party and whisper history and an input line, and a mini panel that shows only the
 * latest chat. Chats and system messages are appended as colored rich text to one TextEx. Each
 * name is appended with its ChatCache.Chatter as a link, so clicking a name opens a social menu at
 * the cursor. The menu stores that chatter in mSocialTarget and can request stats, send a party
 * invite or start a whisper, which sets mWhisperTarget and switches the channel. Submitted text is
 * sent to the world server on the current channel. Initialise must run first, because the instance
 * handlers use the objects it looks up.
 */
namespace CS
{
    public class GUIEntityChat : GUIEntity
    {
        protected UnityEngine.GameObject mWindow;
        protected UnityEngine.GameObject mPanel;
        protected UnityEngine.UI.ScrollRect mMessageFrame;
        protected UnityEngine.RectTransform mMessageGroup;
        protected TextEx mMessage;
        protected UnityEngine.GameObject mInputHeaderGroup;
        protected UnityEngine.UI.Text mInputHeader;
        protected UnityEngine.UI.InputField mInput;
        protected UnityEngine.GameObject mSocialMenu;
        protected UnityEngine.GameObject mMiniPanel;
        protected UnityEngine.UI.Text mMiniMessage;
        protected bool mMinimized;
        protected ChatCache.Chatter mWhisperTarget;
        protected ChatCache.Chatter mSocialTarget;

        /// <summary>
        /// CC_COUNT is only a starting value; Initialise ends with SetChannel(CC_PARTY), and
        /// SetChannel is the only place that changes this field.
        /// </summary>
        protected ChatChannel mChannel = ChatChannel.CC_COUNT;

        public override void Initialise()
        {
            // create
            mWindow = UnityEngine.Object.Instantiate<UnityEngine.GameObject>(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<UnityEngine.GameObject>("Chat"));
            // Passing false for worldPositionStays keeps the prefab's local layout relative to the
            // GUI root.
            mWindow.transform.SetParent(GUISystem.Instance.GetGUIRoot().transform, false);

            // panel
            mPanel = mWindow.transform.Find("Panel").gameObject;

            // naming: ButtonFold
            UnityEngine.UI.Button foldButton = mPanel.transform.Find("ButtonFold").GetComponent<UnityEngine.UI.Button>();
            foldButton.gameObject.AddComponent<ButtonSoundHandler>();
            foldButton.onClick.AddListener(HandleButtonFoldClicked);

            // message view       
            mMessageFrame = mPanel.transform.Find("Scroll View").GetComponent<UnityEngine.UI.ScrollRect>();
            mMessageGroup = mMessageFrame.transform.Find("Viewport/Content") as UnityEngine.RectTransform;
            UnityEngine.RectTransform messageRoot = mMessageGroup.transform.Find("Message").GetComponent<UnityEngine.RectTransform>();
            mMessage = messageRoot.GetComponent<TextEx>();
            // Clicking a linked span in the history calls HandleLinkClicked with the object that
            // was passed to Append for that span.
            mMessage.onLinkClick.AddListener(HandleLinkClicked);

            // input header
            mInputHeaderGroup = mPanel.transform.Find("InputPanel/InputHeader").gameObject;

            // naming: ButtonClose
            UnityEngine.UI.Button inputHeaderCloseButton = mInputHeaderGroup.transform.Find("ButtonClose").GetComponent<UnityEngine.UI.Button>();
            inputHeaderCloseButton.gameObject.AddComponent<ButtonSoundHandler>();
            inputHeaderCloseButton.onClick.AddListener(HandleButtonInputHeaderCloseClicked);

            mInputHeader = mInputHeaderGroup.transform.Find("Title").GetComponent<UnityEngine.UI.Text>();

            // input
            mInput = mPanel.transform.Find("InputPanel/InputField").GetComponent<UnityEngine.UI.InputField>();
            mInput.characterLimit = Defines.MAX_CHAT_MESSAGE_WSTR;
            mInput.onEndEdit.AddListener(HandleSubmit);

            // naming: ButtonSend
            UnityEngine.UI.Button buttonSend = mPanel.transform.Find("InputPanel/ButtonSend").GetComponent<UnityEngine.UI.Button>();
            Utility.AssembleStandardButton(buttonSend, TextDataManager.Instance.GetData(10286));
            buttonSend.onClick.AddListener(HandleButtonSendClicked);

            // social menu
            mSocialMenu = mPanel.transform.Find("SocialMenu").gameObject;

            // naming: MenuItem_0
            UnityEngine.UI.Button menuItem0 = mSocialMenu.transform.Find("MenuItem_0").GetComponent<UnityEngine.UI.Button>();
            Utility.AssembleStandardButton(menuItem0, TextDataManager.Instance.GetData(10262));
            menuItem0.onClick.AddListener(HandleMenuItemStatsClicked);

            // naming: MenuItem_1
            UnityEngine.UI.Button menuItem1 = mSocialMenu.transform.Find("MenuItem_1").GetComponent<UnityEngine.UI.Button>();
            Utility.AssembleStandardButton(menuItem1, TextDataManager.Instance.GetData(10200));
            menuItem1.onClick.AddListener(HandleMenuItemInviteClicked);

            // naming: MenuItem_2
            UnityEngine.UI.Button menuItem2 = mSocialMenu.transform.Find("MenuItem_2").GetComponent<UnityEngine.UI.Button>();
            Utility.AssembleStandardButton(menuItem2, TextDataManager.Instance.GetData(10287));
            menuItem2.onClick.AddListener(HandleMenuItemWhisperClicked);

            // naming: MenuItem_3
            UnityEngine.UI.Button menuItem3 = mSocialMenu.transform.Find("MenuItem_3").GetComponent<UnityEngine.UI.Button>();
            Utility.AssembleStandardButton(menuItem3, TextDataManager.Instance.GetData(TextDefines.TEXT_CANCEL));
            menuItem3.onClick.AddListener(HandleMenuItemCancelClicked);

            // mini panel
            mMiniPanel = mWindow.transform.Find("MiniPanel").gameObject;
            mMiniPanel.AddComponent<PointerClickHandler>().handler.AddListener(HandleMiniPanelClicked);

            // naming: ButtonUnfold
            UnityEngine.UI.Button buttonUnfold = mMiniPanel.transform.Find("ButtonUnfold").GetComponent<UnityEngine.UI.Button>();
            buttonUnfold.gameObject.AddComponent<ButtonSoundHandler>();
            buttonUnfold.onClick.AddListener(HandleButtonUnfoldClicked);

            mMiniMessage = mMiniPanel.transform.Find("Message").GetComponent<TextEx>();
            mMiniMessage.text = string.Empty;

            // cached chats
            foreach (ChatCache.Chat chat in LocalPlayer.Instance.GetChatCache().GetChats())
            {
                // Replays chats already held in the chat cache through the normal path, so the
                // history is filled and the mini message ends up showing the last cached party or
                // whisper chat.
                this.HandleChat(chat);
            }

            // Minimizing first also hides the social menu. The party channel is set next; it never
            // reads mWhisperTarget, so it is fine while no whisper target exists yet.
            SetMinimized(true);
            SetChannel(ChatChannel.CC_PARTY);
        }

        public override void Destroy()
        {
            UnityEngine.Object.Destroy(mWindow);
        }

        public override void Update(float deltaTime)
        {
        }

        /// <summary>
        /// System messages only go to the full history in the system color; the mini panel is left
        /// unchanged.
        /// </summary>
        public void HandleSystemMessage(string msg)
        {
            MessageAppendBegin();

            mMessage.Append(Utility.GetColoredText(Defines.SystemMessageNormal, msg));

            MessageAppendEnd();
        }

        /// <summary>
        /// Builds each history line from separate Append calls, so only the name part carries a
        /// link. A party chat gives a channel prefix, the sender name linked to the sender, then
        /// the colon and the message, all in the party color. For a whisper, the direction is
        /// chosen by comparing the receiver's GUID with the local player's.
        /// </summary>
        public void HandleChat(ChatCache.Chat chat)
        {
            MessageAppendBegin();

            // prefix
            if (chat.mChannel == ChatChannel.CC_PARTY)
            {
                // channel
                string channel = string.Format(TextDataManager.Instance.GetData(TextDefines.TEXT_CHAT_CHANNEL_FORMAT
                    ), TextDataManager.Instance.GetData(Utility.GetChatChannelName(chat.mChannel)));
                mMessage.Append(Utility.GetColoredText(Defines.ColorParty, channel));

                // name
                string name = string.Format(TextDataManager.Instance.GetData(TextDefines.TEXT_CHAT_NAME_FORMAT),
                    chat.mSender.mStats.mName);
                mMessage.Append(Utility.GetColoredText(Defines.ColorParty, name), chat.mSender);

                // colon & msg
                string msg = TextDataManager.Instance.GetData(TextDefines.TEXT_COLON);
                // Only the message body goes through the blocked-text filter before it is shown.
                string txt = BlockedTextDataManager.Instance.Filter(chat.mMessage);
                msg += txt;
                mMessage.Append(Utility.GetColoredText(Defines.ColorParty, msg));
            }
            else if (chat.mChannel == ChatChannel.CC_WHISPER)
            {
                // The receiver is the local player, so this is an incoming whisper: the sender's
                // name, linked to the sender, comes first. Otherwise the whisper was sent by the
                // local player, and the receiver's name is linked instead.
                if(chat.mReceiver.mGUID == LocalPlayer.Instance.GetDUID().GetSub())
                {
                    // name
                    string name = string.Format(TextDataManager.Instance.GetData(TextDefines.TEXT_CHAT_NAME_FORMAT
                        ), chat.mSender.mStats.mName);
                    mMessage.Append(Utility.GetColoredText(Defines.ColorWhisper, name), 
                        chat.mSender);

                    // whisper to local
                    string text = TextDataManager.Instance.GetData(TextDefines.TEXT_WHISPER_TO_LOCAL);
                    mMessage.Append(Utility.GetColoredText(Defines.ColorWhisper, text));
                }
                else
                {
                    // whisper to
                    string text = TextDataManager.Instance.GetData(TextDefines.TEXT_WHISPER_TO);
                    mMessage.Append(Utility.GetColoredText(Defines.ColorWhisper, text));

                    // name
                    string name = string.Format(TextDataManager.Instance.GetData(TextDefines.TEXT_CHAT_NAME_FORMAT),
                        chat.mReceiver.mStats.mName);
                    mMessage.Append(Utility.GetColoredText(Defines.ColorWhisper, name), chat.mReceiver);
                }

                // colon & msg
                string msg = TextDataManager.Instance.GetData(TextDefines.TEXT_COLON);
                string txt = BlockedTextDataManager.Instance.Filter(chat.mMessage);
                msg += txt;
                mMessage.Append(Utility.GetColoredText(Defines.ColorWhisper, msg));
            }

            // Called after all segments are appended, so the content height is measured on the
            // finished text.
            MessageAppendEnd();

            // synchronize mini message box
            if (chat.mChannel == ChatChannel.CC_PARTY)
            {
                // prefix
                string prefix = string.Format(TextDataManager.Instance.GetData(TextDefines.TEXT_CHAT_CHANNEL_FORMAT
                                ), TextDataManager.Instance.GetData(Utility.GetChatChannelName(chat.mChannel)));
                prefix += string.Format(TextDataManager.Instance.GetData(TextDefines.TEXT_CHAT_NAME_FORMAT),
                    chat.mSender.mStats.mName);
                prefix += TextDataManager.Instance.GetData(TextDefines.TEXT_COLON);

                // text
                string text = BlockedTextDataManager.Instance.Filter(chat.mMessage);
                prefix += text;

                // The mini text is assigned, not appended. It shows only the latest chat, as one
                // plain string in a single color with no links.
                mMiniMessage.text = Utility.GetColoredText(Defines.ColorParty, prefix);
            }
            else if (chat.mChannel == ChatChannel.CC_WHISPER)
            {
                // prefix
                string prefix = string.Empty;
                if(chat.mReceiver.mGUID == LocalPlayer.Instance.GetDUID().GetSub())
                {
                    prefix += string.Format(TextDataManager.Instance.GetData(TextDefines.TEXT_CHAT_NAME_FORMAT),
                        chat.mSender.mStats.mName);
                    prefix += TextDataManager.Instance.GetData(TextDefines.TEXT_WHISPER_TO_LOCAL);
                }
                else
                {
                    // whisper to
                    prefix += TextDataManager.Instance.GetData(TextDefines.TEXT_WHISPER_TO);

                    // name
                    prefix += string.Format(TextDataManager.Instance.GetData(TextDefines.TEXT_CHAT_NAME_FORMAT),
                        chat.mReceiver.mStats.mName);
                }

                prefix += TextDataManager.Instance.GetData(TextDefines.TEXT_COLON);

                // text
                string text = BlockedTextDataManager.Instance.Filter(chat.mMessage);
                prefix += text;

                mMiniMessage.text = Utility.GetColoredText(Defines.ColorWhisper, prefix);
            }
        }

        /// <summary>
        /// Opens the full panel with input focus and switches the input to a whisper addressed to
        /// the target. The target's stats are also cached in the local chat cache under its GUID.
        /// </summary>
        public void Whisper(ChatCache.Chatter target)
        {
            // Must be set before SetChannel, because the whisper branch there reads
            // mWhisperTarget.mStats.mName for the header.
            mWhisperTarget = target;

            LocalPlayer.Instance.GetChatCache().CacheChatter(target.mGUID, target.mStats);
            SetMinimized(false);
            SetChannel(ChatChannel.CC_WHISPER);
        }

        /// <summary>
        /// Shows exactly one of the full panel and the mini panel. Expanding also focuses the input
        /// field.
        /// </summary>
        protected void SetMinimized(bool minimize)
        {
            mMinimized = minimize;
            if (mMinimized)
            {
                mPanel.SetActive(false);
                mMiniPanel.SetActive(true);
            }
            else
            {
                mPanel.SetActive(true);
                mInput.ActivateInputField();
                mMiniPanel.SetActive(false);
            }

            // The social menu is hidden on every fold or unfold, so a menu opened for one chatter
            // does not reappear later.
            ShowSocialMenu(false);
        }

        /// <summary>
        /// The whisper channel shows a header naming the target and moves the input's left edge
        /// past the header. Any other channel hides the header and uses a fixed offset instead.
        /// </summary>
        protected void SetChannel(ChatChannel channel)
        {
            mChannel = channel;

            if (mChannel == ChatChannel.CC_WHISPER)
            {
                // header
                mInputHeaderGroup.SetActive(true);

                string header = TextDataManager.Instance.GetData(TextDefines.TEXT_WHISPER_INPUT_PREFIX);
                header += mWhisperTarget.mStats.mName;
                header += TextDataManager.Instance.GetData(TextDefines.TEXT_COLON);

                mInputHeader.text = Utility.GetColoredText(Defines.ColorWhisper, header);

                // adjust input's left
                float left = (mInputHeaderGroup.transform as UnityEngine.RectTransform).anchoredPosition.x;
                // The left edge is the group's x, plus the title's x, plus the title's preferred
                // width for the new text. Example: a group at 10, a title at 5 and a width of 80
                // give an offset of 95.
                left += mInputHeader.rectTransform.anchoredPosition.x + mInputHeader.preferredWidth;
                
                UnityEngine.RectTransform rt = mInput.transform as UnityEngine.RectTransform;
                rt.offsetMin = new UnityEngine.Vector2(left, rt.offsetMin.y);
            }
            else 
            {
                mInputHeaderGroup.SetActive(false);

                // adjust input's left
                float left = (mInputHeaderGroup.transform as UnityEngine.RectTransform).anchoredPosition.x + 15;

                // Only the left offset changes; the bottom offset is kept from the current value.
                UnityEngine.RectTransform rt = mInput.transform as UnityEngine.RectTransform;
                rt.offsetMin = new UnityEngine.Vector2(left, rt.offsetMin.y);
            }
        }

        /// <summary>
        /// Empty or null text is ignored. Otherwise the input is cleared and refocused before the
        /// send, so it is already empty even when the send is refused.
        /// </summary>
        protected void SubmitChat(string text)
        {
            if (!string.IsNullOrEmpty(text))
            {
                mInput.text = string.Empty;
                mInput.ActivateInputField();

                if (mChannel == ChatChannel.CC_PARTY)
                {
                    // Party chat with no party is refused locally with a system message (text
                    // 10289), and nothing is sent.
                    if (LocalPlayer.Instance.GetParty().IsEmpty())
                    {
                        this.HandleSystemMessage(TextDataManager.Instance.GetData(10289));
                        return;
                    }
                }

                // mWhisperTarget is passed on every channel, but RequestChat reads it only for
                // whispers.
                RequestChat(mChannel, text, mWhisperTarget);
            }
        }

        /// <summary>
        /// A newline is added only between entries, so the first entry has no blank line above it.
        /// </summary>
        protected void MessageAppendBegin()
        {
            if (!string.IsNullOrEmpty(mMessage.text))
            {
                mMessage.Append("\n");
            }
        }

        /// <summary>
        /// The content height is set to the text's preferred height so the ScrollRect can scroll
        /// over it. A normalized position of 0 is the bottom, so the newest line is shown.
        /// </summary>
        protected void MessageAppendEnd()
        {
            // update msg frame
            mMessageGroup.sizeDelta = new UnityEngine.Vector2(mMessageGroup.sizeDelta.x, mMessage.preferredHeight);

            // scroll to bottom
            mMessageFrame.verticalNormalizedPosition = 0.0f;
        }

        /// <summary>
        /// When the history is empty, nothing is appended, not even the text; otherwise the text
        /// and its link follow a newline.
        /// </summary>
        protected void AppendMessage(string text, object link)
        {
            if (!string.IsNullOrEmpty(mMessage.text))
            {
                mMessage.Append("\n");
                mMessage.Append(text, link);
            }
        }

        protected void ShowSocialMenu(bool visible)
        {
            mSocialMenu.SetActive(visible);
        }

        /// <summary>
        /// Places the social menu at the click, in the window's local space, using the camera that
        /// received the press.
        /// </summary>
        protected void LocateMenu(UnityEngine.EventSystems.PointerEventData eventData)
        {
            // note: since the pivot of menu is (0, 0), have to move menu right to contains mouse cursor
            UnityEngine.Vector2 localPosition;
            // The point is shifted one unit to the right. If the conversion fails, the menu keeps
            // its previous position.
            if (UnityEngine.RectTransformUtility.ScreenPointToLocalPointInRectangle(
                mWindow.transform as UnityEngine.RectTransform,
                eventData.position + UnityEngine.Vector2.right,
                eventData.pressEventCamera, 
                out localPosition))
            {
                mSocialMenu.transform.localPosition = localPosition;
            }
        }

        #region Events
        protected void HandleButtonFoldClicked()
        {
            SetMinimized(true);
        }

        protected void HandleLinkClicked(UnityEngine.EventSystems.PointerEventData eventData, object link)
        {
            // The link is whatever object went to Append; in this class only ChatCache.Chatter
            // objects are passed, and `as` yields null for anything else.
            ChatCache.Chatter target = link as ChatCache.Chatter;
            mSocialTarget = target;
            LocateMenu(eventData);
            ShowSocialMenu(true);
        }

        protected void HandleButtonInputHeaderCloseClicked()
        {
            SetChannel(ChatChannel.CC_PARTY);
            mInput.ActivateInputField();
        }

        /// <summary>
        /// onEndEdit also fires when the field loses focus, so sending only while Return is held
        /// means clicking away keeps the draft unsent.
        /// </summary>
        protected void HandleSubmit(string text)
        {
            if (UnityEngine.Input.GetKey(UnityEngine.KeyCode.Return))
            {
                SubmitChat(text);
            }
        }

        protected void HandleButtonSendClicked()
        {
            SubmitChat(mInput.text);
        }

        protected void HandleMenuItemStatsClicked()
        {
            GUIEntitySocial.RequestPlayerStats(mSocialTarget.mGUID);
            ShowSocialMenu(false);
        }

        protected void HandleMenuItemInviteClicked()
        {
            GUIEntitySocial.PartyInvite(mSocialTarget.mGUID);
            ShowSocialMenu(false);
        }

        protected void HandleMenuItemWhisperClicked()
        {
            Whisper(mSocialTarget);
            ShowSocialMenu(false);
        }

        protected void HandleMenuItemCancelClicked()
        {
            ShowSocialMenu(false);
        }

        protected void HandleMiniPanelClicked(UnityEngine.EventSystems.PointerEventData eventData)
        {
            SetMinimized(false);
        }

        protected void HandleButtonUnfoldClicked()
        {
            SetMinimized(false);
        }
        #endregion

        #region Requests
        /// <summary>
        /// Packet layout: message id, channel as a ushort, the message string, then the target GUID
        /// for whispers only. On other channels the target may be null.
        /// </summary>
        public static void RequestChat(ChatChannel channel, string msg, ChatCache.Chatter target)
        {
            NetPacket packet = new NetPacket();

            packet.Push((ushort)NetMessage.MSG_CHAT);
            packet.Push((ushort)channel);
            packet.Push(msg);

            if (channel == ChatChannel.CC_WHISPER)
            {
                packet.Push(target.mGUID);
            }
            
            // The header is updated after every push so that it covers the whole payload.
            packet.UpdateHeader();

            // send to world-server
            ServerProxyManager.Instance.GetWorldServerProxy().Send(packet.Base);
        }
        #endregion
    }
}
