/*
 * Drives one inventory slot for an ArchetypeInstance, which may be an animal, a decoration or
 * another type. SetupView stores the instance and two caller callbacks. It fills the sprite, name,
 * colors and a level or count label by instance type, then routes the ControlInput's click and
 * drag-start events to those callbacks. Last, it clears selection and enables the slot.
 * CheckCompatibility later disables the slot when the animal document says the given animal can't
 * breed with this one. IsSelected and ShowSelected both use the selected image's active state as
 * the selection flag.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Game.Docs.Shared;
using Game.Docs.Shared.Archetypes;
using Framework.IO;
using Framework.IO.DocumentService;
using Framework.Localize;
using Framework.Utils.Patterns;
using Framework.GUI.Controller;

public class ItemArchetypeView : MonoBehaviour
{
    #region Variables

    [SerializeField]
    private Image _animalImage;

    [SerializeField]
    private GameObject _animalLevelGameObject;
    [SerializeField]
    private Text _animalLevelText;
    [SerializeField]
    private Text _animalNickText;
    [SerializeField]
    private Image _selectedImage;
    [SerializeField]
    private Image _backgroundImage;
    [SerializeField]
    private Image _levelBackgroundImage;
    [SerializeField]
    private Image _nickBackgroundImage;

    [SerializeField]
    private Sprite[] _rarityImages;
    [SerializeField]
    private Color[] _rarityColors;

    [SerializeField]
    private Color[] _nickColors;

    [SerializeField]
    private ControlInput _controlInput;

    [SerializeField]
    private Button _button;

    /// <summary>
    /// Set by SetupView and called by the private handlers; when null, the event is ignored.
    /// </summary>
    private OnInputClickDelegate _onAnimalButtonClickCallback;
    private OnBeginDragDelegate _onAnimalButtonBeginDragCallback;

    private ArchetypeInstance _archetypeInstance;

    #endregion

    #region Properties

    public ArchetypeInstance ArchetypeInstance
    {
        get { return _archetypeInstance; }
    }

    public AnimalInstance AnimalInstance
    {
        get
        {
            // Null for non-animal instances and when no instance is set.
            if (_archetypeInstance is AnimalInstance)
                return _archetypeInstance as AnimalInstance;
            else
                return null;
        }
    }

    public bool IsSelected
    {
        get
        {
            // There is no separate selection field, and a slot without the selected image always
            // reports false.
            if (_selectedImage != null)
            {
                return _selectedImage.gameObject.activeSelf;
            }

            return false;
        }
    }
    #endregion

    #region Public Methods

    public void SetupView(ArchetypeInstance archetypeInstance, OnInputClickDelegate onAnimalButtonClickCallback, OnBeginDragDelegate onAnimalButtonBeginDragCallback)
    {
        _archetypeInstance = archetypeInstance;
        _onAnimalButtonClickCallback = onAnimalButtonClickCallback;
        _onAnimalButtonBeginDragCallback = onAnimalButtonBeginDragCallback;

        // The callbacks are replaced before this return, so a null instance still swaps them, but
        // the visuals keep whatever the previous setup showed.
        if (archetypeInstance == null)
        {
            return;
        }

        if (_animalImage != null && archetypeInstance.Archetype != null)
        {
            _animalImage.sprite = ResourceManager.GetSprite(archetypeInstance.Archetype);
        }

        if (_animalNickText != null)
        {
            if(archetypeInstance is AnimalInstance)
            {
                AnimalInstance animalInstance = archetypeInstance as AnimalInstance;
                _animalNickText.text = animalInstance.Nick;

                bool isShiny = animalInstance.IsShiny();

                // Index 5 of the three sprite and color arrays belongs to shiny animals, so each
                // array needs at least six entries.
                if (isShiny)
                {
                    _backgroundImage.sprite = _rarityImages[5];
                    _levelBackgroundImage.color = _rarityColors[5];

                    _nickBackgroundImage.color = _nickColors[5];
                }
                else
                {
                    // The enum's integer value is the array index, so the arrays must be ordered
                    // like the rarity enum.
                    var rarity = (int)animalInstance.GetStatsRarity();

                    _backgroundImage.sprite = _rarityImages[rarity];
                    _levelBackgroundImage.color = _rarityColors[rarity];

                    _nickBackgroundImage.color = _nickColors[rarity];
                }
            }
            else
            {
                // A non-animal shows its localized name (for example, Id "bench" looks up
                // "_BENCH") and uses the index-0 styling.
                _animalNickText.text = Singleton<LocalizeManager>.Instance.GetText("_" + archetypeInstance.ArchetypeID.ToUpper());

                _backgroundImage.sprite = _rarityImages[0];
                _levelBackgroundImage.color = _rarityColors[0];

                _nickBackgroundImage.color = _nickColors[0];
            }
        }

        if (_animalLevelText != null)
        {
            if(archetypeInstance is AnimalInstance)
            {
                _animalLevelText.text = archetypeInstance.Level.ToString();
                _animalLevelGameObject.SetActive(true);
            }
            else if(archetypeInstance is DecorationInstance)
            {
                // A decoration shows how many of it the zoo inventory holds instead of a level;
                // the dictionary must have an entry for this ArchetypeID.
                _animalLevelText.text = Singleton<BoardBehaviour>.Instance.ZooBoard.ZooInventory.DecorationItems[archetypeInstance.ArchetypeID].Count.ToString();
                _animalLevelGameObject.SetActive(true);
            }
            else
            {
                _animalLevelGameObject.SetActive(false);
            }
        }

        if (_controlInput != null)
        {
            // Removing before adding keeps a single subscription when a reused slot is set up
            // again. Tag lets event handlers get back to this view.
            _controlInput.OnInputClickEvent -= this.OnItemBreedAnimalButtonClickCallback;
            _controlInput.OnInputClickEvent += this.OnItemBreedAnimalButtonClickCallback;
            _controlInput.OnBeginDragEvent -= this.OnItemBreedAnimalButtonBeginDragCallback;
            _controlInput.OnBeginDragEvent += this.OnItemBreedAnimalButtonBeginDragCallback;
            _controlInput.Tag = this;
        }

        ShowSelected(false);

        SetInteractable(true);
    }

    /// <summary>
    /// Needs both the given animal and this slot's instance to be set. The slot stays interactable
    /// only when the pair can breed.
    /// </summary>
    public void CheckCompatibility(AnimalInstance animalInstance)
    {
        AnimalDocument ad = Singleton<DocumentService>.Instance.GetDocument<AnimalDocument>("Animal");
        SetInteractable(ad.CanAnimalsBreed(animalInstance.ArchetypeID, this._archetypeInstance.ArchetypeID));
    }

    /// <summary>
    /// Both the Button and the ControlInput are switched, so a disabled slot neither looks
    /// clickable nor raises events.
    /// </summary>
    public void SetInteractable(bool interactable)
    {
        if (_button != null)
        {
            _button.interactable = interactable;
        }

        if (_controlInput != null)
        {
            _controlInput.Enabled = interactable;
        }
    }

    public void ShowSelected(bool show)
    {
        if (_selectedImage != null)
        {
            _selectedImage.gameObject.SetActive(show);
        }
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// Passes the click on, with the same arguments, to the callback given to SetupView.
    /// </summary>
    private void OnItemBreedAnimalButtonClickCallback(IControlInput controlInput, PointerEventData eventData)
    {
        if (_onAnimalButtonClickCallback != null)
        {
            _onAnimalButtonClickCallback(controlInput, eventData);
        }
    }

    private void OnItemBreedAnimalButtonBeginDragCallback(IControlInput controlInput, PointerEventData eventData)
    {
        if (_onAnimalButtonBeginDragCallback != null)
        {
            _onAnimalButtonBeginDragCallback(controlInput, eventData);
        }
    }

    #endregion
}
