/*
 * Builds the lobby's floating bar of shortcut buttons from the "FloatBar" prefab and keeps it in
 * step with the local player's reward and event state. Initialise looks up each button child by
 * name. It then either wires the button (click sound, handler, label, and in some cases a tooltip
 * and blink animation) or deactivates it, and appends every child to mItems so that the list order
 * fixes the left-to-right order on screen. Update polls LocalPlayer every frame and compares the
 * result with cached status fields. Only when a value changes does it swap sprites, toggle blink
 * effects or show and hide buttons. Whenever visibility changes, RelocateItems lays out the active
 * items again in one pass.
 */
using System.Collections.Generic;

namespace CS
{
  public class GUIEntityFloatBar : GUIEntity
  {
    /// <summary>
    /// Root instance created in Initialise; Destroy removes it together with every button and every
    /// component added beneath it.
    /// </summary>
    protected UnityEngine.GameObject mWindow = null;

    protected UnityEngine.UI.Button mButtonQQBlueVip = null;
    protected FrameAnimator mQQBlueVipEffect = null;
    /// <summary>
    /// Each RewardStatus field caches the value seen on the previous Update; the matching button is
    /// only restyled when LocalPlayer reports a different value.
    /// </summary>
    protected RewardStatus mQQBlueVipRewardStatus;

    protected UnityEngine.UI.Button mButtonQQYellowVip = null;
    protected FrameAnimator mQQYellowVipEffect = null;
    protected RewardStatus mQQYellowVipRewardStatus;

    protected UnityEngine.UI.Button mButtonQQGame = null;
    protected FrameAnimator mQQGameEffect = null;
    protected RewardStatus mQQGameRewardStatus;

    protected UnityEngine.UI.Button mButtonQQGroup = null;
    protected UnityEngine.UI.Button mButtonForum = null;

    protected UnityEngine.UI.Button mButtonFirstRecharge = null;
    protected FrameAnimator mFirstRechargeEffect = null;
    protected RewardStatus mFirstRechargeRewardStatus;

    protected UnityEngine.UI.Button mButtonGiftPack = null;
    protected FrameAnimator mGiftPackEffect = null;
    /// <summary>
    /// Seeded with RTS_RECEIVABLE rather than the enum default, so a still-receivable pack causes
    /// no change on the first Update. Any other status then hides the button, because SetActive is
    /// true only for RTS_RECEIVABLE, and triggers a relayout.
    /// </summary>
    protected RewardStatus mGiftPackRewardStatus = RewardStatus.RTS_RECEIVABLE;

    protected UnityEngine.UI.Button mButtonQuest = null;
    protected FrameAnimator mQuestEffect = null;
    protected RewardStatus mQuestStatus;

    protected UnityEngine.UI.Button mButtonSign = null;
    protected FrameAnimator mSignEffect = null;
    protected RewardStatus mSignStatus;

    protected UnityEngine.UI.Button mButtonAntiAddiciton = null;

    protected UnityEngine.UI.Button mButtonDeathmatch = null;
    protected UnityEngine.UI.Button mButtonZombie = null;

    protected UnityEngine.UI.Button mButtonEvent = null;
    protected UnityEngine.UI.Image mEventNotification = null;

    protected UnityEngine.UI.Button mButtonWeaponRent = null;
    protected UnityEngine.UI.Button mButtonParty = null;

    /// <summary>
    /// Holds every button child in creation order, including inactive ones; RelocateItems walks it
    /// in this order, so moving an Add call moves that button on screen.
    /// </summary>
    protected List<UnityEngine.GameObject> mItems = new List<UnityEngine.GameObject>();

    public GUIEntityFloatBar()
    {
    }

