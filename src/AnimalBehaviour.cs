/*
 * Keeps up to four animal models in slot children named "0" to "3" and picks an adult or child
 * model for each slot. The choice compares the animal's level with a database threshold, and an
 * existing model is replaced when it is the wrong stage. After placement, the model's skin is set
 * from its rarity. A welcome particle effect can also be spawned, and it plays where the camera
 * finishes centering. Awake must run before AddAnimal, because it captures each slot's local
 * position and rotation. The welcome effect field is static, so every instance shares it.
 */
using Framework.Containers;
using Framework.IO.DocumentService;
using Framework.Utils.Patterns;
using Game.Docs.Shared;
using Game.Docs.Shared.Archetypes;
using Game.Screens;
using UnityEngine;

public class AnimalBehaviour : MonoBehaviour 
{

	[SerializeField] private GameObject _adultPrefab = null;
	[SerializeField] private GameObject _childPrefab = null;

	/// <summary>
	/// One entry per slot, indexed like the slot children; null while the slot is empty.
	/// </summary>
	private GameObject[] _animals = new GameObject[4];
	/// <summary>
	/// Filled in Awake with slot 0 to 3 local positions; used as the fallback output position and
	/// handed to AnimIdle when a child grows into an adult.
	/// </summary>
	private Vector3[] _positionToInstace = new Vector3[4];
	private Vector3[] _rotationToInstance = new Vector3[4];

	private AnimalArchetype _animalArquetype;

    /// <summary>
    /// Static, so a welcome in any instance releases the effect another instance spawned.
    /// </summary>
    private static ParticleSystem _FxAnimalReceived;

	//--------------------------------
	// Monobehaviours
	//--------------------------------
	void Awake()
	{
        // Null targets every renderer under this object, inactive ones included.
        UpdateSortingOrders(null);
		// Reads children 0 to 3 by index, so the object needs at least four children in slot
		// order.
		for( int i = 0; i < 4; i++ )
		{
			_positionToInstace[i] = transform.GetChild(i).transform.localPosition;
			_rotationToInstance[i] = transform.GetChild(i).transform.localEulerAngles;
		}
	}
	
	public AnimalArchetype AnimalArq 
	{
		get{ return _animalArquetype; } 
	}

    /// <summary>
    /// Convenience overload that discards the output position.
    /// </summary>
    public void AddAnimal( AnimalInstance animalInstance, AnimalArchetype animalArchetype, int indexPosition, bool forceAdult, bool showWelcome = false )
    {
        Vector3 bubblePosition;
        AddAnimal(animalInstance, animalArchetype, indexPosition, forceAdult, showWelcome, out bubblePosition);
    }
    /// <summary>
    /// The output position starts at zero and stays zero for an out-of-range index. It then becomes
    /// the slot's local position, and finally the placed model's world position.
    /// </summary>
    public void AddAnimal( AnimalInstance animalInstance, AnimalArchetype animalArchetype, int indexPosition, bool forceAdult, bool showWelcome, out Vector3 worldPos )
	{
        worldPos = Vector3.zero;
		
		if(indexPosition < 0 || indexPosition >= _animals.Length)
			return;

		_animalArquetype = animalArchetype;

		var doc = Singleton<DocumentService>.Instance.GetDocument<ZooDatabase >( "ZooDB" );
		// Example: if AdultAnimalLevel is 5, level 4 gives a child and level 5 an adult; a null
		// instance counts as level 1.
		int zooAdultAnimalLevel = (int)doc.GlobalParams[ "AdultAnimalLevel" ];
		int animalLevel = animalInstance != null ? animalInstance.Level : 1;
		bool isAdult = forceAdult ? true : animalLevel >= zooAdultAnimalLevel;

        // Looks the slot up by name, so the slot children must be named with their index.
        Transform parent = transform.FindChild(indexPosition.ToString());
        worldPos = _positionToInstace[indexPosition];

        if (parent.childCount < 1)
        {
            GameObject newAnimal = InstantiateAnimal( isAdult, parent );
            _animals[indexPosition] = newAnimal;
            UpdateSortingOrders(newAnimal);
        }
        else
        {
            GameObject animal = parent.GetChild(0).gameObject;
            // Stage is read from the name, since an instantiated copy's name starts with its
            // prefab's name.
            if( animal.name.Contains( _adultPrefab.name ) )
            {
                if( !isAdult )
                {    
                    // Detaching first matters because Destroy is deferred to the end of the frame;
                    // otherwise the old model would still be child 0 of the slot until then.
                    animal.transform.SetParent(null, false);
                    Destroy(animal);
                    animal = InstantiateAnimal( isAdult, parent );
                }
            }
            else 
            {
                if( isAdult )
                {    
                    animal.transform.SetParent(null, false);
                    Destroy(animal);
                    animal = InstantiateAnimal( isAdult, parent );
                    // Only the child-to-adult change passes the slot's local position and rotation
                    // on to AnimIdle.
                    animal.GetComponent<AnimIdle>().FeedAnimalState(true, _positionToInstace[indexPosition], _rotationToInstance[indexPosition]);
                }
            }
            _animals[indexPosition] = animal;
        }

        // Runs after any replacement so the skin lands on the model now in the slot.
        CheckAnimalRarity(animalInstance, indexPosition);

        if (_animals[indexPosition] != null )
        {
            worldPos = _animals[indexPosition].transform.position;

            if (showWelcome)
            {
                // Releasing the previous effect before creating a new one keeps one welcome effect
                // alive at a time across all instances.
                if (_FxAnimalReceived != null)
                {
                    Singleton<GameObjectManager>.Instance.Release(_FxAnimalReceived.gameObject);
                    _FxAnimalReceived = null;
                }

                if (_FxAnimalReceived == null)
                {
                    GameObject fxAnimalReceived = Singleton<GameObjectManager>.Instance.Instantiate(ScreenControllerMap.Controller.gameObject, "main", "Assets/Game/Prefabs/Main/Fx/Vfx_AnimalInstance.prefab", true);
                    _FxAnimalReceived = fxAnimalReceived.GetComponent<ParticleSystem>();
                }

                Singleton<BoardBehaviour>.Instance.CameraBehaviour.CenterOverTime(worldPos, Vector3.zero);
                // The effect is positioned and played only when the camera reports the end of
                // centering.
                Singleton<BoardBehaviour>.Instance.CameraBehaviour.OnCenterOverTimeEnd += CameraBehaviour_OnCenterOverTimeEnd;
            }
        }
	}

