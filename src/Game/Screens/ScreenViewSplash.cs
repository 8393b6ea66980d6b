/*
 * Splash screen view. Awake writes a build version label, ShowTip picks a random localized loading
 * tip, and ShowDownloading replaces the tip with a downloading message. The remaining members
 * expose progress images and objects to code that reports download and update progress.
 */
namespace Game.Screens
{
    using Framework.GUI;
    using Framework.GUI.Controller;
    using Framework.Localize;
    using Framework.Utils;
    using Framework.Utils.Patterns;
    using UnityEngine;
    using UnityEngine.UI;

    public class ScreenViewSplash : ScreenView
    {
        #region Inspector

        [SerializeField]
        private Text _version;

        [SerializeField]
        private ControlInput _splashButton;

        [SerializeField]
        private GameObject _progressDownloadObject;

        [SerializeField]
        private GameObject _globalDownload;

        // Download Progress Bar
        [SerializeField]
        private Image _progressDownloadImage;

        [SerializeField]
        private Image _progressUpdatesImage;

        // Download Texts
        [SerializeField]
        private Text _tipText;

        #endregion

        #region Getters

        public ControlInput SplashButton
        {
            get
            {
                return _splashButton;
            }
        }

        public Image ProgressDownloadImage
        {
            get { return _progressDownloadImage; }
        }

        public Image ProgressUpdatesImage
        {
            get { return _progressUpdatesImage; }
        }

        public GameObject ProgressDownloadObject
        {
            get { return _progressDownloadObject; }
        }

        public GameObject GlobalDownload
        {
            get { return _globalDownload; }
            set { _globalDownload = value; }
        }
        #endregion

        public void ShowTip()
        {
            if (_tipText != null)
            {
                // Integer Range excludes its upper bound, so nTip is 1 to 15 and the key runs from
                // _LOADING_TEXT_1 to _LOADING_TEXT_15.
                int nTip = UnityEngine.Random.Range(1, 16);
                string SKU = "_LOADING_TEXT_" + nTip;

                // Tips 14 and 15 are format strings; each gets a second localized text inserted as
                // argument {0}. All other tips are used verbatim.
                if (nTip == 14)
                {
                    _tipText.text = string.Format(Singleton<LocalizeManager>.Instance.GetText(SKU), Singleton<LocalizeManager>.Instance.GetText("_VAKYPANDY"));
                }
                else if (nTip == 15)
                {
                    _tipText.text = string.Format(Singleton<LocalizeManager>.Instance.GetText(SKU), Singleton<LocalizeManager>.Instance.GetText("_TROTUMAN"));
                }
                else
                {
                    _tipText.text = Singleton<LocalizeManager>.Instance.GetText(SKU);
                }
            }
        }

        public void ShowDownloading()
        {
            // Requires _tipText to be assigned in the inspector.
            _tipText.text = Singleton<LocalizeManager>.Instance.GetText("_DOWNLOADING_SPLASH");
        }

        protected override void Awake()
        {
            base.Awake();
            // The label is left untouched when no ApplicationVersion instance exists.
            if (Singleton<ApplicationVersion>.Instance != null)
            {
                // For example, version 1.2, data version 3, server version 4 and mode Publishing
                // give "Version 1.2(3.4P)". Only the first character of the mode's name is shown,
                // and there is no space before the bracket.
                _version.text = string.Concat("Version ", CurrentVersion.version, '(', Singleton<ApplicationVersion>.Instance.GetEnvironment().DataVersion, '.', Singleton<ApplicationVersion>.Instance.GetEnvironment().ServerVersion, Singleton<ApplicationVersion>.Instance.DevMode.ToString()[0], ')');
            }
        }
    }
}
