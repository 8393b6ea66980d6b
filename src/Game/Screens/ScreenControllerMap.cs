/*
 * Drives the zoo map screen. It ties the shared BoardBehaviour board to its ScreenViewMap and
 * mirrors every board Person as a pooled character plus balloon. It also switches HUD groups as
 * the board pushes and pops zoo states. OnScreenLoaded sets up the board, assigns _view and queues
 * an offer request. Most other members dereference _view without a check, so that call comes
 * first. OnScreenActivate shows the map HUD, and OnFocus subscribes to board, people and button
 * events while the map is on top, removing most of them when focus is lost. Update refreshes
 * people each frame, applies a pending camera centring and keeps the achievement popup in step
 * with the mission manager.
 */
#region

using System;
using System.Collections.Generic;
using UnityEngine;
using Framework;
using Framework.Audio;
using Framework.Containers;
using Framework.GUI;
using Framework.GUI.Controller;
using Framework.IO.DocumentService;
using Framework.Utils;
using Framework.Utils.Patterns;
using Framework.Utils.Tasks;
using Game.Screens;
using Game.Board;
using Game.Board.People;
using Game.Components;
using Game.Docs.Shared;
using Game.Docs.Shared.Archetypes;
using Game.Tasks;
using UnityEngine.UI;
using Random = UnityEngine.Random;
using Game.Docs.Shared.Archetypes.Missions;
#endregion

namespace Game.Screens
{
    /* <summary>
     * Renders the game map the where player see all its properties 
     * regarding the zoo and interact with it
     * </summary>
     */
    public class ScreenControllerMap : ScreenController
    {
        public const float SplashTime = 4f;

        /// <summary>
        /// Pair of scene objects handed to OnNewPerson listeners and GetPeopleByRole callers. It is
        /// filled from a PersonData entry, so both fields reference the same objects the map later
        /// releases in OnPeopleOnRemovePerson.
        /// </summary>
        public struct PersonVisual
        {
            public GameObject Character;
            public GameObject Ballon;
        }
        #region IScreenController
        public override string SceneName
        {
            get { return "Scr_Map"; }
            
        }
        public override ScreenManager.PersistenceHint Persistence { get { return ScreenManager.PersistenceHint.Default; } }
        public override string AudioName { get { return "Assets/Game/Audio/Music/Zoo_Ingame_theme.wav"; } }
        public override bool AudioOverrides { get { return false; } }
        public override string WorldCameraName
        {
            get
            { 
                return string.Empty;
            }
        }
        #endregion

        #region Internal structs
        /// <summary>
        /// Raised at the end of OnPeopleOnNewPerson, after the person is already in _people and its
        /// character and balloon are positioned and parented, so listeners can use both objects at
        /// once.
        /// </summary>
        public delegate void NewPersonDelegate(Person p, PersonVisual visual);
        public event NewPersonDelegate OnNewPerson;
        /// <summary>
        /// Raised after OnPeopleOnRemovePerson has released the person's objects and removed it
        /// from _people; listeners get only the Person and should drop any PersonVisual they kept
        /// for it.
        /// </summary>
        public delegate void RemovePersonDelegate(Person p);
        public event RemovePersonDelegate OnRemovePerson;
		/// <summary>
		/// Map from each board Person to the scene objects created for it. OnPeopleOnNewPerson adds
		/// entries and OnPeopleOnRemovePerson removes them, while UpdatePeople walks it every frame
		/// and ShowBallons walks it on demand.
		/// </summary>
		private Dictionary<Person,PersonData> _people = new Dictionary<Person, PersonData>();

        /// <summary>
        /// Builds a new list on every call, sized to the whole people count, and copies in only
        /// people whose archetype role matches; the return value equals list.Count. With no people
        /// or no match it returns 0 and an empty, non-null list. Example: three tracked people, two
        /// of role Personnel, yields 2.
        /// </summary>
        public int GetPeopleByRole(eCharacterRole role, out List<KeyValuePair<Person,PersonVisual>> list)
        {
            list = new List<KeyValuePair<Person, PersonVisual>>(_people.Count);
            foreach (var keyValuePair in _people)
            {
                if (keyValuePair.Key.Archetype.Role == role)
                {
                    PersonVisual v = new PersonVisual();
                    v.Character = keyValuePair.Value.Character;
                    v.Ballon = keyValuePair.Value.Balloon;
                    list.Add(new KeyValuePair<Person, PersonVisual>(keyValuePair.Key, v));
                }

            }
            return list.Count;
        }

        /// <summary>
        /// Per-person bookkeeping kept only inside this map; GetPeopleByRole and OnNewPerson expose
        /// its objects through PersonVisual instead.
        /// </summary>
        private class PersonData
        {
            /// <summary>
            /// Set by OnPeopleOnEnablePerson and cleared by UpdatePeople at the end of every frame,
            /// so it forces exactly one animator refresh on the first frame after a person is
            /// toggled.
            /// </summary>
            public bool RecentEnabled = false;
            public GameObject Character; // The actual game object
            public CharacterAnimator CharacterAnim; // Animator to access speed
            public GameObject Balloon; // The ballon
        }
        #endregion
        #region Variables
        /// <summary>
        /// Set when the map regains focus and cleared in the next Update after UpdatePeople has
        /// read it, so every enabled person gets its Walk and Idle flags reapplied once.
        /// </summary>
        private bool _reactiveScreen = false;
        /// <summary>
        /// Whether balloons may appear at all. ShowBallons sets it from screen blocking,
        /// UpdatePeople sets it from MissionManager.PlayingAnEvent, and UpdateBalloon combines it
        /// with each person's wish.
        /// </summary>
        private bool _showingBallons = true;
        /// <summary>
        /// Action triggerd when the Map is loaded in the MainScene
        /// </summary>
        public static System.Action OnScreenControllerMapLoaded;
        /// <summary>
        /// (Static) Accessor to top controller
        /// </summary>
        public static ScreenControllerMap Controller
        {
            get
            {
                return ScreenManager.Instance.GetScreen<ScreenControllerMap>();
            }
        }
        /// <summary>
        /// (Static) Accessor to all controllers
        /// </summary>
        public static ScreenControllerMap[] Controllers
        {
            get
            {
                return ScreenManager.Instance.GetScreens<ScreenControllerMap>();
            }
        }

        /// <summary>
        /// Both view accessors read _view, so they only work after OnScreenLoaded has assigned it.
        /// </summary>
        public HabitatInputBehaviour HabitatInputBehaviour
        {
            get
            {
                return _view.GroupHabitat;
            }
        }

        public BuildingSkipInputBehaviour BuildingSkipInputBehaviour
        {
            get
            {
                return _view.BuildingSkip;
            }
        }
        /// <summary>
        /// Assigned from View in OnScreenLoaded; most members use it without a null check and so
        /// depend on that method having run first.
        /// </summary>
        ScreenViewMap _view = null;
        /// <summary>
        /// Created on a focus gain when none exists and removed when focus is lost, so each later
        /// focus gain makes a new instance.
        /// </summary>
        Framework.Audio.AudioInstance _ambientSound = null;

        /// <summary>
        /// A list of the progress bar created dinamically to be shown over world space's items of the map
        /// </summary>
        List<ProgressBehaviourView> _listProgresses = new List<ProgressBehaviourView>();

        /// <summary>
        /// Flags for EnableHUD and DisableHUD. Members are distinct bits so they combine with |,
        /// for example Shop | Missions is 3, and each is tested with &amp; != 0.
        /// </summary>
        [System.Flags]
        public enum HudMapItems
        {
            Shop = 1,
            Missions = 2,
            EditionMode = 4,
            BuyMode = 8,
            Habitat = 16,
            Menu = 32,
            PlaceFromInventory = 128,
            IAP = 256,
            Maintenance = 512,
            SpecialOffer = 1024,
        }

