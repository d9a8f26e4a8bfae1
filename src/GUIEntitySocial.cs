using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;
#if !SERVER
#endif


namespace CS
{
    public class GUIEntitySocial : GUIEntity
    {
        public class Item
        {
            protected GameObject mGroup;
            protected PlayerName mName;
            protected FriendInfo mFriend;


            public Item()
            {
            }


            public void Setup(RectTransform parent, FriendInfo friend)
            {
                mFriend = friend;

                mGroup = GameObject.Instantiate(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("SocialItem")) as GameObject;
                mGroup.transform.SetParent(parent, false);
                var temp = mGroup.AddComponent<PointerDownHandler>();
                temp.handler.AddListener((data) => { HandleClicked(data); });

                mName = new PlayerName();
                mName.Setup(mGroup.transform.Find("Name").GetComponent<Text>());

                Refresh();
            }


            public void Destroy()
            {
                GameObject.Destroy(mGroup);
            }


            public void Refresh()
            {
                mName.SetData(mFriend.mStats);
                mName.SetNameColor(Utility.GetSocialStatusColor((SocialStatusType)mFriend.mStatus.mStatus));
                if (mFriend.mStatus.mStatus == (byte)SocialStatusType.SST_OFFLINE)
                    mName.SetIconColor(new Color32(128, 128, 128, 255));
                else
                    mName.SetIconColor(Color.white);
            }


            public FriendInfo GetFriend()
            {
                return mFriend;
            }


            public RectTransform GetRectTransform()
            {
                return (mGroup.transform as RectTransform);
            }


            public void SetLocation(Vector2 location)
            {
                (mGroup.transform as RectTransform).anchoredPosition = location;
            }


            protected void HandleClicked(PointerEventData eventData)
            {
                GUIEntitySocial entity = GUISystem.Instance.GetEntity<GUIEntitySocial>();
                if (entity != null)
                {
                    entity.HandleItemClicked(this);
                }
            }
        }


        protected GameObject mWindow;
        protected Text mCount;
        protected RectTransform mItemGroup;
        protected GameObject mMenu;
        protected GameObject mWindowAddFriend;
        protected InputField mAddFriendEditor;
        protected uint mMenuFriend = Defines.INVALID_ID;

        protected List<Item> mItems = new List<Item>();


        public GUIEntitySocial()
        {
        }
        

        public override void Initialise()
        {
            // window
            mWindow = GameObject.Instantiate(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("Social")) as GameObject;
            mWindow.transform.SetParent(GUISystem.Instance.GetGUIRoot().transform, false);

            Text textTitle = mWindow.transform.Find("Title").GetComponent<Text>();
            textTitle.text = TextDataManager.Instance.GetData(10197);

            mCount = mWindow.transform.Find("Count").GetComponent<Text>();

            Button buttonClose = mWindow.transform.Find("ButtonClose/Button").GetComponent<Button>();
            buttonClose.gameObject.AddComponent<ButtonSoundHandler>();
            buttonClose.onClick.AddListener(HandleButtonCloseClicked);

            Button buttonAddFriend = mWindow.transform.Find("ButtonAddFriend").GetComponent<Button>();
            Utility.AssembleStandardButton(buttonAddFriend, TextDataManager.Instance.GetData(10199));
            buttonAddFriend.onClick.AddListener(HandleButtonAddFriendClicked);

            mItemGroup = mWindow.transform.Find("Scroll View/Viewport/Content") as RectTransform;

            mMenu = mWindow.transform.Find("Scroll View/Viewport/Content/SocialMenu").gameObject;
            Button buttonStats = mMenu.transform.Find("MenuItem_0").GetComponent<Button>();
            Utility.AssembleStandardButton(buttonStats, TextDataManager.Instance.GetData(10262));
            buttonStats.onClick.AddListener(HandleMenuItemStatsClicked);
            Button buttonInvite = mMenu.transform.Find("MenuItem_1").GetComponent<Button>();
            Utility.AssembleStandardButton(buttonInvite, TextDataManager.Instance.GetData(10200));
            buttonInvite.onClick.AddListener(HandleMenuItemInviteClicked);
            Button buttonWhisper = mMenu.transform.Find("MenuItem_2").GetComponent<Button>();
            Utility.AssembleStandardButton(buttonWhisper, TextDataManager.Instance.GetData(10287));
            buttonWhisper.onClick.AddListener(HandleMenuItemWhisperClicked);
            Button buttonRemove = mMenu.transform.Find("MenuItem_3").GetComponent<Button>();
            Utility.AssembleStandardButton(buttonRemove, TextDataManager.Instance.GetData(10201));
            buttonRemove.onClick.AddListener(HandleMenuItemRemoveClicked);
            Button buttonCancel = mMenu.transform.Find("MenuItem_4").GetComponent<Button>();
            Utility.AssembleStandardButton(buttonCancel, TextDataManager.Instance.GetData(TextDefines.TEXT_CANCEL));
            buttonCancel.onClick.AddListener(HandleMenuItemCancelClicked);

            // add friend window
            mWindowAddFriend = GameObject.Instantiate(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("SocialAddFriend")) as GameObject;
            mWindowAddFriend.transform.SetParent(GUISystem.Instance.GetGUIRoot().transform, false);

            // editor
            mAddFriendEditor = mWindowAddFriend.transform.Find("Panel/InputField").GetComponent<InputField>();
            mAddFriendEditor.characterLimit = Defines.MAX_PLAYER_NAME_WSTR;
            Text text = mAddFriendEditor.transform.Find("Placeholder").GetComponent<Text>();
            text.text = TextDataManager.Instance.GetData(10216);

            // buttons
            Button buttonOK = mWindowAddFriend.transform.Find("Panel/ButtonOK").GetComponent<Button>();
            Utility.AssembleStandardButton(buttonOK, TextDataManager.Instance.GetData(TextDefines.TEXT_OK));
            buttonOK.onClick.AddListener(HandleAddFriendButtonOKClicked);
            Button buttonCancelOnAddFriend = mWindowAddFriend.transform.Find("Panel/ButtonCancel").GetComponent<Button>();
            Utility.AssembleStandardButton(buttonCancelOnAddFriend, TextDataManager.Instance.GetData(TextDefines.TEXT_CANCEL));
            buttonCancelOnAddFriend.onClick.AddListener(HandleAddFriendButtonCancelClicked);

            ShowMenu(false);
            ShowWindowAddFriend(false);

            Refresh(true);
        }