    public override void Initialise()
    {
      mWindow = UnityEngine.Object.Instantiate(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<UnityEngine.GameObject>("FloatBar"));
      // With worldPositionStays false, the prefab keeps its authored local position and scale
      // under the GUI root.
      mWindow.transform.SetParent(GUISystem.Instance.GetGUIRoot().transform, false);

      {
        var buttonQQBlueVip = mWindow.transform.Find("ButtonQQBlueVip").gameObject;
        buttonQQBlueVip.SetActive(false);
        mItems.Add(buttonQQBlueVip);
      }

      {
        var buttonQQYellowVip = mWindow.transform.Find("ButtonQQYellowVip").gameObject;
        // Shown only when the publisher check passes and the Defines.CHANNEL_QQ_QZONE flag is set.
        // Otherwise the object is deactivated but still added to mItems, and RelocateItems skips
        // it.
        if (Utility.IsQQGamePublisher(Defines.PUBLISHER) && Defines.CHANNEL_QQ_QZONE)
        {
          mButtonQQYellowVip = buttonQQYellowVip.GetComponent<UnityEngine.UI.Button>();
          mButtonQQYellowVip.gameObject.AddComponent<ButtonSoundHandler>();
          mButtonQQYellowVip.onClick.AddListener(HandleButtonQQYellowVipClicked);

          mButtonQQYellowVip.transform.Find("Text").GetComponent<UnityEngine.UI.Text>().text = TextDataManager.Instance.GetData(15110);

          // Hovering shows a TextTooltip whose text is passed in userData under the
          // TextTooltip.DataText key.
          var buttonQQYellowVipTooltip = mButtonQQYellowVip.gameObject.AddComponent<TooltipTrigger>();
          buttonQQYellowVipTooltip.tooltipName = TextTooltip.Name;
          buttonQQYellowVipTooltip.userData[TextTooltip.DataText] = TextDataManager.Instance.GetData(15111);

          // The blink animation uses 18 sprites, suffixes 0 to 17, fetched from the GUI bundle. It
          // starts stopped, and Update turns it on only when the status becomes RTS_RECEIVABLE.
          var sprites = new UnityEngine.Sprite[18];
          for (int i = 0; i < sprites.Length; i++)
          {
            sprites[i] = AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<UnityEngine.Sprite>("CS_UI_Effect_Blink_" + i);
          }
          mQQYellowVipEffect = mButtonQQYellowVip.gameObject.AddComponent<FrameAnimator>();
          mQQYellowVipEffect.Setup(sprites, 0.0667f, true);
          mQQYellowVipEffect.SetPlaying(false);
        }
        else
        {
          buttonQQYellowVip.SetActive(false);
        }
        mItems.Add(buttonQQYellowVip);
      }

      {
        var buttonQQGame = mWindow.transform.Find("ButtonQQGame").gameObject;
        buttonQQGame.SetActive(false);
        mItems.Add(buttonQQGame);
      }

      {
        var buttonQQGroup = mWindow.transform.Find("ButtonQQGroup").gameObject;
        mButtonQQGroup = buttonQQGroup.GetComponent<UnityEngine.UI.Button>();
        mButtonQQGroup.gameObject.AddComponent<ButtonSoundHandler>();
        mButtonQQGroup.onClick.AddListener(HandleButtonQQGroupClicked);

        mButtonQQGroup.transform.Find("Text").GetComponent<UnityEngine.UI.Text>().text = TextDataManager.Instance.GetData(10136);

        mItems.Add(buttonQQGroup);
      }

      {
        var buttonForum = mWindow.transform.Find("ButtonForum").gameObject;
        buttonForum.SetActive(false);
        mItems.Add(buttonForum);
      }

      {
        var buttonFirstRecharge = mWindow.transform.Find("ButtonFirstRecharge").gameObject;
        buttonFirstRecharge.SetActive(false);
        mItems.Add(buttonFirstRecharge);
      }

      {
        var buttonGiftPack = mWindow.transform.Find("ButtonGiftPack").gameObject;
        // Wired only if the pack has not been received. For RTS_RECEIVED the object is deactivated
        // and mButtonGiftPack stays null, so the gift pack section of Update skips it for this
        // entity's whole life.
        if (LocalPlayer.Instance.GetGiftPackStatus() != RewardStatus.RTS_RECEIVED)
        {
          mButtonGiftPack = buttonGiftPack.GetComponent<UnityEngine.UI.Button>();
          mButtonGiftPack.gameObject.AddComponent<ButtonSoundHandler>();
          mButtonGiftPack.onClick.AddListener(HandleButtonGiftPackClicked);

          mButtonGiftPack.transform.Find("Text").GetComponent<UnityEngine.UI.Text>().text = TextDataManager.Instance.GetData(10324);

          var sprites = new UnityEngine.Sprite[18];
          for (int i = 0; i < sprites.Length; i++)
          {
            sprites[i] = AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<UnityEngine.Sprite>("CS_UI_Effect_Blink_" + i);
          }
          mGiftPackEffect = mButtonGiftPack.gameObject.AddComponent<FrameAnimator>();
          mGiftPackEffect.Setup(sprites, 0.0667f, true);
          // Unlike the other effects, this one starts playing at once, which matches the
          // RTS_RECEIVABLE seed in mGiftPackRewardStatus.
          mGiftPackEffect.SetPlaying(true);
        }
        else
        {
          buttonGiftPack.SetActive(false);
        }
        mItems.Add(buttonGiftPack);
      }

      {
        var buttonQuest = mWindow.transform.Find("ButtonQuest").gameObject;
        // The quest button is always wired, which is why the quest section in Update runs without
        // a null check.
        mButtonQuest = buttonQuest.GetComponent<UnityEngine.UI.Button>();
        mButtonQuest.gameObject.AddComponent<ButtonSoundHandler>();
        mButtonQuest.onClick.AddListener(HandleButtonQuestClicked);

        mButtonQuest.transform.Find("Text").GetComponent<UnityEngine.UI.Text>().text = TextDataManager.Instance.GetData(15065);

        var sprites = new UnityEngine.Sprite[18];
        for (int i = 0; i < sprites.Length; i++)
        {
          sprites[i] = AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<UnityEngine.Sprite>("CS_UI_Effect_Blink_" + i);
        }
        mQuestEffect = mButtonQuest.gameObject.AddComponent<FrameAnimator>();
        mQuestEffect.Setup(sprites, 0.0667f, true);
        mQuestEffect.SetPlaying(false);

        mItems.Add(buttonQuest);
      }

      {
        var buttonSign = mWindow.transform.Find("ButtonSign").gameObject;
        // Hidden from the start when signing is RTS_UNRECEIVABLE; mButtonSign then stays null and
        // Update leaves it alone.
        if (LocalPlayer.Instance.GetSignStatus() != RewardStatus.RTS_UNRECEIVABLE)
        {
          mButtonSign = buttonSign.GetComponent<UnityEngine.UI.Button>();
          mButtonSign.gameObject.AddComponent<ButtonSoundHandler>();
          mButtonSign.onClick.AddListener(HandleButtonSignClicked);

          mButtonSign.transform.Find("Text").GetComponent<UnityEngine.UI.Text>().text = TextDataManager.Instance.GetData(15070);

          var sprites = new UnityEngine.Sprite[18];
          for (int i = 0; i < sprites.Length; i++)
          {
            sprites[i] = AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<UnityEngine.Sprite>("CS_UI_Effect_Blink_" + i);
          }
          mSignEffect = mButtonSign.gameObject.AddComponent<FrameAnimator>();
          mSignEffect.Setup(sprites, 0.0667f, true);
          mSignEffect.SetPlaying(false);
        }
        else
        {
          buttonSign.SetActive(false);
        }
        mItems.Add(buttonSign);
      }

      {
        var buttonAntiAddiction = mWindow.transform.Find("ButtonAntiAddiction").gameObject;
        // Appears only when the account's mIdentified is non-zero; Update does no tracking for
        // this button.
        if (LocalPlayer.Instance.GetAccountInfo().mIdentified != 0)
        {
          mButtonAntiAddiciton = buttonAntiAddiction.GetComponent<UnityEngine.UI.Button>();
          mButtonAntiAddiciton.gameObject.AddComponent<ButtonSoundHandler>();
          mButtonAntiAddiciton.onClick.AddListener(HandleButtonAntiAddictionClicked);

          mButtonAntiAddiciton.transform.Find("Text").GetComponent<UnityEngine.UI.Text>().text = TextDataManager.Instance.GetData(15101);
        }
        else
        {
          buttonAntiAddiction.SetActive(false);
        }
        mItems.Add(buttonAntiAddiction);
      }

      {
        var buttonDeathmatch = mWindow.transform.Find("ButtonDeathmatch").gameObject;
        buttonDeathmatch.SetActive(false);
        mItems.Add(buttonDeathmatch);
      }

      {
        var buttonZombie = mWindow.transform.Find("ButtonZombie").gameObject;
        buttonZombie.SetActive(false);
        mItems.Add(buttonZombie);
      }

      {
        var buttonEvent = mWindow.transform.Find("ButtonEvent").gameObject;
        mButtonEvent = buttonEvent.GetComponent<UnityEngine.UI.Button>();
        mButtonEvent.gameObject.AddComponent<ButtonSoundHandler>();
        mButtonEvent.onClick.AddListener(HandleButtonEventClicked);

        mButtonEvent.transform.Find("Text").GetComponent<UnityEngine.UI.Text>().text = TextDataManager.Instance.GetData(15126);

        var tooltip = mButtonEvent.gameObject.AddComponent<TooltipTrigger>();
        tooltip.tooltipName = TextTooltip.Name;
        tooltip.userData[TextTooltip.DataText] = TextDataManager.Instance.GetData(15127);

        // The badge image is kept so Update can toggle its enabled flag separately from the
        // button's visibility.
        mEventNotification = buttonEvent.transform.Find("NotificationBadge").GetComponent<UnityEngine.UI.Image>();

        mItems.Add(buttonEvent);
      }

      {
        var buttonWeaponRent = mWindow.transform.Find("ButtonWeaponRent").gameObject;
        buttonWeaponRent.SetActive(false);
        mItems.Add(buttonWeaponRent);
      }

      {
        var buttonParty = mWindow.transform.Find("ButtonParty").gameObject;
        buttonParty.SetActive(false);
        mItems.Add(buttonParty);
      }

      // Runs once, after all visibility decisions are made; the prefab's own positions are
      // overwritten for the active items.
      RelocateItems();
    }