        /// <summary>
        /// One-shot camera request: OnScreenLoaded and SetCenterCameraAndInterest set it, and the
        /// next Update clears it before calling CenterOverTime.
        /// </summary>
        bool _centerCamera = false;
        Vector3 _targetCamera = Vector3.zero;
        #endregion
        #region ScreenController Interface
        public override void Update()
        {
            // People are refreshed before _reactiveScreen is cleared below, so the refresh still
            // sees the focus-gained signal; swapping these steps would lose it.
            UpdatePeople();

            // If SetCenterCameraAndInterest ran several times in one frame, only the last target
            // reaches the camera.
            if (_centerCamera)
            {
                _centerCamera = false;
                Singleton<BoardBehaviour>.Instance.CameraBehaviour.CenterOverTime(_targetCamera, Vector3.zero);
            }

            _reactiveScreen = false;

            // Keeps the achievement popup matched to the first pending claim. With no popup open,
            // a pending claim opens it. With one open, it closes when nothing is pending.
            // Otherwise it shows the current claim and is set inactive in visit mode or whenever
            // the zoo state is not the default one.
            if (Singleton<BoardBehaviour>.Instance != null && Singleton<BoardBehaviour>.Instance.MissionManager != null)
            {
                if (ScreenControllerNewAchievement.Controller == null)
                {
                    MissionArchetype firstAchievementPendingClaim = Singleton<BoardBehaviour>.Instance.MissionManager.FirstAchievementPendingClaim;
                    if (firstAchievementPendingClaim != null)
                        ScreenControllerNewAchievement.Show(firstAchievementPendingClaim);
                }
                else
                {
                    MissionArchetype firstAchievementPendingClaim = Singleton<BoardBehaviour>.Instance.MissionManager.FirstAchievementPendingClaim;
                    if (firstAchievementPendingClaim == null)
                        ScreenControllerNewAchievement.Close();
                    else
                    {
                        ScreenControllerNewAchievement.Show(firstAchievementPendingClaim);

                        if (Singleton<BoardBehaviour>.Instance.IsVisitMode || Singleton<BoardBehaviour>.Instance.ZooState != default(eZooStates))
                            ScreenControllerNewAchievement.SetActive(false);
                        else
                            ScreenControllerNewAchievement.SetActive(true);
                    }
                }
            }

            base.Update();
        }

        /// <summary>
        /// Occurs when [screen loaded].
        /// Load all the startup stuff needed for the scene
        /// </summary>
        public override void OnScreenLoaded()
        {
            base.OnScreenLoaded();
            // Queues a camera centring at the origin for the next Update.
            _targetCamera = Vector3.zero;
            _centerCamera = true;

            //Preparing BoardBehaviour
            //Binding Actions
            Singleton<BoardBehaviour>.Instance.Init();

            // Each binding removes the handler before adding it, so repeated loads leave one
            // subscription instead of stacking calls.
            Singleton<BoardBehaviour>.Instance.OnBoardLoaded -= Instance_OnBoardLoaded;
            Singleton<BoardBehaviour>.Instance.OnBoardLoaded += Instance_OnBoardLoaded;

            Singleton<BoardBehaviour>.Instance.OnBoardUnLoaded -= Instance_OnBoardUnLoaded;
            Singleton<BoardBehaviour>.Instance.OnBoardUnLoaded += Instance_OnBoardUnLoaded;

            // The board is built from the stored ZooBoard document.
            ZooBoard zooBoardDoc = Singleton<DocumentService>.Instance.GetDocument<ZooBoard>("ZooBoard");

            // SetupBoard runs before _view is assigned; Instance_OnBoardLoaded checks _view for
            // null, so a board-loaded event raised during this call places no decoration.
            Singleton<BoardBehaviour>.Instance.SetupBoard(zooBoardDoc, false);

            _view = View as ScreenViewMap;

            //ADD TO FIX Deffered Load
            ScreenControllerShop scr = ScreenManager.Instance.LoadOrGetScreen<ScreenControllerShop>();
            // The shop screen is loaded ahead of use, then an offer request is queued; its result
            // arrives later in OnTaskGetOfferEnded, which may show the special offer button.
            GetOfferTask taskgetoffer = new GetOfferTask();
            taskgetoffer.OnTaskEnded += OnTaskGetOfferEnded;
            TaskManager.Instance.AddTask(taskgetoffer);

            // Listeners are told last, once board, view and offer request are in place.
            if (OnScreenControllerMapLoaded != null)
                OnScreenControllerMapLoaded();

        }

        public override void OnScreenActivate()
        {
            base.OnScreenActivate();
            // Pushes the map HUD onto its own channel and starts with the menu buttons collapsed.
            ScreenManager.Instance.ShowScreen(ScreenControllerMapHUD.Controller, new ScreenManager.ShowParameters(ScreenChannels.MAPHUD, 0, 0, true, ScreenManager.ShowMode.Push));
            ShowMenuButtons(false);

            // Paired with the removal in OnScreenDeactivate; without that removal, clicks after
            // deactivation would still collapse the menu.
            ControlInputBindings.Instance.OnGlobalInputClickEvent += OnGlobalInputClickCallback;

            // Both exclamation marks mirror the user's pending leaderboard rewards.
            _view.ExclamationMarkArrow.gameObject.SetActive(Singleton<BoardBehaviour>.Instance.User.LeaderboardRewardsPending);
            _view.ExclamationMarkProfile.gameObject.SetActive(Singleton<BoardBehaviour>.Instance.User.LeaderboardRewardsPending);

            // PlayerPrefs.GetInt returns 0 for a missing key, so the icon stays hidden unless a
            // non-zero value was stored. When shown, the date label joins the stored start and end
            // strings with a dash. _maintenanceIcon lets EnableHUD and DisableHUD toggle the icon
            // later.
            if (Convert.ToBoolean(PlayerPrefs.GetInt("MaintenanceIcon")))
            {
                _view.MaintenanceIcon.gameObject.SetActive(true);
                _maintenanceIcon = true;
                _view.MaintenanceDate.text = PlayerPrefs.GetString("MaintenanceStart") + "-" +PlayerPrefs.GetString("MaintenanceEnd");
            }
            else
            {
                _view.MaintenanceIcon.gameObject.SetActive(false);
            }
             
        }

        public override void OnScreenDeactivate()
        {
            base.OnScreenDeactivate();

            // Undoes the global click subscription made in OnScreenActivate, then closes the
            // achievement popup and destroys all collectibles.
            ControlInputBindings.Instance.OnGlobalInputClickEvent -= OnGlobalInputClickCallback;

            ScreenControllerNewAchievement.Close();
            CollectibleBehaviour.DestroyAllCollectible();
        }