        public override void Destroy()
        {
            GameObject.Destroy(mWindow);
            GameObject.Destroy(mWindowAddFriend);
        }


        public override void Update(float deltaTime)
        {

        }


        public void Refresh(bool rebuild)
        {
            if (rebuild)
            {
                foreach (var item in mItems)
                {
                    item.Destroy();
                }
                mItems.Clear();

                foreach (var iter in LocalPlayer.Instance.GetSocial().GetFriends())
                {
                    Item item = new Item();
                    item.Setup(mItemGroup, iter.Value);
                    mItems.Add(item);


                }
            }

            float y = 0f;
            foreach (var item in mItems)
            {
                item.Refresh();
                item.SetLocation(new Vector2(6f, y));
                y -= 100f;

                if (mMenu.activeSelf && mMenuFriend == item.GetFriend().mGUID)
                {
                    RectTransform rect = item.GetRectTransform();
                    Vector2 savePosition = (mMenu.transform as RectTransform).anchoredPosition;
                    (mMenu.transform as RectTransform).anchoredPosition = new Vector2(savePosition.x, rect.anchoredPosition.y - rect.sizeDelta.y - 8.0f);
                    y -= ((mMenu.transform as RectTransform).sizeDelta.y + 16f);
                }
            }

            mItemGroup.sizeDelta = new Vector2(mItemGroup.sizeDelta.x, Mathf.Abs(y));
            mCount.text = string.Format(TextDataManager.Instance.GetData(10235), LocalPlayer.Instance.GetSocial().GetNumFriendsOnline(), LocalPlayer.Instance.GetSocial().GetNumFriends());
        }


        protected void ShowMenu(bool visible)
        {
            mMenu.SetActive(visible);
            Refresh(false);
        }


        protected void LocateMenu(PointerEventData eventData)
        {
            Vector2 position = new Vector2();
            if (RectTransformUtility.ScreenPointToLocalPointInRectangle(mWindow.transform as RectTransform, eventData.position + Vector2.right, eventData.enterEventCamera, out position))
            {
                mMenu.transform.localPosition = position;
            }
        }


        protected void ShowWindowAddFriend(bool visible)
        {
            mWindowAddFriend.SetActive(visible);
            if (visible)
            {
                mAddFriendEditor.text = string.Empty;
                mWindowAddFriend.transform.SetAsLastSibling();
            }
        }


        protected void HandleButtonCloseClicked()
        {
            GUISystem.Instance.RemoveEntity<GUIEntitySocialSwitch>();
        }


        protected void HandleButtonAddFriendClicked()
        {
            ShowWindowAddFriend(true);
        }


        public void HandleItemClicked(PointerEventData eventData, uint friendID)
        {
            mMenuFriend = friendID;
            LocateMenu(eventData);
            ShowMenu(true);
        }


        public void HandleItemClicked(Item item)
        {
            mMenuFriend = item.GetFriend().mGUID;
            ShowMenu(true);
        }


        protected void HandleMenuItemStatsClicked()
        {
            RequestPlayerStats(mMenuFriend);
            ShowMenu(false);
            return;
        }


        protected void HandleMenuItemInviteClicked()
        {
            ShowMenu(false);

            FriendInfo friend = LocalPlayer.Instance.GetSocial().GetFriend(mMenuFriend);
            if (friend != null)
                if (friend.mStatus.mStatus == (byte)SocialStatusType.SST_OFFLINE)
                {
                    GUIEntitySystemMessage entity = GUISystem.Instance.GetEntity<GUIEntitySystemMessage>();
                    if (entity != null)
                    {
                        entity.Pop(TextDataManager.Instance.GetData(TextDefines.TEXT_PLAYER_OFFLINE), Defines.SystemMessageNormal, true);
                    }
                    return;
                }

            PartyInvite(mMenuFriend);
        }


