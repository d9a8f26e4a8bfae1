/*
 * Drives the login loading screen as a per-frame state machine. Enter shows the loading UI and
 * queues the keep-alive sound, GUI, effect and icon bundles on a loading listener. Update then
 * polls one phase at a time: resources, then text and server data, then scene preparation, then
 * scene load. Each phase finishes by advancing the weighted progress and starting the next. Once
 * the scene is loaded, the loading UI gives way to a publisher-specific login UI, and the
 * Processing state watches Escape to offer quitting. Leave removes the UI, hides message boxes,
 * unloads the scene and releases untouched bundles.
 */
namespace CS {
public class StageLogin : Stage {
    /// <summary>
    /// Static, so it counts Enter calls across every instance; the QQ and united login UIs only
    /// start their login flow automatically while this is at most 1.
    /// </summary>
    static protected int EnteredTimes = 0;
    public enum State {
        Entered,
        PreparingResource,
        LoadingData,
        PreparingScene,
        LoadingScene,
        Processing
    }
    protected State mState;
    protected AssetBundleLoadingListener mLoadingListener;
    protected SceneLoader mSceneLoader;
    /// <summary>
    /// Four step weights, matching the four NextStep calls, one as each phase completes.
    /// </summary>
    protected Progress mLoadingProgress;
    
    public StageLogin() {
    }

    public override void Enter() {
        EnteredTimes++;
        GUISystem.Instance.AddEntity<GUIEntityLoading>();
        // Set up loading listener
        mLoadingListener = new AssetBundleLoadingListener();
        // Set up progress
        mLoadingProgress = new Progress(
            new float[] { 0.3f, 0.2f, 0.3f, 0.2f }
        );
        // Retrieve loading assets
        mLoadingListener.BeginSources();
        // Loads issued between BeginSources and EndSources form the batch that IsCompleted is
        // later polled on.
        PrepareResource();
        mLoadingListener.EndSources();
        // Set last, so the first Update sees a fully queued batch.
        mState = State.PreparingResource;
    }

    public override void Leave() {
        GUISystem.Instance.RemoveEntity<GUIEntityLoading>();
        GUISystem.Instance.RemoveEntity<GUIEntitySystemMessage>();
        GUISystem.Instance.RemoveEntity<GUIEntityLogin>();
        MessageboxManager.Instance.HideAll();
        Unload();
    }

    /// <summary>
    /// Only one phase handler runs per frame; the Entered state has no handler here.
    /// </summary>
    public override void Update(float deltaTime) {
        if(mState == State.PreparingResource) {
            UpdatePreparingResource();
        }
        else if(mState == State.LoadingData) {
            UpdateLoadingData();
        }
        else if(mState == State.PreparingScene) {
            UpdatePreparingScene();
        }
        else if(mState == State.LoadingScene) {
            UpdateLoadingScene();
        }
        else if(mState == State.Processing) {
            UpdateProcessing();
        }
    }

    protected void UpdatePreparingResource() {
        if(mLoadingListener.IsCompleted()) {
            // The finished batch is cleared before the same listener is reused for the data
            // bundles.
            mLoadingListener.ClearSources();
            mLoadingProgress.NextStep();

            // Start loading
            mLoadingListener.BeginSources();
            PrepareData();
            mLoadingListener.EndSources();
            mState = State.LoadingData;
        }
    }

    protected void UpdateLoadingData() {
        if(mLoadingListener.IsCompleted()) {
            // Runs before ClearSources, and reads the text assets out of the bundles requested by
            // PrepareData.
            LoadData();
            mLoadingListener.ClearSources();
            mLoadingProgress.NextStep();

            // Assigns mSceneLoader, which UpdatePreparingScene dereferences on the next frame, so
            // this must precede the state change.
            PrepareScene();

            mState = State.PreparingScene;
        }
    }

    protected void UpdatePreparingScene() {
        if(mSceneLoader.IsPrepared()) {
            mLoadingProgress.NextStep();
            LoadScene();
            mState = State.LoadingScene;
        }
    }