        public override void OnFocus(bool bEnable)
        {
            base.OnFocus(bEnable);

            if (bEnable)
            {
                // Read by UpdatePeople on the next frame to reapply every person's animation
                // flags.
                _reactiveScreen = true;

                // Every subscription below uses remove-then-add, so repeated focus gains never
                // stack duplicate handlers. The People events are not removed in the unfocus
                // branch, so people keep being mirrored while another screen is on top.
                ScreenView.OnBlockedAndInsteresting -= ScreenView_OnBlockedAndInsteresting;
                ScreenView.OnBlockedAndInsteresting += ScreenView_OnBlockedAndInsteresting;

                Singleton<BoardBehaviour>.Instance.OnBoardPushState -= OnInstanceOnBoardPushState;
                Singleton<BoardBehaviour>.Instance.OnBoardPushState += OnInstanceOnBoardPushState;

                Singleton<BoardBehaviour>.Instance.OnBoardPopState -= OnInstanceOnBoardPopState;
                Singleton<BoardBehaviour>.Instance.OnBoardPopState += OnInstanceOnBoardPopState;

				Singleton<BoardBehaviour>.Instance.People.OnNewPerson -= OnPeopleOnNewPerson;
				Singleton<BoardBehaviour>.Instance.People.OnNewPerson += OnPeopleOnNewPerson;

				Singleton<BoardBehaviour>.Instance.People.OnRemovePerson -= OnPeopleOnRemovePerson;
				Singleton<BoardBehaviour>.Instance.People.OnRemovePerson += OnPeopleOnRemovePerson;

				Singleton<BoardBehaviour>.Instance.People.OnEnablePerson -= OnPeopleOnEnablePerson;
				Singleton<BoardBehaviour>.Instance.People.OnEnablePerson += OnPeopleOnEnablePerson;

				_view.MenuButton.OnInputClickEvent -= OnMenuButtonClickCallback;
                _view.MenuButton.OnInputClickEvent += OnMenuButtonClickCallback;

                _view.VideoRewardsButton.OnInputClickEvent -= OnVideoRewardsButtonClickCallback;
                _view.VideoRewardsButton.OnInputClickEvent += OnVideoRewardsButtonClickCallback;

                _view.ProfileButton.OnInputClickEvent -= OnProfileButtonClickCallback;
                _view.ProfileButton.OnInputClickEvent += OnProfileButtonClickCallback;

                _view.EditButton.OnInputClickEvent -= OnEditButtonClickCallback;
                _view.EditButton.OnInputClickEvent += OnEditButtonClickCallback;

                _view.InventoryButton.OnInputClickEvent -= OnInventoryButtonClickCallback;
                _view.InventoryButton.OnInputClickEvent += OnInventoryButtonClickCallback;

                _view.SpecialShopButton.OnInputClickEvent -= OnSpecialShopButtonClickCallback;
                _view.SpecialShopButton.OnInputClickEvent += OnSpecialShopButtonClickCallback;

                _view.AchievementsButton.OnInputClickEvent -= OnAchievementsButtonClickCallback;
                _view.AchievementsButton.OnInputClickEvent += OnAchievementsButtonClickCallback;

                _view.SettingsButton.OnInputClickEvent -= OnSettingsButtonClickCallback;
                _view.SettingsButton.OnInputClickEvent += OnSettingsButtonClickCallback;

                _view.ShopButton.OnInputClickEvent -= OnShopButtonClickCallback;
                _view.ShopButton.OnInputClickEvent += OnShopButtonClickCallback;

                _view.SpecialOfferButton.OnInputClickEvent -= OnSpecialOfferButtonClickCallback;
                _view.SpecialOfferButton.OnInputClickEvent += OnSpecialOfferButtonClickCallback;

                _view.ButtonRoad1.OnInputClickEvent -= OnButtonRoad1Click;
                _view.ButtonRoad1.OnInputClickEvent += OnButtonRoad1Click;

                _view.ButtonRoad2.OnInputClickEvent -= OnButtonRoad2Click;
                _view.ButtonRoad2.OnInputClickEvent += OnButtonRoad2Click;

                _view.ButtonRoad3.OnInputClickEvent -= OnButtonRoad3Click;
                _view.ButtonRoad3.OnInputClickEvent += OnButtonRoad3Click;

				// The ambient loop is created only when none exists; the unfocus branch removes
				// it.
				if (_ambientSound == null)
				{
					_ambientSound = Singleton<AudioManager>.Instance.CreateAudio("main", "Assets/Game/Audio/UI/Sound_ambiental_zoo.wav", AudioChannels.MUSIC);
				}

                // While the daily rewards window is open, playback waits for its OnCloseWindow;
                // PlayAmbientSound returns early if the sound was removed in the meantime.
                if (ScreenControllerDailyRewards.Controller != null && ScreenControllerDailyRewards.Controller.isActiveAndEnabled)
                {
                    ScreenControllerDailyRewards.Controller.OnCloseWindow += PlayAmbientSound;
                }
                else
                {
                    PlayAmbientSound();
                }

                // The easter egg object is spawned once per map instance, outside visit mode. Its
                // asset is picked by passing CurrentBioma to MathUtils.GetExponentOfPower2 and
                // subtracting one. Example: if that call returns 1, entry 0 of BiomaEasterEggs is
                // used. Later focus gains only toggle it, hiding it in visit mode.
                if (EnableEasterEggs())
                {
                    if (_easterEggObject == null && !Singleton<BoardBehaviour>.Instance.IsVisitMode)
                    {
                        string assetEasterEgg = GameConstants.BiomaEasterEggs[MathUtils.GetExponentOfPower2((int)Singleton<BoardBehaviour>.Instance.CurrentBioma) - 1];
                        _easterEggObject = Singleton<GameObjectManager>.Instance.Instantiate(this.gameObject, "main", assetEasterEgg);
                    }
                    else if (_easterEggObject != null)
                    {
                        _easterEggObject.SetActive(!Singleton<BoardBehaviour>.Instance.IsVisitMode);
                    }       
                }
            }
            else
            {
                //Stop ambient sound
                if (_ambientSound != null)
                {
                    // The sound is faded and removed and the reference cleared, so the next focus
                    // gain creates a fresh instance.
                    _ambientSound.SetFade(0f, 1f, true);
                    _ambientSound.Remove();
                    _ambientSound = null;
                }

                // Drops any deferred play request, so a daily rewards window closing later does
                // not call PlayAmbientSound.
                if (ScreenControllerDailyRewards.Controller != null)
                {
                    ScreenControllerDailyRewards.Controller.OnCloseWindow -= PlayAmbientSound;
                }

                //BoardBehaviour
                Singleton<BoardBehaviour>.Instance.OnBoardPushState -= OnInstanceOnBoardPushState;
                // Together with the push-state removal above, this stops HUD groups from following
                // board state changes while the map is unfocused.
                Singleton<BoardBehaviour>.Instance.OnBoardPopState -= OnInstanceOnBoardPopState;

                // Button handlers are detached, so clicks on map controls while the map lacks
                // focus invoke nothing here.
                _view.MenuButton.OnInputClickEvent -= OnMenuButtonClickCallback;
                _view.VideoRewardsButton.OnInputClickEvent -= OnVideoRewardsButtonClickCallback;
                _view.ProfileButton.OnInputClickEvent -= OnProfileButtonClickCallback;
                _view.EditButton.OnInputClickEvent -= OnEditButtonClickCallback;
                _view.InventoryButton.OnInputClickEvent -= OnInventoryButtonClickCallback;
                _view.SpecialShopButton.OnInputClickEvent -= OnSpecialShopButtonClickCallback;
                _view.AchievementsButton.OnInputClickEvent -= OnAchievementsButtonClickCallback;
                _view.SettingsButton.OnInputClickEvent -= OnSettingsButtonClickCallback;
                _view.ShopButton.OnInputClickEvent -= OnShopButtonClickCallback;
                _view.SpecialOfferButton.OnInputClickEvent -= OnSpecialOfferButtonClickCallback;
                _view.ButtonRoad1.OnInputClickEvent -= OnButtonRoad1Click;
                _view.ButtonRoad2.OnInputClickEvent -= OnButtonRoad2Click;
                _view.ButtonRoad3.OnInputClickEvent -= OnButtonRoad3Click;


                // Balloons stop reacting to screen blocking until focus returns.
                ScreenView.OnBlockedAndInsteresting -= ScreenView_OnBlockedAndInsteresting;
            }
            // The camera is free to move only while the map has focus; otherwise its scroll and
            // zoom are blocked.
            Singleton<BoardBehaviour>.Instance.CameraBehaviour.SetState((bEnable) ? ZooCameraBehaviour.State.Normal : ZooCameraBehaviour.State.Block);
        }
        #endregion

        /// <summary>
        /// Only records the target; Update applies it on the next frame, and the last call before
        /// that frame wins.
        /// </summary>
        public void SetCenterCameraAndInterest(Vector3 targetCam)
        {
            _centerCamera = true;
            _targetCamera = targetCam;
        }

      
        /// <summary>
        /// Show/Hide specifics UI elements in visit Mode.
        /// </summary>
        /// <param name="bVisitor">If set to <c>true</c> b visitor.</param>
        public void SetVisitorMode(bool bVisitor)
        {

            // Does nothing before OnScreenLoaded assigns _view. Shop button and menu follow the
            // visitor flag directly. The offer button shows only outside visit mode and when the
            // board holds an offer.
            if(null != _view)
            {
                _view.ShopButton.gameObject.SetActive(!bVisitor);
				if (bVisitor)
				{
					_view.SpecialOfferGameObject.SetActive(false);
				}
				else if (Singleton<BoardBehaviour>.Instance.ZooBoard.OfferInstance != null)
				{
                    _view.SpecialOfferGameObject.SetActive(true);  
                }
                else
                {
                    _view.SpecialOfferGameObject.SetActive(false);  
                }
                _view.MenuObject.SetActive(!bVisitor);
            }
        }

