/*
 * Drives the heads-up display that shows the player's coins, premium coins, food and experience,
 * read each frame from the board singleton's user. Each counter animates toward the latest real
 * value through a shared pattern: a change restarts a lerp from the displayed value, a dirty flag
 * on the private Visual properties limits text rewrites to frames where the number moved, and
 * changes of at least one unit spawn a floating splash label. Collectibles registered through the
 * static list are subtracted from the real totals for one frame before that list is cleared.
 * Experience drives a fill bar bounded by the current and next level thresholds and opens the
 * level-up popup when a new level is reached. The same per-frame update hides the HUD while
 * certain other screens are open, and focus changes attach or detach the click handlers that open
 * the purchase screen.
 */
namespace Game.Screens
{
	using UnityEngine;
	using UnityEngine.UI;
	using UnityEngine.EventSystems;
	using Framework.Utils.Patterns;
	using Framework.GUI;
	using Framework.GUI.Controller;
	using Framework.IO.DocumentService;
    using Game.Tasks;
    using System.Collections.Generic;
    using Framework.Audio;
    using System;
    using Framework.Containers;
    using Framework.Strings;
    using Game.Docs.Shared;

    public class ScreenControllerHUD : ScreenController
    {
        /// <summary>
        /// Cached cast of the base View, set in OnScreenLoaded; the button properties and all
        /// Update helpers dereference it, so they must not run before loading.
        /// </summary>
        private ScreenViewHUD _view;

        /// <summary>
        /// Set by the Visual property setters whenever the displayed value changes, and cleared
        /// once the matching text has been rewritten.
        /// </summary>
        private bool _dirtyVisualCoins = false;
        private bool _dirtyVisualPremiumCoins = false;
        private bool _dirtyVisualFood = false;
        private bool _dirtyVisualXp = false;

        /// <summary>
        /// Displayed values; they start at -1000, so the first lerp after activation may begin from
        /// there rather than from zero.
        /// </summary>
        private float _visualCoins = -1000; 
        private float _visualPremiumCoins = -1000;
        private float _visualFood = -1000;
        private float _visualXp = -1000;

        /// <summary>
        /// Last real amount each helper saw; a mismatch with the incoming amount is what restarts
        /// the lerp and may spawn a splash.
        /// </summary>
        private float _lastRealCoins = 0f;
        private float _lastRealPremiumCoins = 0f;
        private float _lastRealFood = 0f;
        private float _lastRealXp = 0f;

        /// <summary>
        /// Displayed value captured when a lerp restarts, used as the lerp's fixed start point.
        /// </summary>
        private float _startLerpCoins = 0f;
        private float _startLerpPremiumCoins = 0f;
        private float _startLerpFood = 0f;
        private float _startLerpXp = 0f;

        /// <summary>
        /// Lerp progress; each frame adds deltaTime times the view's SpeedHUD, and at 1 or above
        /// the display snaps to the real value.
        /// </summary>
        private float _timeLerpCoins = 0f;
        private float _timeLerpPremiumCoins = 0f;
        private float _timeLerpFood = 0f;
        private float _timeLerpXp = 0f;
		
		// Level
		private int _currentLevel;
		/// <summary>
		/// Experience bounds of the current level, used as the empty and full ends of the
		/// experience bar.
		/// </summary>
		private float _currentLevelBaseExperience;
		private float _nextLevelBaseExperience;

        /// <summary>
        /// Signed change behind the latest splash label, kept from the last call that spawned one.
        /// </summary>
        private float _freemiumCoinsDif = 0f;
        private float _premiumCoinsDif = 0f;
        private float _foodDif = 0f;

        /// <summary>
        /// Static so collectibles can register without a HUD instance; Update drains it and clears
        /// it each time it is non-empty.
        /// </summary>
        private static List<CollectibleBehaviour> s_collectiblesInMap = new List<CollectibleBehaviour>();

        /// <summary>
        /// Pulse state for the food icon tint; the factor bounces between 0 and 1 and the direction
        /// flips at each end.
        /// </summary>
        private float _colorFactor = 0f;
        private float _colorDirection = 1f;

        #region IScreenController Implementation
        public override string SceneName { get { return "Scr_HUD"; } }
        /// <summary>
        /// The screen manager keeps this screen alive instead of unloading it between uses.
        /// </summary>
        public override ScreenManager.PersistenceHint Persistence { get { return ScreenManager.PersistenceHint.KeepAlways; } }
        public override string AudioName { get { return string.Empty; } }
        public override bool AudioOverrides { get { return false; } }
        public override string WorldCameraName { get { return string.Empty; } }

