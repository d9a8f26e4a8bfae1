/*
 * Shows a single unit entity for dressing up. SetUnit, Equip and both UnEquip overloads change
 * what the entity wears and then restart loading. Each Update does one of two things. While
 * loading, it polls the loading listener until it completes and then loads the entity onto the
 * chosen layer. Once loaded, it ticks the entity and plays random idle postures and blinks. A Show
 * request waits until loading finishes, then plays the show posture and attaches per-model
 * effects, which are destroyed whenever the unit changes or the room is destroyed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace CS
{
	public class DressingRoom
	{
		public static float IdlePeriodMin = 10F;
		public static float IdlePeriodMax = 20F;
		public static float BlinkPeriodMin = 3F;
		public static float BlinkPeriodMax = 6F;

		/// <summary>
		/// Raised with the posture index chosen for each random idle posture.
		/// </summary>
		public delegate void IdlePostureHandler(CS.DressingRoom dressingRoom, int posture);

		public enum State
		{
			Loaded = 0,
			Loading = 1
		}

		protected CS.Entity mEntity;
		protected CS.DressingRoom.State mState;
		protected CS.AssetBundleLoadingListener mLoadingListener = new CS.AssetBundleLoadingListener();
		protected CS.UnitEntity mUnitEntity = new CS.UnitEntity();
		/// <summary>
		/// Both timers count down from the maximum period, so at the defaults the first idle
		/// posture fires once deltaTime has summed past 20 and the first blink past 6.
		/// </summary>
		protected float mIdleDelta = CS.DressingRoom.IdlePeriodMax;
		protected float mBlinkDelta = CS.DressingRoom.BlinkPeriodMax;
		/// <summary>
		/// A pending request, consumed by UpdateLoading when loading completes, so Show can be
		/// called before assets are ready.
		/// </summary>
		protected bool mShow;
		protected string mLayer = CS.RenderLayer.Entity;
		protected List<UnityEngine.GameObject> mShowEffects = new List<UnityEngine.GameObject>();

		public event CS.DressingRoom.IdlePostureHandler IdlePosture;

		public DressingRoom()
		{
			return;
		}

		public void Destroy()
		{
			this.mState = CS.DressingRoom.State.Loaded;
			this.mLoadingListener.ClearSources();
			this.ClearShowEffects();
			this.mUnitEntity.Destroy();
			return;
		}

		public void Update(float deltaTime)
		{
			if (this.mState == CS.DressingRoom.State.Loading)
			{
				this.UpdateLoading();
			}
			else
			{
				this.UpdateEntity(deltaTime);
				this.UpdateAnimation(deltaTime);
			}
		}

		public CS.UnitEntity GetUnitEntity()
		{
			return this.mUnitEntity;
		}

		public void SetUnit(uint unit, uint skin)
		{
			// Old show effects go first because they are parented to the entity that is about to
			// change.
			this.ClearShowEffects();
			this.mUnitEntity.SetUnit(CS.UnitDataManager.Instance.GetData(unit), CS.CharacterSkinDataManager.Instance.GetData(skin), true);
			this.StartLoading();
			return;
		}

		public void Equip(uint skin)
		{
			CS.SkinData skinData = CS.SkinDataManager.Instance.GetData(skin);
			if (skinData != null)
			{
				// Types 0 and 1 go to the weapon. Type 2 finds the first slot from ES_BEGIN
				// through slot value 7 that suits the equipment's subtype. If no slot suits,
				// nothing is equipped but loading still restarts. Unknown skin data changes
				// nothing and does not restart loading.
				if (skinData.mApplicableType == 0 || skinData.mApplicableType == 1)
				{
					this.mUnitEntity.ArmWeapon(skinData);
				}
				else if (skinData.mApplicableType == 2)
				{
					CS.EquipmentData equipmentData = CS.EquipmentDataManager.Instance.GetData(skinData.mApplicableKind);
					for (CS.EquipmentSlot slot = CS.EquipmentSlot.ES_BEGIN; (int)slot <= 7; slot++)
					{
						if (CS.Utility.IsSuitable(CS.ItemType.IT_EQUIPMENT, equipmentData.mSubType, slot))
						{
							this.mUnitEntity.EquipEquipment(slot, skinData);
							break;
						}
					}
				}
				this.StartLoading();
			}
		}

		public void UnEquip(CS.SkinApplicableType type, uint kind)
		{
			// Clearing uses the same slot search as Equip and passes null for the skin.
			if (type == 0 || type == CS.SkinApplicableType.SAT_GUN)
			{
				this.mUnitEntity.ArmWeapon(null);
			}
			else if (type == CS.SkinApplicableType.SAT_EQUIPMENT)
			{
				CS.EquipmentData equipmentData = CS.EquipmentDataManager.Instance.GetData(kind);
				for (CS.EquipmentSlot slot = CS.EquipmentSlot.ES_BEGIN; (int)slot <= 7; slot++)
				{
					if (CS.Utility.IsSuitable(CS.ItemType.IT_EQUIPMENT, equipmentData.mSubType, slot))
					{
						this.mUnitEntity.EquipEquipment(slot, null);
						break;
					}
				}
			}
			this.StartLoading();
		}

		public void UnEquip()
		{
			// Clears every weapon and equipment, then arms null, before reloading.
			this.mUnitEntity.ClearWeapons();
			this.mUnitEntity.ClearEquipments();
			this.mUnitEntity.ArmWeapon(null);
			this.StartLoading();
			return;
		}

		public void Show()
		{
			this.mShow = true;
			return;
		}

		public void SetLayer(string layer)
		{
			this.mLayer = layer;
			return;
		}

		public void StartLoading()
		{
			// Prepare rebuilds the listener's sources before the state switches, so the next
			// Update polls the new set.
			this.Prepare();
			this.mState = CS.DressingRoom.State.Loading;
			return;
		}

		public void CheckLoading()
		{
			// Polls once right away, whatever the current state, instead of waiting for the next
			// Update.
			this.UpdateLoading();
			return;
		}

		protected void UpdateLoading()
		{
			if (this.mLoadingListener.IsCompleted())
			{
				// The entity is loaded before a pending Show is played, because ShowImp reads the
				// entity's skin and game object.
				this.Load();
				this.mState = CS.DressingRoom.State.Loaded;
				if (this.mShow)
				{
					this.ShowImp();
					this.mShow = false;
				}
			}
		}

		protected void UpdateEntity(float deltaTime)
		{
			this.mUnitEntity.Update(deltaTime);
			return;
		}

		protected void UpdateAnimation(float deltaTime)
		{
			// Example: with 0.5 left and a 0.6 step the timer reaches -0.1 and fires. Version-0
			// skins pick posture 1, 2 or 3, since the integer Random.Range excludes its upper
			// bound, and other skins always pick 2. The timer then restarts at a random value from
			// 10 to 20.
			this.mIdleDelta = this.mIdleDelta - deltaTime;
			if (this.mIdleDelta < 0F)
			{
				int posture = 0;
				if (this.mUnitEntity.GetSkin().mVersion == 0)
				{
					int[] postures = new int[] { 1, 2, 3 };
					posture = postures[UnityEngine.Random.Range(0, postures.Length)];
				}
				else
				{
					int[] postures = new int[] { 2 };
					posture = postures[UnityEngine.Random.Range(0, postures.Length)];
				}
				this.mUnitEntity.SetAnimatorInt(CS.UnitAnimatorParam.Posture_Index, posture);
				this.mUnitEntity.SetAnimatorTrigger(CS.UnitAnimatorParam.Posture);
				if (this.IdlePosture != null)
				{
					this.IdlePosture(this, posture);
				}
				this.mIdleDelta = UnityEngine.Random.Range(CS.DressingRoom.IdlePeriodMin, CS.DressingRoom.IdlePeriodMax);
			}
			this.mBlinkDelta = this.mBlinkDelta - deltaTime;
			if (this.mBlinkDelta < 0F)
			{
				this.mUnitEntity.Blink();
				this.mBlinkDelta = UnityEngine.Random.Range(CS.DressingRoom.BlinkPeriodMin, CS.DressingRoom.BlinkPeriodMax);
			}
		}

		protected void Prepare()
		{
			// Old sources are cleared so the listener holds only what the entity's Prepare
			// requests between BeginSources and EndSources.
			this.mLoadingListener.ClearSources();
			this.mLoadingListener.BeginSources();
			this.mUnitEntity.Prepare();
			this.mLoadingListener.EndSources();
			return;
		}

		protected void Load()
		{
			this.mUnitEntity.Load();
			this.mLoadingListener.ClearSources();
			// The layer is looked up by name after loading; NameToLayer gives -1 for a name that
			// does not exist.
			CS.Utility.SetGameObjectLayer(this.mUnitEntity.GetEntity(), UnityEngine.LayerMask.NameToLayer(this.mLayer));
			return;
		}

		protected void ShowImp()
		{
			// For CSV_1 skins this plays show posture 10 and resets the idle timer to its maximum,
			// so no random idle posture starts for the next 20 units of time.
			if (this.mUnitEntity.GetSkin().mVersion == CS.CharacterSkinVersion.CSV_1)
			{
				this.mUnitEntity.SetAnimatorInt(CS.UnitAnimatorParam.Posture_Index, 10);
				this.mUnitEntity.SetAnimatorTrigger(CS.UnitAnimatorParam.Posture);
				this.mIdleDelta = CS.DressingRoom.IdlePeriodMax;
			}
			this.HandleShow();
		}

		protected void HandleShow()
		{
			this.ClearShowEffects();
			string modelShow = this.mUnitEntity.GetSkin().mModelShow;
			UnityEngine.GameObject entity = this.mUnitEntity.GetEntity();
			// The effect is chosen by substring of the skin's show model name, and the first match
			// wins; names matching none get no effect. Passing false for worldPositionStays keeps
			// each prefab's local transform under its parent. Tyrant, Shirley and FireDrake also
			// need named child objects inside the entity.
			if (modelShow.Contains("Glenn"))
			{
				this.mShowEffects.Add(UnityEngine.Object.Instantiate<UnityEngine.GameObject>(CS.AssetBundleManager.Instance.Retrieve(CS.AssetBundleNames.Effect).GetAsset<UnityEngine.GameObject>("CS_Effect_Charater_Glenn_Show_10"), entity.transform, false));
			}
			else if (modelShow.Contains("Tyrant"))
			{
				this.mShowEffects.Add(UnityEngine.Object.Instantiate<UnityEngine.GameObject>(CS.AssetBundleManager.Instance.Retrieve(CS.AssetBundleNames.Effect).GetAsset<UnityEngine.GameObject>("CS_Effect_Charater_Tyrant_Show_10"), entity.transform, false));
				UnityEngine.GameObject weapon = CS.Utility.FindGameObjectByName(entity, "CS_Weapon_MachineGun_M249", false);
				this.mShowEffects.Add(UnityEngine.Object.Instantiate<UnityEngine.GameObject>(CS.AssetBundleManager.Instance.Retrieve(CS.AssetBundleNames.Effect).GetAsset<UnityEngine.GameObject>("CS_Effect_Charater_Tyrant_Show_10_1"), weapon.transform, false));
			}
			else if (modelShow.Contains("Shirley"))
			{
				this.mShowEffects.Add(UnityEngine.Object.Instantiate<UnityEngine.GameObject>(CS.AssetBundleManager.Instance.Retrieve(CS.AssetBundleNames.Effect).GetAsset<UnityEngine.GameObject>("CS_Effect_Charater_Shirley_Show_10_1"), entity.transform, false));
				this.mShowEffects.Add(UnityEngine.Object.Instantiate<UnityEngine.GameObject>(CS.AssetBundleManager.Instance.Retrieve(CS.AssetBundleNames.Effect).GetAsset<UnityEngine.GameObject>("CS_Effect_Charater_Shirley_Show_10_2"), entity.transform, false));
				UnityEngine.GameObject wheel = CS.Utility.FindGameObjectByName(entity, "Dummy_Wheel_01", false);
				this.mShowEffects.Add(UnityEngine.Object.Instantiate<UnityEngine.GameObject>(CS.AssetBundleManager.Instance.Retrieve(CS.AssetBundleNames.Effect).GetAsset<UnityEngine.GameObject>("CS_Effect_Charater_Shirley_Show_10_3"), wheel.transform, false));
			}
			else if (modelShow.Contains("FireDrake"))
			{
				UnityEngine.GameObject head = CS.Utility.FindGameObjectByName(entity, "Bone_Head", false);
				UnityEngine.GameObject effect = UnityEngine.Object.Instantiate<UnityEngine.GameObject>(CS.AssetBundleManager.Instance.Retrieve(CS.AssetBundleNames.Effect).GetAsset<UnityEngine.GameObject>("CS_Effect_Charater_FireDrake_Show_10"), head.transform, false);
				// After parenting, the FireDrake effect gets a fixed rotation relative to the head
				// bone.
				effect.transform.localEulerAngles = new UnityEngine.Vector3(90.65F, -45.58F, -43.894F);
				this.mShowEffects.Add(effect);
			}
		}

		protected void ClearShowEffects()
		{
			foreach (UnityEngine.GameObject effect in this.mShowEffects)
			{
				// Unity objects destroyed elsewhere, for example together with their parent,
				// compare equal to null and are skipped.
				if (effect != null)
				{
					UnityEngine.Object.Destroy(effect);
				}
			}
			this.mShowEffects.Clear();
			return;
		}
	}
}
