/*
 * Builds and sizes an item tooltip window from the Item stored under the trigger's "Item" key.
 * OnShow creates the window from a GUI asset on first use, then Refresh fills the name, icon and a
 * description whose contents depend on the item's runtime type. After that it stacks the name,
 * icon and description vertically and fits the window height to the description. The window and
 * its child references are created once and reused on every later show.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace CS
{
    public class ItemTooltip : Tooltip
    {
        /// <summary>
        /// Returned by GetName, which is how the tooltip identifies itself.
        /// </summary>
        public static string Name = "ItemTooltip";
        /// <summary>
        /// Key that callers must use in TooltipTrigger.userData to pass the Item; OnShow returns
        /// false when it is missing.
        /// </summary>
        public static string DataItem = "Item";

        /// <summary>
        /// Null until the first successful OnShow; EnsureWindowCreated fills it along with the
        /// three child references below.
        /// </summary>
        protected GameObject mWindow;

        protected Text mName;
        protected Image mIcon;
        protected Text mDescription;

        public override string GetName()
        {
            return Name;
        }

        public override GameObject GetTooltip()
        {
            return mWindow;
        }

        /// <summary>
        /// Returns false, without creating or touching the window, when the trigger carries no
        /// entry under DataItem or the entry is not an Item.
        /// </summary>
        public override bool OnShow(TooltipTrigger trigger)
        {
            if (!trigger.userData.ContainsKey(DataItem))
                return false;

            var item = trigger.userData[DataItem] as Item;
            if (item == null)
                return false;

            // May be null; Refresh then leaves out the skin set section of equipment descriptions.
            var unit = Utility.GetLocalUnit();

            // Must run before Refresh, because Refresh writes to mName, mIcon and mDescription,
            // which stay null until the window exists.
            EnsureWindowCreated();

            // Texts are filled before the layout below, because the layout reads preferredHeight,
            // which depends on the text just set. The icon is then placed 20 units below the
            // bottom of the name.
            Refresh(item, unit);

            // Update RectTransform.
            mIcon.rectTransform.anchoredPosition = new Vector2(
                mIcon.rectTransform.anchoredPosition.x,
                mName.rectTransform.anchoredPosition.y - mName.preferredHeight - 20f);

            // The description starts 40 units below the icon's bottom edge; for example, an icon
            // at y -60 with height 64 puts it at y -164.
            mDescription.rectTransform.anchoredPosition = new Vector2(
                mDescription.rectTransform.anchoredPosition.x,
                mIcon.rectTransform.anchoredPosition.y - mIcon.rectTransform.sizeDelta.y - 40f);

            // An empty description gets zero height rather than its preferred height. The window
            // height that follows adds the description's distance from the top, its height and its
            // horizontal offset as a bottom margin: with local position (10, -164) and height 100,
            // the window becomes 274 tall.
            mDescription.rectTransform.sizeDelta = new Vector2(
                mDescription.rectTransform.sizeDelta.x,
                string.IsNullOrEmpty(mDescription.text) == false ? mDescription.preferredHeight : 0f);

            (mWindow.transform as RectTransform).sizeDelta = new Vector2(
                (mWindow.transform as RectTransform).sizeDelta.x,
                Mathf.Abs(mDescription.rectTransform.localPosition.y) + mDescription.rectTransform.sizeDelta.y + Mathf.Abs(mDescription.rectTransform.localPosition.x));

            return base.OnShow(trigger);
        }

        public override bool OnHide(TooltipTrigger trigger)
        {
            return base.OnHide(trigger);
        }

        /// <summary>
        /// Loads the "ItemTooltip" prefab, parents it under the GUI root without keeping world
        /// position, and looks up the Name, Icon and Description children; later calls do nothing.
        /// </summary>
        protected void EnsureWindowCreated()
        {
            if (mWindow == null)
            {
                mWindow = GameObject.Instantiate(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("ItemTooltip"));
                mWindow.transform.SetParent(GUISystem.Instance.GetGUIRoot().transform, false);

                mName = mWindow.transform.Find("Name").GetComponent<Text>();
                mIcon = mWindow.transform.Find("Icon").GetComponent<Image>();
                mDescription = mWindow.transform.Find("Description").GetComponent<Text>();
            }
        }

        /// <summary>
        /// Sets the name and icon and rebuilds the description from scratch on every call, so
        /// nothing from a previously shown item remains.
        /// </summary>
        protected void Refresh(Item item, Unit unit)
        {
            // Set name.
            mName.text = item.GetName();

            // Set icon.
            mIcon.sprite = AssetBundleManager.Instance.Retrieve(AssetBundleNames.Icon).GetAsset<Sprite>(item.GetIcon());

            // Generate description.
            string description = string.Empty;

            // Only the first matching branch runs, so an object that matches several of these
            // types gets only that branch's text; items of no listed type get an empty
            // description.
            if (item is ItemMelee)
            {
                ItemMelee itemMelee = item as ItemMelee;
                if (itemMelee != null &&
                    itemMelee.GetSkin() != null)
                {
                    // Each section begins with a newline; the Trim at the end removes the leading
                    // one, so the first section starts on the first line.
                    description += "\n";
                    description += GetSkinStatsTooltip(itemMelee.GetSkin());
                }
            }
            else if (item is ItemGun)
            {
                ItemGun itemGun = item as ItemGun;
                if (itemGun != null)
                {
                    // The gun's data supplies the ammunition kind and the sub-type checked below.
                    GunData data = itemGun.GetData();

                    if (itemGun.GetSkin() != null)
                    {
                        description += "\n";
                        description += GetSkinStatsTooltip(itemGun.GetSkin());
                    }

                    description += "\n";
                    // The ammunition line is added for every gun, with or without a skin, and
                    // reads the ammunition's name through the kind stored in the gun data.
                    description += TextDataManager.Instance.GetData(TextDefines.TEXT_AMMO, true);
                    description += " ";
                    description += AmmunitionDataManager.Instance.GetData(data.mAmmunition).mName;

                    // Only for the backpack sub-type is one more localized line added, separated
                    // by a blank line.
                    if (data.mSubType == (ushort)EquipmentType.ET_BACKPACK)
                    {
                        description += "\n\n";
                        description += TextDataManager.Instance.GetData(15186, true);
                    }
                }
            }
            else if (item is ItemEquipment)
            {
                ItemEquipment itemEquipment = item as ItemEquipment;
                if (itemEquipment != null)
                {
                    EquipmentData data = itemEquipment.GetData();

                    // Stat slots with type 0 are empty and are skipped, so only filled slots
                    // produce a line.
                    for (ushort i = 0; i < data.mStats.Length; ++i)
                    {
                        if (data.mStats[i].mType != 0)
                        {
                            description += "\n";
                            description += TextDataManager.Instance.GetData(Utility.GetStatName((ItemStat)data.mStats[i].mType), true);
                            description += " ";

                            // Durability on armor shows the live current and maximum values
                            // instead of the static stat value; with "N0" formatting, 1234 and
                            // 2000 become "1,234/2,000" under a culture that groups with commas.
                            if (data.mStats[i].mType == (ushort)ItemStat.IS_DURABILITY &&
                                itemEquipment is ItemArmor)
                            {
                                ItemArmor itemArmor = itemEquipment as ItemArmor;
                                description += itemArmor.GetDurability().ToString("N0") + "/" + itemArmor.GetMaxDurability().ToString("N0");
                            }
                            else
                            {
                                // The number is appended with its default string conversion,
                                // without a format string.
                                description += data.mStats[i].mValue;
                            }
                        }
                    }

                    // The skin stats block ends with a newline per attribute; the set listing
                    // below relies on that to start on a fresh line.
                    if (itemEquipment.GetSkin() != null)
                    {
                        description += "\n";
                        description += GetSkinStatsTooltip(itemEquipment.GetSkin());

                        // The set listing needs the unit to know which set pieces it owns, so
                        // without a local unit only the skin's own stats are shown.
                        if (unit != null)
                        {
                            SkinData skinData = SkinDataManager.Instance.GetData(itemEquipment.GetSkin().mKind);
                            if (skinData != null)
                            {
                                SkinSetData skinSetData = SkinSetDataManager.Instance.GetData(skinData.mSet);
                                if (skinSetData != null)
                                {
                                    description += "\n";

                                    // Each piece of the set takes one line: owned pieces in normal
                                    // text, the rest wrapped in a grey colour tag.
                                    foreach (SkinData skin in skinSetData.mSkins)
                                    {
                                        if (unit.IsSkinAvailableForSkinSet(skin.mKind) == true)
                                        {
                                            description += skin.mName;
                                        }
                                        else
                                        {
                                            description += Utility.GetColoredText(new Color32(106, 106, 106, 255), skin.mName);
                                        }

                                        description += "\n";
                                    }

                                    description += "\n";

                                    {
                                        // Number of pieces of this set the unit has; it decides
                                        // which set effects appear active.
                                        ushort skins = unit.GetSkinSetAvailableSkins(skinSetData.mKind);
                                        foreach (SkinSetEffectData effect in skinSetData.mEffects)
                                        {
                                            string description_effect = string.Format(TextDataManager.Instance.GetData(TextDefines.TEXT_SKIN_SET_EFFECT_PREFIX, true), effect.mCount) + effect.mDescription;
                                            // An effect counts as reached when the owned count is
                                            // at least its required count: with 2 pieces owned,
                                            // effects needing 2 and 4 show as normal and greyed
                                            // respectively.
                                            if (skins >= effect.mCount)
                                            {
                                                description += description_effect;
                                            }
                                            else
                                            {
                                                description += Utility.GetColoredText(new Color32(106, 106, 106, 255), description_effect);
                                            }

                                            description += "\n";
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            else if (item is ItemAttachment)
            {
                ItemAttachment itemAttachment = item as ItemAttachment;
                if (itemAttachment != null)
                {
                    AttachmentData attachmentData = itemAttachment.GetData();

                    for (ushort i = 0; i < attachmentData.mStats.Length; ++i)
                    {
                        if (attachmentData.mStats[i].mType != 0)
                        {
                            description += "\n";
                            description += TextDataManager.Instance.GetData(Utility.GetStatName((ItemStat)attachmentData.mStats[i].mType), true);
                            description += " ";
                            description += attachmentData.mStats[i].mValue;
                        }
                    }

                    // Builds "name, name, " from the guns this attachment fits; ids with no gun
                    // data are skipped.
                    string compatible = string.Empty;
                    for (ushort i = 0; i < attachmentData.mCompatibles.Length; ++i)
                    {
                        GunData gunData = GunDataManager.Instance.GetData(attachmentData.mCompatibles[i]);
                        if (gunData != null)
                        {
                            compatible += gunData.mName;
                            compatible += TextDataManager.Instance.GetData(TextDefines.TEXT_COMMA, true) + " ";
                        }
                    }

                    // Trim removes the trailing space, and the next Trim removes the trailing
                    // comma characters, so "A, B, " becomes "A, B". With no compatible guns the
                    // string stays empty but the compatible line is still added.
                    compatible = compatible.Trim();
                    compatible = compatible.Trim(TextDataManager.Instance.GetData(TextDefines.TEXT_COMMA, true).ToCharArray());

                    description += "\n\n";
                    description += string.Format(TextDataManager.Instance.GetData(TextDefines.TEXT_COMPATIBLE, true), compatible);
                }
            }
            else if (item is ItemAmmunition)
            {
                string compatible = string.Empty;

                // Ammunition looks up guns by its own kind and lists their names the same way as
                // attachments, using a single newline instead of a blank line before the list.
                List<GunData> gunDatas = GunDataManager.Instance.GetDataListByAmmunition(item.GetKind());
                foreach (GunData gunData in gunDatas)
                {
                    compatible += gunData.mName;
                    compatible += TextDataManager.Instance.GetData(TextDefines.TEXT_COMMA, true) + " ";
                }

                compatible = compatible.Trim();
                compatible = compatible.Trim(TextDataManager.Instance.GetData(TextDefines.TEXT_COMMA, true).ToCharArray());

                description += "\n";
                description += string.Format(TextDataManager.Instance.GetData(TextDefines.TEXT_COMPATIBLE, true), compatible);
            }

            // Drops the leading newline of the first section and any trailing newlines, such as
            // the one the skin stats block leaves.
            description = description.Trim();

            // Set description.
            mDescription.text = description;
        }

        /// <summary>
        /// Returns one "name value" line per non-empty attribute, each ending in a newline, or an
        /// empty string when every slot has type 0.
        /// </summary>
        protected string GetSkinStatsTooltip(SkinStats skin)
        {
            string tooltip = string.Empty;

            // The attribute type doubles as an index into Defines.ATTRIBUTE_TOSTRING, which
            // supplies the number format for that type.
            foreach (SkinAttributeEntry entry in skin.mAttribute)
            {
                if (entry.mType != 0)
                {
                    // Set attribute name.
                    tooltip += TextDataManager.Instance.GetData(Utility.GetSkinAttributeName((SkinAttribute)entry.mType), true);
                    tooltip += " ";

                    // Set attribute value.
                    tooltip += entry.mData.ToString(Defines.ATTRIBUTE_TOSTRING[entry.mType]);

                    tooltip += "\n";
                }
            }

            return tooltip;
        }
    }
}
