/*
 * Screen view whose slot parts are public lists filled in the inspector, plus an exit button
 * behind a read-only getter.
 */
using Framework.GUI;
using Framework.GUI.Controller;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Screens
{
    public class ScreenViewSelectBreedSlot : ScreenView
    {
        [SerializeField]
        private ControlInput _exitButton;

        /// <summary>
        /// The lists start empty, so an unassigned list reads as zero slots rather than null.
        /// Nothing here keeps their lengths equal, so index-based access across them depends on the
        /// inspector setup.
        /// </summary>
        public List<ProgressBehaviourView> SlotProgress = new List<ProgressBehaviourView>();
        public List<GameObject> SlotLocked = new List<GameObject>();
        public List<GameObject> SlotBreeding = new List<GameObject>();
        public List<GameObject> SlotAvailable = new List<GameObject>();
        public List<GameObject> Slots = new List<GameObject>();
        public List<ControlInput> SlotButtons = new List<ControlInput>();
        public List<Text> SlotButtonTexts = new List<Text>();
        public List<Text> SkipButtonTexts = new List<Text>();
        public List<Image> SkipButtonImages = new List<Image>();
        public List<ControlInput> SkipButtons = new List<ControlInput>();

        public ControlInput ExitButton { get { return _exitButton; } }
    }
}
