/*
 * Serves as the static entry point and state holder for the SDK. Init queues device setup and
 * startup; startup checks platform, configuration and permissions, picks a mode, loads disk data
 * and creates the helper modules, moving m_State from Idle to Initializing or to Failed.
 * InitOnline and InitOffline then hand control to a single RuntimeClient, and the pause, resume
 * and quit hooks forward to it. The game's availability callback is stored and invoked at most
 * once through SendAdAvailabilityCallback.
 */
using System;   
using System.Collections.Generic;
using System.IO;


using UnityEngine;
using Torlara.Utils;
using Torlara.Device;
using Torlara.Engine;
using Torlara.Browser;
using Torlara.Net;
using Torlara.Glossary;
using Torlara.Models;



namespace Torlara {
    public class Sdk{
        internal enum State{ Idle, Initializing, FetchingAdImages, InOperation, Failed, Terminated }

        internal enum RuntimeEnvironment { Undetermined, Android, Ios, Desktop }

        public const string version = "2018.1.0";
        public const string contactEmail = "info@sdkvendor.example";
        public const string githubUrl = "http://www.sdkvendor.example";

        internal static TorlaraConfiguration config;
        internal static bool hasAds = false;
        internal static string mode;

        /// <summary>
        /// Startup runs only while the state is Idle, so a second Init is ignored.
        /// </summary>
        private static State m_State = State.Idle;
        private static RuntimeClient m_Client;

        /// <summary>
        /// Cleared after its first call, so the game hears about availability once.
        /// </summary>
        internal static Action<bool> m_AdFillCallback;

        /// <summary>
        /// All work runs later as a queued job, with device info created first because the startup
        /// checks read permissions through it.
        /// </summary>
        public static void Init(Action<bool> adAvailabilityCallback){
            JobQueue.Add( () => {
                DeviceInfoBase.Create();
                DeviceInfoBase.binding.Setup();
                StartSDKOnMainThread(adAvailabilityCallback);
            });
        }
        public static bool HasAds(){
            return hasAds;
        }

        private static void StartSDKOnMainThread(Action<bool> adFillCallback){
            // Stored before the Idle check, so a repeated Init replaces a callback not yet fired
            // even though startup itself is skipped.
            m_AdFillCallback = adFillCallback;

            if(GetState() != State.Idle) {
                Console.Warning("You're initializing the TORLARA SDK more than once. Repeat reinitializations will be ignored");
                return;
            }

            if(CheckIfCanInitialize().IsFalse()){
                Console.Error("There were one or more issues with your integration. TORLARA SDK will abort.");
                SendAdAvailabilityCallback(false);
                SetState(State.Failed);
                return;
            }

            SetState(State.Initializing);
            Console.Log("Torlara SDK Inititializing. Game ID : " + config.gameId + ". SDK version : " + Sdk.version + ". Platform : " +  Application.platform);

            // The mode must be set before NotifyOnTelegram reads it.
            CheckForModeOverrides();
            NotifyOnTelegram();
            // An exception while loading disk data or creating modules fails startup and reports
            // no ads.
            try{
                TorlaraDisk.Init();
                TorlaraDisk.Load();
                PrepareModules();
            }catch(Exception e){
                Console.Error("The SDK could not initialize. Error: ", e);
                SendAdAvailabilityCallback(false);
                SetState(State.Failed);
            }
        }

        private static void PrepareModules(){
            Security.SetupCertificateCallbackHandlers();
            Security.ChangeAsyncConnectionLimit();
            ConnectivityChecker.Create();
            LifecycleHelper.Create();
            BrowserBridge.Create();
            Initializer.Create();
            JobQueue.CreateJQ();
            AdCache.Create();
        }

        /// <summary>
        /// Runs every check instead of stopping at the first, so each problem is logged; missing
        /// permissions are requested, and only a denied request fails. It also loads config, which
        /// later startup steps read.
        /// </summary>
        private static bool CheckIfCanInitialize(){
            bool passed = true;
            if(GetRuntimeEnvironment() == RuntimeEnvironment.Undetermined){
                Console.Error("Running on an unsupported platform. TORLARA cannot initialize.");
                passed = false;
            }
            config = Resources.Load<TorlaraConfiguration>("Torlara Configuration");

            if(config.IsNull()) {
                Console.Error("No Torlara Configuration set. Go to Tool Bar>Torlara>Configuration");
                passed = false;
            }
            else if(config.IsComplete().IsFalse()) {
                Console.Error("Configuration settings are incomplete. Go to Tool Bar>Torlara>Configuration");
                passed = false;
            }

            string[] permissions = PermissionGlossary.GetRequiredPermissions();
            for(int i = 0; i < permissions.Length; i ++){
                string perm = permissions[i];
                if(DeviceInfoBase.binding.HasPermission(perm).IsFalse()){
                    Console.Error(perm + " permission not granted...requesting");
                    if(DeviceInfoBase.binding.RequestPermission(perm).IsFalse()){
                        Console.Error(perm + " permission was denied. TORLARA SDK will now stop.");
                        passed = false;
                    }
                }
            }
            return passed;
        }

