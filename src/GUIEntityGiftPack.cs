/*
 * Shows the purchase window for gift-pack kind Defines.GIFT_PACK_AVAILABLE_KIND, with its gold
 * cost on the purchase button and a countdown refreshed each Update from the world server's
 * gift-pack event. Clicking purchase opens a confirmation box. On OK, the handler checks the
 * player's gold and purchased flag, sends the purchase request and closes the window.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CS {
public class GUIEntityGiftPack : GUIEntity
{
  protected GameObject mWindow = null;

  protected Text mCountdown = null;

  public GUIEntityGiftPack()
  {
  }

  public override void Initialise()
  {
    var data = GiftPackDataManager.Instance.GetData(Defines.GIFT_PACK_AVAILABLE_KIND);

    mWindow = UnityEngine.Object.Instantiate(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("GiftPack"));
    mWindow.transform.SetParent(GUISystem.Instance.GetGUIRoot().transform, false);

    var buttonClose = mWindow.transform.Find("Panel/ButtonClose/Button").GetComponent<Button>();
    buttonClose.gameObject.AddComponent<ButtonSoundHandler>();
    buttonClose.onClick.AddListener(HandleButtonCloseClicked);

    var buttonPurchase = mWindow.transform.Find("Panel/ButtonPurchase").GetComponent<Button>();
    Utility.AssembleStandardButton(buttonPurchase, data.mCost.ToString());
    buttonPurchase.onClick.AddListener(HandleButtonPurchaseClicked);

    mCountdown = mWindow.transform.Find("Panel/Countdown").GetComponent<Text>();
  }

  public override void Destroy()
  {
    UnityEngine.Object.Destroy(mWindow);
  }

  public override void Update(float deltaTime)
  {
    // Falls back to the expired text unless a world proxy exists, an ET_GIFT_PACK event is
    // available, and its end time is later than the server's real time. An end time already
    // passed, for example, leaves the expired text.
    string time = TextDataManager.Instance.GetData(TextDefines.TEXT_EXPIRED);

    var proxy = ServerProxyManager.Instance.GetWorldServerProxy();
    if (proxy != null)
    {
      var eventData = proxy.GetAvailableEvent(EventType.ET_GIFT_PACK);
      if (eventData != null)
      {
        var now = proxy.GetRealTime();
        if (eventData.mEndTime > now)
        {
          time = Utility.GetTimeShortString(eventData.mEndTime - now);
        }
      }
    }

    mCountdown.text = string.Format(TextDataManager.Instance.GetData(15183), time);
  }

  protected void HandleButtonCloseClicked()
  {
    GUISystem.Instance.RemoveEntity<GUIEntityGiftPack>();
  }

  protected void HandleButtonPurchaseClicked()
  {
    var data = GiftPackDataManager.Instance.GetData(Defines.GIFT_PACK_AVAILABLE_KIND);
    // The confirmation message nests the gold currency name and the cost, formatted with "N0"
    // (group separators, no decimals), inside text 10097; the answer arrives through HandleResult.
    var messagebox = MessageboxManager.Instance.Show(string.Format(TextDataManager.Instance.GetData(10097), string.Format(TextDataManager.Instance.GetData(TextDefines.TEXT_NAME_X_COUNT), TextDataManager.Instance.GetData(Utility.GetCurrencyName(CurrencyType.CRT_GOLD)), data.mCost.ToString("N0"))), Messagebox.Buttons.None);
    messagebox.HandleResult += HandlePurchaseConfirm;
  }

  protected void HandlePurchaseConfirm(Messagebox.Result res, object data)
  {
    // Any result other than OK leaves the window open and sends nothing.
    if (res == Messagebox.Result.OK)
    {
      var giftPackData = GiftPackDataManager.Instance.GetData(Defines.GIFT_PACK_AVAILABLE_KIND);
      // The cost is read again here rather than cached; if gold is short, a notice is shown and
      // the window stays open.
      if (LocalPlayer.Instance.GetMoney(CurrencyType.CRT_GOLD) < giftPackData.mCost)
      {
        MessageboxManager.Instance.Show(string.Format(TextDataManager.Instance.GetData(TextDefines.TEXT_NOT_ENOUGH_MONEY), TextDataManager.Instance.GetData(Utility.GetCurrencyName(CurrencyType.CRT_GOLD))), Messagebox.Buttons.OK);
        return;
      }

      // If the pack is already marked purchased, the handler returns silently, so no second
      // request goes out.
      if (LocalPlayer.Instance.GetPlayerInfo().mGiftPackPurchased)
      {
        return;
      }

      RequestPurchaseGiftPack();

      // The window closes right after sending, without waiting for the server's reply.
      GUISystem.Instance.RemoveEntity<GUIEntityGiftPack>();
    }
  }

  public static void RequestPurchaseGiftPack()
  {
    // The packet carries only the MSG_GIFT_PACK_PURCHASE id; UpdateHeader is called after the last
    // Push, before the packet is sent through the world server proxy.
    var packet = new NetPacket();
    packet.Push((ushort)NetMessage.MSG_GIFT_PACK_PURCHASE);
    packet.UpdateHeader();
    ServerProxyManager.Instance.GetWorldServerProxy().Send(packet.Base);
  }
}
}