        /// <summary>
        /// Runs every frame; the counters only update while the view is active and the board
        /// singleton exists, but the show/hide check and base.Update run regardless.
        /// </summary>
        public override void Update()
        {
            if (this._view != null && _view.gameObject.activeSelf && Singleton<BoardBehaviour>.Instance != null)
            {
                float realCoins = Singleton<BoardBehaviour>.Instance.User.Coins;
                float realPremiumCoins = Singleton<BoardBehaviour>.Instance.User.PremiumCoins;
                float realFood = Singleton<BoardBehaviour>.Instance.User.Food;
                float realXp = Singleton<BoardBehaviour>.Instance.User.XP;

                // Each registered collectible's value is taken off the real total for this frame
                // only, since the list is cleared right after. Example: 1000 coins with a
                // registered 50-coin collectible gives 950 here; the next frame reads 1000 again
                // and sees a +50 change.
                if (s_collectiblesInMap.Count > 0)
                {
                    foreach (CollectibleBehaviour collectible in s_collectiblesInMap)
                    {
                        switch (collectible.Type)
                        {
                            case eCurrencyType.coins:
                                realCoins -= collectible.Value;
                                break;
                            case eCurrencyType.premiumCoins:
                                realPremiumCoins -= collectible.Value;
                                break;
                            case eCurrencyType.food:
                                realFood -= collectible.Value;
                                break;
                            case eCurrencyType.experience:
                                realXp -= collectible.Value;
                                break;
                        }
                    }
                    s_collectiblesInMap.Clear();
                }

                // Update visual coins
                this.UpdateVisualCoins(realCoins, true);

                // Update visual premium coins
                this.UpdateVisualPremiumCoins(realPremiumCoins, true);

                // Update visual food
                this.UpdateVisualFood(realFood, true);
                
                // Update visual xp
                this.UpdateVisualXp(realXp);
            }

            // Show or hide screen
            if (this._view != null && this._view.RootObject != null)
            {
                // Toggles RootObject only when its state disagrees with ShouldHide, so SetActive
                // is not called on every frame.
                if (this._view.RootObject.activeSelf && this.ShouldHide())
                {
                    this._view.RootObject.SetActive(false);
                }
                else if (!this._view.RootObject.activeSelf && !this.ShouldHide())
                {
                    this._view.RootObject.SetActive(true);
                }
            }

            base.Update();
        }

        /// <summary>
        /// Duplicate registrations are ignored, so each collectible's value is subtracted at most
        /// once per drain.
        /// </summary>
        public static void RegisterCollectible(CollectibleBehaviour collectibleBhv)
        {
            if (!s_collectiblesInMap.Contains(collectibleBhv))
            {
                s_collectiblesInMap.Add(collectibleBhv);
            }
        }

        /// <summary>
        /// Removing a collectible that is not in the list does nothing.
        /// </summary>
        public static void UnregisterCollectible(CollectibleBehaviour collectibleBhv)
        {
            s_collectiblesInMap.Remove(collectibleBhv);
        }

        /// <summary>
        /// Caches the typed view once the scene is loaded; everything else reads _view.
        /// </summary>
        public override void OnScreenLoaded()
        {
            base.OnScreenLoaded();

            this._view = this.View as ScreenViewHUD;
        }

        /// <summary>
        /// Loads the board document into the board singleton before the counters read the user's
        /// amounts, and passes false so this first sync spawns no splash labels.
        /// </summary>
        public override void OnScreenActivate()
        {
            base.OnScreenActivate();

            ZooBoard board = Singleton<DocumentService>.Instance.GetDocument<ZooBoard>("ZooBoard");
            Singleton<BoardBehaviour>.Instance.SetupBoard(board);

            // Have to initialize them, or nothing would happen
            float realCoins = Singleton<BoardBehaviour>.Instance.User.Coins;
            float realPremiumCoins = Singleton<BoardBehaviour>.Instance.User.PremiumCoins;
            float realFood = Singleton<BoardBehaviour>.Instance.User.Food;

            this.UpdateVisualCoins(realCoins, false);
            this.UpdateVisualPremiumCoins(realPremiumCoins, false);
            this.UpdateVisualFood(realFood, false);
			
			this.UpdateLevelFields();
        }

