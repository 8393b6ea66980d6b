/*
 * Screen view for choosing among four biomes. Each biome has a select button, a buy button, a
 * confirmation object and a frame object. The screen also has exit, close and confirm buttons, a
 * confirmation panel and an array of price texts. Every member is an inspector reference returned
 * through a read-only getter, so a controller decides which objects to show and what the texts
 * say.
 */
using Framework.GUI;
using Framework.GUI.Controller;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Screens
{
    public class ScreenViewSelectBioma : ScreenView
    {
        [SerializeField]
        private ControlInput _buttonExit;

        [SerializeField]
        private ControlInput _buttonDesert;
        /// <summary>
        /// Buttons use the spelling Sabana while the confirmation and frame objects use Savannah,
        /// so a search for one spelling misses the other.
        /// </summary>
        [SerializeField]
        private ControlInput _buttonSabana;
        [SerializeField]
        private ControlInput _buttonPolar;
        [SerializeField]
        private ControlInput _buttonJungle;
        /// <summary>
        /// Price labels are held as one array in whatever order the inspector gives. Nothing here
        /// maps an index to a biome, so the controller that fills them must follow that order.
        /// </summary>
        [SerializeField]
        private Text[] _biomaPriceTexts;

        [SerializeField]
        private ControlInput _buttonDesertBuy;
        [SerializeField]
        private ControlInput _buttonSabanaBuy;
        [SerializeField]
        private ControlInput _buttonPolarBuy;
        [SerializeField]
        private ControlInput _buttonJungleBuy;

        /// <summary>
        /// Shared confirmation panel. This view never shows or hides it, or the four per-biome
        /// confirmation objects below; that is left to the controller.
        /// </summary>
        [SerializeField]
        private GameObject _confirmationPanel;
        [SerializeField]
        private GameObject _confirmationDesert;
        [SerializeField]
        private GameObject _confirmationSavannah;
        [SerializeField]
        private GameObject _confirmationPolar;
        [SerializeField]
        private GameObject _confirmationJungle;

        [SerializeField]
        private GameObject _frameBiomaDesert;
        [SerializeField]
        private GameObject _frameBiomaSavannah;
        [SerializeField]
        private GameObject _frameBiomaPolar;
        [SerializeField]
        private GameObject _frameBiomaJungle;

        /// <summary>
        /// Close and confirmation buttons kept apart from the per-biome buttons. This view attaches
        /// no handlers to them.
        /// </summary>
        [SerializeField]
        private ControlInput _buttonClose;
        [SerializeField]
        private ControlInput _buttonConfirmation;

        public ControlInput ButtonExit { get { return _buttonExit; } }

        public ControlInput ButtonDesert { get { return _buttonDesert; } }

        public ControlInput ButtonSabana { get { return _buttonSabana; } }

        public ControlInput ButtonPolar { get { return _buttonPolar; } }

        public ControlInput ButtonJungle { get { return _buttonJungle; } }

        public ControlInput ButtonDesertBuy { get { return _buttonDesertBuy; } }

        public ControlInput ButtonSabanaBuy { get { return _buttonSabanaBuy; } }

        public ControlInput ButtonPolarBuy { get { return _buttonPolarBuy; } }

        public ControlInput ButtonJungleBuy { get { return _buttonJungleBuy; } }

        public GameObject ConfirmationPanel { get { return _confirmationPanel; } }

        public GameObject ConfirmationDesert { get { return _confirmationDesert; } }

        public GameObject ConfirmationSavannah { get { return _confirmationSavannah; } }

        public GameObject ConfirmationJungle { get { return _confirmationJungle; } }

        public GameObject ConfirmationPolar { get { return _confirmationPolar; } }

        public ControlInput ButtonClose { get { return _buttonClose; } }

        public ControlInput ButtonConfirmation { get { return _buttonConfirmation; } }

        public Text[] BiomaPriceTexts { get { return _biomaPriceTexts; } }

        public GameObject FrameBiomaJungle { get { return _frameBiomaJungle; } }
        public GameObject FrameBiomaPolar { get { return _frameBiomaPolar; } }
        public GameObject FrameBiomaSavannah { get { return _frameBiomaSavannah; } }
        public GameObject FrameBiomaDesert { get { return _frameBiomaDesert; } }
    }
}
