/*
 * Video rewards screen view. It exposes title and body texts, a progress bar image, close and
 * video buttons, reward item views with lock objects, and star objects in on and off lists. It
 * holds no logic; outside code reads everything through getters and drives it.
 */
namespace Game.Screens
{
    using System.Collections.Generic;
    using Framework.GUI;
    using Framework.GUI.Controller;
    using UnityEngine;
    using UnityEngine.UI;

    public class ScreenViewVideoRewards : ScreenView
    {
        #region Inspector

        [SerializeField]
        private Text _videoRewardsTitle;

        [SerializeField]
        private Text _videoRewardsText;

        [SerializeField]
        private Image _progressBar;

        [SerializeField]
        private ControlInput _closeButton;

        [SerializeField]
        private ControlInput _joinButton;

        [SerializeField]
        private RewardItemView[] _rewards;

        [SerializeField]
        private RewardItemView _nextReward;

        [SerializeField]
        private GameObject[] _lockObjects;

        /// <summary>
        /// Initialized to empty lists so they are non-null even when nothing is assigned. StarsOff
        /// and StarsOn return these same instances, so changes made through them alter the view's
        /// own lists.
        /// </summary>
        [SerializeField]
        private List<GameObject> _starsOff = new List<GameObject>();

        [SerializeField]
        private List<GameObject> _starsOn = new List<GameObject>();
        #endregion

        #region Getters

        public Text VideoRewardsTitle
        {
            get
            {
                return _videoRewardsTitle;
            }
        }

        public Text VideoRewardsText
        {
            get
            {
                return _videoRewardsText;
            }
        }

        public Image ProgressBar
        {
            get
            {
                return _progressBar;
            }
        }

        public List<GameObject> StarsOff
        {
            get
            {
                return _starsOff;
            }
        }

        public List<GameObject> StarsOn
        {
            get
            {
                return _starsOn;
            }
        }

        public ControlInput CloseButton
        {
            get
            {
                return _closeButton;
            }
        }

        /// <summary>
        /// Exposes the field serialized as _joinButton under the name VideoButton.
        /// </summary>
        public ControlInput VideoButton
        {
            get
            {
                return _joinButton;
            }
        }

        /// <summary>
        /// Returns the serialized array itself. Rewards, NextReward and LockObjects are separate
        /// fields, and nothing here keeps their lengths or contents in step.
        /// </summary>
        public RewardItemView[] Rewards
        {
            get
            {
                return _rewards;
            }
        }

        public RewardItemView NextReward
        {
            get
            {
                return _nextReward;
            }
        }

        public GameObject[] LockObjects
        {
            get
            {
                return _lockObjects;
            }
        }
        #endregion
    }
}