        public void HideOfferButton()
        {
            // Hides the offer button whether or not an offer exists; EnableHUD with SpecialOffer
            // can show it again.
            _view.SpecialOfferGameObject.SetActive(false);
        }

        /// <summary>
        /// Setups the offer button.
        /// </summary>
        /// <param name="offerInstance">Offer instance.</param>
        public void SetupOfferButton(OfferInstance offerInstance)
        {
            // Skipped when the view is not ready, when there is no offer, or when the offer's
            // archetype is not an OfferArchetype.
            if (_view != null && offerInstance != null)
            {
                OfferArchetype offerArchetype = offerInstance.Archetype as OfferArchetype;
                if (offerArchetype != null)
                {
                    // The panel named by the offer archetype is instantiated. If its AnimalSprite
                    // is active, it gets the sprite of the animal named by the first item that
                    // carries an archetype id.
                    GameObject specialOfferImage = Singleton<GameObjectManager>.Instance.Instantiate(this.gameObject, "v_1_2_3", offerArchetype.AssetName);

                    if (specialOfferImage.GetComponent<SpecialOfferPanelView>().AnimalSprite.gameObject.activeSelf)
                    {
                        string animalId = string.Empty;
                        foreach (OfferItem item in offerInstance.Items)
                        {
                            if (item.ArchetypeId != null)
                            {
                                animalId = item.ArchetypeId;
                                break;
                            }
                        }

                        AnimalArchetype specialAnimal = null;
                        ArchetypeDatabase archetypeDB = Singleton<DocumentService>.Instance.GetDocument<ArchetypeDatabase>("ArchetypeDB");

                        archetypeDB.Animals.TryGetValue(animalId, out specialAnimal);
                        // If that id is not found among the ArchetypeDB animals, the new panel is
                        // destroyed and the button is left without one.
                        if (specialAnimal == null)
                        {
                            Destroy(specialOfferImage);
                            return;
                        }
                        else
                        {
                            specialOfferImage.GetComponent<SpecialOfferPanelView>().AnimalSprite.overrideSprite = ResourceManager.GetAnimalSprite(specialAnimal);
                        }
                    }

                    // The panel becomes a child of the button at unit scale; setting localPosition
                    // last leaves it at the button's own origin.
                    specialOfferImage.transform.SetParent(_view.SpecialOfferButton.transform);
                    specialOfferImage.transform.localScale = Vector3.one;
                    specialOfferImage.transform.position = Vector3.zero;
                    specialOfferImage.transform.localPosition = Vector3.zero;
                }
            }
        }

        /// <summary>
        /// Each flag in the mask turns its control on, and controls whose flags are absent are left
        /// untouched, so this only adds. Example: Shop | Menu shows the shop button and menu object
        /// and changes nothing else.
        /// </summary>
        public void EnableHUD(HudMapItems items)
        {
            if ((items & HudMapItems.EditionMode) != 0)
            {
                // Edition mode always shows road 1. Road 2 needs the ImprovementRoad1 upgrade both
                // bought and present in BuildingElements, and road 3 needs ImprovementRoad2 the
                // same way. Example: with only ImprovementRoad1 bought, roads 1 and 2 show.
                _view.GroupEditionMode.gameObject.SetActive(true);

                _view.ButtonRoad1.gameObject.SetActive(true);

                ArchetypeDatabase archetypeDB = Singleton<DocumentService>.Instance.GetDocument<ArchetypeDatabase>("ArchetypeDB");

                bool enableRoad2 = false;

                if(Singleton<BoardBehaviour>.Instance.ZooBoard.BoughtUpgrades.Contains("ImprovementRoad1"))
                {
                    BuildingElementArchetype improvement = null;
                    if(archetypeDB.BuildingElements.TryGetValue("ImprovementRoad1", out improvement))
                    {
                        enableRoad2 = true;
                    }
                }

                _view.ButtonRoad2.gameObject.SetActive(enableRoad2);

                bool enableRoad3 = false;

                if (Singleton<BoardBehaviour>.Instance.ZooBoard.BoughtUpgrades.Contains("ImprovementRoad2"))
                {
                    BuildingElementArchetype improvement = null;
                    if (archetypeDB.BuildingElements.TryGetValue("ImprovementRoad2", out improvement))
                    {
                        enableRoad3 = true;
                    }
                }

                _view.ButtonRoad3.gameObject.SetActive(enableRoad3);
            }

            if ((items & HudMapItems.BuyMode) != 0)
                _view.GroupBuyMode.gameObject.SetActive(true);

            if ((items & HudMapItems.PlaceFromInventory) != 0)
                _view.GroupPlaceFromInventoryMode.gameObject.SetActive(true);

			if ((items & HudMapItems.Habitat) != 0)
            {
                _view.GroupHabitat.gameObject.SetActive(true);
            }


            // The missions group lives on the map HUD screen, so this goes through its controller
            // rather than _view.
            if ((items & HudMapItems.Missions) != 0)
            {
                ScreenControllerMapHUD.Controller.ShowGroupMissions(true);
            }

            if ((items & HudMapItems.Shop) != 0)
                _view.ShopButton.gameObject.SetActive(true);

            //Maintenance flag
            if ((items & HudMapItems.Maintenance) != 0)
            {
                if(_maintenanceIcon)
                    _view.MaintenanceIcon.gameObject.SetActive(true);
            }

            //Special Offer flag
            if ((items & HudMapItems.SpecialOffer) != 0)
            {
                if (Singleton<BoardBehaviour>.Instance.ZooBoard.OfferInstance != null)
                {
                    _view.SpecialOfferGameObject.SetActive(true);
                }
            }

            if ((items & HudMapItems.Menu) != 0)
                _view.MenuObject.SetActive(true);
                
        }

        public void DisableHUD(HudMapItems items)
        {
            // Mirror of EnableHUD that turns off each control in the mask. Edition mode hides all
            // three road buttons, and the offer button is hidden without checking for an offer.
            if ((items & HudMapItems.EditionMode) != 0)
            {
                _view.GroupEditionMode.gameObject.SetActive(false);

                _view.ButtonRoad1.gameObject.SetActive(false);

                _view.ButtonRoad2.gameObject.SetActive(false);

                _view.ButtonRoad3.gameObject.SetActive(false);
            }

            if ((items & HudMapItems.BuyMode) != 0)
                _view.GroupBuyMode.gameObject.SetActive(false);

            if ((items & HudMapItems.PlaceFromInventory) != 0)
                _view.GroupPlaceFromInventoryMode.gameObject.SetActive(false);

            if ((items & HudMapItems.Habitat) != 0)
            {
                _view.GroupHabitat.gameObject.SetActive(false);
            }

            if ((items & HudMapItems.Missions) != 0)
                ScreenControllerMapHUD.Controller.ShowGroupMissions(false);

            if ((items & HudMapItems.Shop) != 0)
                _view.ShopButton.gameObject.SetActive(false);

            //Maintenance flag
            if ((items & HudMapItems.Maintenance) != 0)
            {
                if (_maintenanceIcon)
                    _view.MaintenanceIcon.gameObject.SetActive(false);
            }

            //Special Offer flag
            if ((items & HudMapItems.SpecialOffer) != 0)
            {
                _view.SpecialOfferGameObject.SetActive(false);
            }

            if ((items & HudMapItems.Menu) != 0)
                _view.MenuObject.SetActive(false);
        }

		#region Progress Bars
        /// <summary>
        /// Adds a ProgressBehaviourView into the canvas with a board to UI relation with the gameObject
        /// </summary>
        /// <param name="gameObject"> item of the map world space  </param>
        public ProgressBehaviourView AddProgressBehaviourView(GameObject gameObject, bool isBoardObject = true)
        {
            // Clones the view's progress template under BoardToUIPanel, keeping local transform
            // values, and anchors it to the given object with no offset only when isBoardObject is
            // true. These bars are not added to _listProgresses, so ReleaseProgressBehaviourView
            // ignores them and DestroyProgressBehaviourView is their counterpart.
            GameObject progressBar = GameObject.Instantiate(_view.ProgessView);
            progressBar.SetActive(true);
            progressBar.transform.SetParent(_view.BoardToUIPanel, false);
            progressBar.transform.localScale = Vector3.one;
            if(isBoardObject)
                progressBar.AddOrGetComponent<BoardToUI>().Setup(gameObject, Vector3.zero);
            return progressBar.GetComponent<ProgressBehaviourView>();
        }

