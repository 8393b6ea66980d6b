/*
 * Exposes two parallel purchase slots, numbered 1 and 2, each with a ControlInput, a Button, an
 * animal Image and two Texts, plus a close control, all as public fields Unity serializes.
 */
using UnityEngine;
using UnityEngine.UI;
using Framework.GUI.Controller;

namespace Game.Screens
{
    public class ScreenViewAdnPopup : Framework.GUI.ScreenView
    {
        public ControlInput ControlInputBuyAdn1;
        public ControlInput ControlInputBuyAdn2;
        public Button ButtonBuyAdn1;
        public Button ButtonBuyAdn2;
        public ControlInput Buttonclose;

        public Image Animal1;

        public Image Animal2;
        
        public Text Adn1;

        public Text Adn2;

        public Text CoinsAdn1;

        public Text CoinsAdn2;

    }
}
