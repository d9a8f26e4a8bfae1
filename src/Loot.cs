/*
 * Models a pile of items lying in a battle. A Loot holds an id, a pose read from a binary stream,
 * item slots, a visibility flag and a lazily computed set of shelters. Its LootVisual turns that
 * state into a scene object. The Loot creates its LootVisual in the constructor and forwards
 * Destroy and visibility changes to it. Load must be called separately and does nothing until the
 * battle stage is loaded. Both the model and the display name come from the slots: more than one
 * slot shows as a crate, and a single slot shows its item.
 */
using UnityEngine;
using System.IO;
using System.Collections.Generic;

namespace CS
{
	public class Loot
	{
		public Loot(Battle battle, uint id, bool isDroped)
		{
			mBattle = battle;
			mID = id;
			// The visual is created here but builds no GameObject until LootVisual.Load is called.
			mVisual = new LootVisual(this);
			m_IsDropLoot = isDroped;
		}


	    public bool getIsDropedLoot()
	    {
	        return m_IsDropLoot;
	    }

		public void Destroy()
		{
			mVisual.Destroy();
		}

		public void Update(float deltaTime)
		{
			UpdateTakeShelter();
		}

		public Battle GetBattle()
		{
			return mBattle;
		}

		public uint GetID()
		{
			return mID;
		}

		public Vector3 GetPosition()
		{
			return mPosition;
		}

		public void SetPosition(Vector3 pos)
		{
			mPosition = pos;
		}

		public Quaternion GetRotation()
		{
			return mRotation;
		}

		public void SetRotation(Quaternion rot)
		{
			mRotation = rot;
		}

		/// <summary>
		/// Positions at or past the manager's slot count give null instead of reaching the manager.
		/// </summary>
		public ItemSlot GetSlot(ushort pos)
		{
			if (pos < mSlots.GetNumSlots()) 
			{
				return mSlots.GetSlot(pos);
			}

			return null;
		}

		/// <summary>
		/// Scans in slot order and returns the first slot that holds an item, or null when every
		/// slot is empty.
		/// </summary>
		public ItemSlot PickSlotWithItem()
		{
            for (ushort i = 0; i < GetNumSlots(); ++i)
			{
				ItemSlot slot = GetSlot(i);
				if (slot.GetItem() != null)
				{
					return slot;
				}
			}

			return null;
		}

        public ushort GetNumSlots()
		{
            return mSlots.GetNumSlots();
		}

		public bool IsEmpty()
		{
            // Empty means no slot holds an item, even when slots exist.
            return mSlots.GetNumSlotsWithItem() <= 0;
		}

		public ItemSlot AddSlot(Item item)
		{
            // Asks the manager for the slot at index GetNumSlots(), one past the last current
            // index, and puts the item there.
            ItemSlot slot = mSlots.GetSlot(mSlots.GetNumSlots());
			slot.SetItem(item);
			return slot;
		}

		/// <summary>
		/// Reads seven floats: position x, y, z, then rotation with w first. The Quaternion
		/// constructor takes w last, hence the reordering below.
		/// </summary>
		public void Read(BinaryReader br)
		{
			float x = br.ReadSingle();
			float y = br.ReadSingle();
			float z = br.ReadSingle();
			mPosition = new Vector3(x, y, z);
			
			float w = br.ReadSingle();
			float rx = br.ReadSingle();
			float ry = br.ReadSingle();
			float rz = br.ReadSingle();
			mRotation = new Quaternion(rx, ry, rz, w);
		}

		public bool IsVisible()
		{
			return mVisible;
		}

		public void SetVisible(bool visible)
		{
			// The visual is told only on a real change, so repeated calls with the same value do
			// not touch the GameObject.
			if (mVisible != visible)
			{
				mVisible = visible;
				mVisual.HandleVisibilityChanged();
			}
		}

		public HashSet<Shelter> GetShelters()
		{
			return mShelters;
		}

		public LootVisual GetVisual()
		{
			return mVisual;
		}

		public string GetName()
		{
			string name = string.Empty;

			// With more than one slot, a fixed text entry is used, even if only one of those slots
			// holds an item. Otherwise the name comes from the first filled slot, and it stays
			// empty when there is none.
			if (GetNumSlots() > 1)
			{
				name = TextDataManager.Instance.GetData(7001);
			}
			else
			{
				ItemSlot slot = PickSlotWithItem();
				if (slot != null)
				{
					name = slot.GetItem().GetName();
				}
			}

			return name;
		}

		public string GetModel()
		{
			string model = string.Empty;
			
			// Follows the same rule as GetName: more than one slot gives the crate asset name, one
			// slot gives its item's default-body model, and no item gives an empty string.
			if (GetNumSlots() > 1)
			{
				model = "CS_Item_Crate";
			}
			else
			{
				ItemSlot slot = PickSlotWithItem();
				if (slot != null)
				{   
					model = slot.GetItem().GetModel(BodyType.BT_DEFAULT);
				}
			}
			
			return model;
		}

		protected void UpdateTakeShelter()
		{
			// The set is recomputed only while the flag is set, and the flag is cleared right
			// after. SetPosition and Read leave it alone, so the cached set reflects the position
			// at the last recompute.
			if (mSheltersDirty)
			{
				// The query point is raised 0.1 units above the loot position.
				mShelters = mBattle.GetShelters(mPosition + new Vector3(0f, 0.1f, 0f));
				mSheltersDirty = false;
			}
		}