    protected void UpdateLoadingScene() {
        if(mSceneLoader.IsLoaded()) {
            mLoadingProgress.NextStep();
            // kill loading entity
            GUISystem.Instance.RemoveEntity<GUIEntityLoading>();
            GUISystem.Instance.AddEntity<GUIEntitySystemMessage>();
            // begin login process
            if(Defines.PUBLISHER == Publisher.PUB_YQ_DEBUG) {
                GUISystem.Instance.AddEntity<GUIEntityLoginDefault>();
                GUISystem.Instance.AddEntity<GUIEntityFpsMode>();
            }
            else if(Defines.PUBLISHER == Publisher.PUB_YQ_QQ) {
                GUIEntityLoginQQGame guiEntityLoginQQGame = GUISystem.Instance.AddEntity<GUIEntityLoginQQGame>() as GUIEntityLoginQQGame;
                if(guiEntityLoginQQGame != null) {
                    // On a second or later entry, for example after returning to login, the UI is
                    // only shown and no automatic request is made.
                    if(EnteredTimes <= 1) {
                        // With at least one launch argument the profile is requested; with none
                        // the invalid-argument path runs.
                        if(Environment.Instance.GetNumArguments() > 0) {
                            guiEntityLoginQQGame.RequestQQProfile();
                        }
                        else {
                            guiEntityLoginQQGame.HandleInvalidArguments();
                        }
                    }
                }
            }
            else if(Defines.PUBLISHER == Publisher.PUB_YQ_UNITED) {
                GUIEntityLoginCmd guiEntityLoginCmd = GUISystem.Instance.AddEntity<GUIEntityLoginCmd>() as GUIEntityLoginCmd;
                if(guiEntityLoginCmd != null) {
                    if(EnteredTimes <= 1) {
                        // A non-empty "channel" argument triggers an immediate login; otherwise
                        // the arguments are read first.
                        if(!System.String.IsNullOrEmpty(Environment.Instance.GetArgument("channel")))
                            guiEntityLoginCmd.RequestLogin();
                        else
                            guiEntityLoginCmd.ReadArguments();
                    }
                }
            }

            // change stage state
            mState = State.Processing;
        }
    }

    protected void UpdateProcessing() {
        // Every Escape press opens a new message box, and only an OK result quits.
        if(UnityEngine.Input.GetKeyDown(UnityEngine.KeyCode.Escape)) {
            // show quit application confirm message box
            Messagebox messagebox = MessageboxManager.Instance.Show(TextDataManager.Instance.GetData(10111), Messagebox.Buttons.None);
            messagebox.HandleResult += delegate(Messagebox.Result res, object data) {
                if(res == Messagebox.Result.OK) {
                    UnityEngine.Application.Quit();
                }
            };
        }
    }

    protected void PrepareResource() {
        // Retrieve sound pack
        AssetBundleLoader soundBundleLoader = AssetBundleManager.Instance.Load(AssetBundleNames.Sound, true);
        soundBundleLoader.SetKeepAlive(true);
        // Retrieve GUI pack
        AssetBundleLoader guiBundleLoader = AssetBundleManager.Instance.Load(AssetBundleNames.GUI, true);
        guiBundleLoader.SetKeepAlive(true);
        // Retrieve Effect pack
        AssetBundleLoader effectBundleLoader = AssetBundleManager.Instance.Load(AssetBundleNames.Effect, true);
        effectBundleLoader.SetKeepAlive(true);
        // Retrieve Icon pack
        AssetBundleLoader iconBundleLoader = AssetBundleManager.Instance.Load(AssetBundleNames.Icon, false);
        // The Icon bundle is requested with false where the other three pass true, but all four
        // are kept alive.
        iconBundleLoader.SetKeepAlive(true);
    }

    protected void PrepareData() {
        // The IsLoaded checks here and in LoadData match, so a manager already loaded by an
        // earlier entry is neither re-requested nor reloaded.
        if(!TextDataManager.Instance.IsLoaded()) {
            AssetBundleManager.Instance.Load(AssetBundleNames.Database, true);
        }
        if(!ServerDataManager.Instance.IsLoaded()) {
            AssetBundleManager.Instance.Load(AssetBundleNames.Config, true);
        }
    }

    protected void LoadData() {
        if(!TextDataManager.Instance.IsLoaded()) {
            TextDataManager.Instance.Load(
                AssetBundleManager.Instance.Retrieve(AssetBundleNames.Database).GetAsset<UnityEngine.TextAsset>("TextData").text
                );
        }
        if(!ServerDataManager.Instance.IsLoaded()) {
            ServerDataManager.Instance.Load(
                AssetBundleManager.Instance.Retrieve(AssetBundleNames.Config).GetAsset<UnityEngine.TextAsset>("ServerData").text
                );
        }
    }

    protected void PrepareScene() {
        mSceneLoader = SceneLoader.LoadScene(AssetBundleNames.SceneLogin, true);
        mSceneLoader.Prepare();
    }
    
    protected void LoadScene() {
        mSceneLoader.Load();
    }

    protected void Unload() {
        // mSceneLoader is null if Leave runs before PrepareScene has been reached.
        if(mSceneLoader != null) {
            mSceneLoader.Unload();
        }
        AssetBundleManager.Instance.UnloadUntouchedAssetBundles(true);
    }
}
}
