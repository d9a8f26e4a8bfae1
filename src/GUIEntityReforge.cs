/*
 * Runs the skin reforge window. It shows each attribute row with its roll range, a combined value
 * summed from per-attribute coefficients, and a cost that depends on how many rows are locked. A
 * lock click goes through the GUISystem instance to LockAttribute, which refuses to lock the last
 * unlocked attribute and then reprices. Reforge checks both currencies, sends the lock mask to the
 * world server and disables the button. HandleReforged reruns SetSkin with immediately false, so
 * new texts are stored but not shown, and a state-machine sequence reveals them. SetSkin must run
 * before LockAttribute or a reforge, since both read mSkin.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace CS
{
  public class GUIEntityReforge : GUIEntity
  {
    /// <summary>
    /// One combined-value row. SetValue stores the new text and compares it with the previous
    /// number. ShowData later writes the stored text and reveals the arrow, so a deferred update
    /// stays invisible until ShowData runs.
    /// </summary>
    public class ValueItem
    {
      protected RectTransform  mGroup;
      protected Text           mValueTitle;
      protected Text           mValue;
      protected Image          mArrow;
      protected FrameAnimator  mEffect;

      protected string  mText;
      /// <summary>
      /// Starts at 0, so the first SetValue compares against zero.
      /// </summary>
      protected float   mData;

      public void Setup(RectTransform group)
      {
        mGroup = group;
        mValueTitle = mGroup.transform.Find("ValueTitle").GetComponent<Text>();
        mValue = mGroup.transform.Find("Value").GetComponent<Text>();
        mArrow = mGroup.transform.Find("Arrow").GetComponent<Image>();

        // Five frames, numbered 0 to 4, are loaded from the GUI bundle and played at 0.0667
        // seconds each. The animator starts stopped, so it only runs through PlayEffect.
        Sprite[] sprites = new Sprite[5];
        for(int i=0; i<sprites.Length; ++i)
        {
          sprites[i] = AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<Sprite>("CS_UI_Effect_Reforge_Attribute_" + i);
        }
        mEffect = (mGroup.Find("EffectRoot")).gameObject.AddComponent<FrameAnimator>();
        mEffect.Setup(sprites, 0.0667f, false);
        mEffect.SetPlaying(false);
      }

      public void SetValue(string text, float data, bool immediately)
      {
        // The previous number is captured before it is overwritten, so the arrow shows the
        // direction of this change.
        float preData = mData;

        mText = text;
        mData = data;

        // When not immediate, the old text stays on screen until ShowData.
        if(immediately == true)
        {
          mValue.text = mText;
        }

        Utility.SetCompareArrow(mData, preData, mArrow);
        // The arrow is hidden on every update; only ShowData reveals it.
        mArrow.gameObject.SetActive(false);
      }

      public void PlayEffect()
      {
        // Reset comes before SetPlaying so each call starts the animator from a reset state.
        mEffect.Reset();
        mEffect.SetPlaying(true);
      }

      public void ShowData()
      {
        mValue.text = mText;
        mArrow.gameObject.SetActive(true);
      }
    }

    /// <summary>
    /// One attribute row with title, value text, comparison arrow, lock toggle and effect. Like
    /// ValueItem, it buffers texts and defers display to ShowData when an update is not immediate.
    /// </summary>
    public class AttributeItem
    {
      protected RectTransform   mGroup;
      protected Text            mTitle;
      protected Text            mAttribute;
      protected Button          mButton;
      protected GameObject      mHighlight;
      protected GameObject      mLocked;
      protected Image           mArrow;
      protected FrameAnimator   mEffect;
      /// <summary>
      /// Slot index passed back to LockAttribute on click.
      /// </summary>
      protected int             mIndex;

      protected bool    mIsLocked;
      protected string  mTitleText;
      protected string  mText;
      protected float   mData;

      public void Setup(RectTransform group, int index)
      {
        mGroup = group;
        mTitle = (mGroup.Find("AttributeTitle")).GetComponent<Text>();
        mAttribute = (mGroup.Find("Attribute")).GetComponent<Text>();
        mArrow = mGroup.transform.Find("Arrow").GetComponent<Image>();

        mButton = mGroup.Find("ButtonLock/Button").GetComponent<Button>();
        Utility.AssembleStandardButton(mButton, TextDataManager.Instance.GetData(15039u));
        // Clicks don't toggle the lock here; HandleClicked routes through the window's
        // LockAttribute so the lock-count rule and the cost refresh apply.
        mButton.onClick.AddListener(HandleClicked);
        TooltipTrigger tooltip = mButton.gameObject.AddComponent<TooltipTrigger>();
        tooltip.tooltipName = TextTooltip.Name;
        tooltip.userData[TextTooltip.DataText] = TextDataManager.Instance.GetData(15058u);

        mHighlight = mGroup.transform.Find("ButtonLock/Highlight").gameObject;
        mLocked = (mGroup.Find("Locked")).gameObject;

        Sprite[] sprites = new Sprite[5];
        for(int i=0; i<sprites.Length; ++i)
        {
          sprites[i] = AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<Sprite>("CS_UI_Effect_Reforge_Attribute_" + i);
        }
        mEffect = (mGroup.Find("EffectRoot")).gameObject.AddComponent<FrameAnimator>();
        mEffect.Setup(sprites, 0.0667f, false);
        mEffect.SetPlaying(false);

        mIndex = index;
        // Uses the property rather than the field so the lock marker and highlight objects are
        // also hidden at setup.
        Locked = false;
      }

      public void SetActive(bool value)
      {
        mGroup.gameObject.SetActive(value);
      }

      public void SetTitle(string text, bool immediately)
      {
        // The title is stored even when not shown, so ShowData can apply it later.
        mTitleText = text;

        if(immediately == true)
        {
          mTitle.text = text;
        }
      }

      public void SetAttribute(string text, float data, bool immediately)
      {
        float preData = mData;

        mText = text;
        mData = data;

        if(immediately == true)
        {
          mAttribute.text = mText;
        }

        // Rising value gives a green arrow; falling gives a red arrow flipped 180 degrees around
        // X; otherwise a yellow equal sprite. Example: previous 12.5, new 10.0 gives the red
        // flipped arrow. Since mData starts at 0, a first positive value shows the green arrow.
        if(mData > preData)
        {
          mArrow.sprite = AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<Sprite>("CS_UI_Reforge_Arrow");
          mArrow.color = new Color32(25, 199, 55, 255);
          mArrow.transform.localRotation = Quaternion.identity;
        }
        else if(mData < preData)
        {
          mArrow.sprite = AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<Sprite>("CS_UI_Reforge_Arrow");
          mArrow.color = new Color32(188, 49, 30, 255);
          mArrow.transform.localRotation = Quaternion.Euler(180, 0, 0);
        }
        else
        {
          mArrow.sprite = AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<Sprite>("CS_UI_Reforge_Equal");
          mArrow.color = new Color32(216, 234, 41, 255);
          mArrow.transform.localRotation = Quaternion.identity;
        }
        // Hidden until ShowData reveals it.
        mArrow.gameObject.SetActive(false);
      }

      protected void HandleClicked()
      {
        // Finds the current reforge window through GUISystem; if there is none, the click does
        // nothing.
        GUIEntityReforge entity = GUISystem.Instance.GetEntity<GUIEntityReforge>();
        if(entity != null)
        {
          entity.LockAttribute(mIndex);
        }
      }

      /// <summary>
      /// The setter keeps the Locked marker and the button highlight in step with the flag.
      /// </summary>
      public bool Locked
      {
        get
        {
          return mIsLocked;
        }
        set
        {
          mIsLocked = value;

          mLocked.SetActive(mIsLocked);
          mHighlight.SetActive(mIsLocked);
        }
      }

      public void PlayEffect()
      {
        mEffect.Reset();
        mEffect.SetPlaying(true);
      }

      public void ShowData()
      {
        // Writes both buffered texts and reveals the arrow that SetAttribute hid.
        mTitle.text = mTitleText;
        mAttribute.text = mText;
        mArrow.gameObject.SetActive(true);
      }
    }

    protected GameObject  mWindow;
    protected RectTransform  mPanel;

    protected Image         mSkinIcon;
    protected Text          mSkinName;
    protected Image         mComsumedCurrencyType;
    protected Text          mCosumedGold;

    protected Button        mButtonReforge;

    protected FrameAnimator  mEffect;

    protected Skin  mSkin;

    protected CurrencyType  mMaterialType;
    protected ulong         mGold;

    /// <summary>
    /// Combined-value row, fed by the sums computed in SetSkin.
    /// </summary>
    protected ValueItem      mValueItem = new ValueItem();
    /// <summary>
    /// One row per attribute slot; slots whose type is SA_INVALID are hidden in SetSkin.
    /// </summary>
    protected AttributeItem[]  mAttributeItems = new AttributeItem[Defines.MAX_SKIN_ATTRIBUTES];

    /// <summary>
    /// Runs the StateReforged reveal sequence, advanced once per Update call.
    /// </summary>
    protected StateMachine  mStateMachine = new StateMachine();

    public override void Initialise()
    {
      // The window is instantiated under the GUI root; Destroy removes it.
      mWindow = (GameObject)GameObject.Instantiate(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("Reforge"));
      mWindow.transform.SetParent(GUISystem.Instance.GetGUIRoot().transform, false);

      mPanel = mWindow.transform.Find("Panel") as RectTransform;

      Button buttonCancel = mPanel.Find("ButtonCancel").GetComponent<Button>();
      Utility.AssembleStandardButton(buttonCancel, TextDataManager.Instance.GetData(TextDefines.TEXT_CANCEL));
      buttonCancel.onClick.AddListener(HandleButtonCloseClicked);

      mButtonReforge = mPanel.Find("ButtonReforge").GetComponent<Button>();
      Utility.AssembleStandardButton(mButtonReforge, TextDataManager.Instance.GetData(15034u));
      mButtonReforge.onClick.AddListener(HandleButtonReforgeClicked);

      Text title = mPanel.Find("Title").GetComponent<Text>();
      title.text = TextDataManager.Instance.GetData(15034u);

      mSkinIcon = mPanel.Find("Icon").GetComponent<Image>();
      mSkinName = mPanel.Find("Name").GetComponent<Text>();

      mValueItem.Setup(mPanel.Find("Group/ValueGroup") as RectTransform);

      for(int i=0; i<Defines.MAX_SKIN_ATTRIBUTES; ++i)
      {
        mAttributeItems[i] = new AttributeItem();
        // Each row binds to a child named AttributeGroup0 upward and keeps its index for the lock
        // callback.
        mAttributeItems[i].Setup(mPanel.Find("Group/AttributeGroup"+i) as RectTransform, i);
      }

      mPanel.Find("ConsumeTitle").GetComponent<Text>().text = TextDataManager.Instance.GetData(15041u) + TextDataManager.Instance.GetData(TextDefines.TEXT_COLON);
      // Material use is shown as a fixed 1 unit, matching the check in HandleButtonReforgeClicked,
      // which requires at least 1.
      mPanel.Find("ConsumeTitle/Meterial").GetComponent<Text>().text = "1";
      mComsumedCurrencyType = mPanel.Find("ConsumeTitle/IconMeterial").GetComponent<Image>();
      mCosumedGold = mPanel.Find("ConsumeTitle/Gold").GetComponent<Text>();

      // A 16-frame reforge effect is attached to the skin icon and started from StateReforged.
      Sprite[] sprites = new Sprite[16];
      for(int i=0; i<sprites.Length; ++i)
      {
        sprites[i] = AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<Sprite>("CS_UI_Effect_Reforged_" + i);
      }
      mEffect = mSkinIcon.gameObject.AddComponent<FrameAnimator>();
      mEffect.Setup(sprites, 0.0667f, false);
      mEffect.SetPlaying(false);

      // Material display on the system bar is turned on here and off again in Destroy.
      GUIEntitySystemBar entityBar = GUISystem.Instance.GetEntity<GUIEntitySystemBar>();
      if(entityBar != null)
      {
        entityBar.SetShowMaterial(true);
      }
    }

    /// <summary>
    /// Called with immediately false after a reforge, so rows buffer their texts for the reveal
    /// sequence instead of changing at once.
    /// </summary>
    public void SetSkin(Skin skin, bool immediately = true)
    {
      mSkin = skin;

      SkinData skinData = SkinDataManager.Instance.GetData(skin.GetInstance().mStats.mKind);

      // Panel height is 316 plus 65 per attribute. Example: 3 attributes give 316 + 195 = 511.
      mPanel.sizeDelta = new Vector2(mPanel.sizeDelta.x, 316 + Utility.GetSkinNumAttributes(skin.GetInstance().mStats) * 65);

      mSkinName.text = Utility.GetQulityText((Quality)skinData.mQuality, skinData.mName);
      mSkinIcon.sprite = AssetBundleManager.Instance.Retrieve(AssetBundleNames.Icon).GetAsset<Sprite>(skinData.mIcon);

      float minValue = 0.0f;
      float value = 0.0f;
      float maxValue = 0.0f;

      for(int i=0; i<Defines.MAX_SKIN_ATTRIBUTES; ++i)
      {
        // Invalid slots are hidden and add nothing to the value sums.
        if(skin.GetInstance().mStats.mAttribute[i].mType != (int)SkinAttribute.SA_INVALID)
        {
          mAttributeItems[i].SetActive(true);

          ushort attributeType = skin.GetInstance().mStats.mAttribute[i].mType;
          float attributeData = skin.GetInstance().mStats.mAttribute[i].mData;

          string format = Defines.ATTRIBUTE_TOSTRING[attributeType];

          float attributeMinValue;
          float attributeMaxValue;
          // The group min/max from the skin's random group feeds the range label. The global data
          // min/max drive the colour and the value bounds.
          AttributeRandomDataManager.Instance.GetMinMax(skinData.mAttributeRandomGroup, attributeType, out attributeMinValue, out attributeMaxValue);

          float dataMin = AttributeRandomDataManager.Instance.GetDataMin(attributeType);
          float dataMax = AttributeRandomDataManager.Instance.GetDataMax(attributeType);

          string color = Utility.GetHexColor(Utility.GetSkinAttributeDataColor(attributeData, dataMin, dataMax));

          // Shows "(max)" only when the data equals the group maximum exactly, as a float
          // comparison; otherwise it shows the range, for example "(5-10)" in the attribute's
          // format.
          string numMinMax = (attributeMaxValue == attributeData) ? "(max)" : "(" + attributeMinValue.ToString(format) + "-" + attributeMaxValue.ToString(format) + ")";
          mAttributeItems[i].SetTitle(TextDataManager.Instance.GetData(Utility.GetSkinAttributeName(((SkinAttribute)(int)attributeType))) + string.Format(TextDataManager.Instance.GetData(TextDefines.TEXT_COLORED_TEXT), Utility.GetHexColor(new Color32(198, 199, 198, 255)), numMinMax) + TextDataManager.Instance.GetData(TextDefines.TEXT_COLON), immediately);

          mAttributeItems[i].SetAttribute(string.Format(TextDataManager.Instance.GetData(TextDefines.TEXT_COLORED_TEXT), color, "+" + attributeData.ToString(format)), attributeData, immediately);

          // Each attribute adds A + B * data to the combined value. Example: A 0, B 2, data 7.5
          // adds 15. The same formula, applied to the global min and max, builds the bounds used
          // for the total's colour.
          float attributeValue = Defines.CALCULATE_VALUE_COEF_A[attributeType] + Defines.CALCULATE_VALUE_COEF_B[attributeType] * attributeData;
          float attributeMinValue_ = Defines.CALCULATE_VALUE_COEF_A[attributeType] + Defines.CALCULATE_VALUE_COEF_B[attributeType] * dataMin;
          float attributeMaxValue_ = Defines.CALCULATE_VALUE_COEF_A[attributeType] + Defines.CALCULATE_VALUE_COEF_B[attributeType] * dataMax;

          minValue += attributeMinValue_;
          value += attributeValue;
          maxValue += attributeMaxValue_;
        }
        else
        {
          mAttributeItems[i].SetActive(false);
        }
      }

      // Colours the total by where it sits between the summed minimum and maximum.
      Color32 color_ = Utility.GetSkinAttributeDataColor(value, minValue, maxValue);
      mValueItem.SetValue(string.Format(TextDataManager.Instance.GetData(TextDefines.TEXT_COLORED_TEXT), Utility.GetHexColor(color_), Utility.GetTenThousandText(value)), value, immediately);

      // The material currency is chosen by skin quality.
      mMaterialType = Defines.SkinSalvageCurrency[(int)skinData.mQuality];
      mComsumedCurrencyType.sprite = AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<Sprite>(Utility.GetCurrencyIcon(mMaterialType));

      // Lock states are not reset by SetSkin, so the cost is recomputed for whatever is still
      // locked.
      RefreshConsume();
    }

    protected void HandleButtonCloseClicked()
    {
      GUISystem.Instance.RemoveEntity<GUIEntityReforge>();
    }

    public override void Update(float deltaTime)
    {
      mStateMachine.Update();
    }

    public override void Destroy()
    {
      GameObject.Destroy(mWindow);

      GUIEntitySystemBar entityBar = GUISystem.Instance.GetEntity<GUIEntitySystemBar>();
      if(entityBar != null)
      {
        entityBar.SetShowMaterial(false);
      }
    }

    /// <summary>
    /// Unlocking is always allowed. Locking is refused with a message if it would leave no unlocked
    /// valid attribute. Example: with 3 attributes and 1 locked, 1 + 1 = 2 &lt; 3, so it is
    /// allowed; with 2 locked, 3 &gt;= 3, so it is refused. With a single attribute, locking is
    /// always refused.
    /// </summary>
    public void LockAttribute(int index)
    {
      if(mAttributeItems[index].Locked == false)
      {
        int lockedCount = 0;
        int attributeCount = 0;
        for(int i=0; i<Defines.MAX_SKIN_ATTRIBUTES; ++i)
        {
          if(mSkin.GetInstance().mStats.mAttribute[i].mType != (int)SkinAttribute.SA_INVALID)
          {
            ++attributeCount;

            if(mAttributeItems[i].Locked == true)
            {
              ++lockedCount;
            }
          }
        }
        if(lockedCount + 1 >= attributeCount)
        {
          GUIEntitySystemMessage entitySystemMessage = GUISystem.Instance.GetEntity<GUIEntitySystemMessage>();
          if(entitySystemMessage != null)
          {
            entitySystemMessage.Pop(TextDataManager.Instance.GetData(15040u), Defines.SystemMessageNormal, true);
          }
          return;
        }
      }

      mAttributeItems[index].Locked = !mAttributeItems[index].Locked;

      RefreshConsume();
    }

    /// <summary>
    /// Counts locked rows on valid slots and looks up the gold price by skin quality and that
    /// count. Example: 2 locked rows read column 2 of the quality's row.
    /// </summary>
    protected void RefreshConsume()
    {
      SkinData data = SkinDataManager.Instance.GetData(mSkin.GetInstance().mStats.mKind);

      int lockCount = 0;
      for(int i=0; i<Defines.MAX_SKIN_ATTRIBUTES; ++i)
      {
        if(mSkin.GetInstance().mStats.mAttribute[i].mType != (int)SkinAttribute.SA_INVALID)
        {
          if(mAttributeItems[i].Locked == true)
          {
            ++lockCount;
          }
        }
      }

      // Caps the column index at MAX_SKIN_ATTRIBUTES - 1.
      if(lockCount > Defines.MAX_SKIN_ATTRIBUTES - 1)
      {
        lockCount = Defines.MAX_SKIN_ATTRIBUTES - 1;
      }

      mGold = Defines.SkinReforgeLockPrice[(int)data.mQuality, lockCount];

      mCosumedGold.text = mGold.ToString();
    }

    protected void HandleButtonReforgeClicked()
    {
      // Needs at least 1 unit of the quality's material, then enough gold for the current lock
      // price; mGold is cast to int for the comparison.
      if(LocalPlayer.Instance.GetMoney(mMaterialType) < 1)
      {
        MessageboxManager.Instance.Show(string.Format(TextDataManager.Instance.GetData(TextDefines.TEXT_NOT_ENOUGH_MONEY), TextDataManager.Instance.GetData(Utility.GetCurrencyName(mMaterialType))), Messagebox.Buttons.OK);
        return;
      }

      if(LocalPlayer.Instance.GetMoney(CurrencyType.CRT_GOLD) < (int)mGold)
      {
        MessageboxManager.Instance.Show(string.Format(TextDataManager.Instance.GetData(TextDefines.TEXT_NOT_ENOUGH_MONEY), TextDataManager.Instance.GetData(Utility.GetCurrencyName(CurrencyType.CRT_GOLD))), Messagebox.Buttons.OK);
        return;
      }

      ushort[] locked = new ushort[Defines.MAX_SKIN_ATTRIBUTES];
      for(int i=0; i<Defines.MAX_SKIN_ATTRIBUTES; ++i)
      {
        // The mask holds 1 only for locked rows on valid slots; invalid slots are always sent as
        // 0.
        locked[i] = (mSkin.GetInstance().mStats.mAttribute[i].mType != (int)SkinAttribute.SA_INVALID && mAttributeItems[i].Locked == true) ? (ushort)1 : (ushort)0;
      }

      RequestReforgeSkin(mSkin.GetInstance().mID, locked);
      // Stays disabled until StateReforged reaches its end.
      mButtonReforge.interactable = false;
    }

    /// <summary>
    /// Packet layout: message id as ushort, skin ID, then one ushort per attribute slot, so locked
    /// needs at least MAX_SKIN_ATTRIBUTES entries. UpdateHeader runs after all pushes.
    /// </summary>
    public static void RequestReforgeSkin(uint skinID, ushort[] locked)
    {
      NetPacket packet = new NetPacket();

      packet.Push((ushort)NetMessage.MSG_SKIN_REFORGE);
      packet.Push(skinID);
      for(int i=0; i<Defines.MAX_SKIN_ATTRIBUTES; ++i)
      {
        packet.Push(locked[i]);
      }
      packet.UpdateHeader();

      ServerProxyManager.Instance.GetWorldServerProxy().Send(packet.Base);
    }

    /// <summary>
    /// If a previous reveal is still running, it is cleared and the unlocked rows show their
    /// buffered data at once. Then a new sequence is queued. The iterator body only runs when the
    /// state machine steps it, so SetSkin buffers the new texts before the sequence starts
    /// revealing them.
    /// </summary>
    public void HandleReforged()
    {
      if(mStateMachine.Idle() == false)
      {
        mStateMachine.Clear();

        for(int i=0; i<Defines.MAX_SKIN_ATTRIBUTES; ++i)
        {
          if(mSkin.GetInstance().mStats.mAttribute[i].mType != (int)SkinAttribute.SA_INVALID && mAttributeItems[i].Locked == false)
          {
            mAttributeItems[i].ShowData();
          }
        }
      }
      mStateMachine.PushState(StateReforged());

      SetSkin(mSkin, false);
    }

    /// <summary>
    /// Order of the reveal: icon effect, 0.8 s, value effect, 0.2 s, value shown, then for each
    /// unlocked valid row its effect, 0.2 s, and the row shown. Example: 3 unlocked rows take 0.8 +
    /// 0.2 + 0.6 = 1.6 s before the button is re-enabled.
    /// </summary>
    protected IEnumerable StateReforged()
    {
      mEffect.Reset();
      mEffect.SetPlaying(true);

      yield return UtilityStates.Delay(0.8f);

      mValueItem.PlayEffect();

      yield return UtilityStates.Delay(0.2f);

      mValueItem.ShowData();

      for(int i=0; i<Defines.MAX_SKIN_ATTRIBUTES; ++i)
      {
        if(mSkin.GetInstance().mStats.mAttribute[i].mType != (int)SkinAttribute.SA_INVALID && mAttributeItems[i].Locked == false)
        {
          mAttributeItems[i].PlayEffect();

          yield return UtilityStates.Delay(0.2f);

          mAttributeItems[i].ShowData();
        }
      }

      mButtonReforge.interactable = true;

      yield return StateMachine.InnerState.OnExit;
    }
  }
}
