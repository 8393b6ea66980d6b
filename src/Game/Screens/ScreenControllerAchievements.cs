/*
 * Drives the achievements screen. Each time the screen activates, it gathers every mission
 * archetype marked as an achievement from the "ArchetypeDB" document, sorts them, sizes the scroll
 * grid to match and binds each item view and its claim button. A claim click queues a
 * MissionCompletedTask and shows the server-loading overlay. Further claims are locked until that
 * task's end callback clears the lock, hides the overlay and rebuilds the whole list. The exit
 * button is subscribed only while the screen has focus.
 */
using Framework.GUI;
using Framework.GUI.Controller;
using Framework.Utils.Patterns;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static Game.Docs.Shared.ZooStats;
using Game.Docs.Shared;
using Game.Docs.Shared.Archetypes.Missions;
using Framework.Utils;
using Game.Tasks;
using Framework.IO.DocumentService;
using Framework.Utils.Tasks;

namespace Game.Screens
{
	public class ScreenControllerAchievements : ScreenController
	{	
		public ScreenControllerAchievements() : base(){}

		private ScreenViewAchievements _view;
		/// <summary>
		/// Set when a claim task is queued and cleared only in OnMissionCompletedTaskEndedCallback,
		/// so only one claim can be in flight at a time.
		/// </summary>
		bool _claimLocked = false;
		public override string SceneName { get { return "Scr_Achievements"; } }

		/*
		 * Screen Properties
		 */
		public override ScreenManager.PersistenceHint Persistence
		{
			get { return ScreenManager.PersistenceHint.UnloadAlways; }
		}
		
		public override string AudioName
		{
			get { return "Assets/Game/Audio/Music/Zoo_Store_theme.wav"; }
		}

		public override bool AudioOverrides
		{
			get { return false; }
		}

		public override string WorldCameraName
		{
			get { return string.Empty; }
		}

		/// <summary>
		/// Use to acess the current instance of this controller
		/// from any part of the game
		/// </summary>
		public static ScreenControllerAchievements Controller
		{
			get
			{
				return Singleton<ScreenManager>.Instance.GetScreen<ScreenControllerAchievements>();
			}
		}

		public override void OnScreenLoaded()
		{
			base.OnScreenLoaded();

			_view = View as ScreenViewAchievements;
		}

		public override void OnFocus(bool bEnable)
		{
			base.OnFocus(bEnable);
			if (bEnable)
			{
				// Removing the handler before adding it keeps repeated focus gains from stacking
				// duplicate subscriptions.
				_view.ExitButton.OnInputClickEvent -= OnExitButtonClickCallback;
				_view.ExitButton.OnInputClickEvent += OnExitButtonClickCallback;
			}
			else
			{
				_view.ExitButton.OnInputClickEvent -= OnExitButtonClickCallback;
			}
		}

		public override void OnScreenActivate()
		{
			base.OnScreenActivate();
			SetupScreen();
		}

		public override void OnScreenDeactivate()
		{
			base.OnScreenDeactivate();
		}

		private void OnExitButtonClickCallback(IControlInput controlInput, PointerEventData eventData)
		{
			// Exit clicks are ignored while the screen manager is transitioning or loading.
			if (Singleton<ScreenManager>.Instance.IsInTransitionOrLoadingState())
				return;
			Singleton<ScreenManager>.Instance.CloseScreen(ScreenChannels.MENUS, null, 0f);
		}

