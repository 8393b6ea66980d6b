/*
 * Exposes an event screen's title, two body texts, timer, XP, coin and premium-coin texts, two
 * progress-bar images, close, join and decline controls, and two lists of star objects, labelled
 * off and on. All are read-only references, so the layout is fixed in the inspector.
 */
using Framework.GUI.Controller;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Screens
{
    public class ScreenViewEvent : Framework.GUI.ScreenView
    {
        [SerializeField]	private Text _eventTitle;
        [SerializeField]	private Text _eventText1;
        [SerializeField]	private Text _eventText2;
        /// <summary>
        /// Both progress bars are plain Image references; how full each appears depends on how
        /// reading code sets the image.
        /// </summary>
        [SerializeField]	private Image _progressBar;
        [SerializeField]	private Image _progressBarBonus;
        [SerializeField]	private Text _eventTimer;
        [SerializeField]	private Text _eventXp;
        [SerializeField]	private Text _eventCoins;
        [SerializeField]	private Text _eventPremiumCoins;
        [SerializeField]	private ControlInput _closeButton;
        [SerializeField]    private ControlInput _joinButton;
        [SerializeField]    private ControlInput _declineButton;
        /// <summary>
        /// The star lists use the full System.Collections.Generic name because that namespace is
        /// not imported here. Each list starts empty, so an unfilled list has Count 0 rather than
        /// being null.
        /// </summary>
        [SerializeField]    private System.Collections.Generic.List<GameObject> _starsOff = new System.Collections.Generic.List<GameObject>();
        [SerializeField]    private System.Collections.Generic.List<GameObject> _starsOn = new System.Collections.Generic.List<GameObject>();

        public Text EventTitle { get { return _eventTitle; } }
        public Text EventText1 { get { return _eventText1; } }
        public Text EventText2 { get { return _eventText2; } }
        public Image ProgressBar { get { return _progressBar; } }
        public Image ProgressBarBonus { get { return _progressBarBonus; } }
        public System.Collections.Generic.List<GameObject> StarsOff { get { return _starsOff; } }
        public System.Collections.Generic.List<GameObject> StarsOn { get { return _starsOn; } }
        public Text EventTimer { get { return _eventTimer; } }
        public Text EventXp { get { return _eventXp; } }
        public Text EventCoins { get { return _eventCoins; } }
        public Text EventPremiumCoins { get { return _eventPremiumCoins; } }
        public ControlInput CloseButton { get { return _closeButton; } }
        public ControlInput JoinButton { get { return _joinButton; } }
        public ControlInput DeclineButton { get { return _declineButton; } }
    }
}
