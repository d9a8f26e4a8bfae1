/*
 * Drives the hall stage from entry to an interactive hall as a state machine that is polled each
 * frame. Enter requests the data bundles and sets LoadingData. After that, each Update call runs
 * the handler for the current State; the handler checks one completion condition and, once it
 * holds, starts the next step and advances mState. The phases run in this order: data tables,
 * scene preparation, scene load, waiting for the local player to be created and then loaded, and
 * finally Processing, where the camp and anti-addiction system tick every frame. mLoadingProgress
 * gets one NextStep per finished loading phase, and mSceneLoader is created in PrepareScene and
 * used by both scene phases. Leave detaches the GUI handlers, removes the hall's panels and
 * message boxes, then destroys the camp and unloads the scene and bundles.
 */
using System;
using UnityEngine;

namespace CS
{
    public class StageHall : Stage
    {
        /// <summary>
        /// Phases in the order mState passes through them. Every value except Entered has one
        /// Update handler, and each handler only ever moves mState to the next value, so within one
        /// entry no phase is skipped or revisited. Processing has no outgoing transition in this
        /// class.
        /// </summary>
        public enum State
        {
            /// <summary>
            /// Initial value. Update has no branch for it, so the stage does nothing per frame
            /// until Enter sets LoadingData.
            /// </summary>
            Entered,
            LoadingData,
            PreparingScene,
            LoadingScene,
            WaitingPlayerCreated,
            WaitingPlayerLoaded,
            Processing
        }

        /// <summary>
        /// Static, so it counts entries into any StageHall over the life of the process, not per
        /// instance. Enter uses it to show the loading notice only on the first entry.
        /// </summary>
        protected static int EnteredTimes = 0;

        protected State mState = State.Entered;
        protected AssetBundleLoadingListener mLoadingListener;
        /// <summary>
        /// Null until PrepareScene runs, which is why Unload checks it before unloading.
        /// </summary>
        protected SceneLoader mSceneLoader;
        protected Progress mLoadingProgress;
        /// <summary>
        /// Created in Enter and used by the final phases, by Unload and by RefreshCameraBlur.
        /// GetCamp returns null before the first Enter.
        /// </summary>
        protected Camp mCamp;

        /// <summary>
        /// Shows the loading panel, creates the per-entry objects and issues the bundle requests.
        /// It sets LoadingData only as its last step, so Update does nothing until all of this is
        /// in place.
        /// </summary>
        public override void Enter()
        {
            EnteredTimes++;

            GUIEntityLoading loading = GUISystem.Instance.AddEntity<GUIEntityLoading>();
            // The counter is incremented first, so the first entry sees 1 and shows the notice.
            // Every later entry sees 2 or more and skips it.
            if (EnteredTimes <= 1)
            {
                loading.ShowNotice(true);
            }

            mCamp = new Camp();

            mLoadingListener = new AssetBundleLoadingListener();
            // One weight for each of the three NextStep calls, made in order in UpdateLoadingData,
            // UpdatePreparingScene and UpdateLoadingScene. The weights add up to 1.0 (0.3 + 0.5 +
            // 0.2).
            mLoadingProgress = new Progress(new float[] { 0.3f, 0.5f, 0.2f });

            // The bundle requests made by PrepareData fall between BeginSources and EndSources.
            // UpdateLoadingData then polls IsCompleted on this same listener.
            mLoadingListener.BeginSources();
            PrepareData();
            mLoadingListener.EndSources();

            mState = State.LoadingData;
        }

