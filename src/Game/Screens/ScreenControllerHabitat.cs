/*
 * Runs the close-up screen for one habitat. A food truck drives in, then the player feeds animals
 * by tapping their selection disks, which throws a food chunk along a short arc. The screen also
 * fills per-animal header panels, an info panel with fusion, set-free, max-level and
 * move-to-inventory actions, and a rewarded-video bonus bar. Each feed is applied locally at once
 * and added to a per-animal deferred record. Update's ComputeDeferredFeed sends one FeedAnimalTask
 * per animal once FoodServerDeferredTime passes with no further feeding. SetAnimals must run
 * before activation, because OnScreenActivate and Update read the habitat and animal behaviours it
 * stores.
 */
using Framework.GUI;
using Framework.GUI.Controller;
using UnityEngine;
using UnityEngine.EventSystems;
using Framework.Localize;
using System;
using System.Collections.Generic;
using Framework.IO.DocumentService;
using Framework.Utils.Patterns;
using Framework.Utils.Tasks;
using Game.Docs.Shared;
using Framework.Containers;
using Game.Docs.Shared.Archetypes;
using Game.Tasks;
using Framework.Analytics;
using Framework.Audio;
using Framework.Utils;
using Framework.Strings;

namespace Game.Screens
{
    /// <summary>
    /// Persistence returns KeepAlways. OnScreenActivate resets the truck, drag, fusion-panel and
    /// deferred-feed fields on each activation, so a reused instance starts every visit from the
    /// same timeline and input state.
    /// </summary>
    public class ScreenControllerHabitat : ScreenController
    {
        /// <summary>
        /// SetAnimalTickActive looks for a child object with this name under each header panel's
        /// parent, and uses it to mark the animals picked for fusion.
        /// </summary>
        const string AnimalTickObjectName = "Image_Tick";

        /// <summary>
        /// Set while a move-to-inventory request is in flight, so repeated clicks do not queue a
        /// second request. Task_UpdateMoveToInventoryEditionOnTaskEnded clears it whatever the
        /// result.
        /// </summary>
        bool _storingAnimal = false;
        public override string SceneName { get { return "Scr_Habitat"; } }
        public override ScreenManager.PersistenceHint Persistence { get { return ScreenManager.PersistenceHint.KeepAlways; } }
        public override string AudioName { get { return string.Empty; } }
        public override bool AudioOverrides { get { return false; } }
        public override string WorldCameraName { get { return string.Empty; } }

        /// <summary>
        /// Looks the screen up through ScreenManager on every access instead of caching a
        /// reference.
        /// </summary>
        public static ScreenControllerHabitat Controller
        {
            get { return ScreenManager.Instance.GetScreen<ScreenControllerHabitat>(); }
        }

        /// <summary>
        /// Assigned in OnScreenLoaded. Update checks it for null, but the focus, activation and
        /// button handlers dereference it directly, so they assume the screen has loaded.
        /// </summary>
        ScreenViewHabitat _view;
        /// <summary>
        /// The habitat on show, stored by SetAnimals. Most methods cast it to HabitatBehaviour and
        /// read BuildingInstance from it again instead of using _habitatInstance.
        /// </summary>
        PlaceableBehaviour _placeableBehaviour;
        /// <summary>
        /// Snapshot of the placeables taken at activation. All of them except _placeableBehaviour
        /// are hidden, and OnScreenDeactivate re-enables every entry still in the list.
        /// </summary>
        List<PlaceableBehaviour> _placeableBehavioursScene;

        /// <summary>
        /// Holds the animal GameObjects of the habitat. Slot i here is expected to match
        /// _selectionDisks[i], FeedAnimalsPanel[i], HeaderAnimalPanels[i] and index i of the
        /// habitat's animal list.
        /// </summary>
        AnimalBehaviour _animalBehaviour;
        /// <summary>
        /// The instance passed to SetAnimals. Feed, max-level, video and button code use it, while
        /// other code reads the behaviour's BuildingInstance.
        /// </summary>
        HabitatInstance _habitatInstance;

        /// <summary>
        /// Last pointer position in screen space. Its z is replaced with FoodChunkZ so that
        /// ScreenToWorldPoint places the chunk at that depth in front of the 3D GUI camera. The
        /// value is kept from the previous frame when no pointer is down.
        /// </summary>
        Vector3 _mouseClickOrTouchPos;
        /// <summary>
        /// Free-drag mode. While it and _animalBehaviour are set, the chunk follows the pointer and
        /// is dropped when the pointer stops counting as a click.
        /// </summary>
        bool _isDraggingFood;
        /// <summary>
        /// The pooled chunk currently in flight or being dragged. NewFoodChunk and ReleaseFoodChunk
        /// must be called in pairs on it, because they scale it up and back down.
        /// </summary>
        GameObject _foodChunk;

        /// <summary>
        /// Seconds since activation. Drives the truck's hold, drive-in and arrival phases.
        /// </summary>
        float _activationTimer = 0f;
        /// <summary>
        /// Set once per visit when the truck has arrived. This is the point at which the info
        /// panels, header panels and feeding are switched on.
        /// </summary>
        bool _showPanelsWaitFinished = false;
        /// <summary>
        /// Set by the exit button. From then on Update runs the drive-out animation instead of the
        /// arrival one.
        /// </summary>
        bool _truckExitStarted = false;
        /// <summary>
        /// Set when the drive-out finishes, so closing the overlay and the follow-up actions happen
        /// only once.
        /// </summary>
        bool _truckExited = false;
        /// <summary>
        /// Seconds since the exit started. Each visit starts it at zero.
        /// </summary>
        float _truckExitTimer = 0f;
        Animator _truckAnimator;
        /// <summary>
        /// Keeps the Breaking trigger from firing on every frame of the drive-in.
        /// </summary>
        bool _truckBreak = false;

        /// <summary>
        /// Re-armed on any frame with no qualifying click and cleared when a throw starts. Holding
        /// the pointer down therefore starts at most one throw until it is released.
        /// </summary>
        bool _bCanDragAutomatically = false;
        bool _isAutomaticDraggingFood = false;
        /// <summary>
        /// Start and end of the throw arc, both in world space and computed when the throw begins.
        /// </summary>
        Vector3 _automaticFoodDragStartPos = Vector3.zero;
        Vector3 _automaticFoodDragEndPos = Vector3.zero;
        /// <summary>
        /// Unit up vector of the 3D GUI camera. It is scaled by a sine bump to lift the chunk into
        /// an arc.
        /// </summary>
        Vector3 _automaticFoodCurveVector = Vector3.zero;
        float _automaticFoodDragStartTime = 0.0f;
        /// <summary>
        /// Slot whose animal is fed when the throw lands. While a throw is being picked, the
        /// selection loop also uses it as a counter.
        /// </summary>
        int _automaticFoodDragAnimalSlot = 0;
        /// <summary>
        /// Index of the animal GameObject that gets the eating animation. It is set to the same
        /// slot as _automaticFoodDragAnimalSlot.
        /// </summary>
        int _automaticFoodDragAnimalIndex = 0;

        public List<Vector3> _animalOriginalRotation;

        /// <summary>
        /// First animal picked for fusion. While it is non-null the screen is in fusion selection
        /// mode (IsSelectionFusion), and header clicks choose the partner.
        /// </summary>
        AnimalInstance _animalFusion1;
        /// <summary>
        /// Second animal picked for fusion. It is set by a header click and sent with the first in
        /// AnimalFusionTask.
        /// </summary>
        AnimalInstance _animalFusion2;
        /// <summary>
        /// Ticket cost shown on the max-level confirmation. It is kept so the analytics event sent
        /// on success can report it.
        /// </summary>
        int _maximizeLevelCost;

        /// <summary>
        /// Four selection disks, created once and reused across visits. The index of each disk is
        /// the animal slot it marks.
        /// </summary>
        List<GameObject> _selectionDisks;
        /// <summary>
        /// Animal shown in the info panel, and the target of the set-free, max-level, fusion and
        /// move-to-inventory actions. AnimalInfoPanelCloseClicked sets it back to null.
        /// </summary>
        AnimalInstance _animalInfoAnimalInstanceShown = null;
        /// <summary>
        /// Master gate for pointer handling in Update. It is false until the truck arrives and
        /// again after the exit starts.
        /// </summary>
        bool _bCanFeed = false;

        /// <summary>
        /// Set by the locked button. Once the truck has driven out, Update opens the services
        /// screen for the CarerCenter building.
        /// </summary>
        bool _gotoVeterinary = false;


        /// <summary>
        /// Per-animal batch of local feeds not yet sent to the server. Food and TimesFed are what
        /// FeedAnimalServer reports, and Timer measures the quiet time since the last feed.
        /// </summary>
        class DeferredAnimalFeedInfo
        {
            /// <summary>
            /// Food added locally since the last send. FeedAnimalServer sets it back to zero.
            /// </summary>
            float _fFoodAccumulated = 0.0f;
            /// <summary>
            /// Seconds without a new feed. ComputeDeferredFeed increases it, and FeedAnimal and
            /// FeedAnimalServer set it to zero.
            /// </summary>
            float _fFoodServerTimer = 0.0f;
            /// <summary>
            /// Number of feeds folded into the current batch.
            /// </summary>
            int _timesFed = 0;

            public DeferredAnimalFeedInfo()
            {
            }

            public float Food
            {
                get { return _fFoodAccumulated; }
                set { _fFoodAccumulated = value; }
            }

            public float Timer
            {
                get { return _fFoodServerTimer; }
                set { _fFoodServerTimer = value; }
            }

            public int TimesFed
            {
                get { return _timesFed; }
                set { _timesFed = value; }
            }

            /// <summary>
            /// Mathf.Approximately is used instead of an exact compare. After FeedAnimalServer
            /// zeroes Food this is false, so the record stays idle until the next feed.
            /// </summary>
            public bool IsAccumulating
            {
                get { return !Mathf.Approximately(_fFoodAccumulated, 0.0f); }
            }

            /// <summary>
            /// Called right after construction in FeedAnimal. The fields already start at zero.
            /// </summary>
            public void Init()
            {
                _fFoodAccumulated = 0;
                _fFoodServerTimer = 0;
                _timesFed = 0;
            }
        }

        /// <summary>
        /// Quiet time in seconds before a batch is sent. Example: three feeds 0.3 s apart each
        /// reset Timer, so one task carrying 3 × cost and TimesFed 3 goes out about 0.65 s after
        /// the third feed.
        /// </summary>
        static float FoodServerDeferredTime = 0.65f;

        /// <summary>
        /// Keyed by instance reference, not by id. OnScreenActivate replaces it with a new
        /// dictionary on each visit.
        /// </summary>
        Dictionary<AnimalInstance, DeferredAnimalFeedInfo> _dicDeferredAnimalFeedInfo = new Dictionary<AnimalInstance, DeferredAnimalFeedInfo>();

        // Event handler delegate
        public delegate void FeedAnimalFinishedHandler();

        // declaration of event
        public event FeedAnimalFinishedHandler OnFeedAnimalFinished;

