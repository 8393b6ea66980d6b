/*
 * Exposes the social screen's inspector references as read-only getters: exit and invite buttons,
 * loading indicator, visit count label, social scroll list and tab switcher. It adds no behaviour
 * beyond the ScreenView base.
 */
namespace Game.Screens
{
    using Framework.GUI;
    using Framework.GUI.Controller;
    using Game.Screens.Components;
    using UnityEngine;
    using UnityEngine.UI;

    public class ScreenViewSocial : ScreenView
    {
        [SerializeField]
        private ControlInput _exitButton;

        [SerializeField]
        private ControlInput _inviteButton;

        /// <summary>
        /// Only the GameObject is exposed, so showing or hiding the loading state is done by
        /// whoever activates it, not by this view.
        /// </summary>
        [SerializeField]
        private GameObject _loadingObject;

        [SerializeField]
        private Text _visitCountText;

        [SerializeField]
        private ScrollItemsSocialBehaviour _socialScroll;

        [SerializeField]
        private TabsFriendAndGeneralBehaviour _tabsFriendAndGeneral;

        public ControlInput ExitButton
        {
            get { return _exitButton; }
        }

        public ControlInput InviteButton
        {
            get { return _inviteButton; }
        }

        public GameObject LoadingObject
        {
            get { return _loadingObject; }
        }

        public Text VisitCountText
        {
            get { return _visitCountText; }
        }

        public ScrollItemsSocialBehaviour SocialScroll
        {
            get { return _socialScroll; }
        }

        public TabsFriendAndGeneralBehaviour TabsFriendAndGeneral
        {
            get { return _tabsFriendAndGeneral; }
        }
    }
}