        /// <summary>
        /// The handlers are detached before any panel is removed, so the RemoveEntity calls below
        /// do not each trigger RefreshCameraBlur on a camp that Unload is about to destroy. They
        /// were added only in UpdateWaitingPlayerLoaded, but these lines also run when the stage is
        /// left earlier.
        /// </summary>
        public override void Leave()
        {
            GUISystem.Instance.EntityAdded -= HandleGUIEntityAdded;
            GUISystem.Instance.EntityRemoved -= HandleGUIEntityRemoved;

            // The list includes every panel this class adds: the loading and creation panels, the
            // hall panels from UpdateWaitingPlayerLoaded, and the optional QZone, sign and notice
            // panels. It also includes panels this class never adds itself. A new hall panel that
            // should close with the stage has to be added here.
            GUISystem.Instance.RemoveEntity<GUIEntityLoading>();
            GUISystem.Instance.RemoveEntity<GUIEntitySystemMessage>();
            GUISystem.Instance.RemoveEntity<GUIEntityHall>();
            GUISystem.Instance.RemoveEntity<GUIEntityCreatePlayer>();
            GUISystem.Instance.RemoveEntity<GUIEntityBattleBar>();
            GUISystem.Instance.RemoveEntity<GUIEntitySystemBar>();
            GUISystem.Instance.RemoveEntity<GUIEntityProfile>();
            GUISystem.Instance.RemoveEntity<GUIEntityCustomizableWeapon>();
            GUISystem.Instance.RemoveEntity<GUIEntityCustomizableVehicle>();
            GUISystem.Instance.RemoveEntity<GUIEntityCustomizableMelee>();
            GUISystem.Instance.RemoveEntity<GUIEntityCharacter>();
            GUISystem.Instance.RemoveEntity<GUIEntityTalent>();
            GUISystem.Instance.RemoveEntity<GUIEntityBadge>();
            GUISystem.Instance.RemoveEntity<GUIEntityBadgeSelect>();
            GUISystem.Instance.RemoveEntity<GUIEntityBadgeLevelUpgrade>();
            GUISystem.Instance.RemoveEntity<GUIEntityBadgeLevelUpgradeResult>();
            GUISystem.Instance.RemoveEntity<GUIEntityBadgeRankUpgrade>();
            GUISystem.Instance.RemoveEntity<GUIEntityBadgeRankUpgradeResult>();
            GUISystem.Instance.RemoveEntity<GUIEntityBadgeReforge>();
            GUISystem.Instance.RemoveEntity<GUIEntityBadgeSalvage>();
            GUISystem.Instance.RemoveEntity<GUIEntityChest>();
            GUISystem.Instance.RemoveEntity<GUIEntityChestOpen2>();                                                          
            GUISystem.Instance.RemoveEntity<GUIEntityDepot>();            
            GUISystem.Instance.RemoveEntity<GUIEntityCharacterChip>();
            GUISystem.Instance.RemoveEntity<GUIEntityBadgeChip>();
            GUISystem.Instance.RemoveEntity<GUIEntityMaterial>();
            GUISystem.Instance.RemoveEntity<GUIEntityStore>();
            GUISystem.Instance.RemoveEntity<GUIEntityRecharge>();
            GUISystem.Instance.RemoveEntity<GUIEntityCurrencyExchange>();
            GUISystem.Instance.RemoveEntity<GUIEntitySetting>();
            GUISystem.Instance.RemoveEntity<GUIEntityBattleQueue>();
            GUISystem.Instance.RemoveEntity<GUIEntityLoginQueue>();
            GUISystem.Instance.RemoveEntity<GUIEntityRewardNotify>();
            GUISystem.Instance.RemoveEntity<GUIEntityFloatBar>();
            GUISystem.Instance.RemoveEntity<GUIEntityQQBlueVip>();
            GUISystem.Instance.RemoveEntity<GUIEntityQQYellowVip>();
            GUISystem.Instance.RemoveEntity<GUIEntityQQGame>();
            GUISystem.Instance.RemoveEntity<GUIEntityNotificationBox>();
            GUISystem.Instance.RemoveEntity<GUIEntityParty>();
            GUISystem.Instance.RemoveEntity<GUIEntitySocialBar>();          
            GUISystem.Instance.RemoveEntity<GUIEntitySocialSwitch>();
            GUISystem.Instance.RemoveEntity<GUIEntityPlayerStats>();
            GUISystem.Instance.RemoveEntity<GUIEntityLeaderboard>();
            GUISystem.Instance.RemoveEntity<GUIEntityChestPreview>();
            GUISystem.Instance.RemoveEntity<GUIEntityReforge>();
            GUISystem.Instance.RemoveEntity<GUIEntityFirstRecharge>();
            GUISystem.Instance.RemoveEntity<GUIEntityChat>();
            GUISystem.Instance.RemoveEntity<GUIEntityQuest>();
            GUISystem.Instance.RemoveEntity<GUIEntitySign>();
            GUISystem.Instance.RemoveEntity<GUIEntityAntiAddiction>();
            GUISystem.Instance.RemoveEntity<GUIEntityMail>();
            GUISystem.Instance.RemoveEntity<GUIEntityGiftPack>();
            GUISystem.Instance.RemoveEntity<GUIEntityChestPurchase>();
            GUISystem.Instance.RemoveEntity<GUIEntityEvent>();
            GUISystem.Instance.RemoveEntity<GUIEntityQZoneNotify>();
            GUISystem.Instance.RemoveEntity<GUIEntityWeaponRent>();
            GUISystem.Instance.RemoveEntity<GUIEntityNotice>();
            GUISystem.Instance.RemoveEntity<GUIEntityLadder>();
            GUISystem.Instance.RemoveEntity<GUIEntityPlayerInfo>();

            // Runs after the panels are removed and before Unload, so camp and scene teardown come
            // last.
            MessageboxManager.Instance.HideAll();

            // Unload runs last because it destroys mCamp, which RefreshCameraBlur reads; by this
            // point the blur handlers are already detached.
            Unload();
        }