        /// <summary>
        /// Each frame: advance the truck timeline and refresh the yield text, then handle pointer
        /// input when feeding is allowed, then flush pending feeds and call the base update. When
        /// _bCanFeed is false the method returns before ComputeDeferredFeed and base.Update.
        /// </summary>
        public override void Update()
        {
            if (_view != null)
            {
                // Only counts while the view exists. All truck phases are measured against this
                // value.
                _activationTimer += Time.deltaTime;

                // The view's local look direction, turned into world space by the truck's
                // rotation. Every truck offset below lies along this axis from the
                // FoodTruckCameraPosition anchor.
                Vector3 truckLookAt = _view.FoodTruck.transform.TransformDirection(_view.FoodTruckLocalLookAt);

                if (!_truckExitStarted)
                {
                    // Phase one: until FoodTruckZoomWait the truck is held at the far
                    // FoodTruckDistanceEnter offset.
                    if (_activationTimer < _view.FoodTruckZoomWait)
                    {
                        // The anchor is restored before each offset, so offsets do not pile up
                        // from frame to frame.
                        _view.FoodTruck.transform.localPosition = _view.FoodTruckCameraPosition;
                        _view.FoodTruck.transform.position += truckLookAt * _view.FoodTruckDistanceEnter; // move truck to far location
                    }
                    else if (_activationTimer < _view.FoodTruckZoomWait + _view.FoodTruckTranslationDuration)
                    {
                        // Normalised time into the drive-in, from 0 to 1.
                        float alpha = _activationTimer - _view.FoodTruckZoomWait;
                        alpha = alpha / _view.FoodTruckTranslationDuration;
                        // Ease-out: (1 − t)^5 shrinks fast. At t = 0.5 it is 0.03125, so the truck
                        // has already covered about 97% of the distance halfway through.
                        alpha = Mathf.Pow(1.0f - alpha, 5.0f);
                        
                        _view.FoodTruck.transform.localPosition = _view.FoodTruckCameraPosition;
                        _view.FoodTruck.transform.position += truckLookAt * _view.FoodTruckDistanceEnter * alpha; // make truck move to close location
                        // The Breaking trigger fires once, on the first drive-in frame.
                        if (!_truckBreak)
                        {
                            _truckAnimator.SetTrigger("Breaking");
                            _truckBreak = true;
                        }
                    }
                    else
                    {
                        // Arrival runs once. Panels and header are shown and feeding is allowed,
                        // while the truck stays pinned to its anchor.
                        if (!_showPanelsWaitFinished)
                        {
                            _showPanelsWaitFinished = true;
                            EnableAnimalInfoPanels(true);
                            SetUpHabitatInfo(true);
                            _bCanFeed = true;
                        }

                        _view.FoodTruck.transform.localPosition = _view.FoodTruckCameraPosition;
                    }
                }
                else
                {
                    // Advances only after the exit button has started the drive-out.
                    _truckExitTimer += Time.deltaTime;
                    if (!_truckExited)
                    {
                        // Pending feeds are flushed here because the early return later in this
                        // method is hit now that _bCanFeed is false. With false, entries that
                        // still hold food are counted as well.
                        ComputeDeferredFeed(false);
                        // Set on every drive-out frame until the truck has exited.
                        _truckAnimator.SetTrigger("Run");

                        float alpha = _truckExitTimer / _view.FoodTruckTranslationDuration;
                        // Ease-in: t^5 keeps the truck near its anchor early. At t = 0.5 it has
                        // moved only 3.125% of FoodTruckDistanceExit, and it speeds away at the
                        // end.
                        alpha = Mathf.Pow(alpha, 5.0f);

                        _view.FoodTruck.transform.localPosition = _view.FoodTruckCameraPosition;
                        _view.FoodTruck.transform.position += truckLookAt * _view.FoodTruckDistanceExit * alpha; // make truck move to far location
                        // Ends the drive-out once the elapsed time passes the translation
                        // duration. This block runs once per visit.
                        if (_truckExitTimer > _view.FoodTruckTranslationDuration)
                        {
                            _truckExited = true;
                            // Closes the overlay channel this screen lives on.
                            ScreenManager.Instance.CloseScreen(ScreenChannels.HABITATOVERLAY);

                            // Subscribers hear that feeding has finished only after the truck has
                            // fully left.
                            if (OnFeedAnimalFinished != null)
                            {
                                OnFeedAnimalFinished();
                            }

                            if (_gotoVeterinary)
                            {
                                // The locked-button path: once the overlay closes, open the
                                // services screen on the CarerCenter building and close the map
                                // HUD.
                                ScreenControllerServices controller = ScreenManager.Instance.LoadOrGetScreen<ScreenControllerServices>(false);
                                controller.SetFromShopId(BoardBehaviour.Instance.GetBehaviourByArchetypeId("CarerCenter"));
                                ScreenManager.Instance.ShowScreen(controller,
                                    new ScreenManager.ShowParameters(ScreenChannels.MENUS, 0.0f));
                                ScreenManager.Instance.CloseScreen(ScreenChannels.MAPHUD);
                            }
                        }
                    }
                    else // if exited done
                    {
                        // After exit the truck is held at the full exit distance.
                        _view.FoodTruck.transform.localPosition = _view.FoodTruckCameraPosition;
                        _view.FoodTruck.transform.position += truckLookAt * _view.FoodTruckDistanceExit;
                    }
                }

                // Refreshes the yield and coin texts every frame. CalculateYieldPerSec is
                // recomputed first so that feeds and video bonuses show at once.
                HabitatBehaviour habitatBehaviour = _placeableBehaviour as HabitatBehaviour;
                HabitatInstance habitatInstance = habitatBehaviour.BuildingInstance as HabitatInstance;
                if (habitatBehaviour != null && habitatInstance != null)
                {
                    habitatInstance.CalculateYieldPerSec();
                    // Hourly yield = per-second yield × SECONDS_IN_HOUR. Example: 0.0005/s gives
                    // 1.8, shown as "1.800" for premium habitats and as currency-formatted 1 for
                    // coin habitats, where it is truncated to int.
                    float fYieldPerHour = habitatInstance.YieldPerSec * Constants.SECONDS_IN_HOUR;
                    if (habitatBehaviour.CurrencyType == eCurrencyType.premiumCoins)
                    {
                        _view.TextHabitatYieldPerHour.text = String.Format(LocalizeManager.Instance.GetText("_HABITAT_YIELDPERHOUR"),
                            fYieldPerHour.ToString("0.000"));
                    }
                    else
                    {
                        _view.TextHabitatYieldPerHour.text = String.Format(LocalizeManager.Instance.GetText("_HABITAT_YIELDPERHOUR"),
                            StringEx.GetCurrencyFormat((int)fYieldPerHour));
                    }
                    // Shows coins generated so far, truncated to int, against the habitat's coin
                    // cap, as "generated / cap".
                    _view.TextHabitatBonus.text = ((int)habitatBehaviour.CoinsGen).ToString() + " / " + habitatInstance.CapCoins.ToString();
                }
            }	// view!= NULL

            if (!_bCanFeed)
            {
                return;
            }


            // sets if mouse clicked somewhere on screen - to start "automatic" dragging
            bool bClickedOnHabitat = false;
            // A press counts only if the mouse button is held or a touch has just begun. Also
            // required: no generic, no-resources or IAP popup, no confirmation panel, no
            // missions-completed or level-up screen, and no UI object selected in the EventSystem.
            // The last check stops presses on UI buttons from also feeding.
            if(_view!=null)
                if ((Input.GetMouseButton(0) || (Input.touchCount > 0 && Input.GetTouch(0).phase == TouchPhase.Began)) && 
                    !ScreenControllerPopupGeneric.IsVisible() && !ScreenControllerNoResources.IsVisible() && !ScreenControllerIAP.IsVisible()
                    && !_view.PanelConfirmationSetFree.activeSelf
                    && !_view.PanelConfirmationFusion.activeSelf
                    && !ScreenManager.Instance.IsScreenVisible<ScreenControllerMissionsCompleted>()
                    && !ScreenManager.Instance.IsScreenVisible<ScreenControllerLevelUp>()
                    && EventSystem.current.currentSelectedGameObject == null)
                bClickedOnHabitat = true;

            // sets to start "automatic" dragging
            if(!bClickedOnHabitat && !_bCanDragAutomatically)
            {
                // Arms the next throw on any frame without a qualifying press. The start time
                // written here is replaced when a throw actually begins.
                _bCanDragAutomatically = true;
                _automaticFoodDragStartTime = Time.time;
            }

            // sets real mouse drag
            if (_view != null)
                if(_bCanFeed)
                {
                    // Mouse takes priority over touch. Either way the depth is forced to
                    // FoodChunkZ before any unprojection.
                    if ((Input.GetMouseButton(0)))
                    {
                        _mouseClickOrTouchPos = Input.mousePosition;
                        _mouseClickOrTouchPos.z = _view.FoodChunkZ;
                    }
                    else if (Input.touchCount > 0)
                    {
                        _mouseClickOrTouchPos = Input.GetTouch(0).position;
                        _mouseClickOrTouchPos.z = _view.FoodChunkZ;
                    }
                }

            // A throw is in flight. It lasts 0.2 s and then feeds the target slot's animal.
            if(_isAutomaticDraggingFood && _bCanDragAutomatically)
            {
                // drag food "automatically" along curve path using time
                float t = (Time.time - _automaticFoodDragStartTime) / 0.2f;
                // t runs from 0 to 1 over 0.2 s.
                if(t < 1.0f)
                {
                    // sin(t·π) rises 0 → 1 → 0. At t = 0.5 (0.1 s in) the chunk sits at the
                    // midpoint of the straight line, lifted by the whole unit up vector.
                    float c = Mathf.Sin(t * Mathf.PI );
                    Vector3 curveCenter = Vector3.Lerp(Vector3.zero, _automaticFoodCurveVector, c);
                    _foodChunk.transform.position = Vector3.Lerp( _automaticFoodDragStartPos, _automaticFoodDragEndPos, t ) + curveCenter;
                }
                else
                {
                    // The throw has landed, so the target slot's animal is fed now.
                    HabitatBehaviour habitatBehaviour = _placeableBehaviour as HabitatBehaviour;
                    HabitatInstance habitatInstance = habitatBehaviour.BuildingInstance as HabitatInstance;
                    List<AnimalInstance> habitatInstanceAnimals = habitatInstance.GetListAnimals();
                    // A slot past the end of the animal list feeds nothing, but the chunk is still
                    // released below.
                    if(_automaticFoodDragAnimalSlot>=habitatInstanceAnimals.Count)
                    {
                    }
                    else
                    {
                        if (habitatInstanceAnimals[_automaticFoodDragAnimalSlot] != null && habitatInstanceAnimals.Count > _automaticFoodDragAnimalSlot)
                        {
                            AnimalInstance animalInstance = habitatInstanceAnimals[_automaticFoodDragAnimalSlot];
                            // Saved before feeding. FeedAnimal may raise the level by one, and the
                            // comparison afterwards picks the level-up effects.
                            int previousAnimalLevel = animalInstance.Level;
                            if (animalInstance != null)
                            {
                                // FeedAnimal refuses animals at max level, animals that are
                                // fusionable and feeds the user cannot afford. In each case it
                                // shows its own popup and returns false.
                                bool bFedAction = FeedAnimal(animalInstance);

                                if (bFedAction)
                                {
                                    AnimalArchetype animalArchetype = animalInstance.Archetype as AnimalArchetype;
                                    // The cost is read after FeedAnimal, so it uses the level the
                                    // animal has after this feed.
                                    float foodCost = animalArchetype.FeedCost(animalInstance.Level);
                                    OnDragFoodFXEndedOnAnimal(_foodChunk.transform.position, habitatInstance,
                                        habitatBehaviour,
                                        this._animalBehaviour,
                                        _animalBehaviour.GetAnimal(_automaticFoodDragAnimalIndex),
                                        habitatInstanceAnimals[_automaticFoodDragAnimalSlot], foodCost, animalInstance.Level != previousAnimalLevel);
                                }
                                else
                                {
                                    // can't feed to maxlevel case
                                }
                            }
                        }
                    }

                    // release food chunk
                    ReleaseFoodChunk();
                    // Clearing this lets the selection branch start a new throw on a later
                    // qualifying press.
                    _isAutomaticDraggingFood = false;
                }
            }
            else if (_isDraggingFood && _animalBehaviour != null)
            {
                // free drag
                // stop NOT dragging food
                if (!bClickedOnHabitat)
                {
                    // Free-drag drop: the pointer no longer qualifies as a press, so the chunk is
                    // hidden and restored to its normal scale.
                    ReleaseFoodChunk();
                    _isDraggingFood = false;
                    // Drop point in world space. The feed effect is placed here.
                    Vector3 foodPosition = BoardBehaviour.Instance.Camera3DGUI.ScreenToWorldPoint(_mouseClickOrTouchPos);

                    bool bIsValid = false;
                    int iPlayerIndex = 0;     // which animal slot we are over
                                              // find valid possible drop
                    Ray ray = BoardBehaviour.Instance.CameraBehaviour.Camera.ScreenPointToRay(_mouseClickOrTouchPos);
                    HabitatBehaviour habitatBehaviour = _placeableBehaviour as HabitatBehaviour;
                    HabitatInstance habitatInstance = habitatBehaviour.BuildingInstance as HabitatInstance;
                    List<AnimalInstance> habitatInstanceAnimals = habitatInstance.GetListAnimals();

                    {
                        float fMinDistance = float.MaxValue;
                        int iSlotChoice = -1;  // we are over a selection disk

                        // Picks the nearest hit disk among active disks whose animal object is
                        // active. iPlayerIndex advances together with iSlotIndex, so the chosen
                        // value is the slot index.
                        for (int iSlotIndex = 0; iSlotIndex < _animalBehaviour.GetAnimalSlotCount(); ++iSlotIndex)
                        {
                            if (_selectionDisks[iSlotIndex] != null && _selectionDisks[iSlotIndex].activeSelf
                                && _animalBehaviour.GetAnimal(iSlotIndex).activeSelf
                                && Framework.Utils.Scene.ObjectContainsScreenPos(_selectionDisks[iSlotIndex], ray))
                            {
                                float fDist = Framework.Utils.Scene.ObjectScreenPosDistance(_selectionDisks[iSlotIndex], _mouseClickOrTouchPos,
                                    BoardBehaviour.Instance.CameraBehaviour.Camera);
                                if (fDist < fMinDistance) { iSlotChoice = iPlayerIndex; fMinDistance = fDist; }
                            }
                            iPlayerIndex += 1;
                        }

                        // Any hit disk makes the drop valid even when FeedAnimal refuses. The
                        // invalid-drop hook only runs when no disk was under the pointer.
                        if (iSlotChoice >= 0)
                        {
                            // feed animal
                            int previousAnimalLevel = habitatInstanceAnimals[iSlotChoice].Level;
                            if (habitatInstanceAnimals[iSlotChoice] != null && FeedAnimal(habitatInstanceAnimals[iSlotChoice]))
                            {
                                AnimalInstance animalInstance = habitatInstanceAnimals[iSlotChoice];
                                AnimalArchetype animalArchetype = animalInstance.Archetype as AnimalArchetype;
                                float foodCost = animalArchetype.FeedCost(animalInstance.Level);
                                OnDragFoodFXEndedOnAnimal(foodPosition, habitatInstance,
                                    habitatBehaviour,
                                    this._animalBehaviour,
                                    _animalBehaviour.GetAnimal(iSlotChoice),
                                    habitatInstanceAnimals[iSlotChoice], foodCost, animalInstance.Level != previousAnimalLevel);
                            }
                            bIsValid = true;
                        }

                    }
                    // Drop over no animal.
                    if (!bIsValid)
                    {
                        OnDragFoodFXEndedInvalid(foodPosition);
                    }

                }
                else
                {
                    // drag food
                    Vector3 foodPosition = BoardBehaviour.Instance.Camera3DGUI.ScreenToWorldPoint(_mouseClickOrTouchPos);
                    // Chunk follows the pointer at FoodChunkZ depth.
                    _foodChunk.transform.position = foodPosition;
                    OnDragFoodFXUpdate(foodPosition);
                }
            }
            else if (_view != null && _view.AnimalInfoPanel != null && !_view.AnimalInfoPanel.activeSelf)
            {
                // animal info panel not shown, check for animal selection
                Ray ray = BoardBehaviour.Instance.CameraBehaviour.Camera.ScreenPointToRay(_mouseClickOrTouchPos);

                // Chooses a target and starts a throw. This needs a qualifying press, no throw in
                // flight, and the info panel hidden.
                if (bClickedOnHabitat && !_isAutomaticDraggingFood)
                {
                    // Used as the loop's slot counter. It ends equal to the slot count and is then
                    // overwritten with the chosen slot.
                    _automaticFoodDragAnimalSlot = 0;
                    float fMinDistance = float.MaxValue;
                    int iSlotChoice = -1;  // we are over a selection disk

                    // Same nearest-disk search as the free-drag drop, using the distance from the
                    // pointer to each hit disk's screen position.
                    for (int iSlotIndex = 0; iSlotIndex < _animalBehaviour.GetAnimalSlotCount(); ++iSlotIndex)
                    {
                        if (_selectionDisks[iSlotIndex] != null && _selectionDisks[iSlotIndex].activeSelf
                            && _animalBehaviour.GetAnimal(iSlotIndex).activeSelf
                            && Framework.Utils.Scene.ObjectContainsScreenPos(_selectionDisks[iSlotIndex], ray))
                        {
                            float distActived = Framework.Utils.Scene.ObjectScreenPosDistance(_selectionDisks[iSlotIndex], _mouseClickOrTouchPos,
                                BoardBehaviour.Instance.CameraBehaviour.Camera);
                            if (distActived < fMinDistance) { iSlotChoice = _automaticFoodDragAnimalSlot; fMinDistance = distActived; }
                        }
                        _automaticFoodDragAnimalSlot += 1;
                    }

                    // Computes world-space start and end points for the arc.
                    if (iSlotChoice >= 0)
                    {
                        // compute Max Z for food drag start position
                        Vector3 mainCameraPos = BoardBehaviour.Instance.Camera3DGUI.transform.forward;
                        Vector3 foodSourcePos = BoardBehaviour.Instance.Camera3DGUI.WorldToScreenPoint( _view.ChunkSource.transform.position - mainCameraPos*2.0f); 
                        float maxZ = foodSourcePos.z;
                        // Unprojecting the same screen point gives the arc's start in world space.
                        foodSourcePos = BoardBehaviour.Instance.Camera3DGUI.ScreenToWorldPoint(foodSourcePos);

                        // compute food drag end position (manually compute Z clamped to food source Z)
                        Vector3 foodDragEndPos = BoardBehaviour.Instance.CameraBehaviour.Camera.WorldToScreenPoint(_animalBehaviour.GetAnimal(iSlotChoice).transform.position);
                        foodDragEndPos.z = maxZ;
                        foodDragEndPos = BoardBehaviour.Instance.Camera3DGUI.ScreenToWorldPoint(foodDragEndPos);

                        // compute curve path axis for food drag - should be the up vector rotated to the 3dgui camera
                        Vector3 upVector = BoardBehaviour.Instance.Camera3DGUI.transform.TransformDirection(Vector3.up);
                        // start dragging
                        _isAutomaticDraggingFood = true;
                        // Disarms throws until a frame without a qualifying press.
                        _bCanDragAutomatically = false;

                        _automaticFoodDragStartPos = foodSourcePos;
                        _automaticFoodDragEndPos = foodDragEndPos;
                        _automaticFoodCurveVector = upVector;
                        _automaticFoodDragStartTime = Time.time;
                        _automaticFoodDragAnimalIndex = iSlotChoice;
                        _automaticFoodDragAnimalSlot = iSlotChoice;

                        // From the next frame on, Update's arc interpolation replaces wherever
                        // this call first places the chunk.
                        _foodChunk = this.NewFoodChunk(_automaticFoodDragStartPos);

                    }
                }
            }

            // Default mode: only records that are still accumulating advance their timers.
            ComputeDeferredFeed();

            // Runs only when the method has not returned early above.
            base.Update();
        }