        protected void HandleMenuItemWhisperClicked()
        {
            FriendInfo friend = LocalPlayer.Instance.GetSocial().GetFriend(mMenuFriend);
            if (friend != null)
            {
                GUIEntityChat entity = GUISystem.Instance.GetEntity<GUIEntityChat>();
                if (entity != null)
                {
                    entity.Whisper(new ChatCache.Chatter() { mGUID = mMenuFriend, mStats = friend.mStats });
                }
            }

            ShowMenu(false);
            GUISystem.Instance.RemoveEntity<GUIEntitySocialSwitch>();
        }


        protected void HandleMenuItemRemoveClicked()
        {
            NetPacket packet = new NetPacket();
            packet.Push((ushort)(ushort)NetMessage.MSG_FRIEND_REMOVE);
            packet.Push(mMenuFriend);
            packet.UpdateHeader();
            ServerProxyManager.Instance.GetWorldServerProxy().Send(packet.Base);
            ShowMenu(false);
        }


        protected void HandleMenuItemCancelClicked()
        {
            ShowMenu(false);
        }


        protected void HandleAddFriendButtonOKClicked()
        {
            string friendName = mAddFriendEditor.text;
            friendName = friendName.Trim();
            if (string.IsNullOrEmpty(friendName))
            {
                return;
            }

            if (!AddFriend(friendName))
            {
                return;
            }

            ShowWindowAddFriend(false);
        }


        protected void HandleAddFriendButtonCancelClicked()
        {
            ShowWindowAddFriend(false);
        }


        public static bool AddFriend(string name)
        {
            if (LocalPlayer.Instance.GetSocial().GetNumFriends() >= Defines.MAX_FRIEND_PER_PLAYER)
            {
                GUIEntitySystemMessage entity = GUISystem.Instance.GetEntity<GUIEntitySystemMessage>();
                if (entity != null)
                {
                    entity.Pop(TextDataManager.Instance.GetData(10230), Defines.SystemMessageNormal, true);
                }
                return false;
            }

            if (string.Compare(LocalPlayer.Instance.GetPlayerInfo().mName, name, true) == 0)
            {
                GUIEntitySystemMessage entity = GUISystem.Instance.GetEntity<GUIEntitySystemMessage>();
                if (entity != null)
                {
                    entity.Pop(TextDataManager.Instance.GetData(10229), Defines.SystemMessageNormal, true);
                }
                return false;
            }

            if (LocalPlayer.Instance.GetSocial().IsFriend(name))
            {
                GUIEntitySystemMessage entity = GUISystem.Instance.GetEntity<GUIEntitySystemMessage>();
                if (entity != null)
                {
                    entity.Pop(TextDataManager.Instance.GetData(10228), Defines.SystemMessageNormal, true);
                }
                return false;
            }

            if (LocalPlayer.Instance.GetSocial().IsFriendApplied(name))
            {
                GUIEntitySystemMessage entity = GUISystem.Instance.GetEntity<GUIEntitySystemMessage>();
                if (entity != null)
                {
                    entity.Pop(TextDataManager.Instance.GetData(10203), Defines.SystemMessageNormal, true);
                }
                return false;
            }

            NetPacket packet = new NetPacket();
            packet.Push((ushort)(ushort)NetMessage.MSG_FRIEND_APPLY);
            packet.Push(name);
            packet.UpdateHeader();
            ServerProxyManager.Instance.GetWorldServerProxy().Send(packet.Base);

            return true;
        }


        public static bool PartyInvite(uint invite)
        {
            Party party = LocalPlayer.Instance.GetParty();
            if (!party.IsEmpty())
            {
                if (party.GetSize() >= Defines.MAX_PARTY_SIZE)
                {
                    GUIEntitySystemMessage entity = GUISystem.Instance.GetEntity<GUIEntitySystemMessage>();
                    if (entity != null)
                    {
                        entity.Pop(TextDataManager.Instance.GetData(10231), Defines.SystemMessageNormal, true);
                    }
                    return false;
                }

                if (party.GetMember(invite) != null)
                {
                    GUIEntitySystemMessage entity = GUISystem.Instance.GetEntity<GUIEntitySystemMessage>();
                    if (entity != null)
                    {
                        entity.Pop(TextDataManager.Instance.GetData(10232), Defines.SystemMessageNormal, true);
                    }
                    return false;
                }
            }

            NetPacket packet = new NetPacket();
            packet.Push((ushort)(ushort)NetMessage.MSG_PARTY_INVITE);
            packet.Push(invite);
            packet.UpdateHeader();
            ServerProxyManager.Instance.GetWorldServerProxy().Send(packet.Base);

            return true;
        }


        public static void RequestPlayerStats(uint playerID)
        {
            NetPacket packet = new NetPacket();
            packet.Push((ushort)NetMessage.MSG_PLAYER_STATS);
            packet.Push(playerID);
            packet.UpdateHeader();
            ServerProxyManager.Instance.GetWorldServerProxy().Send(packet.Base);
        }


        public void Show(bool show)
        {
            mWindow.SetActive(show);
        }
    }
}