        /// <summary>
        /// Destroys the progress behaviour view.
        /// </summary>
        /// <param name="progressBehaviourView">Progress behaviour view.</param>
        public void DestroyProgressBehaviourView(ProgressBehaviourView progressBehaviourView)
        {
            // Hands the bar's object to GameObjectManager.Release without consulting
            // _listProgresses.
            Singleton<GameObjectManager>.Instance.Release(progressBehaviourView.gameObject);
        }

		/// <summary>
		/// Gets a new instance of progress view.
		/// </summary>
		/// <returns>The new progress behaviour view.</returns>
		public ProgressBehaviourView GetNewProgressBehaviourView()
        {
            // Bars from this method come from the ProgressView prefab. They are tracked in
            // _listProgresses, parented to ProgressViewParent and scaled to 0.7. If instantiation
            // yields null, null is returned and nothing is tracked.
            var view = Singleton<GameObjectManager>.Instance.Instantiate(this.gameObject, "main", "Assets/Game/Prefabs/Main/ProgressView.prefab");
            ProgressBehaviourView progressView = null;
            if (view != null)
            {
                // After instantiating, set parent to canvas
                progressView = view.GetComponent<ProgressBehaviourView>();
                _listProgresses.Add(progressView);
                view.transform.SetParent(_view.ProgressViewParent.transform);
                view.transform.localScale = new Vector3(0.7f, 0.7f, 0.7f);
            }
            return progressView;
        }
		/// <summary>
		/// Places a progress behaviour view over a placeable behaviour.
		/// </summary>
		/// <param name="placeableBehaviour">Placeable behaviour.</param>
		/// <param name="progress">Progress.</param>
		public void PlaceProgressBehaviourViewOver(PlaceableBehaviour placeableBehaviour, ProgressBehaviourView progress)
        {
            // Reuses an existing BoardToUI or adds one, then anchors the bar at a negative z
            // offset that grows with the object's footprint diagonal.
            BoardToUI boardToUI = progress.GetComponent<BoardToUI>();
            if (boardToUI == null)
            {
                boardToUI = progress.gameObject.AddComponent<BoardToUI>();
            }
            Vector3 offset = Vector3.zero;
            // Example: Width 2 and Height 2 give halfWidth and halfHeight of 0.905 each, and
            // sqrt(0.8192 + 0.8192) = 1.28, so the bar is anchored at z -1.28 from the object.
            float halfWidth = 0.90509665f * (placeableBehaviour.Width / 2f);
            float halfHeight = 0.90509665f * (placeableBehaviour.Height / 2f);
            offset.z -= Mathf.Sqrt(halfWidth * halfWidth + halfHeight * halfHeight);
            boardToUI.Setup(placeableBehaviour.gameObject, offset);
        }
		/// <summary>
		/// Releases a progress behaviour view.
		/// </summary>
		/// <param name="progress">Progress.</param>
		public void ReleaseProgressBehaviourView(ProgressBehaviourView progress)
        {
            // Only bars created by GetNewProgressBehaviourView are released; any other view passed
            // in is ignored.
            if (_listProgresses.Contains(progress))
            {
                Singleton<GameObjectManager>.Instance.Release(progress.gameObject);
                _listProgresses.Remove(progress);
            }
        }

        #endregion

        #region Private Methods
		/// <summary>
		/// Updates the visuals of the people on the scene
		/// </summary>
		private void UpdatePeople()
		{
			// Runs first in each Update. Only enabled people with a balloon are refreshed, but
			// RecentEnabled is cleared for every entry afterwards, enabled or not.
			foreach (var item in _people)
			{
				Person person = item.Key;
				PersonData personVisualData = item.Value;

				// SetData
				if (personVisualData.Balloon != null && personVisualData.Balloon != null && person.IsEnable)
				{
					// Animator flags are pushed only on a behaviour change, right after enabling,
					// or on the first frame after focus returns; this path only ever sets Walk or
					// Idle to true.
					if (person.HasChangesBehaviour || personVisualData.RecentEnabled || _reactiveScreen)
					{
						if (person.IsWalking)
						{
							personVisualData.CharacterAnim.Walk = true;
						}
						if(person.IsIdle)
						{
							personVisualData.CharacterAnim.Idle = true;
						}

					}

					// Any enabled person who wants to show information sets the shared balloon
					// flag from the event state, replacing the value ShowBallons last stored;
					// people without information leave it unchanged.
					if (person.WantShowInformation() && MissionManager.PlayingAnEvent == true)
					{
						_showingBallons = false;
					}
					else if (person.WantShowInformation() && MissionManager.PlayingAnEvent == false)
					{
						_showingBallons = true;
					}
					// The balloon is updated with the flag as it stands after this person, then
					// walking speed is copied.
					UpdateBalloon(person, personVisualData);
					UpdateSpeed(person, personVisualData);
				}
                personVisualData.RecentEnabled = false;
			}
		}

		private void UpdateBalloon(Person person, PersonData personVisualData)
		{
				// Calls SetActive only when the wanted state differs from the balloon's current
				// one. Example: the person wants to show information, balloons are allowed and the
				// balloon is inactive, so the XOR is true and it is activated outside visit mode;
				// on the next frame both sides are true and nothing is called.
				if ((person.WantShowInformation() && _showingBallons)  ^ personVisualData.Balloon.activeSelf)
				{
					personVisualData.Balloon.SetActive(person.WantShowInformation() && !Singleton<BoardBehaviour>.Instance.IsVisitMode && _showingBallons);
				}
		}

		private void UpdateSpeed(Person person, PersonData personVisualData)
		{
			// Speed is copied only while walking; other states keep the last speed set on the
			// animator.
			if (personVisualData.CharacterAnim != null)
			{
				if (person.IsWalking)
				{
					personVisualData.CharacterAnim.Speed = person.Speed;

				}
			}
		}

		private Vector3 GetPeopleStartTile(Person person, bool isStart)
		{
			// A random road tile is picked for start spawns and for every Event person. Event
			// people begin walking from it, and others idle there with NextTile set to the same
			// tile. When no tile is picked, the person's tiles are left unchanged and the
			// pedestrian spawn point is returned.
			TerrainTile start = null;

			//Generate new Start positions
			if (isStart || person.Archetype.Role == eCharacterRole.Event)
			{
				start = Singleton<BoardBehaviour>.Instance.GetRandomRoadTile();
			}

			if (start != null)
			{
				person.CurrentTile = start;

				if (person.Archetype.Role == eCharacterRole.Event)
				{
					person.DoWalking();
				}
				else
				{
					person.NextTile = start;
					person.DoIdle();
				}
				return start.WorldPosition;
			}
			// no terrain tile was available this should not happen but if we ever get to this position our character should idle
			return _view.SpawnPedestrian.transform.position;

		}


        /// <summary>
        /// Blocking the map view hides balloons, and unblocking allows them again.
        /// </summary>
        private void ScreenView_OnBlockedAndInsteresting(ScreenView view, bool blocked)
        {
            ShowBallons(!blocked);
        }

	    /// <summary>
	    /// Stores the flag and applies it to every tracked person at once rather than waiting for
	    /// the next Update.
	    /// </summary>
	    public void ShowBallons(bool show)
	    {
	        _showingBallons = show;
            foreach (var item in _people)
	        {
                UpdateBalloon(item.Key, item.Value);
	        }
	    }