        /// <summary>
        /// Dispatches to one handler per phase. Each handler polls its condition every frame and
        /// does nothing until it holds, so a phase can last any number of frames. Only
        /// UpdateProcessing uses deltaTime.
        /// </summary>
        public override void Update(float deltaTime)
        {
            if (mState == State.LoadingData)
            {
                UpdateLoadingData();
            }
            else if (mState == State.PreparingScene)
            {
                UpdatePreparingScene();
            }
            else if (mState == State.LoadingScene)
            {
                UpdateLoadingScene();
            }
            else if (mState == State.WaitingPlayerCreated)
            {
                UpdateWaitingPlayerCreated();
            }
            else if (mState == State.WaitingPlayerLoaded)
            {
                UpdateWaitingPlayerLoaded();
            }
            else if (mState == State.Processing)
            {
                UpdateProcessing(deltaTime);
            }
        }

        public State GetState()
        {
            return mState;
        }

        public Camp GetCamp()
        {
            return mCamp;
        }

        /// <summary>
        /// Once the listener reports completion, this parses the tables, clears the listener's
        /// sources, advances progress and starts scene preparation, all in the same frame. LoadData
        /// reads the bundles through AssetBundleManager.Retrieve, so it must not run before
        /// IsCompleted is true.
        /// </summary>
        protected void UpdateLoadingData()
        {
            if (mLoadingListener.IsCompleted())
            {
                LoadData();
                mLoadingListener.ClearSources();
                mLoadingProgress.NextStep();

                PrepareScene();

                mState = State.PreparingScene;
            }
        }

        /// <summary>
        /// mSceneLoader is never null here, because PrepareScene creates it in the same call that
        /// sets PreparingScene.
        /// </summary>
        protected void UpdatePreparingScene()
        {
            if (mSceneLoader.IsPrepared())
            {
                mLoadingProgress.NextStep();

                LoadScene();

                mState = State.LoadingScene;
            }
        }

        /// <summary>
        /// A loaded scene does not remove the loading panel. The panel stays up until the player
        /// state is known, and is removed either on the creation path or in
        /// UpdateWaitingPlayerLoaded.
        /// </summary>
        protected void UpdateLoadingScene()
        {
            if (mSceneLoader.IsLoaded())
            {
                mLoadingProgress.NextStep();

                mState = State.WaitingPlayerCreated;
            }
        }

        /// <summary>
        /// Leaves this state once the player has reached at least PS_UNCREATED, that is, once the
        /// server has said whether the player exists. This relies on the order of the PlayerState
        /// values.
        /// </summary>
        protected void UpdateWaitingPlayerCreated()
        {
            if (LocalPlayer.Instance.GetState() >= PlayerState.PS_UNCREATED)
            {
                // An uncreated player swaps the loading panel for the character creation panel,
                // and the stage waits in WaitingPlayerLoaded until creation and loading finish.
                if (LocalPlayer.Instance.GetState() == PlayerState.PS_UNCREATED)
                {
                    GUISystem.Instance.RemoveEntity<GUIEntityLoading>();
                    GUISystem.Instance.AddEntity<GUIEntityCreatePlayer>();
                }

                // Both outcomes lead to WaitingPlayerLoaded. A player whose state is already past
                // PS_UNCREATED keeps the loading panel until it reaches PS_LOADED.
                mState = State.WaitingPlayerLoaded;
            }
        }

        /// <summary>
        /// Finishes the entry once the player reaches PS_LOADED or a later state. It removes the
        /// loading panel, sets up the camp, opens the hall panels and only then starts listening
        /// for GUI changes.
        /// </summary>
        protected void UpdateWaitingPlayerLoaded()
        {
            if (LocalPlayer.Instance.GetState() >= PlayerState.PS_LOADED)
            {
                GUISystem.Instance.RemoveEntity<GUIEntityLoading>();                                                                 

                // Setup runs before the panels are added and before Processing begins, and
                // Processing calls mCamp.Update every frame.
                mCamp.Setup();

                GUISystem.Instance.AddEntity<GUIEntitySystemMessage>();
                GUISystem.Instance.AddEntity<GUIEntityHall>();
                GUISystem.Instance.AddEntity<GUIEntitySystemBar>();
                GUISystem.Instance.AddEntity<GUIEntityBattleBar>();
                GUISystem.Instance.AddEntity<GUIEntityFloatBar>();
                GUISystem.Instance.AddEntity<GUIEntitySocialBar>();
                GUISystem.Instance.AddEntity<GUIEntityParty>();
                GUISystem.Instance.AddEntity<GUIEntityNotificationBox>();
                GUISystem.Instance.AddEntity<GUIEntityChat>();

                // The QZone notice is added only when the publisher check passes and the QZone
                // channel flag is set; both values come from Defines.
                if (Utility.IsQQGamePublisher(Defines.PUBLISHER) && Defines.CHANNEL_QQ_QZONE)
                {
                    GUISystem.Instance.AddEntity<GUIEntityQZoneNotify>();
                }

                // The sign panel opens by itself only when the sign reward is currently
                // receivable.
                if (LocalPlayer.Instance.GetSignStatus() == RewardStatus.RTS_RECEIVABLE)
                {
                    GUISystem.Instance.AddEntity<GUIEntitySign>();
                }

                // Subscribed after the initial panels are added, so those additions do not call
                // RefreshCameraBlur. From here on, every add or remove recomputes the blur; Leave
                // removes these handlers.
                GUISystem.Instance.EntityAdded += HandleGUIEntityAdded;
                GUISystem.Instance.EntityRemoved += HandleGUIEntityRemoved;

                // Started here and updated every frame in UpdateProcessing, so the system runs
                // only once the hall is ready.
                AntiAddictionSystem.Instance.Startup();

                // The popped flag is kept on LocalPlayer, not on this stage, so a later entry into
                // the hall does not show the notice again while the flag stays set.
                if (!LocalPlayer.Instance.IsNoticePopped())
                {
                    GUISystem.Instance.AddEntity<GUIEntityNotice>();                                            
                    LocalPlayer.Instance.SetNoticePopped(true);
                }

                mState = State.Processing;
            }
        }

