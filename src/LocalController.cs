/*
 * Turns the local player's pointer, touch and keyboard input into actions on its own unit and into
 * requests to the battle server. Update is the per-frame entry point: it advances the camera,
 * picks the focused interactable, reads input, sends a periodic status sync, polls the anti-cheat
 * checker, restores the auto-pick flag and ends fire presses. Public actions such as Loot, Drop,
 * Mount and SwitchWeapon check conditions locally, pop a warning on some failures, then call a
 * Request method that builds a NetPacket. Setup must run before Update, and SetUnit must supply a
 * unit, because most update paths dereference mUnit without a null check.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

namespace CS
{
	public class LocalController
	{
		/// <summary>
		/// Seconds between move requests while steering continuously. UpdateInput sends one only
		/// once mMotionSyncTime exceeds this, so at most about 20 per second; frames in between
		/// move the unit locally only.
		/// </summary>
		public static float MotionSyncFrequency = 0.05f;
		/// <summary>
		/// UpdateSync sends a status packet each time mStatusSyncTime reaches this, so up to ten
		/// per second while not mounted.
		/// </summary>
		public static float StatusSyncFrequency = 0.1f;
		protected Battle mBattle;
		public Unit mUnit;
		protected CameraController mCameraController;

		/// <summary>
		/// Turn rate in full turns per second when mDirectMove is false. Times 360 and deltaTime it
		/// gives the most degrees turned per frame: 1.8 at a 1/60 s frame allows 1.8 * 360 / 60 =
		/// 10.8 degrees.
		/// </summary>
		public float mMoveSensity = 1.8f;
		/// <summary>
		/// Drag vectors whose magnitude, in screen pixels, is at or below this count as released
		/// and stop the unit.
		/// </summary>
		protected readonly float thresher = 0.1f;
		/// <summary>
		/// Fraction of screen width: on the first frame of a press the joystick anchor jumps toward
		/// the pointer, but no farther than this from its resting base. On a 1920-pixel-wide screen
		/// that is 192 pixels.
		/// </summary>
		protected readonly float mAnchoreFollowRadius = 0.1f;
		/// <summary>
		/// When true the move direction snaps straight to the dragged angle instead of turning at
		/// mMoveSensity.
		/// </summary>
		public bool mDirectMove;
		protected float mMotionSyncTime;

		/// <summary>
		/// Tracks at most one held pointer id, with int.MinValue meaning none. A second down while
		/// one is held is refused, and an up releases only when its id matches the held one.
		/// </summary>
		public class PointerInput
		{
			protected int mPointerPressed = int.MinValue;

			public PointerInput()
			{ }
			public bool InjectPointerDown(int pointerId)
			{
				if (!this.IsPointerPressed())
				{
					this.mPointerPressed = pointerId;
					return true;
				}
				return false;
			}

			public bool InjectPointerUp(int pointerId)
			{
				if (this.IsPointerPressed() &&
					this.mPointerPressed == pointerId)
				{
					this.mPointerPressed = int.MinValue;
					return true;
				}
				return false;
			}

			public bool IsPointerPressed()
			{
				return this.mPointerPressed != int.MinValue;
			}

			/// <summary>
			/// With touches present, returns the position of the touch whose fingerId equals the
			/// held id, or zero when none matches. Without touches it returns the mouse position
			/// whether or not a pointer is held.
			/// </summary>
			public Vector2 GetPointerPosition()
			{
				Vector2 pos = Vector2.zero;
				if (Input.touchCount > 0)
				{
					for (int i = 0; i < Input.touchCount; i++)
					{
						Touch touch = Input.GetTouch(i);
						if (touch.fingerId == this.mPointerPressed)
						{
							pos = touch.position;
						}
					}
				}
				else
				{
					pos = Input.mousePosition;
				}
				return pos;
			}
		}

		/// <summary>
		/// InjectPointerDown hands each press to one of three trackers: motion for the left half of
		/// the screen, aim for the right half, and auto-move steering for the right half while
		/// auto-move is on.
		/// </summary>
		protected PointerInput mMotionInput
		    = new PointerInput();
		/// <summary>
		/// mMotion is the last drag vector (pointer minus anchor); mMotionAnchore is the joystick
		/// centre for the current press and mMotionAnchoreBase the resting centre restored on
		/// release. mIsMotionPointerDown marks that the anchor was already placed for this press.
		/// </summary>
		protected Vector2 mMotion = Vector2.zero;
		public Vector2 mMotionAnchore = Vector2.zero;
		public Vector2 mMotionAnchoreBase = Vector2.zero;
		protected bool mIsMotionPointerDown = false;

		protected float mAutoMoveSyncTime;

		protected PointerInput mAutoMoveInput
		    = new PointerInput();
		protected Vector2 mAutoMoveMotion = Vector2.zero;
		public Vector2 mAutoMoveAnchore = Vector2.zero;
		public Vector2 mAutoMoveAnchoreBase = Vector2.zero;
		protected bool mIsAutoMove = false;
		protected bool mIsAutoMovePointerDown = false;

		protected PointerInput mAimInput
		    = new PointerInput();
		protected Vector2 mAim = Vector2.zero;
		public Vector2 mAimAnchore = Vector2.zero;


		protected int mPointerPressed = int.MinValue;

		protected AntiCheat mAntiCheat = new AntiCheat();
		/// <summary>
		/// Set by UpdateInput when the aim drag crosses outward past the radius. On aim release
		/// InjectPointerUp then targets the line-smallest-angle enemy instead of the nearest one,
		/// and clears the flag.
		/// </summary>
		private bool mAnimOldmagLagerThanFire = false;
		public GUIEntityActionBar mActionBar = null;

		/// <summary>
		/// World-space aim direction on the ground plane, written by CalcDirection when isAnim is
		/// true. Zero means no aim is active, and DrawShotLine then draws nothing new.
		/// </summary>
		protected Vector3 facev3 = Vector3.zero;

		protected Loot mFocusedLoot = null;
		protected Unit mFocusedTeammateDown = null;
		protected Unit mFocusedTeammateReviving = null;
		protected Doorway mFocusedDoorway = null;
		/// <summary>
		/// A null Key means no seat is focused.
		/// </summary>
		public KeyValuePair<Vehicle,ushort> mFocusedSeat;

		public GUIEntityInventory inventoryGUI = null;
		public GUIEntityInventoryLoots inventoryGUILoots = null;

		protected float mStatusSyncTime;
		/// <summary>
		/// Nearby loot, refreshed every 30th frame in Update. UpdateFocused sorts this same list in
		/// place, and UpdateInput uses its count to decide whether to open the loot panel.
		/// </summary>
		private List<Loot> loots;
		/// <summary>
		/// mIsShoted is false while the aim pointer is held; mShootPasedTime counts seconds since
		/// the last aim press or release. Movement turns the unit's facing only when the aim is not
		/// held and more than 0.7 s have passed.
		/// </summary>
		private bool mIsShoted = true;
		private float mShootPasedTime = 0f;
		private GameObject gobj = null;
		protected GameObject mAudioListener = null;

		/// <summary>
		/// When mAutoPickFlag is false, UpdateAutoPickStatus sets it back to true after more than
		/// mAutoPickTimeOut seconds. mPonintDownLastTime is reset on each pointer down, and aim
		/// steers facing only after 0.15 s of it.
		/// </summary>
		public bool mAutoPickFlag = true;
		protected float mAutoPickTimeCounter = 0f;
		protected const float mAutoPickTimeOut = 3f;
		public float mPonintDownLastTime = 0f;

		/// <summary>
		/// Fire sends one operate request and raises mFireFlag; UpdateFire lowers it once
		/// mFireStateDelta exceeds mStopFireDelay. Fire calls while the flag is up send nothing.
		/// </summary>
		public bool mFireFlag = false;
		protected float mStopFireDelay = .1f;
		protected float mFireStateDelta = 0.0f;

		protected int mFireInstructions = 0;

		public LineRenderer line;
		/// <summary>
		/// Call counter for DrawShotLine. While below 10 the line reuses the unit's stored
		/// smallest-angle enemy; from 10 up a fresh search runs, and a hit resets it to 0. Starting
		/// at 20 makes the first call search.
		/// </summary>
		public int cnt = 20;


		/// <summary>
		/// Creates the camera controller and binds it to this controller. If a line renderer
		/// already exists, the method returns before creating another line object and before
		/// starting mAntiCheat again.
		/// </summary>
		public void Setup(Battle battle)
		{
			this.mBattle = battle;
			this.mCameraController = new CameraController();
			this.mCameraController.Setup(this);
			if (line != null)
				return;
			gobj = new GameObject("Line");
			line = gobj.AddComponent<LineRenderer>();
			line.material = new Material(Shader.Find("Particles/Additive"));
			// The line object survives scene loads, so Destroy must remove it explicitly.
			UnityEngine.Object.DontDestroyOnLoad(gobj);
			mAntiCheat.Run();
		}

		public void Destroy()
		{
			if (gobj != null)
				UnityEngine.Object.Destroy(gobj);
		}

		/// <summary>
		/// Focus is refreshed before input so a key press this frame acts on the current focus.
		/// loots stays null until the first frame number divisible by 30, so loot focus is skipped
		/// before then.
		/// </summary>
		public void Update(float deltaTime)
		{
			this.UpdateCamera(deltaTime);
			this.UpdateFocused(deltaTime);
			this.UpdateInput(deltaTime);
			this.UpdateSync(deltaTime);
			this.UpdateAntiCheat(deltaTime);
			this.UpdateAutoPickStatus(deltaTime);

			this.UpdateFire(deltaTime);

			DrawShotLine();

			if (Time.frameCount % 30 != 0)
				return;
			loots = this.mUnit.GetLootsNearby(Defines.LOOT_RANGE);
		}

		/// <summary>
		/// Draws a green 0.12-wide line from 2.2 above the unit toward a target, only with the
		/// AimAssist setting on and a non-zero facev3. The default end point is facev3 scaled by
		/// 5000.
		/// </summary>
		public void DrawShotLine()
		{
			if (!GUIEntityBattleSetting.AimAssist)
				return;
			if (facev3 == Vector3.zero)
				return;
			Vector3 target = facev3;
			Unit unit = null;
			Creature creature = null;
			line.enabled = true;
			Vector3 position = this.mUnit.GetPosition();
			target = target * 5000f;
			position.y = position.y + 2.2f;
			// When the battle info mode equals 5, enemies come from battle-level searches
			// returning creatures; otherwise from the unit's own searches. Both branches share the
			// cnt cadence.
			if (mBattle.GetInfo().mMode == 5)
			{
				int previous;
				// After a hit resets cnt to 0, the next ten calls (previous values 0 to 9) reuse
				// the stored enemy; the eleventh sees 10 and searches again within
				// VISIBLE_DISTANCE.
				cnt = (previous = cnt) + 1;
				if (previous < 10)
				{
					creature = mBattle.GetLineSmallestAngleEnemy();
					if (creature != null)
						target = creature.GetPosition();
					// With no stored enemy the end point stays the scaled facev3, still raised by
					// 2.2.
					target.y = target.y + 2.2f;
					line.SetPositions(new Vector3[2]
					{
						position,
						target
					});
					line.SetWidth(0.12f, 0.12f);
					line.SetColors(new Color(0.0f, 1f, 0.0f), new Color(0.0f, 1f, 0.0f));
					return;
				}
				creature = mBattle.Calt_SmalleartAngleEnemy(mUnit, Defines.VISIBLE_DISTANCE, target);
				if (creature != null)
				{
					target = creature.GetPosition();
					cnt = 0;
				}
			}
			else
			{
				int previous;
				cnt = (previous = cnt) + 1;
				if (previous < 10)
				{
					unit = this.mUnit.GetLineSmallestAngleEnemy();
					if (unit != null)
						target = unit.GetPosition();
					target.y = target.y + 2.2f;
					line.SetPositions(new Vector3[2]
					{
						position,
						target
					});
					line.SetWidth(0.12f, 0.12f);
					line.SetColors(new Color(0.0f, 1f, 0.0f), new Color(0.0f, 1f, 0.0f));
					return;
				}
				unit = this.mUnit.Calt_SmalleartAngleEnemy(Defines.VISIBLE_DISTANCE, target);
				if (unit != null)
				{
					target = unit.GetPosition();
					cnt = 0;
				}
			}
			// Shared end of the search path: the found enemy's position, or the scaled facev3 when
			// none was found, raised to the same 2.2 height as the start.
			target.y = target.y + 2.2f;
			line.SetPositions(new Vector3[2]
			{
				position,
				target
			});
			line.SetWidth(0.12f, 0.12f);
			line.SetColors(new Color(0.0f, 1f, 0.0f), new Color(0.0f, 1f, 0.0f));
		}

		/// <summary>
		/// Zooms the camera out to the unit's sight plus the gun's snipe sight, using the gun's
		/// zoom speed; without a gun operator it uses plain sight and the default speed.
		/// HandleSnipeEnd snaps back to plain sight with time 0.
		/// </summary>
		public void HandleSnipeBegin()
		{
			float distance = this.mUnit.GetSight();
			float time = Defines.BATTLE_SIGHT_ZOOM_SPEED_DEFAULT;
			OperatorGun operatorGun = this.mUnit.GetOperator() as OperatorGun;
			if (operatorGun != null)
			{
				distance += operatorGun.GetSnipeSight();
				time = operatorGun.GetSnipeSightZoomSpeed();
			}
			if (this.mCameraController != null)
			{
				this.mCameraController.SetCameraDistance(distance, time);
			}
		}

		public void HandleSnipeEnd()
		{
			if (this.mCameraController != null)
			{
				this.mCameraController.SetCameraDistance(this.mUnit.GetSight(), 0f);
			}
		}

		public Battle GetBattle()
		{
			return this.mBattle;
		}

		public Unit GetUnit()
		{
			return this.mUnit;
		}

		/// <summary>
		/// Snaps the camera to the new unit's sight and position. Each call creates a new
		/// AudioListener object, parented under the unit's game object when it has one and
		/// otherwise left at the scene root.
		/// </summary>
		public void SetUnit(Unit unit)
		{
			this.mUnit = unit;
			if (this.mCameraController != null)
			{
				this.mCameraController.SetCameraDistanceImmediately(this.mUnit.GetSight());
				this.mCameraController.FollowImmediately();
			}

			this.mAudioListener = new GameObject("AudioListener");
			if (this.mUnit != null && this.mUnit.GetUnitGameObj() != null)
			{
				this.mAudioListener.transform.SetParent(this.mUnit.GetUnitGameObj().transform, false);
			}
			this.mAudioListener.transform.localPosition = new Vector3(0f,0f,0f);
			this.mAudioListener.AddComponent<AudioListener>();
		}

		/// <summary>
		/// Muted means there is no unit or it is dead; most actions return early on this.
		/// </summary>
		public bool IsMuted()
		{
			return this.mUnit == null ||
				this.mUnit.IsDead();
		}

		public bool IsAutoMove()
		{
			return mIsAutoMove;
		}

		/// <summary>
		/// Refused while muted, down, not alive or casting. Starts moving along the current facing
		/// and sends the move request at once; later steering comes from the auto-move pointer in
		/// UpdateInput.
		/// </summary>
		public void StartAutoMove()
		{
			if (IsMuted())
				return;

			if (this.mUnit.IsDown())
				return;

			if (!this.mUnit.IsAlive())
				return;

			if (this.mUnit.IsCasting())
				return;

			this.mIsAutoMove = true;

			float angle = this.mUnit.GetFaceDirection();
			this.Move(angle);

			if (this.mActionBar != null)
			{
				this.mActionBar.HandleAutoMoveStarted();
			}
		}

		public void StopAutoMove()
		{
			this.mIsAutoMove = false;

			this.StopMove();

			if (this.mActionBar != null)
			{
				this.mActionBar.HandleAutoMoveStopped();
			}
		}

		public CameraController GetCameraController()
		{
			return this.mCameraController;
		}

		public PointerInput GetMotionInput()
		{
			return this.mMotionInput;
		}

		public Vector2 GetMotion()
		{
			return this.mMotion;
		}

		public PointerInput GetAimInput()
		{
			return this.mAimInput;
		}

		public Vector2 GetAim()
		{
			return this.mAim;
		}

		public PointerInput GetAutoMoveInput()
		{
			return this.mAutoMoveInput;
		}

		public Vector2 GetAutoMoveMotion()
		{
			return this.mAutoMoveMotion;
		}

		public Loot GetFocusedLoot()
		{
			return this.mFocusedLoot;
		}

		public Doorway GetFocusedDoorway()
		{
			return this.mFocusedDoorway;
		}

		/// <summary>
		/// A loot with more than one slot opens the inventory window instead of picking. Otherwise
		/// its first slot with an item is matched to a free slot on the unit and passed to the
		/// five-argument Loot, which checks range again.
		/// </summary>
		public void Loot(Loot loot)
		{
			if (this.IsMuted())
				return;
			if (loot == null)
				return;

			float distance = Vector3.Distance(this.mUnit.GetPosition(), loot.GetPosition());
			if (distance > Defines.LOOT_RANGE)
			{
				GUIEntitySystemMessage gui = GUISystem.Instance.GetEntity<GUIEntitySystemMessage>();
				if (gui != null)
				{
					gui.Pop(TextDataManager.Instance.GetData(10001, true),
						Defines.SystemMessageWarning, false);
				}
				return;
			}

			if (loot.GetNumSlots() > 1)
			{
				GUIEntityInventory gui = GUISystem.Instance.OpenEntity<GUIEntityInventory>();
				if (gui != null)
				{
					gui.SetLocal(this);
				}
				return;
			}

			ItemSlot srcSlot = loot.PickSlotWithItem();
			if (srcSlot == null)
				return;

			ItemSlotType destType = ItemSlotType.IST_NONE;
			ushort destPos = 0;
			if (!this.mUnit.PickSlotForItem(srcSlot.GetItem(), ref destType, ref destPos))
			{
				GUIEntitySystemMessage gui = GUISystem.Instance.GetEntity<GUIEntitySystemMessage>();
				if (gui != null)
				{
					gui.Pop(TextDataManager.Instance.GetData(10009, true),
							Defines.SystemMessageWarning, false);
				}
				return;
			}
			this.Loot(loot.GetID(), srcSlot.GetPosition(),
				destType, 0, destPos);
		}

		// WARNING : Used when auto loot.
		public bool AutoLoot(uint id, ushort pos)
		{
			// Unlike Loot(id, pos), this rejects dropped loot, fails silently without messages,
			// and lets TryAutoPickItem choose a host position as well as the destination slot.
			if (this.IsMuted())
				return false;

			Loot loot = this.mBattle.GetLoot(id);
			if (loot == null)
				return false;

			if (loot.getIsDropedLoot())
				return false;

			float distance = Vector3.Distance(this.mUnit.GetPosition(), loot.GetPosition());
			if (distance > Defines.LOOT_RANGE)
				return false;

			ItemSlot srcSlot = loot.GetSlot(pos);
			if (srcSlot == null)
				return false;

			ItemSlotType destType = ItemSlotType.IST_NONE;
			ushort destHostPos = 0;
			ushort destPos = 0;
			if (mUnit.TryAutoPickItem(srcSlot.GetItem(), ref destType, ref destHostPos, ref destPos))
			{
				this.Loot(loot.GetID(), srcSlot.GetPosition(),
					destType, destHostPos, destPos);
				return true;
			}
			return false;
		}

		public bool Loot(uint id, ushort pos)
		{
			if (this.IsMuted())
				return false;

			Loot loot = this.mBattle.GetLoot(id);
			if (loot == null)
				return false;

			float distance = Vector3.Distance(this.mUnit.GetPosition(), loot.GetPosition());
			if (distance > Defines.LOOT_RANGE)
				return false;

			ItemSlot srcSlot = loot.GetSlot(pos);
			if (srcSlot == null)
				return false;

			ItemSlotType destType = ItemSlotType.IST_NONE;
			ushort destPos = 0;
			if (!mUnit.PickSlotForItem(srcSlot.GetItem(), ref destType, ref destPos))
				return false;

			this.Loot(loot.GetID(), srcSlot.GetPosition(),
				destType, 0, destPos);
			return true;
		}

		/// <summary>
		/// Replacing a weapon or equipment item with one of lower capacity shrinks storage. For
		/// dest capacity 20 and source 15 the loss is computed from 5; if storage cannot free that
		/// much, a warning pops and nothing is sent. Empty destination slots or unmatched item
		/// kinds skip the check.
		/// </summary>
		public bool Loot(uint srcID, ushort srcPos, ItemSlotType destType, ushort destHostPos, ushort destPos)
		{
			if (this.IsMuted())
				return false;

			Loot loot = this.mBattle.GetLoot(srcID);
			if (loot == null)
				return false;

			float distance = Vector3.Distance(this.mUnit.GetPosition(), loot.GetPosition());
			if (distance > Defines.LOOT_RANGE)
				return false;

			ItemSlot srcSlot = loot.GetSlot(srcPos);
			if (srcSlot == null)
				return false;

			if (destType == ItemSlotType.IST_WEAPON)
			{
				ItemSlot destSlot = this.mUnit.GetInventory().GetWeaponSlot(destPos);
				if (destSlot == null)
					return false;
				Item destItem = destSlot.GetItem();
				if (destItem != null)
				{
					ItemSkinnable srcSkinnable = srcSlot.GetItem() as ItemSkinnable;
					ItemSkinnable destSkinnable = destItem as ItemSkinnable;
					if (srcSkinnable != null && destSkinnable != null)
					{
						float srcCapacity = srcSkinnable.GetSkinAttribute(SkinAttribute.SA_CAPACITY);
						float destCapacity = destSkinnable.GetSkinAttribute(SkinAttribute.SA_CAPACITY);
						if (srcCapacity < destCapacity)
						{
							ushort costCapacity = this.mUnit.GetInventory().CalcStorageCapacityLoss(destCapacity - srcCapacity);
							if (!this.mUnit.GetInventory().IsStorageCapacityFreeable(costCapacity))
							{
								GUIEntitySystemMessage gui = GUISystem.Instance.GetEntity<GUIEntitySystemMessage>();
								if (gui != null)
								{
									gui.Pop(TextDataManager.Instance.GetData(10273, true),
											Defines.SystemMessageWarning, false);
								}
								return false;
							}
						}
					}
				}
			}
			else if (destType == ItemSlotType.IST_EQUIPMENT)
			{
				ItemSlot destSlot = this.mUnit.GetInventory().GetEquipmentSlot(destPos);
				if (destSlot == null)
					return false;
				Item destItem = destSlot.GetItem();
				if (destItem != null)
				{
					ItemEquipment srcEquipment = srcSlot.GetItem() as ItemEquipment;
					ItemEquipment destEquipment = destItem as ItemEquipment;
					if (srcEquipment != null && destEquipment != null)
					{
						// Equipment capacity is its base capacity plus the skin capacity
						// attribute; weapons above count only the skin attribute.
						float srcCapacity = srcEquipment.GetCapacity() + srcEquipment.GetSkinAttribute(SkinAttribute.SA_CAPACITY);
						float destCapacity = destEquipment.GetCapacity() + destEquipment.GetSkinAttribute(SkinAttribute.SA_CAPACITY);
						if (srcCapacity < destCapacity)
						{
							ushort costCapacity = this.mUnit.GetInventory().CalcStorageCapacityLoss(destCapacity - srcCapacity);
							if (!this.mUnit.GetInventory().IsStorageCapacityFreeable(costCapacity))
							{
								GUIEntitySystemMessage gui = GUISystem.Instance.GetEntity<GUIEntitySystemMessage>();
								if (gui != null)
								{
									gui.Pop(TextDataManager.Instance.GetData(10038, true),
											Defines.SystemMessageWarning, false);
								}
								return false;
							}
						}
					}
				}
			}

			this.RequestLoot(loot.GetID(), srcSlot.GetPosition(), destType, destHostPos, destPos);
			return true;
		}

		/// <summary>
		/// Drops the whole stack of the held weapon, looking first in storage slots and then in
		/// weapon slots; nothing happens if neither holds it.
		/// </summary>
		public void Drop()
		{
			if (this.IsMuted())
				return;

			Item weapon = this.mUnit.GetWeapon();
			if (weapon != null)
			{
				ItemSlot slot = null;
				ItemSlotType type = ItemSlotType.IST_NONE;
				if (slot == null)
				{
					slot = this.mUnit.GetInventory().GetStorageSlotByItem(weapon.GetID());
					if (slot != null)
					{
						type = ItemSlotType.IST_STORAGE;
					}
				}
				if (slot == null)
				{
					slot = this.mUnit.GetInventory().GetWeaponSlotByItem(weapon.GetID());
					if (slot != null)
					{
						type = ItemSlotType.IST_WEAPON;
					}
				}
				if (slot != null)
				{
					this.Drop(type, 0, slot.GetPosition(), slot.GetItem().GetCount());
				}
			}
		}

		/// <summary>
		/// Refused outright in battle royale mode. Dropping a weapon or equipment item removes its
		/// whole capacity contribution, so storage must be able to free that amount first.
		/// </summary>
		public bool Drop(ItemSlotType type, ushort hostPos, ushort pos, uint count)
		{
			if (this.IsMuted())
				return false;

			if (this.mBattle.GetInfo().mMode == (ushort)MODE_TYPE.MODE_TYPE_BATTLE_ROYALE)
			{
				GUIEntitySystemMessage gui = GUISystem.Instance.GetEntity<GUIEntitySystemMessage>();
				if (gui != null)
				{
					gui.Pop(TextDataManager.Instance.GetData(10295, true),
							Defines.SystemMessageWarning, false);
				}
				return false;
			}

			if (type == ItemSlotType.IST_WEAPON)
			{
				ItemSlot srcSlot = mUnit.GetInventory().GetWeaponSlot(pos);
				if (srcSlot == null)
					return false;
				Item srcItem = srcSlot.GetItem();
				if (srcItem == null)
					return false;
				ItemSkinnable srcSkinnable = srcItem as ItemSkinnable;
				if (srcSkinnable != null)
				{
					float srcCapacity = srcSkinnable.GetSkinAttribute(SkinAttribute.SA_CAPACITY);
					ushort costCapacity = this.mUnit.GetInventory().CalcStorageCapacityLoss(srcCapacity);
					if (!this.mUnit.GetInventory().IsStorageCapacityFreeable(costCapacity))
					{
						GUIEntitySystemMessage gui = GUISystem.Instance.GetEntity<GUIEntitySystemMessage>();
						if (gui != null)
						{
							gui.Pop(TextDataManager.Instance.GetData(10273, true),
									Defines.SystemMessageWarning, false);
						}
						return false;
					}
				}
			}
			else if (type == ItemSlotType.IST_EQUIPMENT)
			{
				ItemSlot srcSlot = mUnit.GetInventory().GetEquipmentSlot(pos);
				if (srcSlot == null)
					return false;
				Item srcItem = srcSlot.GetItem();
				if (srcItem == null)
					return false;
				ItemEquipment srcEquipment = srcItem as ItemEquipment;
				if (srcEquipment != null)
				{
					float srcCapacity = srcEquipment.GetCapacity() + srcEquipment.GetSkinAttribute(SkinAttribute.SA_CAPACITY);
					ushort costCapacity = this.mUnit.GetInventory().CalcStorageCapacityLoss(srcCapacity);
					if (!this.mUnit.GetInventory().IsStorageCapacityFreeable(costCapacity))
					{
						GUIEntitySystemMessage gui = GUISystem.Instance.GetEntity<GUIEntitySystemMessage>();
						if (gui != null)
						{
							gui.Pop(TextDataManager.Instance.GetData(10038, true),
									Defines.SystemMessageWarning, false);
						}
						return false;
					}
				}
			}

			this.RequestDrop(type, hostPos, pos, count);
			return true;
		}

		/// <summary>
		/// Only the muted check runs here; slot and count checks are left to the receiver of the
		/// request.
		/// </summary>
		public bool MoveItem(ItemSlotType srcType, ushort srcHostPos, ushort srcPos,
			ItemSlotType destType, ushort destHostPos, ushort destPos,
			uint count)
		{
			if (this.IsMuted())
				return false;

			this.RequestMoveItem(srcType, srcHostPos, srcPos, destType, destHostPos, destPos, count);
			return true;
		}

		public void Revive(Unit revived)
		{
			this.RequestRevive(revived.GetID());
		}

		public void ReviveCancel()
		{
			this.RequestReviveCancel();
		}

		public bool OpenDoor(Doorway doorway)
		{
			if (this.IsMuted())
				return false;

			this.RequestOpenDoor(doorway.GetID());
			return true;
		}

		public bool CloseDoor(Doorway doorway)
		{
			if (this.IsMuted())
				return false;

			this.RequestCloseDoor(doorway.GetID());
			return true;
		}

		/// <summary>
		/// Auto-move is stopped before any check, so it ends even when mounting then fails.
		/// Mounting is refused for a taken seat or when the vehicle's passenger returned by
		/// GetPassenger() is hostile.
		/// </summary>
		public bool Mount(Vehicle vehicle, ushort seat)
		{
			if (this.mIsAutoMove)
			{
				this.StopAutoMove();
			}

			if (this.IsMuted())
				return false;

			if (this.mUnit.IsCasting())
				return false;

			if (vehicle == null)
				return false;

			if (this.mUnit.IsMounted())
				return false;

			if (!vehicle.IsValidSeat(seat))
				return false;

			Unit old = vehicle.GetPassenger(seat);
			if (old != null)
				return false;

			old = vehicle.GetPassenger();
			if (old != null &&
				this.mUnit.IsHostile(old))
				return false;

			this.RequestMountVehicle(vehicle.GetID(), seat);
			return true;
		}

		public bool Unmount()
		{
			if (!this.mUnit.IsMounted())
				return false;

			this.RequestUnmountVehicle();
			return true;
		}

		/// <summary>
		/// Passengers who are not the driver get a warning only for the start operations; end
		/// operations are refused silently. Both cases return false without sending.
		/// </summary>
		public bool DriveVehicle(NetMessage op)
		{
			if (!this.mUnit.IsMounted())
				return false;

			if (!this.mUnit.GetMount().IsDriver(this.mUnit))
			{
				switch (op)
				{
					case NetMessage.MSG_DRIVE_FORWARD_START:
					case NetMessage.MSG_DRIVE_BACK_START:
					case NetMessage.MSG_DRIVE_LEFT_START:
					case NetMessage.MSG_DRIVE_RIGHT_START:
					{
						GUIEntitySystemMessage gui = GUISystem.Instance.GetEntity<GUIEntitySystemMessage>();
						if (gui != null)
						{
							gui.Pop(TextDataManager.Instance.GetData(10117, true),
									Defines.SystemMessageWarning, false);
						}
					}
					break;
				}
				return false;
			}

			this.RequestDriveVehicle(op);
			return true;
		}

		/// <summary>
		/// Cycles the spectated unit among friendly units: the local unit is kept even though dead,
		/// other friendly units only while alive. With list [self, A, B], focus on A picks B and
		/// focus on B wraps to self; focus not in the list also wraps to index 0.
		/// </summary>
		public bool Spectate()
		{
			if (!this.mUnit.IsDead())
				return false;

			Unit focused = this.mBattle.GetLocalPlayer().GetSpectate();

			List<Unit> units = new List<Unit>();
			foreach (Unit unit in this.mBattle.GetUnits())
			{
				if (this.mUnit.IsFriendly(unit))
				{
					if (unit == this.mUnit)
					{
						units.Add(unit);
					}
					else
					{
						if (!unit.IsDead())
						{
							units.Add(unit);
						}
					}
				}
			}
			int index = 0;
			foreach (Unit unit in units)
			{
				if (unit == focused)
				{
					break;
				}
				index++;
			}

			int desired = index + 1;
			if (desired >= units.Count)
			{
				desired = 0;
			}
			// Returns false without sending when the next choice is the one already spectated,
			// such as a list holding only that unit.
			if (units[desired] == focused)
				return false;

			this.RequestSpectate(units[desired].GetID());
			return true;
		}

		/// <summary>
		/// Resets the aim hold timer on every press. On desktop platforms only ids -1 and -2 are
		/// used, the left and right mouse button ids of Unity's event system: -2 sends a special
		/// operate request and updates the fight icon, and other ids are ignored.
		/// </summary>
		public void InjectPointerDown(int pointerId, Vector2 position)
		{
			mPonintDownLastTime = 0f;
			if (UnityEngine.Application.platform != RuntimePlatform.Android &&
				UnityEngine.Application.platform != RuntimePlatform.IPhonePlayer)
			{
				if (pointerId == -2)
				{
					if (!IsMuted())
					{
						RequestSpecialOperate();
						if (StageBattle.abGUI != null)
						{
							StageBattle.abGUI.setFightIcon(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<Sprite>("CS_UI_Icon_Flat_Gun_Right"), true);
						}
					}
					return;
				}
				else if (pointerId != -1)
				{
					return;
				}
			}

			if (!this.IsMuted())
			{
				if (!mIsAutoMove)
				{
					// A press exactly on the screen centre goes to aim here but is ignored during
					// auto-move, which only takes x strictly above half. While auto-move is on, no
					// press reaches the motion or aim trackers.
					if (position.x < Screen.width * 0.5f)
					{
						if (this.mMotionInput.InjectPointerDown(pointerId))
						{
							// Zeroing the stored vector makes the next UpdateInput treat the drag
							// as starting from rest, so the first move request is sent at once.
							this.mMotion = Vector2.zero;
						}
					}
					else
					{
						if (this.mAimInput.InjectPointerDown(pointerId))
						{
							this.mAim = Vector2.zero;
							mIsShoted = false;
							mShootPasedTime = 0;
						}
					}
				}
				else
				{
					if (position.x > Screen.width * 0.5f)
					{
						if (this.mAutoMoveInput.InjectPointerDown(pointerId))
						{
							this.mAutoMoveMotion = Vector2.zero;
						}
					}
				}
			}
			else
			{
				// A dead player can tap anywhere to step to the next spectate target, when the
				// battle allows spectating.
				if ((this.mBattle.IsSpectateEnabled()) && this.mUnit.IsDead())
				{
					this.Spectate();
				}
			}
		}

		public void Fire()
		{
			if (this.mUnit.IsAlive() &&
				!this.mUnit.IsOperationBlocked())
			{
				if (!mFireFlag)
				{
					RequestOperate();
					mFireFlag = true;
					mFireStateDelta = 0.0f;
				}
			}
		}

		protected void StopFire()
		{
			this.RequestStopOperate();
		}

		/// <summary>
		/// Ends a fire press after more than 0.1 s. At 60 frames per second, 6/60 = 0.1 is not
		/// enough, so the stop comes on the seventh frame. Consumable operators get no stop
		/// request.
		/// </summary>
		protected void UpdateFire(float deltaTime)
		{
			if (mFireFlag)
			{
				mFireStateDelta += deltaTime;
				if (mFireStateDelta > mStopFireDelay)
				{
					mFireFlag = false;
					mFireStateDelta = 0.0f;

					if (!(this.mUnit.GetOperator() is OperatorConsumable))
					{
						StopFire();
					}
				}
			}
		}
		/// <summary>
		/// The three trackers are checked independently, so one release can end several of them.
		/// Releasing the motion pointer puts the joystick anchor back at its base.
		/// </summary>
		public void InjectPointerUp(int pointerId)
		{
			if (this.mMotionInput.InjectPointerUp(pointerId))
			{
				this.mIsMotionPointerDown = false;
				this.SetMotionAnchore(this.mMotionAnchoreBase);
			}
			// Releasing the aim pointer fires. After an outward drag past the radius, the unit
			// faces the line-smallest-angle enemy; otherwise it faces the nearest enemy within
			// VISIBLE_DISTANCE. In COMM_BATTLE mode both searches run at battle level on
			// creatures.
			if (this.mAimInput.InjectPointerUp(pointerId))
			{
				mIsShoted = true;
				if (this.mBattle.GetInfo().mMode == (ushort)MODE_TYPE.MODE_TYPE_COMM_BATTLE)
				{
					if (mAnimOldmagLagerThanFire)
					{
						Creature ce = this.GetBattle().GetLineSmallestAngleEnemy();
						this.Fire();
						if (ce != null)
						{
							mUnit.SetFace2Unit(ce);
						}
					}
					else
					{
						Creature ce = this.GetBattle().GetNearstEnemy(mUnit,
							Defines.VISIBLE_DISTANCE);
						if (ce == null)
						{
							this.Fire();
							facev3 = Vector3.zero;
							line.SetPositions(new Vector3[2]
							{
								Vector3.zero,
								Vector3.zero
							});
							mAnimOldmagLagerThanFire = false;
							return;
						}
						this.mUnit.SetFace2Unit(ce);
						this.Fire();
					}
				}
				else
				{
					if (mAnimOldmagLagerThanFire)
					{
						Unit unit = this.mUnit.GetLineSmallestAngleEnemy();
						this.Fire();
						if (unit != null)
						{
							mUnit.SetFace2Unit(unit);
						}
					}
					else
					{
						Unit unit = this.mUnit.GetNearstEnemy(Defines.VISIBLE_DISTANCE);
						if (unit == null)
						{
							this.Fire();
							facev3 = Vector3.zero;
							line.SetPositions(new Vector3[2]
							{
								Vector3.zero,
								Vector3.zero
							});
							mAnimOldmagLagerThanFire = false;
							return;
						}
						this.mUnit.SetFace2Unit(unit);
						this.Fire();
					}
				}
				// Shared reset after an aimed shot: clears the aim state, the stored enemy and the
				// drawn line, and restarts the 0.7 s delay before movement turns the facing again.
				mAnimOldmagLagerThanFire = false;
				facev3 = Vector3.zero;
				mUnit.SetLineSmalleartAngleEnemy(null);
				line.SetPositions(new Vector3[2]
				{
					Vector3.zero,
					Vector3.zero
				});
				mShootPasedTime = 0;
			}
			if (this.mAutoMoveInput.InjectPointerUp(pointerId))
			{
				this.mIsAutoMovePointerDown = false;
				this.SetAutoMoveAnchore(this.mAutoMoveAnchoreBase);
			}
		}

		public void LeaveBattle()
		{
			Messagebox box = MessageboxManager.Instance.Show(TextDataManager.Instance.GetData(10096, true), Messagebox.Buttons.None);
			// Runs when the dialog closes. The stage check keeps a late confirmation from
			// disconnecting after the battle stage has already been left; both battle proxies are
			// closed before switching to the hall.
			box.HandleResult += delegate (Messagebox.Result res, System.Object data)
			{
				if (res == Messagebox.Result.OK)
				{
					if (StageManager.Instance.GetCurrentStage() is StageBattle)
					{
						ServerProxyManager.Instance.DisconnectWithBattleTcpServer();
						ServerProxyManager.Instance.DisconnectWithBattleUdpServer();
						StageManager.Instance.SetCurrentStage<StageHall>();
					}
				}
			};
		}
		public void OpenSetting()
		{
			GUIEntityBattleSetting gui = GUISystem.Instance.ToggleEntity<GUIEntityBattleSetting>();
			if (gui != null)
			{
				gui.SetLocal(this);
			}
		}
		/// <summary>
		/// The timers advance before any early return, so they keep counting while chat or a
		/// tutorial blocks input. Return focuses the chat and consumes the frame; while chat has
		/// focus all other input is ignored.
		/// </summary>
		protected void UpdateInput(float deltaTime)
		{
			mShootPasedTime += deltaTime;
			mPonintDownLastTime += deltaTime;
			GUIEntityBattleChat gui_bc = StageBattle.bcGUI;
			if (gui_bc != null)
			{
				if (!gui_bc.IsFocused())
				{
					if (Input.GetKeyDown(KeyCode.Return))
					{
						gui_bc.SetFocus(true);
						return;
					}
				}
				else
				{
					return;
				}
			}
			GUIEntityBattleTutorial gui_te = StageBattle.battleTutorialGUI;
			// A tutorial that blocks everything stops the unit if it is moving and skips the rest
			// of the input.
			if (gui_te != null && gui_te.IsBlockAll())
			{
				Vector2 pm = Vector2.zero;
				if (!Mathf.Approximately(Vector3.Distance(mMotion, pm), 0f))
				{
					this.StopMove();
				}
				return;
			}
			if (!this.IsMuted())
			{
				if (!this.mUnit.IsMounted())
				{
					if (!this.mIsAutoMove)
					{
						Vector2 newMotion = Vector2.zero;
						Vector2 newPos = this.mMotionInput.GetPointerPosition();
						if (this.mMotionInput.IsPointerPressed())
						{
							if (!this.mIsMotionPointerDown)
							{
								this.mIsMotionPointerDown = true;
								// Example: base (200,200), press at (500,200) on a 1920-wide
								// screen gives a 192-pixel limit, so the anchor lands at
								// (392,200); with the anchor then fixed for the press, the drag
								// vector becomes (108,0).
								Vector2 newAnchore = newPos - this.mMotionAnchoreBase;
								newAnchore = Vector2.ClampMagnitude(newAnchore, this.mAnchoreFollowRadius * Screen.width);
								this.SetMotionAnchore(newAnchore + this.mMotionAnchoreBase);
							}

							newMotion = newPos - this.mMotionAnchore;
						}

						if (gui_te != null && gui_te.IsBlockMove())
						{
							newMotion = Vector2.zero;
						}
						// Work is done only when the drag vector changed, so a steady hold sends
						// nothing new.
						if (!Mathf.Approximately(Vector3.Distance(mMotion, newMotion), 0f))
						{
							if (newMotion.magnitude > thresher)
							{
								float angle = this.mUnit.GetMoveDirection();
								float desired = this.CalcDirection(newMotion);
								if (!mDirectMove)
								{
									float speed = this.mMoveSensity * deltaTime * 360f;
									if (MathHelper.AngleDelta(angle, desired) <= speed)
									{
										angle = desired;
									}
									else
									{
										angle = MathHelper.AngleShift(angle, desired, speed);
									}
								}
								else
								{
									angle = desired;
								}

								// If the turned angle equals the current move direction no move is
								// issued, though mMotion is still updated below.
								if (!Mathf.Approximately(angle, this.mUnit.GetMoveDirection()))
								{
									// Starting from rest sends a move request at once and resets
									// the sync timer; while already moving, requests go out only
									// after more than MotionSyncFrequency has accumulated, and
									// other frames move locally.
									if (Mathf.Approximately(this.mMotion.sqrMagnitude, 0f))
									{
										this.Move(angle, true);
										if (mIsShoted && mShootPasedTime > 0.7f)
											this.mUnit.SetFaceDirection(angle);
										this.mMotionSyncTime = 0f;
									}
									else
									{
										this.mMotionSyncTime += deltaTime;
										if (this.mMotionSyncTime > MotionSyncFrequency)
										{
											this.Move(angle, true);
											if (mIsShoted && mShootPasedTime > 0.7f)
												this.mUnit.SetFaceDirection(angle);
											this.mMotionSyncTime = 0f;
										}
										else
										{
											this.Move(angle, false);
											if (mIsShoted && mShootPasedTime > 0.7f)
												this.mUnit.SetFaceDirection(angle);
										}
									}
								}
							}
							else
							{
								this.StopMove();
							}
							this.mMotion = newMotion;
						}
					}

					// Aim is the vector from the fixed aim anchor to the held pointer, zero once
					// released.
					Vector2 newAim = Vector2.zero;
					if (this.mAimInput.IsPointerPressed())
					{
						Vector2 newPos = this.mAimInput.GetPointerPosition();
						newAim = newPos - this.mAimAnchore;
					}
					if (!Mathf.Approximately(Vector3.Distance(mAim, newAim), 0f))
					{
						// A squared length above 1200 means a drag longer than about 34.6 pixels.
						// It turns the facing only after the press has lasted over 0.15 s;
						// CalcDirection with isAnim also stores facev3 for DrawShotLine.
						if (newAim.sqrMagnitude > 1200 && mPonintDownLastTime > 0.15f)
						{
							float angle = CalcDirection(newAim, true);
							mUnit.SetFaceDirection(angle);
							mUnit.SetAimDistance(100);
						}
						// The 83-unit radius scales with the GUI root, so 1.5 gives 124.5 pixels.
						// Only an outward crossing sets the flag; moving back inside does not
						// clear it.
						float radius = 83f;
						radius *= GUISystem.Instance.GetGUIRoot().scaleFactor;
						bool newMag = newAim.magnitude > radius;
						if (newMag != this.mAim.magnitude > radius &&
							this.mUnit.IsAlive() &&
							!this.mUnit.IsOperationBlocked())
						{
							if (newMag)
							{
								mAnimOldmagLagerThanFire = true;
							}
						}
						this.mAim = newAim;
					}


					// Auto-move steering works like the motion joystick, but a small or released
					// drag never stops the unit, so it keeps going along its last direction, and
					// the facing always follows the move angle.
					if (this.mIsAutoMove)
					{
						bool isBlockMove = (gui_te != null && gui_te.IsBlockMove());
						Vector2 newAutoMoveMotion = Vector2.zero;
						if (this.mAutoMoveInput.IsPointerPressed() && !isBlockMove)
						{
							Vector2 newPos = this.mAutoMoveInput.GetPointerPosition();
							if (!this.mIsAutoMovePointerDown)
							{
								this.mIsAutoMovePointerDown = true;
								Vector2 newAnchore = newPos - this.mAutoMoveAnchoreBase;
								newAnchore = Vector2.ClampMagnitude(newAnchore, this.mAnchoreFollowRadius * Screen.width);
								this.SetAutoMoveAnchore(newAnchore + this.mAutoMoveAnchoreBase);
							}

							newAutoMoveMotion = newPos - this.mAutoMoveAnchore;
						}

						if (!Mathf.Approximately(Vector3.Distance(mAutoMoveMotion, newAutoMoveMotion), 0f))
						{
							if (newAutoMoveMotion.magnitude > thresher)
							{
								float desired = this.CalcDirection(newAutoMoveMotion);
								float angle = this.mUnit.GetMoveDirection();
								if (this.mDirectMove)
								{
									angle = desired;
								}
								else
								{
									float speed = mMoveSensity * deltaTime * 360f;
									if (MathHelper.AngleDelta(angle, desired) <= speed)
									{
										angle = desired;
									}
									else
									{
										angle = MathHelper.AngleShift(angle, desired, speed);
									}
								}

								if (Mathf.Approximately(mAutoMoveMotion.sqrMagnitude, 0f))
								{
									this.Move(angle, true);
									this.mUnit.SetFaceDirection(angle);
									this.mMotionSyncTime = 0f;
								}
								else
								{
									this.mMotionSyncTime += deltaTime;
									if (this.mMotionSyncTime > MotionSyncFrequency)
									{
										this.Move(angle, true);
										this.mUnit.SetFaceDirection(angle);
										this.mMotionSyncTime = 0f;
									}
									else
									{
										this.Move(angle, false);
										this.mUnit.SetFaceDirection(angle);
									}
								}
							}
							this.mAutoMoveMotion = newAutoMoveMotion;
						}
					}

					// Keyboard actions need the unit not to be down. Keys 1 to 3 pick weapon
					// slots, 4 melee, 5 throwable and 6 consumable.
					if (!this.mUnit.IsDown())
					{
						if (Input.GetKeyDown(KeyCode.Alpha1))
						{
							this.SwitchWeapon(ArmType.AT_WEAPON_1);
						}
						if (Input.GetKeyDown(KeyCode.Alpha2))
						{
							this.SwitchWeapon(ArmType.AT_WEAPON_2);
						}
						if (Input.GetKeyDown(KeyCode.Alpha3))
						{
							this.SwitchWeapon(ArmType.AT_WEAPON_3);
						}
						if (Input.GetKeyDown(KeyCode.Alpha4))
						{
							this.SwitchWeapon(ArmType.AT_MELEE);
						}
						if (Input.GetKeyDown(KeyCode.Alpha5))
						{
							this.SwitchWeapon(ArmType.AT_THROWABLE);
						}
						if (Input.GetKeyDown(KeyCode.Alpha6))
						{
							this.SwitchWeapon(ArmType.AT_CONSUMABLE);
						}
						if (Input.GetKeyDown(KeyCode.R))
						{
							this.Reload();
						}
						// F does the first that applies: close an open inventory, revive the
						// focused downed teammate, toggle the focused door, mount the focused
						// seat, or pick the focused loot unless the tutorial blocks looting.
						if (Input.GetKeyDown(KeyCode.F))
						{
							GUIEntityInventory gui = GUISystem.Instance.GetEntity<GUIEntityInventory>();
							if (gui != null)
							{
								GUISystem.Instance.RemoveEntity<GUIEntityInventory>();
							}
							else if (this.mFocusedTeammateDown != null)
							{
								this.Revive(this.mFocusedTeammateDown);
							}
							else if (this.mFocusedDoorway != null)
							{
								if (this.mFocusedDoorway.IsOpen())
								{
									this.CloseDoor(this.mFocusedDoorway);
								}
								else
								{
									this.OpenDoor(this.mFocusedDoorway);
								}
							}
							else if (this.mFocusedSeat.Key != null)
							{
								this.Mount(this.mFocusedSeat.Key, this.mFocusedSeat.Value);
							}
							else if (this.mFocusedLoot != null)
							{
								if (gui_te == null || !gui_te.IsBlockLoot())
								{
									this.Loot(this.mFocusedLoot);
								}
							}
						}
						// Letting go of F while a teammate revive is in progress cancels it.
						if (Input.GetKeyUp(KeyCode.F) && this.mFocusedTeammateReviving != null)
						{
							this.ReviveCancel();
						}
						if (Input.GetKeyDown(KeyCode.G) && gui_te == null)
						{
							this.Drop();
						}
					}

					if (!(this.mBattle is BattleDeathmatch))
					{
						if (Input.GetKeyDown(KeyCode.Tab) ||
							Input.GetKeyDown(KeyCode.B) ||
							Input.GetKeyDown(KeyCode.I))
						{
							if (gui_te == null)
							{
								GUIEntityInventory gui = GUISystem.Instance.ToggleEntity<GUIEntityInventory>();
								if (gui != null)
								{
									gui.SetLocal(this);
								}
							}
						}

						// Every 10th frame outside tutorials: with the inventory open the loot
						// panel is removed; otherwise the panel is created once nearby loot exists
						// and then refreshed.
						if (gui_te == null && Time.frameCount % 10 == 0)
						{
							if (inventoryGUI != null)
							{
								GUISystem.Instance.RemoveEntity<GUIEntityInventoryLoots>();
							}
							else
							{
								List<Loot> tt = loots;
								if (this.inventoryGUILoots == null &&
									tt != null && tt.Count > 0)
								{
									this.inventoryGUILoots = GUISystem.Instance.GetEntityNullNew<GUIEntityInventoryLoots>();
								}
								if (this.inventoryGUILoots != null)
								{
									this.inventoryGUILoots.SetLocal(this);
								}
							}
						}

						// Every 11th frame the loot panel auto-picks when the setting is on and
						// the controller returned by Utility.GetLocalController() has its
						// auto-pick flag set.
						if (gui_te == null && Time.frameCount % 11 == 0)
						{
							if (this.inventoryGUILoots != null &&
								GUIEntityBattleSetting.AutoPick && Utility.GetLocalController().mAutoPickFlag)
							{
								this.inventoryGUILoots.AutoPickItems();
							}
						}
					}
				}
				else
				{
					// While mounted, W, S, A and D send drive start on key down and drive end on
					// key up, and F asks to dismount.
					if (Input.GetKeyDown(KeyCode.W))
					{
						this.DriveVehicle(NetMessage.MSG_DRIVE_FORWARD_START);
					}
					if (Input.GetKeyUp(KeyCode.W))
					{
						this.DriveVehicle(NetMessage.MSG_DRIVE_FORWARD_END);
					}
					if (Input.GetKeyDown(KeyCode.S))
					{
						this.DriveVehicle(NetMessage.MSG_DRIVE_BACK_START);
					}
					if (Input.GetKeyUp(KeyCode.S))
					{
						this.DriveVehicle(NetMessage.MSG_DRIVE_BACK_END);
					}
					if (Input.GetKeyDown(KeyCode.A))
					{
						this.DriveVehicle(NetMessage.MSG_DRIVE_LEFT_START);
					}
					if (Input.GetKeyUp(KeyCode.A))
					{
						this.DriveVehicle(NetMessage.MSG_DRIVE_LEFT_END);
					}
					if (Input.GetKeyDown(KeyCode.D))
					{
						this.DriveVehicle(NetMessage.MSG_DRIVE_RIGHT_START);
					}
					if (Input.GetKeyUp(KeyCode.D))
					{
						this.DriveVehicle(NetMessage.MSG_DRIVE_RIGHT_END);
					}
					if (Input.GetKeyDown(KeyCode.F))
					{
						this.Unmount();
					}
				}
			}
			if (this.mUnit.IsDown() && this.mIsAutoMove)
			{
				this.StopAutoMove();

			}
			// In the editor or debug publisher builds, O shows and P hides the dummy display of
			// every unit.
			if (UnityEngine.Application.isEditor || Defines.PUBLISHER == Publisher.PUB_YQ_DEBUG)
			{
				if (Input.GetKeyDown(KeyCode.O))
				{
					foreach (Unit unit in this.mBattle.GetUnits())
					{
						unit.ShowDummy(true);
					}
				}
				if (Input.GetKeyDown(KeyCode.P))
				{
					foreach (Unit unit in this.mBattle.GetUnits())
					{
						unit.ShowDummy(false);
					}
				}
			}

			// Escape closes an open inventory, otherwise asks to leave the battle; during a
			// tutorial it works only once the player has mTutored set.
			if (Input.GetKeyDown(KeyCode.Escape))
			{
				if (gui_te == null || LocalPlayer.Instance.GetPlayerInfo().mTutored)
				{
					GUIEntityInventory gui_ei = GUISystem.Instance.GetEntity<GUIEntityInventory>();
					if (gui_ei != null)
					{
						GUISystem.Instance.RemoveEntity<GUIEntityInventory>();
					}
					else
					{
						LeaveBattle();
					}
				}
			}
		}

		/// <summary>
		/// Mounted units skip the send, but the timer still resets, so dismounting does not trigger
		/// an immediate sync.
		/// </summary>
		protected void UpdateSync(float deltaTime)
		{
			this.mStatusSyncTime += deltaTime;
			if (this.mStatusSyncTime >= StatusSyncFrequency)
			{
				if (!this.mUnit.IsMounted())
				{
					this.RequestSync();
				}
				this.mStatusSyncTime = 0f;
			}
		}

		/// <summary>
		/// On detection the checker is suspended, every server connection is dropped, the login
		/// stage is loaded and a message box is shown.
		/// </summary>
		protected void UpdateAntiCheat(float deltaTime)
		{
			this.mAntiCheat.Update(deltaTime);
			if (this.mAntiCheat.IsCheating())
			{
				this.mAntiCheat.Suspend();
				ServerProxyManager.Instance.DisconnectAll();
				StageManager.Instance.SetCurrentStage<StageLogin>();
				MessageboxManager.Instance.Show(TextDataManager.Instance.GetData(15187, true), Messagebox.Buttons.None);
			}
		}

		protected void UpdateCamera(float deltaTime)
		{
			this.mCameraController.Update(deltaTime);
		}

		/// <summary>
		/// The counter only runs while the flag is cleared; after more than 3 s the flag is
		/// restored and the counter reset.
		/// </summary>
		protected void UpdateAutoPickStatus(float deltaTime)
		{
			if (!mAutoPickFlag)
			{
				this.mAutoPickTimeCounter += deltaTime;
				if (this.mAutoPickTimeCounter > mAutoPickTimeOut)
				{
					this.mAutoPickTimeCounter = 0;
					this.mAutoPickFlag = true;
				}
			}
		}

		/// <summary>
		/// The local unit always moves; the server is told only when sync is true, which lets
		/// UpdateInput throttle requests.
		/// </summary>
		protected void Move(float angle, bool sync)
		{
			this.mUnit.Move(angle);
			if (sync)
			{
				this.RequestMove(angle);
			}
		}

		/// <summary>
		/// Picks at most one focus per frame in priority order: the teammate being revived, then
		/// downed teammates (searched on frames divisible by 20), doorways (by 8), seats (by 28),
		/// then the cached loot. A dead or mounted unit clears all focus.
		/// </summary>
		protected void UpdateFocused(float deltaTime)
		{
			Loot newLoot = null;
			Unit newTeammateDown = null;
			Unit newTeammateReviving = null;
			Doorway newDoorway = null;
			KeyValuePair<Vehicle, ushort> newSeat = new KeyValuePair<Vehicle, ushort>(null, 0);
			if (this.mUnit.IsAlive() && !this.mUnit.IsMounted())
			{
				bool focused = false;

				if (!focused)
				{
					newTeammateReviving = this.mUnit.GetReviving();
					if (newTeammateReviving != null)
					{
						focused = true;
					}
				}

				if (!focused &&
					Time.frameCount % 20 == 0)
				{
					List<Unit> downTeammates = this.mUnit.GetDownTeammatesNearby(Defines.REVIVE_DISTANCE);
					if (downTeammates.Count > 0)
					{
						// Sorts nearest first by distance from the local unit, so index 0 is the
						// closest downed teammate.
						downTeammates.Sort(delegate (Unit a, Unit b)
						{
							return (int)MathHelper.Sign(
								Vector3.Distance(this.mUnit.GetPosition(), a.GetPosition()) -
								Vector3.Distance(this.mUnit.GetPosition(), b.GetPosition()));
						});

						newTeammateDown = downTeammates[0];
						focused = true;
					}
				}

				if (!focused &&
					Time.frameCount % 8 == 0)
				{
					List<Doorway> doorways = this.mUnit.GetDoorwaysNearby(Defines.DOOR_HANDLE_RANGE);
					if (doorways.Count > 0)
					{
						doorways.Sort(delegate (Doorway a, Doorway b)
						{
							return (int)MathHelper.Sign(
								Vector3.Distance(this.mUnit.GetPosition(), a.GetPosition()) -
								Vector3.Distance(this.mUnit.GetPosition(), b.GetPosition()));
						});
						newDoorway = doorways[0];
						focused = true;
					}
				}

				if (!focused &&
					Time.frameCount % 28 == 0)
				{
					List<KeyValuePair<KeyValuePair<Vehicle, ushort>, float>> vehicles = this.mUnit.GetSeatsNearby(Defines.MOUNT_RANGE);
					if (vehicles.Count > 0)
					{
						// Seats are ordered by the float paired with each seat, smallest first.
						vehicles.Sort(delegate (KeyValuePair<KeyValuePair<Vehicle, ushort>, float> a, KeyValuePair<KeyValuePair<Vehicle, ushort>, float> b)
						{
							return (int)MathHelper.Sign(a.Value - b.Value);
						});

						KeyValuePair<KeyValuePair<Vehicle, ushort>, float> kv = vehicles[0];
						newSeat = kv.Key;

						focused = true;
					}
				}

				if (!focused)
				{
					if (this.loots != null && this.loots.Count > 0)
					{
						// Sorts the shared loots list in place, nearest first.
						loots.Sort(delegate (Loot a, Loot b)
						{
							return (int)MathHelper.Sign(
								Vector3.Distance(this.mUnit.GetPosition(), a.GetPosition()) -
								Vector3.Distance(this.mUnit.GetPosition(), b.GetPosition()));
						});

						newLoot = loots[0];
						focused = true;
					}
				}
			}
			bool isChanged = false;
			// Focus changes are committed only on frames divisible by 20, 8 or 28. On frame 40 a
			// found downed teammate skips the doorway search, so the doorway gate at 8 clears any
			// focused door; lower-priority focus drops whenever a higher one wins.
			if (Time.frameCount % 20 == 0 ||
				Time.frameCount % 8 == 0 ||
				Time.frameCount % 28 == 0)
			{
				if (this.mFocusedLoot != newLoot)
				{
					if (this.mFocusedLoot != null)
					{
						this.mFocusedLoot.GetVisual().SetHighlighting(false);
					}
					this.mFocusedLoot = newLoot;
					if (this.mFocusedLoot != null)
					{
						this.mFocusedLoot.GetVisual().SetHighlighting(true);
					}
					isChanged = true;
				}

				if (this.mFocusedTeammateReviving != newTeammateReviving)
				{
					if (this.mFocusedTeammateReviving != null)
					{
						this.mFocusedTeammateReviving.GetVisual().SetHighlighting(false);
					}
					this.mFocusedTeammateReviving = newTeammateReviving;
					if (this.mFocusedTeammateReviving != null)
					{
						this.mFocusedTeammateReviving.GetVisual().SetHighlighting(true);
					}
					isChanged = true;
				}

				// Down-teammate focus is committed only on frames divisible by 20, where its
				// search runs, like the doorway and seat gates below.
				if (Time.frameCount % 20 == 0 && this.mFocusedTeammateDown != newTeammateDown)
				{
					// The old downed teammate keeps its highlight when it is also the one being
					// revived.
					if (this.mFocusedTeammateDown != null &&
						this.mFocusedTeammateDown != this.mFocusedTeammateReviving)
					{
						this.mFocusedTeammateDown.GetVisual().SetHighlighting(false);
					}
					this.mFocusedTeammateDown = newTeammateDown;
					if (this.mFocusedTeammateDown != null)
					{
						this.mFocusedTeammateDown.GetVisual().SetHighlighting(true);
					}
					isChanged = true;
				}

				if (Time.frameCount % 8 == 0)
				{
					if (this.mFocusedDoorway != newDoorway)
					{
						if (this.mFocusedDoorway != null)
						{
							this.mFocusedDoorway.SetHighlighting(false);
						}
						this.mFocusedDoorway = newDoorway;
						if (this.mFocusedDoorway != null)
						{
							this.mFocusedDoorway.SetHighlighting(true);
						}

						// A doorway change updates the door GUI here; it does not set isChanged,
						// so the action tip is not refreshed for it alone.
						GUIEntityActionDoor gui = GUISystem.Instance.GetEntity<GUIEntityActionDoor>();
						if (gui != null)
						{
							gui.SetFocused(this.mFocusedDoorway);
						}
					}
				}

				if (Time.frameCount % 28 == 0)
				{
					if (this.mFocusedSeat.Key != newSeat.Key ||
						this.mFocusedSeat.Value != newSeat.Value)
					{
						if (this.mFocusedSeat.Key != null)
						{
							this.mFocusedSeat.Key.GetVisual().SetHighlighting(this.mFocusedSeat.Value, false);
						}
						this.mFocusedSeat = newSeat;
						if (this.mFocusedSeat.Key != null)
						{
							this.mFocusedSeat.Key.GetVisual().SetHighlighting(this.mFocusedSeat.Value, true);
						}
						// Losing seat focus while on foot removes the drive-and-ride GUI.
						if (newSeat.Key == null && !this.mUnit.IsMounted())
						{
							GUISystem.Instance.RemoveEntity<GUIEntityActionDriveAndRide>();
						}
						isChanged = true;
					}
				}
			}
			// The action tip receives all five focus values at once whenever loot, revive,
			// downed-teammate or seat focus changed.
			if (isChanged)
			{
				GUIEntityActionTip gui = GUISystem.Instance.GetEntity<GUIEntityActionTip>();
				if (gui != null)
				{
					gui.SetFocused(this.mFocusedLoot,
						this.mFocusedTeammateDown, this.mFocusedTeammateReviving, this.mFocusedDoorway, this.mFocusedSeat);
				}
			}
		}

		/// <summary>
		/// Turns a screen-space drag into a world heading. Rays from the screen centre and from the
		/// centre plus the drag hit the horizontal plane at the map's height; the angle of the
		/// ground vector between the hits around the up axis, from world forward, is returned. A
		/// ray that misses leaves its point at zero.
		/// </summary>
		protected float CalcDirection(Vector2 delta, bool isAnim = false)
		{
			float angle = 0f;
			Vector3 desired = delta;
			Vector3 screen = new Vector3(
				Screen.width * 0.5f, Screen.height * 0.5f, 0f);
			Plane plane = new Plane(Vector3.up, -this.mBattle.GetMap().mHeight);
			Vector3 origin = Vector3.zero;
			Ray ro = this.mCameraController.GetCamera().ScreenPointToRay(screen);
			float ne = 0f;
			if (plane.Raycast(ro, out ne))
			{
				origin = ro.GetPoint(ne);
			}
			Vector3 direction = Vector3.zero;
			Ray r = this.mCameraController.GetCamera().ScreenPointToRay(screen + desired);
			float nex = 0f;
			if (plane.Raycast(r, out nex))
			{
				direction = r.GetPoint(nex);
			}

			angle = MathHelper.AngleAroundAxis(Vector3.forward, direction - origin, Vector3.up);
			// Only aim drags store the ground vector, which DrawShotLine reads.
			if (isAnim)
				facev3 = direction - origin;

			return angle;
		}

		/// <summary>
		/// Unlike Move(angle, sync), this always sends the move request.
		/// </summary>
		protected void Move(float angle)
		{
			this.mUnit.Move(angle);
			this.RequestMove(angle);
		}

		protected void StopMove()
		{
			this.mUnit.StopMove();
			this.RequestStopMove();
		}

		/// <summary>
		/// Stores the anchor and tells the action bar so the on-screen joystick follows it.
		/// </summary>
		protected void SetMotionAnchore(Vector2 anchore)
		{
			this.mMotionAnchore = anchore;
			if (this.mActionBar != null)
			{
				this.mActionBar.HandleMotionAnchoreSet(anchore);
			}
		}

		protected void SetAutoMoveAnchore(Vector2 anchore)
		{
			this.mAutoMoveAnchore = anchore;
			if (this.mActionBar != null)
			{
				this.mActionBar.HandleAutoMoveAnchoreSet(anchore);
			}
		}

		/// <summary>
		/// The same ground-plane heading calculation as CalcDirection, without touching facev3.
		/// </summary>
		protected float CalcMotion(Vector2 motion)
		{
			float angle = 0f;
			Vector3 desired = motion;
			Vector3 screen = new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0f);
			Plane plane = new Plane(Vector3.up, -this.mBattle.GetMap().mHeight);
			Vector3 origin = Vector3.zero;
			Ray ro = this.mCameraController.GetCamera().ScreenPointToRay(screen);
			float ne = 0f;
			if (plane.Raycast(ro, out ne))
			{
				origin = ro.GetPoint(ne);
			}
			Vector3 direction = Vector3.zero;
			Ray r = this.mCameraController.GetCamera().ScreenPointToRay(screen + desired);
			float nex = 0f;
			if (plane.Raycast(r, out nex))
			{
				direction = r.GetPoint(nex);
			}

			angle = MathHelper.AngleAroundAxis(Vector3.forward, direction - origin, Vector3.up);
			return angle;
		}

		/// <summary>
		/// Storage items of one type are grouped by uint key and the keys sorted ascending. The
		/// group after the one matching the held weapon's kind is chosen, wrapping around; keys
		/// [3,7,9] with 7 held give 9, with 9 held give 3, and no match gives 3. The group's first
		/// item is returned.
		/// </summary>
		protected Item PickWeapon(ItemType type)
		{
			Item result = null;
			Dictionary<uint, List<Item>> par = this.mUnit.GetInventory().GetStorageItems(type);
			if (par.Count > 0)
			{
				List<uint> indice = new List<uint>(par.Keys);
				indice.Sort(delegate (uint a, uint b)
				{
					return (int)a - (int)b;
				});

				int index = -1;
				if (this.mUnit.GetWeapon() != null)
				{
					for (int i = 0; i < indice.Count; i++)
					{
						if (this.mUnit.GetWeapon().IsSameKind(type, indice[i]))
						{
							index = i;
							break;
						}
					}
				}

				index++;
				if (index >= indice.Count)
				{
					index = 0;
				}

				if (index < indice.Count)
				{
					result = par[indice[index]][0];
				}
			}

			return result;
		}

		/// <summary>
		/// Slots 0 to 2 serve weapons 1 to 3 and slot 3 melee. Melee proceeds even with an empty
		/// slot, sending INVALID_ID if the unit allows it; throwables and consumables cycle through
		/// storage and show the item's own flat icon.
		/// </summary>
		public void SwitchWeapon(ArmType type)
		{
			if (this.IsMuted())
				return;

			Item item = null;
			switch (type)
			{
				case ArmType.AT_WEAPON_1:
				{
					item = this.mUnit.GetInventory().GetWeaponSlot(0).GetItem();
					if (item == null)
						return;
					if (StageBattle.abGUI!=null)
					{
						StageBattle.abGUI.setFightIcon(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<Sprite>("CS_UI_Icon_Flat_Gun_Right"), true);
					}
				}
				break;
				case ArmType.AT_WEAPON_2:
				{
					item = this.mUnit.GetInventory().GetWeaponSlot(1).GetItem();
					if (item == null)
						return;
					if (StageBattle.abGUI != null)
					{
						StageBattle.abGUI.setFightIcon(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<Sprite>("CS_UI_Icon_Flat_Gun_Right"), true);
					}
				}
				break;
				case ArmType.AT_WEAPON_3:
				{
					item = this.mUnit.GetInventory().GetWeaponSlot(2).GetItem();
					if (item == null)
						return;
					if (StageBattle.abGUI != null)
					{
						StageBattle.abGUI.setFightIcon(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<Sprite>("CS_UI_Icon_Flat_Gun_Right"), true);
					}
				}
				break;
				case ArmType.AT_MELEE:
				{
					item = this.mUnit.GetInventory().GetWeaponSlot(3).GetItem();
					if (StageBattle.abGUI != null&&item!=null)
					{
						StageBattle.abGUI.setFightIcon(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<Sprite>("CS_UI_Icon_Flat_Gun_Right"), true);
					}
				}
				break;
				case ArmType.AT_THROWABLE:
				{
					item = this.PickWeapon(ItemType.IT_THROWABLE);
					if (item == null)
						return;
					if (StageBattle.abGUI != null)
					{
						StageBattle.abGUI.setFightIcon(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<Sprite>(item.GetFlatIcon()), false);
					}
				}
				break;
				case ArmType.AT_CONSUMABLE:
				{
					item = this.PickWeapon(ItemType.IT_CONSUMABLE);
					if (item == null)
						return;
					if (StageBattle.abGUI != null)
					{
						StageBattle.abGUI.setFightIcon(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<Sprite>(item.GetFlatIcon()), false);
					}
				}
				break;
			}
			uint id = (item == null ? Defines.INVALID_ID : item.GetID());
			if (!this.mUnit.IsWeaponSwitchable(id))
				return;

			this.RequestSwitchWeapon(id);
		}

		/// <summary>
		/// Reloads only an idle gun operator that is not already reloading and can hold more ammo.
		/// Ammo in storage is required only when this battle consumes ammo and the combatant is a
		/// Player.
		/// </summary>
		public void Reload()
		{
			if (!this.IsMuted())
			{
				OperatorGun operatorGun = this.mUnit.GetOperator() as OperatorGun;
				if (operatorGun != null &&
						!operatorGun.IsReloading() &&
						operatorGun.GetState() == Operator.State.IDLE &&
						operatorGun.GetGun().GetAmmoCapacity(operatorGun.GetExtraMagazineSize()) > 0)
				{
					if (!operatorGun.GetUnit().GetBattle().IsAmmoConsumable() ||
						!(operatorGun.GetUnit().GetCombatant() is Player) ||
						operatorGun.GetUnit().GetInventory().GetStorageItemTotalCount(ItemType.IT_AMMUNITION, operatorGun.GetGun().GetData().mAmmunition) > 0)
					{
						this.RequestReload();
					}
				}
			}
		}

		/// <summary>
		/// Status travels over UDP and is skipped while there is no UDP proxy; every other request
		/// in this class goes over the battle TCP proxy.
		/// </summary>
		protected void RequestSync()
		{
			if (ServerProxyManager.Instance.GetBattleUdpServerProxy() != null)
			{
				NetPacket packet = new BattleUdpPacket(NetMessage.MSG_SYNC_STATUS);
				this.mUnit.WriteStatus(packet);
				packet.UpdateHeader();
				ServerProxyManager.Instance.GetBattleUdpServerProxy().Send(packet.Base);
			}
		}

		/// <summary>
		/// Layout: message code, angle, then the unit's status. UpdateHeader runs after the last
		/// push so the header matches the body; field order must match what the receiver reads.
		/// </summary>
		protected void RequestMove(float angle)
		{
			NetPacket packet = new NetPacket();
			packet.Push((ushort)NetMessage.MSG_MOVE);
			packet.Push(angle);
			this.mUnit.WriteStatus(packet);
			packet.UpdateHeader();
			ServerProxyManager.Instance.GetBattleTcpServerProxy().Send(packet.Base);
		}

		protected void RequestStopMove()
		{
			NetPacket packet = new NetPacket();
			packet.Push((ushort)NetMessage.MSG_MOVE_STOP);
			this.mUnit.WriteStatus(packet);
			packet.UpdateHeader();
			ServerProxyManager.Instance.GetBattleTcpServerProxy().Send(packet.Base);
		}

		/// <summary>
		/// Fields follow the five-argument Loot parameters in order, with the slot type widened to
		/// ushort.
		/// </summary>
		protected void RequestLoot(uint srcID, ushort srcPos,
			ItemSlotType destType, ushort destHostPos, ushort destPos)
		{
			NetPacket packet = new NetPacket();
			packet.Push((ushort)NetMessage.MSG_LOOT);
			packet.Push(srcID);
			packet.Push(srcPos);
			packet.Push((ushort)destType);
			packet.Push(destHostPos);
			packet.Push(destPos);
			packet.UpdateHeader();
			ServerProxyManager.Instance.GetBattleTcpServerProxy().Send(packet.Base);
		}

		/// <summary>
		/// Layout: slot type as ushort, host position, position, then the uint count.
		/// </summary>
		protected void RequestDrop(ItemSlotType type, ushort hostPos, ushort pos, uint count)
		{
			NetPacket packet = new NetPacket();
			packet.Push((ushort)NetMessage.MSG_DROP);
			packet.Push((ushort)type);
			packet.Push(hostPos);
			packet.Push(pos);
			packet.Push(count);
			packet.UpdateHeader();
			ServerProxyManager.Instance.GetBattleTcpServerProxy().Send(packet.Base);
		}

		protected void RequestMoveItem(ItemSlotType srcType, ushort srcHostPos, ushort srcPos,
			ItemSlotType destType, ushort destHostPos, ushort destPos, uint count)
		{
			NetPacket packet = new NetPacket();
			packet.Push((ushort)NetMessage.MSG_MOVE_ITEM);
			packet.Push((ushort)srcType);
			packet.Push(srcHostPos);
			packet.Push(srcPos);
			packet.Push((ushort)destType);
			packet.Push(destHostPos);
			packet.Push(destPos);
			packet.Push(count);
			packet.UpdateHeader();
			ServerProxyManager.Instance.GetBattleTcpServerProxy().Send(packet.Base);
		}

		protected void RequestSwitchWeapon(uint id)
		{
			NetPacket packet = new NetPacket();
			packet.Push((ushort)NetMessage.MSG_SWITCH_WEAPON);
			packet.Push(id);
			packet.UpdateHeader();
			ServerProxyManager.Instance.GetBattleTcpServerProxy().Send(packet.Base);
		}

		protected void RequestOperate()
		{
			NetPacket packet = new NetPacket();
			packet.Push((ushort)NetMessage.MSG_OPERATE);
			this.mUnit.WriteStatus(packet);
			packet.UpdateHeader();
			ServerProxyManager.Instance.GetBattleTcpServerProxy().Send(packet.Base);
		}

		public void RequestStopOperate()
		{
			NetPacket packet = new NetPacket();
			packet.Push((ushort)NetMessage.MSG_OPERATE_STOP);
			this.mUnit.WriteStatus(packet);
			packet.UpdateHeader();
			ServerProxyManager.Instance.GetBattleTcpServerProxy().Send(packet.Base);
		}

		protected void RequestSpecialOperate()
		{
			NetPacket packet = new NetPacket();
			packet.Push((ushort)NetMessage.MSG_SPECIAL_OPERATE);
			packet.UpdateHeader();
			ServerProxyManager.Instance.GetBattleTcpServerProxy().Send(packet.Base);
		}

		protected void RequestReload()
		{
			NetPacket packet = new NetPacket();
			packet.Push((ushort)NetMessage.MSG_RELOAD);
			packet.UpdateHeader();
			ServerProxyManager.Instance.GetBattleTcpServerProxy().Send(packet.Base);
		}

		protected void RequestRevive(uint revived)
		{
			NetPacket packet = new NetPacket();
			packet.Push((ushort)NetMessage.MSG_REVIVE_BEGIN);
			packet.Push(revived);
			packet.UpdateHeader();
			ServerProxyManager.Instance.GetBattleTcpServerProxy().Send(packet.Base);
		}

		protected void RequestReviveCancel()
		{
			NetPacket packet = new NetPacket();
			packet.Push((ushort)NetMessage.MSG_REVIVE_CANCEL);
			packet.UpdateHeader();
			ServerProxyManager.Instance.GetBattleTcpServerProxy().Send(packet.Base);
		}

		protected void RequestOpenDoor(uint door)
		{
			NetPacket packet = new NetPacket();
			packet.Push((ushort)NetMessage.MSG_OPEN_DOOR);
			packet.Push(door);
			packet.UpdateHeader();
			ServerProxyManager.Instance.GetBattleTcpServerProxy().Send(packet.Base);
		}

		protected void RequestCloseDoor(uint door)
		{
			NetPacket packet = new NetPacket();
			packet.Push((ushort)NetMessage.MSG_CLOSE_DOOR);
			packet.Push(door);
			packet.UpdateHeader();
			ServerProxyManager.Instance.GetBattleTcpServerProxy().Send(packet.Base);
		}

		protected void RequestMountVehicle(uint vehicle, ushort seat)
		{
			NetPacket packet = new NetPacket();
			packet.Push((ushort)NetMessage.MSG_MOUNT_VEHICLE);
			packet.Push(vehicle);
			packet.Push(seat);
			packet.UpdateHeader();
			ServerProxyManager.Instance.GetBattleTcpServerProxy().Send(packet.Base);
		}

		protected void RequestUnmountVehicle()
		{
			NetPacket packet = new NetPacket();
			packet.Push((ushort)NetMessage.MSG_UNMOUNT_VEHICLE);
			packet.UpdateHeader();
			ServerProxyManager.Instance.GetBattleTcpServerProxy().Send(packet.Base);
		}

		/// <summary>
		/// The drive operation is itself the message code; no payload follows.
		/// </summary>
		protected void RequestDriveVehicle(NetMessage op)
		{
			NetPacket packet = new NetPacket();
			packet.Push((ushort)op);
			packet.UpdateHeader();
			ServerProxyManager.Instance.GetBattleTcpServerProxy().Send(packet.Base);
		}

		/// <summary>
		/// Carries the id of the unit to spectate, chosen by Spectate.
		/// </summary>
		protected void RequestSpectate(uint spectate)
		{
			NetPacket packet = new NetPacket();
			packet.Push((ushort)NetMessage.MSG_SPECTATE);
			packet.Push(spectate);
			packet.UpdateHeader();
			ServerProxyManager.Instance.GetBattleTcpServerProxy().Send(packet.Base);
		}
	}
}