        /// <summary>
        /// Advances each pending record by this frame's time and sends it once Timer passes
        /// FoodServerDeferredTime. FeedAnimalServer only changes the record's fields and never the
        /// dictionary's keys, so calling it inside this foreach keeps the enumerator valid.
        /// </summary>
        void ComputeDeferredFeed(bool onlyAnimalsAccumulating=true)
        {
            foreach (KeyValuePair<AnimalInstance, DeferredAnimalFeedInfo> deferredFeedInfo in _dicDeferredAnimalFeedInfo)
            {
                // With false, entries whose Food is positive are also counted. The drive-out
                // passes false so pending feeds are still sent.
                if (deferredFeedInfo.Value.IsAccumulating || (!onlyAnimalsAccumulating && deferredFeedInfo.Value.Food > 0) )
                {
                    deferredFeedInfo.Value.Timer += Time.deltaTime;
                    // Strictly greater than. A record is sent on the first frame after 0.65 s of
                    // quiet, and sending resets its Timer.
                    if (deferredFeedInfo.Value.Timer > FoodServerDeferredTime)
                    {
                        FeedAnimalServer(deferredFeedInfo.Key);
                    }
                }
            }
        }

        /// <summary>
        /// Activates one pooled chunk chosen at random, shows a random quarter of its 2×2 texture
        /// atlas, scales it up by FoodChunkScale and places it by unprojecting the given point.
        /// ReleaseFoodChunk divides the scale back, so each call must be paired with one release or
        /// the scale compounds. Example: scale 2 gives ×2 then ÷2, while two calls without a
        /// release leave it at ×4.
        /// </summary>
        GameObject NewFoodChunk(Vector3 mouseClickOrTouchPos)
        {
            // select food among random set
            GameObject foodChunk = _view.FoodChunks[UnityEngine.Random.Range(0, _view.FoodChunks.Length)];
            foodChunk.SetActive(true);

            // show food atlas in random order
            Renderer rendChunk = foodChunk.transform.GetChild(0).GetComponent<Renderer>();
            // Integer Random.Range excludes its upper bound, so rand is 0 to 3 and exactly one
            // case below runs.
            int rand = UnityEngine.Random.Range(0, 4);
            switch (rand)
            {
                // Each offset picks one quarter of the atlas: (0,0), (0,0.5), (0.5,0) or
                // (0.5,0.5).
                case 0: rendChunk.material.SetTextureOffset("_MainTex", new Vector2(0.0f, 0.0f)); break;
                case 1: rendChunk.material.SetTextureOffset("_MainTex", new Vector2(0.0f, 0.5f)); break;
                case 2: rendChunk.material.SetTextureOffset("_MainTex", new Vector2(0.5f, 0.0f)); break;
                case 3: rendChunk.material.SetTextureOffset("_MainTex", new Vector2(0.5f, 0.5f)); break;
            }
            foodChunk.SetActive(true);
            foodChunk.transform.localScale *= _view.FoodChunkScale; // make it bigger

            // The argument is treated as a screen point with depth, and the 3D GUI camera turns it
            // into the world position.
            Vector3 position = BoardBehaviour.Instance.Camera3DGUI.ScreenToWorldPoint(mouseClickOrTouchPos);
            foodChunk.transform.position = position;
            OnDragFoodFXStart(position);
            return foodChunk;
        }

        /// <summary>
        /// Hides the current chunk and divides out the FoodChunkScale applied in NewFoodChunk.
        /// _foodChunk must still hold the chunk that call returned.
        /// </summary>
        void ReleaseFoodChunk()
        {
            _foodChunk.SetActive(false);
            _foodChunk.transform.localScale /= _view.FoodChunkScale; // recover size

        }

        /// <summary>
        /// Stores the habitat to show. It must be called before the screen activates, because
        /// activation, Update and the handlers read these fields.
        /// </summary>
        public void SetAnimals(PlaceableBehaviour placeableBehaviour, HabitatInstance habitatInstance)
        {
            this._placeableBehaviour = placeableBehaviour;
            // The explicit cast throws InvalidCastException if the behaviour is not a
            // HabitatBehaviour, so a wrong placeable fails here rather than later.
            HabitatBehaviour habitatBhv = (HabitatBehaviour) placeableBehaviour;
            // Null if the habitat has no AnimalBehaviour child. Activation and deactivation check
            // for this, but the selection code in Update does not.
            this._animalBehaviour = _placeableBehaviour.GetComponentInChildren<AnimalBehaviour>();
            this._habitatInstance = habitatInstance;
        }


        /// <summary>
        /// Caches the typed view once the scene is loaded. Every other method reaches the UI
        /// through _view.
        /// </summary>
        public override void OnScreenLoaded()
        {
            base.OnScreenLoaded();
            _view = View as ScreenViewHabitat;
        }

        /// <summary>
        /// Binds the confirmation and exit buttons only while the screen has focus. Each subscribe
        /// is preceded by an unsubscribe so that repeated focus gains never attach a handler twice.
        /// </summary>
        public override void OnFocus(bool bEnable)
        {
            base.OnFocus(bEnable);
            if (bEnable)
            {
                _view.ExitButton.OnInputClickEvent -= OnExitButtonClickCallback;
                _view.ExitButton.OnInputClickEvent += OnExitButtonClickCallback;

                _view.ButtonConfirmationFusion.OnInputClickEvent -= AnimalFusionConfirmationClicked;
                _view.ButtonConfirmationFusion.OnInputClickEvent += AnimalFusionConfirmationClicked;

                _view.ButtonCancelFusion.OnInputClickEvent -= AnimalFusionCancelClicked;
                _view.ButtonCancelFusion.OnInputClickEvent += AnimalFusionCancelClicked;

                _view.ButtonConfirmationSetFree.OnInputClickEvent -= AnimalSetFreeConfirmationClicked;
                _view.ButtonConfirmationSetFree.OnInputClickEvent += AnimalSetFreeConfirmationClicked;

                _view.ButtonCancelSetFree.OnInputClickEvent -= AnimalSetFreeCancelClicked;
                _view.ButtonCancelSetFree.OnInputClickEvent += AnimalSetFreeCancelClicked;

                _view.ButtonConfirmationMaxLevel.OnInputClickEvent -= MaxLevelConfirmationClicked;
                _view.ButtonConfirmationMaxLevel.OnInputClickEvent += MaxLevelConfirmationClicked;

                _view.ButtonCancelMaxLevel.OnInputClickEvent -= MaxLevelCancelClicked;
                _view.ButtonCancelMaxLevel.OnInputClickEvent += MaxLevelCancelClicked;
            }
            else
            {
                // Losing focus removes the same handlers. The header and info buttons bound in
                // SetUpScreen stay subscribed.
                _view.ExitButton.OnInputClickEvent -= OnExitButtonClickCallback;

                _view.ButtonConfirmationFusion.OnInputClickEvent -= AnimalFusionConfirmationClicked;
                _view.ButtonCancelFusion.OnInputClickEvent -= AnimalFusionCancelClicked;
                _view.ButtonConfirmationSetFree.OnInputClickEvent -= AnimalSetFreeConfirmationClicked;
                _view.ButtonCancelSetFree.OnInputClickEvent -= AnimalSetFreeCancelClicked;

                _view.ButtonConfirmationMaxLevel.OnInputClickEvent -= MaxLevelConfirmationClicked;
                _view.ButtonCancelMaxLevel.OnInputClickEvent -= MaxLevelCancelClicked;
            }
        }