        /// <summary>
        /// Each handler is removed before it is added, so repeated focus gains never subscribe it
        /// twice; losing focus detaches all four.
        /// </summary>
        public override void OnFocus(bool bEnable)
        {
            base.OnFocus(bEnable);

            if (bEnable)
            {
                (this.View as ScreenViewHUD).ExperienceButton.OnInputClickEvent -= this.OnExperienceButtonClickCallback;
                (this.View as ScreenViewHUD).ExperienceButton.OnInputClickEvent += this.OnExperienceButtonClickCallback;

                (this.View as ScreenViewHUD).FremiumButton.OnInputClickEvent -= this.OnFremiumButtonClickCallback;
                (this.View as ScreenViewHUD).FremiumButton.OnInputClickEvent += this.OnFremiumButtonClickCallback;

                (this.View as ScreenViewHUD).PremiumButton.OnInputClickEvent -= this.OnPremiumButtonClickCallback;
                (this.View as ScreenViewHUD).PremiumButton.OnInputClickEvent += this.OnPremiumButtonClickCallback;

                (this.View as ScreenViewHUD).FoodButton.OnInputClickEvent -= this.OnFoodButtonClickCallback;
                (this.View as ScreenViewHUD).FoodButton.OnInputClickEvent += this.OnFoodButtonClickCallback;
            }
            else
            {
                (this.View as ScreenViewHUD).ExperienceButton.OnInputClickEvent -= this.OnExperienceButtonClickCallback;
                (this.View as ScreenViewHUD).FremiumButton.OnInputClickEvent -= this.OnFremiumButtonClickCallback;
                (this.View as ScreenViewHUD).PremiumButton.OnInputClickEvent -= this.OnPremiumButtonClickCallback;
                (this.View as ScreenViewHUD).FoodButton.OnInputClickEvent -= this.OnFoodButtonClickCallback;
            }
        }
        #endregion

        #region Screen Handlers
        /// <summary>
        /// Each of these goes through _view, so they throw if read before OnScreenLoaded has set
        /// it.
        /// </summary>
        public RectTransform FreemiumButton { get { return (_view.FremiumButton.transform as RectTransform); } }
        public RectTransform PremiumButton { get { return (_view.PremiumButton.transform as RectTransform); } }
        public RectTransform FoodButton { get { return (_view.FoodButton.transform as RectTransform); } }
        public RectTransform ExperienceButton { get { return (_view.ExperienceButton.transform as RectTransform); } }

        private void OnExperienceButtonClickCallback(IControlInput controlInput, PointerEventData eventData)
        {
        }

        private void OnBuyResourcesTaskEnded(Framework.Utils.Tasks.TaskResult result)
        {
            BuyResourcesTaskResult buyResourcesResult = result as BuyResourcesTaskResult;
            if (buyResourcesResult != null)
            {
                if (buyResourcesResult.IsOK)
                {
                }
            }
        }

        /// <summary>
        /// Clicks are ignored while the screen manager is mid-transition or loading; otherwise the
        /// purchase screen opens for the matching currency.
        /// </summary>
        private void OnFremiumButtonClickCallback(IControlInput controlInput, PointerEventData eventData)
        {
            if (!ScreenManager.Instance.IsInTransitionOrLoadingState())
                ScreenControllerIAP.Show(eCurrencyType.coins);
            }

        private void OnPremiumButtonClickCallback(IControlInput controlInput, PointerEventData eventData)
        {
            if (!ScreenManager.Instance.IsInTransitionOrLoadingState())
                ScreenControllerIAP.Show(eCurrencyType.premiumCoins);
            }
        
        private void OnFoodButtonClickCallback(IControlInput controlInput, PointerEventData eventData)
        {
             if (!ScreenManager.Instance.IsInTransitionOrLoadingState())
				ScreenControllerIAP.Show(eCurrencyType.food);
            }