        /// <summary>
        /// Setup event call
        /// </summary>
        /// <param name="person"></param>
        private void OnPeopleOnNewPerson(Person person, bool isStart)
		{
			// Null persons are ignored. Character and balloon both come from the person's
			// archetype bundle. The character is placed at the position from GetPeopleStartTile,
			// which also sets the person's tiles and walking or idle state.
			if (person != null)
			{
			    string bundle = person.Archetype.BundleName;
				string asset = person.Archetype.AssetName;
			    PersonData pdata = new PersonData();
			    pdata.RecentEnabled = false;
			    pdata.Character = Singleton<GameObjectManager>.Instance.Instantiate(this.gameObject, bundle, asset);
			    pdata.CharacterAnim = pdata.Character.GetComponent<CharacterAnimator>();
			    pdata.Balloon = Singleton<GameObjectManager>.Instance.Instantiate(this.gameObject, person.Archetype.BundleName, "Assets/Game/Prefabs/Main/People/BalloonChracter.prefab");
				pdata.Character.transform.position = GetPeopleStartTile(person, isStart);
				
				//Components
				TerrainNavigator terrainNavigator = pdata.Character.GetComponent<TerrainNavigator>();
				// Click handling on the character is wired only when a TerrainNavigator is
				// present; the ControlInput3D then carries the Person in Tag and is given the
				// board camera.
				if (terrainNavigator != null)
				{
				    terrainNavigator.Init(person);
				    ControlInput3D controlInput = pdata.Character.GetComponent<ControlInput3D>();
				    if (controlInput != null)
				    {
				        controlInput.Tag = person;
				        controlInput.CameraRef = Singleton<BoardBehaviour>.Instance.CameraBehaviour.Camera;
				        controlInput.OnInputClickEvent += OnPersonClick;
				    }
				}
				BoardToUI anchorComponent = pdata.Balloon.GetComponent<BoardToUI>();
				
				if (anchorComponent != null)
				{
					// The balloon follows the character 1.25 units above it and starts hidden in
					// visit mode.
					anchorComponent.Setup(pdata.Character, new Vector3(0, 1.25f, 0));
					pdata.Balloon.SetActive(!Singleton<BoardBehaviour>.Instance.IsVisitMode);
				}

				// The balloon's clickable part is read from its second child, so the prefab must
				// have at least two children. It is tagged with the same Person, so clicks on
				// balloon or character both reach OnPersonClick.
				ControlInput personBallonInput = pdata.Balloon.gameObject.transform.GetChild(1).GetComponent<ControlInput>();

				if(personBallonInput != null)
				{
					personBallonInput.Tag = person;
					personBallonInput.OnInputClickEvent += OnPersonClick;
				}

				// Hierarchy
				pdata.Balloon.transform.SetParent(_view.BoardToUIPanel.gameObject.transform, false);
			    // Dictionary.Add throws on a duplicate key, so each Person must be reported once
			    // before its removal.
			    _people.Add(person, pdata);

				// Set initial ANIM values
				pdata.CharacterAnim.Idle = person.IsIdle;
				pdata.CharacterAnim.Walk = person.IsWalking;

			    // Listeners get the visual only after the entry is in _people, so GetPeopleByRole
			    // already includes the new person.
			    if (OnNewPerson != null)
			    {
			        PersonVisual visual = new PersonVisual();
			        visual.Ballon = pdata.Balloon;
			        visual.Character = pdata.Character;
			        OnNewPerson.Invoke(person, visual);
			    }

			}
		}
		/// <summary>
		/// Suddenly This person disapear
		/// </summary>
		/// <param name="p"></param>
		private void OnPeopleOnRemovePerson(Person p)
		{
		    PersonData data;
			// Unknown persons are ignored. The character's click handler is detached before its
			// object is released, then the entry is removed and listeners are told.
			if (_people.TryGetValue(p, out data))
			{
				if (data.Character != null && data.Character != null)
				{
                    ControlInput3D controlInput = data.Character.GetComponent<ControlInput3D>();
				    if(controlInput != null)
				    {
				        controlInput.OnInputClickEvent -= OnPersonClick;
				    }

				    Singleton<GameObjectManager>.Instance.Release(data.Character);
				}

				if (data.Balloon != null && data.Balloon != null)
				{
					Singleton<GameObjectManager>.Instance.Release(data.Balloon);
				}

				_people.Remove(p);

				if (OnRemovePerson != null)
				    OnRemovePerson.Invoke(p);
			}
		}

	    /// <summary>
	    /// Opens the missions of the clicked personnel member
	    /// </summary>
	    /// <param name="control"></param>
	    /// <param name="args"></param>
		private void OnPersonClick(IControlInput control, UnityEngine.EventSystems.PointerEventData args)
		{
			// Clicks are ignored during screen transitions, an active tutorial or a playing event.
			// Only Personnel open missions, and only when the missions screen is not already
			// holding a mission, meaning its ID is Guid.Empty.
			if (ScreenManager.Instance.IsInTransitionOrLoadingState() || BoardBehaviour.Instance.MissionManager.IsTutorialActive() || MissionManager.PlayingAnEvent)
			{
				return;
			}

			Person person = null;
			if (control.Tag != null) person = control.Tag as Person;
			if(person != null && person.Archetype.Role == eCharacterRole.Personnel)
			{
                MissionManager missionManager = DocumentService.Instance.GetDocument<MissionManager>("MissionManager");
                if (missionManager != null)
                {
					ScreenControllerMissions screenControllerMissions = ScreenManager.Instance.LoadOrGetScreen<ScreenControllerMissions>();
					if(screenControllerMissions.MissionInstanceID == Guid.Empty)
					{
						// The mission is looked up by the clicked person's archetype id; with no
						// mission found, nothing opens.
						string responsibleId = person.Archetype.Id;
						var mission = missionManager.GetMissionFromResponsible(responsibleId);
					    if (mission != null)
					    {
					        screenControllerMissions.SetMissionInstanceID(mission.Id, false);

							MissionArchetype missionArchetype = mission.Archetype as MissionArchetype;

							// Daily missions open only from user level 3, while other missions
							// open at any level. In both cases the HUD panel is shown before the
							// missions popup is pushed.
							if (missionArchetype.IsDaily)
					        {
					            if (BoardBehaviour.Instance.User.Level >= 3)
					            {
					                ScreenControllerMapHUD.Controller.ShowPanelDailyMissions(true, person.Archetype.Id);
					                ScreenManager.Instance.ShowScreen(screenControllerMissions, new ScreenManager.ShowParameters(ScreenChannels.MENUSPOPUP, 0f, 0f, false, ScreenManager.ShowMode.Push, ScreenTransitions.AlphaPopupDuration, new ScreenTransitionAlpha()));
					            }
					        }
					        else
					        {
					            ScreenControllerMapHUD.Controller.ShowPanelMissions(true, person.Archetype.Id);
					            ScreenManager.Instance.ShowScreen(screenControllerMissions, new ScreenManager.ShowParameters(ScreenChannels.MENUSPOPUP, 0f, 0f, false, ScreenManager.ShowMode.Push, ScreenTransitions.AlphaPopupDuration, new ScreenTransitionAlpha()));
					        }

						}
					}
				}
			}
		}

		private void OnPeopleOnEnablePerson(Person p, bool enable)
		{
		    PersonData data;
			if (_people.TryGetValue(p, out data))
			{
                // RecentEnabled takes the new state, so enabling forces one animator refresh in
                // the next UpdatePeople. The balloon stays hidden in visit mode even when the
                // person is enabled.
                data.RecentEnabled = enable;
				if (data.Character != null && data.Character != null)
				{
				    data.Character.SetActive(enable);
				}
				if (data.Balloon != null && data.Balloon != null)
				{
					data.Balloon.gameObject.SetActive(enable && !Singleton<BoardBehaviour>.Instance.IsVisitMode);
				}
			}
		}
		#endregion
		#region Assets
		private void OnBalloonOnLoaded(GameObject instantiated, object param)
		{
            
		}

		private void OnCharacterOnLoaded(GameObject instantiated, object param)
		{
		    
		}
		#endregion

		/// <summary>
		/// Raises the instance on board state changed event.
		/// </summary>
		/// <param name="oldState">Old state.</param>
		/// <param name="newState">New state.</param>
		private void OnInstanceOnBoardPopState(eZooStates oldState, eZooStates newState)
        {
            // Popping into any state other than building edition restores the normal HUD and hides
            // every mode group. Example: leaving Buy for the default state shows shop, missions,
            // menu, maintenance and offer and hides the buy group.
            if (newState != eZooStates.BuildingEdition)
            {
                EnableHUD(HudMapItems.Shop | HudMapItems.Missions | HudMapItems.Menu | HudMapItems.Maintenance | HudMapItems.SpecialOffer);
                DisableHUD(HudMapItems.EditionMode | HudMapItems.BuyMode | HudMapItems.Habitat | HudMapItems.PlaceFromInventory);
            }
        }