    public override void Destroy()
    {
      // Destroying the root also removes the ButtonSoundHandler, TooltipTrigger and FrameAnimator
      // components added to its children.
      UnityEngine.Object.Destroy(mWindow);
    }

    public override void Update(float deltaTime)
    {
      // Collected across all sections so that RelocateItems runs at most once per frame, even when
      // several buttons change together.
      var needRelocate = false;

      // QQ vip
      if (mButtonQQBlueVip != null)
      {
        var status = LocalPlayer.Instance.GetQQBlueVipRewardStatus();
        if (mQQBlueVipRewardStatus != status)
        {
          if (status == RewardStatus.RTS_UNRECEIVABLE || status == RewardStatus.RTS_RECEIVABLE)
          {
            mButtonQQBlueVip.image.sprite = AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<UnityEngine.Sprite>("CS_UI_FloatBar_Button_BlueVip_0");
          }
          else
          {
            mButtonQQBlueVip.image.sprite = AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<UnityEngine.Sprite>("CS_UI_FloatBar_Button_BlueVip_1");
          }
          mQQBlueVipEffect.SetPlaying(status == RewardStatus.RTS_RECEIVABLE);

          mQQBlueVipRewardStatus = status;
        }
      }

      if (mButtonQQYellowVip != null)
      {
        var status = LocalPlayer.Instance.GetQQYellowVipRewardStatus();
        if (mQQYellowVipRewardStatus != status)
        {
          // RTS_UNRECEIVABLE or RTS_RECEIVABLE selects the _0 sprite, and any other status selects
          // the _1 sprite; blinking happens only for RTS_RECEIVABLE. The asset lookup happens only
          // on a status change, not every frame.
          if (status == RewardStatus.RTS_UNRECEIVABLE || status == RewardStatus.RTS_RECEIVABLE)
          {
            mButtonQQYellowVip.image.sprite = AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<UnityEngine.Sprite>("CS_UI_FloatBar_Button_YellowVip_0");
          }
          else
          {
            mButtonQQYellowVip.image.sprite = AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<UnityEngine.Sprite>("CS_UI_FloatBar_Button_YellowVip_1");
          }
          mQQYellowVipEffect.SetPlaying(status == RewardStatus.RTS_RECEIVABLE);

          mQQYellowVipRewardStatus = status;
        }
      }

      if (mButtonQQGame != null)
      {
        var status = LocalPlayer.Instance.GetQQGameRewardStatus();
        if (mQQGameRewardStatus != status)
        {
          mQQGameEffect.SetPlaying(status == RewardStatus.RTS_RECEIVABLE);

          mQQGameRewardStatus = status;
        }
      }

      // First recharge
      if (mButtonFirstRecharge != null)
      {
        var status = LocalPlayer.Instance.GetFirstRechargeRewardStatus();
        if (mFirstRechargeRewardStatus != status)
        {
          mButtonFirstRecharge.gameObject.SetActive(status != RewardStatus.RTS_RECEIVED);
          needRelocate = true;

          mFirstRechargeRewardStatus = status;
        }
      }

      // Gift pack
      if (mButtonGiftPack != null)
      {
        var status = LocalPlayer.Instance.GetGiftPackStatus();
        if (mGiftPackRewardStatus != status)
        {
          // Any status other than RTS_RECEIVABLE hides the pack, for example RTS_RECEIVED after a
          // purchase. It shows again only if the status returns to RTS_RECEIVABLE.
          mButtonGiftPack.gameObject.SetActive(status == RewardStatus.RTS_RECEIVABLE);
          needRelocate = true;

          mGiftPackRewardStatus = status;
        }
      }

      // Quest
      {
        var status = LocalPlayer.Instance.GetQuestStatus();
        // On the first frame this compares against the enum default; if the quest status already
        // equals it, the effect stays off as set in Initialise.
        if (mQuestStatus != status)
        {
          mQuestEffect.SetPlaying(status == RewardStatus.RTS_RECEIVABLE);

          mQuestStatus = status;
        }
      }

      // Sign
      if (mButtonSign != null)
      {
        var status = LocalPlayer.Instance.GetSignStatus();
        if (mSignStatus != status)
        {
          // Reaching RTS_UNRECEIVABLE hides the sign button and forces a relayout. The cached
          // status is still updated, and later statuses only change the effect, because nothing
          // here reactivates the button.
          if (status == RewardStatus.RTS_UNRECEIVABLE)
          {
            mButtonSign.gameObject.SetActive(false);
            needRelocate = true;
          }
          else
          {
            mSignEffect.SetPlaying(status == RewardStatus.RTS_RECEIVABLE);
          }

          mSignStatus = status;
        }
      }

      // Event
      if (mButtonEvent != null)
      {
        var available = LocalPlayer.Instance.IsEventAvailable(GUIEntityEvent.Events);
        // Compared with activeSelf rather than a cached field, so the button follows
        // IsEventAvailable directly and each change relays out the bar.
        if (mButtonEvent.gameObject.activeSelf != available)
        {
          mButtonEvent.gameObject.SetActive(available);
          needRelocate = true;
        }

        // The badge is refreshed only while events are available; while the button is hidden the
        // badge keeps its last state, and that state shows again when the button returns.
        if (available)
        {
          var eventBonusReceivable = LocalPlayer.Instance.GetEventBonusStatusReceivable(GUIEntityEvent.Events);
          if (mEventNotification.enabled != eventBonusReceivable)
          {
            mEventNotification.enabled = eventBonusReceivable;
          }
        }
      }

      if (needRelocate)
      {
        RelocateItems();
      }
    }