    /// <summary>
    /// Expects an index from 0 to 3; only the model is destroyed, and the slot child stays.
    /// </summary>
    public void RemoveAnimal(int indexPosition)
    {
        Transform parent = transform.FindChild(indexPosition.ToString());

        if (_animals[indexPosition] != null && parent.childCount >= 1)
        {
            _animals[indexPosition].transform.SetParent(null, false);
            Destroy(_animals[indexPosition]);
            _animals[indexPosition] = null;
        }
    }

	public GameObject GetAnimal( int i )
	{
		if(i < 0 || i >= _animals.Length)
			return null;
		else   	
			return _animals[i];
	}

	public int GetAnimalSlotCount()
	{
		return _animals.Length;
	}

	/// <summary>
	/// A null instance gets the Common, non-shiny skin. Otherwise rarity comes from the instance
	/// using the database fusion parameters. Nothing happens if the slot is empty or has no
	/// AnimIdle below it.
	/// </summary>
	public void CheckAnimalRarity(AnimalInstance animalInstance, int indexPosition)
	{
		if(_animals[indexPosition] != null)
		{
			AnimIdle animal = _animals[indexPosition].GetComponentInChildren<AnimIdle>();
			
			if(animal != null)
            {
                if (animalInstance != null)
                {
					var doc = Singleton<DocumentService>.Instance.GetDocument<ZooDatabase >( "ZooDB" );
					int fusionMinLevel = (int)doc.GlobalParams[ "FusionMinLevel" ];
					int levelsBetweenSteps = (int)doc.GlobalParams[ "FusionLevelsBetweenSteps" ];
                    animal.SetAnimalSkin(animalInstance.GetRarity(fusionMinLevel, levelsBetweenSteps), animalInstance.IsShiny());
                }
                else 
                {
                    animal.SetAnimalSkin(AnimalInstance.Rarity.Common, false);
                }
            }
		}
	}

    /// <summary>
    /// Rotates the whole object to 150 degrees around Y and shows only slot 0, centered on this
    /// object.
    /// </summary>
    public void SetForScreen()
    {
		transform.localEulerAngles = new Vector3(0,150,0);

		// Every child except index 0 is hidden; child 0 is re-enabled and reset to the local
		// origin.
		for( int i = transform.childCount - 1; i >= 0; i-- )
		{
			Transform t = transform.GetChild(i);

			if( i != 0 )
			{
				t.gameObject.SetActive(false);
			}
			else		
			{
                t.gameObject.SetActive(true);
                t.localPosition = Vector3.zero;
                t.localEulerAngles = Vector3.zero;
			}
		}
    }