		/// <summary>
		/// Raises the instance on board state changed event.
		/// </summary>
		/// <param name="state">New state.</param>
		private void OnInstanceOnBoardPushState(eZooStates state)
        {
			// The normal HUD is hidden before the mode group is shown. PlaceFromInventory appears
			// in both masks, so this order leaves that group visible when its state is pushed.
			if ((state == eZooStates.BuildingEdition) || (state == eZooStates.Buy) || (state == eZooStates.PlaceFromInventory))
			{
				DisableHUD(HudMapItems.Shop | HudMapItems.Missions | HudMapItems.Habitat | HudMapItems.Menu | HudMapItems.PlaceFromInventory | HudMapItems.Maintenance | HudMapItems.SpecialOffer);   
			}

			if (state == eZooStates.BuildingEdition)
            {
                EnableHUD(HudMapItems.EditionMode);

            }
            if (state == eZooStates.Buy)
            {
                EnableHUD(HudMapItems.BuyMode);               
            }
            if (state == eZooStates.PlaceFromInventory)
            {
                EnableHUD(HudMapItems.PlaceFromInventory);
            }

            // Feeding an animal hides the normal HUD and edition controls without showing any mode
            // group.
            if(state == eZooStates.FeedingAnimal)
            {
                DisableHUD(HudMapItems.Shop | HudMapItems.Missions | HudMapItems.EditionMode | HudMapItems.Habitat | HudMapItems.Menu | HudMapItems.Maintenance | HudMapItems.SpecialOffer);
            }
        }
        #region Callbacks handlers

		private void OnMenuButtonClickCallback(IControlInput controlInput, UnityEngine.EventSystems.PointerEventData eventData)
		{
            // Read and cleared by OnGlobalInputClickCallback, which skips collapsing the menu
            // while it is set.
            _hasMenuBeenPressed = true;

            // Clicks are ignored while animator layer 0 is in its Entrance state with
            // normalizedTime below 1; otherwise the menu buttons toggle.
            if (_view.MenuAnimator != null)
            {
                AnimatorStateInfo animatorInfo = _view.MenuAnimator.GetCurrentAnimatorStateInfo(0);

                if (animatorInfo.IsName("Entrance") && animatorInfo.normalizedTime < 1f)
                return;
            }
            
            ShowMenuButtons(!_view.MenuButtonObjects.activeSelf);
		}
        
		private void OnVideoRewardsButtonClickCallback(IControlInput controlInput, UnityEngine.EventSystems.PointerEventData eventData)
		{
			// Like the other screen buttons, this is ignored during a transition or load. Video
			// rewards open on MENUSPOPUP, and unlike the full-menu buttons the map HUD channel is
			// not closed.
			if (ScreenManager.Instance.IsInTransitionOrLoadingState())
			{
				return;
			}
            ScreenControllerVideoRewards screenControllerVideoRewards = ScreenManager.Instance.LoadOrGetScreen<ScreenControllerVideoRewards>();
			ScreenManager.Instance.ShowScreen(screenControllerVideoRewards, new ScreenManager.ShowParameters(ScreenChannels.MENUSPOPUP, 0f, 0f, true, ScreenManager.ShowMode.Push, ScreenTransitions.AlphaPopupDuration, new ScreenTransitionAlpha()));
		}

		private void OnProfileButtonClickCallback(IControlInput controlInput, UnityEngine.EventSystems.PointerEventData eventData)
		{
			if (ScreenManager.Instance.IsInTransitionOrLoadingState())
			{
				return;
			}
            // Full menus go on the MENUS channel, and the map HUD channel is closed after the menu
            // is shown.
            ScreenControllerProfile screenControllerProfile = ScreenManager.Instance.LoadOrGetScreen<ScreenControllerProfile>();
            ScreenManager.Instance.ShowScreen(screenControllerProfile, new ScreenManager.ShowParameters(ScreenChannels.MENUS, 0f, 0f, false, ScreenManager.ShowMode.Push, ScreenTransitions.AlphaPopupDuration, new ScreenTransitionAlpha()));

            ScreenManager.Instance.CloseScreen(ScreenChannels.MAPHUD);
		}

		private void OnEditButtonClickCallback(IControlInput controlInput, UnityEngine.EventSystems.PointerEventData eventData)
		{
			// Edition is pushed only from states other than Buy, PlaceFromInventory and
			// BuildingEdition, so repeated clicks do not push it twice.
			if (Singleton<BoardBehaviour>.Instance.ZooState != eZooStates.Buy &&
				Singleton<BoardBehaviour>.Instance.ZooState != eZooStates.PlaceFromInventory &&
				Singleton<BoardBehaviour>.Instance.ZooState != eZooStates.BuildingEdition)
			{
				Singleton<BoardBehaviour>.Instance.PushState(eZooStates.BuildingEdition);
			}
		}

		private void OnInventoryButtonClickCallback(IControlInput controlInput, UnityEngine.EventSystems.PointerEventData eventData)
		{
			if (ScreenManager.Instance.IsInTransitionOrLoadingState())
			{
				return;
			}
            ScreenControllerInventory screenControllerInventory = ScreenManager.Instance.LoadOrGetScreen<ScreenControllerInventory>();
            screenControllerInventory.FromEditionMode = false;
            ScreenManager.Instance.ShowScreen(screenControllerInventory, new ScreenManager.ShowParameters(ScreenChannels.MENUS, 0f, 0f, false, ScreenManager.ShowMode.Push, ScreenTransitions.AlphaPopupDuration, new ScreenTransitionAlpha()));
         
			ScreenManager.Instance.CloseScreen(ScreenChannels.MAPHUD);
		}

		private void OnSpecialShopButtonClickCallback(IControlInput controlInput, UnityEngine.EventSystems.PointerEventData eventData)
		{
			if (ScreenManager.Instance.IsInTransitionOrLoadingState())
			{
				return;
			}
			// This screen and Achievements are shown with only a channel given, while the other
			// menus also pass an alpha transition.
			ScreenControllerAutocollect screenControllerAutocollect = ScreenManager.Instance.LoadOrGetScreen<ScreenControllerAutocollect>();
			ScreenManager.Instance.ShowScreen(screenControllerAutocollect, new ScreenManager.ShowParameters(ScreenChannels.MENUS));
			ScreenManager.Instance.CloseScreen(ScreenChannels.MAPHUD);
		}

		private void OnAchievementsButtonClickCallback(IControlInput controlInput, UnityEngine.EventSystems.PointerEventData eventData)
        {
            if (ScreenManager.Instance.IsInTransitionOrLoadingState())
            {
                return;
            }
            ScreenControllerAchievements screenControllerAchievements = ScreenManager.Instance.LoadOrGetScreen<ScreenControllerAchievements>();
            ScreenManager.Instance.ShowScreen(screenControllerAchievements, new ScreenManager.ShowParameters(ScreenChannels.MENUS));
            ScreenManager.Instance.CloseScreen(ScreenChannels.MAPHUD);
        }

		private void OnSettingsButtonClickCallback(IControlInput controlInput, UnityEngine.EventSystems.PointerEventData eventData)
		{
            if (ScreenManager.Instance.IsInTransitionOrLoadingState())
            {
                return;
            }
            ScreenControllerOptions screenControllerOptions = ScreenManager.Instance.LoadOrGetScreen<ScreenControllerOptions>();
            ScreenManager.Instance.ShowScreen(screenControllerOptions, new ScreenManager.ShowParameters(ScreenChannels.MENUS, 0, 0, false, ScreenManager.ShowMode.Push, ScreenTransitions.AlphaPopupDuration, new ScreenTransitionAlpha()));
            ScreenManager.Instance.CloseScreen(ScreenChannels.MAPHUD);
		}

