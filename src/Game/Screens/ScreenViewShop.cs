/*
 * Holds the shop screen's inspector references and exposes them through getters to whatever drives
 * the screen. Only AnimalList has a setter. Awake runs the base ScreenView setup first and then
 * hands the animal list object to the scroll behaviour, which is the only wiring this view does
 * itself.
 */
namespace Game.Screens
{
    using Framework.GUI;
    using Framework.GUI.Controller;
    using Game.Screens.Components;
    using UnityEngine;
    using UnityEngine.UI;

    public class ScreenViewShop : ScreenView
    {
        #region Inspector

        [SerializeField]
        private ControlInput _closeButton;

        [SerializeField]
        private GameObject _animalList;

        /// <summary>
        /// One toggle per shop category. The view exposes them but never reads or changes their
        /// state.
        /// </summary>
        [SerializeField]
        private Toggle _animalsToggle;

        [SerializeField]
        private Toggle _buildingsToggle;

        [SerializeField]
        private Toggle _decorationsToggle;

        [SerializeField]
        private Toggle _specialToggle;

        [SerializeField]
        private ScrollItemsShopBehaviour _scrollShopItems;

        [SerializeField]
        private RawImage _animalsRawImage;

        [SerializeField]
        private RawImage _backgroundRawImage;

        /// <summary>
        /// The default of 6 applies only when no value is serialized; a value saved in the scene or
        /// prefab replaces it.
        /// </summary>
        [SerializeField]
        private float _bigVolume = 6f;

        /// <summary>
        /// Both scale fields default to (1,1,1), so the big and normal scales are identical until
        /// they are set in the inspector.
        /// </summary>
        [SerializeField]
        private Vector3 _BigAnimalsScale = Vector3.one;

        [SerializeField]
        private Vector3 _NormalAnimalsScale = new Vector3(1f, 1f, 1f);

        [SerializeField]
        private Canvas _canvas;

        #endregion
        #region Getters

        public ControlInput CloseButton
        {
            get
            {
                return _closeButton;
            }
        }

        public Toggle AnimalsToggle
        {
            get
            {
                return _animalsToggle;
            }
        }

        public Toggle BuildingsToggle
        {
            get
            {
                return _buildingsToggle;
            }
        }

        public Toggle DecorationsToggle
        {
            get
            {
                return _decorationsToggle;
            }
        }

        public Toggle SpecialToggle
        {
            get
            {
                return _specialToggle;
            }
        }

        public ScrollItemsShopBehaviour ScrollItemsShopBehaviour
        {
            get
            {
                return _scrollShopItems;
            }
        }

        public RawImage AnimalsRawImage
        {
            get
            {
                return _animalsRawImage;
            }
        }

        public RawImage BackgroundRawImage
        {
            get
            {
                return _backgroundRawImage;
            }
        }

        public Canvas Canvas
        {
            get
            {
                return _canvas;
            }
        }

        public float BigVolume
        {
            get
            {
                return _bigVolume;
            }
        }

        public Vector3 BigAnimalScale
        {
            get
            {
                return _BigAnimalsScale;
            }
        }

        public Vector3 NormalAnimalScale
        {
            get
            {
                return _NormalAnimalsScale;
            }
        }

        /// <summary>
        /// Assigning this after Awake changes only this field; the scroll behaviour keeps the
        /// object it was given in Awake.
        /// </summary>
        public GameObject AnimalList
        {
            get
            {
                return _animalList;
            }

            set
            {
                _animalList = value;
            }
        }

        #endregion

        protected override void Awake()
        {
            base.Awake();
            // Copies the reference once, so _animalList must be assigned before Awake, for example
            // in the inspector, or the scroll behaviour receives an unassigned reference.
            _scrollShopItems.AnimalList = _animalList;
        }
    }
}