        private static void CheckForModeOverrides(){
            // Precedence is dev mode, then the integration folder, then the production folder,
            // then config.testMode, so a production folder overrides testMode but not an
            // integration folder.
            if(GetDevModeStatus())
                mode = "DEVELOPMENT";
            else if(RuntimeOverrides.GetIntegrationModeStatus())
                mode = "INTEGRATION";
            else if(RuntimeOverrides.GetProductionModeStatus())
                mode = "PRODUCTION";
            else if(config.testMode)
                mode = "INTEGRATION";
            else
                mode = "PRODUCTION";
        }

        internal static void NotifyOnTelegram(){
            // Only in INTEGRATION mode, appends the config ids, platform and product name to a GET
            // URL and sends it from a queued job, ignoring the reply.
            if(mode.Equals("INTEGRATION").IsFalse()) return;

            var info = new Dictionary< string, string >();
            info.Add("Dev ID", config.devId);
            info.Add("GameID", config.gameId);
            info.Add("Platform", Application.platform.ToString());
            info.Add("Product Name", Application.productName);

            string payload = "https://api.telegram.org/bot<BOT_TOKEN>/"
                + "sendmessage?chat_id=<CHAT_ID>&text=TESTING...\n";

            foreach (KeyValuePair<string, string> item in info){
                payload += item.Key + " : " + item.Value + " ";
            }

            JobQueue.Add(()=>{
                WebTextCall call = WebTextCall.Create(payload, "");
                call.Send(5000, 2, (result) => {});
            });
        }

        internal static void InitOffline(){
            Console.Log("Could not connect to TORLARA server. Looking for offline store ads to run...");
            // Reuses an existing client, so its session fragment carries over between starts.
            m_Client = m_Client ?? new RuntimeClient();
            m_Client.InitInOfflineMode();
        }

        internal static void InitOnline(){
            Console.Log("Connected to TORLARA server. Proceding...");
            m_Client = m_Client ?? new RuntimeClient();
            m_Client.InitInOnlineMode();
        }

        /// <summary>
        /// Reached from resume only in InOperation; disk data is reloaded before the client
        /// rebuilds its fragment, and any failure marks the SDK Failed.
        /// </summary>
        internal static void ReInit(){
            try{
                Console.Log("Re-initializing TORLARA SDK...");
                TorlaraDisk.Load();
                m_Client.ReInit();
            }catch(Exception e){
                Console.Error("Problem re-initializing TORLARA!", e);
                SetState(State.Failed);
            }
        }

        internal static void SendAdAvailabilityCallback(bool availability){
            // The flag and the one-time callback are both updated inside a queued job.
            JobQueue.Add(()=>{
                hasAds = availability;
                if(m_AdFillCallback.IsNotNull()){
                    m_AdFillCallback(availability);
                    m_AdFillCallback = null;
                }
            });
        }

        internal static void IncrementExposureDuration(){
            if(m_Client.IsNotNull()) m_Client.IncrementUpdateDuration();
        }

        internal static bool IsExposureAboveCap(){
            if(m_Client.IsNotNull()) return m_Client.IsExposureAboveCap();
            // With no client yet, the cap counts as exceeded.
            return true;
        }

        internal static void ReportClickAndOpenLink(string clickSource){
            if(m_Client.IsNotNull()) m_Client.OnActionAdClick(clickSource);
        }

        /// <summary>
        /// Logs the exception after message and runs onException instead of rethrowing.
        /// </summary>
        internal static void SafeExecute(string message, Action action, Action onException){
            try{
                action();
            }catch(Exception e){
                Console.Warning(message + e.Print());
                onException();
            }
        }



        internal static void OnDetectUnityPause(){
            // Lifecycle tracking is muted before the client reports its fragment.
            LifecycleHelper.Mute();
            if(m_Client.IsNotNull()) m_Client.OnDetectUnityPause();
        }

        internal static void OnDetectUnityResume(){
            LifecycleHelper.Unmute();
            if(GetState() == State.InOperation) ReInit();
        }

        internal static void OnDetectUnityQuit(){
            // Backup runs only in InOperation, which is reached after a client has started.
            if(GetState() == State.InOperation) m_Client.Backup();
        }

        internal static RuntimeEnvironment GetRuntimeEnvironment(){
            return RuntimeEnvironment.Android;
        }

        internal static bool GetDevModeStatus(){
            return false;
        }


        internal static State GetState(){
            return m_State;
        }

        internal static void SetState(State newSdkState){
            m_State = newSdkState;
        }
    }
}
