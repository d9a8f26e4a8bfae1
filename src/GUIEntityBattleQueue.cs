/*
 * Shows a modal popup while the player or party waits in a battle queue, with a looping six-frame
 * animation, a title naming the mode, a player count and a leave button. In survival modes the
 * count shown is inflated: the displayed range is scaled up to a full match size, and bots are
 * added one at a time at random intervals until a cap is reached. SetMode and SetBattleSize must
 * be called before SetNumPlayers, because that method reads the stored mode and the fake sizes
 * they set. Leaving sends a player or party leave request; a failed leave is reported through
 * HandleLeaveFailed.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

namespace CS
{
    public class GUIEntityBattleQueue : GUIEntity, GUIEntity.IModal, GUIEntity.IPopup
    {
        public GUIEntityBattleQueue()
            : base()
        {
        }

        public override void Initialise()
        {
            mWindow = UnityEngine.Object.Instantiate(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("BattleQueue"));
            mWindow.transform.SetParent(GUISystem.Instance.GetGUIRoot().transform, false);
            // Moved to the last sibling so the popup is drawn above the other GUI windows under
            // the root.
            mWindow.transform.SetAsLastSibling();

            mTitle = mWindow.transform.Find("Panel/Title").GetComponent<Text>();

            // Frames are loaded by the suffixes 0 to 5 and played at 0.0667 seconds each (about 15
            // per second), looping.
            Sprite[] sprites = new Sprite[6];
            for (int i = 0; i < sprites.Length; ++i)
            {
                sprites[i] = AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<Sprite>("CS_UI_Effect_Run_" + i);
            }
            FrameAnimator animator = mWindow.transform.Find("Panel").gameObject.AddComponent<FrameAnimator>();
            animator.Setup(sprites, 0.0667f, true);
            animator.SetPlaying(true);

            mText = mWindow.transform.Find("Panel/Text").GetComponent<Text>();
            mButtonLeave = mWindow.transform.Find("Panel/ButtonLeave").GetComponent<Button>();
            Utility.AssembleStandardButton(mButtonLeave, TextDataManager.Instance.GetData(10086));
            mButtonLeave.onClick.AddListener(HandleButtonLeaveClicked);
        }

        public override void Destroy()
        {
            UnityEngine.Object.Destroy(mWindow);
        }

        public override void Update(float deltaTime)
        {
            if (mTickFlag)
            {
                mTimeCounter += deltaTime;
                // A new random threshold between 0.3 and 6.0 is drawn on every frame, so the wait
                // before each added bot is random rather than fixed.
                if (mTimeCounter >= UnityEngine.Random.Range(0.3f, 6.0f))
                {
                    mTimeCounter = 0;
                    // Bots are added until mBotNum reaches mBotMax, and then the ticking stops.
                    if (mBotNum < mBotMax)
                    {
                        ++mBotNum;
                        DisplayFakePlayerNums();
                    }
                    else
                    {
                        mTickFlag = false;
                    }
                }
            }
        }

        public void SetMode(BattleMode mode)
        {
            mTitle.text = string.Format(TextDataManager.Instance.GetData(10085), TextDataManager.Instance.GetData(Utility.GetBattleModeName(mode)));
            mBattleMode = mode;
        }

        public void SetBattleSize(ushort battleSizeMin, ushort battleSizeMax)
        {
            mBattleSizeMin = battleSizeMin;
            mBattleSizeMax = battleSizeMax;

            ushort fullPlayer = LocalPlayer.Instance.IsBeginner() ? Defines.BEGINNER_MATCH_PLAYERNUM : Defines.VETERAN_MATCH_PLAYERNUM;
            // The fake range has the same width as the real one but ends at the full match size.
            // For example, a full size of 100 with a real range of 2 to 60 shows 42 to 100 and
            // allows 40 bots.
            mFakeBattleSizeMin = (ushort)(fullPlayer - mBattleSizeMax + mBattleSizeMin);
            mFakeBattleSizeMax = fullPlayer;
            mBotMax = (ushort)(fullPlayer - battleSizeMax);
        }

        public void SetNumPlayers(uint numPlayers)
        {
            // The count is narrowed to ushort and stored so that the fake display can add the bots
            // to it.
            mCurrentPlayerNum = (ushort)numPlayers;

            // Only the survival modes start the bot ticker; other modes show the real count and
            // range.
            if (NeedFakePlayerNum(mBattleMode))
            {
                mTickFlag = true;
                DisplayFakePlayerNums();
            }
            else
            {
                mText.text = string.Format(TextDataManager.Instance.GetData(10089), numPlayers, mBattleSizeMin, mBattleSizeMax);
            }
        }

        protected void DisplayFakePlayerNums()
        {
            mText.text = string.Format(TextDataManager.Instance.GetData(10089), mBotNum + mCurrentPlayerNum, mFakeBattleSizeMin, mFakeBattleSizeMax);
        }

        public void HandleLeaveFailed(NetErrorCode res)
        {
            // The error code's enum name is put into the text, and the box has no buttons.
            MessageboxManager.Instance.Show(string.Format(TextDataManager.Instance.GetData(10099), res.ToString()), Messagebox.Buttons.None);
        }

        protected void HandleButtonLeaveClicked()
        {
            // A solo player leaves directly; in a party only the leader may leave, which takes the
            // whole party out of the queue.
            if (!LocalPlayer.Instance.GetParty().IsEmpty())
            {
                if (!LocalPlayer.Instance.GetParty().IsLeader(LocalPlayer.Instance.GetDUID().GetSub()))
                {
                    GUIEntitySystemMessage message = GUISystem.Instance.GetEntity<GUIEntitySystemMessage>();
                    if (message != null)
                    {
                        message.Pop(TextDataManager.Instance.GetData(TextDefines.TEXT_PARTY_LEADER_ONLY), Defines.SystemMessageNormal, true);
                    }
                    return;
                }

                RequestPartyLeave();
            }
            else
            {
                RequestPlayerLeave();
            }
        }

        public static void RequestPlayerLeave()
        {
            NetPacket request = new NetPacket();
            request.Push((ushort)NetMessage.MSG_PLAYER_LEAVE_BATTLE_QUEUE);
            request.UpdateHeader();
            ServerProxyManager.Instance.GetWorldServerProxy().Send(request.Base);
        }

        public static void RequestPartyLeave()
        {
            NetPacket request = new NetPacket();
            request.Push((ushort)NetMessage.MSG_PARTY_LEAVE_BATTLE_QUEUE);
            request.UpdateHeader();
            ServerProxyManager.Instance.GetWorldServerProxy().Send(request.Base);
        }

        protected bool NeedFakePlayerNum(BattleMode mode)
        {
            return mode == BattleMode.BM_SURVIVAL_SOLO || mode == BattleMode.BM_SURVIVAL_DUO || mode == BattleMode.BM_SURVIVAL_SQUAD;
        }

        protected GameObject mWindow;
        protected Text mTitle;
        protected Text mText;
        protected Button mButtonLeave;

        protected ushort mBattleSizeMin;
        protected ushort mBattleSizeMax;
        protected ushort mBotNum;
        protected ushort mBotMax;
        protected ushort mCurrentPlayerNum;
        protected ushort mFakeBattleSizeMin;
        protected ushort mFakeBattleSizeMax;
        protected float mTimeCounter;
        protected bool mTickFlag;

        protected BattleMode mBattleMode;
    }
}