        /// <summary>
        /// Prepares a visit. It refreshes buttons, resets the truck timeline and input flags, hides
        /// panels until the truck arrives, moves the truck and road under the 3D GUI camera, hides
        /// the other placeables, and sets the currency icons, habitat-type badge, audio, locked
        /// button and video panel. SetAnimals must already have run.
        /// </summary>
        public override void OnScreenActivate()
        {
            base.OnScreenActivate();

            // Both run before the panels are hidden below. SetUpScreen also binds the header and
            // info buttons for this visit.
            SetAnimalsButtons();
            SetUpScreen();

            // Restarts the truck timeline from the hold phase.
            _activationTimer = 0.0f;
            _showPanelsWaitFinished = false;
            _truckExitStarted = false;
            _truckExited = false;
            _truckBreak = false;
            _truckExitTimer = 0.0f;
            // The animator comes from the view field with this name and receives the Breaking and
            // Run triggers.
            _truckAnimator = _view.FoofTruckAnimator;

            // Armed so that a press on the first frames after arrival can start a throw.
            _bCanDragAutomatically = true;
            _isAutomaticDraggingFood = false;

            // Feeding stays off until Update's arrival phase turns it on.
            _bCanFeed = false;
            _gotoVeterinary = false;


            // Hidden at activation and shown by Update once the truck arrives.
            EnableAnimalInfoPanels(false);
            SetUpHabitatInfo(false);

            _view.PanelConfirmationFusion.SetActive(false);
            _view.PanelConfirmationSetFree.SetActive(false);
            _view.PanelConfirmationMaxLevel.SetActive(false);
            _view.PanelVideo.SetActive(false);
            _view.AnimalInfoPanel.SetActive(false);

            // set food road and food truck at 3dgui
            _view.FoodRoad.transform.SetParent(BoardBehaviour.Instance.Camera3DGUI.transform);
            _view.FoodTruck.transform.SetParent(BoardBehaviour.Instance.Camera3DGUI.transform);
            _view.FoodTruck.transform.localScale *= _view.FoodTruckScale;

            _view.FoodRoad.transform.localPosition = _view.FoodTruckCameraPosition;

            // reset dragging
            _isDraggingFood = false;
            // No chunk is in use at the start of a visit.
            _foodChunk = null;
            _animalOriginalRotation = new List<Vector3>();

            // The disks are created once per controller. EnableAnimalInfoPanels indexes them by
            // animal slot, so the slot count must not exceed these four.
            if (_selectionDisks == null)
            {
                // instantiate animal selection disks (max 4)
                _selectionDisks = new List<GameObject>();
                // One prefab per slot, from AnimalSel0 to AnimalSel3.
                for(int iSelectionDisk=0;iSelectionDisk < 4;++iSelectionDisk)
                _selectionDisks.Add( GameObjectManager.Instance.Instantiate(this.gameObject,"main", "Assets/Game/Prefabs/Main/AnimalSel"+iSelectionDisk+".prefab", false) );
            }

            // All disks stay hidden until the truck arrives.
            for(int iSelectionDisk=0;iSelectionDisk < _selectionDisks.Count;++iSelectionDisk)
                _selectionDisks[iSelectionDisk].SetActive(false);

            // Puts each animal's AnimIdle into its non-feeding state with zero vectors.
            if(_animalBehaviour !=null)
            for (int i = 0; i < _animalBehaviour.GetAnimalSlotCount(); ++i)
            {
                GameObject animalGB = _animalBehaviour.GetAnimal(i);
                if (animalGB != null)
                {
                    animalGB.GetComponent<AnimIdle>().FeedAnimalState(false, Vector3.zero, Vector3.zero);
                }
            }


            // Hides the chunk pool. NewFoodChunk activates one chunk at a time.
            foreach(GameObject chunk in _view.FoodChunks)
                chunk.SetActive(false);

            // hide other habitats
            _placeableBehavioursScene = new List<PlaceableBehaviour>(GameObject.FindObjectsOfType<PlaceableBehaviour>());
            // FindObjectsOfType returns only active objects. The snapshot therefore holds just the
            // placeables this loop hides, and OnScreenDeactivate re-enables those.
            foreach (PlaceableBehaviour behaviour in _placeableBehavioursScene)
            {
                if (behaviour != _placeableBehaviour)
                    behaviour.gameObject.SetActive(false);
            }
            HabitatBehaviour habitatBehaviour = _placeableBehaviour as HabitatBehaviour;
            HabitatInstance habitatInstance = habitatBehaviour.BuildingInstance as HabitatInstance;
            // Premium habitats show premium icons, and every other currency shows the coin icons.
            bool premium = habitatBehaviour.CurrencyType == eCurrencyType.premiumCoins;
            _view.IconCoinCaps.SetActive(!premium);
            _view.IconCoinPerHour.SetActive(!premium);
            _view.IconCoinAnimalPopup.SetActive(!premium);
            _view.IconPremiumCaps.SetActive(premium);
            _view.IconPremiumPerHour.SetActive(premium);
            _view.IconPremiumAnimalPopup.SetActive(premium);

            // At most one habitat-type badge is left active, the one matching the archetype's
            // HabitatType.
            HabitatType habitatType = (habitatInstance.Archetype as HabitatArchetype).HabitatType;
            _view.HabitatTypeSavannah.SetActive(habitatType == HabitatType.Savannah);
            _view.HabitatTypeJungle.SetActive(habitatType == HabitatType.Jungle);
            _view.HabitatTypeMountain.SetActive(habitatType == HabitatType.Mountain);
            _view.HabitatTypeForest.SetActive(habitatType == HabitatType.Forest);
            _view.HabitatTypeAquatic.SetActive(habitatType == HabitatType.Aquatic);
            _view.HabitatTypeDesert.SetActive(habitatType == HabitatType.Desert);
            _view.HabitatTypePolar.SetActive(habitatType == HabitatType.Polar);

            // Plays the animal sound for the habitat's animal archetype on entry.
            if (_animalBehaviour != null)
            {
                ResourceManager.PlayAnimalAudio(_animalBehaviour.AnimalArq);
            }

            // A fresh dictionary per visit. Records left from the previous visit are not carried
            // over.
            _dicDeferredAnimalFeedInfo = new Dictionary<AnimalInstance, DeferredAnimalFeedInfo>();

            // lock habitat button
            if(BoardBehaviour.Instance !=null)
                _view.LockedButton.Enabled = BoardBehaviour.Instance.HaveBuildingOnState("CarerCenter", BuildingInstance.eConstructionState.Operative);

            // The video bonus panel is shown only for non-special animal archetypes and users at
            // level 3 or above. SetupVideoAd reads _habitatInstance, so SetAnimals must have
            // supplied it.
            if (habitatInstance != null && !habitatInstance.GetAnimalArchetype().IsSpecial &&
                BoardBehaviour.Instance.User.Level >= 3)
            {
                _view.PanelVideo.SetActive(true);
                SetupVideoAd();
            }
        }

        /// <summary>
        /// Refreshes the bonus bar from the habitat after a timeout check. Example: a bonus of 0.25
        /// fills a quarter of the bar and shows "+25%". The get-more button hides when
        /// CurrentVideoReward equals 5, the same value OnShowVideoAd checks.
        /// </summary>
        void SetupVideoAd()
        {
            _habitatInstance.CheckVideoAdsBonusTimeOut();
            float fAmount = _habitatInstance.GetVideoAdsBonus();
            _view.VideoProgressBar.fillAmount = fAmount;
            _view.PercentageVideoText.text = "+" + Mathf.RoundToInt(fAmount * 100) + "%";
            _view.GetMoreChildButton.gameObject.SetActive(_habitatInstance.CurrentVideoReward != 5);
        }

        /// <summary>
        /// Rebuilds the header row. With false, every header, empty and lock panel is hidden. With
        /// true, each animal-list index gets a filled panel, or an empty or lock panel, and panels
        /// past the end of the list get empty or lock panels.
        /// </summary>
        void SetUpHabitatInfo(bool isVisbile)
        {
            // The fusion tuning values come from the ZooDB global parameters on each call.
            ZooDatabase database = DocumentService.Instance.GetDocument<ZooDatabase>("ZooDB");
            int fusionMinLevel = (int)database.GlobalParams["FusionMinLevel"];
            int fusionNumSteps = (int)database.GlobalParams["FusionNumSteps"];
            int fusionLevelsBetweenSteps = (int)database.GlobalParams["FusionLevelsBetweenSteps"];
            if (!isVisbile)
            {
                for (int i = 0; i < _view.HeaderAnimalPanels.Count; i++)
                {
                    _view.HeaderAnimalPanels[i].transform.parent.gameObject.SetActive(false);
                    _view.HeaderAnimalEmptyPanels[i].SetActive(false);
                    _view.HeaderAnimalLockPanels[i].SetActive(false);
                }
            }
            else
            {
                HabitatInstance habitatInstance = _placeableBehaviour.BuildingInstance as HabitatInstance;
                if (habitatInstance != null)
                {
                    List<AnimalInstance> allAnimals = habitatInstance.GetListAnimals();
                    int loop = 0;

                    // loop is the header index and matches the animal's position in the habitat
                    // list, including null entries.
                    foreach (AnimalInstance animalInstance in allAnimals)
                    {
                        if (animalInstance != null)
                        {
                            // Outside fusion mode every animal shows. In fusion mode only the
                            // first pick and animals fusionable with it show, and the rest look
                            // like empty slots.
                            bool bFusionableAnimal = (!IsSelectionFusion || animalInstance == _animalFusion1 ||
                                _animalFusion1.IsFusionableWith(animalInstance, fusionMinLevel, fusionNumSteps, fusionLevelsBetweenSteps));
                            // Ticked if the animal is either fusion pick.
                            bool selectedToFuse = (_animalFusion1 == animalInstance || _animalFusion2 == animalInstance);
                            if (bFusionableAnimal)
                            {
                                // The heart marker is shown while the animal is breeding.
                                _view.HeaderAnimalHearts[loop].SetActive(animalInstance.IsBreeding);
                                _view.HeaderAnimalPanels[loop].transform.parent.gameObject.SetActive(true);
                                _view.HeaderAnimalEmptyPanels[loop].SetActive(false);
                                _view.HeaderAnimalLockPanels[loop].SetActive(false);
                                _view.HeaderAnimalLevelTexts[loop].text = animalInstance.Level.ToString();
                                // Rarity comes from the animal's level and the fusion tuning
                                // values.
                                _view.HeaderAnimalRarityView[loop].SetupView(animalInstance.GetRarity(fusionMinLevel, fusionLevelsBetweenSteps));

                                _view.HeaderAnimalImages[loop].overrideSprite = ResourceManager.GetAnimalSprite(animalInstance.Archetype as AnimalArchetype);
                                // The tick is updated for every shown panel, so deselected animals
                                // lose it.
                                SetAnimalTickActive(loop, selectedToFuse);
                            }
                            else
                            {

                                HabitatType habitatType = (habitatInstance.Archetype as HabitatArchetype).HabitatType;
                                // Index 3 shows a lock panel instead of an empty panel when the
                                // habitat type has no animal-cap upgrade among the bought
                                // upgrades.
                                bool haveExtraSlots = (loop == 3 && !ZooBoard.HaveAnimalCapUpgrade(habitatType, BoardBehaviour.Instance.ZooBoard.BoughtUpgrades));
                                _view.HeaderAnimalPanels[loop].transform.parent.gameObject.SetActive(false);
                                _view.HeaderAnimalEmptyPanels[loop].SetActive(!haveExtraSlots);
                                _view.HeaderAnimalLockPanels[loop].SetActive(haveExtraSlots);
                            }
                        }
                        else
                        {
                            HabitatType habitatType = (habitatInstance.Archetype as HabitatArchetype).HabitatType;
                            bool haveExtraSlots = (loop == 3 && !ZooBoard.HaveAnimalCapUpgrade(habitatType, BoardBehaviour.Instance.ZooBoard.BoughtUpgrades));
                            _view.HeaderAnimalPanels[loop].transform.parent.gameObject.SetActive(false);
                            _view.HeaderAnimalEmptyPanels[loop].SetActive(!haveExtraSlots);
                            _view.HeaderAnimalLockPanels[loop].SetActive(haveExtraSlots);
                        }

                        loop++;
                    }

                    // Header slots past the animal list follow the same empty or lock rule.
                    for (int i = loop; i < _view.HeaderAnimalPanels.Count; i++)
                    {
                        HabitatType habitatType = (habitatInstance.Archetype as HabitatArchetype).HabitatType;
                        bool haveExtraSlots = (i == 3 && !ZooBoard.HaveAnimalCapUpgrade(habitatType, BoardBehaviour.Instance.ZooBoard.BoughtUpgrades));
                        _view.HeaderAnimalPanels[i].transform.parent.gameObject.SetActive(false);
                        _view.HeaderAnimalEmptyPanels[i].SetActive(!haveExtraSlots);
                        _view.HeaderAnimalLockPanels[i].SetActive(haveExtraSlots);
                    }
                }
            }
        }

        /// <summary>
        /// Undoes OnScreenActivate. Feeding stops, the truck, road and effects return under the
        /// view, the truck scale is divided back, the animals' feed state is reset, hidden
        /// placeables are re-enabled and the fusion picks are cleared.
        /// </summary>
        public override void OnScreenDeactivate()
        {
            base.OnScreenDeactivate();

            _bCanFeed = false;
            _activationTimer = 0.0f;
            _view.FoodTruck.transform.SetParent(_view.transform);
            _view.FoodRoad.transform.SetParent(_view.transform);
            // The feed and level-up effects move back under the view.
            _view.AnimalFeedFx.gameObject.transform.parent = _view.transform;
            _view.AnimalLevelUpFx.gameObject.transform.parent = _view.transform;

            // Matches the multiply in OnScreenActivate. If only one of them runs, the truck keeps
            // an extra factor of FoodTruckScale.
            _view.FoodTruck.transform.localScale /= _view.FoodTruckScale;

            if (_animalBehaviour!=null)
            for (int i = 0; i < _animalBehaviour.GetAnimalSlotCount(); ++i)
            {
                GameObject animalGB = _animalBehaviour.GetAnimal(i);
                if (animalGB != null)
                {
                    animalGB.GetComponent<AnimIdle>().ResetFeedAnimalState();
                }
            }

            // Re-enables every placeable still in the snapshot. Task_UpdateEditionOnTaskEnded
            // removes a destroyed habitat from the list first.
            foreach (PlaceableBehaviour behaviour in _placeableBehavioursScene)
            {
                behaviour.gameObject.SetActive(true);
            }

            // Leaving the screen ends any fusion selection.
            _animalFusion1 = null;
            _animalFusion2 = null;
        }


