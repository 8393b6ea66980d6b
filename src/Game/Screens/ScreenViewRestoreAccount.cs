/*
 * Screen view that shows two saved states side by side, a current one and a cloud one. Each side
 * has its own level text, biome text and group of four biome objects. The screen also has a shared
 * date text and buttons to pick either side. BiomaCurrent and BiomaCloud write a BiomaType by
 * choosing which of the four objects is active, and read it back from those same objects, so the
 * active objects are the only stored state. Setting one side leaves the other unchanged.
 */
using Framework.GUI;
using Framework.GUI.Controller;
using Game.Docs.Shared.Archetypes;
using Framework.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Screens
{
    public class ScreenViewRestoreAccount : ScreenView
    {
        [SerializeField]
        private ControlInput _exitButton;
        [SerializeField]
        private ControlInput _buttonSelectCurrent;
        [SerializeField]
        private ControlInput _buttonSelectCloud;

        [SerializeField]
        private Text _textDate;
        [SerializeField]
        private Text _textBiomaCurrent;
        [SerializeField]
        private Text _textBiomaCloud;        
        [SerializeField]
        private Text _textLevelCurrent;
        [SerializeField]
        private Text _textLevelCloud;
        
        /// <summary>
        /// One object per biome for the current side. A BiomaCurrent read reports only the first
        /// active object in its check order.
        /// </summary>
        [SerializeField]
        private GameObject _biomaJungleCurrent;
        [SerializeField]
        private GameObject _biomaPolarCurrent;
        [SerializeField]
        private GameObject _biomaDesertCurrent;
        [SerializeField]
        private GameObject _biomaSavannahCurrent;

        [SerializeField]
        private GameObject _biomaJungleCloud;
        [SerializeField]
        private GameObject _biomaPolarCloud;
        [SerializeField]
        private GameObject _biomaDesertCloud;
        [SerializeField]
        private GameObject _biomaSavannahCloud;
        

        public ControlInput ExitButton { get { return _exitButton; } }

        

        public ControlInput ButtonSelectCurrent { get { return _buttonSelectCurrent; } }

        public ControlInput ButtonSelectCloud { get { return _buttonSelectCloud; } }

        public Text TextDate { get { return _textDate; } }

        public Text TextBiomaCurrent {  get { return _textBiomaCurrent; } }
        
        public Text TextBiomaCloud { get { return _textBiomaCloud; } }        
        
        public Text TextLevelCurrent { get { return _textLevelCurrent; } }

        public Text TextLevelCloud { get { return _textLevelCloud; } }

        /// <summary>
        /// The getter checks Jungle, Polar, Desert, then Savannah, and returns the first one whose
        /// object is active, or None if none is active. If two were made active elsewhere, the
        /// earlier one in that order wins.
        /// </summary>
        public BiomaType BiomaCurrent 
        {
            get 
            {
                if (_biomaJungleCurrent.activeSelf)
                {
                    return BiomaType.Jungle;
                }
                if (_biomaPolarCurrent.activeSelf)
                {
                    return BiomaType.Polar;
                }
                if (_biomaDesertCurrent.activeSelf)
                {
                    return BiomaType.Desert;
                }
                if (_biomaSavannahCurrent.activeSelf)
                {
                    return BiomaType.Savannah;
                }
                return BiomaType.None;
            }            
            // Activates only the matching object and hides the other three. For example, writing
            // Polar leaves just the polar object active, and a later read returns Polar. Writing
            // None, or any value other than the four, hides all of them, and a read then returns
            // None.
            set 
            {
                _biomaJungleCurrent.SetActive(value == BiomaType.Jungle);
                _biomaPolarCurrent.SetActive(value == BiomaType.Polar);
                _biomaDesertCurrent.SetActive(value == BiomaType.Desert);
                _biomaSavannahCurrent.SetActive(value == BiomaType.Savannah);
            }
        }

        /// <summary>
        /// Uses the same check order and None fallback as BiomaCurrent, applied to the cloud-side
        /// objects.
        /// </summary>
        public BiomaType BiomaCloud 
        {
            get
            {
                if (_biomaJungleCloud.activeSelf)
                {
                    return BiomaType.Jungle;
                }
                if (_biomaPolarCloud.activeSelf)
                {
                    return BiomaType.Polar;
                }
                if (_biomaDesertCloud.activeSelf)
                {
                    return BiomaType.Desert;
                }
                if (_biomaSavannahCloud.activeSelf)
                {
                    return BiomaType.Savannah;
                }
                return BiomaType.None;
            }
            // Mirrors the current-side setter: only the matching cloud object is shown, or none of
            // them.
            set 
            {
                _biomaJungleCloud.SetActive(value == BiomaType.Jungle);
                _biomaPolarCloud.SetActive(value == BiomaType.Polar);
                _biomaDesertCloud.SetActive(value == BiomaType.Desert);
                _biomaSavannahCloud.SetActive(value == BiomaType.Savannah);
            }
        }
    }
}
