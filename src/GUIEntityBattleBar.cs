/*
 * Builds the lobby bar with a battle button, a label for the preferred battle mode and a drop-down
 * menu that changes that mode. The battle button passes the preferred mode to RequestBattle. A
 * solo player or a party leader is checked and then sent a join-queue request, and any other party
 * member instead toggles their ready status. The preferred mode lives on LocalPlayer and is shared
 * by the menu, the label and the battle button. RefreshMode and RefreshOperation are public so
 * that outside code can update the labels after that mode or the party changes. The static request
 * helpers build and send the network packets.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using System;

namespace CS
{
    public class GUIEntityBattleBar : GUIEntity
    {
        public GUIEntityBattleBar()
            : base()
        {
        }

        public override void Initialise()
        {
            mWindow = UnityEngine.Object.Instantiate(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("BattleBar"));
            mWindow.transform.SetParent(GUISystem.Instance.GetGUIRoot().transform, false);

            mButtonBattle = mWindow.transform.Find("ButtonBattle").GetComponent<Button>();
            mButtonBattle.gameObject.AddComponent<ButtonSoundHandler>();
            mButtonBattle.onClick.AddListener(HandleButtonBattleClicked);
            mButtonBattleText = mButtonBattle.transform.Find("Text").GetComponent<Text>();

            mModePanel = mWindow.transform.Find("Mode").gameObject;
            GameObject group = mModePanel.transform.Find("Group").gameObject;
            // Clicking anywhere on the mode group opens or closes the menu, just as the arrow
            // button does.
            PointerClickHandler handler = group.AddComponent<PointerClickHandler>();
            handler.handler.AddListener((PointerEventData eventData) =>
            {
                HandleButtonModeMenuClicked();
            });
			mMode = group.transform.Find("Mode").GetComponent<Text>();
            mButtonModeMenu = group.transform.Find("ButtonModeMenu").GetComponent<Button>();
            mButtonModeMenu.gameObject.AddComponent<ButtonSoundHandler>();
            mButtonModeMenu.onClick.AddListener(HandleButtonModeMenuClicked);

            // Only these modes appear in the menu, and their order sets their order from the top.
            BattleMode[] menuModes = new BattleMode[] { BattleMode.BM_ZOMBIE, BattleMode.BM_SURVIVAL_SOLO };
            mModeMenu = mWindow.transform.Find("ModeMenu").gameObject;
            RectTransform windowTransform = mModeMenu.transform as RectTransform;
            // The height fits each row: 56 per item, a 1-pixel gap between items and 4 pixels of
            // padding. With two items this gives 2*56 + 1 + 4 = 117.
            windowTransform.sizeDelta = new Vector2(windowTransform.sizeDelta.x, menuModes.Length * 56 + (menuModes.Length - 1) * 1 + 4);
            mModeMenuItems = new Button[menuModes.Length];
            for (int i = 0; i < menuModes.Length; ++i)
            {
                // The mode is copied inside the loop body so that each click lambda captures its
                // own value; the shared loop index would otherwise be read after the loop ends.
                BattleMode mode = menuModes[i];

                GameObject @object = UnityEngine.Object.Instantiate(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("BattleBarModeMenuItem"));
                @object.transform.SetParent(mModeMenu.transform, false);
                RectTransform itemRectTransform = @object.transform as RectTransform;
                // Rows step by 57 (a 56-high item plus a 1-pixel gap) from a 2-pixel top inset, so
                // two items sit at y = -2 and y = -59.
                itemRectTransform.anchoredPosition = new Vector2(itemRectTransform.anchoredPosition.x, -2 - i * 57);
                mModeMenuItems[i] = @object.GetComponent<Button>();
                Utility.AssembleStandardButton(mModeMenuItems[i], TextDataManager.Instance.GetData(Utility.GetBattleModeName(mode)));
                mModeMenuItems[i].onClick.AddListener(() =>
                {
                    HandleModeMenuItemClicked((BattleMode)(mode));
                });

                TooltipTrigger trigger = mModeMenuItems[i].gameObject.AddComponent<TooltipTrigger>();
                trigger.tooltipName = TextTooltip.Name;
                trigger.userData[TextTooltip.DataText] = TextDataManager.Instance.GetData(Utility.GetBattleModeDescription(mode));
                if (mode == BattleMode.BM_ZOMBIE)
                {
                    // The zombie tooltip also shows the daily play count, on a new line after the
                    // mode description.
                    trigger.userData[TextTooltip.DataText] = trigger.userData[TextTooltip.DataText] + TextDataManager.Instance.GetData(TextDefines.TEXT_NEW_LINE) + Utility.GetBattleZombieTimesDaily();
                }
            }
            // The menu starts hidden and appears only when the mode group or the arrow button is
            // clicked.
            ShowModeMenu(false);

            RefreshMode();

            RefreshOperation();
        }

        public override void Destroy()
        {
            UnityEngine.Object.Destroy(mWindow);
        }

        public void RefreshOperation()
        {
            Party party = LocalPlayer.Instance.GetParty();
            // A solo player or a party leader gets the same caption as the battle button, because
            // both can start a queue.
            if (party.IsEmpty() || party.IsLeader(LocalPlayer.Instance.GetDUID().GetSub()))
            {
                mButtonBattleText.text = TextDataManager.Instance.GetData(10116);
            }
            else
            {
                PartyMember myself = party.GetMember(LocalPlayer.Instance.GetDUID().GetSub());
                // If the local player is not found in the party, the caption is left as it was.
                if (myself != null)
                {
                    if (myself.GetStatus() == PartyMemberStatus.PMS_READY)
                    {
                        mButtonBattleText.text = TextDataManager.Instance.GetData(10224);
                    }
                    else
                    {
                        mButtonBattleText.text = TextDataManager.Instance.GetData(10223);
                    }
                }
            }
        }

        public void RefreshMode()
        {
            mMode.text = TextDataManager.Instance.GetData(Utility.GetBattleModeName(LocalPlayer.Instance.GetPreferedBattleMode()));
        }

        protected void ShowModeMenu(bool visible)
        {
            mModeMenu.SetActive(visible);
        }

        protected void HandleButtonBattleClicked()
        {
            RequestBattle(LocalPlayer.Instance.GetPreferedBattleMode());
        }

        protected void HandleButtonModeMenuClicked()
        {
            ShowModeMenu(!mModeMenu.activeSelf);
        }

        protected void HandleModeMenuItemClicked(BattleMode mode)
        {
            // Only a solo player or a party leader may change the mode; anyone else gets a notice,
            // and the menu still closes.
            if (!LocalPlayer.Instance.GetParty().IsEmpty() && !LocalPlayer.Instance.GetParty().IsLeader(LocalPlayer.Instance.GetDUID().GetSub()))
            {
                GUIEntitySystemMessage message = GUISystem.Instance.GetEntity<GUIEntitySystemMessage>();
                if (message != null)
                {
                    message.Pop(TextDataManager.Instance.GetData(TextDefines.TEXT_PARTY_LEADER_ONLY), Defines.SystemMessageNormal, true);
                }
                ShowModeMenu(false);
                return;
            }

            LocalPlayer.Instance.SetPreferedBattleMode(mode);

            RefreshMode();
            ShowModeMenu(false);
        }

        /// <summary>
        /// The checks run in a fixed order. Mode availability comes first, then the daily limit,
        /// and for a party leader also whether the mode allows parties, the party size and
        /// readiness. The first failing check shows its message and stops the request. If the local
        /// player is missing from a non-empty party, nothing happens.
        /// </summary>
        public static void RequestBattle(BattleMode mode)
        {
            Party party = LocalPlayer.Instance.GetParty();
            if (party.IsEmpty())
            {
                if (!CheckAvailableBattleMode(mode))
                {
                    return;
                }

                if (!CheckBattleParticipatable(mode))
                {
                    return;
                }

                RequestPlayerBattle(mode);
            }
            else
            {
                PartyMember myself = party.GetMember(LocalPlayer.Instance.GetDUID().GetSub());
                if (myself != null)
                {
                    if (party.IsLeader(myself.GetGUID()))
                    {
                        if (!CheckAvailableBattleMode(mode))
                        {
                            return;
                        }

                        if (!CheckBattleParticipatable(mode))
                        {
                            return;
                        }

                        if (!Utility.IsPartyableBattleMode(mode))
                        {
                            GUIEntitySystemMessage message = GUISystem.Instance.GetEntity<GUIEntitySystemMessage>();
                            if (message != null)
                            {
                                message.Pop(string.Format(TextDataManager.Instance.GetData(10226), TextDataManager.Instance.GetData(Utility.GetBattleModeName(mode))), Defines.SystemMessageNormal, true);
                            }
                            return;
                        }

                        // For example, a party of 3 in a mode whose limit is 2 is refused, and the
                        // message names the mode and the limit of 2.
                        ushort partySizeMax = Utility.GetBattleModePartySize(mode);
                        if (party.GetSize() > partySizeMax)
                        {
                            GUIEntitySystemMessage message = GUISystem.Instance.GetEntity<GUIEntitySystemMessage>();
                            if (message != null)
                            {
                                message.Pop(string.Format(TextDataManager.Instance.GetData(10319), TextDataManager.Instance.GetData(Utility.GetBattleModeName(mode)), partySizeMax), Defines.SystemMessageNormal, true);
                            }
                            return;
                        }

                        // The leader can queue the party only after the CheckReady test passes.
                        if (!party.CheckReady())
                        {
                            GUIEntitySystemMessage message = GUISystem.Instance.GetEntity<GUIEntitySystemMessage>();
                            if (message != null)
                            {
                                message.Pop(TextDataManager.Instance.GetData(10227), Defines.SystemMessageNormal, true);
                            }
                            return;
                        }

                        RequestPartyBattle(mode);
                    }
                    else
                    {
                        // For a member who is not the leader, the battle button sends the opposite
                        // of their current ready status and ignores the mode.
                        if (myself.GetStatus() == PartyMemberStatus.PMS_READY)
                        {
                            RequestPartyMemberStatus(PartyMemberStatus.PMS_UNREADY);
                        }
                        else
                        {
                            RequestPartyMemberStatus(PartyMemberStatus.PMS_READY);
                        }
                    }
                }
            }
        }

        protected static bool CheckAvailableBattleMode(BattleMode mode)
        {
            if (!Utility.IsAvailableBattleMode(mode))
            {
                GUIEntitySystemMessage message = GUISystem.Instance.GetEntity<GUIEntitySystemMessage>();
                if (message != null)
                {
                    message.Pop(string.Format(TextDataManager.Instance.GetData(10318), TextDataManager.Instance.GetData(Utility.GetBattleModeName(mode))), Defines.SystemMessageNormal, true);
                }
                return false;
            }
            return true;
        }

        protected static bool CheckBattleParticipatable(BattleMode mode)
        {
            // Only zombie mode has a limit: once the daily count reaches the limit, the request is
            // refused.
            if (mode == BattleMode.BM_ZOMBIE)
            {
                if (LocalPlayer.Instance.GetBattleZombieTimesDaily() >= Defines.BATTLE_ZOMBIE_TIMES_LIMIT_DAILY)
                {
                    GUIEntitySystemMessage message = GUISystem.Instance.GetEntity<GUIEntitySystemMessage>();
                    if (message != null)
                    {
                        message.Pop(TextDataManager.Instance.GetData(10308), Defines.SystemMessageNormal, true);
                    }
                    return false;
                }
            }
            return true;
        }

        public static void RequestPlayerBattle(BattleMode mode)
        {
            // The packet holds the message id followed by the mode, each as a ushort. UpdateHeader
            // is called after both pushes, once the body is complete.
            NetPacket request = new NetPacket();
            request.Push((ushort)NetMessage.MSG_PLAYER_JOIN_BATTLE_QUEUE);
            request.Push((ushort)mode);
            request.UpdateHeader();
            ServerProxyManager.Instance.GetWorldServerProxy().Send(request.Base);
        }

        public static void RequestPartyBattle(BattleMode mode)
        {
            NetPacket request = new NetPacket();
            request.Push((ushort)NetMessage.MSG_PARTY_JOIN_BATTLE_QUEUE);
            request.Push((ushort)mode);
            request.UpdateHeader();
            ServerProxyManager.Instance.GetWorldServerProxy().Send(request.Base);
        }

        public static void RequestPartyMemberStatus(PartyMemberStatus status)
        {
            NetPacket request = new NetPacket();
            request.Push((ushort)NetMessage.MSG_PARTY_MEMBER_STATUS);
            request.Push((ushort)status);
            request.UpdateHeader();
            // Like the join requests, this is sent through the world server proxy with no reply
            // handled here.
            ServerProxyManager.Instance.GetWorldServerProxy().Send(request.Base);
        }

        protected GameObject mWindow;
        protected Button mButtonBattle;
        protected Text mButtonBattleText;
        protected GameObject mModePanel;
        protected Text mMode;
        protected Button mButtonModeMenu;
        protected GameObject mModeMenu;
        protected Button[] mModeMenuItems;
    }
}
