/*
 * Builds the battle HUD that shows the local unit's health bar, weapon icon, item count and ammo.
 * Initialise instantiates the "Stats" prefab under the GUI root and caches its child widgets. Each
 * Update then reads the unit behind mLocal and refreshes health, count and ammo in that order.
 * SetLocal must run before the first Update, because every update step dereferences mLocal. The
 * weapon sprite is reloaded only by SetLocal and HandleWeaponSwitched, while the per-frame ammo
 * step recolours that same icon.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CS
{
	public class GUIEntityBattleStats : GUIEntity
	{
		protected GameObject		mWindow;
		protected GameObject		mHealthBarGroup;
		protected Image				mHealthBar;
		/// <summary>
		/// Full bar width as authored in the prefab, read once in Initialise; the bar is later
		/// scaled down from this value to show the health fraction.
		/// </summary>
		protected float				mHealthBarWidth;
		protected Image				mWeapon;
		protected Text				mCount;
		protected GameObject		mAmmoGroup;
		protected Text				mAmmoReserved;
		protected Text				mAmmoLoaded;
		protected LocalController	mLocal;

		public override void Initialise()
		{
			mWindow						= GameObject.Instantiate(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("Stats"));
			mWindow.transform.SetParent(GUISystem.Instance.GetGUIRoot().transform, false);
			mHealthBarGroup				= mWindow.transform.Find("HealthBar").gameObject;
			mHealthBar					= mHealthBarGroup.transform.Find("Bar").GetComponent<Image>();
			mHealthBarWidth				= mHealthBar.rectTransform.sizeDelta.x;
			mWeapon						= mWindow.transform.Find("Weapon").GetComponent<Image>();
			mCount						= mWindow.transform.Find("Count").GetComponent<Text>();
			mAmmoGroup					= mWindow.transform.Find("Ammo").gameObject;
			mAmmoReserved				= mAmmoGroup.transform.Find("Reserved").GetComponent<Text>();
			mAmmoLoaded					= mAmmoGroup.transform.Find("Loaded").GetComponent<Text>();
		}

		public override void Destroy()
		{
			GameObject.Destroy(mWindow);
		}

		public override void Update(float deltaTime)
		{
			UpdateHealth(deltaTime);
			UpdateCount(deltaTime);
			UpdateAmmo(deltaTime);
		}

		public void SetLocal(LocalController controller)
		{
			mLocal						= controller;

			RefreshWeapon();
		}

		public void HandleWeaponSwitched(Unit unit)
		{
			// Switch events for any other unit are ignored, so only the local unit's weapon change
			// reloads the icon.
			if (mLocal.GetUnit() == unit)
			{
				RefreshWeapon();
			}
		}

		protected void UpdateHealth(float deltaTime)
		{
			// The whole bar group is hidden while the unit is dead; comparing with activeSelf
			// first avoids calling SetActive every frame when nothing changed.
			bool live					= !mLocal.GetUnit().IsDead();
			if (mHealthBarGroup.activeSelf != live)
			{
				mHealthBarGroup.SetActive(live);
			}

			if (live)
			{
				// Example: 30 health of 120 max gives 0.25, so the bar is a quarter of its full
				// width and its colour sits a quarter of the way from red to white; the clamp
				// keeps the width between zero and full.
				float percentage			= Mathf.Clamp01(mLocal.GetUnit().GetHealth() / mLocal.GetUnit().GetMaxHealth());
				mHealthBar.rectTransform.sizeDelta = new Vector2(mHealthBarWidth * percentage, mHealthBar.rectTransform.sizeDelta.y);
				mHealthBar.color			= Color.Lerp(Color.red, Color.white, percentage);
			}
		}

		protected void UpdateCount(float deltaTime)
		{
			bool count					= false;

			Item item					= mLocal.GetUnit().GetWeapon();
			if (item != null)
			{
				// The count is shown only for a held item that is not an equippable weapon, as the
				// total of the same type and kind in storage; in every other case the text is
				// disabled.
				if (Utility.IsEquippableWeapon(item.GetItemType()) == false)
				{
					uint storage				= mLocal.GetUnit().GetInventory().GetStorageItemTotalCount(item.GetItemType(), item.GetKind());
					mCount.text					= storage.ToString();
					count						= true;
				}
			}

			if (mCount.enabled != count)
			{
				mCount.enabled				= count;
			}
		}

		protected void UpdateAmmo(float deltaTime)
		{
			// A null weapon or any non-gun weapon makes the cast yield null, which hides the ammo
			// group.
			ItemGun itemGun				= mLocal.GetUnit().GetWeapon() as ItemGun;
			bool ammo					= itemGun != null;
			if (mAmmoGroup.activeSelf != ammo)
			{
				mAmmoGroup.SetActive(ammo);
			}

			if (ammo)
			{
				// An empty magazine turns both the weapon icon and the loaded count red,
				// overriding the white that RefreshWeapon set.
				if (itemGun.GetAmmo() <= 0)
				{
					mWeapon.color				= Color.red;
					mAmmoLoaded.color			= Color.red;
				}
				else
				{
					mWeapon.color				= Color.white;
					mAmmoLoaded.color			= Color.white;
				}

				// Reserve ammo is counted from storage only when the battle consumes ammo and the
				// combatant is a Player; otherwise the infinity text is shown.
				if (mLocal.GetBattle().IsAmmoConsumable() && mLocal.GetUnit().GetCombatant() is Player)
				{
					uint storage				= mLocal.GetUnit().GetInventory().GetStorageItemTotalCount(ItemType.IT_AMMUNITION, itemGun.GetData().mAmmunition);
					mAmmoReserved.text			= storage.ToString();
				}
				else
				{
					mAmmoReserved.text			= TextDataManager.Instance.GetData(TextDefines.TEXT_INFINITY);
				}

				mAmmoLoaded.text			= itemGun.GetAmmo().ToString();
			}
		}

		protected void RefreshWeapon()
		{
			Item item					= mLocal.GetUnit().GetWeapon();
			if (item != null)
			{
				mWeapon.enabled				= true;
				mWeapon.color				= Color.white;
				mWeapon.sprite				= AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<Sprite>(item.GetFlatIcon());
				// The icon is sized to 70% of the sprite's rect, so a 100x50 sprite is drawn at
				// 70x35.
				mWeapon.rectTransform.sizeDelta = mWeapon.sprite.rect.size * 0.7f;
			}
			else
			{
				mWeapon.enabled				= false;
			}
		}
	}
}