    protected void RelocateItems()
    {
      // Places each active item along x, starting at 35 with a step of 95, at y 0; inactive items
      // are skipped and take no slot. With only the first and third of three items active, they
      // land at 35 and 130.
      var offset = 35.0f;
      foreach (var item in mItems)
      {
        // activeSelf reads only the item's own flag, ignoring its parents, and that is the same
        // flag the Initialise and Update code sets.
        if (item.activeSelf)
        {
          (item.transform as UnityEngine.RectTransform).anchoredPosition = new UnityEngine.Vector2(offset, 0.0f);
          offset += 95.0f;
        }
      }
    }

    /// <summary>
    /// The OpenEntity handlers each ask GUISystem to open one entity type and hold no state of
    /// their own.
    /// </summary>
    protected void HandleButtonQQBlueVipClicked()
    {
      GUISystem.Instance.OpenEntity<GUIEntityQQBlueVip>();
    }

    protected void HandleButtonQQYellowVipClicked()
    {
      GUISystem.Instance.OpenEntity<GUIEntityQQYellowVip>();
    }

    protected void HandleButtonQQGameClicked()
    {
      GUISystem.Instance.OpenEntity<GUIEntityQQGame>();
    }

    /// <summary>
    /// Opens a chat-group page chosen by publisher. For PUB_YQ_UNITED the page depends on the
    /// channel of the last logged-in account; a channel or publisher that matches no branch does
    /// nothing.
    /// </summary>
    protected void HandleButtonQQGroupClicked()
    {
      if (Utility.IsQQGamePublisher(Defines.PUBLISHER))
      {
        Environment.Instance.OpenWindow("https://chat-group.example/join?k=group1");
      }
      else if (Defines.PUBLISHER == Publisher.PUB_YQ_UNITED)
      {
        if (Utility.IsChannel(LocalPlayer.Instance.GetCachedInfo().mLastLoginAccountChannel, Defines.CHANNEL_4399))
        {
          Environment.Instance.OpenWindow("https://chat-group.example/join?k=group2");
        }
        else if (Utility.IsChannel(LocalPlayer.Instance.GetCachedInfo().mLastLoginAccountChannel, Defines.CHANNEL_7k7k))
        {
          Environment.Instance.OpenWindow("https://chat-group.example/join?k=group3");
        }
        else if (Utility.IsChannel(LocalPlayer.Instance.GetCachedInfo().mLastLoginAccountChannel, Defines.CHANNEL_MXD))
        {
          Environment.Instance.OpenWindow("https://chat-group.example/join?k=group4");
        }
      }
    }

