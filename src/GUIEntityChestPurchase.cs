/*
 * Runs the chest purchase dialog, where the player picks a batch size and confirms. Initialise
 * builds the window and one toggle per ChestPurchaseBatch value. SetData must follow, because it
 * stores the chest and selects the single batch before the first Refresh. Refresh highlights the
 * chosen toggle and shows the total cost, and OK checks the player's money against the same total
 * before requesting the purchase and closing.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

namespace CS
{
    public class GUIEntityChestPurchase : GUIEntity
    {
        protected GameObject mWindow;
        protected Text mCostTitle;
        protected Image mCostCurrency;
        protected Text mCost;
        protected Button mButtonOK;
        protected Button mButtonCancel;
        protected Button[] mBatchToggle = new Button[(int) ChestPurchaseBatch.CPB_COUNT];
        protected Image[] mBatchToggleIcon = new Image[(int) ChestPurchaseBatch.CPB_COUNT];
        protected Text[] mBatchTitle = new Text[(int) ChestPurchaseBatch.CPB_COUNT];
        protected ChestData mChest;
        /// <summary>
        /// Starts at CPB_COUNT, which is past the end of the batch-count table, until SetData
        /// selects CPB_ONE.
        /// </summary>
        protected ChestPurchaseBatch mBatch = ChestPurchaseBatch.CPB_COUNT;

        public GUIEntityChestPurchase()
	    {
        }

        public override void Initialise()
        {
            mWindow = GameObject.Instantiate<GameObject>(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("ChestPurchase"));
            mWindow.transform.SetParent(GUISystem.Instance.GetGUIRoot().transform, false);

            for (int i = 0; i < mBatchToggle.Length; ++i)
            {
                // Copied into a per-iteration local so that each click lambda keeps its own batch
                // instead of sharing the loop variable.
                ChestPurchaseBatch batch = (ChestPurchaseBatch)i;
                Transform group = mWindow.transform.Find("Panel/BatchGroup_" + i);
                mBatchToggle[i] = group.Find("Toggle").GetComponent<Button>();
                mBatchToggle[i].gameObject.AddComponent<ButtonSoundHandler>();
                mBatchToggle[i].onClick.AddListener(() => { HandleBatchToggleClicked(batch); });
                mBatchToggleIcon[i] = mBatchToggle[i].transform.Find("Icon").GetComponent<Image>();
                mBatchTitle[i] = group.Find("Title").GetComponent<Text>();

                // Only the one and ten batches get a title text here.
                if (ChestPurchaseBatch.CPB_ONE == batch)
                    mBatchTitle[i].text = TextDataManager.Instance.GetData(15107u);
                else if (ChestPurchaseBatch.CPB_TEN == batch)
                    mBatchTitle[i].text = TextDataManager.Instance.GetData(15108u);
            }

            Transform costGroup = mWindow.transform.Find("Panel/CostGroup");
            mCostTitle = costGroup.Find("Title").GetComponent<Text>();
            mCostTitle.text = TextDataManager.Instance.GetData(15109u);
            mCostCurrency = costGroup.Find("Currency").GetComponent<Image>();
            mCost = costGroup.Find("Cost").GetComponent<Text>();

            mButtonOK = mWindow.transform.Find("Panel/ButtonOK").GetComponent<Button>();
            Utility.AssembleStandardButton(mButtonOK, TextDataManager.Instance.GetData(TextDefines.TEXT_OK));
            mButtonOK.onClick.AddListener(HandleButtonOKClicked);

            mButtonCancel = mWindow.transform.Find("Panel/ButtonCancel").GetComponent<Button>();
            Utility.AssembleStandardButton(mButtonCancel, TextDataManager.Instance.GetData(TextDefines.TEXT_CANCEL));
            mButtonCancel.onClick.AddListener(HandleButtonCancelClicked);
        }

        public override void Destroy()
        {
            GameObject.Destroy(mWindow);
        }

        public void SetData(ChestData chest)
        {
            mChest = chest;
            mBatch = ChestPurchaseBatch.CPB_ONE;
            Refresh(true);
        }

        protected void Refresh(bool instant)
        {
            for (int i = 0; i < mBatchToggleIcon.Length; ++i)
            {
                // The selected icon fades to full alpha over 0.1 s, or at once when instant is
                // set; the others drop to zero at once.
                bool flag = i == (int)mBatch;
                mBatchToggleIcon[i].CrossFadeAlpha(flag ? 1f : 0f,
                    (instant || flag == false) ? 0f : 0.1f, true);
            }

            KeyValuePair<CurrencyType, long> price = LocalPlayer.Instance.GetChestPrice(mChest);

            mCostCurrency.sprite = AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<Sprite>(Utility.GetCurrencyIcon(price.Key));
            // Total cost is the unit price times the batch's count, shown with group separators;
            // for example, a price of 300 for a batch of 10 shows 3,000 in cultures that use
            // commas.
            mCost.text = ((long)(price.Value * ((long)Defines.ChestPurchaseBatchCount[(int)mBatch]))).ToString("N0");
        }

        protected void HandleBatchToggleClicked(ChestPurchaseBatch batch)
        {
            // Clicking the batch that is already selected does nothing.
            if (mBatch != batch)
            {
                mBatch = batch;
                Refresh(false);
            }
        }

        protected void HandleButtonOKClicked()
        {
            KeyValuePair<CurrencyType, long> price = LocalPlayer.Instance.GetChestPrice(mChest);
            // Uses the same total as Refresh. When money is short, a message names the currency
            // and the dialog stays open.
            if (LocalPlayer.Instance.GetMoney(price.Key) < (price.Value * ((long)Defines.ChestPurchaseBatchCount[(int)mBatch])))
            {
                MessageboxManager.Instance.Show(string.Format(TextDataManager.Instance.GetData(TextDefines.TEXT_NOT_ENOUGH_MONEY),
                    TextDataManager.Instance.GetData(Utility.GetCurrencyName(price.Key))), Messagebox.Buttons.OK);
                return;
            }

            // The request is sent and the dialog closes without waiting for a reply.
            GUIEntityChest.RequestPurchaseChest(mChest.mKind, mBatch);
            GUISystem.Instance.RemoveEntity<GUIEntityChestPurchase>();
        }

        protected void HandleButtonCancelClicked()
        {
            GUISystem.Instance.RemoveEntity<GUIEntityChestPurchase>();
        }
    }
}
