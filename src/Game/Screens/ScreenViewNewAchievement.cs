/*
 * Shows one achievement and reports claim clicks. Setup fills the image from ResourceManager and
 * the text from a localized key built from the archetype id, and ShowAchievementCompleted only
 * calls Setup. The claim button's click is subscribed while the view is enabled and removed when
 * it is disabled, and each click is passed on to OnClaimButtonClickEvent listeners with no
 * arguments.
 */
namespace Game.Screens
{
    using System;
    using Framework.GUI;
    using Framework.GUI.Controller;
    using Framework.Localize;
    using Framework.Utils.Patterns;
    using Game.Docs.Shared.Archetypes.Missions;
    using UnityEngine.EventSystems;
    using UnityEngine.UI;

	public class ScreenViewNewAchievement : ScreenView
	{
		/// <summary>
		/// The achievement image
		/// </summary>
		[UnityEngine.SerializeField]
		private Image _achievementImage;

		/// <summary>
		/// The achievement text description
		/// </summary>
		[UnityEngine.SerializeField]
		private Text _achievementText;

		/// <summary>
		/// The claim button
		/// </summary>
		[UnityEngine.SerializeField]
		private ControlInput _claimButton;

        /// <summary>
        /// Occurs when on claim button click event.
        /// </summary>
		public event Action OnClaimButtonClickEvent;

		/// <summary>
		/// Setup this UI
		/// </summary>
		/// <param name="achievementArchetype">Achievement archetype.</param>
		public void Setup(MissionArchetype achievementArchetype)
		{
			_achievementImage.sprite = ResourceManager.GetSprite(achievementArchetype);
            // The key is an underscore plus the upper-cased id, so an id of "first_win" looks up
            // "_FIRST_WIN".
            _achievementText.text = Singleton<LocalizeManager>.Instance.GetText("_" + achievementArchetype.Id.ToUpper());
        }

		/// <summary>
		/// Shows the achievement completed.
		/// </summary>
		/// <param name="achievementArchetype">Achievement archetype.</param>
		public void ShowAchievementCompleted(MissionArchetype achievementArchetype)
		{
			Setup(achievementArchetype);
		}

        #region MonoBehaviour functions

        protected override void Awake()
        {
            base.Awake();
        }

        private void OnDestroy()
        {
            _achievementImage = null;
            _achievementText = null;
            _claimButton = null;
        }

        private void OnEnable()
        {
            // Paired with the removal in OnDisable, so repeated enable and disable cycles keep at
            // most one subscription.
            _claimButton.OnInputClickEvent += OnClaimButtonClickCallback;
        }

        private void OnDisable()
        {
            _claimButton.OnInputClickEvent -= OnClaimButtonClickCallback;
        }

        private void OnClaimButtonClickCallback(IControlInput controlInput, PointerEventData eventData)
        {
            // The event is null when nothing has subscribed, and invoking it then would throw.
            if (OnClaimButtonClickEvent != null)
            {
                OnClaimButtonClickEvent();
            }
        }

        #endregion
	}
}
