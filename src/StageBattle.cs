/*
 * Runs a battle from loading to play. Enter picks a Battle subclass from the local player's battle
 * mode, then Update moves through a fixed chain of loading states; each state waits on the asset
 * listener, the scene loader or the battle's own state before going on. Once loading is done, the
 * battle HUD entities are created and wired to the shared LocalController, and several of them are
 * stored in static fields. The battle's UpdateState runs every frame in every state, while its
 * Update, LateUpdate and FixedUpdate run only in Processing. Leave removes the GUI entities and
 * then releases the controller, battle, scene and asset bundles.
 */
using System;
using CS;
using UnityEngine;
namespace CS
{
	public class StageBattle : Stage
	{
		/// <summary>
		/// Values are declared in the order they are visited, and the code compares them by that
		/// order: IsLoaded uses &gt;= Loaded, so both Loaded and Processing count as loaded.
		/// </summary>
		public enum State
		{
			Entered,
			LoadingData,
			PreparingScene,
			LoadingScene,
			WaitingBattleInfo,
			PreparingEntities,
			Loaded,
			Processing
		}
		/// <summary>
		/// Holds Entered, the default value, until Enter sets LoadingData.
		/// </summary>
		protected StageBattle.State mState;
		protected AssetBundleLoadingListener mLoadingListener;
		protected SceneLoader mSceneLoader;
		/// <summary>
		/// Four weights, matching the four NextStep calls: after data loads, after the scene is
		/// prepared, after the scene loads and after entities are ready.
		/// </summary>
		protected Progress mLoadingProgress;
		protected Battle mBattle;
		protected LocalController mLocalController;
		/// <summary>
		/// bcGUI, abGUI, acdrive, wbGUI, actionWeapon and actionBag are assigned in UpdateLoaded,
		/// and battleTutorialGUI only when the mode value is 3. Being static, they can be reached
		/// without a StageBattle instance.
		/// </summary>
		public static GUIEntityReticle reticleGUI;
		public static GUIEntityBattleChat bcGUI;
		public static GUIEntityBattleTutorial battleTutorialGUI;
		public static GUIEntityActionBar abGUI;
		public static GUIEntityActionDrive acdrive;
		public static GUIEntityWeaponBar wbGUI;
		public static GUIEntityActionEquipWeapon actionWeapon;
		public static GUIEntityActionBag actionBag;
		public override void Enter()
		{
			// The loading screen's countdown starts from Battle.LoadingTime. The screen stays up
			// until UpdateLoaded removes it, or until Leave does if loading never finishes.
			GUIEntityLoading gUIEntity = GUISystem.Instance.AddEntity<GUIEntityLoading>();
			gUIEntity.SetBackground(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<Sprite>("CS_UI_Loading_BG_2"));
			gUIEntity.ShowLogo(false);
			gUIEntity.ShowCountdown(Battle.LoadingTime);
			gUIEntity.ShowTooltip(true);
			// Five Battle subclasses cover seven modes: solo, duo and squad survival all share
			// BattleSurvival.
			BattleMode mode = (BattleMode)LocalPlayer.Instance.GetBattle().mMode;
			if (mode == BattleMode.BM_STANDARD)
			{
				this.mBattle = new BattleStandard(LocalPlayer.Instance.GetBattleID(), LocalPlayer.Instance.GetBattle());
			}
			else
			{
				if (mode == BattleMode.BM_SURVIVAL_SOLO || mode == BattleMode.BM_SURVIVAL_DUO || mode == BattleMode.BM_SURVIVAL_SQUAD)
				{
					this.mBattle = new BattleSurvival(LocalPlayer.Instance.GetBattleID(), LocalPlayer.Instance.GetBattle());
				}
				else
				{
					if (mode == BattleMode.BM_TUTORIAL)
					{
						this.mBattle = new BattleTutorial(LocalPlayer.Instance.GetBattleID(), LocalPlayer.Instance.GetBattle());
					}
					else
					{
						if (mode == BattleMode.BM_DEATHMATCH)
						{
							this.mBattle = new BattleDeathmatch(LocalPlayer.Instance.GetBattleID(), LocalPlayer.Instance.GetBattle());
						}
						else
						{
							if (mode == BattleMode.BM_ZOMBIE)
							{
								this.mBattle = new BattleZombie(LocalPlayer.Instance.GetBattleID(), LocalPlayer.Instance.GetBattle());
							}
						}
					}
				}
			}
			// Setup runs before the controller and listener are created.
			this.mBattle.Setup();
			this.mLocalController = new LocalController();
			this.mLoadingListener = new AssetBundleLoadingListener();
			this.mLoadingProgress = new Progress(new float[]
			{
				0.1f,
				0.2f,
				0.1f,
				0.5f
			});
			// PrepareData's bundle request is issued between BeginSources and EndSources.
			// UpdateLoadingData then polls IsCompleted on this same listener.
			this.mLoadingListener.BeginSources();
			this.PrepareData();
			this.mLoadingListener.EndSources();
			this.mState = StageBattle.State.LoadingData;
		}
		public override void Leave()
		{
			// The list includes entities that are added only in some modes, such as poison, team
			// panel, deathmatch and zombie. It also includes the loading screen, which is still
			// present if Leave runs before loading finishes.
			GUISystem.Instance.RemoveEntity<GUIEntityLoading>();
			GUISystem.Instance.RemoveEntity<GUIEntityInputListener>();
			GUISystem.Instance.RemoveEntity<GUIEntityNameBoard>();
			GUISystem.Instance.RemoveEntity<GUIEntityVehicleNameBoard>();
			GUISystem.Instance.RemoveEntity<GUIEntityCreatureNameBoard>();
			GUISystem.Instance.RemoveEntity<GUIEntityBattleScore>();
			GUISystem.Instance.RemoveEntity<GUIEntityBattleStats>();
			GUISystem.Instance.RemoveEntity<GUIEntityWeaponBar>();
			GUISystem.Instance.RemoveEntity<GUIEntityInventory>();
			GUISystem.Instance.RemoveEntity<GUIEntitySystemMessage>();
			GUISystem.Instance.RemoveEntity<GUIEntityLoot>();
			GUISystem.Instance.RemoveEntity<GUIEntityReloadingBar>();
			GUISystem.Instance.RemoveEntity<GUIEntityCastingBar>();
			GUISystem.Instance.RemoveEntity<GUIEntityReviveBar>();
			GUISystem.Instance.RemoveEntity<GUIEntityBattleMessage>();
			GUISystem.Instance.RemoveEntity<GUIEntityPoison>();
			GUISystem.Instance.RemoveEntity<GUIEntityBattleChat>();
			GUISystem.Instance.RemoveEntity<GUIEntityActionTip>();
			GUISystem.Instance.RemoveEntity<GUIEntityMinimap>();
			GUISystem.Instance.RemoveEntity<GUIEntityInventoryLoots>();
			GUISystem.Instance.RemoveEntity<GUIEntityActionBag>();
			GUISystem.Instance.RemoveEntity<GUIEntityActionDriveAndRide>();
			GUISystem.Instance.RemoveEntity<GUIEntityActionEquipWeapon>();
			GUISystem.Instance.RemoveEntity<GUIEntityActionEscBattle>();
			GUISystem.Instance.RemoveEntity<GUIEntityBattleResult>();
			GUISystem.Instance.RemoveEntity<GUIEntityBattleNotify>();
			GUISystem.Instance.RemoveEntity<GUIEntityBattleTip>();
			GUISystem.Instance.RemoveEntity<GUIEntitySpectate>();
			GUISystem.Instance.RemoveEntity<GUIEntityRespawn>();
			GUISystem.Instance.RemoveEntity<GUIEntityPostmortem>();
			GUISystem.Instance.RemoveEntity<GUIEntityBattleCountdown>();
			GUISystem.Instance.RemoveEntity<GUIEntityBattleTransition>();
			GUISystem.Instance.RemoveEntity<GUIEntityBattleTutorial>();
			GUISystem.Instance.RemoveEntity<GUIEntityBattleTimer>();
			GUISystem.Instance.RemoveEntity<GUIEntityScoreBoard>();
			GUISystem.Instance.RemoveEntity<GUIEntityBattleDeathmatch>();
			GUISystem.Instance.RemoveEntity<GUIEntityBattleZombie>();
			GUISystem.Instance.RemoveEntity<GUIEntityTeamPanel>();
			GUISystem.Instance.RemoveEntity<GUIEntityActionBar>();
			GUISystem.Instance.RemoveEntity<GUIEntityActionDrive>();
			GUISystem.Instance.RemoveEntity<GUIEntityActionDoor>();
			MessageboxManager.Instance.HideAll();
			// Runs after every GUI entity is removed, so no panel is left holding the controller
			// or battle while they are destroyed.
			this.Unload();
		}
		/// <summary>
		/// Only one branch runs per frame, so each handler moves the stage at most one state
		/// forward per call.
		/// </summary>
		public override void Update(float deltaTime)
		{
			if (this.mState == StageBattle.State.LoadingData)
			{
				this.UpdateLoadingData();
			}
			else
			{
				if (this.mState == StageBattle.State.PreparingScene)
				{
					this.UpdatePreparingScene();
				}
				else
				{
					if (this.mState == StageBattle.State.LoadingScene)
					{
						this.UpdateLoadingScene();
					}
					else
					{
						if (this.mState == StageBattle.State.WaitingBattleInfo)
						{
							this.UpdateWaitingBattleInfo();
						}
						else
						{
							if (this.mState == StageBattle.State.PreparingEntities)
							{
								this.UpdatePreparingEntities();
							}
							else
							{
								if (this.mState == StageBattle.State.Loaded)
								{
									this.UpdateLoaded();
								}
								else
								{
									if (this.mState == StageBattle.State.Processing)
									{
										this.UpdateProcessing(deltaTime);
									}
								}
							}
						}
					}
				}
			}
			// Runs in every state, including while loading, so the battle can move through its own
			// states (such as reaching PREPARED) before the stage does.
			this.mBattle.UpdateState(deltaTime);
		}
		/// <summary>
		/// The battle gets late and fixed updates only once the stage has reached Processing.
		/// </summary>
		public override void LateUpdate(float deltaTime)
		{
			if (this.mState == StageBattle.State.Processing)
			{
				this.mBattle.LateUpdate(deltaTime);
			}
		}
		public override void FixedUpdate(float deltaTime)
		{
			if (this.mState == StageBattle.State.Processing)
			{
				this.mBattle.FixedUpdate(deltaTime);
			}
		}
		public StageBattle.State GetState()
		{
			return this.mState;
		}
		public Battle GetBattle()
		{
			return this.mBattle;
		}
		public LocalController GetLocalController()
		{
			return this.mLocalController;
		}
		/// <summary>
		/// LoadData must wait for the Database bundle requested in PrepareData. ClearSources
		/// empties the listener so it can track the entity loads later. PrepareScene creates
		/// mSceneLoader before the state change, because UpdatePreparingScene dereferences it.
		/// </summary>
		protected void UpdateLoadingData()
		{
			if (this.mLoadingListener.IsCompleted())
			{
				this.LoadData();
				this.mLoadingListener.ClearSources();
				this.mLoadingProgress.NextStep();
				this.PrepareScene();
				this.mState = StageBattle.State.PreparingScene;
			}
		}
		/// <summary>
		/// The second and third loading steps poll the scene loader created in PrepareScene: first
		/// IsPrepared, then IsLoaded.
		/// </summary>
		protected void UpdatePreparingScene()
		{
			if (this.mSceneLoader.IsPrepared())
			{
				this.mLoadingProgress.NextStep();
				this.LoadScene();
				this.mState = StageBattle.State.LoadingScene;
			}
		}
		protected void UpdateLoadingScene()
		{
			if (this.mSceneLoader.IsLoaded())
			{
				this.mLoadingProgress.NextStep();
				// The state is changed before SceneLoaded is called, so the battle is notified
				// while the stage already reports WaitingBattleInfo.
				this.mState = StageBattle.State.WaitingBattleInfo;
				this.mBattle.SceneLoaded();
			}
		}
		protected void UpdateWaitingBattleInfo()
		{
			// This uses enum order, so PREPARED or any later battle state lets entity preparation
			// start. The battle reaches those states through UpdateState, which Update calls every
			// frame.
			if (this.mBattle.GetState() >= Battle.State.PREPARED)
			{
				// The listener is reused here, bracketing the entity loads the way Enter brackets
				// the data loads.
				this.mLoadingListener.BeginSources();
				this.PrepareEntities();
				this.mLoadingListener.EndSources();
				this.mState = StageBattle.State.PreparingEntities;
			}
		}
		protected void UpdatePreparingEntities()
		{
			if (this.mLoadingListener.IsCompleted())
			{
				this.mLoadingListener.ClearSources();
				this.mLoadingProgress.NextStep();
				// A progress of 1 is sent to the server and also set on the local player, if there
				// is one.
				this.SendLoadingProgress(1f);
				Player localPlayer = this.mBattle.GetLocalPlayer();
				if (localPlayer != null)
				{
					localPlayer.SetLoadingProgress(1f);
				}
				GUIEntityLoading entity = GUISystem.Instance.GetEntity<GUIEntityLoading>();
				if (entity != null)
				{
					// The text entry is formatted with two arguments: first the number of loaded
					// combatants, then the total number of combatants.
					entity.SetText(string.Format(TextDataManager.Instance.GetData(10165u, true), this.mBattle.GetNumLoadedCombatants(), this.mBattle.GetNumCombatants()));
					entity.SetCirclingColor(new Color32(251, 183, 36, 255));
				}
				this.mState = StageBattle.State.Loaded;
				// The state becomes Loaded before StageLoaded is called, so IsLoaded already
				// returns true during that call.
				this.mBattle.StageLoaded();
			}
		}
		protected void UpdateLoaded()
		{
			// The HUD is built when the battle needs a preload or has reached LOADED. In the
			// preload case the battle may still be before LOADED, which is why the score and
			// countdown code below checks the battle state.
			if (this.mBattle.NeedPreload() || this.mBattle.GetState() >= Battle.State.LOADED)
			{
				GUISystem.Instance.RemoveEntity<GUIEntityLoading>();
				this.mLocalController.Setup(this.mBattle);
				Player localPlayer = this.mBattle.GetLocalPlayer();
				if (localPlayer != null)
				{
					// The local unit is switched to local sync and handed to the controller. If
					// there is no local player or no unit, the controller is set up without a
					// unit.
					Unit unit = localPlayer.GetUnit();
					if (unit != null)
					{
						unit.SetSyncMode(Unit.SyncMode.Local);
						this.mLocalController.SetUnit(unit);
					}
				}
				GUISystem.Instance.AddEntity<GUIEntityInputListener>();
				GUISystem.Instance.AddEntity<GUIEntitySystemMessage>();
				GUIEntityNameBoard gUIEntityNameBoard = GUISystem.Instance.AddEntity<GUIEntityNameBoard>();
				gUIEntityNameBoard.Setup(this.mBattle);
				GUIEntityVehicleNameBoard gUIEntityVehicleNameBoard = GUISystem.Instance.AddEntity<GUIEntityVehicleNameBoard>();
				gUIEntityVehicleNameBoard.Setup(this.mBattle);
				GUIEntityCreatureNameBoard gUIEntityCreatureNameBoard = GUISystem.Instance.AddEntity<GUIEntityCreatureNameBoard>();
				gUIEntityCreatureNameBoard.Setup(this.mBattle);
				StageBattle.wbGUI = GUISystem.Instance.AddEntity<GUIEntityWeaponBar>();
				StageBattle.wbGUI.SetLocal(this.mLocalController);
				StageBattle.abGUI = GUISystem.Instance.AddEntity<GUIEntityActionBar>();
				StageBattle.abGUI.Setup(this.mLocalController);
				StageBattle.acdrive = GUISystem.Instance.AddEntity<GUIEntityActionDrive>();
				StageBattle.acdrive.Setup(this.mLocalController);
				GUISystem.Instance.AddEntity<GUIEntityBattleMessage>();
				if (this.mBattle is BattleSurvival)
				{
					GUIEntityPoison gUIEntityPoison = GUISystem.Instance.AddEntity<GUIEntityPoison>();
					gUIEntityPoison.SetLocal(this.mLocalController);
				}
				StageBattle.bcGUI = GUISystem.Instance.AddEntity<GUIEntityBattleChat>();
				GUIEntityActionTip gUIEntityActionTip = GUISystem.Instance.AddEntity<GUIEntityActionTip>();
				gUIEntityActionTip.SetLocal(this.mLocalController);
				GUIEntityActionDoor gUIEntityActionDoor = GUISystem.Instance.AddEntity<GUIEntityActionDoor>();
				gUIEntityActionDoor.SetLocal(this.mLocalController);
				StageBattle.actionBag = GUISystem.Instance.AddEntity<GUIEntityActionBag>();
				StageBattle.actionBag.SetLocal(this.mLocalController);
				StageBattle.actionWeapon = GUISystem.Instance.AddEntity<GUIEntityActionEquipWeapon>();
				StageBattle.actionWeapon.SetLocal(this.mLocalController);
				GUIEntityActionEscBattle gUIEntityActionEscBattle = GUISystem.Instance.AddEntity<GUIEntityActionEscBattle>();
				gUIEntityActionEscBattle.SetLocal(this.mLocalController);
				GUIEntityMinimap gUIEntityMinimap = GUISystem.Instance.AddEntity<GUIEntityMinimap>();
				gUIEntityMinimap.Setup(this.mBattle, this.mLocalController);
				// Raw mode values decide the team panel. The score panel is skipped for modes 4
				// and 5, which get their own deathmatch and zombie panels further down.
				if (this.mBattle.GetInfo().mMode == 2 || this.mBattle.GetInfo().mMode == 6)
				{
					GUIEntityTeamPanel gUIEntityTeamPanel = GUISystem.Instance.AddEntity<GUIEntityTeamPanel>();
					gUIEntityTeamPanel.Setup(this.mBattle);
				}
				

				if (this.mBattle.GetInfo().mMode != 4 && this.mBattle.GetInfo().mMode != 5)
				{
					GUIEntityBattleScore gUIEntityBattleScore = GUISystem.Instance.AddEntity<GUIEntityBattleScore>();
					gUIEntityBattleScore.Setup(this.mBattle, this.mLocalController);
					// Before and at the start, only the join count is shown; alive and kill counts
					// appear only when the battle is past LOADED.
					if (this.mBattle.GetState() <= Battle.State.LOADED)
					{
						gUIEntityBattleScore.SetAliveVisible(false);
						gUIEntityBattleScore.SetKillVisible(false);
						gUIEntityBattleScore.SetJoinVisible(true);
					}
					else
					{
						gUIEntityBattleScore.SetAliveVisible(true);
						gUIEntityBattleScore.SetKillVisible(true);
						gUIEntityBattleScore.SetJoinVisible(false);
					}
				}
				// The countdown shows the time left in the loading phase. For example, a
				// LoadingTime of 30 with a state delta of 12 starts it at 18.
				if (this.mBattle is BattleSurvival && this.mBattle.GetState() < Battle.State.LOADED)
				{
					GUIEntityBattleCountdown gUIEntityBattleCountdown = GUISystem.Instance.AddEntity<GUIEntityBattleCountdown>();
					if (gUIEntityBattleCountdown != null)
					{
						gUIEntityBattleCountdown.Start(Battle.LoadingTime - this.mBattle.GetStateDelta());
					}
				}
				GUISystem.Instance.AddEntity<GUIEntityBattleNotify>();
				GUIEntityBattleTip gUIEntityBattleTip = GUISystem.Instance.AddEntity<GUIEntityBattleTip>();
				gUIEntityBattleTip.Setup(this.mBattle);
				if (this.mBattle.GetInfo().mMode == 3)
				{
					StageBattle.battleTutorialGUI = GUISystem.Instance.AddEntity<GUIEntityBattleTutorial>();
				}
				if (this.mBattle.GetInfo().mMode == 4)
				{
					GUIEntityBattleDeathmatch gUIEntityBattleDeathmatch = GUISystem.Instance.AddEntity<GUIEntityBattleDeathmatch>();
					// The 'as' cast gives null if the battle is not a BattleDeathmatch, and that
					// null is passed to Setup.
					gUIEntityBattleDeathmatch.Setup(this.mBattle as BattleDeathmatch);
				}
				if (this.mBattle.GetInfo().mMode == 5)
				{
					GUIEntityBattleZombie gUIEntityBattleZombie = GUISystem.Instance.AddEntity<GUIEntityBattleZombie>();
					gUIEntityBattleZombie.SetBattle(this.mBattle as BattleZombie);
				}
				// The world server timeout check starts only after the HUD is built. It is skipped
				// if there is no world server proxy.
				WorldServerProxy worldServerProxy = ServerProxyManager.Instance.GetWorldServerProxy();
				if (worldServerProxy != null)
				{
					worldServerProxy.StartTimeOutCheck();
				}
				this.mState = StageBattle.State.Processing;
			}
		}
		/// <summary>
		/// The battle updates before the controller on each frame.
		/// </summary>
		protected void UpdateProcessing(float deltaTime)
		{
			this.mBattle.Update(deltaTime);
			this.mLocalController.Update(deltaTime);
		}
		/// <summary>
		/// The Database bundle is requested only if vehicle collision data is not yet loaded.
		/// LoadData checks the same flag again after the listener completes.
		/// </summary>
		protected void PrepareData()
		{
			if (!VehicleDataManager.Instance.IsCollisionDataLoaded())
			{
				AssetBundleManager.Instance.Load(AssetBundleNames.Database, true);
			}
		}
		protected void LoadData()
		{
			if (!VehicleDataManager.Instance.IsCollisionDataLoaded())
			{
				VehicleDataManager.Instance.LoadCollisionData();
			}
		}
		/// <summary>
		/// The scene name comes from the battle's map, and Prepare is started at once. Its
		/// completion is polled in UpdatePreparingScene.
		/// </summary>
		protected void PrepareScene()
		{
			this.mSceneLoader = SceneLoader.LoadScene(this.mBattle.GetMap().mSceneName, false);
			this.mSceneLoader.Prepare();
		}
		protected void LoadScene()
		{
			this.mSceneLoader.Load();
		}
		protected void PrepareEntities()
		{
			this.mBattle.PrepareEntities();
		}
		/// <summary>
		/// The controller is destroyed before the battle. mSceneLoader stays null if Leave runs
		/// before the data phase ends, hence the check. Untouched bundles are released last, after
		/// their users are gone.
		/// </summary>
		protected void Unload()
		{
			this.mLocalController.Destroy();
			this.mBattle.Destroy();
			if (this.mSceneLoader != null)
			{
				this.mSceneLoader.Unload();
			}
			AssetBundleManager.Instance.UnloadUntouchedAssetBundles(true);
		}
		/// <summary>
		/// The payload is a ushort code followed by the float progress. UpdateHeader is called
		/// after both pushes, and the packet is sent on the battle TCP proxy.
		/// </summary>
		protected void SendLoadingProgress(float progress)
		{
			NetPacket netPacket = new NetPacket();
			netPacket.Push((ushort)38);
			netPacket.Push(progress);
			netPacket.UpdateHeader();
			ServerProxyManager.Instance.GetBattleTcpServerProxy().Send(netPacket.Base);
		}
		/// <summary>
		/// Returns false when the current stage is not a StageBattle, and true once that stage is
		/// in Loaded or Processing.
		/// </summary>
		public static bool IsLoaded()
		{
			StageBattle stageBattle = StageManager.Instance.GetCurrentStage() as StageBattle;
			return !(stageBattle == null) && stageBattle.GetState() >= StageBattle.State.Loaded;
		}
	}
}