        /// <summary>
        /// One frame of the coin counter. A changed real amount restarts the lerp from the value
        /// now shown; the lerp then advances by deltaTime times SpeedHUD, so with SpeedHUD 2 it
        /// finishes in half a second. The text is rewritten only when the dirty flag is set.
        /// </summary>
        private void UpdateVisualCoins(float realCoins, bool feedbackMsg)
        {
            if (_lastRealCoins != realCoins)
            {
                float difference = Math.Abs(_lastRealCoins - realCoins);
                
                // Changes under one unit update silently; feedbackMsg is false during activation
                // so the initial load spawns no label.
                if (feedbackMsg && (difference >= 1))
                {
                    _freemiumCoinsDif = realCoins - _lastRealCoins;
                    GameObject go = Singleton<GameObjectManager>.Instance.Instantiate(ScreenControllerMap.Controller.gameObject, "main", "Assets/Game/Prefabs/Main/CurrencyData/Text_SPLASH.prefab");

                    // Parenting the splash under the button keeps it in the HUD canvas; its
                    // position is then copied from the button.
                    go.transform.parent = this.FreemiumButton.transform;

                    //Update position
                    go.transform.position = this._view.FremiumButton.GameObject.transform.position;

                    //Desativo o icone Food e o icone Premium
                    go.transform.GetChild(0).gameObject.SetActive(true);
                    go.transform.GetChild(1).gameObject.SetActive(false);
                    go.transform.GetChild(2).gameObject.SetActive(false);

                    Text currencyText = go.GetComponent<Text>();


                    // The cast truncates toward zero, so a change of 2.7 shows +2 and one of -1.5
                    // shows -1.
                    int intDif = (int)_freemiumCoinsDif;

                    // Since the difference is at least 1, the else branch only handles decreases,
                    // which also play the down animation on the button's fourth child.
                    if(_freemiumCoinsDif > 0 )
                    {
                        currencyText.text = "+" + intDif.GetCurrencyFormat();
                        go.GetComponent<Animator>().SetTrigger("Add");
                    } else
                    {
                        currencyText.text = intDif.GetCurrencyFormat();
                        this.FreemiumButton.transform.GetChild(3).gameObject.GetComponent<Animation>().Play("Anim_HudIconDown");
                        go.GetComponent<Animator>().SetTrigger("Minus");
                    }
                }
                // The last real amount is stored after the splash so the difference above is
                // measured against the previous frame's amount.
                _lastRealCoins = realCoins;
                this._startLerpCoins = this.VisualCoins;
                this._timeLerpCoins = 0f;
            }

            // Mathf.Lerp clamps its factor, so the displayed value never passes the target.
            if (_timeLerpCoins < 1)
            {
                this.VisualCoins = Mathf.Lerp(_startLerpCoins, _lastRealCoins, _timeLerpCoins);
                this._timeLerpCoins += Time.deltaTime * this._view.SpeedHUD;
            }
            else
            {
                this.VisualCoins = this._lastRealCoins;
            }

            if (this._dirtyVisualCoins)
            {
                this._dirtyVisualCoins = false;
                this._view.FremiumCoinText.text = ((int)this.VisualCoins).GetCurrencyFormat();
            }
        }

        /// <summary>
        /// Same flow as UpdateVisualCoins, applied to premium coins, their button and their text.
        /// </summary>
        private void UpdateVisualPremiumCoins(float realPremiumCoins, bool feedbackMsg)
        {
            if (_lastRealPremiumCoins != realPremiumCoins)
            {
                float difference = Math.Abs(_lastRealPremiumCoins - realPremiumCoins);
                
                if (feedbackMsg && (difference >= 1))
                {
                    _premiumCoinsDif = realPremiumCoins - _lastRealPremiumCoins;
                    // Spawns the shared splash label prefab; the three children below choose which
                    // currency icon is visible on it.
                    GameObject go = Singleton<GameObjectManager>.Instance.Instantiate(ScreenControllerMap.Controller.gameObject, "main", "Assets/Game/Prefabs/Main/CurrencyData/Text_SPLASH.prefab");

                    go.transform.parent = this.PremiumButton.transform;

                    //Update position
                    go.transform.position = this._view.PremiumButton.GameObject.transform.position;

                    //Desativo o icone Food e o icone Coins
                    go.transform.GetChild(0).gameObject.SetActive(false);
                    go.transform.GetChild(1).gameObject.SetActive(true);
                    go.transform.GetChild(2).gameObject.SetActive(false);

                    Text currencyText = go.GetComponent<Text>();

                    int intDif = (int)_premiumCoinsDif;

                    if(_premiumCoinsDif > 0 )
                    {
                        currencyText.text = "+" + intDif.GetCurrencyFormat();
                        go.GetComponent<Animator>().SetTrigger("Add");
                    } else
                    {
                        currencyText.text = intDif.GetCurrencyFormat();
                        this.PremiumButton.transform.GetChild(3).gameObject.GetComponent<Animation>().Play("Anim_HudIconDown");
                        go.GetComponent<Animator>().SetTrigger("Minus");
                    }

                }
                _lastRealPremiumCoins = realPremiumCoins;
                this._startLerpPremiumCoins = this.VisualPremiumCoins;
                this._timeLerpPremiumCoins = 0f;
            }

            if (_timeLerpPremiumCoins < 1)
            {
                this.VisualPremiumCoins = Mathf.Lerp(_startLerpPremiumCoins, _lastRealPremiumCoins, _timeLerpPremiumCoins);
                this._timeLerpPremiumCoins += Time.deltaTime * this._view.SpeedHUD;
            }
            else
            {
                this.VisualPremiumCoins = this._lastRealPremiumCoins;
            }

            if (this._dirtyVisualPremiumCoins)
            {
                this._dirtyVisualPremiumCoins = false;
                this._view.PremiumCoinText.text = ((int)this.VisualPremiumCoins).GetCurrencyFormat();
            }
        }

