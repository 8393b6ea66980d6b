/*
 * Loads UI screens as scenes through a StreamingManager, keeps them in per-channel stacks and
 * animates the switch between them. LoadScreen starts an async load, and ShowScreen either shows a
 * loaded screen at once or parks the request until OnScreenLoaded runs. Showing pushes the screen
 * onto its channel's stack and starts an in transition for it and an out transition for the screen
 * below. Update advances those transitions each frame. When an out transition ends,
 * HandleTransitionOutEnd either trims the stack or passes a closed screen to CloseScreenInternal
 * for unloading. A channel with a running transition object is busy, and shows sent to it are
 * queued and drained later by Update.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using Framework.Utils.Patterns;
using Framework.IO;

namespace Framework.GUI
{
    public class ScreenManager : Singleton<ScreenManager>
    {
        /// <summary>
        /// How a screen is treated once it has closed and is in no stack: Default defers to
        /// DefaultPersistence, UnloadAlways unloads its scene, and KeepAlways leaves it loaded and
        /// hidden so it can be reused.
        /// </summary>
        public enum PersistenceHint : int
        {
            Default,
            UnloadAlways,
            KeepAlways,
        }

        /// <summary>
        /// Decides what happens to the screens under a newly shown one once the lower screen's out
        /// transition ends: Replace drops the screen directly below, ReplaceAll drops everything
        /// below, and Push keeps them so CloseScreen can return to them.
        /// </summary>
        public enum ShowMode : int
        {
            Replace,
            ReplaceAll,
            Push
        }

        public struct ShowParameters
        {
            /// <summary>
            /// Because this is a struct, new ShowParameters() zero-fills instead of calling the
            /// constructor below. Defaults therefore has channel 0, no offset, no transitions, zero
            /// duration and Mode Replace (the enum's zero value), not the Push that the
            /// constructor's optional argument gives.
            /// </summary>
            public static ShowParameters Defaults = new ShowParameters();
            /// <summary>
            /// Channel is both the key of the stack and the canvas sorting order, so screens on
            /// higher channels draw above those on lower ones.
            /// </summary>
            public int Channel { get { return _channel; } }
            public float OffsetX { get { return _offsetX; } }
            public float OffsetY { get { return _offsetY; } }
            /// <summary>
            /// When this is true and any screen is still loading, the show is deferred until no
            /// load is pending, even if this screen has already loaded.
            /// </summary>
            public bool WaitForAllPendingLoads { get { return _waitForAllPendingLoads; } }
            public ShowMode Mode { get { return _mode; } }
            /// <summary>
            /// TransitionIn animates the screen being shown and TransitionOut animates the one
            /// beneath it; CloseScreen reuses both objects with their roles swapped.
            /// </summary>
            public ScreenTransition TransitionIn { get { return _transitionIn; } }
            public ScreenTransition TransitionOut { get { return _transitionOut; } }
            /// <summary>
            /// Duration in seconds of unscaled time; a duration of zero with a transition object
            /// set ends that transition on the next Update.
            /// </summary>
            public float TransitionDuration { get { return _transitionDuration; } }

            private int _channel;
            private float _offsetX;
            private float _offsetY;
            private bool _waitForAllPendingLoads;
            private ShowMode _mode;
            private ScreenTransition _transitionIn;
            private ScreenTransition _transitionOut;
            private float _transitionDuration;

            public ShowParameters(int channel = 0, float offsetX = 0.0f, float offsetY = 0.0f, bool waitForAllPendingLoads = false, ShowMode mode = ShowMode.Push, float transitionDuration = 0.0f, ScreenTransition transitionIn = null, ScreenTransition transitionOut = null)
            {
                _channel = channel;
                _offsetX = offsetX;
                _offsetY = offsetY;
                _waitForAllPendingLoads = waitForAllPendingLoads;
                _mode = mode;
                _transitionDuration = transitionDuration;
                _transitionIn = transitionIn;
                _transitionOut = transitionOut;
            }
        }

        /// <summary>
        /// Bookkeeping for each loaded controller: the streaming handle that links load and unload
        /// callbacks back to it, and a show request parked while it loads.
        /// </summary>
        private class ScreenEntry
        {
            public int Handle { get { return _handle; } }
            public bool FinishedLoading { get; set; }
            /// <summary>
            /// Whether this load counts toward the loading-screen counter.
            /// </summary>
            public bool ShowLoading { get { return _showLoading; } }

            /// <summary>
            /// Each screen holds only one parked show; a later ShowScreen call overwrites
            /// PendingShowScreenParameters.
            /// </summary>
            public bool HasPendingShowScreen { get; set; }
            public ShowParameters PendingShowScreenParameters { get; set; }
            /// <summary>
            /// Parameters of the most recent show or show request, read by
            /// GetInitialScreenPosition; zero-filled until the first one.
            /// </summary>
            public ShowParameters LastShowScreenParameters { get; set; }
            private int _handle;
            private bool _showLoading;

            public ScreenEntry(int handle, bool showLoading)
            { 
                _handle = handle;
                _showLoading = showLoading;
                FinishedLoading = false;
                HasPendingShowScreen = false;
            }
        }

        /// <summary>
        /// Per-channel state in which the last element of ScreenStack is the top screen. IsBusy is
        /// set while a transition object runs on the channel, and shows arriving during that time
        /// wait in PendingShowScreens.
        /// </summary>
        private class ChannelEntry
        {
            public bool IsBusy { get; set; }
            public List<ShowScreenEntry> ScreenStack { get { return _screenStack; } }
            public Queue<ShowScreenEntry> PendingShowScreens { get { return _pendingShowScreens; } }

            public ChannelEntry() 
            { 
                IsBusy = false;
                _screenStack = new List<ShowScreenEntry>();
                _pendingShowScreens = new Queue<ShowScreenEntry>();
            }

            private List<ShowScreenEntry> _screenStack;
            private Queue<ShowScreenEntry> _pendingShowScreens;
        }

        /// <summary>
        /// One stack or queue entry: a controller with the parameters it was shown with, kept so
        /// that closing can replay its transitions.
        /// </summary>
        private class ShowScreenEntry
        {
            public ScreenController Controller { get { return _controller; } }
            public ShowParameters Parameters { get { return _parameters; } }

            public ShowScreenEntry(ScreenController controller, ShowParameters parameters)
            { 
                _controller = controller;
                _parameters = parameters;
            }

            private ScreenController _controller;
            private ShowParameters _parameters;
        }

        /// <summary>
        /// Progress of one running transition, keyed in _activeTransitions by its controller.
        /// IsCloseTransition marks a screen that is leaving for good; it ends in
        /// CloseScreenInternal rather than in a stack trim.
        /// </summary>
        private class TransitionState
        {
            public ScreenTransition Transition { get { return _transition; } }
            public int Channel { get { return _channel; } }
            public ShowMode Mode { get { return _mode; } }
            public float Duration { get { return _duration; } }
            public bool IsCloseTransition { get { return _isCloseTransition; } }
            public float CurrentTime { get; set; }

            public TransitionState(ScreenTransition transition, int channel, ShowMode mode, float duration, bool isCloseTransition)
            { 
                _transition = transition;
                _channel = channel;
                _mode = mode;
                _duration = duration;
                _isCloseTransition = isCloseTransition;
            }

            private ScreenTransition _transition;
            private int _channel;
            private ShowMode _mode;
            private float _duration;
            private bool _isCloseTransition;
        }

        public delegate void ScreenLoadRequestEventHandler(ScreenController screenController);
        public delegate void ScreenUnloadRequestEventHandler(ScreenController screenController);
        public delegate void ScreenLoadFinishEventHandler(ScreenController screenController);
        public delegate void ScreenTransitionBeginEventHandler(ScreenController screenController, bool isTransitionIn);
        public delegate void ScreenTransitionProgressEventHandler(ScreenController screenController, bool isTransitionIn, float t);
        public delegate void ScreenTransitionEndEventHandler(ScreenController screenController, bool isTransitionIn);

        public event ScreenLoadRequestEventHandler OnScreenLoadRequest;
        public event ScreenUnloadRequestEventHandler OnScreenUnloadRequest;
        public event ScreenLoadFinishEventHandler OnScreenLoadFinish;
        public event ScreenTransitionBeginEventHandler OnScreenTransitionBegin;
        public event ScreenTransitionProgressEventHandler OnScreenTransitionProgress;
        public event ScreenTransitionEndEventHandler OnScreenTransitionEnd;

        /// <summary>
        /// Resolves PersistenceHint.Default for screens and starts as KeepAlways; if it is itself
        /// set to Default, CloseScreenInternal unloads closed screens.
        /// </summary>
        public PersistenceHint DefaultPersistence { get { return _defaultScreenPersistence; } set { _defaultScreenPersistence = value; } }

        /// <summary>
        /// Optional object that is shown while _showLoadingScreenCounter is above zero.
        /// </summary>
        [SerializeField]
        private GameObject _loadingScreenRoot;

        private StreamingManager _streamingManager;
        private GameObject _rootScreens;
        /// <summary>
        /// _screens holds every loaded or loading controller. _screensByType lists the controllers
        /// by the type used to load them, in load order, and keeps an empty list once every screen
        /// of a type has unloaded.
        /// </summary>
        private Dictionary<ScreenController, ScreenEntry> _screens;
        private Dictionary<System.Type, List<ScreenController>> _screensByType;
        private SortedDictionary<int, ChannelEntry> _channels;
        /// <summary>
        /// A controller can have only one running transition, because Dictionary.Add throws
        /// ArgumentException on a second key.
        /// </summary>
        private Dictionary<ScreenController, TransitionState> _activeTransitions;
        /// <summary>
        /// Finished transitions are removed after the loop in UpdateTransitions, because removing
        /// entries from a Dictionary while enumerating it throws.
        /// </summary>
        private List<ScreenController> _transitionsToRemove;
        /// <summary>
        /// Number of loads begun with showLoadingScreen that have not yet finished.
        /// </summary>
        private int _showLoadingScreenCounter;
        private PersistenceHint _defaultScreenPersistence = PersistenceHint.KeepAlways;

        /// <summary>
        /// The streaming manager and every collection are created here, so no other member works
        /// before Awake has run.
        /// </summary>
        public override void Awake()
        {
            base.Awake();

            _streamingManager = new StreamingManager();
            _rootScreens = new GameObject("Screens");
            _screens = new Dictionary<ScreenController, ScreenEntry>();
            _screensByType = new Dictionary<System.Type, List<ScreenController>>();
            _channels = new SortedDictionary<int, ChannelEntry>();
            _activeTransitions = new Dictionary<ScreenController, TransitionState>();
            _transitionsToRemove = new List<ScreenController>();
            _showLoadingScreenCounter = 0;
        }

        /// <summary>
        /// Per-frame order: streaming comes first, so this frame's load and unload callbacks run
        /// before transitions advance; then come transitions, the loading screen and queued shows.
        /// </summary>
        void Update()
        {
            _streamingManager.Update();

            // Unscaled time keeps transitions running when Time.timeScale is zero.
            UpdateTransitions(Time.unscaledDeltaTime);

            // The root's visibility follows the counter each frame, rather than changing at the
            // moment a load starts or finishes.
            if (_loadingScreenRoot != null)
            {
                if (_showLoadingScreenCounter == 0 && _loadingScreenRoot.activeSelf)
                {
                    _loadingScreenRoot.SetActive(false);
                }

                if (_showLoadingScreenCounter > 0 && !_loadingScreenRoot.activeSelf)
                {
                    _loadingScreenRoot.SetActive(true);
                }

                // Reports the furthest progress among screens that asked for the loading screen
                // and are still loading; for example, two such loads at 0.3 and 0.7 report 0.7.
                // Handles that GetProgress does not know are skipped, and nothing is reported if
                // none remain.
                LoadingProgressUpdate loadProgress = _loadingScreenRoot.GetComponent<LoadingProgressUpdate>();
                if (_loadingScreenRoot.activeSelf && loadProgress != null)
                {
                    bool foundLoading = false;
                    float progressMax = 0.0f;
                    foreach (KeyValuePair<ScreenController, ScreenEntry> screenEntry in _screens)
                    {
                        if (!screenEntry.Value.FinishedLoading && screenEntry.Value.ShowLoading)
                        {
                            float progress = 0.0f;
                            if (_streamingManager.GetProgress(screenEntry.Value.Handle, ref progress))
                            {
                                progressMax = Mathf.Max(progressMax, progress);
                                foundLoading = true;
                            }
                        }
                    }

                    if (foundLoading)
                    {
                        loadProgress.OnLoadingProgressUpdate(progressMax);
                    }
                }
            }

            // Starts at most one queued show per channel each frame, and only when that channel is
            // idle; ShowScreenInternal may make the channel busy again, which holds the rest for
            // later frames.
            foreach (KeyValuePair<int, ChannelEntry> channelEntry in _channels)
            {
                if (!channelEntry.Value.IsBusy && channelEntry.Value.PendingShowScreens.Count > 0)
                {
                    ShowScreenEntry entry = channelEntry.Value.PendingShowScreens.Dequeue();
                    if (entry != null)
                    {
                        ShowScreenInternal(entry.Controller, entry.Parameters);
                    }
                }
            }
        }

        // Calculates the screen anchored position from a canvas position
        public static Vector2 GetDialogScreenPosition(Vector3 canvasPosition)
        {
            // Moves the origin from the bottom-left corner to the screen center: (1000, 600) on a
            // 1920x1080 screen gives (40, 60).
            return new Vector2(canvasPosition.x - Screen.width / 2.0f, canvasPosition.y - Screen.height / 2.0f);
        }

        #region Screen Management

        /// <summary>
        /// The controller is created first so its SceneName can name both the GameObject and the
        /// scene to load. The loaded content goes under that object, which sits under the shared
        /// Screens root. Each call loads a new instance, even if one of the type already exists.
        /// </summary>
        public T LoadScreen<T>(bool showLoadingScreen = false) where T : ScreenController, new()
        {
            GameObject gameObject = new GameObject();
            gameObject.transform.parent = _rootScreens.transform;
            T screenController = gameObject.AddComponent<T>();
            gameObject.name = screenController.SceneName;

            if (OnScreenLoadRequest != null) { OnScreenLoadRequest(screenController); }

            // The returned handle is the only link between the streaming callbacks and this
            // controller, found again through GetScreenControllerByHandle.
            int handle = _streamingManager.LoadAsync(screenController.SceneName, gameObject, new StreamingTypes.OnLoad(OnScreenLoaded));

            ScreenEntry screenEntry = new ScreenEntry(handle, showLoadingScreen);
            _screens.Add(screenController, screenEntry);
            if (!_screensByType.ContainsKey(typeof(T)))
            {
                _screensByType.Add(typeof(T), new List<ScreenController>());
            }
            _screensByType[typeof(T)].Add(screenController);

            // Balanced by the decrement at the end of OnScreenLoaded.
            if (showLoadingScreen)
            {
                _showLoadingScreenCounter++;
            }
            
            return screenController;
        }

        /// <summary>
        /// Returns the first registered screen of the type whether or not it has finished loading;
        /// showLoadingScreen only matters when a new load starts.
        /// </summary>
        public T LoadOrGetScreen<T>(bool showLoadingScreen = false) where T : ScreenController, new()
        {
            T screen = GetScreen<T>();
            if (screen != null)
            {
                return screen;
            }
            return LoadScreen<T>(showLoadingScreen);
        }

        public bool HasScreenFinishedLoading(ScreenController screenController)
        {
            if (!_screens.ContainsKey(screenController))
            {
                return false;
            }

            return _screens[screenController].FinishedLoading;
        }

        public bool IsScreenValid(ScreenController screenController)
        {
            return _screens.ContainsKey(screenController);
        }

        public T GetScreen<T>() where T : ScreenController 
        {
            return GetScreen(typeof(T)) as T;
        }

        /// <summary>
        /// Returns the first screen of the type still registered, in load order, or null when none
        /// was loaded or all of them have unloaded.
        /// </summary>
        public ScreenController GetScreen(System.Type t)
        {
            if (!_screensByType.ContainsKey(t)) { return null; }
            if (_screensByType[t].Count == 0) { return null; }
            return _screensByType[t][0];
        }

        /// <summary>
        /// Scans every screen; bOnlyActive keeps only those whose GameObject is active, which a
        /// loaded screen is not until it has been shown.
        /// </summary>
        public ScreenController[] GetScreensByScene(string scene, bool bOnlyActive = false)
        {
            List<ScreenController> results = new List<ScreenController>(_screens.Count);
            foreach (ScreenController screen in _screens.Keys)
            {
                if (screen.SceneName==scene)
                {
                    if (bOnlyActive)
                    {
                        if (screen.gameObject.activeSelf)
                        {
                            results.Add(screen);
                        }
                    }
                    else
                    {
                        results.Add(screen);
                    }
                }
            }

            return results.ToArray();
        }

        public T[] GetScreens<T>() where T : ScreenController
        {
            ScreenController[] screens = GetScreens(typeof(T));
            return screens == null ? null : screens.OfType<T>().ToArray();
        }

        /// <summary>
        /// Returns null if the type was never loaded, but an empty array once every screen of it
        /// has unloaded, because its list stays in _screensByType.
        /// </summary>
        public ScreenController[] GetScreens(System.Type t)
        {
            if (!_screensByType.ContainsKey(t)) { return null; }
            return _screensByType[t].ToArray();
        }

        /// <summary>
        /// Returns false only for a controller that is not in _screens. A loaded screen already on
        /// top of its channel is left as it is; otherwise it is shown, or queued if the channel is
        /// busy. A screen still loading, or a show told to wait while any load is pending, is
        /// parked for OnScreenLoaded; true is returned in either case, before anything is visible.
        /// </summary>
        public bool ShowScreen(ScreenController screenController, ShowParameters parameters)
        {
            if (!IsScreenValid(screenController))
            {
                // Using a screen controller that has not been loaded or has already been unloaded
                return false;
            }
            
            ScreenEntry screenEntry = _screens[screenController];
            // Waiting applies only while some load, of any screen, is still unfinished.
            bool waitForAllLoads = parameters.WaitForAllPendingLoads && AreScreenLoadsPending();
            
            if (screenEntry.FinishedLoading && !waitForAllLoads)
            {
                // Check if the screen we are displaying is already present in the current channel
                // if it is, we do not want to animate anything further and we just pretend to show
                // the screen.
                if (_channels.ContainsKey(parameters.Channel))
                {
                    int stackSize = _channels[parameters.Channel].ScreenStack.Count;
                    if (stackSize > 0 && _channels[parameters.Channel].ScreenStack[stackSize-1].Controller == screenController)
                    {
                        return true;
                    }
                }
                
                return ShowScreenInternal(screenController, parameters);
            }
            else
            {
                // Overwrites any earlier parked request for this screen.
                screenEntry.HasPendingShowScreen = true;
                screenEntry.PendingShowScreenParameters = parameters;
                screenEntry.LastShowScreenParameters = parameters;
            }
            
            return true;
        }

        public bool IsScreenVisible<T>() where T : ScreenController
        {
            T screenController = GetScreen<T>();
            if (screenController != null)
            {
                return screenController.gameObject.activeSelf;
            }
            
            return false;
        }

        /// <summary>
        /// Throws KeyNotFoundException for a controller not in _screens, and gives (0, 0, 0) if the
        /// screen was never shown.
        /// </summary>
        public Vector3 GetInitialScreenPosition(ScreenController screenController)
        {
            float x = _screens[screenController].LastShowScreenParameters.OffsetX;
            float y = _screens[screenController].LastShowScreenParameters.OffsetY;
            return new Vector3(x, y, 0);
        }

        /// <summary>
        /// Searches channels in ascending key order, because _channels is sorted, and returns the
        /// first channel holding the controller anywhere in its stack, or -1 if none does.
        /// </summary>
        public int GetScreenChannel(ScreenController screenController)
        {
            foreach (KeyValuePair<int, ChannelEntry> channel in _channels)
            {
                foreach (ShowScreenEntry showScreenEntry in channel.Value.ScreenStack)
                {
                    if (showScreenEntry.Controller == screenController)
                    {
                        return channel.Key;
                    }
                }
            }

            return -1;
        }

        /// <summary>
        /// Either cancels a parked show or pops the top of the channel's stack. The popped screen
        /// plays an out transition and, when that ends, goes to CloseScreenInternal; the screen
        /// below, if any, plays an in transition. Returns false when the channel is unknown, empty
        /// or busy; a busy channel does not queue the close, so the caller has to call again.
        /// </summary>
        public bool CloseScreen(int channel, ScreenTransition transitionOverride = null, float transitionDurationOverride = 0.0f)
        {
            // A show on this channel still waiting for its screen's load is what the close undoes
            // (a loading screen shown and hidden again before it has loaded).
            foreach (ScreenEntry screenEntry in _screens.Values)
            {
                // Cancels only the first matching parked show in dictionary order, and leaves the
                // stack untouched.
                if (screenEntry.HasPendingShowScreen && screenEntry.PendingShowScreenParameters.Channel == channel)
                {
                    screenEntry.HasPendingShowScreen = false;
                    return true;
                }
            }

            if (_channels.ContainsKey(channel))
            { 
                if (_channels[channel].IsBusy)
                {
                    return false;
                }

                int stackSize = _channels[channel].ScreenStack.Count;
                if (stackSize > 0)
                {
                    ShowScreenEntry currentScreenEntry = _channels[channel].ScreenStack[stackSize - 1];
                    ShowScreenEntry previousScreenEntry = null;
                    // The popped screen's own show parameters supply the transitions, the duration
                    // and the channel.
                    ShowParameters parameters = currentScreenEntry.Parameters;

                    // If there was at least one screen in the stack, let's make the previous one
                    // fade in.
                    if (stackSize > 1)
                    {
                        previousScreenEntry = _channels[channel].ScreenStack[stackSize - 2];
                    }

                    // Called before the transitions start, while the screen is still active.
                    currentScreenEntry.Controller.OnScreenClose();

                    // Remove the old screen from the stack
                    _channels[channel].ScreenStack.RemoveAt(stackSize - 1);

                    // We've been asked to a none standard close transition
                    if (transitionOverride == null)
                    {
                        // The object that brought this screen in runs again with isTransitionIn
                        // false, so it plays in reverse, with t going from 1 to 0.
                        CreateTransition(currentScreenEntry.Controller, parameters.TransitionIn, false, parameters.Channel, parameters.TransitionDuration, parameters.Mode, true);
                    }
                    else
                    {
                        // The override uses transitionDurationOverride, whose default of 0
                        // finishes the transition on the next Update.
                        CreateTransition(currentScreenEntry.Controller, transitionOverride, false, parameters.Channel, transitionDurationOverride, parameters.Mode, true);
                    }         

                    if (previousScreenEntry != null)
                    {
                        // Likewise, the out object applied to the lower screen when the popped one
                        // was shown now brings the lower screen back in; the lower screen keeps
                        // its own mode.
                        CreateTransition(previousScreenEntry.Controller, parameters.TransitionOut, true, parameters.Channel, parameters.TransitionDuration, previousScreenEntry.Parameters.Mode, false);
                    }

                    return true;
                }
            }
            
            return false;
        }

        /// <summary>
        /// Pops every screen off one channel without checking IsBusy. Active screens get a close
        /// transition, or an immediate one when useCloseTransitions is false, and either way still
        /// pass through CloseScreenInternal. Inactive screens are unloaded directly. Always returns
        /// true, even for an unknown channel.
        /// </summary>
        public bool CloseAllScreens(int channel, bool useCloseTransitions = true, ScreenTransition transitionOverride = null, float transitionDurationOverride = 0.0f)
        {
            if (_channels.ContainsKey(channel))
            {
                while (_channels[channel].ScreenStack.Count > 0)
                {
                    int stackSize = _channels[channel].ScreenStack.Count;
                    ShowScreenEntry screenEntry = _channels[channel].ScreenStack[stackSize - 1];

                    // Works from the top down, so each screen is told it is closing before the one
                    // beneath it.
                    screenEntry.Controller.OnScreenClose();

                    // Remove the old screen from the stack
                    _channels[channel].ScreenStack.RemoveAt(stackSize - 1);

                    // If this was an active screen
                    if (screenEntry.Controller.gameObject.activeSelf && useCloseTransitions)
                    {
                        // We've been asked to a none standard close transition
                        if (transitionOverride == null)
                        {
                            CreateTransition(screenEntry.Controller, screenEntry.Parameters.TransitionIn, false, channel, screenEntry.Parameters.TransitionDuration, screenEntry.Parameters.Mode, true);
                        }
                        else
                        {
                            CreateTransition(screenEntry.Controller, transitionOverride, false, channel, transitionDurationOverride, screenEntry.Parameters.Mode, true);
                        }
                    }
                    else if (screenEntry.Controller.gameObject.activeSelf)
                    {
                        // Force unload
                        CreateTransition(screenEntry.Controller, null, false, channel, 0.0f, screenEntry.Parameters.Mode, true);
                    }
                    else
                    {
                        // An inactive screen is unloaded at once, bypassing CloseScreenInternal
                        // along with its persistence and stack checks.
                        _streamingManager.Unload(_screens[screenEntry.Controller].Handle, new StreamingTypes.OnUnload(OnScreenUnload));
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Empties every channel, can destroy every controller's GameObject immediately, and then
        /// forgets all screens, channels, transitions and the loading counter. Unload callbacks
        /// that arrive after this find no controller for their handle and return without effect.
        /// </summary>
        public bool CloseAllScreens(bool useCloseTransitions = true, ScreenTransition transitionOverride = null, float transitionDurationOverride = 0.0f, bool destroyAllScreens = false)
        {
            List<int> channelList = _channels.Keys.ToList();
            
            foreach(int channel in channelList)
            {
                // Every screen closes at once, whatever the transition arguments ask: the
                // transitions are cleared below, so a close transition started here would never
                // end, and its screen never unload.
                CloseAllScreens(channel, false);
            }
            
            if(destroyAllScreens) // Try to destroy all the controllers
            {
                List<ScreenController> controllerList = _screens.Keys.ToList();

                for (int i        = 0; i < controllerList.Count; i++)
                {
                    // DestroyImmediate removes the objects during this call instead of at the end
                    // of the frame.
                    UnityEngine.Object.DestroyImmediate(controllerList[i].gameObject);
                }
            }
            
            _screens.Clear();
            _screensByType.Clear();
            _channels.Clear();
            _activeTransitions.Clear();
            _showLoadingScreenCounter = 0;
            _transitionsToRemove.Clear();
            
            return true;
        }

        /// <summary>
        /// Returns false for an unknown channel.
        /// </summary>
        public bool IsBusyScreenChannel(int channel)
        {
            if (_channels.ContainsKey(channel))
            {
                return _channels[channel].IsBusy;
            }
            
            return false;
        }

        /// <summary>
        /// Returns true while any channel is busy or has queued shows, or while any screen is still
        /// loading or has a parked show.
        /// </summary>
        public bool IsInTransitionOrLoadingState()
        {
            // _channels is null only before Awake has run.
            if (_channels != null)
            {
                foreach (KeyValuePair<int, ChannelEntry> channelEntry in _channels)
                {
                    if (channelEntry.Value.IsBusy || channelEntry.Value.PendingShowScreens.Count > 0)
                    {
                        return true;
                    }
                }
            }
            
            foreach (KeyValuePair<ScreenController, ScreenEntry> screenEntry in _screens)
            {
                if (!screenEntry.Value.FinishedLoading || screenEntry.Value.HasPendingShowScreen)
                {
                    return true;
                }
            }

            return false;
        }

        #endregion

        #region Streaming Callbacks
        /// <summary>
        /// Streaming callback for a finished load. It finds the screen's view, hides the screen's
        /// root and marks it loaded, then runs the load notifications and any parked shows. A
        /// parked show starts here unless it waits for all loads and some are still pending; once
        /// none are pending, every loaded screen with a parked show is started.
        /// </summary>
        private void OnScreenLoaded(int handle, List<GameObject> roots)
        {
            ScreenController screenController = GetScreenControllerByHandle(handle);
            // An unknown handle, such as one from before CloseAllScreens cleared _screens, is
            // ignored.
            if (screenController == null)
            {
                return;
            }

            ScreenEntry screenEntry = _screens[screenController];
            screenController.View = Framework.Utils.Scene.SearchForComponentByGameObject<ScreenView>(screenController.gameObject);
            // Loaded content stays hidden until a show activates it.
            screenController.gameObject.SetActive(false);
            screenEntry.FinishedLoading = true;

            // Without a ScreenView the screen stays loaded and hidden, and no parked show starts,
            // because showing needs the view's canvases.
            if (screenController.View == null)
            {
                return;
            }

            screenController.View.OnFinishedLoading(screenController);
            screenController.OnScreenLoaded();

            if (OnScreenLoadFinish != null) { OnScreenLoadFinish(screenController); }

            // Computed after FinishedLoading is set, so this screen no longer counts as pending.
            bool areScreenLoadsPending = AreScreenLoadsPending();
            bool waitForAllLoads = (screenEntry.PendingShowScreenParameters.WaitForAllPendingLoads && areScreenLoadsPending);

            if (screenEntry.HasPendingShowScreen && !waitForAllLoads)
            {
                ShowScreenInternal(screenController, screenEntry.PendingShowScreenParameters);
                screenEntry.HasPendingShowScreen = false;
            }

            // A copy is iterated so that changes to _screens during the shows do not break this
            // enumeration.
            Dictionary<ScreenController, ScreenEntry> allScreens = new Dictionary<ScreenController, ScreenEntry>(_screens);

            // Example: A and B are loading, and A's show waits for all loads. When A finishes, B
            // is still pending, so A stays parked; when B finishes, nothing is pending and this
            // loop shows A.
            if (!areScreenLoadsPending)
            {
                foreach (KeyValuePair<ScreenController, ScreenEntry> screen in allScreens)
                {
                    if (screen.Value.FinishedLoading && screen.Value.HasPendingShowScreen)
                    {
                        ShowScreenInternal(screen.Key, screen.Value.PendingShowScreenParameters);
                        screen.Value.HasPendingShowScreen = false;
                    }
                }
            }

            // Once the counter reaches zero, Update hides the loading root.
            if (screenEntry.ShowLoading)
            {
                _showLoadingScreenCounter--;
            }
        }

        /// <summary>
        /// Streaming callback for a finished unload. It notifies listeners, drops the controller
        /// from both lookups, and destroys its GameObject, which GameObject.Destroy does at the end
        /// of the frame.
        /// </summary>
        private void OnScreenUnload(string instanceName, int handle)
        {
            ScreenController screenController = GetScreenControllerByHandle(handle);
            if (screenController == null)
            {
                return;
            }

            if (OnScreenUnloadRequest != null) { OnScreenUnloadRequest(screenController); }
            
            screenController.OnScreenDestroy();
            _screens.Remove(screenController);
            if (_screensByType.ContainsKey(screenController.GetType()))
            {
                _screensByType[screenController.GetType()].Remove(screenController);
            }

            GameObject.Destroy(screenController.gameObject);
        }
        #endregion

        #region Internal functions
        /// <summary>
        /// Returns the first controller whose entry holds the handle, or null.
        /// </summary>
        private ScreenController GetScreenControllerByHandle(int handle)
        {
            foreach(KeyValuePair<ScreenController, ScreenEntry> screenPair in _screens)
            {
                if (screenPair.Value.Handle == handle)
                {
                    return screenPair.Key;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns true if the controller is anywhere in any channel's stack, not only on top.
        /// </summary>
        private bool IsScreenPresentInStacks(ScreenController screenController)
        {
            foreach(KeyValuePair<int, ChannelEntry> channel in _channels)
            {
                foreach(ShowScreenEntry screenEntry in channel.Value.ScreenStack)
                {
                    if (screenEntry.Controller == screenController)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Returns true while any registered screen has not finished loading.
        /// </summary>
        private bool AreScreenLoadsPending()
        {
            foreach (KeyValuePair<ScreenController, ScreenEntry> screen in _screens)
            {
                if (!screen.Value.FinishedLoading)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Creates the channel on first use. On a busy channel the show is queued for Update and
        /// true is returned. Otherwise the screen is positioned, its canvases are sorted and it is
        /// pushed onto the stack; the screen below, if any, gets the out transition and the new
        /// screen gets the in transition.
        /// </summary>
        private bool ShowScreenInternal(ScreenController screenController, ShowParameters parameters)
        {
            if (!_channels.ContainsKey(parameters.Channel))
            {
                _channels.Add(parameters.Channel, new ChannelEntry());
            }
            else if (_channels[parameters.Channel].IsBusy)
            {
                _channels[parameters.Channel].PendingShowScreens.Enqueue(new ShowScreenEntry(screenController, parameters));
                return true;
            }

            _screens[screenController].LastShowScreenParameters = parameters;
            // The offsets become the world position, with z set to 0.
            screenController.gameObject.transform.position = new Vector3(parameters.OffsetX, parameters.OffsetY);

            foreach (UnityEngine.Canvas canvas in screenController.View.GetCanvasList())
            {
                // The sorting order equals the channel, so a screen on channel 2 draws over one on
                // channel 1.
                canvas.sortingOrder = parameters.Channel;
            }

            // If there was at least one screen in the stack, let's make the previous one
            // fade out.
            ScreenController previousScreeController = null;
            int stackSize = _channels[parameters.Channel].ScreenStack.Count;
            // The new entry is pushed before both transitions start, so the out transition's end,
            // at once when there is no transition, sees it on top.
            _channels[parameters.Channel].ScreenStack.Add(new ShowScreenEntry(screenController, parameters));
            if (stackSize > 0)
            {
                previousScreeController = _channels[parameters.Channel].ScreenStack[stackSize - 1].Controller;
                // The lower screen's out transition carries the new screen's mode, so when it ends
                // that mode decides whether the lower screen stays in the stack (Push) or is
                // removed (Replace or ReplaceAll).
                CreateTransition(previousScreeController, parameters.TransitionOut, false, parameters.Channel, parameters.TransitionDuration, parameters.Mode);
            }

            CreateTransition(screenController, parameters.TransitionIn, true, parameters.Channel, parameters.TransitionDuration, parameters.Mode);

            return true;
        }

        /// <summary>
        /// Runs when a close transition ends. A screen still in any stack, such as one pushed twice
        /// or also shown on another channel, is kept; otherwise its persistence hint decides
        /// whether it unloads.
        /// </summary>
        private void CloseScreenInternal(int channel, ScreenController screenController)
        {
            if (IsScreenPresentInStacks(screenController))
            {
                return;
            }

            PersistenceHint persistence = screenController.Persistence;
            if (persistence == PersistenceHint.Default)
            {
                // If the manager default is also Default, the first case below unloads the screen.
                persistence = _defaultScreenPersistence;
            }
            
            switch(persistence)
            {
                case PersistenceHint.Default:
                    _streamingManager.Unload(_screens[screenController].Handle, new StreamingTypes.OnUnload(OnScreenUnload));
                    break;
                case PersistenceHint.UnloadAlways:
                    _streamingManager.Unload(_screens[screenController].Handle, new StreamingTypes.OnUnload(OnScreenUnload));
                    break;
                case PersistenceHint.KeepAlways:
                default:
                    break;
            }
        }

        /// <summary>
        /// Starts one direction of a screen change: the screen loses focus and is told the
        /// transition begins. With a transition object, its state is registered for
        /// UpdateTransitions and the channel becomes busy, so the channel must already exist in
        /// _channels. Without one, the end steps run at once: focus returns only on the in side,
        /// the screen is activated or deactivated, and an out side goes straight to
        /// HandleTransitionOutEnd.
        /// </summary>
        private void CreateTransition(ScreenController screenController, ScreenTransition transition, bool isTransitionIn, int channel, float duration, ShowMode mode, bool isCloseTransition = false)
        {
            // A null controller does nothing.
            if (screenController != null)
            {
                screenController.OnTransitionBegin(isTransitionIn);
                screenController.OnFocus(false);

                if (OnScreenTransitionBegin != null) { OnScreenTransitionBegin(screenController, isTransitionIn); }

                if (transition != null)
                {
                    transition.ConfigureTransition(screenController, isTransitionIn);
                    transition.BeginTransition();

                    TransitionState state = new TransitionState(transition, channel, mode, duration, isCloseTransition);
                    state.CurrentTime = 0.0f;
                    _activeTransitions.Add(screenController, state);

                    _channels[channel].IsBusy = true;
                }
                else // There is no transition
                {
                    screenController.OnFocus(isTransitionIn);
                    screenController.OnTransitionEnd(isTransitionIn);
                    if (OnScreenTransitionEnd != null) { OnScreenTransitionEnd(screenController, isTransitionIn); }
                    
                    screenController.ActivateScreen(isTransitionIn);

                    if (!isTransitionIn)
                    {
                        HandleTransitionOutEnd(channel, screenController, mode, isCloseTransition);
                    }
                }
            }
        }

        /// <summary>
        /// Advances every running transition by deltaTime. Progress t is elapsed time over
        /// duration, clamped to 0..1 and reversed for out transitions: with a duration of 0.5 and
        /// 0.2 elapsed, an in transition gets 0.4 and an out one gets 0.6. On the frame the time
        /// reaches the duration, the final value (1 for in, 0 for out) is applied with bLastFrame
        /// true, the end callbacks run, and the entry is queued for removal.
        /// </summary>
        private void UpdateTransitions(float deltaTime)
        {
            foreach (KeyValuePair<ScreenController, TransitionState> state in _activeTransitions)
            {
                TransitionState currentState = state.Value;

                currentState.CurrentTime += deltaTime;

                // Transition finished
                if (currentState.CurrentTime >= currentState.Duration)
                {
                    // The direction comes from the transition object, as set by
                    // ConfigureTransition.
                    bool isTransitionIn = currentState.Transition.IsTransitionIn;

                    float t = (isTransitionIn) ? 1.0f : 0.0f;
                    currentState.Transition.DoTransition(t, true);

                    if (OnScreenTransitionProgress != null) { OnScreenTransitionProgress(state.Key, isTransitionIn, t); }

                    state.Key.OnFocus(isTransitionIn);
                    state.Key.OnTransitionEnd(isTransitionIn);
                    if (OnScreenTransitionEnd != null) { OnScreenTransitionEnd(state.Key, isTransitionIn); }

                    _transitionsToRemove.Add(state.Key);

                    if (!isTransitionIn)
                    {
                        // An out transition then trims the stack or closes the screen, using the
                        // controller the transition object was configured for.
                        HandleTransitionOutEnd(currentState.Channel, currentState.Transition.ScreenControl, currentState.Mode, currentState.IsCloseTransition);
                    }

                    if (_channels.ContainsKey(currentState.Channel))
                    {
                        // The channel becomes idle as soon as one of its transitions ends. The
                        // pair started by ShowScreenInternal share one duration and start
                        // together, so both end in the same Update.
                        _channels[currentState.Channel].IsBusy = false;
                    }
                }
                else
                {
                    float t = currentState.CurrentTime / currentState.Duration;
                    t = Mathf.Clamp01(t);

                    t = (currentState.Transition.IsTransitionIn) ? t : 1.0f - t;
                        
                    currentState.Transition.DoTransition(t, false);

                    if (OnScreenTransitionProgress != null) { OnScreenTransitionProgress(state.Key, currentState.Transition.IsTransitionIn, t); }
                }
            }

            foreach (ScreenController screenController in _transitionsToRemove)
            {
                _activeTransitions.Remove(screenController);
            }
            _transitionsToRemove.Clear();
        }

        /// <summary>
        /// Runs when a screen's out side finishes. With Replace, stack [A] plus B gives [A, B], and
        /// when A's out transition ends, index Count-2 (A) is removed, leaving [B]. With
        /// ReplaceAll, [A, B, C] plus D, then C's out transition ends and RemoveRange(0, 3) leaves
        /// [D]. Push leaves the stack alone. Removed screens are not passed to CloseScreenInternal,
        /// so they stay loaded.
        /// </summary>
        private void HandleTransitionOutEnd(int channel, ScreenController screenController, ShowMode mode, bool isCloseTransition = false)
        {
            // The channel may be gone after CloseAllScreens cleared _channels.
            if (!_channels.ContainsKey(channel)) { return; }
            ChannelEntry channelEntry = _channels[channel];

            if (isCloseTransition)
            {
                CloseScreenInternal(channel, screenController);
            }
            else if (mode == ShowMode.Replace)
            {
                if (channelEntry.ScreenStack.Count > 1)
                {
                    // Remove the next to last screen (this is the previous screen)
                    channelEntry.ScreenStack.RemoveAt(channelEntry.ScreenStack.Count - 2);
                }
            }
            else if (mode == ShowMode.ReplaceAll)
            {
                if (channelEntry.ScreenStack.Count > 1)
                {
                    // Remove the all previous screens, keeping the last one 
                    // (this is the one that was unloaded last frame)
                    channelEntry.ScreenStack.RemoveRange(0, channelEntry.ScreenStack.Count-1);
                }
            }
        }

        #endregion

    }
}
