/*
 * Exposes a popup's premium and compatibility panels, each with wait and skip buttons and a
 * skip-cost Text, plus a time Text, three hearts and a root panel.
 */
using UnityEngine;
using UnityEngine.UI;
using Framework.GUI.Controller;
using Framework;

namespace Game.Screens
{
    public class ScreenViewBreedingPopup : Framework.GUI.ScreenView
    {
        public GameObject PanelPremium;
        public GameObject PanelCompatibility;
        public ControlInput ButtonWaitPremium;
        public ControlInput ButtonWaitCompatibility;
        public ControlInput ButtonSkipPremium;
        public ControlInput ButtonSkipCompatibility;
        public Text ButtonSkipPremiumCostText;
        public Text ButtonSkipCompatibilityCostText;
        /// <summary>
        /// Inside this class, this field hides UnityEngine.Time, so code here that needs the engine
        /// clock must write UnityEngine.Time.
        /// </summary>
        public Text Time;
        public GameObject Heart1;
        public GameObject Heart2;
        public GameObject Heart3;
        public GameObject Panel;
    }
}
