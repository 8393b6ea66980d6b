/*
 * Base component that keeps a map from animal archetype to its AnimalBehaviour and switches those
 * animals on and off, with the protected Hidden flag gating bulk showing and hiding. Nothing here
 * adds to the map. Derived classes reach it through the protected Animals property, along with the
 * serialized camera, parent transform and scroll view. Awake sizes the render texture to the
 * screen before first use.
 */
using UnityEngine;
using System.Collections.Generic;
using Game.Docs.Shared.Archetypes;
using UnityEngine.UI;

public abstract class AnimalRenderTextureController : MonoBehaviour
{
    [SerializeField] 
    private RenderTexture _renderTexture = null;
    [SerializeField] 
    private Camera _renderTextureCamera = null;
    [SerializeField] 
    private Transform _parentObjectToAttach = null;
    [SerializeField] 
    private ScrollRect _scrollToAttach = null;

    private Dictionary<AnimalArchetype, AnimalBehaviour> _animals = new Dictionary<AnimalArchetype, AnimalBehaviour>();

    protected bool _hidden = true;

    protected virtual void Awake()
    {
        // A RenderTexture's size can only be set before the texture is created, so resizing is
        // skipped once IsCreated reports true.
        if (_renderTexture != null && !_renderTexture.IsCreated())
        {
            _renderTexture.width = Screen.width;
            _renderTexture.height = Screen.height;
        }
    }

    public virtual void CheckShowAnimals(bool show)
    {
        if (_animals != null)
        {
            // Bulk changes apply only when the flag agrees. Showing needs Hidden false, and hiding
            // needs Hidden true; any other pair leaves the animals as they are.
            if (show && !_hidden)
            {
                foreach (AnimalBehaviour l_animal in _animals.Values)
                {
                    l_animal.gameObject.SetActive(show);
                    l_animal.gameObject.GetComponent<AnimIdle>().SetShop(true);
                }
            }
            else if (!show && _hidden)
            {
                foreach (AnimalBehaviour l_animal in _animals.Values)
                {
                    l_animal.gameObject.SetActive(show);
                }
            }
        }
    }

    /// <summary>
    /// Sets the flag and deactivates every animal, so a later CheckShowAnimals(true) does nothing
    /// until Hidden is cleared again.
    /// </summary>
    public virtual void HiddenAnimals()
    {
        _hidden = true;
        if (_animals != null)
        {
            foreach (AnimalBehaviour l_animal in _animals.Values)
            {
                l_animal.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Ignores the Hidden flag, and an archetype with no entry in the map is skipped silently.
    /// </summary>
    public void ShowAnimal(AnimalArchetype animalArchetype, bool show)
    {
        if (_animals.TryGetValue(animalArchetype, out var l_foundAnimal))
        {
            l_foundAnimal.gameObject.SetActive(show);
        }
    }

    public void SetAnimalColor(AnimalArchetype animalArchetype, Color color)
    {
        if (_animals.TryGetValue(animalArchetype, out var l_foundAnimal))
        {
            l_foundAnimal.SetColor(color);
        }
    }

    protected Dictionary<AnimalArchetype, AnimalBehaviour> Animals
    {
        get { return _animals; }
    }

    protected Transform ParentObjectToAttach
    {
        get { return _parentObjectToAttach; }
    }

    protected Camera RenderTextureCamera
    {
        get { return _renderTextureCamera; }
    }

    protected ScrollRect ScrollToAttach
    {
        get { return _scrollToAttach; }
    }

    protected bool Hidden
    {
        get { return _hidden; }
        set { _hidden = value; }
    }
}