    /// <summary>
    /// Resets this object's own transform, shows only slot 0 at the origin with unit scale, and
    /// turns shop mode off.
    /// </summary>
    public void SetForBreedingCenterScreen()
    {
        transform.localPosition = Vector3.zero;
        transform.localEulerAngles = Vector3.zero;
        transform.localScale = Vector3.one;

        for (int i = transform.childCount - 1; i >= 0; i--)
        {
            Transform t = transform.GetChild(i);

            if (i != 0)
            {
                t.gameObject.SetActive(false);
            }
            else
            {
                t.gameObject.SetActive(true);
                t.localPosition = Vector3.zero;
                t.localEulerAngles = Vector3.zero;
                t.transform.localScale = Vector3.one;
            }
        }


        // Without the include-inactive flag, components under the slots just hidden are skipped.
        AnimIdle[] animIdles = this.GetComponentsInChildren<AnimIdle>();
        for (int idx = 0; idx < animIdles.Length; idx++ )
        {
            animIdles[idx].SetShop(false);
        }
    }
    
    /// <summary>
    /// Same steps as the breeding center layout.
    /// </summary>
    public void SetForNewAnimalScreen() 
    {
        transform.localPosition = Vector3.zero;
        transform.localEulerAngles = Vector3.zero;
        transform.localScale = Vector3.one;
        
        for (int i = transform.childCount - 1; i >= 0; i--)
        {
            Transform t = transform.GetChild(i);
        
            if (i != 0)
            {
                t.gameObject.SetActive(false);
            }
            else
            {
                t.gameObject.SetActive(true);
                t.localPosition = Vector3.zero;
                t.localEulerAngles = Vector3.zero;
                t.transform.localScale = Vector3.one;
            }
        }

        AnimIdle[] animIdles = this.GetComponentsInChildren<AnimIdle>();
        for (int idx = 0; idx < animIdles.Length; idx++ )
        {
            animIdles[idx].SetShop(false);
        }
    }

	/// <summary>
	/// Only the color's grayscale value is used. Reading material gives each renderer its own
	/// material copy, so the tint does not change shared assets.
	/// </summary>
	public void SetColor( Color color )
	{
		float grayscale = color.grayscale;

		var skinnedMeshRenderers = GetComponentsInChildren<SkinnedMeshRenderer>();

		foreach( var rend in skinnedMeshRenderers )
		{
			rend.material.SetFloat( "_Tint", grayscale );
		}
	}


    /// <summary>
    /// Reactivates the slot in case a screen layout hid it, then places the model at the slot
    /// origin with unit scale.
    /// </summary>
    private GameObject InstantiateAnimal(bool isAdult, Transform parent)
    {
        parent.gameObject.SetActive( true );
        // With no child prefab assigned, the adult prefab is used for both stages.
        GameObject animal = UnityEngine.Object.Instantiate( _childPrefab != null ? (isAdult ? _adultPrefab : _childPrefab) : _adultPrefab );
        animal.transform.SetParent( parent, false );
        animal.transform.localPosition = Vector3.zero;
        animal.transform.localEulerAngles = Vector3.zero;
        animal.transform.localScale = Vector3.one;
        return animal;
    }

    /// <summary>
    /// Puts every renderer in the given model, or in this whole object when null, on the animal
    /// sorting layer order.
    /// </summary>
    private void UpdateSortingOrders(GameObject animal)
    {
        var animalGameObject = animal != null ? animal : this.gameObject;
        Renderer[] renderers = animalGameObject.GetComponentsInChildren<Renderer>(true);
        foreach (var rend in renderers)
        {
            rend.sortingOrder = SortingOrders.Animals;
        }
    }

	void CameraBehaviour_OnCenterOverTimeEnd(Vector3 target)
    {
        // Unsubscribing first makes each subscription fire once. The effect then plays at the
        // target position the camera passes in.
        Singleton<BoardBehaviour>.Instance.CameraBehaviour.OnCenterOverTimeEnd -= CameraBehaviour_OnCenterOverTimeEnd;

        if (_FxAnimalReceived != null)
        {
            _FxAnimalReceived.transform.position = target;
            _FxAnimalReceived.Play();
        }
    }
}
