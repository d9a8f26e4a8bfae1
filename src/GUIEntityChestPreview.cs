/*
 * Shows a preview of what a chest can give. Initialise builds the window and wires its cancel
 * button, and SetChest then fills a scrolling grid for the given ChestData. The grid starts with
 * one placeholder tile for a random character or chip, followed by every skin loot with a positive
 * chance, ordered by skin quality and then by kind. Each tile is an Item that instantiates its own
 * prefab under the grid content and holds its icon, tooltip and background.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace CS
{
    public class GUIEntityChestPreview : GUIEntity
    {
        /// <summary>
        /// One grid tile. Setup must run first, because the other methods use the references it
        /// stores.
        /// </summary>
        public class Item
        {
            protected GameObject mGroup;
            protected RectTransform mIcon;
            protected TooltipTrigger mTooltip;
            protected Image mBackGround;

            public Item()
            {
            }

            /// <summary>
            /// location is the tile's anchored position inside parent.
            /// </summary>
            public void Setup(Transform parent, Vector2 location)
            {
                mGroup = GameObject.Instantiate<GameObject>(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("ChestPreviewItem"));
                mGroup.transform.SetParent(parent, false);
                (mGroup.transform as RectTransform).anchoredPosition = location;

                mBackGround = mGroup.transform.Find("Background").GetComponent<Image>();
                mIcon = mGroup.transform.Find("Icon") as RectTransform;
                mTooltip = mGroup.AddComponent<TooltipTrigger>();
                mTooltip.tooltipName = TextTooltip.Name;
            }

            public void SetData(Reward reward)
            {
                Utility.ApplyRewardIcon(mIcon, reward, true);
            }

            public void SetDataRandom(Reward reward)
            {                
                Utility.ApplyRewardRandomIcon(mIcon, reward, true);
            }

            public void SetTooltip(string tooltip)
            {
                mTooltip.userData[TextTooltip.DataText] = tooltip;
            }

            public void SetBackGroundColor(Color color)
            {
                mBackGround.color = color;
            }
        }

        protected GameObject mWindow;
        protected Image mChestIcon;
        protected Text mChestName;
        protected ScrollRect mScrollRect;
        protected RectTransform mItemGroup;
        protected List<Item> mItems = new List<Item>();
        protected ChestData mChest;

        public GUIEntityChestPreview()
        {
        }

        public override void Initialise()
        {
            mWindow = GameObject.Instantiate<GameObject>(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("ChestPreview"));
            mWindow.transform.SetParent(GUISystem.Instance.GetGUIRoot().transform, false);

            Button cancel = mWindow.transform.Find("Panel/ButtonCancel").GetComponent<Button>();
            Utility.AssembleStandardButton(cancel, TextDataManager.Instance.GetData(TextDefines.TEXT_CANCEL));
            cancel.onClick.AddListener(HandleButtonCloseClicked);

            mChestIcon = mWindow.transform.Find("Panel/Icon").GetComponent<Image>();
            mChestName = mWindow.transform.Find("Panel/Name").GetComponent<Text>();
            mScrollRect = mWindow.transform.Find("Panel/Scroll View").GetComponent<ScrollRect>();
            mItemGroup = mWindow.transform.Find("Panel/Scroll View/Viewport/Content") as RectTransform;

            Text title = mWindow.transform.Find("Panel/Title").GetComponent<Text>();
            title.text = TextDataManager.Instance.GetData(15019u);

            Text desc = mWindow.transform.Find("Panel/Desc").GetComponent<Text>();
            desc.text = TextDataManager.Instance.GetData(15020u);
        }

        public void SetChest(ChestData data)
        {
            mChest = data;
            mChestIcon.sprite = AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<Sprite>(mChest.mIcon);
            mChestName.text = mChest.mName;

            // Tile index that drives the grid layout of six columns 159 units apart; for example,
            // count 7 places a tile at (159, -159).
            int count = 0;

            // 랜덤 보상
            {
                // The placeholder tile uses a character reward whose data marks it as
                // CHARACTER_OR_CHIP, drawn with the random icon on a white background.
                Reward reward = new Reward();
                reward.mType = (byte)RewardType.RT_CHARACTER;
                reward.mData[0] = (uint)RewardRandomType.CHARACTER_OR_CHIP;

                Item item = new Item();
                item.Setup(mItemGroup, new Vector2((count % 6) * 159, -(count / 6) * 159));
                item.SetDataRandom(reward);

                string temp = TextDataManager.Instance.GetData(TextDefines.TEXT_RANDOM);
                temp += TextDataManager.Instance.GetData(TextDefines.TEXT_CHARACTER);
                temp += TextDataManager.Instance.GetData(TextDefines.TEXT_CHIP);
                item.SetTooltip(temp);

                item.SetBackGroundColor(new Color32(255, 255, 255, 255));

                mItems.Add(item);
                ++count;
            }

            // Only skin loots that can actually drop are listed.
            List<ChestLootData> sortedList = new List<ChestLootData>();
            foreach (ChestLootData entry in data.mLoots)
            {
                if (entry.mReward.mType == (byte)RewardType.RT_SKIN && entry.mChance > 0f)
                {
                    sortedList.Add(entry);
                }
            }

            // Sorts ascending by quality, then by kind when quality is equal.
            sortedList.Sort((ChestLootData a, ChestLootData b) =>
            {
                uint kindA = a.mReward.mData[0];
                uint qualityA = SkinDataManager.Instance.GetData(kindA).mQuality;
                uint kindB = b.mReward.mData[0];
                uint qualityB = SkinDataManager.Instance.GetData(kindB).mQuality;
                if (qualityA == qualityB)
                    return (int)(kindA - kindB);
                else
                    return (int)(qualityA - qualityB);
            });

            foreach (ChestLootData entry in sortedList)
            {
                Item item = new Item();
                item.Setup(mItemGroup, new Vector2((count % 6) * 159, -(count / 6) * 159));
                item.SetData(entry.mReward);
                item.SetTooltip(Utility.GetRewardName(entry.mReward));
                item.SetBackGroundColor(Utility.GetRewardNameColor(entry.mReward));

                mItems.Add(item);
                ++count;
            }

            // Content height is 300 for the first row plus 159 for each further row; for example,
            // 7 tiles give (6 / 6) × 159 + 300 = 459.
            if (count > 0)
            {
                mItemGroup.sizeDelta = new Vector2(mItemGroup.sizeDelta.x,
                    ((count - 1) / 6 * 159 + 300));
            }
            else
            {
                mItemGroup.sizeDelta = new Vector2(mItemGroup.sizeDelta.x, 0f);
            }
        }

        protected void HandleButtonCloseClicked()
        {
            GUISystem.Instance.RemoveEntity<GUIEntityChestPreview>();
        }

        public override void Destroy()
        {
            GameObject.Destroy(mWindow);
        }
    }
}