        /// <summary>
        /// Starts the drive-out once per visit, stopping feeding and hiding panels. Update then
        /// animates the exit and closes the overlay. The locked button and the empty-habitat path
        /// also call this, passing nulls.
        /// </summary>
        void OnExitButtonClickCallback(IControlInput controlInput, PointerEventData eventData)
        {
            // exit habitat now - start exit and close overlay
            if (!_truckExitStarted)
            {
                _truckExitStarted = true;
                _truckExited = false;
                _truckExitTimer = 0.0f;
                _bCanFeed = false;
                this.EnableAnimalInfoPanels(false);
                SetUpHabitatInfo(false);
            }
        }

        /// <summary>
        /// Feeds the AnimalInstance held in the control's Tag. Any other tag is ignored.
        /// </summary>
        void OnFeedAnimalButtonClickCallback(IControlInput controlInput, PointerEventData eventData)
        {
            if (controlInput.Tag is AnimalInstance)
            {
                FeedAnimal(controlInput.Tag as AnimalInstance);
            }
        }


        /// <summary>
        /// Handles the reply to a deferred feed batch. On success the server state is applied only
        /// if no new food has built up for that animal since the batch was sent, so a reply to an
        /// older batch does not replace local food and level that already include newer feeds. The
        /// reply to the later batch applies it instead.
        /// </summary>
        void OnFeedAnimalTaskEnded(TaskResult result)
        {

            if (result is FeedAnimalTaskResult)
            {
                FeedAnimalTaskResult subResult = result as FeedAnimalTaskResult;

                if (subResult.IsOK)
                {
                    bool apply = true;
                    // Missions are updated on every successful reply, whether or not its state is
                    // applied.
                    BoardBehaviour.Instance.MissionManager.UpdateMissions();
                    if (_dicDeferredAnimalFeedInfo.ContainsKey(subResult.Animal) && _dicDeferredAnimalFeedInfo[subResult.Animal].IsAccumulating)
                    {
                        apply = false;

                    }

                    if (apply)
                    {
                        BoardBehaviour.Instance.ApplyNewServerUserState(subResult.NewUserState);
                        BoardBehaviour.Instance.FeedAnimal(subResult.Animal.Id, subResult.AnimalFoodResult, subResult.AnimalLevelResult);
                    }


                    // update buttons
                    if (this.gameObject != null && this.gameObject.activeSelf)
                    {
                        // Refreshed only while the screen object is still active.
                        SetAnimalsButtons();
                        SetUpHabitatInfo(true);
                    }
                }
                else
                {
                    // On failure, a food shortage opens the no-resources screen, and a max-level
                    // error opens a popup. The wording depends on whether the animal is at
                    // MaxAnimalLevel.
                    if (subResult.NotEnoughFood)
                    {
                        ScreenControllerNoResources.Show(ScreenControllerNoResources.ResourceType.Food);
                    }
                    else if (subResult.ResultCode == (int)ErrorCode.AnimalMaxLevelReached)
                    {
                        ScreenControllerPopupGeneric popup = ScreenControllerPopupGeneric.GetGlobal();
                        ZooDatabase database = DocumentService.Instance.GetDocument<ZooDatabase>("ZooDB");
                        int fusionMinLevel = (int)database.GlobalParams["FusionMinLevel"];
                        int fusionNumSteps = (int)database.GlobalParams["FusionNumSteps"];
                        int fusionLevelsBetweenSteps = (int)database.GlobalParams["FusionLevelsBetweenSteps"];
                        int maxLevel = (int)database.GlobalParams["MaxAnimalLevel"];
                        // At the configured maximum the "no more levels" text is shown. Otherwise
                        // the text is formatted with the current level and the next one.
                        if (subResult.Animal.Level == maxLevel)
                        {
                            popup.ConfigureError(LocalizeManager.Instance.GetText("_FEEDANIMAL_ALREADYATMAXLEVEL_NOMORE"),
                                    LocalizeManager.Instance.GetText("_ACCEPT"),
                                    ScreenViewPopupGeneric.CharacterType.None);
                            popup.ShowWithoutTransition(ScreenChannels.POPUPMESSAGES);
                        }
                        else
                        {
                            popup.ConfigureError(string.Format(LocalizeManager.Instance.GetText("_FEEDANIMAL_ALREADYATMAXLEVEL"),
                                subResult.Animal.Level, subResult.Animal.Level + 1),
                                    LocalizeManager.Instance.GetText("_ACCEPT"),
                                    ScreenViewPopupGeneric.CharacterType.None);
                            popup.ShowWithoutTransition(ScreenChannels.POPUPMESSAGES);
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Fills each feed panel for the habitat's animals. The fill bar is progress from the
        /// previous level's threshold to the current one. Example: thresholds 100 and 300 with 200
        /// food give (200 − 100) / (300 − 100) = 0.5. The panels are indexed by list position, so
        /// FeedAnimalsPanel needs at least as many entries as the list.
        /// </summary>
        void SetAnimalsButtons()
        {
            // Returns quietly when SetAnimals has not supplied an instance.
            if (_habitatInstance == null)
                return;

            List<AnimalInstance> allAnimals = _habitatInstance.GetListAnimals();
            for (int i = 0; i < allAnimals.Count; i++)
            {
                AnimalInstance animalInstance = allAnimals[i];
                if (animalInstance != null)
                {
                    AnimalArchetype archetype = animalInstance.Archetype as AnimalArchetype;
                    // Food and thresholds are truncated to int before the ratio is taken.
                    int food = (int)animalInstance.Food;
                    int foodLevel = (int)archetype.FeedNeedToLevel(animalInstance.Level);
                    int foodPrevLevel = (int)archetype.FeedNeedToLevel(animalInstance.Level-1);
                    int feedCost = (int)archetype.FeedCost(animalInstance.Level);

                    // The label is the archetype id followed by the 1-based slot number.
                    _view.FeedAnimalsPanel[i].AnimalName.text = animalInstance.ArchetypeID + (i + 1).ToString();
                    ((UnityEngine.Component)_view.FeedAnimalsPanel[i].LevelState).gameObject.SetActive(false);
                    ((UnityEngine.Component)_view.FeedAnimalsPanel[i].AnimalLevel).gameObject.SetActive(false);
                    _view.FeedAnimalsPanel[i].Level.text = animalInstance.Level.ToString();
                    _view.FeedAnimalsPanel[i].FeedCost.text = LocalizeManager.Instance.GetText("_COST")+": "+StringEx.GetCurrencyFormat(feedCost);
                    _view.FeedAnimalsPanel[i].FillBar.fillAmount = (float)(food - foodPrevLevel) / (float)(foodLevel - foodPrevLevel);
                }
            }
        }

        /// <summary>
        /// Binds the header, locked, info-panel, set-free, max-level, inventory and video buttons.
        /// Each unsubscribe before its subscribe keeps a single handler across repeated
        /// activations.
        /// </summary>
        void SetUpScreen()
        {
            foreach (ControlInput headerPanels in _view.HeaderAnimalPanels)
            {
                headerPanels.OnInputClickEvent -= HeaderButton_OnInputClickEvent;
                headerPanels.OnInputClickEvent += HeaderButton_OnInputClickEvent;
            }

            _view.LockedButton.OnInputClickEvent -= LockedButton_OnInputClickEvent;
            _view.LockedButton.OnInputClickEvent += LockedButton_OnInputClickEvent;

            // animal info panel
            _view.CloseAnimalInfoPanelButton.OnInputClickEvent -= AnimalInfoPanelCloseClicked;
            _view.CloseAnimalInfoPanelButton.OnInputClickEvent += AnimalInfoPanelCloseClicked;

            _view.SetFreeButton.OnInputClickEvent -= SetFreeButton_OnInputClickEvent;
            _view.SetFreeButton.OnInputClickEvent += SetFreeButton_OnInputClickEvent;

            _view.ButtonMaxLevel.OnInputClickEvent -= MaxLevelButton_OnInputClickEvent;
            _view.ButtonMaxLevel.OnInputClickEvent += MaxLevelButton_OnInputClickEvent;

            _view.MoveToInventoryButton.OnInputClickEvent -= MoveToInventoryButton_OnInputClickEvent;
            _view.MoveToInventoryButton.OnInputClickEvent += MoveToInventoryButton_OnInputClickEvent;

            _view.GetMoreButton.OnInputClickEvent -= OnShowVideoAd;
            _view.GetMoreButton.OnInputClickEvent += OnShowVideoAd;
        }

        /// <summary>
        /// Enters fusion selection with the shown animal as the first pick, or explains why it
        /// cannot fuse. maxLevel = FusionMinLevel + (steps − 1) × between. fusionMinBreed climbs
        /// one step for each step threshold the level exceeds. Example: min 10, 3 steps, 5 between
        /// gives maxLevel 20, and level 12 gives fusionMinBreed 15.
        /// </summary>
        private void FusionButton_OnInputClickEvent(IControlInput controlInput, PointerEventData eventData)
        {
            ZooDatabase database = DocumentService.Instance.GetDocument<ZooDatabase>("ZooDB");
            int fusionMinLevel = (int)database.GlobalParams["FusionMinLevel"];
            int fusionNumSteps = (int)database.GlobalParams["FusionNumSteps"];
            int fusionLevelsBetweenSteps = (int)database.GlobalParams["FusionLevelsBetweenSteps"];

            int maxLevel = fusionMinLevel;
            int fusionMinBreed = fusionMinLevel;
            for (int i = 0; i < fusionNumSteps - 1; i++)
            {
                maxLevel += fusionLevelsBetweenSteps;
                if (_animalInfoAnimalInstanceShown.Level > fusionMinBreed)
                {
                    fusionMinBreed += fusionLevelsBetweenSteps;
                }
            }

            // At or above the top fusion level the "no more levels" popup is shown. Otherwise the
            // popup names the next fusion level, fusionMinBreed.
            if (!_animalInfoAnimalInstanceShown.IsFusionable(fusionMinLevel, fusionNumSteps, fusionLevelsBetweenSteps))
            {
                ScreenControllerPopupGeneric popup = ScreenControllerPopupGeneric.GetGlobal();
                if (_animalInfoAnimalInstanceShown.Level >= maxLevel)
                {
                    popup.ConfigureError(LocalizeManager.Instance.GetText("_FEEDANIMAL_ALREADYATMAXLEVEL_NOMORE"),
                        LocalizeManager.Instance.GetText("_ACCEPT"), ScreenViewPopupGeneric.CharacterType.Scientist);
                    popup.ShowWithoutTransition(ScreenChannels.POPUPMESSAGES);
                }
                else
                {
                    popup.ConfigureError(string.Format(LocalizeManager.Instance.GetText("_POPUP_LEVEL_ANIMAL_FUSION"), fusionMinBreed),
                        LocalizeManager.Instance.GetText("_ACCEPT"),
                        ScreenViewPopupGeneric.CharacterType.Scientist);
                    popup.ShowWithoutTransition(ScreenChannels.POPUPMESSAGES);
                }
            }
            else
            {
                // The info panel closes and the header switches to fusion filtering, with the
                // shown animal as the first pick.
                _view.AnimalInfoPanel.SetActive(false);
                _animalFusion1 = _animalInfoAnimalInstanceShown;
                _animalInfoAnimalInstanceShown = null;
                EnableAnimalInfoPanels(true);
                SetUpHabitatInfo(true);
            }
        }

        /// <summary>
        /// Animals below AnimalSellFreedomLevel cannot be freed and get a popup. Otherwise the
        /// set-free confirmation panel opens.
        /// </summary>
        private void SetFreeButton_OnInputClickEvent(IControlInput controlInput, PointerEventData eventData)
        {
            ZooDatabase database = DocumentService.Instance.GetDocument<ZooDatabase>("ZooDB");
            int freedomLevel = (int)database.GlobalParams["AnimalSellFreedomLevel"];
            if (_animalInfoAnimalInstanceShown != null && _animalInfoAnimalInstanceShown.Level < freedomLevel)
            {
                ScreenControllerPopupGeneric popup = ScreenControllerPopupGeneric.GetGlobal();
                popup.ConfigureError(LocalizeManager.Instance.GetText("_POPUP_LEVEL_ANIMAL_FREEDOM"), "_ACCEPT",
                    ScreenViewPopupGeneric.CharacterType.None);
                popup.ShowWithoutTransition(ScreenChannels.POPUPMESSAGES);
            }
            else
            {
                _view.PanelConfirmationSetFree.SetActive(true);
            }
        }

        /// <summary>
        /// Offers to raise the shown animal to the next of levels 20, 25 or 30 for tickets. The
        /// cost is computed from the food still needed: the gap to FeedNeedToLevel(next − 1) plus
        /// 1, with a floor of 1, divided by 286, truncated, plus 1. Example: a gap of 1000 gives
        /// 1001 / 286 = 3.5, so 3 + 1 = 4.
        /// </summary>
        private void MaxLevelButton_OnInputClickEvent(IControlInput controlInput, PointerEventData eventData)
        {
            if (_animalInfoAnimalInstanceShown != null && _animalInfoAnimalInstanceShown.Level != 20 && _animalInfoAnimalInstanceShown.Level != 25 &&
                _animalInfoAnimalInstanceShown.Level != 30 && _animalInfoAnimalInstanceShown.Level != 31)
            {
                int nextLevel = _animalInfoAnimalInstanceShown.Level; ;
                if (_animalInfoAnimalInstanceShown.Level < 20)
                {
                    nextLevel = 20;
                }
                else if (_animalInfoAnimalInstanceShown.Level < 25)
                {
                    nextLevel = 25;
                }
                else if (_animalInfoAnimalInstanceShown.Level < 30)
                {
                    nextLevel = 30;
                }

                // A negative or zero gap still costs food 1, which makes the ticket cost 1.
                float foodNeeded = 0;
                foodNeeded = (_animalInfoAnimalInstanceShown.Archetype as AnimalArchetype).FeedNeedToLevel(nextLevel - 1) - _animalInfoAnimalInstanceShown.Food;
                foodNeeded = foodNeeded > 0 ? (foodNeeded + 1) : 1;
                _maximizeLevelCost = (int)(foodNeeded / 286f) + 1;
                _view.AnimalInfoMaxLevelCost.text = _maximizeLevelCost.ToString();
                // The confirmation text names the target level.
                _view.AnimalInfoMaxLevel.text = String.Format(LocalizeManager.Instance.GetText("_MAXLEVEL_CONFIRM"), nextLevel);
                _view.PanelConfirmationMaxLevel.SetActive(true);
            }
            else if (_animalInfoAnimalInstanceShown.Level == 31)
            {
                ScreenControllerPopupGeneric popup = ScreenControllerPopupGeneric.GetGlobal();
                popup.ConfigureError(LocalizeManager.Instance.GetText("_FEEDANIMAL_ALREADYATMAXLEVEL_NOMORE"),
                    "_ACCEPT", ScreenViewPopupGeneric.CharacterType.None);
                popup.ShowWithoutTransition(ScreenChannels.POPUPMESSAGES);
            }
            else
            {
                ScreenControllerPopupGeneric popup = ScreenControllerPopupGeneric.GetGlobal();
                popup.ConfigureError(string.Format(LocalizeManager.Instance.GetText("_FEEDANIMAL_ALREADYATMAXLEVEL"),
                   _animalInfoAnimalInstanceShown.Level, _animalInfoAnimalInstanceShown.Level + 1),
                        LocalizeManager.Instance.GetText("_ACCEPT"),
                       ScreenViewPopupGeneric.CharacterType.None);
                popup.ShowWithoutTransition(ScreenChannels.POPUPMESSAGES);
            }
        }

        /// <summary>
        /// Applies the same level filter as the max-level button before sending MaxLevelAnimalTask.
        /// The loading overlay shown here is hidden by OnMaxLevelAnimalTaskResult in every outcome.
        /// </summary>
        private void MaxLevelConfirmationClicked(IControlInput controlInput, PointerEventData eventData)
        {
            _view.PanelConfirmationMaxLevel.SetActive(false);
            if (_animalInfoAnimalInstanceShown != null && _animalInfoAnimalInstanceShown.Level != 20 && _animalInfoAnimalInstanceShown.Level != 25 &&
                _animalInfoAnimalInstanceShown.Level != 30 && _animalInfoAnimalInstanceShown.Level != 31)
            {

                HabitatInstance habitatInstance = _placeableBehaviour.BuildingInstance as HabitatInstance;
                MaxLevelAnimalTask t = new MaxLevelAnimalTask(_habitatInstance, _animalInfoAnimalInstanceShown);
                // The result handler also closes the info panel on success.
                t.OnTaskEnded += OnMaxLevelAnimalTaskResult;
                TaskManager.Instance.AddTask(t);
                ScreenControllerServerLoading.Show();
            }
            else if (_animalInfoAnimalInstanceShown.Level == 31)
            {
                ScreenControllerPopupGeneric popup = ScreenControllerPopupGeneric.GetGlobal();
                popup.ConfigureError(LocalizeManager.Instance.GetText("_FEEDANIMAL_ALREADYATMAXLEVEL_NOMORE"),
                    "_ACCEPT", ScreenViewPopupGeneric.CharacterType.None);
                popup.ShowWithoutTransition(ScreenChannels.POPUPMESSAGES);
            }
            else
            {
                ScreenControllerPopupGeneric popup = ScreenControllerPopupGeneric.GetGlobal();
                popup.ConfigureError(string.Format(LocalizeManager.Instance.GetText("_FEEDANIMAL_ALREADYATMAXLEVEL"),
                   _animalInfoAnimalInstanceShown.Level, _animalInfoAnimalInstanceShown.Level + 1),
                        LocalizeManager.Instance.GetText("_ACCEPT"),
                       ScreenViewPopupGeneric.CharacterType.None);
                popup.ShowWithoutTransition(ScreenChannels.POPUPMESSAGES);
            }
        }

        private void MaxLevelCancelClicked(IControlInput controlInput, PointerEventData eventData)
        {
            _view.PanelConfirmationMaxLevel.SetActive(false);
        }


        /// <summary>
        /// Frees the shown animal through an edition request. The animal goes in the constructor's
        /// ninth list, while move-to-inventory puts it in the third, and the remaining instance
        /// lists are empty.
        /// </summary>
        private void AnimalSetFreeConfirmationClicked(IControlInput controlInput, PointerEventData eventData)
        {
            _view.PanelConfirmationSetFree.SetActive(false);

            // Only the shown animal is sent. The habitat list stays empty unless this was the
            // habitat's last animal.
            List<ArchetypeInstance> animalInstancesToSell = new List<ArchetypeInstance>();
            List<ArchetypeInstance> habitatInstancesToSell = new List<ArchetypeInstance>();
            animalInstancesToSell.Add(_animalInfoAnimalInstanceShown);
            List<int> habitatTypes = new List<int>();

            // If this is the last animal, the habitat itself goes in the same request. The board
            // enters SilentEdition here, and Task_UpdateEditionOnTaskEnded pops that state once
            // the habitat is empty, or OnFreeAnimalTaskResult when the request fails.
            if ((_placeableBehaviour.BuildingInstance as HabitatInstance).ListAnimalIdsCount == 1)
            {
                HabitatInstance habitatInstanceToSell = _placeableBehaviour.BuildingInstance as HabitatInstance;
                habitatInstancesToSell.Add(habitatInstanceToSell);
                BoardBehaviour.Instance.PushState(eZooStates.SilentEdition);
                // The habitat types reported by RemoveHabitatExternal are passed into the request.
                habitatTypes = BoardBehaviour.Instance.RemoveHabitatExternal(_placeableBehaviour);
            }

            SerializableDictionary<Guid, Guid> animalToHabitatMap = new SerializableDictionary<Guid, Guid>();
            // Each animal is mapped to the habitat that GetTargetPlaceableBehaviour picks for its
            // archetype, unless that habitat is itself being sold in this request.
            foreach (ArchetypeInstance instanceToSell in animalInstancesToSell)
            {
                if (instanceToSell is AnimalInstance)
                {
                    int position = -1;
                    HabitatBehaviour habitatBehaviour = BoardBehaviour.Instance.GetTargetPlaceableBehaviour(instanceToSell.Archetype as AnimalArchetype, out position) as HabitatBehaviour;
                    if (habitatBehaviour != null && !habitatInstancesToSell.Contains(habitatBehaviour.BuildingInstance))
                    {
                        animalToHabitatMap.Add(instanceToSell.Id, habitatBehaviour.BuildingInstance.Id);
                    }
                }
            }
            UpdateEditionModeTaskSendInfo updateEditionInfo = new UpdateEditionModeTaskSendInfo(new List<ArchetypeInstance>(),
                                                                  habitatTypes,
                                                                  new List<ArchetypeInstance>(), new List<ArchetypeInstance>(),
                                                                  new List<ArchetypeInstance>(), habitatInstancesToSell, new SerializableDictionary<Guid, Guid>(), animalToHabitatMap, animalInstancesToSell,
                                                                  BoardBehaviour.Instance.GetDecorationsImprovingHabitats(),
                                                                  new List<ArchetypeInstance>());
            FreeAnimalTask t = new FreeAnimalTask(updateEditionInfo);
            t.OnTaskEnded += OnFreeAnimalTaskResult;
            TaskManager.Instance.AddTask(t);
        }

        private void AnimalSetFreeCancelClicked(IControlInput controlInput, PointerEventData eventData)
        {
            _view.PanelConfirmationSetFree.SetActive(false);

        }

        /// <summary>
        /// Moves the shown animal to the inventory through an UpdateEditionModeTask, with the same
        /// last-animal handling as set-free. The loading overlay and the _storingAnimal guard are
        /// released in Task_UpdateMoveToInventoryEditionOnTaskEnded.
        /// </summary>
        private void MoveToInventoryButton_OnInputClickEvent(IControlInput controlInput, PointerEventData eventData)
        {
            if (_storingAnimal == false)
            {
                _storingAnimal = true;
                ScreenControllerServerLoading.Show();
                List<ArchetypeInstance> animalInstancesToSell = new List<ArchetypeInstance>();
                List<ArchetypeInstance> habitatInstancesToSell = new List<ArchetypeInstance>();
                animalInstancesToSell.Add(_animalInfoAnimalInstanceShown);
                List<int> habitatTypes = new List<int>();
                if ((_placeableBehaviour.BuildingInstance as HabitatInstance).ListAnimalIdsCount == 1)
                {
                    HabitatInstance habitatInstanceToSell = _placeableBehaviour.BuildingInstance as HabitatInstance;
                    habitatInstancesToSell.Add(habitatInstanceToSell);
                    BoardBehaviour.Instance.PushState(eZooStates.SilentEdition);
                    habitatTypes = BoardBehaviour.Instance.RemoveHabitatExternal(_placeableBehaviour);
                }

                // Built the same way as in AnimalSetFreeConfirmationClicked: habitats being sold
                // are left out of the map.
                SerializableDictionary<Guid, Guid> animalToHabitatMap = new SerializableDictionary<Guid, Guid>();
                foreach (ArchetypeInstance instanceToSell in animalInstancesToSell)
                {
                    if (instanceToSell is AnimalInstance)
                    {
                        int position = -1;
                        HabitatBehaviour habitatBehaviour = BoardBehaviour.Instance.GetTargetPlaceableBehaviour(instanceToSell.Archetype as AnimalArchetype, out position) as HabitatBehaviour;
                        if (habitatBehaviour != null && !habitatInstancesToSell.Contains(habitatBehaviour.BuildingInstance))
                        {
                            animalToHabitatMap.Add(instanceToSell.Id, habitatBehaviour.BuildingInstance.Id);
                        }
                    }
                }
                UpdateEditionModeTaskSendInfo updateEditionInfo = new UpdateEditionModeTaskSendInfo(new List<ArchetypeInstance>(),
                                                                      habitatTypes,
                                                                      animalInstancesToSell, new List<ArchetypeInstance>(),
                                                                      new List<ArchetypeInstance>(), habitatInstancesToSell, new SerializableDictionary<Guid, Guid>(), animalToHabitatMap, new List<ArchetypeInstance>(), BoardBehaviour.Instance.GetDecorationsImprovingHabitats(),
                                                                      new List<ArchetypeInstance>());
                UpdateEditionModeTask t = new UpdateEditionModeTask(updateEditionInfo);
                t.OnTaskEnded += Task_UpdateMoveToInventoryEditionOnTaskEnded;
                TaskManager.Instance.AddTask(t);
            }
        }

       

        /// <summary>
        /// Shows a rewarded ad unless CurrentVideoReward is 5. View inputs are disabled and the
        /// loading overlay is shown while the ad runs, and OnVideoButtonFinishedCallback restores
        /// both.
        /// </summary>
        void OnShowVideoAd(IControlInput controlInput, PointerEventData eventData)
        {
            if (_habitatInstance.CurrentVideoReward != 5)
            {
                _view.RecomputeRegisteredControlInputs();
                _view.SetControlsInputActive(false);
                ScreenControllerServerLoading.Show();
                GameAds.Show(GameAds.Zone.Rewarded, OnVideoButtonFinishedCallback);
            }
        }

        /// <summary>
        /// Restores input first, then asks the server to credit a finished ad. On success the
        /// reward counter and start time are copied from the server's habitat, and the bar and
        /// yield are refreshed. An unfinished ad shows the ads-unavailable popup.
        /// </summary>
        void OnVideoButtonFinishedCallback(bool finished)
        {
            ScreenControllerServerLoading.Hide();
            _view.RecomputeRegisteredControlInputs();
            _view.SetControlsInputActive(true);
            if (finished)
            {
                HabitatWatchVideoTask habitatWatchVideoTask = new HabitatWatchVideoTask(_habitatInstance.Id.ToString());
                habitatWatchVideoTask.OnTaskEnded += taskResult =>
                {
                    if (taskResult.IsOK)
                    {
                        HabitatWatchVideoTaskResult newHabitatResult = taskResult as HabitatWatchVideoTaskResult;
                        _habitatInstance.CurrentVideoReward = newHabitatResult.habitatInstance.CurrentVideoReward;
                        _habitatInstance.VideoRewardStart = newHabitatResult.habitatInstance.VideoRewardStart;
                        SetupVideoAd();
                        _habitatInstance.CalculateYieldPerSec();
                    }
                };
                TaskManager.Instance.AddTask(habitatWatchVideoTask);
            }
            else
            {
                ScreenControllerPopupGeneric popup = ScreenControllerPopupGeneric.GetGlobal();
                string errorText = String.Format(LocalizeManager.Instance.GetText("_NOT_AVAILABLE_ADS"));
                popup.Configure1Button(errorText, "_ACCEPT", false, null, null, ScreenViewPopupGeneric.CharacterType.None);
                popup.ShowWithoutTransition(ScreenChannels.POPUPMESSAGES);
            }
        }

        /// <summary>
        /// On success, the habitat plays its freed-animal handling, and the shared edition handler
        /// removes the animal visual and, if the habitat is now empty, the habitat itself. The Adn
        /// information is then replaced and each freed instance is removed from the board. The
        /// failure branch is described by the comment in AnimalSetFreeConfirmationClicked.
        /// </summary>
        void OnFreeAnimalTaskResult(TaskResult result)
        {
            FreeAnimalTaskResult freeAnimalResult = result as FreeAnimalTaskResult;
            if (freeAnimalResult != null && freeAnimalResult.IsOK)
            {
                HabitatBehaviour habitat = _placeableBehaviour as HabitatBehaviour;
                if (habitat != null)
                {
                    habitat.DoFreedAnimal();
                }
                // This must run before anything clears _animalInfoAnimalInstanceShown, because the
                // handler uses that animal's id to find the slot to remove.
                Task_UpdateEditionOnTaskEnded(freeAnimalResult.ToEditionModeResult());
                BoardBehaviour.Instance.ZooBoard.AdnInfo = freeAnimalResult.allAnimalAdnResponse.AdnInformation;
                // Missions are updated once for each freed animal, before that animal is removed
                // from the board.
                foreach(ArchetypeInstance removedAnimalInstance in freeAnimalResult.freedAnimals)
                {
                    BoardBehaviour.Instance.MissionManager.UpdateMissions();
                    BoardBehaviour.Instance.ZooBoard.RemoveInstance(removedAnimalInstance);
                }
            }
            else if ((_placeableBehaviour.BuildingInstance as HabitatInstance).ListAnimalIdsCount == 1)
            {
                BoardBehaviour.Instance.PopState();
            }
        }

        /// <summary>
        /// Mirrors OnFeedAnimalTaskEnded: server state is applied only when no newer local feed is
        /// pending for the animal. On success it also logs the ticket cost and closes the info
        /// panel. On failure a ticket shortage opens the premium no-resources screen, and a
        /// max-level error opens a popup.
        /// </summary>
        void OnMaxLevelAnimalTaskResult(TaskResult result)
        {
            MaxLevelAnimalTaskResult maxLevelResult = result as MaxLevelAnimalTaskResult;
            if (maxLevelResult != null)
            {

                if (maxLevelResult.IsOK)
                {
                    bool apply = true;
                    BoardBehaviour.Instance.MissionManager.UpdateMissions();
                    if (_dicDeferredAnimalFeedInfo.ContainsKey(maxLevelResult.Animal) && _dicDeferredAnimalFeedInfo[maxLevelResult.Animal].IsAccumulating)
                    {
                        apply = false;
                    }

                    if (apply)
                    {
                        BoardBehaviour.Instance.ApplyNewServerUserState(maxLevelResult.NewUserState);
                        BoardBehaviour.Instance.FeedAnimal(maxLevelResult.Animal.Id, maxLevelResult.AnimalFoodResult, maxLevelResult.AnimalLevelResult);
                    }

                    // Reports the cost computed when the confirmation panel was opened.
                    AppStatsManager.Instance.NewEvent("Other", "MaximizeAnimalLevel", maxLevelResult.Animal.ArchetypeID, _maximizeLevelCost);
                    // update buttons
                    if (this.gameObject != null && this.gameObject.activeSelf)
                    {
                        SetAnimalsButtons();
                        SetUpHabitatInfo(true);
                    }
                    AnimalInfoPanelCloseClicked(null, null);
                }
                else
                {
                    if (maxLevelResult.NotEnoughTickets)
                    {
                        ScreenControllerNoResources.Show(ScreenControllerNoResources.ResourceType.PremiumCoins);
                    }
                    else if (maxLevelResult.ResultCode == (int)ErrorCode.AnimalMaxLevelReached)
                    {
                        ScreenControllerPopupGeneric popup = ScreenControllerPopupGeneric.GetGlobal();
                        ZooDatabase database = DocumentService.Instance.GetDocument<ZooDatabase>("ZooDB");
                        int maxLevel = (int)database.GlobalParams["MaxAnimalLevel"];
                        if (maxLevelResult.Animal.Level == maxLevel)
                        {
                            popup.ConfigureError(LocalizeManager.Instance.GetText("_FEEDANIMAL_ALREADYATMAXLEVEL_NOMORE"),
                                    LocalizeManager.Instance.GetText("_ACCEPT"),
                                    ScreenViewPopupGeneric.CharacterType.None);
                            popup.ShowWithoutTransition(ScreenChannels.POPUPMESSAGES);
                        }
                        else
                        {
                            popup.ConfigureError(string.Format(LocalizeManager.Instance.GetText("_FEEDANIMAL_ALREADYATMAXLEVEL"),
                                maxLevelResult.Animal.Level, maxLevelResult.Animal.Level + 1),
                                    LocalizeManager.Instance.GetText("_ACCEPT"),
                                    ScreenViewPopupGeneric.CharacterType.None);
                            popup.ShowWithoutTransition(ScreenChannels.POPUPMESSAGES);
                        }
                    }
                }
            }

            // Runs for every outcome, including a result of another type, so the overlay from
            // MaxLevelConfirmationClicked never stays up.
            ScreenControllerServerLoading.Hide();
        }

        /// <summary>
        /// Releases the inventory guard and overlay, and moves the animal to the inventory by id.
        /// This happens before the shared handler, which clears the shown animal through
        /// AnimalInfoPanelCloseClicked.
        /// </summary>
        private void Task_UpdateMoveToInventoryEditionOnTaskEnded(TaskResult result)
        {
            _storingAnimal = false;
            ScreenControllerServerLoading.Hide();
            BoardBehaviour.Instance.ZooBoard.ZooInventory.MoveToInventory(_animalInfoAnimalInstanceShown.Id);
            Task_UpdateEditionOnTaskEnded(result);
        }

        /// <summary>
        /// Finds the freed or stored animal's slot by id, removes its visual, submits the building
        /// update, closes the info panel and refreshes the header. If no animals remain, it pops
        /// the state pushed earlier, removes and destroys the habitat, and starts the exit.
        /// </summary>
        private void Task_UpdateEditionOnTaskEnded(TaskResult result)
        {
            HabitatBehaviour habitat = _placeableBehaviour as HabitatBehaviour;
            // The slot must be looked up before AnimalInfoPanelCloseClicked nulls
            // _animalInfoAnimalInstanceShown.
            int position = (habitat.BuildingInstance as HabitatInstance).ListAnimalIds.IndexOf(_animalInfoAnimalInstanceShown.Id);
            BoardBehaviour.Instance.RemoveAnimal(habitat, position);		// do remove visual animal
            BoardBehaviour.Instance.OnSubmitUpdateBuildings(result);				// store hab
            AnimalInfoPanelCloseClicked(null, null);
            SetUpHabitatInfo(true);
            // Zero animals means the habitat itself was part of the request.
            if ((_placeableBehaviour.BuildingInstance as HabitatInstance).ListAnimalIdsCount == 0)
            {
                BoardBehaviour.Instance.PopState();
                HabitatInstance habitatInstanceToSell = _placeableBehaviour.BuildingInstance as HabitatInstance;
                BoardBehaviour.Instance.ZooBoard.RemoveInstance(habitatInstanceToSell);
                // Removed from the snapshot so OnScreenDeactivate does not try to re-enable a
                // destroyed object.
                _placeableBehavioursScene.Remove(_placeableBehaviour);
                ObjectFactory.DestroyVisualBuilding(_placeableBehaviour.gameObject);
                // Starts the drive-out, because there is no habitat left to show.
                OnExitButtonClickCallback(null, null);
            }
        }

        /// <summary>
        /// The header index is the animal's position in the habitat list. In fusion mode the click
        /// chooses the partner: choosing the first pick again re-enables the panels, and a
        /// different animal opens the fusion confirmation. Outside fusion mode, breeding or donated
        /// animals get a popup, and any other animal opens the info panel.
        /// </summary>
        void HeaderButton_OnInputClickEvent(IControlInput controlInput, PointerEventData eventData)
        {
            HabitatInstance habitatInstance = _placeableBehaviour.BuildingInstance as HabitatInstance;
            if (habitatInstance != null)
            {
                int selectedPosition = _view.HeaderAnimalPanels.IndexOf(controlInput as ControlInput);
                List<AnimalInstance> allAnimals = habitatInstance.GetListAnimals();
                if (IsSelectionFusion)
                {
                    _animalFusion2 = allAnimals[selectedPosition];
                    if (_animalFusion1 == _animalFusion2)
                    {
                        EnableAnimalInfoPanels(true);
                    }
                    else if (_animalFusion1 != null && _animalFusion2 != null)
                    {
                        _view.PanelConfirmationFusion.SetActive(true);
                    }

                    SetUpHabitatInfo(true);
                }
                else if (allAnimals[selectedPosition].IsBreeding || allAnimals[selectedPosition].IsBeingDonated)
                {
                    ScreenControllerPopupGeneric popup = ScreenControllerPopupGeneric.GetGlobal();
                    popup.ConfigureError(LocalizeManager.Instance.GetText("_POPUP_ANIMAL_BREEDING"),
                        LocalizeManager.Instance.GetText("_ACCEPT"),
                        ScreenViewPopupGeneric.CharacterType.Carer);
                    popup.ShowWithoutTransition(ScreenChannels.POPUPMESSAGES);
                }
                else
                {
                    SetUpPopupForAnimal(allAnimals[selectedPosition], selectedPosition);
                }
            }
        }

        /// <summary>
        /// The flag is read by Update after the drive-out, which then opens the services screen.
        /// </summary>
        void LockedButton_OnInputClickEvent(IControlInput controlInput, PointerEventData eventData)
        {
            _gotoVeterinary = true;
            OnExitButtonClickCallback(controlInput, eventData);
        }

        /// <summary>
        /// Shows or hides the tick child under the header panel's parent. A panel with no such
        /// child is left as it is.
        /// </summary>
        void SetAnimalTickActive(int index, bool enabled)
        {
			GameObject tickObject = Framework.Utils.Scene.SearchForChildByGameObject( _view.HeaderAnimalPanels[index].transform.parent.gameObject, AnimalTickObjectName);
            if (tickObject)
            {
                tickObject.SetActive(enabled);
            }
        }

        /// <summary>
        /// Sends both fusion picks with the habitat and its behaviours. The loading overlay is
        /// hidden in Task_AnimalFusionOnTaskEnded.
        /// </summary>
        void AnimalFusionConfirmationClicked(IControlInput controlInput, PointerEventData eventData)
        {
            _view.PanelConfirmationFusion.SetActive(false);
            HabitatInstance habitatInstance = _placeableBehaviour.BuildingInstance as HabitatInstance;
            AnimalFusionTask t = new AnimalFusionTask(_animalFusion1, _animalFusion2, habitatInstance, _placeableBehaviour as HabitatBehaviour, _animalBehaviour);
            t.OnTaskEnded += Task_AnimalFusionOnTaskEnded;
            TaskManager.Instance.AddTask(t);
            ScreenControllerServerLoading.Show();
        }

        /// <summary>
        /// Clears both picks, which also leaves fusion mode, then restores the normal header and
        /// panels.
        /// </summary>
        void AnimalFusionCancelClicked(IControlInput controlInput, PointerEventData eventData)
        {
            _view.PanelConfirmationFusion.SetActive(false);
            _animalFusion1 = null;
            _animalFusion2 = null;
            SetUpHabitatInfo(true);
            EnableAnimalInfoPanels(true);
        }

        /// <summary>
        /// Any fusion result clears the picks and restores the panels. A fusion-max-level error
        /// also shows the "no more levels" popup.
        /// </summary>
        void Task_AnimalFusionOnTaskEnded(TaskResult result)
        {
            ScreenControllerServerLoading.Hide();
            AnimalFusionTaskResult fusionResult = result as AnimalFusionTaskResult;
            if (fusionResult != null)
            {
                _animalFusion1 = null;
                _animalFusion2 = null;
                SetUpHabitatInfo(true);
                EnableAnimalInfoPanels(true);
                if (fusionResult.ResultCode == (int)ErrorCode.AnimalFusionMaxLevelReached)
                {
                    ScreenControllerPopupGeneric popup = ScreenControllerPopupGeneric.GetGlobal();
                    popup.ConfigureError(LocalizeManager.Instance.GetText("_FEEDANIMAL_ALREADYATMAXLEVEL_NOMORE"),
                        LocalizeManager.Instance.GetText("_ACCEPT"),
                        ScreenViewPopupGeneric.CharacterType.None);
                    popup.ShowWithoutTransition(ScreenChannels.POPUPMESSAGES);
                }
            }
        }

        /// <summary>
        /// Also called with nulls after task results. Clearing _animalInfoAnimalInstanceShown is
        /// what ends the info-panel target.
        /// </summary>
        void AnimalInfoPanelCloseClicked(IControlInput controlInput, PointerEventData eventData)
        {
            _view.AnimalInfoPanel.SetActive(false);
            EnableAnimalInfoPanels(true);
            SetUpHabitatInfo(true);
            _animalInfoAnimalInstanceShown = null;
        }

        /// <summary>
        /// Fills the info panel for one animal and makes it the target of the panel's actions. In
        /// the colour row only the child at the animal's slot stays active. In the level-colour row
        /// the first and last children are left untouched and the inner ones are toggled. Example:
        /// six children and slot 2 means children 1 to 4 are toggled, with only child 2 active.
        /// </summary>
        void SetUpPopupForAnimal(AnimalInstance animalInstance, int iAnimalPos)
        {
            ZooDatabase database = DocumentService.Instance.GetDocument<ZooDatabase>("ZooDB");
            int fusionMinLevel = (int)database.GlobalParams["FusionMinLevel"];
            int fusionNumSteps = (int)database.GlobalParams["FusionNumSteps"];
            int fusionLevelsBetweenSteps = (int)database.GlobalParams["FusionLevelsBetweenSteps"];
            int maxLevel = (int)database.GlobalParams["MaxAnimalLevel"];

            _animalInfoAnimalInstanceShown = animalInstance;

            _view.AnimalInfoPanel.SetActive(true);
            _view.AnimalName.text = animalInstance.Nick.ToString();
            // The localisation key is "_" followed by the upper-cased archetype id.
            _view.AnimalInfoLabel.text = LocalizeManager.Instance.GetText("_"+animalInstance.ArchetypeID.ToUpper());
            _view.AnimalInfoLevelText.text = animalInstance.Level.ToString();
            _view.AnimalInfoImage.overrideSprite = ResourceManager.GetAnimalSprite(animalInstance.Archetype as AnimalArchetype);
            {
                int ccCount = _view.AnimalInfoColorObject.childCount;
                GameObject[] objChilds = new GameObject[ccCount];
                for (int i=0;i < ccCount; ++i)
                    objChilds[i] = _view.AnimalInfoColorObject.GetChild(i).gameObject;

                for (int i = 0; i < objChilds.Length; i++)
                {
                    objChilds[i].SetActive(i == iAnimalPos);
                }
            }

            {
                int ccCount = _view.AnimalInfoLevelColorObject.childCount;
                GameObject[] objChilds = new GameObject[ccCount];
                for (int i=0;i < ccCount; ++i)
                    objChilds[i] = _view.AnimalInfoLevelColorObject.GetChild(i).gameObject;

                for (int i = 0; i < objChilds.Length; i++)
                {
                    if (i < objChilds.Length - 1 && i > 0)
                    {
                        objChilds[i].SetActive(i == iAnimalPos);
                    }
                }
            }
            _view.AnimalInfoRarityView.SetupView(animalInstance.GetRarity(fusionMinLevel, fusionLevelsBetweenSteps));
            HabitatBehaviour habitatBehaviour = _placeableBehaviour as HabitatBehaviour;
            // Same formatting as the habitat yield: three decimals for premium, a truncated
            // currency value for coins.
            if (habitatBehaviour.CurrencyType == eCurrencyType.premiumCoins)
            {
                _view.AnimalRevenue.text = String.Format(LocalizeManager.Instance.GetText("_HABITAT_YIELDPERHOUR"),
                    (animalInstance.CalculateYieldPerSec() * Constants.SECONDS_IN_HOUR).ToString("0.000"));
            }
            else
            {
                _view.AnimalRevenue.text = String.Format(LocalizeManager.Instance.GetText("_HABITAT_YIELDPERHOUR"),
                    StringEx.GetCurrencyFormat((int)(animalInstance.CalculateYieldPerSec() * Constants.SECONDS_IN_HOUR)));
            }

            HabitatInstance habitatInstance = _placeableBehaviour.BuildingInstance as HabitatInstance;
            List<AnimalInstance> allAnimals = habitatInstance.GetListAnimals();
            bool canFuse = false;
            for (int i = 0; i < allAnimals.Count; i++)
            {
                if (allAnimals[i] != null && allAnimals[i] != _animalInfoAnimalInstanceShown &&
                    _animalInfoAnimalInstanceShown.IsFusionableWith(allAnimals[i], fusionMinLevel, fusionNumSteps, fusionLevelsBetweenSteps))
                {
                    canFuse = true;
                }
            }

            // The fusion button is always shown and bound for the panel's animal.
            // FusionButton_OnInputClickEvent decides whether fusion is allowed.
            if (_animalInfoAnimalInstanceShown != null)
            {
                _view.FusionButton.transform.parent.gameObject.SetActive(true);
                _view.FusionButton.OnInputClickEvent -= FusionButton_OnInputClickEvent;
                _view.FusionButton.OnInputClickEvent += FusionButton_OnInputClickEvent;
            }
        }

        /// <summary>
        /// Applies one feed locally and queues it for the server. Checks run in order: at
        /// MaxAnimalLevel, fusionable, then affordable. Each refusal shows UI and returns false. On
        /// success food moves from the user to the animal, the level rises by at most one, and the
        /// deferred record grows.
        /// </summary>
        bool FeedAnimal(AnimalInstance animalInstance)
        {
            AnimalArchetype animalArchetype = animalInstance.Archetype as AnimalArchetype;
            float fAnimalFoodCost = animalArchetype.FeedCost(animalInstance.Level);

            ZooDatabase database = DocumentService.Instance.GetDocument<ZooDatabase>("ZooDB");
            int fusionMinLevel = (int)database.GlobalParams["FusionMinLevel"];
            int fusionNumSteps = (int)database.GlobalParams["FusionNumSteps"];
            int fusionLevelsBetweenSteps = (int)database.GlobalParams["FusionLevelsBetweenSteps"];
            int maxLevel = (int)database.GlobalParams["MaxAnimalLevel"];

            ScreenControllerPopupGeneric popup = ScreenControllerPopupGeneric.GetGlobal();

            if (animalInstance.Level == maxLevel)
            {
                popup.ConfigureError(LocalizeManager.Instance.GetText("_FEEDANIMAL_ALREADYATMAXLEVEL_NOMORE"),
                        LocalizeManager.Instance.GetText("_ACCEPT"),
                        ScreenViewPopupGeneric.CharacterType.None);
                popup.ShowWithoutTransition(ScreenChannels.POPUPMESSAGES);
                return false;
            }

            if (animalInstance.IsFusionable(fusionMinLevel, fusionNumSteps, fusionLevelsBetweenSteps))
            {
                popup.ConfigureError(string.Format(LocalizeManager.Instance.GetText("_FEEDANIMAL_ALREADYATMAXLEVEL"),
                    animalInstance.Level, animalInstance.Level + 1),
                        LocalizeManager.Instance.GetText("_ACCEPT"),
                        ScreenViewPopupGeneric.CharacterType.None);
                popup.ShowWithoutTransition(ScreenChannels.POPUPMESSAGES);
                return false;
            }

            // Affordability is checked against User.Food, and the deduction below writes through
            // User.Currency.
            if (BoardBehaviour.Instance.User.Food < fAnimalFoodCost)
            {
                ScreenControllerNoResources.Show(ScreenControllerNoResources.ResourceType.Food);
                return false;
            }

            BoardBehaviour.Instance.User.Currency.SetFood(BoardBehaviour.Instance.User.Currency.Food - fAnimalFoodCost);
            animalInstance.Food += fAnimalFoodCost;
            // Strictly greater than. Example: threshold 500, food 480 and cost 30 give 510, so the
            // level goes from 4 to 5. Only one level is gained per call even if several thresholds
            // are passed.
            if (animalInstance.Food > animalArchetype.FeedNeedToLevel(animalInstance.Level)) animalInstance.Level++;

            // A record left by FeedAnimalServer still exists with zeros, so the else branch takes
            // it from Food 0 and TimesFed 0 to one feed's worth.
            if (!_dicDeferredAnimalFeedInfo.ContainsKey(animalInstance))
            {
                DeferredAnimalFeedInfo info = new DeferredAnimalFeedInfo();
                info.Init();
                info.Food = fAnimalFoodCost;
                info.TimesFed = 1;
                _dicDeferredAnimalFeedInfo.Add(animalInstance, info);
            }
            else
            {
                _dicDeferredAnimalFeedInfo[animalInstance].Food += fAnimalFoodCost;
                // Each extra feed restarts the quiet period, which delays the send.
                _dicDeferredAnimalFeedInfo[animalInstance].Timer = 0.0f;
                _dicDeferredAnimalFeedInfo[animalInstance].TimesFed++;
            }

            // Header and feed panels are refreshed immediately, without waiting for the server.
            SetAnimalsButtons();
            SetUpHabitatInfo(true);
           
            return true;
        }

        /// <summary>
        /// Sends the accumulated batch for one animal and zeroes the record. The record stays in
        /// the dictionary, with IsAccumulating false until the next feed. Without a record nothing
        /// is sent. Both paths return true.
        /// </summary>
        bool FeedAnimalServer(AnimalInstance animalInstance)
        {
            if (!_dicDeferredAnimalFeedInfo.ContainsKey(animalInstance)) return true;

            FeedAnimalTask t = new FeedAnimalTask(_habitatInstance, animalInstance, _dicDeferredAnimalFeedInfo[animalInstance].Food, _dicDeferredAnimalFeedInfo[animalInstance].TimesFed);
            t.OnTaskEnded += OnFeedAnimalTaskEnded;
            TaskManager.Instance.AddTask(t);

            // Zeroed after queuing, so a later feed starts a new batch. OnFeedAnimalTaskEnded uses
            // IsAccumulating to tell whether such a batch exists.
            _dicDeferredAnimalFeedInfo[animalInstance].Timer = 0.0f;
            _dicDeferredAnimalFeedInfo[animalInstance].Food = 0.0f;
            _dicDeferredAnimalFeedInfo[animalInstance].TimesFed = 0;

            return true;
        }


        void OnDragFoodFXStart(Vector3 foodPos)
        {
        }

        void OnDragFoodFXUpdate(Vector3 foodPos)
        {
        }

        /// <summary>
        /// Plays the eating animation, a feed effect one unit above the animal and a UI sound. When
        /// the feed raised the level, it also plays the level-up effect, text trigger and the
        /// archetype's level-up audio.
        /// </summary>
        void OnDragFoodFXEndedOnAnimal(Vector3 foodPos, HabitatInstance habitatInstance, HabitatBehaviour habitatBehaviour,
            AnimalBehaviour animalBehaviour, GameObject animal, AnimalInstance animalInstance, float foodCost, bool bLevelUp)
        {
            animal.GetComponent<Animator>().SetTrigger("Eating");

            _view.AnimalFeedFx.gameObject.transform.position = animal.transform.position;
            _view.AnimalFeedFx.gameObject.transform.position += new Vector3(0.0f, 1.0f, 0.0f);

            _view.AnimalFeedFx.Play();
            AudioManager.Instance.CreateAudioAndPlay("main", "Assets/Game/Audio/UI/Mission_access.wav", AudioChannels.SOUNDFX);

            AnimalArchetype animalArchetype = animalInstance.Archetype as AnimalArchetype;

            if (bLevelUp)
            {
                _view.AnimalLevelUpFx.gameObject.transform.position = animal.transform.position;
                _view.AnimalLevelUpFx.Play();

                _view.AnimalLevelUpTextAnimator.SetTrigger("LevelUp");

                ResourceManager.PlayLevelUpAnimalAudio(animalArchetype);
            }
        }

        void OnDragFoodFXEndedInvalid(Vector3 foodPos)
        {
        }

        /// <summary>
        /// Hiding turns off every disk but leaves the feed panels as they are. Showing turns on a
        /// disk and a feed panel for each slot that has an animal object, and moves the disk onto
        /// the animal. The show branch needs _animalBehaviour and enough disks and panels for its
        /// slot count.
        /// </summary>
        void EnableAnimalInfoPanels(bool bEnable)
        {
            if (!bEnable)
            {
                if (_selectionDisks != null)
                for (int i = 0; i < _selectionDisks.Count; ++i)
                {
                    _selectionDisks[i].SetActive(false);
                }
            }
            else
            {
                if (_selectionDisks != null)
                for (int i = 0; i < _animalBehaviour.GetAnimalSlotCount(); ++i)
                {
                    GameObject animalGB = _animalBehaviour.GetAnimal(i);
                    _selectionDisks[i].SetActive(bEnable && animalGB != null);
                    if (animalGB != null)
                    {
                        _selectionDisks[i].transform.position = animalGB.transform.position;
                    }

                    _view.FeedAnimalsPanel[i].gameObject.SetActive(bEnable && animalGB != null);
                }
            }
        }

        /// <summary>
        /// Fusion mode lasts from the first pick until a cancel, a fusion result or deactivation
        /// clears _animalFusion1.
        /// </summary>
        bool IsSelectionFusion { get { return (_animalFusion1 != null); } }
    }
}
