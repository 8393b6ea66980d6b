/*
 * Zoo reward screen view. It exposes claim, place, share and two retry buttons, the reward and
 * share texts, the share sprite image, a retry value text, a user guid text and a roulette
 * behaviour. Every member is a read-only getter over an inspector field; the class does no work
 * beyond what ScreenView provides.
 */
namespace Game.Screens
{
    using Framework.Localize;
    using Framework.Utils;
    using Framework.Utils.Patterns;
    using Framework.GUI;
    using Framework.GUI.Controller;
    using UnityEngine;
    using UnityEngine.UI;
    using Framework;

    public class ScreenViewZooReward : ScreenView
    {
        #region Inspector
        [SerializeField]
        private ControlInput _claimButton;

        [SerializeField]
        private ControlInput _placeButton;
        [SerializeField]
        private ControlInput _shareButton;
        /// <summary>
        /// Premium and freemium retry are two separate buttons, exposed as RetryPremiumButton and
        /// RetryFreemiumButton; this class does not decide which one is shown.
        /// </summary>
        [SerializeField]
        private ControlInput _retryPremium;
        [SerializeField]
        private ControlInput _retryFreemium;

        /// <summary>
        /// Despite its name this is an Image component, so callers change the sprite through the
        /// Image rather than receiving a Sprite.
        /// </summary>
        [SerializeField]
        private Image _shareRewardSprite;
        [SerializeField]
        private Text _rewardText;
        [SerializeField]
        private Text _shareRewardValueText;
        [SerializeField]
        private Text _shareText;
        [SerializeField]
        private Text _retryValueText;


        /// <summary>
        /// Holds a Text label only; this view never reads or stores the guid value itself.
        /// </summary>
        [SerializeField]
        private Text _userGuidText;

        /// <summary>
        /// The roulette is its own behaviour; this view only passes the reference out through
        /// Roulette.
        /// </summary>
        [SerializeField]
        private RouletteBehaviour _Roulette;
        #endregion

        #region Getters

        public ControlInput ClaimButton
        {
            get
            {
                return _claimButton;
            }
        }

        public ControlInput PlaceButton
        {
            get
            {
                return _placeButton;
            }
        }

        public ControlInput RetryPremiumButton
        {
            get
            {
                return _retryPremium;
            }
        }

        public ControlInput RetryFreemiumButton
        {
            get
            {
                return _retryFreemium;
            }
        }

        public Image ShareRewardSprite
        {
            get
            {
                return _shareRewardSprite;
            }
        }

        public Text ShareText
        {
            get
            {
                return _shareText;
            }
        }

        public Text RetryValueText
        {
            get
            {
                return _retryValueText;
            }
        }

        public Text UserGuidText
        {
            get
            {
                return _userGuidText;
            }
        }

        public ControlInput ShareButton
        {
            get
            {
                return _shareButton;
            }
        }

        public Text ShareRewardValueText
        {
            get
            {
                return _shareRewardValueText;
            }
        }

        public Text RewardText
        {
            get
            {
                return _rewardText;
            }
        }

        public RouletteBehaviour Roulette
        {
            get
            {
                return _Roulette;
            }
        }

        #endregion
    }
}