        /// <summary>
        /// Runs every frame in the final phase. It ticks the camp and the anti-addiction system,
        /// then checks for the Escape key.
        /// </summary>
        protected void UpdateProcessing(float deltaTime)
        {
            mCamp.Update(deltaTime);
            AntiAddictionSystem.Instance.Update();
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                // The prompt text is looked up by id 10110 through TextDataManager. The box is
                // shown with Buttons.None, and its result arrives later through the HandleResult
                // callback.
                var msg = MessageboxManager.Instance.Show(TextDataManager.Instance.GetData(10110, true), Messagebox.Buttons.None);
                msg.HandleResult += (res, data) =>
                {
                    // The callback may run after the stage has changed, so it acts only if the
                    // current stage is still a StageHall. On OK it disconnects from the world
                    // server before switching to StageLogin.
                    if (res == Messagebox.Result.OK && StageManager.Instance.GetCurrentStage() is StageHall)
                    {                        
                        ServerProxyManager.Instance.DisconnectWithWorldServer();                                                                                         
                        StageManager.Instance.SetCurrentStage<StageLogin>();
                    }
                };
            }
        }

        /// <summary>
        /// Requests the bundles that LoadData will read, from inside the listener bracket in Enter.
        /// Every data manager that is not yet loaded requests the same Database bundle. With
        /// several tables missing, Load is called with that name several times; with none missing,
        /// the Database bundle is not requested at all. These checks must mirror those in LoadData,
        /// because a table read there without a matching check here may find that the Database
        /// bundle was never requested.
        /// </summary>
        protected void PrepareData()
        {
            if (!BlockedTextDataManager.Instance.IsLoaded())
            {
                AssetBundleManager.Instance.Load(AssetBundleNames.Database);
            }

            if (!UnitDataManager.Instance.IsLoaded())
            {
                AssetBundleManager.Instance.Load(AssetBundleNames.Database);
            }

            if (!MapDataManager.Instance.IsLoaded())
            {
                AssetBundleManager.Instance.Load(AssetBundleNames.Database);
            }

            if (!LootNodeDataManager.Instance.IsLoaded())
            {
                AssetBundleManager.Instance.Load(AssetBundleNames.Database);
            }

            if (!MeleeDataManager.Instance.IsLoaded())
            {
                AssetBundleManager.Instance.Load(AssetBundleNames.Database);
            }

            if (!GunDataManager.Instance.IsLoaded())
            {
                AssetBundleManager.Instance.Load(AssetBundleNames.Database);
            }

            if (!GunModifyDataManager.Instance.IsLoaded())
            {
                AssetBundleManager.Instance.Load(AssetBundleNames.Database);
            }

            if (!EquipmentDataManager.Instance.IsLoaded())
            {
                AssetBundleManager.Instance.Load(AssetBundleNames.Database);
            }

            if (!ThrowableDataManager.Instance.IsLoaded())
            {
                AssetBundleManager.Instance.Load(AssetBundleNames.Database);
            }

            if (!ConsumableDataManager.Instance.IsLoaded())
            {
                AssetBundleManager.Instance.Load(AssetBundleNames.Database);
            }

            if (!AttachmentDataManager.Instance.IsLoaded())
            {
                AssetBundleManager.Instance.Load(AssetBundleNames.Database);
            }

            if (!AmmunitionDataManager.Instance.IsLoaded())
            {
                AssetBundleManager.Instance.Load(AssetBundleNames.Database);
            }

            if (!VehicleDataManager.Instance.IsLoaded())
            {
                AssetBundleManager.Instance.Load(AssetBundleNames.Database);
            }

            if (!CreatureDataManager.Instance.IsLoaded())
            {
                AssetBundleManager.Instance.Load(AssetBundleNames.Database);
            }

            // The level, ladder and battle-rating managers each keep a separate score table with
            // its own loaded flag, so each manager needs two checks, both here and in LoadData.
            if (!LevelDataManager.Instance.IsScoreDataLoaded())
            {
                AssetBundleManager.Instance.Load(AssetBundleNames.Database);
            }

            if (!LevelDataManager.Instance.IsLoaded())
            {
                AssetBundleManager.Instance.Load(AssetBundleNames.Database);
            }

            if (!LadderDataManager.Instance.IsScoreDataLoaded())
            {
                AssetBundleManager.Instance.Load(AssetBundleNames.Database);
            }

            if (!LadderDataManager.Instance.IsLoaded())
            {
                AssetBundleManager.Instance.Load(AssetBundleNames.Database);
            }

            if (!LadderGroupDataManager.Instance.IsLoaded())
            {
                AssetBundleManager.Instance.Load(AssetBundleNames.Database);
            }

            if (!BattleRatingDataManager.Instance.IsScoreDataLoaded())
            {
                AssetBundleManager.Instance.Load(AssetBundleNames.Database);
            }

            if (!BattleRatingDataManager.Instance.IsLoaded())
            {
                AssetBundleManager.Instance.Load(AssetBundleNames.Database);
            }

            if (!CharacterSkinDataManager.Instance.IsLoaded())
            {
                AssetBundleManager.Instance.Load(AssetBundleNames.Database);
            }

            if (!ChipDataManager.Instance.IsLoaded())
            {
                AssetBundleManager.Instance.Load(AssetBundleNames.Database);
            }

            if (!BadgeRankUpgradeDataManager.Instance.IsLoaded())
            {
                AssetBundleManager.Instance.Load(AssetBundleNames.Database);
            }

            if (!BadgeLevelUpgradeDataManager.Instance.IsLoaded())
            {
                AssetBundleManager.Instance.Load(AssetBundleNames.Database);
            }

            if (!BadgeDataManager.Instance.IsLoaded())
            {
                AssetBundleManager.Instance.Load(AssetBundleNames.Database);
            }

            if (!BadgeStatDataManager.Instance.IsLoaded())
            {
                AssetBundleManager.Instance.Load(AssetBundleNames.Database);
            }

            if (!BadgeAbilityDataManager.Instance.IsLoaded())
            {
                AssetBundleManager.Instance.Load(AssetBundleNames.Database);
            }

            if (!BadgeSetDataManager.Instance.IsLoaded())
            {
                AssetBundleManager.Instance.Load(AssetBundleNames.Database);
            }

            if (!SkinDataManager.Instance.IsLoaded())
            {
                AssetBundleManager.Instance.Load(AssetBundleNames.Database);
            }

            if (!SkinSetDataManager.Instance.IsLoaded())
            {
                AssetBundleManager.Instance.Load(AssetBundleNames.Database);
            }

            if (!ChestDataManager.Instance.IsLoaded())
            {
                AssetBundleManager.Instance.Load(AssetBundleNames.Database);
            }

            if (!AttributeRandomDataManager.Instance.IsLoaded())
            {
                AssetBundleManager.Instance.Load(AssetBundleNames.Database);
            }
                                                             
            if (!QuestDataManager.Instance.IsLoaded())
            {
                AssetBundleManager.Instance.Load(AssetBundleNames.Database);
            }

            if (!SignDataManager.Instance.IsLoaded())
            {
                AssetBundleManager.Instance.Load(AssetBundleNames.Database);
            }

            if (!GiftPackDataManager.Instance.IsLoaded())
            {
                AssetBundleManager.Instance.Load(AssetBundleNames.Database);
            }

            if (!EventDataManager.Instance.IsLoaded())
            {
                AssetBundleManager.Instance.Load(AssetBundleNames.Database);
            }

            if (!LoginBonusDataManager.Instance.IsLoaded())
            {
                AssetBundleManager.Instance.Load(AssetBundleNames.Database);
            }

            if (!OnlineBonusDataManager.Instance.IsLoaded())
            {
                AssetBundleManager.Instance.Load(AssetBundleNames.Database);
            }

            if (!RechargeDailyBonusDataManager.Instance.IsLoaded())
            {
                AssetBundleManager.Instance.Load(AssetBundleNames.Database);
            }

            if (!RechargeAccumulateBonusDataManager.Instance.IsLoaded())
            {
                AssetBundleManager.Instance.Load(AssetBundleNames.Database);
            }

            if (!RechargeLeaderboardBonusDataManager.Instance.IsLoaded())
            {
                AssetBundleManager.Instance.Load(AssetBundleNames.Database);
            }

            if (!RaffleDataManager.Instance.IsLoaded())
            {
                AssetBundleManager.Instance.Load(AssetBundleNames.Database);
            }

            if (!AbilityDataManager.Instance.IsLoaded())
            {
                AssetBundleManager.Instance.Load(AssetBundleNames.Database);
            }

            if (!TalentDataManager.Instance.IsLoaded())
            {
                AssetBundleManager.Instance.Load(AssetBundleNames.Database);
            }

            // Chest and Vehicle are requested on every entry, whatever state the tables are in.
            AssetBundleManager.Instance.Load(AssetBundleNames.Chest);
            AssetBundleManager.Instance.Load(AssetBundleNames.Vehicle);
        }