        /// <summary>
        /// Same flow as UpdateVisualCoins for food, plus the tint on the food add icon.
        /// </summary>
        private void UpdateVisualFood(float realFood, bool feedbackMsg)
        {
            if (_lastRealFood != realFood)
            {
                float difference = Math.Abs(_lastRealFood - realFood);
                
                if (feedbackMsg && (difference >= 1))
                {
                    _foodDif = realFood - _lastRealFood;

                    GameObject go = Singleton<GameObjectManager>.Instance.Instantiate(ScreenControllerMap.Controller.gameObject, "main", "Assets/Game/Prefabs/Main/CurrencyData/Text_SPLASH.prefab");

                    go.transform.parent = this.FoodButton.transform;

                    //Update position
                    go.transform.position = this._view.FoodButton.GameObject.transform.position;

                    //Desativo o icone Premium e o icone Coins
                    go.transform.GetChild(0).gameObject.SetActive(false);
                    go.transform.GetChild(1).gameObject.SetActive(false);
                    go.transform.GetChild(2).gameObject.SetActive(true);

                    Text currencyText = go.GetComponent<Text>();
                    int intDif = (int)_foodDif;

                    if(_foodDif > 0 )
                    {
                        currencyText.text = "+" + intDif.GetCurrencyFormat();
                        go.GetComponent<Animator>().SetTrigger("Add");
                    } else
                    {
                        currencyText.text = intDif.GetCurrencyFormat();
                        this.FoodButton.transform.GetChild(3).gameObject.GetComponent<Animation>().Play("Anim_HudIconDown");
                        go.GetComponent<Animator>().SetTrigger("Minus");
                    }
                }
                _lastRealFood = realFood;
                this._startLerpFood = this.VisualFood;
                this._timeLerpFood = 0f;
            }

            if (_timeLerpFood < 1)
            {
                this.VisualFood = Mathf.Lerp(_startLerpFood, _lastRealFood, _timeLerpFood);
                this._timeLerpFood += Time.deltaTime * this._view.SpeedHUD;
            }
            else
            {
                this.VisualFood = this._lastRealFood;
            }

            // A frame that moved the counter resets the tint to white; otherwise the tint pulses
            // whenever food is below the level-based threshold.
            if (this._dirtyVisualFood)
            {
                this._dirtyVisualFood = false;
                this._view.FoodCoinText.text = ((int)this.VisualFood).GetCurrencyFormat();
                this._view.FoodAddImage.color = Color.white;
            }
            else
            {

                // Threshold grows with the player's level: at level 4 it is 400, so 350 food
                // pulses the icon while 400 or more keeps it white.
                int capacity = BoardBehaviour.Instance.User.Level * 100;

                if (realFood < capacity)
                {
                    // The factor moves one unit per second, so a full white-red-white cycle takes
                    // about two seconds.
                    _colorFactor += _colorDirection * Time.deltaTime;
                    if (_colorFactor > 1)
                    {    
                        _colorFactor = 1;
                        _colorDirection = -1;
                    }
                    else if (_colorFactor < 0)
                    {
                        _colorFactor = 0;
                        _colorDirection = 1;
                    }

                    this._view.FoodAddImage.color = Color.Lerp(Color.white, Color.red, _colorFactor);
                }
                else
                {
                    this._view.FoodAddImage.color = Color.white;
                }
            }
        }

