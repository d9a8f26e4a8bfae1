/*
 * Holds one shared instance that starts, runs and stops the game's subsystems. Setup first creates
 * a persistent object carrying the Test component, then calls Environment.ReadArguments, starts
 * the sound and GUI systems, initialises the battle setting parameters, and finally switches to
 * the login stage. Update, LateUpdate and FixedUpdate pass each frame's delta time to the
 * singletons named in them, in the order written. Shutdown stops the network proxy first, then the
 * stage, GUI and sound systems, and releases asset bundles last.
 */
using System;
using System.Linq;
using UnityEngine;
using OccludedSystem;

using Debug = UnityEngine.Debug;

namespace CS
{
    //============================================================================
    // Application::
    //============================================================================
    public class Application
    {
        /// <summary>
        /// The static initializer builds this object the first time the class is used, and the
        /// constructor is private, so this is the only instance.
        /// </summary>
        private static readonly Application instance = new Application();
        /// <summary>
        /// Set by SetupTest, so GetTest returns null until Setup or SetupTest has run.
        /// </summary>
        protected Test mTest;

        //============================================================================
        // Application::Instance()
        //============================================================================
        public static Application Instance
        {
            get { return instance; }
        }

        //============================================================================
        // Application::Application()
        //============================================================================
        private Application()
        {
        }

        //============================================================================
        // Application::Setup()
        //============================================================================
        public void Setup()
        {
            // Runs before every other step so the Test component exists before any subsystem
            // starts.
            SetupTest();
            // Setup global consts
            SetGlobalConsts();
            // Initialise environment
            Environment.Instance.ReadArguments();
            // Sound system
            SoundSystem.Instance.Initialise();
            // GUI system
            GUISystem.Instance.Initialise();
            GUIEntityBattleSetting.InitParams();
            // Stage
            StageManager.Instance.SetCurrentStage<StageLogin>();
        }

        //============================================================================
        // Application::Shutdown()
        //============================================================================
        public void Shutdown()
        {
            // Disconnect from network
            ServerProxyManager.Instance.Shutdown();
            // Stage
            StageManager.Instance.Shutdown();
            // GUI system
            GUISystem.Instance.Shutdown();
            // Sound system
            SoundSystem.Instance.Shutdown();
            // Asset bundle
            AssetBundleManager.Instance.Shutdown();
        }

        //============================================================================
        // Application::Update()
        //============================================================================
        public void Update(float deltaTime)
        {
            // Network
            ServerProxyManager.Instance.Update(deltaTime);
            // stage
            StageManager.Instance.Update(deltaTime);
            // GUI system
            GUISystem.Instance.Update(deltaTime);
            // Sound system
            SoundSystem.Instance.Update(deltaTime);
            // Asset bundle
            AssetBundleManager.Instance.Update(deltaTime);
        }

        //============================================================================
        // Application::LateUpdate()
        //============================================================================
        public void LateUpdate(float deltaTime)
        {
            // stage
            StageManager.Instance.LateUpdate(deltaTime);
            // GUI system
            GUISystem.Instance.LateUpdate(deltaTime);
        }

        //============================================================================
        // Application::FixedUpdate()
        //============================================================================
        public void FixedUpdate(float deltaTime)
        {
            // stage
            StageManager.Instance.FixedUpdate(deltaTime);
            // In case we use FixedUpdate for control
            GUISystem.Instance.FixedUpdate(deltaTime);
        }

        //============================================================================
        // Application::Quit()
        //============================================================================
        public void Quit()
        {
            // The call is qualified because inside this namespace the bare name Application
            // resolves to this class.
            UnityEngine.Application.Quit();
        }

        //============================================================================
        // Application::SetGlobalConsts()
        //============================================================================
        protected void SetGlobalConsts()
        {
        }

        //============================================================================
        // Application::AdjustResolution()
        //============================================================================
        protected void AdjustResolution()
        {
            // Prefer the largest 16:9 resolution smaller than the current screen;
            // otherwise the largest resolution of any aspect smaller than the current screen;
            // otherwise keep the current screen size.
            Resolution dessiredResolution = new Resolution() { width = 0, height = 0 };
            // The first pass keeps only 16:9 modes that are strictly narrower and strictly shorter
            // than the current screen, and takes the widest of them. On a 1920x1080 screen with
            // modes 1280x720, 1600x900, 1920x1080 and 1280x1024, it picks 1600x900: 1920x1080
            // fails the width test and 1280x1024 is not 16:9.
            foreach (Resolution resolution in Screen.resolutions)
            {
                // Mathf.Approximately allows only a tiny tolerance, so 1280/720 matches 16/9, but
                // 1366/768 (about 1.7786 against 1.7778) does not.
                if (Mathf.Approximately((float)resolution.width / resolution.height, 16.0f / 9.0f) &&
                    resolution.width < Screen.currentResolution.width)
                {
                    if (resolution.height < Screen.currentResolution.height && dessiredResolution.width < resolution.width)
                    {
                        dessiredResolution = resolution;
                    }
                }
            }
            // A width of zero means the first pass found nothing, so the second pass repeats the
            // search over every aspect ratio. If only 1280x1024 and 1920x1080 were listed, it
            // would pick 1280x1024.
            if (dessiredResolution.width == 0)
            {
                foreach (Resolution resolution in Screen.resolutions)
                {
                    if (resolution.width < Screen.currentResolution.width)
                    {
                        if (resolution.height < Screen.currentResolution.height && dessiredResolution.width < resolution.width)
                        {
                            dessiredResolution = resolution;
                        }
                    }
                }
            }
            // Still zero when no mode is smaller than the screen in both dimensions, for example
            // when only the current resolution is listed, so the current size is kept.
            if (dessiredResolution.width == 0)
            {
                dessiredResolution = new Resolution() { width = Screen.currentResolution.width, height = Screen.currentResolution.height };
            }
            // The false argument requests windowed mode at the chosen size.
            Screen.SetResolution(dessiredResolution.width, dessiredResolution.height, false);
        }

        //============================================================================
        // Application::SetupTest()
        //============================================================================
        public void SetupTest()
        {
            GameObject testObj = new GameObject("Test");
            // DontDestroyOnLoad keeps the Test object, and so mTest, alive across scene loads.
            UnityEngine.Object.DontDestroyOnLoad(testObj);
            mTest = testObj.AddComponent<Test>();
        }

        //============================================================================
        // Application::GetTest()
        //============================================================================
        public Test GetTest()
        {
            return mTest;
        }
    }
}