        /// <summary>
        /// Runs once the listener reports completion. For each manager that is still not loaded, it
        /// retrieves the Database bundle, reads the named TextAsset and passes that asset's text to
        /// the manager's Load. Managers already loaded on an earlier entry are skipped, so each
        /// table is parsed only while its IsLoaded flag is false.
        /// </summary>
        protected void LoadData()
        {
            if (!BlockedTextDataManager.Instance.IsLoaded())
            {
                BlockedTextDataManager.Instance.Load(AssetBundleManager.Instance.Retrieve(AssetBundleNames.Database).GetAsset<TextAsset>("BlockedTextData").text);
            }

            if (!UnitDataManager.Instance.IsLoaded())
            {
                UnitDataManager.Instance.Load(AssetBundleManager.Instance.Retrieve(AssetBundleNames.Database).GetAsset<TextAsset>("UnitData").text);
            }

            if (!MapDataManager.Instance.IsLoaded())
            {
                MapDataManager.Instance.Load(AssetBundleManager.Instance.Retrieve(AssetBundleNames.Database).GetAsset<TextAsset>("MapData").text);
            }

            if (!LootNodeDataManager.Instance.IsLoaded())
            {
                LootNodeDataManager.Instance.Load(AssetBundleManager.Instance.Retrieve(AssetBundleNames.Database).GetAsset<TextAsset>("LootNodeData").text);
            }

            if (!MeleeDataManager.Instance.IsLoaded())
            {
                MeleeDataManager.Instance.Load(AssetBundleManager.Instance.Retrieve(AssetBundleNames.Database).GetAsset<TextAsset>("MeleeData").text);
            }

            if (!GunDataManager.Instance.IsLoaded())
            {
                GunDataManager.Instance.Load(AssetBundleManager.Instance.Retrieve(AssetBundleNames.Database).GetAsset<TextAsset>("GunData").text);
            }

            if (!GunModifyDataManager.Instance.IsLoaded())
            {
                GunModifyDataManager.Instance.Load(AssetBundleManager.Instance.Retrieve(AssetBundleNames.Database).GetAsset<TextAsset>("GunModifyData").text);
            }

            if (!EquipmentDataManager.Instance.IsLoaded())
            {
                EquipmentDataManager.Instance.Load(AssetBundleManager.Instance.Retrieve(AssetBundleNames.Database).GetAsset<TextAsset>("EquipmentData").text);
            }

            if (!ThrowableDataManager.Instance.IsLoaded())
            {
                ThrowableDataManager.Instance.Load(AssetBundleManager.Instance.Retrieve(AssetBundleNames.Database).GetAsset<TextAsset>("ThrowableData").text);
            }

            if (!ConsumableDataManager.Instance.IsLoaded())
            {
                ConsumableDataManager.Instance.Load(AssetBundleManager.Instance.Retrieve(AssetBundleNames.Database).GetAsset<TextAsset>("ConsumableData").text);
            }

            if (!AttachmentDataManager.Instance.IsLoaded())
            {
                AttachmentDataManager.Instance.Load(AssetBundleManager.Instance.Retrieve(AssetBundleNames.Database).GetAsset<TextAsset>("AttachmentData").text);
            }

            if (!AmmunitionDataManager.Instance.IsLoaded())
            {
                AmmunitionDataManager.Instance.Load(AssetBundleManager.Instance.Retrieve(AssetBundleNames.Database).GetAsset<TextAsset>("AmmunitionData").text);
            }

            if (!VehicleDataManager.Instance.IsLoaded())
            {
                VehicleDataManager.Instance.Load(AssetBundleManager.Instance.Retrieve(AssetBundleNames.Database).GetAsset<TextAsset>("VehicleData").text);
            }
                    
            if (!CreatureDataManager.Instance.IsLoaded())
            {
                CreatureDataManager.Instance.Load(AssetBundleManager.Instance.Retrieve(AssetBundleNames.Database).GetAsset<TextAsset>("CreatureData").text);
            }

            // The score tables go through LoadScoreData instead of Load: ExperienceScoreData feeds
            // LevelDataManager, and the ladder and battle-rating managers below follow the same
            // pattern with their own score assets.
            if (!LevelDataManager.Instance.IsScoreDataLoaded())
            {
                LevelDataManager.Instance.LoadScoreData(AssetBundleManager.Instance.Retrieve(AssetBundleNames.Database).GetAsset<TextAsset>("ExperienceScoreData").text);
            }

            if (!LevelDataManager.Instance.IsLoaded())
            {
                LevelDataManager.Instance.Load(AssetBundleManager.Instance.Retrieve(AssetBundleNames.Database).GetAsset<TextAsset>("LevelData").text);
            }

            if (!LadderDataManager.Instance.IsScoreDataLoaded())
            {
                LadderDataManager.Instance.LoadScoreData(AssetBundleManager.Instance.Retrieve(AssetBundleNames.Database).GetAsset<TextAsset>("LadderScoreData").text);
            }

            if (!LadderDataManager.Instance.IsLoaded())
            {
                LadderDataManager.Instance.Load(AssetBundleManager.Instance.Retrieve(AssetBundleNames.Database).GetAsset<TextAsset>("LadderData").text);
            }

            if (!LadderGroupDataManager.Instance.IsLoaded())
            {
                LadderGroupDataManager.Instance.Load(AssetBundleManager.Instance.Retrieve(AssetBundleNames.Database).GetAsset<TextAsset>("LadderGroupData").text);
            }

            if (!BattleRatingDataManager.Instance.IsScoreDataLoaded())
            {
                BattleRatingDataManager.Instance.LoadScoreData(AssetBundleManager.Instance.Retrieve(AssetBundleNames.Database).GetAsset<TextAsset>("BattleRatingScoreData").text);
            }

            if (!BattleRatingDataManager.Instance.IsLoaded())
            {
                BattleRatingDataManager.Instance.Load(AssetBundleManager.Instance.Retrieve(AssetBundleNames.Database).GetAsset<TextAsset>("BattleRatingData").text);
            }

            if (!CharacterSkinDataManager.Instance.IsLoaded())
            {
                CharacterSkinDataManager.Instance.Load(AssetBundleManager.Instance.Retrieve(AssetBundleNames.Database).GetAsset<TextAsset>("CharacterSkinData").text);
            }

            if (!ChipDataManager.Instance.IsLoaded())
            {
                ChipDataManager.Instance.Load(AssetBundleManager.Instance.Retrieve(AssetBundleNames.Database).GetAsset<TextAsset>("ChipData").text);
            }

            if (!BadgeRankUpgradeDataManager.Instance.IsLoaded())
            {
                BadgeRankUpgradeDataManager.Instance.Load(AssetBundleManager.Instance.Retrieve(AssetBundleNames.Database).GetAsset<TextAsset>("BadgeRankUpgradeData").text);
            }

            if (!BadgeLevelUpgradeDataManager.Instance.IsLoaded())
            {
                BadgeLevelUpgradeDataManager.Instance.Load(AssetBundleManager.Instance.Retrieve(AssetBundleNames.Database).GetAsset<TextAsset>("BadgeLevelUpgradeData").text);
            }

            if (!BadgeDataManager.Instance.IsLoaded())
            {
                BadgeDataManager.Instance.Load(AssetBundleManager.Instance.Retrieve(AssetBundleNames.Database).GetAsset<TextAsset>("BadgeData").text);
            }

            if (!BadgeStatDataManager.Instance.IsLoaded())
            {
                BadgeStatDataManager.Instance.Load(AssetBundleManager.Instance.Retrieve(AssetBundleNames.Database).GetAsset<TextAsset>("BadgeStatData").text);
            }

            if (!BadgeAbilityDataManager.Instance.IsLoaded())
            {
                BadgeAbilityDataManager.Instance.Load(AssetBundleManager.Instance.Retrieve(AssetBundleNames.Database).GetAsset<TextAsset>("BadgeAbilityData").text);
            }

            if (!BadgeSetDataManager.Instance.IsLoaded())
            {
                BadgeSetDataManager.Instance.Load(AssetBundleManager.Instance.Retrieve(AssetBundleNames.Database).GetAsset<TextAsset>("BadgeSetData").text);
            }

            if (!SkinDataManager.Instance.IsLoaded())
            {
                SkinDataManager.Instance.Load(AssetBundleManager.Instance.Retrieve(AssetBundleNames.Database).GetAsset<TextAsset>("SkinData").text);
            }

            if (!SkinSetDataManager.Instance.IsLoaded())
            {
                SkinSetDataManager.Instance.Load(AssetBundleManager.Instance.Retrieve(AssetBundleNames.Database).GetAsset<TextAsset>("SkinSetData").text);
            }

            if (!ChestDataManager.Instance.IsLoaded())
            {
                ChestDataManager.Instance.Load(AssetBundleManager.Instance.Retrieve(AssetBundleNames.Database).GetAsset<TextAsset>("ChestData").text);
            }

            if (!AttributeRandomDataManager.Instance.IsLoaded())
            {
                AttributeRandomDataManager.Instance.Load(AssetBundleManager.Instance.Retrieve(AssetBundleNames.Database).GetAsset<TextAsset>("AttributeRandomData").text);
            }

            if (!QuestDataManager.Instance.IsLoaded())
            {
                QuestDataManager.Instance.Load(AssetBundleManager.Instance.Retrieve(AssetBundleNames.Database).GetAsset<TextAsset>("QuestData").text);
            }

            if (!SignDataManager.Instance.IsLoaded())
            {
                SignDataManager.Instance.Load(AssetBundleManager.Instance.Retrieve(AssetBundleNames.Database).GetAsset<TextAsset>("SignData").text);
            }
            
            if (!GiftPackDataManager.Instance.IsLoaded())
            {
                GiftPackDataManager.Instance.Load(AssetBundleManager.Instance.Retrieve(AssetBundleNames.Database).GetAsset<TextAsset>("GiftPackData").text);
            }

            if (!EventDataManager.Instance.IsLoaded())
            {
                EventDataManager.Instance.Load(AssetBundleManager.Instance.Retrieve(AssetBundleNames.Database).GetAsset<TextAsset>("EventData").text);
            }

            if (!LoginBonusDataManager.Instance.IsLoaded())
            {
                LoginBonusDataManager.Instance.Load(AssetBundleManager.Instance.Retrieve(AssetBundleNames.Database).GetAsset<TextAsset>("LoginBonusData").text);
            }

            if (!OnlineBonusDataManager.Instance.IsLoaded())
            {
                OnlineBonusDataManager.Instance.Load(AssetBundleManager.Instance.Retrieve(AssetBundleNames.Database).GetAsset<TextAsset>("OnlineBonusData").text);
            }

            if (!RechargeDailyBonusDataManager.Instance.IsLoaded())
            {
                RechargeDailyBonusDataManager.Instance.Load(AssetBundleManager.Instance.Retrieve(AssetBundleNames.Database).GetAsset<TextAsset>("RechargeDailyBonusData").text);
            }

            if (!RechargeAccumulateBonusDataManager.Instance.IsLoaded())
            {
                RechargeAccumulateBonusDataManager.Instance.Load(AssetBundleManager.Instance.Retrieve(AssetBundleNames.Database).GetAsset<TextAsset>("RechargeAccumulateBonusData").text);

            }

            if (!RechargeLeaderboardBonusDataManager.Instance.IsLoaded())
            {
                RechargeLeaderboardBonusDataManager.Instance.Load(AssetBundleManager.Instance.Retrieve(AssetBundleNames.Database).GetAsset<TextAsset>("RechargeLeaderboardBonusData").text);

            }

            if (!RaffleDataManager.Instance.IsLoaded())
            {
                RaffleDataManager.Instance.Load(AssetBundleManager.Instance.Retrieve(AssetBundleNames.Database).GetAsset<TextAsset>("RaffleData").text);

            }

            if (!AbilityDataManager.Instance.IsLoaded())
            {
                AbilityDataManager.Instance.Load(AssetBundleManager.Instance.Retrieve(AssetBundleNames.Database).GetAsset<TextAsset>("AbilityData").text);
            }

            if (!TalentDataManager.Instance.IsLoaded())
            {
                TalentDataManager.Instance.Load(AssetBundleManager.Instance.Retrieve(AssetBundleNames.Database).GetAsset<TextAsset>("TalentData").text);
            }
        }

