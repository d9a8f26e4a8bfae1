/*
 * Lists the skins of one set and the set's effects in a tooltip window, marking which pieces the
 * local player owns and which effects are reached. OnShow looks up the set by the id in the
 * trigger, destroys the rows it made on the previous show, stacks new rows with a separator line
 * between pieces and effects and sets the window height to the bottom of the last row.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace CS
{
    public class SkinSetTooltip : Tooltip
    {
        public static string Name = "SkinSetTooltip";
        /// <summary>
        /// Key for the set id; the value must be a boxed uint, since OnShow unboxes it directly.
        /// </summary>
        public static string DataSet = "Set";

        protected GameObject mWindow;

        protected Image mLine;
        protected List<SkinSetText> mTexts = new List<SkinSetText>();

        public override string GetName()
        {
            return Name;
        }

        public override GameObject GetTooltip()
        {
            return mWindow;
        }

        /// <summary>
        /// Returns false when the key is missing or no set data exists for the id, and in that case
        /// the window is neither created nor changed.
        /// </summary>
        public override bool OnShow(TooltipTrigger trigger)
        {
            if (!trigger.userData.ContainsKey(DataSet))
                return false;

            uint set = (uint)trigger.userData[DataSet];

            SkinSetData data = SkinSetDataManager.Instance.GetData(set);
            if (data == null)
                return false;

            EnsureWindowCreated();

            // Rows from the previous show are destroyed so each show starts with an empty list.
            foreach (SkinSetText text in mTexts)
            {
                text.Destroy();
            }

            mTexts.Clear();

            // Layout runs downward from 8 units below the top. Each row moves y down by its height
            // plus 1.
            float y = -8f;

            foreach (SkinData skin in data.mSkins)
            {
                SkinSetText skinSetText = new SkinSetText();
                skinSetText.Setup(mWindow.transform as RectTransform, new Vector2(0f, y));
                skinSetText.SetText(skin.mName);
                skinSetText.SetActive(LocalPlayer.Instance.IsSkinAvailableForSkinSet(LocalPlayer.Instance.GetPlayerInfo().mCharacter, skin.mKind));
                mTexts.Add(skinSetText);

                y -= skinSetText.GetHeight();
                y -= 1f;
            }

            y -= 4f;

            // The separator sits 4 units below the last piece row, and the effects start 5 units
            // below it.
            mLine.rectTransform.anchoredPosition = new Vector2(mLine.rectTransform.anchoredPosition.x, y);
            y -= 5f;

            {
                // An effect is active when the player owns at least its required number of pieces.
                ushort skins = LocalPlayer.Instance.GetSkinSetAvailableSkins(LocalPlayer.Instance.GetPlayerInfo().mCharacter, data.mKind);
                foreach (SkinSetEffectData effect in data.mEffects)
                {
                    SkinSetText skinSetText = new SkinSetText();
                    skinSetText.Setup(mWindow.transform as RectTransform, new Vector2(0f, y));
                    skinSetText.SetText(string.Format(TextDataManager.Instance.GetData(TextDefines.TEXT_SKIN_SET_EFFECT_PREFIX, true), effect.mCount) + effect.mDescription);
                    skinSetText.SetActive(skins >= effect.mCount);
                    mTexts.Add(skinSetText);
                
                    y -= skinSetText.GetHeight();
                    y -= 1f;
                }
            
                // Worked example: 3 pieces and 2 effects, each 18 high, give -8, -65, -69 at the
                // line, -74, -112, and -118 after this padding, so the window is 118 tall.
                y -= 6f;   
            
                // Change height.
                {
                    var rectTransform = mWindow.transform as RectTransform;
                    rectTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x, Mathf.Abs(y));

                    return base.OnShow(trigger);
                }
            }
        }

        public override bool OnHide(TooltipTrigger trigger)
        {
            return base.OnHide(trigger);
        }

        protected void EnsureWindowCreated()
        {
            if (mWindow == null)
            {
                mWindow = GameObject.Instantiate(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("SkinSetTooltip"));
                mWindow.transform.SetParent(GUISystem.Instance.GetGUIRoot().transform, false);

                mLine = mWindow.transform.Find("Line").GetComponent<Image>();
            }
        }
    }
}
