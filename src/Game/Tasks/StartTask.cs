/*
 * Runs the game's start-up sequence as a task polled every frame. UpdateTask switches on a private
 * stage that moves from a server version check, through asset bundle download and guest account
 * creation, to a persistent-ID reset and login. Each stage sends its request once, guarded by a
 * flag, and then waits for a network or popup callback to change the stage or set a flag, so the
 * flow only advances while UpdateTask keeps being called. The login reply registers the server
 * documents with DocumentService and pushes their data into the audio, localization, store,
 * achievement and leaderboard proxies. Failures open popups that either clear flags to retry, send
 * the player to the splash screen, or leave the task waiting where it is.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Globalization;
using Framework.Utils.Tasks;
using Framework.GUI;
using Framework.GameServices.IAP;
using Framework.GameServices.Achievement;
using Framework.GameServices.Leaderboard;
using Framework.Audio;
using Framework.Network;
using Framework.Utils.Patterns;
using Framework.Localize;
using Framework.Utils;
using Framework.Containers;
using Framework.IO.DocumentService;
using Framework.Social;
using Framework.Analytics;
using Game.Network;
using Game.Screens;
using Game.Docs.Shared;
using Game.Docs.Shared.Archetypes;
using Game.UserPrefs;
using Game.Docs.Shared.Archetypes.Missions;

using GameArchetypes = Game.Docs.Shared.Archetypes;
using GameUserPrefs = Game.UserPrefs;
using Newtonsoft.Json.Linq;

namespace Game.Tasks
{
    public class StartTask : ZooTask
    {
        public static bool Restarted = false;

        /// <summary>
        /// Current stage. The enum order is not the run order: the flow goes Version, AssetBundle,
        /// User, Documents, and a relogin skips AssetBundle.
        /// </summary>
        private eState _state = eState.Version;

        // download scenes
        private AssetBundleManifest _manifest;
        /// <summary>
        /// Set on the first Version tick and not cleared anywhere in this class, so the version
        /// request goes out once per instance. The stage stays at Version until
        /// OnGetServerVersionResponse or a server popup callback moves it on.
        /// </summary>
        private bool _serverVersionRequested = false;
        private bool _documentsRequested = false;
        /// <summary>
        /// _requestBioma marks that the biome screen was opened. _requestUser marks that a new GUID
        /// was requested; the login handler later reads it to decide whether daily missions are
        /// flagged for reset.
        /// </summary>
        private bool _requestBioma = false;
        private bool _requestUser = false;
        private bool _requestDocuments = false;
        /// <summary>
        /// _requestAssetBundles starts the download coroutine once. _startDownloadAssetBundle turns
        /// on the polling of AssetBundleManager in CheckAssetBundles. The retry popup clears both,
        /// so the next tick restarts from the manifest.
        /// </summary>
        private bool _requestAssetBundles = false;
        private bool _startDownloadAssetBundle = false;
        private bool _loginRequested = false;
        /// <summary>
        /// _loginResponded and _persistentIDReseted must both be true before the Documents stage
        /// can finish the task.
        /// </summary>
        private bool _loginResponded = false;
        private bool _persistentIDResetRequested = false;
        private bool _persistentIDReseted = false;
        /// <summary>
        /// Stays None until the biome screen calls back, and the User stage does not request a GUID
        /// while it is None.
        /// </summary>
        private BiomaType _biomaType = BiomaType.None;        
		
		/// <summary>
		/// Subscribers receive DownloadProgressBundles as the first argument and DownloadProgress
		/// as the second, because OnDownloadProgress swaps the order.
		/// </summary>
		public delegate void OnDownloadProgressDelegate(float progress1, float progress2);
        public event OnDownloadProgressDelegate OnDownloadProgressEvent;

        /// <summary>
        /// Raised when CheckAssetBundles sees no pending downloads and all bundles loaded.
        /// </summary>
        public event Action OnAssetBundlesLoadCompletedEvent;
        /// <summary>
        /// Set when the server rejects the stored GUID. Bundles were already handled in the first
        /// pass, so CheckAssetBundles then jumps straight to Documents.
        /// </summary>
        private bool _reLogin = false;

        /// <summary>
        /// Only the stage is reset here; every request flag keeps its value.
        /// </summary>
        public override void BeginTask()
        {
            _state = eState.Version;
        }

        /// <summary>
        /// Each case sends its request once and otherwise only waits for a callback to move the
        /// stage or set the flags it checks.
        /// </summary>
        public override void UpdateTask(float fElapsed)
        {
            switch (_state)
            {
                case eState.Version:
                    if (_serverVersionRequested == false)
                    {
                        _serverVersionRequested = true;

                        // Sends the system language, the configured server version and the client
                        // version. The reply decides whether the app must update, is under
                        // maintenance, shows a server popup or goes on to asset bundles.
                        NetworkScheduler.Instance.ScheduleMessage(
                            CommandBuilder.BuildCommandGetServerVersion(
                                Application.systemLanguage.ToString(),
                                ApplicationVersion.Instance.GetEnvironment().ServerVersion,
                                CurrentVersion.version),
                                OnGetServerVersionResponse,
                                -1f);
                    }
                    break;
                case eState.AssetBundle:
                    CheckAssetBundles(fElapsed);
                    break;
                case eState.User:
                    bool requestGuid = false;

                    // An empty stored GUID means there is no account on this device yet, so a
                    // guest account must be created before login.
                    requestGuid = UserPrefs.Registry.UserGuid.Equals(Guid.Empty);

                    if (requestGuid)
                    {
                        // primero lanzamos la selección de bioma
                        if (_requestBioma == false)
                        {
                            _requestBioma = true;

                            // The choice comes back through OnSelectBiomaCallback. Until then the
                            // branch below does nothing, because _biomaType is still None.
                            ScreenControllerSelectBioma.Show(OnSelectBiomaCallback, bBuyMode: false);
                        }
                        else if (_requestUser == false && _biomaType != BiomaType.None)
                        {
                            _requestUser = true;
                            // Random.Range with int arguments excludes the upper bound, so the
                            // number is 0 to 99999, padded to five digits; for example, 42 gives
                            // Guest00042.
                            string guestName = string.Format("Guest{0:00000}", UnityEngine.Random.Range(0, 100000));
                            // Requests a guest account with placeholder contact fields and the
                            // chosen biome. OnRequestNewGuidResponse saves the GUID and returns
                            // the flow to AssetBundle.
                            NetworkScheduler.Instance.ScheduleMessage(
                                CommandBuilder.BuildCommandRequestNewGuid(guestName, string.Empty, string.Empty, "email", "password", "mybirthdate", Application.systemLanguage.ToString(), _biomaType),
                                OnRequestNewGuidResponse,
                                10f);
                        }
                    }
                    else
                    {
                        // Reached with a GUID that was already stored, or after a new GUID was
                        // saved and the AssetBundle stage passed through again.
                        _state = eState.Documents;
                    }
                    break;
                case eState.Documents:
                    if (_persistentIDResetRequested == false)
                    {
                        _persistentIDResetRequested = true;

                        // The scheduler must carry the GUID before the reset and login commands
                        // are built and sent, so it is set here before scheduling.
                        NetworkScheduler.Instance.SetUserGuid(UserPrefs.Registry.UserGuid);
                        NetworkScheduler.Instance.ScheduleMessage(CommandBuilder.BuildCommandResetPersistentID(),
                            OnResetPersistentIDResponse,
                            -1f);
                    }
                    else if (_loginResponded && _persistentIDReseted)
                    {
                        // Both flags are set in callbacks: the reset response sets
                        // _persistentIDReseted, and the login response sets _loginResponded after
                        // the documents are registered.
                        _bIsFinished = true;
                        _result.IsOK = true;
                    }
                    break;
            }
        }

        private void OnGetServerVersionResponse(NetworkMessage message)
        {
            // revisar resultado y lanzar popup de actualizar, avisos, etc
            if (message.State == NetworkMessage.MessageState.HasResponse)
            {
                // Result 0 means success. The ServerDown code is handled below, and CheckResponse
                // also leaves it out of the generic error.
                int result = message.JSONResponse["Result"].Value<int>();

                if (result == 0)
                {
                    var infoResponse = message.JSONResponse["ServerVersionResponse"].Value<string>();
                    // The payload is a JSON string nested inside the JSON response, so it is
                    // deserialized a second time.
                    var response = CommandBuilder.Deserialize<ServerVersionResponse>(infoResponse);

                    if (response == null)
                    {
                        // A missing payload counts as permission to continue.
                        _state = eState.AssetBundle;
                    }
                    else if (response.ClientOutdatedGoToMarket)
                    {
                        // si es necesario actualizar la app, no continuamos con el flujo de la aplicación
                        ScreenControllerServerPopupUpdate.Show(response);
                    }
                    else if (!response.AllowAccess)
                    {
                        // si no es necesario actualizar y tenemos un sistema de reseteo para mantenimiento o caracter'sticas espec'ficas
                        ShowMaintenancePopup();
                    }
                    else if (response.SmallPNG != null)
                    {
                        // smallpng es el que muestra la imagen del popup a partir de un png
                        ScreenControllerServerPopupGenericIcon.Show(response, OnServerPopupClosed);
                    }
                    else if (response.BigPNG != null)
                    {
                        // bigpng es el que lanza el popup de promoción con la imagen recibida
                        ScreenControllerServerPopupPromotion.Show(response, OnServerPopupClosed);
                    }
                    else if (string.IsNullOrEmpty(response.Message) == false)
                    {
                        // muestras genéricas
                        ScreenControllerServerPopupGeneric.Show(response, OnServerPopupClosed);
                    }
                    else
                    {
                        // Nothing to show, so the flow continues at once. The branches above are
                        // tested in the order update, access, small image, big image, text, so a
                        // response that has both images shows only the small-image popup.
                        _state = eState.AssetBundle;
                    }
                }
                else if (result == (int)Framework.Network.Terminals.ECommandResult.ServerDown)
                {
                    // This maintenance popup gets no callback, so nothing here moves the stage
                    // forward.
                    ScreenControllerServerPopupMaintenance.Show();
                }
            }

            // Runs for every outcome. It adds the generic error popup when there was no response,
            // or when the result is neither 0 nor ServerDown.
            CheckResponse(message);
        }

        /// <summary>
        /// Closing any of the three informational server popups resumes the flow at the asset
        /// bundle stage.
        /// </summary>
        void OnServerPopupClosed()
        {
            _state = eState.AssetBundle;
        }

        /// <summary>
        /// Sent from the Documents stage. On success it chains straight into the login request, so
        /// login never starts before the reset has succeeded.
        /// </summary>
        private void OnResetPersistentIDResponse(NetworkMessage message)
        {
            if (message.State == NetworkMessage.MessageState.HasResponse)
            {
                int result = message.JSONResponse["Result"].Value<int>();

                if (result == 0)
                {
                    _persistentIDReseted = true;
                    _loginRequested = true;

                    // The login reply fills DocumentService and sets _loginResponded. The Facebook
                    // proxy is initialised only after a successful reset.
                    NetworkScheduler.Instance.ScheduleMessage(
                        CommandBuilder.BuildCommandRequestLogin(),
                        OnRequestLoginResponse,
                        3000f);

                    Singleton<FacebookProxy>.Instance.Init();
                }
            }

            CheckResponse(message);
        }

        /// <summary>
        /// Called by the biome selection screen. The stored value releases the User stage to
        /// request a GUID on its next tick.
        /// </summary>
        private void OnSelectBiomaCallback(BiomaType bioma)
        {
            _biomaType = bioma;
        }


        /// <summary>
        /// Only a zero result stores the GUID. Any other result goes to CheckResponse, and the User
        /// stage keeps waiting with _requestUser still set.
        /// </summary>
        private void OnRequestNewGuidResponse(NetworkMessage message)
        {
            if (message.State == NetworkMessage.MessageState.HasResponse)
            {
                int result = message.JSONResponse["Result"].Value<int>();

                if (result == 0)
                {
                    // The GUID is given to the scheduler and persisted before the stage changes.
                    // This lets the next User tick see a non-empty GUID and move on to Documents.
                    Guid newGuid = new Guid(message.JSONResponse["Guid"].Value<string>());
                    NetworkScheduler.Instance.SetUserGuid(newGuid);

                    UserPrefs.Registry.UserGuid = newGuid;
                    // Goes back to AssetBundle rather than to Documents. With bundles already
                    // loaded, that stage returns to User at once; on a relogin it jumps to
                    // Documents.
                    _state = eState.AssetBundle;

                    GameAppStatsProxy.AddSelectBioma(_biomaType);
                }
            }

            CheckResponse(message);
        }

        /// <summary>
        /// Shared by the version, reset and GUID callbacks, after each has done its own handling.
        /// </summary>
        private void CheckResponse(NetworkMessage message)
        {
            bool showError = false;

            if (message.State == NetworkMessage.MessageState.HasResponse)
            {
                int result = message.JSONResponse["Result"].Value<int>();

                if (result != 0 && result != (int)Framework.Network.Terminals.ECommandResult.ServerDown)
                {
                    showError = true;
                }
            }
            else
            {
                // Any message state other than HasResponse is treated as an error.
                showError = true;
            }

            if (showError)
            {
                ShowErrorCode();
            }
        }

        private void OnErrorGenericRetryClickCallback()
        {

        }

        /// <summary>
        /// Clearing both flags makes the next CheckAssetBundles tick start the download coroutine
        /// again from the manifest fetch.
        /// </summary>
        private void OnAssetBundleFailedDownloadRetryClickCallback()
        {
            _requestAssetBundles = false;
            _startDownloadAssetBundle = false;
        }

        /// <summary>
        /// Accepting the mobile-data warning starts the download that DownloadAssetBundles held
        /// back.
        /// </summary>
        private void OnAcceptDownloadAssetBundleViaCarrierDataCallback()
        {
            StartDownloadAssetBundle();
        }

        protected override System.Type GetResultType()
        {
            // UpdateTask sets IsOK on _result when the Documents stage completes.
            return typeof(TaskResult);
        }

        void CheckAssetBundles(float fElapsed)
        {
            // A relogin reaches this stage again after a new GUID; bundles were loaded in the
            // first pass, so they are skipped.
            if (_reLogin)
            {
                _state = eState.Documents;
                return;
            }

            if (_requestAssetBundles == false)
            {
                // The flag is set before the coroutine starts, so later ticks fall through to the
                // polling branch instead of launching a second download.
                _requestAssetBundles = true;

                TaskManager.Instance.StartCoroutine(DownloadAssetBundles());
            }
            else if (_startDownloadAssetBundle == true)
            {
                // On completion the stage moves to User and the completion event fires. The
                // progress report below still runs in this same tick.
                if (AssetBundleManager.Instance.DownloadCount == 0 && AssetBundleManager.Instance.AllAssetBundleLoaded == true)
                {
                    _state = eState.User;
                    OnAssetBundlesLoadCompleted();
                }

                float downloadProgressBundles = AssetBundleManager.Instance.DownloadProgressBundles;
                float downloadProgress = AssetBundleManager.Instance.DownloadProgress;

                // Both readings negative is treated as a failed connection. The popup's error call
                // also clears _startDownloadAssetBundle, which stops this polling until retry.
                if (downloadProgress >= 0f || downloadProgressBundles >= 0f)
                {
                    OnDownloadProgress(downloadProgress, downloadProgressBundles);
                }
                else
                {
                    LaunchAssetBundleError("_ERROR_ASSETBUNDLE_FAILED_CONNECTION", "_RETRY", OnAssetBundleFailedDownloadRetryClickCallback);
                }
            }
        }

        /// <summary>
        /// Runs on TaskManager. It fetches the manifest bundle, registers every listed bundle with
        /// its hash, then either starts the download or waits for consent to use mobile data.
        /// </summary>
        IEnumerator DownloadAssetBundles()
        {
            bool askDownloadAssetBundle = false;

            // Waits one frame at a time until Unity's cache system is ready, because the cache
            // check below depends on it.
            while (!Caching.ready)
            {
                yield return null;
            }

            string root = ApplicationVersion.Instance.GetStorageURL("AssetBundles");
            string urlCompleted = root + ApplicationVersion.Instance.ManifestName;

            using (WWW www = new WWW(urlCompleted))
            {
                yield return www;

                // If the manifest fetch fails, the retry popup resets the flags and this run of
                // the coroutine ends.
                if (!string.IsNullOrEmpty(www.error))
                {
                    LaunchAssetBundleError("_ERROR_ASSETBUNDLE_FAILED_DOWNLOAD", "_RETRY", OnAssetBundleFailedDownloadRetryClickCallback);

                    yield break;
                }

                // The manifest asset supplies every bundle name and its hash, which are used after
                // the using block.
                _manifest = (AssetBundleManifest)www.assetBundle.LoadAsset("AssetBundleManifest");

                yield return null;

                // Unload(false) frees the bundle's data but keeps loaded objects alive, so
                // _manifest stays usable after www is disposed.
                www.assetBundle.Unload(false);
            }

            foreach (var assetName in _manifest.GetAllAssetBundles())
            {
                // Each bundle's URL is the storage root followed by its name, and it is passed
                // along with that name's manifest hash.
                AssetBundleManager.Instance.AddAssetBundle(assetName, (root + assetName), _manifest.GetAssetBundleHash(assetName), false);
            }

            // Asks only when some bundle is missing from the cache and the device is on carrier
            // data. On other connections, or when everything is cached, the download starts
            // without a prompt.
            if (AssetBundleManager.Instance.CheckAllAssetBundleInCache() == false && Application.internetReachability == NetworkReachability.ReachableViaCarrierDataNetwork)
            {
                askDownloadAssetBundle = true;

                // ¿estas seguro de descargar los pack via red de operador?
                ScreenControllerPopupGeneric genericPopup = ScreenControllerPopupGeneric.GetGlobal();
                genericPopup.Configure1Button("_CHECK_DOWNLOAD_ASSETBUNDLE_VIA_CARRIER_DATA_NETWORK", "_ACCEPT", false, OnAcceptDownloadAssetBundleViaCarrierDataCallback, null, ScreenViewPopupGeneric.CharacterType.None);
                genericPopup.ShowWithoutTransition(ScreenChannels.POPUPMESSAGES);
            }

            // The one-second pause runs in both paths. When the consent popup is showing, the
            // start is left to its accept callback.
            yield return new WaitForSeconds(1f);

            if (askDownloadAssetBundle == false)
            {
                StartDownloadAssetBundle();
            }
        }

        void StartDownloadAssetBundle()
        {
            // Setting the flag lets CheckAssetBundles poll progress and completion from the next
            // tick on.
            _startDownloadAssetBundle = true;

            AssetBundleManager.Instance.DownloadAllAssetBundle();
        }


        private void LaunchAssetBundleError(string message, string buttonText, ScreenControllerPopupGeneric.OnButtonClick onRetryClickCallback)
        {
            // Polling stops before the popup appears, so the same failure is not reported again on
            // every frame.
            _startDownloadAssetBundle = false;
            
            LaunchError(message, buttonText, onRetryClickCallback);
        }

        /// <summary>
        /// Shows a one-button popup on the message channel. The button runs the given callback,
        /// which is the only way the flow resumes from here.
        /// </summary>
        private void LaunchError(string message, string buttonText, ScreenControllerPopupGeneric.OnButtonClick onRetryClickCallback)
        {
            ScreenControllerPopupGeneric popupGeneric = ScreenControllerPopupGeneric.GetGlobal();
            popupGeneric.Configure1Button(message, buttonText, false, onRetryClickCallback, null, ScreenViewPopupGeneric.CharacterType.None);
            popupGeneric.ShowWithoutTransition(ScreenChannels.POPUPMESSAGES);
        }

        /// <summary>
        /// Closes any popup open on the message channel so the error replaces it. The accept button
        /// runs SendErrorMail, and the stage is not changed, so the task keeps waiting.
        /// </summary>
        void ShowErrorCode()
        {
            ScreenManager.Instance.CloseScreen(ScreenChannels.POPUPMESSAGES);

            ScreenControllerPopupGeneric popupGeneric = ScreenControllerPopupGeneric.GetGlobal();
            popupGeneric.ConfigureError(LocalizeManager.Instance.GetText("_ERROR_SERVER_DOWN"), "_ACCEPT", SendErrorMail, ScreenViewPopupGeneric.CharacterType.None);
            popupGeneric.ShowWithoutTransition(ScreenChannels.POPUPMESSAGES);
        }

        /// <summary>
        /// Its accept button runs SendToSplashScreen instead of resuming this task's flow.
        /// </summary>
        void ShowMaintenancePopup()
        {
            ScreenManager.Instance.CloseScreen(ScreenChannels.POPUPMESSAGES, null, 0f);

            ScreenControllerPopupGeneric popupGeneric = ScreenControllerPopupGeneric.GetGlobal();
            popupGeneric.ConfigureError(LocalizeManager.Instance.GetText("_ERROR_SERVER_MAINTENANCE"), "_ACCEPT", SendToSplashScreen, ScreenViewPopupGeneric.CharacterType.None);
            popupGeneric.ShowWithoutTransition(ScreenChannels.POPUPMESSAGES);
        }

        /// <summary>
        /// Button action of the maintenance popup; it resets networking and screens and then loads
        /// the splash screen again.
        /// </summary>
        void SendToSplashScreen()
        {
            //resetear el esquema de camaras:
            // borrando los mensajes pendientes de entrada y salida
            NetworkScheduler.Instance.DropAllMessagesAndRunAgain();

            // cerrando todas las pantallas que hubiera, incluidos sidebars y tooltips y dejando el control de cámaras en 0
            ScreenManager.Instance.CloseAllScreens(false, null, 0, true);
            // destruyendo todas aquellas instancias que fueran dinámicas al cerrar todas las pantallas
            GameObjectManager.Instance.DestroyAndClearAllDynamic();
            // generando de nuevo la pantalla de splash
            ScreenControllerSplash screenSplash = ScreenManager.Instance.LoadOrGetScreen<ScreenControllerSplash>();
            screenSplash.IsFirstLoad = false;
            // forzando la carga de la pantalla de splash
            ScreenManager.Instance.ShowScreen(screenSplash, new ScreenManager.ShowParameters(ScreenChannels.MENUS));
        }

        /// <summary>
        /// Button action of the error popup from ShowErrorCode. It builds a support mail with a
        /// fixed subject and the localized connection-lost text as its body.
        /// </summary>
        void SendErrorMail()
        {
            string email = "support@studio.example";
            string subject = "Error 500";
            string body = Framework.Utils.Patterns.Singleton<Framework.Localize.LocalizeManager>.Instance.GetText("_ERROR_CONEXIONLOST");

            Utils.SendEmail(email, subject, body);
        }

        /// <summary>
        /// Handles the login reply, accepting both result 0 and result 2. A message without a
        /// response is ignored, because this callback does not go through CheckResponse.
        /// </summary>
        void OnRequestLoginResponse(NetworkMessage message)
        {
            if (message.State == NetworkMessage.MessageState.HasResponse)
            {
                int result = message.JSONResponse["Result"].Value<int>();

                if (result == 0 || result == 2)
                {
                    try
                    {
                        string loginResultJson = message.JSONResponse["LoginResult"].ToString();

                        // Deserialized with the settings and known-types binder from
                        // CommandProcessorZoo rather than the default settings.
                        LoginResult loginResult =
                        (LoginResult)Newtonsoft.Json.JsonConvert.DeserializeObject(
                        loginResultJson,
                        typeof(LoginResult),
                        CommandProcessorZoo.GetSerializationSettings(new KnownTypesBinder()));

                        // Each server document is wrapped in a manager and registered under a
                        // fixed name. The Check methods and the GetDocument calls below look them
                        // up by those same names, so registration must come first.
                        SchedulerDocumentServiceManager archetypeDbManager = new SchedulerDocumentServiceManager("ArchetypeDB", typeof(ArchetypeDatabase), loginResult.DocArchetypes, true);
                        DocumentService.Instance.AddDocument("ArchetypeDB", archetypeDbManager, archetypeDbManager.ObjectManaged);

                        SchedulerDocumentServiceManager zooDbManager = new SchedulerDocumentServiceManager("ZooDB", typeof(ZooDatabase), loginResult.DocZooDB, true);
                        DocumentService.Instance.AddDocument("ZooDB", zooDbManager, zooDbManager.ObjectManaged);

                        SchedulerDocumentServiceManager gameUserManager = new SchedulerDocumentServiceManager("GameUser", typeof(GameUser), loginResult.DocGameUser, false);
                        DocumentService.Instance.AddDocument("GameUser", gameUserManager, gameUserManager.ObjectManaged);

                        SchedulerDocumentServiceManager zooBoardManager = new SchedulerDocumentServiceManager("ZooBoard", typeof(ZooBoard), loginResult.DocZooBoard, false);
                        DocumentService.Instance.AddDocument("ZooBoard", zooBoardManager, zooBoardManager.ObjectManaged);

						SchedulerDocumentServiceManager missionManagerDocManager = new SchedulerDocumentServiceManager("MissionManager", typeof(MissionManager), loginResult.DocMissionManager, false);
						DocumentService.Instance.AddDocument("MissionManager", missionManagerDocManager, missionManagerDocManager.ObjectManaged);

                        SchedulerDocumentServiceManager zooStatsManager = new SchedulerDocumentServiceManager("ZooStats", typeof(ZooStats), loginResult.DocZooStats, false);
                        DocumentService.Instance.AddDocument("ZooStats", zooStatsManager, zooStatsManager.ObjectManaged);

                        SchedulerDocumentServiceManager dailyRewardsManager = new SchedulerDocumentServiceManager("DailyRewards", typeof(DailyRewards), loginResult.DocDailyRewards, true);
                        DocumentService.Instance.AddDocument("DailyRewards", dailyRewardsManager, dailyRewardsManager.ObjectManaged);

                        SchedulerDocumentServiceManager animalsReleasedRewardsManager = new SchedulerDocumentServiceManager("AnimalsReleasedLeaderboardRewards", typeof(LeaderboardRewards), loginResult.DocAnimalsReleasedLeaderboardRewards, true);
                        DocumentService.Instance.AddDocument("AnimalsReleasedLeaderboardRewards", animalsReleasedRewardsManager, animalsReleasedRewardsManager.ObjectManaged);

                        SchedulerDocumentServiceManager expRewardsManager = new SchedulerDocumentServiceManager("ExpLeaderboardRewards", typeof(LeaderboardRewards), loginResult.DocExpLeaderboardRewards, true);
                        DocumentService.Instance.AddDocument("ExpLeaderboardRewards", expRewardsManager, expRewardsManager.ObjectManaged);

                        SchedulerDocumentServiceManager coinsGeneratedRewardsManager = new SchedulerDocumentServiceManager("CoinsGeneratedLeaderboardRewards", typeof(LeaderboardRewards), loginResult.DocCoinsGeneratedLeaderboardRewards, true);
                        DocumentService.Instance.AddDocument("CoinsGeneratedLeaderboardRewards", coinsGeneratedRewardsManager, coinsGeneratedRewardsManager.ObjectManaged);

                        SchedulerDocumentServiceManager playerOptionsManager = new SchedulerDocumentServiceManager("PlayerOptions", typeof(PlayerOptions), loginResult.DocPlayerOptions, false);
                        DocumentService.Instance.AddDocument("PlayerOptions", playerOptionsManager, playerOptionsManager.ObjectManaged);
						
                        SchedulerDocumentServiceManager leaderboardsManager = new SchedulerDocumentServiceManager("Leaderboards", typeof(LeaderboardDocument), loginResult.DocLeaderboards, true);
                        DocumentService.Instance.AddDocument("Leaderboards", leaderboardsManager, leaderboardsManager.ObjectManaged);

                        SchedulerDocumentServiceManager iapManager = new SchedulerDocumentServiceManager("IAP", typeof(IAPDocument), loginResult.DocIAP, true);
                        DocumentService.Instance.AddDocument("IAP", iapManager, iapManager.ObjectManaged);

                        SchedulerDocumentServiceManager animalDocManager = new SchedulerDocumentServiceManager("Animal", typeof(AnimalDocument), loginResult.DocAnimal, true);
                        DocumentService.Instance.AddDocument("Animal", animalDocManager, animalDocManager.ObjectManaged);

                        SchedulerDocumentServiceManager zooMailOfficeManager = new SchedulerDocumentServiceManager("ZooMailOffice", typeof(ZooMailOfficeDocument), loginResult.DocZooMailOffice, true);
                        DocumentService.Instance.AddDocument("ZooMailOffice", zooMailOfficeManager, zooMailOfficeManager.ObjectManaged);

                        // These read PlayerOptions, IAP, ArchetypeDB and Leaderboards from
                        // DocumentService and feed the audio, localization and platform proxies.
                        CheckPlayerOptionsByServer();
                        CheckIAPDataByServer();
                        CheckAchievementDataByServer();
                        CheckLeaderboardDataByServer();
                        CheckGooglePlayOrGameCenterLogin();

                        ZooBoard zooBoard = DocumentService.Instance.GetDocument<ZooBoard>("ZooBoard");
						
                        zooBoard.ResetRoads = loginResult.ResetRoads;

                        // Animal ADN information
                        GetAllAnimalAdnTask adnTask = new GetAllAnimalAdnTask();
                        // The handler captures zooBoard and fills AdnInfo later, when the queued
                        // task ends OK; any other result leaves AdnInfo as it was.
                        adnTask.OnTaskEnded += (TaskResult adnResult) =>
                        {
                            if (adnResult is GetAllAnimalAdnTaskResult)
                            {
                                GetAllAnimalAdnTaskResult adnTaskResult = adnResult as GetAllAnimalAdnTaskResult;
                                if (adnTaskResult.IsOK == true)
                                {
                                    zooBoard.AdnInfo = adnTaskResult._allAnimalAdnResponse.AdnInformation;
                                }
                            }
                        };
                        TaskManager.Instance.AddTask(adnTask);

                        TimeSpanGame.Setup(loginResult.DateTimeServer);
				
                        GameUser gameUser = DocumentService.Instance.GetDocument<GameUser>("GameUser");
						
                        gameUser.LeaderboardRewardsPending = System.Convert.ToBoolean(loginResult.LeaderboardRewardsPending);
                      
                        // A guest account created during this run always gets its daily missions
                        // marked for reset, whatever the server flag says.
                        gameUser.DailyMissionResetPending = _requestUser || System.Convert.ToBoolean(loginResult.ResetDailyMissions);


                        // MaintenanceStart and MaintenanceEnd are hour counts after the Unix epoch
                        // in UTC, converted to the device's local time.
                        System.DateTime theMaintenanceStartTime = new System.DateTime(1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Utc);
                        theMaintenanceStartTime = theMaintenanceStartTime.AddHours(loginResult.MaintenanceStart).ToLocalTime();

                        System.DateTime theMaintenanceEndTime = new System.DateTime(1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Utc);
                        theMaintenanceEndTime = theMaintenanceEndTime.AddHours(loginResult.MaintenanceEnd).ToLocalTime();

                        UnityEngine.PlayerPrefs.SetInt("MaintenanceIcon", Convert.ToInt32(loginResult.MaintenanceIcon));
                        // Saved as the 24-hour hour followed by an invariant AM/PM marker, so a
                        // local 14:00 is stored as "14 PM" and 09:00 as "9 AM".
                        UnityEngine.PlayerPrefs.SetString("MaintenanceStart", theMaintenanceStartTime.Hour+" "+theMaintenanceStartTime.ToString("tt", CultureInfo.InvariantCulture));
                        UnityEngine.PlayerPrefs.SetString("MaintenanceEnd", theMaintenanceEndTime.Hour + " " + theMaintenanceEndTime.ToString("tt", CultureInfo.InvariantCulture));
						
                        // The info popup takes priority; the daily reward screen is scheduled only
                        // when the info popup is not shown.
                        if (loginResult.ShowInfoPopup && gameUser.Level > 1)
                        {
                            ScreenControllerServerPopupInfo.Show(loginResult);
                        }
                        else if (loginResult.DailyRewardDayRewarded != -1)
                        {
                            // The reward screen is deferred until the map screen loads. It uses a
                            // static hook that the lambda clears itself, so it runs once.
                            ScreenControllerMap.OnScreenControllerMapLoaded =
                               () =>
                               {
                                   // Mostramos la pantalla de recompensas
                                   ScreenControllerDailyRewards.Show(loginResult.DailyRewardDayRewarded, loginResult.DailyRewardMonthRewarded);
                                   // Removing the handler before adding it keeps a single
                                   // OnDailyRewardsClosed subscription even if this runs more than
                                   // once.
                                   ScreenControllerDailyRewards.Controller.OnCloseWindow -= OnDailyRewardsClosed;
                                   ScreenControllerDailyRewards.Controller.OnCloseWindow += OnDailyRewardsClosed;
                                   GameAppStatsProxy.AddDailyReward(loginResult);
                                   ScreenControllerMap.OnScreenControllerMapLoaded = null;
                               };

                        }

                        // Reached only when every step above succeeded. An exception skips it and
                        // shows the error popup instead, so the task stays in Documents.
                        _loginResponded = true;
                    }
                    catch (Exception)
                    {
                        ShowErrorCode();
                    }
                }
                else if (result == NetworkConstantsZoo.k_Result_InvalidGuid)
                {
                    // The server does not know the stored GUID, so it is logged, cleared, and the
                    // flow restarts from the User stage.
                    AppStatsManager.Instance.NewEventError(AppStatsErrorSeverity.Debug, "User not found. User id stored on player prefs is " + UserPrefs.Registry.UserGuid +  ". Server is " + ApplicationVersion.Instance.ReleaseMode);

                    // The cleared flags make the User stage request a new GUID and the Documents
                    // stage repeat the reset and login. _requestBioma and _biomaType are kept, so
                    // the biome screen is not shown again and the earlier choice is reused.
                    _state = eState.User;
                    _documentsRequested = false;
                    _requestUser = false;
                    _requestDocuments = false;
                    _requestAssetBundles = false;
                    _startDownloadAssetBundle = false;
                    _loginRequested = false;
                    _loginResponded = false;
                    _persistentIDResetRequested = false;
                    // Makes the AssetBundle pass that follows the new GUID skip straight to
                    // Documents.
                    _reLogin = true;

                    // With the GUID empty, the next User tick takes the account-creation branch.
                    UserPrefs.Registry.UserGuid = Guid.Empty;
                }
                else
                {
                    string status = message.JSONResponse["Status"].Value<string>();
                    // Any other result shows the generic server error, and the task stays waiting.
                    ShowErrorCode();
                }
            }
        }

        /// <summary>
        /// Close handler of the daily rewards window; it sets the same flag the login reply sets.
        /// </summary>
        void OnDailyRewardsClosed()
        {
            _loginResponded = true;
        }

        /// <summary>
        /// Mutes each audio channel whose option is off. The Sound option drives both the effects
        /// channel and the UI channel.
        /// </summary>
        void CheckPlayerOptionsByServer()
        {
			PlayerOptions _infoPlayerOption = DocumentService.Instance.GetDocument<PlayerOptions>("PlayerOptions");
 
            AudioManager.Instance.SetChannelMute(AudioChannels.MUSIC, !_infoPlayerOption.Music);
            AudioManager.Instance.SetChannelMute(AudioChannels.SOUNDFX, !_infoPlayerOption.Sound);
            AudioManager.Instance.SetChannelMute(AudioChannels.SOUNDUI, !_infoPlayerOption.Sound);

            // A server language is applied only when it is non-empty and listed by
            // LocalizeManager. The local preference is rewritten only when it differs.
            if (string.IsNullOrEmpty(_infoPlayerOption.Language) == false && LocalizeManager.Instance.GetAvailableLanguages().Contains(_infoPlayerOption.Language) == true)
            {
                LocalizeManager.Instance.SetLanguage(_infoPlayerOption.Language);

                if (string.Equals(UserPrefs.Registry.UserLanguage, _infoPlayerOption.Language) == false)
                {
                    UserPrefs.Registry.UserLanguage = _infoPlayerOption.Language;
                }
            }
        }

        void CheckIAPDataByServer()
        {
            // Runs only when the IAP proxy exists and the IAP document has a package list.
            if (IAPProxy.Instance != null)
            {
                IAPDocument _iapDocument = DocumentService.Instance.GetDocument<IAPDocument>("IAP");

                if (_iapDocument != null && _iapDocument.Packages != null)
                {
                    List<ProductData> _products = new List<ProductData>();

                    foreach (IAPDocument.Package _package in _iapDocument.Packages)
                    {
                        if (_package.IsPurchase == true)
                        {
                            // Only packages marked as purchases become products. PurchaseType must
                            // equal "Consumable" exactly, with case-sensitive ordinal comparison;
                            // any other value becomes NonConsumable.
                            ProductData.Type _type = string.Equals(_package.PurchaseType, "Consumable") == true ? ProductData.Type.Consumable : ProductData.Type.NonConsumable;

                            _products.Add(new ProductData(_package.ID, _package.AndroidId, _package.iOS_Id, _type, _package.Show));
                        }
                    }

                    // Product data is handed over before Init, so the proxy starts with the
                    // server's product list.
                    IAPProxy.Instance.SetProductData(_products);
                    IAPProxy.Instance.Init(false, false);
                }
                else
                {
                    Utils.Log("Realizado las comprobaciones despues de crear el profile para los Productos IAP");
                }
            }
            else
            {
                Utils.Log("No se cumple las condiciones para realizar el guardado automatico, ChapterProxy nulo");
            }
        }

        void CheckAchievementDataByServer()
        {
            if(AchievementProxy.Instance != null)
            {
                ArchetypeDatabase _archetypesDocument = DocumentService.Instance.GetDocument<ArchetypeDatabase>("ArchetypeDB");

                if(_archetypesDocument != null && _archetypesDocument.Missions != null)
                {
                    List<AchievementData> _achievementData = new List<AchievementData>();

                    // Only mission archetypes flagged as achievements are passed on, each with an
                    // empty reward list and its TotalProgress.
                    foreach (MissionArchetype _missionArchetype in _archetypesDocument.Missions.Values)
                	{
                        if(_missionArchetype.IsAchievement == true)
                        {
                            _achievementData.Add(new AchievementData(_missionArchetype.Id, _missionArchetype.AndroidID, _missionArchetype.IOSID, new List<AchievementData.Reward>(), _missionArchetype.TotalProgress));
                        }
                    }

                    AchievementProxy.Instance.SetAchievementData(_achievementData);
                }
                else
                {
                    Utils.Log("Realizado las comprobaciones despues de crear el profile para los Logros");
                }
            }
            else
            {
                Utils.Log("No se cumple las condiciones para realizar el chequear los datos de los logros , Achievement nulo");
            }
        }

        void CheckLeaderboardDataByServer()
        {
            if(LeaderboardProxy.Instance != null)
            {
                LeaderboardDocument _leaderboardDocument = DocumentService.Instance.GetDocument<LeaderboardDocument>("Leaderboards");

                if (_leaderboardDocument != null && _leaderboardDocument.Leaderboards != null)
                {
                    List<LeaderboardData> _leaderboardData = new List<LeaderboardData>();

                    // Every server leaderboard is passed on with its key and its Android and iOS
                    // IDs, with no filtering.
                    foreach (LeaderboardDocument.Leaderboard _leaderBoard in _leaderboardDocument.Leaderboards)
                    {
                        _leaderboardData.Add(new LeaderboardData(_leaderBoard.Key, _leaderBoard.AndroidId, _leaderBoard.iOS_Id));
                    }

                    LeaderboardProxy.Instance.SetLeaderboardData(_leaderboardData);
                }
                else
                {
                    Utils.Log("Realizado las comprobaciones despues de crear el profile para los Logros");
                }
            }
            else
            {
                Utils.Log("No se cumple las condiciones para realizar el chequear los datos de los logros , Achievement nulo");
            }
        }

        /// <summary>
        /// On Android or iOS, signs in to the platform game service if the player is not signed in
        /// yet. On any other platform this does nothing.
        /// </summary>
        private void CheckGooglePlayOrGameCenterLogin()
        {
            if (Application.platform == RuntimePlatform.Android)
            {
                if (GooglePlayProxy.Instance != null)
                {
                    if (!GooglePlayProxy.Instance.IsSignedIn)
                    {
                        GooglePlayProxy.Instance.Login();
                    }
                }
                else
                {
                    Utils.Log("No se cumple las condiciones para realizar el autologin GooglePlay");
                }
            }
            else if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                if (GameCenterProxy.Instance != null)
                {
                    if (!GameCenterProxy.Instance.IsSignedIn)
                    {
                        GameCenterProxy.Instance.Authenticate();
                    }
                }
                else
                {
                    Utils.Log("No se cumple las condiciones para realizar el autologin GameCenter");
                }
            }
        }

        void OnAssetBundlesLoadCompleted()
        {
            // The null check means raising the event does nothing when it has no subscribers.
            if(OnAssetBundlesLoadCompletedEvent != null)
            {
                OnAssetBundlesLoadCompletedEvent();
            }
        }

        void OnDownloadProgress(float downloadProgress, float downloadProgressBundles)
        {
            if (OnDownloadProgressEvent != null)
            {
                // Arguments are passed in swapped order: subscribers receive bundle progress first
                // and DownloadProgress second.
                OnDownloadProgressEvent(downloadProgressBundles, downloadProgress);
            }
        }

        private enum eState
        {
            Version,
            User,
            AssetBundle,
            Documents
        }
    }
}