        /// <summary>
        /// SceneLoader.LoadScene returns a loader for the hall scene bundle, and Prepare is called
        /// on it now. Load is deferred to LoadScene, which runs once UpdatePreparingScene sees
        /// IsPrepared.
        /// </summary>
        protected void PrepareScene()
        {            
            mSceneLoader = SceneLoader.LoadScene(AssetBundleNames.SceneHall);
            mSceneLoader.Prepare();
        }

        protected void LoadScene()
        {
            mSceneLoader.Load();
        }

        /// <summary>
        /// mCamp exists once Enter has run, but mSceneLoader exists only after PrepareScene. A
        /// stage left during LoadingData therefore skips the scene unload.
        /// </summary>
        protected void Unload()
        {
            mCamp.Destroy();

            if (mSceneLoader != null)
            {
                mSceneLoader.Unload();
            }

            // Runs after the camp and scene are released.
            AssetBundleManager.Instance.UnloadUntouchedAssetBundles(true);
        }

        /// <summary>
        /// The entity argument is ignored; the blur is recomputed from the whole GUI state.
        /// </summary>
        protected void HandleGUIEntityAdded(GUIEntity entity)
        {           
            RefreshCameraBlur();
        }

        protected void HandleGUIEntityRemoved(GUIEntity entity)
        {
            RefreshCameraBlur();
        }

        /// <summary>
        /// Blur is enabled while any modal entity is present and disabled otherwise, so removing
        /// the last modal panel turns it off.
        /// </summary>
        protected void RefreshCameraBlur()
        {
            mCamp.GetCameraController().SetBlurEnabled(GUISystem.Instance.HasModalEntity());
        }
    }
}