		private void OnSpecialOfferButtonClickCallback(IControlInput controlInput, UnityEngine.EventSystems.PointerEventData eventData)
		{
			if (ScreenManager.Instance.IsInTransitionOrLoadingState())
			{
				return;
			}
            // Special offer opens as a popup and leaves the map HUD channel open.
            ScreenControllerSpecialOffer screenControllerSpecialOffer = ScreenManager.Instance.LoadOrGetScreen<ScreenControllerSpecialOffer>();
            ScreenManager.Instance.ShowScreen(screenControllerSpecialOffer, new ScreenManager.ShowParameters(ScreenChannels.MENUSPOPUP, 0, 0, false, ScreenManager.ShowMode.Push, ScreenTransitions.AlphaPopupDuration, new ScreenTransitionAlpha()));
		}

		private void OnShopButtonClickCallback(IControlInput controlInput, UnityEngine.EventSystems.PointerEventData eventData)
		{
			if (ScreenManager.Instance.IsInTransitionOrLoadingState())
			{
				return;
			}

			// LoadOrGetScreen can return the shop screen already loaded in OnScreenLoaded.
			ScreenControllerShop screenControllerShop = ScreenManager.Instance.LoadOrGetScreen<ScreenControllerShop>();

			ScreenManager.Instance.ShowScreen(screenControllerShop, new ScreenManager.ShowParameters(ScreenChannels.MENUS, 0, 0, true, ScreenManager.ShowMode.Push, ScreenTransitions.AlphaPopupDuration, new ScreenTransitionAlpha()));

			ScreenManager.Instance.CloseScreen(ScreenChannels.MAPHUD);
		}

		private void OnButtonRoad1Click(IControlInput controlInput, UnityEngine.EventSystems.PointerEventData eventData)
		{
			// Road buttons only set the board's current road type; whether buttons 2 and 3 are
			// visible is decided in EnableHUD.
			Singleton<BoardBehaviour>.Instance.CurrentRoadType = RoadType.RoadType1;
		}

        private void OnButtonRoad2Click(IControlInput controlInput, UnityEngine.EventSystems.PointerEventData eventData)
        {
            Singleton<BoardBehaviour>.Instance.CurrentRoadType = RoadType.RoadType2;
        }

        private void OnButtonRoad3Click(IControlInput controlInput, UnityEngine.EventSystems.PointerEventData eventData)
        {
            Singleton<BoardBehaviour>.Instance.CurrentRoadType = RoadType.RoadType3;
        }

		private void OnGlobalInputClickCallback()
		{
			// Buttons for missions
			var user = DocumentService.Instance.GetDocument<GameUser>("GameUser");
			// Any click collapses the menu buttons unless the menu button itself set
			// _hasMenuBeenPressed, a tutorial is active, an event is playing, or the board or its
			// mission manager is missing. The flag is cleared on every call.
			if (_hasMenuBeenPressed == false
				&& BoardBehaviour.Instance != null
				&& BoardBehaviour.Instance.MissionManager != null
				&& BoardBehaviour.Instance.MissionManager.IsTutorialActive() == false
                && MissionManager.PlayingAnEvent == false)
            {
                ShowMenuButtons(false);
            }
			_hasMenuBeenPressed = false;
		}
		#endregion
		#region Audio
		private void PlayAmbientSound()
        {
            // Returns when the sound is gone, which happens if focus was lost before a deferred
            // call from the daily rewards window.
            if (_ambientSound == null)
            {
                return;
            }

            // Volume starts at zero, so SetFade brings the loop in from silence.
            _ambientSound.Volume = 0f;
            _ambientSound.SetFade(0.5f, 5f);
            _ambientSound.Loop = true;
            _ambientSound.Play();
        }

		#endregion

		#region Network

		private void OnTaskGetOfferEnded(TaskResult offerResult)
		{
			// Results of other types and failed results leave the offer button as it was.
			if (offerResult is GetOfferTaskResult)
			{
				GetOfferTaskResult result = offerResult as GetOfferTaskResult;
				if (result.IsOK)
				{
					// The offer is stored on the board before EnableHUD runs, because the
					// SpecialOffer flag only shows the button when the board holds an offer.
					Singleton<BoardBehaviour>.Instance.ZooBoard.OfferInstance = result._OfferInstance;
					SetupOfferButton(result._OfferInstance);
					EnableHUD(HudMapItems.SpecialOffer);
				}
			}
		}
        #endregion

        #region Private Methods
        private void ShowMenuButtons(bool show)
        {
            // Shows or hides the whole menu button group: collapsed on activation and by global
            // clicks, toggled by the menu button.
            _view.MenuButtonObjects.SetActive(show);
        }

        private void Instance_OnBoardUnLoaded()
        {
            // Releases the bioma decoration and clears the reference, so Instance_OnBoardLoaded
            // does not release the same object again.
            if (_view != null && _view.ExternalDecoration != null)
            {
                Singleton<GameObjectManager>.Instance.Release(_view.ExternalDecoration);
                _view.ExternalDecoration = null;
            }
        }

        private void Instance_OnBoardLoaded()
        {
			// Ignored until _view exists. Any previous decoration is released, then a new one is
			// chosen from CurrentBioma passed through MathUtils.GetExponentOfPower2 minus one.
			// Indexes outside BiomaDecorations create nothing. Example: a result of 1 picks entry
			// 0.
			if (_view != null)
			{
				if (_view.ExternalDecoration != null)
				{
					Singleton<GameObjectManager>.Instance.Release(_view.ExternalDecoration);
				}

				int iIndex = MathUtils.GetExponentOfPower2((int)Singleton<BoardBehaviour>.Instance.CurrentBioma)-1;
				if ((iIndex >= 0) && (iIndex < GameConstants.BiomaDecorations.Length))
				{
					string assetDeco = GameConstants.BiomaDecorations[iIndex];
					_view.ExternalDecoration = Singleton<GameObjectManager>.Instance.Instantiate(this.gameObject, "main", assetDeco);
				}
			}
        }

        private bool EnableEasterEggs()
        {
            // Decides per bioma whether the easter egg appears. Desert needs a RoyalOwl legendary
            // stat, and Jungle needs HaveAnimal stats for Monkey, BlackPanther and Bear all above
            // zero. Polar needs the WinterIsComing collection and Savannah a Lion legendary stat,
            // and any other bioma returns false.
            if (Singleton<BoardBehaviour>.Instance.CurrentBioma == BiomaType.Desert)
            {
                return Singleton<BoardBehaviour>.Instance.ZooBoard.ZooStats.GetSpecificStat(ZooStats.eStat.LegendaryAnimals, "RoyalOwl") > 0;
            }
            else if (Singleton<BoardBehaviour>.Instance.CurrentBioma == BiomaType.Jungle)
            {
                return Singleton<BoardBehaviour>.Instance.ZooBoard.ZooStats.GetSpecificStat(ZooStats.eStat.HaveAnimal, "Monkey") > 0 && Singleton<BoardBehaviour>.Instance.ZooBoard.ZooStats.GetSpecificStat(ZooStats.eStat.HaveAnimal, "BlackPanther") > 0
                    && Singleton<BoardBehaviour>.Instance.ZooBoard.ZooStats.GetSpecificStat(ZooStats.eStat.HaveAnimal, "Bear") > 0;
            }
            else if (Singleton<BoardBehaviour>.Instance.CurrentBioma == BiomaType.Polar)
            {
                return Singleton<BoardBehaviour>.Instance.ZooBoard.ZooStats.GetSpecificStat(ZooStats.eStat.CollectionCompleted, "WinterIsComing") > 0;
            }
            else if (Singleton<BoardBehaviour>.Instance.CurrentBioma == BiomaType.Savannah)
            {
                return Singleton<BoardBehaviour>.Instance.ZooBoard.ZooStats.GetSpecificStat(ZooStats.eStat.LegendaryAnimals, "Lion") > 0;
            }
            else
                return false;
        }
        #endregion
        #region Private Variables and properties
        /// <summary>
        /// Spawned at most once per map instance in OnFocus and only toggled afterwards.
        /// </summary>
        GameObject _easterEggObject;
        /// <summary>
        /// Set by the menu button and cleared by the global click handler on every click.
        /// </summary>
        bool _hasMenuBeenPressed = false;
        /// <summary>
        /// Set in OnScreenActivate when the stored maintenance flag is non-zero; gates the
        /// maintenance icon in EnableHUD and DisableHUD.
        /// </summary>
        bool _maintenanceIcon = false;
        #endregion
    }
}