        private bool m_IsDropLoot = false;
		protected Battle mBattle;
		protected uint mID;
        protected Vector3 mPosition = Vector3.zero;
		protected Quaternion mRotation = Quaternion.identity;
		protected LootVisual mVisual;
		protected ItemSlotManager mSlots = new ItemSlotManager();
		protected bool mVisible = true;
		protected HashSet<Shelter> mShelters = new HashSet<Shelter>();
		protected bool mSheltersDirty = true;
	}

	public class LootVisual
	{
		public LootVisual(Loot loot)
		{
			mLoot = loot;
		}

		/// <summary>
		/// Returns early with mGameObject still null while the stage is not loaded.
		/// HandleVisibilityChanged tolerates that null.
		/// </summary>
		public void Load()
		{
			if (!StageBattle.IsLoaded())
			{
				return;
			}

			mGameObject = new GameObject("Loot");
			// The root sits 0.2 units above the loot position. PlaceProperly later puts the
			// model's bottom at the root's origin.
			mGameObject.transform.position = mLoot.GetPosition() + (Vector3.up * 0.2f);
			mGameObject.transform.rotation = mLoot.GetRotation();
			
			GameObject go = Object.Instantiate(AssetBundleManager.Instance.Retrieve(AssetBundleNames.Item).GetAsset<GameObject>(mLoot.GetModel()));

			// Only single-slot loot can carry a rocket gun's ammo model; a crate never does.
			if (mLoot.GetNumSlots() <= 1)
			{
				ItemSlot slot = mLoot.PickSlotWithItem();
				if (slot != null)
				{
					ItemGun gun = slot.GetItem() as ItemGun;
					if (gun != null && gun.GetSubType() == (ushort)GunSubType.GST_ROCKET)
					{
                            var magazineRoot = Utility.FindGameObjectByName(go, Defines.ItemDummyNames[0], false);
                            // The ammo model is attached only when the model has the dummy child
                            // and the gun still has ammo. It is parented with its local transform
                            // kept.
                            if (magazineRoot != null && gun.GetAmmo() > 0)
							{
								AmmunitionData data = AmmunitionDataManager.Instance.GetData(gun.GetData().mAmmunition);
                    			GameObject clone = Object.Instantiate(AssetBundleManager.Instance.Retrieve(AssetBundleNames.Item).GetAsset<GameObject>(data.mModel));
								clone.transform.SetParent(magazineRoot.transform, false);
							}							
					}
                }
			}

			// Placement runs before parenting, while go is still a top-level object.
			PlaceProperly(go);

			go.transform.SetParent(mGameObject.transform, false);

			// The layer is set after the model is attached to the root.
			Utility.SetGameObjectLayer(mGameObject, LayerMask.NameToLayer(RenderLayer.Entity));
		}

		public void Destroy()
		{
			Object.Destroy(mGameObject);
		}

		public void HandleVisibilityChanged()
		{
			if (mGameObject != null)
				mGameObject.SetActive(mLoot.IsVisible());
		}

		public void SetHighlighting(bool highlighting)
		{
			// Does nothing while mHighlighting is null.
			if (mHighlighting != null)
			{
				if (highlighting)
				{
					mHighlighting.ConstantOnImmediate();
				}
				else
				{
					mHighlighting.ConstantOffImmediate();
				}
			}
		}

		protected void PlaceProperly(GameObject go)
		{
			// Rotate to standing and half inside terrain
			Bounds bounds = Utility.GetGameObjectBounds(go);
			// Areas of the three box faces: index 0 is the x–y face, index 1 the z–y face, and
			// index 2 the x–z face.
			float[] sizes = new float[3] { bounds.size.x * bounds.size.y, bounds.size.z * bounds.size.y, bounds.size.x * bounds.size.z };
			int maxIndex = 0;
			float maxSize = 0f;
			for (int i = 0; i < sizes.Length; i++)
			{
				if (sizes[i] > maxSize)
				{
					maxSize = sizes[i];
					maxIndex = i;
				}
			}

			// Turning the largest face to horizontal lays the item flat. The x–y face is turned
			// 90° about world x, and the z–y face 90° about world z. Index 2 is already
			// horizontal. For example, with sizes (1, 0.2, 3), the areas are 0.2, 0.6 and 3, so no
			// rotation happens.
			if (maxIndex == 0)
			{
				go.transform.Rotate(Vector3.right, 90f, Space.World);
			}
			else if (maxIndex == 1)
			{
				go.transform.Rotate(Vector3.forward, 90f, Space.World);
			}

			// Bounds are taken again because the rotation changed them.
			bounds = Utility.GetGameObjectBounds(go);
			Vector3 position = go.transform.localPosition;
			// Since extents.y - center.y equals -min.y, this shifts the bounds' bottom centre onto
			// the origin. For example, center (1, 2, 0) with extents.y 0.5 gives an offset of (-1,
			// -1.5, 0).
			position += new Vector3(-bounds.center.x, bounds.extents.y - bounds.center.y, -bounds.center.z);
			go.transform.localPosition = position;
		}

		protected Loot mLoot;
		protected GameObject mGameObject;
		protected HighlightingSystem.Highlighter mHighlighting;
	}
}
