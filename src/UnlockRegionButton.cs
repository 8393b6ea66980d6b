/*
 * Shows a buy button over a map region and reports clicks on it through OnBuyRegionEvent with that
 * region's ID. SetInRegion shows the button, stores the ID and attaches a BoardToUI positioner.
 * While enabled, the button listens for global clicks and hides itself on any click except the
 * first one after SetInRegion. Start deactivates the object, so it stays hidden until SetInRegion
 * is called.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

using Framework.GUI.Controller;
using Framework.Utils.Patterns;

[RequireComponent(typeof(ControlInput))]
public class UnlockRegionButton : MonoBehaviour 
{
	public delegate void OnBuyRegionDelegate(int regionID);
	public OnBuyRegionDelegate OnBuyRegionEvent;
	public Text PriceText;
	public GameObject IconCoins;
	public GameObject IconTickets;

	private ControlInput _buyButton;
	private int _regionID;
	/// <summary>
	/// Set by SetInRegion and cleared by the next global click, so that first global click does not
	/// hide the button.
	/// </summary>
	private bool _isShowing;
	
	#region MonoBehaviour	
	private void Awake()
	{		
		_buyButton = GetComponent<ControlInput>();
		_buyButton.OnInputClickEvent += OnBuyButtonClickCallback;	
		
	}	

	private void Start()
	{
		gameObject.SetActive(false);
	}

	private void OnEnable()
	{
		if (ControlInputBindings.Instance != null)
		{
			ControlInputBindings.Instance.OnGlobalInputClickEvent += OnGlobalInputClickCallback;	
		}
	}

	private void OnDisable()
	{
		if (ControlInputBindings.Instance != null)
		{
			ControlInputBindings.Instance.OnGlobalInputClickEvent -= OnGlobalInputClickCallback;	
		}
	}	
	#endregion
	
	public void SetInRegion(GameObject regionObject, int regionID)
	{
		_isShowing = true;
		this.gameObject.SetActive(true);		

		_regionID = regionID;

		BoardToUI positioner = GetComponent<BoardToUI>();

		if (positioner == null)
		{
			positioner = this.gameObject.AddComponent<BoardToUI>();
		}

		// displayed the FAR away from the character
		var offset = Vector3.zero;
		var b = regionObject.GetComponent<MeshFilter>().sharedMesh.bounds;
		
		// Equals |center.y| times √2. For example, center.y = 3 gives offset.z ≈ -4.24.
		offset.z -= Mathf.Sqrt((b.center.y*b.center.y) * 2);
		
		positioner.Setup(regionObject, offset);
	}

	public void Hidden()
	{
		this.gameObject.SetActive(false);
	}

	private void OnBuyButtonClickCallback(IControlInput controlInput, PointerEventData eventData)
	{
		if (OnBuyRegionEvent != null)
		{
			OnBuyRegionEvent(_regionID);
		}		
	}

	private void OnGlobalInputClickCallback()
	{
		// Hiding is skipped while a tutorial is active or while the board or mission manager is
		// missing. The flag is reset either way.
		if (!_isShowing && BoardBehaviour.Instance != null && BoardBehaviour.Instance.MissionManager != null  && !BoardBehaviour.Instance.MissionManager.IsTutorialActive())
		{			
			Hidden();
		}
		_isShowing = false;		
	}
}