		private void SetupScreen()
		{
			MissionManager mm = Singleton<BoardBehaviour>.Instance.MissionManager;

			ArchetypeDatabase db = Singleton<DocumentService>.Instance.GetDocument<ArchetypeDatabase>("ArchetypeDB");

			List<MissionArchetype> listAchievements = new List<MissionArchetype>();

			foreach (MissionArchetype m in db.Missions.Values)
			{
				if (m.IsAchievement) // Is an Achievement
				{
					listAchievements.Add(m);
				}
			}

			SortAchievementList(listAchievements);

			// The loop below reads child i of the scroll content for each achievement, so the grid
			// is resized to the list count first.
			Scene.ResizeGridItems(_view.Scroll.content.gameObject, listAchievements.Count);

			// The map is rebuilt on every setup. Reused claim buttons would otherwise make
			// Dictionary.Add throw on a duplicate key.
			_controls = new Dictionary<IControlInput, ItemAchievementView>();

			for (int i = 0; i < listAchievements.Count; i++)
			{
				ItemAchievementView item_slot = _view.Scroll.content.GetChild(i).GetComponent<ItemAchievementView>();

				if (item_slot != null)
				{
					item_slot.SetupView(listAchievements[i]);
					// SetupScreen runs again after every claim, so the handler is removed before
					// being re-added to avoid firing twice.
					item_slot.ClaimButton.OnInputClickEvent -= claimButton_OnInputClickEvent;
					item_slot.ClaimButton.OnInputClickEvent += claimButton_OnInputClickEvent;
					_controls.Add(item_slot.ClaimButton, item_slot);
				}
			}

			_view.Scroll.transform.GetComponentInChildren<ScrollAchievementsController>().GetScrollChilds();
		}

		private void SortAchievementList(List<MissionArchetype> listAchievements)
		{
			MissionManager mManager = Singleton<BoardBehaviour>.Instance.MissionManager;
			// Missions with a pending reward come first. Then unfinished ones come before
			// accomplished ones, and then ids ascend. For example, if a is pending and b is not,
			// false.CompareTo(true) gives -1 and a sorts first.
			listAchievements.Sort((MissionArchetype a, MissionArchetype b) =>
				{
					bool reta_claimed = mManager.PendingRewardMissions.Contains(Singleton<BoardBehaviour>.Instance.MissionManager.GetMissionInstanceByArchetype(a));
					bool retb_claimed = mManager.PendingRewardMissions.Contains(Singleton<BoardBehaviour>.Instance.MissionManager.GetMissionInstanceByArchetype(b));

					int retC = retb_claimed.CompareTo(reta_claimed);
					if (retC != 0)
						return retC;

					bool reta_complete = Singleton<BoardBehaviour>.Instance.ZooBoard.ZooStats.GetSpecificStat(eStat.MissionAccomplished, a.Id) > 0;
					bool retb_complete = Singleton<BoardBehaviour>.Instance.ZooBoard.ZooStats.GetSpecificStat(eStat.MissionAccomplished, b.Id) > 0;

					// An accomplished a gives true.CompareTo(false) = 1, which places it after an
					// unfinished b.
					retC = reta_complete.CompareTo(retb_complete);

					if (retC != 0)
						return retC;

					return a.Id.CompareTo(b.Id);
				}
			);
		}

		// CLAIM REWARD
		Dictionary<IControlInput, ItemAchievementView> _controls = new Dictionary<IControlInput, ItemAchievementView>();

		private void claimButton_OnInputClickEvent(IControlInput controlInput, PointerEventData eventData)
		{
			if(!_claimLocked)
			{
				_claimLocked = true;
				// The clicked button is looked up in _controls to find which achievement's mission
				// instance to complete.
				MissionInstance instance = Singleton<BoardBehaviour>.Instance.MissionManager.GetMissionInstanceByArchetype(_controls[controlInput].Achievement);
				MissionCompletedTask newTask = new MissionCompletedTask(instance, instance.Archetype as MissionArchetype, 0, false);
				newTask.OnTaskEnded += OnMissionCompletedTaskEndedCallback;
				Singleton<TaskManager>.Instance.AddTask(newTask);
				
				ScreenControllerServerLoading.Show();
			}
		}

		private void OnMissionCompletedTaskEndedCallback(TaskResult result)
		{
			_claimLocked = false;
			ScreenControllerServerLoading.Hide();
			MissionCompletedTaskResult mResult = result as MissionCompletedTaskResult;
			if(mResult.IsOK)
			{
			}

			// The list is rebuilt so the sort order and item states reflect the claim outcome.
			SetupScreen();
		}
	}
}