        /// <summary>
        /// Advances the experience bar and checks for level-up; while the board reports it cannot
        /// check missions or level-up, nothing here runs, so the bar and the level text stay
        /// frozen.
        /// </summary>
        private void UpdateVisualXp(float realXp)
        {
            if (!BoardBehaviour.Instance.CanCheckMissionsCompletedOrLevelUp())
                return;

			// Unlike the currency helpers, experience changes spawn no splash label.
			if (_lastRealXp != realXp)
            {
				_lastRealXp = realXp;
				this._startLerpXp = this.VisualXp;
				this._timeLerpXp = 0f;
			}
			
            if (_timeLerpXp < 1)
            {
                this.VisualXp = Mathf.Lerp(_startLerpXp, _lastRealXp, _timeLerpXp);
                this._timeLerpXp += Time.deltaTime * this._view.SpeedHUD;
            }
            else
            {
                this.VisualXp = this._lastRealXp;
            }

			// InverseLerp clamps to 0..1, so experience beyond the next threshold shows a full bar
			// until the level fields are refreshed.
			this._view.ExperienceFilledImage.fillAmount = Mathf.InverseLerp(_currentLevelBaseExperience, _nextLevelBaseExperience, this.VisualXp);
			
			// Both conditions are needed: the animated experience must have reached the next
			// threshold and the user's level must differ from the cached one, so the popup opens
			// once per level change. Example: cached level 2 with a next threshold of 250 triggers
			// once the display reaches 250 and the user is at level 3.
			if (this.VisualXp >= _nextLevelBaseExperience && _currentLevel != BoardBehaviour.Instance.User.Level)
			{
				ShowLevelUp();
				// Refreshing the fields sets _currentLevel to the user's level, which stops the
				// check above from firing again.
				this.UpdateLevelFields();
			}
        }
		
		/// <summary>
		/// Rebuilds the level text and bar bounds from the user and the database document. VisualXp
		/// jumps to the real experience, so the bar is redrawn at once instead of animating from
		/// the old level's range.
		/// </summary>
		private void UpdateLevelFields()
		{
			_currentLevel = Singleton<BoardBehaviour>.Instance.User.Level;
			this._view.LevelText.text = _currentLevel.ToString();
			this.VisualXp = Singleton<BoardBehaviour>.Instance.User.XP;
			ZooDatabase database = Singleton<DocumentService>.Instance.GetDocument<ZooDatabase>("ZooDB");
			// Level 1 uses 0 as its lower bound instead of the database value.
			_currentLevelBaseExperience = _currentLevel == 1 ? 0 : database.GetExperiencePerLevel(_currentLevel);
			_nextLevelBaseExperience = database.GetExperiencePerLevel(_currentLevel + 1);
			this._view.LevelText.text = _currentLevel.ToString();
			this._view.ExperienceFilledImage.fillAmount = Mathf.InverseLerp(_currentLevelBaseExperience, _nextLevelBaseExperience, this.VisualXp);
		}
		
		/// <summary>
		/// Loads the level-up screen, or reuses it if already loaded, and shows it on the level-up
		/// popup channel.
		/// </summary>
		private void ShowLevelUp()
		{
			ScreenControllerLevelUp level_up = Singleton<ScreenManager>.Instance.LoadOrGetScreen<ScreenControllerLevelUp>(false);
			Singleton<ScreenManager>.Instance.ShowScreen(level_up, new ScreenManager.ShowParameters(ScreenChannels.POPUPLEVELUP));
		}

        #endregion
        #region HUD State
        /// <summary>
        /// Looks the HUD up through the screen manager; it comes back null until the screen has
        /// been loaded.
        /// </summary>
        public static ScreenControllerHUD Controller { get { return Singleton<ScreenManager>.Instance.GetScreen<ScreenControllerHUD>(); } }

