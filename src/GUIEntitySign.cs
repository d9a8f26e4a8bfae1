/*
 * A daily sign-in popup. Initialise builds the window with one signed marker and one animated glow
 * per day, then Refresh sets them from the local player's sign count and sign status. Receive
 * sends a sign request carrying only the message id. The view only changes when Refresh runs
 * again.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CS
{
  public class GUIEntitySign : GUIEntity, GUIEntity.IModal, GUIEntity.IPopup
  {
    protected GameObject  mWindow;

    protected Button  mButtonReceive;
    protected Text    mButtonReceiveText;
    protected GameObject[]  mSigned = new GameObject[Defines.MAX_SIGN_DAYS];
    protected GameObject[]  mHighlight = new GameObject[Defines.MAX_SIGN_DAYS];

    public override void Initialise()
    {
      mWindow = (GameObject)GameObject.Instantiate(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("Sign"));
      mWindow.transform.SetParent(GUISystem.Instance.GetGUIRoot().transform, false);

      Button buttonClose = mWindow.transform.Find("Panel/ButtonClose").GetComponent<Button>();
      buttonClose.onClick.AddListener(HandleButtonCloseClicked);

      mButtonReceive = mWindow.transform.Find("Panel/ButtonReceive").GetComponent<Button>();
      mButtonReceive.onClick.AddListener(HandleButtonReceiveClicked);
      mButtonReceiveText = mButtonReceive.transform.Find("Text").GetComponent<Text>();

      for(int i=0; i<Defines.MAX_SIGN_DAYS; ++i)
      {
        mSigned[i] = mWindow.transform.Find("Panel/RewardGroup/Signed" + (i + 1)).gameObject;
        mHighlight[i] = mWindow.transform.Find("Panel/RewardGroup/EffectRoot" + (i + 1)).gameObject;

        // 10 frames at 0.1 seconds each, one animator per day.
        Sprite[] sprites = new Sprite[10];
        for(int j=0; j<sprites.Length; ++j)
        {
          sprites[j] = AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<Sprite>("CS_UI_Effect_AroundL_" + j);
        }
        FrameAnimator frameAnimator = mHighlight[i].AddComponent<FrameAnimator>();
        frameAnimator.Setup(sprites, 0.1f, true);
        frameAnimator.SetPlaying(true);

        RectTransform rectTransform = frameAnimator.GetAnimator().rectTransform;
        // The last day's glow uses a larger 480 by 190 rect at a different offset; other days use
        // 277 by 300.
        if(i >= Defines.MAX_SIGN_DAYS - 1)
        {
          rectTransform.anchoredPosition = new Vector2(-10, -173);
          rectTransform.sizeDelta = new Vector2(480, 190);
        }
        else
        {
          rectTransform.anchoredPosition = new Vector2(-6, 8);
          rectTransform.sizeDelta = new Vector2(277, 300);
        }
      }

      Refresh();
    }

    public override void Destroy()
    {
      GameObject.Destroy(mWindow);
    }

    protected void HandleButtonCloseClicked()
    {
      GUISystem.Instance.RemoveEntity<GUIEntitySign>();
    }

    public void Refresh()
    {
      int highlightIndex = 0;

      RewardStatus status = LocalPlayer.Instance.GetSignStatus();
      // When receivable, the highlighted day is the next one. Example: mSignTimes 2 gives
      // highlightIndex 3, so element 2 glows. In every other status, no glow is shown.
      if(status == RewardStatus.RTS_RECEIVABLE)
      {
        highlightIndex = LocalPlayer.Instance.GetPlayerInfo().mSignTimes + 1;
        mButtonReceive.interactable = true;
        mButtonReceiveText.text = TextDataManager.Instance.GetData(15067u);
      }
      else
      {
        highlightIndex = LocalPlayer.Instance.GetPlayerInfo().mSignTimes;
        mButtonReceive.interactable = false;
        mButtonReceiveText.text = TextDataManager.Instance.GetData(15068u);
      }

      for(int i=0; i<Defines.MAX_SIGN_DAYS; ++i)
      {
        // Days before the sign count are marked signed. Example: a count of 2 marks elements 0 and
        // 1.
        if(i < LocalPlayer.Instance.GetPlayerInfo().mSignTimes)
        {
          mSigned[i].SetActive(true);
        }
        else
        {
          mSigned[i].SetActive(false);
        }

        if(i + 1 == highlightIndex && status == RewardStatus.RTS_RECEIVABLE)
        {
          mHighlight[i].SetActive(true);
        }
        else
        {
          mHighlight[i].SetActive(false);
        }
      }
    }

    protected void HandleButtonReceiveClicked()
    {
      RequestSign();
    }

    public static void RequestSign()
    {
      // The request carries only the message id; the header is updated before sending.
      NetPacket packet = new NetPacket();

      packet.Push((ushort)NetMessage.MSG_SIGN);
      packet.UpdateHeader();

      ServerProxyManager.Instance.GetWorldServerProxy().Send(packet.Base);
    }
  }
}