    protected void HandleButtonForumClicked()
    {
      if (Defines.PUBLISHER == Publisher.PUB_YQ_UNITED && Utility.IsChannel(LocalPlayer.Instance.GetCachedInfo().mLastLoginAccountChannel, Defines.CHANNEL_4399))
      {
        Environment.Instance.OpenWindow("http://forum.example/forums/board-1");
      }
    }

    protected void HandleButtonFirstRechargeClicked()
    {
      GUISystem.Instance.OpenEntity<GUIEntityFirstRecharge>();
    }

    protected void HandleButtonGiftPackClicked()
    {
      GUISystem.Instance.OpenEntity<GUIEntityGiftPack>();
    }

    protected void HandleButtonQuestClicked()
    {
      GUISystem.Instance.OpenEntity<GUIEntityQuest>();
    }

    protected void HandleButtonSignClicked()
    {
      GUISystem.Instance.OpenEntity<GUIEntitySign>();
    }

    protected void HandleButtonAntiAddictionClicked()
    {
      GUISystem.Instance.OpenEntity<GUIEntityAntiAddiction>();
    }

    protected void HandleButtonDeathmatchClicked()
    {
      // Starts a match request through the battle bar's static RequestBattle, passing the
      // BattleMode that belongs to this button.
      GUIEntityBattleBar.RequestBattle(BattleMode.BM_DEATHMATCH);
    }

    protected void HandleButtonZombieClicked()
    {
      GUIEntityBattleBar.RequestBattle(BattleMode.BM_ZOMBIE);
    }

    protected void HandleButtonEventClicked()
    {
      GUISystem.Instance.OpenEntity<GUIEntityEvent>();
    }

    protected void HandleButtonWeaponRentClicked()
    {
      GUISystem.Instance.OpenEntity<GUIEntityWeaponRent>();
    }

    protected void HandleButtonPartyClicked()
    {
      if (Defines.PUBLISHER == Publisher.PUB_YQ_UNITED && Utility.IsChannel(LocalPlayer.Instance.GetCachedInfo().mLastLoginAccountChannel, Defines.CHANNEL_4399))
      {
        Environment.Instance.OpenWindow("http://forum.example/forums/thread-1");
      }
    }
  }
}