        /// <summary>
        /// Order matters: an active biome selection or purchase screen keeps the HUD visible even
        /// when one of the hiding screens below is also active. Any other listed screen being
        /// active hides it, and none active shows it.
        /// </summary>
        private bool ShouldHide()
        {
            if (ScreenControllerSelectBioma.Controller != null && ScreenControllerSelectBioma.Controller.gameObject.activeSelf)
            {
                return false;
            }
            if (ScreenControllerIAP.Controller != null && ScreenControllerIAP.Controller.gameObject.activeSelf)
            {
                return false;
            }
            if (ScreenControllerCollection.Controller != null && ScreenControllerCollection.Controller.gameObject.activeSelf)
            {
                return true;
            }
            if (ScreenControllerLeaderboard.Controller != null && ScreenControllerLeaderboard.Controller.gameObject.activeSelf)
            {
                return true;
            }
            if (ScreenControllerProfile.Controller != null && ScreenControllerProfile.Controller.gameObject.activeSelf)
            {
                return true;
            }
            if (ScreenControllerSocial.Controller != null && ScreenControllerSocial.Controller.gameObject.activeSelf)
            {
                return true;
            }
            if (ScreenControllerBreedingNewAnimal.Controller != null && ScreenControllerBreedingNewAnimal.Controller.gameObject.activeSelf)
            {
                return true;
            }
			if (ScreenControllerLevelUp.Controller != null && ScreenControllerLevelUp.Controller.gameObject.activeSelf)
            {
                return true;
            }
            if (ScreenControllerZooReward.Controller != null && ScreenControllerZooReward.Controller.gameObject.activeSelf)
            {
                return true;
            }
            if (ScreenControllerRescueCenter.Controller != null && ScreenControllerRescueCenter.Controller.gameObject.activeSelf)
            {
                return true;
            }
            if (ScreenControllerInventory.Controller != null && ScreenControllerInventory.Controller.gameObject.activeSelf)
            {
                return true;
            }
            if (ScreenControllerSpecialOffer.Controller != null && ScreenControllerSpecialOffer.Controller.gameObject.activeSelf)
            {
                return true;
            }
            
            return false;
        }

        /// <summary>
        /// Plays the up animation on the matching button's fourth child. Satisfaction returns
        /// early, and any type not listed here does nothing.
        /// </summary>
        public void PlayHudAnim(Game.Docs.Shared.eCurrencyType type)
        {
            if (type == Game.Docs.Shared.eCurrencyType.satisfaction)
            {
                return;
            }
            if (type == Game.Docs.Shared.eCurrencyType.experience)
            {
                this.ExperienceButton.transform.GetChild(3).gameObject.GetComponent<Animation>().Play("Anim_HudIconUp");
            }
            if (type == Game.Docs.Shared.eCurrencyType.coins)
            {
                this.FreemiumButton.transform.GetChild(3).gameObject.GetComponent<Animation>().Play("Anim_HudIconUp");
            }
            if (type == Game.Docs.Shared.eCurrencyType.premiumCoins)
            {
                this.PremiumButton.transform.GetChild(3).gameObject.GetComponent<Animation>().Play("Anim_HudIconUp");
            }
            if (type == Game.Docs.Shared.eCurrencyType.food)
            {
                this.FoodButton.transform.GetChild(3).gameObject.GetComponent<Animation>().Play("Anim_HudIconUp");
            }
        }
        #endregion

        #region Private Properties
        /// <summary>
        /// The setter marks the value dirty only when it actually changes, so the text is rewritten
        /// only on frames where the displayed amount moved.
        /// </summary>
        private float VisualCoins
        {
            get { return this._visualCoins; }
            set 
            {
                if (this._visualCoins != value)
                {
                    this._dirtyVisualCoins = true;
                    this._visualCoins = value;
                }
            }
        }

        private float VisualPremiumCoins
        {
            get { return this._visualPremiumCoins; }
            set 
            {
                if (this._visualPremiumCoins != value)
                {
                    this._dirtyVisualPremiumCoins = true;
                    this._visualPremiumCoins = value;
                }
            }
        }

        private float VisualFood
        {
            get { return this._visualFood; }
            set 
            {
                if (this._visualFood != value)
                {
                    this._dirtyVisualFood = true;
                    this._visualFood = value;
                }
            }
        }

        /// <summary>
        /// Written both by the lerp in UpdateVisualXp and directly by UpdateLevelFields.
        /// </summary>
        private float VisualXp
        {
            get { return this._visualXp; }
            set 
            {
                if (this._visualXp != value)
                {
                    this._dirtyVisualXp = true;
                    this._visualXp = value;
                }
            }
        }
        #endregion

    }
}
