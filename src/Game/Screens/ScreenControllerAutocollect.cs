/*
 * Lets the player buy a timed auto-collect package, either for a configured cost or free after a
 * rewarded ad, and shows progress while one runs. The free package is rationed: up to five uses
 * are counted in PlayerPrefs, together with the time of the first use in the window. Once five are
 * used, more free uses wait until over a day has passed. SetupScreen builds one card per
 * configured package on activation and again after each purchase. A purchase locks input, runs an
 * AutoCollectTask behind a loading overlay, and on success updates the free-use count and starts
 * collecting on the board.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Framework.GUI;
using Framework.IO.DocumentService;
using Framework.Utils.Patterns;
using Framework.Localize;
using UnityEngine.UI;
using Game.Docs.Shared;
using Framework.Utils.Tasks;
using Game.Tasks;
using Framework.Analytics;
using Framework.GUI.Controller;
using System;

namespace Game.Screens
{
    public class ScreenControllerAutocollect : ScreenController
    {
		#region Fields

		/// <summary>
		/// PlayerPrefs keys for the free-use count and the window start, so both persist across
		/// restarts.
		/// </summary>
		private const string k_freeAutocollecCountKey = "FreeAutocollectCount";
		private const string k_freeAutocollecDateKey = "FreeAutocollectDate";
		/// <summary>
		/// Free uses allowed before the one-day wait applies.
		/// </summary>
		private const int k_maxFreeAutocollect = 5;

		private ScreenViewAutocollect _view;
		private Animator _animator;

		/// <summary>
		/// Index of the package last bought; index 0 is counted as a free use when a purchase
		/// succeeds.
		/// </summary>
		private int _lastAutocollect;
		private int _freeAutocollectCount;
		private DateTime _freeAutocollectStartDate;

		#endregion

		#region Properties

		public override string SceneName
		{
			get 
			{ 
				return "Scr_Autocollect"; 
			}
		}

		public override ScreenManager.PersistenceHint Persistence
		{
			get 
			{ 
				return ScreenManager.PersistenceHint.UnloadAlways; 
			}
		}
		public override string AudioName
		{
			get
			{
				return "Assets/Game/Audio/Music/Zoo_Store_theme.wav"; 
			}
		}
		public override bool AudioOverrides
		{
			get 
			{ 
				return false; 
			}
		}
		public override string WorldCameraName
		{
			get
			{
				return string.Empty; 
			}
		}

		public static ScreenControllerAutocollect Controller
		{
			get
			{
				return Singleton<ScreenManager>.Instance.GetScreen<ScreenControllerAutocollect>();
			}
		}

		#endregion


		#region Methods

		/// <summary>
		/// Reads the persisted counters. The escaped slash makes the format parse a literal '/'
		/// regardless of culture, matching the format written in OnTaskAutoCollectBuyEnded. A
		/// missing or malformed string leaves the minimum DateTime, which CanGetFreeAutocollect
		/// treats as long expired.
		/// </summary>
		void Start()
		{
			_freeAutocollectCount = PlayerPrefs.GetInt(k_freeAutocollecCountKey, 0);
			string startDateStr = PlayerPrefs.GetString(k_freeAutocollecDateKey, string.Empty);
			if (!DateTime.TryParseExact(startDateStr, "MM\\/dd\\/yyyy HH:mm", null, System.Globalization.DateTimeStyles.None, out _freeAutocollectStartDate))
			{
				_freeAutocollectStartDate = default(DateTime);
			}
		}

		public override void Update()
		{
			// _view is only set in OnScreenLoaded, so progress updates wait until then.
			if (_view != null)
			{
				UpdateProgress();
			}
			base.Update();
		}

		public override void OnScreenLoaded()
		{
			base.OnScreenLoaded();

			_view = this.View as ScreenViewAutocollect;
		}

		public override void OnFocus(bool bEnable)
		{
			base.OnFocus(bEnable);

			if (bEnable)
			{
				_view.CloseButton.OnInputClickEvent -= OnCloseButtonClickCallback;
				_view.CloseButton.OnInputClickEvent += OnCloseButtonClickCallback;
			}
			else
			{
				_view.CloseButton.OnInputClickEvent -= OnCloseButtonClickCallback;
			}
		}

		public override void OnScreenActivate()
		{
			base.OnScreenActivate();

			SetupScreen();
		}

		private void SetupScreen()
		{
			ZooDatabase zooDB = Singleton<DocumentService>.Instance.GetDocument<ZooDatabase>("ZooDB");
			// Every per-package list in the view is indexed by i, so each must hold at least this
			// many entries.
			int numAutoCollecTibles = (int)zooDB.GlobalParams["NumAutocollectibles"];
			for(int i = 0; i < numAutoCollecTibles; i++)
			{
				_view.PackageButtons[i].gameObject.SetActive(true);
				_view.LockedButtons[i].gameObject.SetActive(false);

				_view.PackageNames[i].text = Singleton<LocalizeManager>.Instance.GetText(GameConstants.GetAutoCollectibleName(i));
				_view.PackageTimes[i].text = Singleton<LocalizeManager>.Instance.GetTimeFormat(zooDB.GlobalParams[GameConstants.GetAutoCollectibleTimeStr(i)], false);
				_view.InfoPackageTimes[i].text = Singleton<LocalizeManager>.Instance.GetTimeFormat(zooDB.GlobalParams[GameConstants.GetAutoCollectibleTimeStr(i)], false);

				// Counts as running only outside visit mode; while running, each shown package is
				// swapped for its locked button.
				bool autoCollectEnabled = Singleton<BoardBehaviour>.Instance.ZooBoard.AutoCollectEnabled && !Singleton<BoardBehaviour>.Instance.IsVisitMode;
				// A cost above zero marks a paid package; zero or less marks the free one, which
				// is hidden once free uses run out.
				if (zooDB.GlobalParams[GameConstants.GetAutoCollectibleCostStr(i)] > 0f)
				{
					if(!autoCollectEnabled)
					{
						int cost = (int)zooDB.GlobalParams[GameConstants.GetAutoCollectibleCostStr(i)];
						_view.PackageCosts[i].text = cost.ToString();
						// SetupScreen runs again after each successful purchase, so the handler is
						// removed before it is added and one click never fires it twice.
						_view.PackageButtons[i].OnInputClickEvent -= this.ScreenControllerAutocollect_OnPackageInputClickEvent;
						_view.PackageButtons[i].OnInputClickEvent += this.ScreenControllerAutocollect_OnPackageInputClickEvent;
					}
					else 
					{
						_view.PackageButtons[i].gameObject.SetActive(false);
						_view.LockedButtons[i].gameObject.SetActive(true);
					}
				}
				else
				{
					if (!CanGetFreeAutocollect())
					{
						_view.RootObjects[i].SetActive(false);
					}
					else
					{
						_view.RootObjects[i].SetActive(true);

						if(!autoCollectEnabled)
						{
							_view.PackageCosts[i].text = Singleton<LocalizeManager>.Instance.GetText("_FREE");
							_view.PackageButtons[i].OnInputClickEvent -= this.ScreenControllerAutocollect_OnFreePackageInputClickEvent;
							_view.PackageButtons[i].OnInputClickEvent += this.ScreenControllerAutocollect_OnFreePackageInputClickEvent;
						}
						else 
						{
							_view.PackageButtons[i].gameObject.SetActive(false);
							_view.LockedButtons[i].gameObject.SetActive(true);
						}
					}
				}

				_view.InfoButtons[i].OnInputClickEvent -= this.ScreenControllerAutocollect_OnInfoInputClickEvent;
				_view.InfoButtons[i].OnInputClickEvent += this.ScreenControllerAutocollect_OnInfoInputClickEvent;

				_view.FrontPanels[i].SetActive(true);
				_view.InfoPanels[i].SetActive(false);
			}
		}

		/// <summary>
		/// True while fewer than five free uses are recorded. At five, it checks the time since the
		/// window started: if the start was 30 hours ago, 1.25 days exceeds 1.0, so the count is
		/// reset to 0 in memory and in PlayerPrefs and true is returned. Because SetupScreen calls
		/// it, building the cards can reset the counter.
		/// </summary>
		private bool CanGetFreeAutocollect()
		{
			if (_freeAutocollectCount < k_maxFreeAutocollect)
				return true;

			if ((TimeSpanGame.Now() - _freeAutocollectStartDate).TotalDays > 1.0)
			{
				_freeAutocollectCount = 0;
				PlayerPrefs.SetInt(k_freeAutocollecCountKey, 0);
				return true;
			}

			return false;
		}

		void ScreenControllerAutocollect_OnPackageInputClickEvent (Framework.GUI.Controller.IControlInput controlInput, UnityEngine.EventSystems.PointerEventData eventData)
		{
			// The package index is the clicked control's position in PackageButtons, the same
			// index SetupScreen used for that card.
			int i = _view.PackageButtons.IndexOf(controlInput as Framework.GUI.Controller.ControlInput);
			_lastAutocollect = i;
			AutoCollectTask task = new AutoCollectTask(new AutoCollectRequest(AutoCollectRequest.RequestType.BuyAutoCollect, i));
			task.OnTaskEnded += this.OnTaskAutoCollectBuyEnded;

			Singleton<TaskManager>.Instance.AddTask(task);

			// Controls stay disabled until OnTaskAutoCollectBuyEnded re-enables them, so a second
			// purchase can't start while one is in flight.
			_view.RecomputeRegisteredControlInputs();
			_view.SetControlsInputActive(false);

			ScreenControllerServerLoading.Show();
		}

		void ScreenControllerAutocollect_OnFreePackageInputClickEvent (Framework.GUI.Controller.IControlInput controlInput, UnityEngine.EventSystems.PointerEventData eventData)
		{
			// Nothing is bought unless the ad callback reports true.
			GameAds.Show(GameAds.Zone.Rewarded, ScreenControllerAutocollect_OnFreePackageAdEnded);
		}

		private void ScreenControllerAutocollect_OnFreePackageAdEnded(bool done)
		{
			if (done)
			{
				// The free purchase is always sent as package 0, the same index
				// OnTaskAutoCollectBuyEnded counts as a free use.
				int i = 0;
				_lastAutocollect = i;
				AutoCollectTask task = new AutoCollectTask(new AutoCollectRequest(AutoCollectRequest.RequestType.BuyAutoCollect, i));
				task.OnTaskEnded += this.OnTaskAutoCollectBuyEnded;

				Singleton<TaskManager>.Instance.AddTask(task);

				_view.RecomputeRegisteredControlInputs();
				_view.SetControlsInputActive(false);

				ScreenControllerServerLoading.Show();
			}
		}

		void OnTaskAutoCollectBuyEnded (TaskResult result)
		{
			// Input and overlay are restored before the result is inspected, on success and
			// failure alike.
			_view.RecomputeRegisteredControlInputs();
			_view.SetControlsInputActive(true);
			ScreenControllerServerLoading.Hide();

			AutoCollectTaskResult taskResult = result as AutoCollectTaskResult;
			if (taskResult.IsOK)
			{
				// Tier numbers count from the end: with 3 package buttons, index 0 logs
				// Autocollect_Tier3 and index 2 logs Autocollect_Tier1.
				Singleton<AppStatsManager>.Instance.NewEvent("Other", "Autocollect", "Autocollect_Tier" + (_view.PackageButtons.Count - _lastAutocollect));

				if (_lastAutocollect == 0)
				{
					// The first free use of a window stamps the start time that
					// CanGetFreeAutocollect measures the one-day wait from; later uses only
					// increment the count.
					if (_freeAutocollectCount == 0)
					{
						_freeAutocollectStartDate = TimeSpanGame.Now();
						PlayerPrefs.SetString(k_freeAutocollecDateKey, _freeAutocollectStartDate.ToString("MM\\/dd\\/yyyy HH:mm"));
					}
					_freeAutocollectCount++;
					PlayerPrefs.SetInt(k_freeAutocollecCountKey, _freeAutocollectCount);
				}
				
				// Cards are rebuilt with the updated free-use count, then the board collects.
				SetupScreen();
				Singleton<BoardBehaviour>.Instance.AutoCollect();
			}
			else if (taskResult.ResultCode == Game.Network.NetworkConstantsZoo.k_Result_NotEnoughPremiumCoins) 
			{ 
					ScreenControllerNoResources.Show(ScreenControllerNoResources.ResourceType.PremiumCoins);
			}
		}


		void ScreenControllerAutocollect_OnInfoInputClickEvent (Framework.GUI.Controller.IControlInput controlInput, UnityEngine.EventSystems.PointerEventData eventData)
		{
				// Toggles the tapped card between its front and info faces and fires Rotate on the
				// nearest Animator above the front panel; _animator keeps only the last one found.
				int i = _view.InfoButtons.IndexOf(controlInput as Framework.GUI.Controller.ControlInput);
				if(_view.FrontPanels[i].activeSelf)
				{
						_animator = _view.FrontPanels[i].GetComponentInParent<Animator>();
						_animator.SetTrigger("Rotate");
						_view.FrontPanels[i].SetActive(false);
						_view.InfoPanels[i].SetActive(true);
				}
				else
				{
						_animator = _view.FrontPanels[i].GetComponentInParent<Animator>();
						_animator.SetTrigger("Rotate");
						_view.FrontPanels[i].SetActive(true);
						_view.InfoPanels[i].SetActive(false);
				}
		}


		void OnCloseButtonClickCallback (Framework.GUI.Controller.IControlInput controlInput, UnityEngine.EventSystems.PointerEventData eventData)
		{
			if(Singleton<ScreenManager>.Instance.IsInTransitionOrLoadingState())
				return;

			// This screen is dismissed by closing the MENUS channel.
			Singleton<ScreenManager>.Instance.CloseScreen(ScreenChannels.MENUS);
		}

		private void UpdateProgress()
		{
			// Runs every frame once the view exists: switches between the collecting and available
			// roots and, while collecting, passes the progress view the total duration and the
			// seconds left.
			bool autoCollectEnabled = Singleton<BoardBehaviour>.Instance.ZooBoard.AutoCollectEnabled && !Singleton<BoardBehaviour>.Instance.IsVisitMode;

			_view.RootCollecting.SetActive(autoCollectEnabled);
			_view.RootAvailable.SetActive(!autoCollectEnabled);

			if(autoCollectEnabled)
			{
				_view.Progress.UpdateView(Singleton<BoardBehaviour>.Instance.ZooBoard.AutoCollectDuration, Singleton<BoardBehaviour>.Instance.ZooBoard.AutoCollectsSecondsLeft);
			}
        }

		#endregion
    }
}
