/*
 * Exposes the headquarters screen's item views, close and reset buttons, clock text and two
 * sprites, and writes a TimeSpan into the clock text through UpdateClock.
 */
using UnityEngine;
using Framework.GUI;
using Framework.GUI.Controller;

using UnityEngine.UI;

namespace Game.Screens
{
    public class ScreenViewHeadquarters : ScreenView
    {
        [SerializeField] private HeadquartersItemView[] _items;
        [SerializeField] private ControlInput _closeButton;
        [SerializeField] private ControlInput _resetButton;
        [SerializeField] private Text _clockText;
        [SerializeField] private Sprite _fuelSprite;
        [SerializeField] private Sprite _dnaSprite;

        public HeadquartersItemView[] Items
        {
            get
            {
                return _items;
            }
        }

        public ControlInput CloseButton
        {
            get
            {
                return _closeButton;
            }
        }

        public ControlInput ResetButton
        {
            get
            {
                return _resetButton;
            }
        }

        /// <summary>
        /// Uses the Hours, Minutes and Seconds components, so days are dropped and nothing is
        /// padded: 1 day 2:03:04 shows "2 h 3 m 4 s". A negative span of 1 h 5 m shows "-1 h -5 m 0
        /// s".
        /// </summary>
        public void UpdateClock(System.TimeSpan t)
        {
            _clockText.text = t.Hours + " h " + t.Minutes + " m " + t.Seconds + " s";

        }

        public Text ClockText
        {
            get
            {
                return _clockText;
            }
        }

        public Sprite FuelSprite
        {
            get
            {
                return _fuelSprite;
            }
        }

        public Sprite DnaSprite
        {
            get
            {
                return _dnaSprite;
            }
        }



    }
}
