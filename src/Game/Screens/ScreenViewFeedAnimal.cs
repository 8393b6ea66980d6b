/*
 * Holds the Inspector-tuned references and numbers for the animal feeding screen, and exposes each
 * through a getter-only property. These include the exit and per-animal feed controls, a food
 * truck with its road and animator, camera placement and timing values, food chunk objects, and
 * particle and animator effects. The class moves and animates nothing itself, so these values take
 * effect only in the code that reads them.
 */
using Framework.GUI.Controller;
using UnityEngine;
using Framework.GUI;
namespace Game.Screens
{
public class ScreenViewFeedAnimal : ScreenView 
{		
	[SerializeField]	
	ControlInput _exitButton; 
	
	/// <summary>
	/// The length of four applies only to a newly added component. The array saved in the scene
	/// replaces it, so the real button count comes from the Inspector, and the panel array below
	/// works the same way.
	/// </summary>
	[SerializeField]
	ControlInput[] _feedAnimalsButton = new ControlInput[4];

	[SerializeField]
	AnimalFeedPanelView[] _feedAnimalsPanel = new AnimalFeedPanelView[4];

	[SerializeField]
	private GameObject _foodTruck = null;

	[SerializeField]
	private GameObject _foodRoad = null;

	[SerializeField]
	private Animator _foodTruckAnim = null;

	/// <summary>
	/// The code defaults are the origin and Vector3.forward, which is (0,0,1). Saved Inspector
	/// values override both.
	/// </summary>
	[SerializeField]
	private Vector3 _foodTruckCameraPosition = Vector3.zero;

	[SerializeField]
	private Vector3 _foodTruckLocalLookAt = Vector3.forward;

	[SerializeField]
	private float _foodTruckScale = 1.0f;

	/// <summary>
	/// Both distances default to 0, and the zoom wait and translation duration default to 0.5 and
	/// 0.3. The values serialized in the scene decide what readers actually get.
	/// </summary>
	[SerializeField]
	private float _foodTruckDistanceEnter = 0.0f;

	[SerializeField]
	private float _foodTruckDistanceExit = 0.0f;

	[SerializeField]
	private float _foodTruckZoomWait = 0.5f;

	[SerializeField]
	private float _foodTruckTranslationDuration = 0.3f;

	[SerializeField]
	private float _foodChunkZ = 2.0f;

	[SerializeField]
	private float _foodChunkScale = 1.0f;

	/// <summary>
	/// This array has no initializer, so its length and contents come entirely from the Inspector.
	/// </summary>
	[SerializeField]
	private GameObject[] _foodChunks;

	[SerializeField]
	private ParticleSystem _animalFeed;

	[SerializeField]
	private ParticleSystem _animalLevelUp;

	[SerializeField]
	private Animator _animalLevelUpText;

	[SerializeField]
	private Animator _foodChunkAnimator;

	public ControlInput ExitButton
	{
		get { return _exitButton; }
	}
	
	public ControlInput[] FeedAnimalsButton
	{
		get { return _feedAnimalsButton; }
	}

	public AnimalFeedPanelView[] FeedAnimalsPanel
	{
		get { return _feedAnimalsPanel; }
	}

	public GameObject FoodTruck
	{
		get { return _foodTruck; }
	}

	public GameObject FoodRoad
	{
		get { return _foodRoad; }
	}

	/// <summary>
	/// The getter is spelled FoofTruckAnimator and returns _foodTruckAnim, so callers must use that
	/// exact name.
	/// </summary>
	public Animator FoofTruckAnimator
	{
		get { return _foodTruckAnim; }
	}

	public Vector3 FoodTruckCameraPosition
	{
		get { return _foodTruckCameraPosition; }
	}

	public Vector3 FoodTruckLocalLookAt
	{
		get { return _foodTruckLocalLookAt; }
	}

	public float FoodTruckScale
	{
		get { return _foodTruckScale; }
	}

	public float FoodTruckDistanceEnter
	{
		get { return _foodTruckDistanceEnter; }
	}

	public float FoodTruckDistanceExit
	{
		get { return _foodTruckDistanceExit; }
	}

	public float FoodTruckZoomWait
	{
		get { return _foodTruckZoomWait; }
	}

	public float FoodTruckTranslationDuration
	{
		get { return _foodTruckTranslationDuration; }
	}

	public float FoodChunkZ
	{
		get { return _foodChunkZ; }
	}
			
	public float FoodChunkScale
	{
		get { return _foodChunkScale; }
	}

	public GameObject[] FoodChunks
	{
		get { return _foodChunks; }
	}

	public ParticleSystem AnimalFeedFx
	{
		get { return _animalFeed; }
	}

	public ParticleSystem AnimalLevelUpFx
	{
		get { return _animalLevelUp; }
	}

	public Animator AnimalLevelUpTextAnimator
	{
		get { return _animalLevelUpText; }
	}

	public Animator FoodChunkAnimator
	{
		get { return _foodChunkAnimator; }
	}
}
}
