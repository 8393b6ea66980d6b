using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Framework.Utils;
using Framework.GUI.Controller;

namespace Framework.GUI {
	/// <summary>
	/// Base for a screen's view. Holds its canvases, controls and toggles, and can lock all of them
	/// except the controls named by a tutorial, pointing an arrow at each of those.
	/// </summary>
	public abstract class ScreenView : MonoBehaviour {
		
		/// <summary>
		/// Raised with true when the lock starts and with false when it ends.
		/// </summary>
		public delegate void BlockedAndInsterestingDelegate(ScreenView view, bool blocked);
		public static event BlockedAndInsterestingDelegate OnBlockedAndInsteresting;
		
		#region Fields and properties

		/// <summary>
		/// Controllers inside the screen.
		/// </summary>
		private List<Canvas>			       	_screenCanvases = null;
		List<ControlInput>		       			_controlInputs	= null;
		List<Toggle>							_toggles 		= null; //Included toggleButtons of Vip Zone
		
		/// <summary>
		/// Controllers states.
		/// </summary>
		private Dictionary<Toggle, bool> _togglesState = new Dictionary<Toggle, bool>();
		private Dictionary<IControlInput, bool> _controlInputsState = new Dictionary<IControlInput, bool>();

	    /// <summary>
	    /// Blockes and interests
	    /// </summary>
		private bool _blockedAndInterest = false; 
		string[] _blockInputsConditions = null;
		GameObject[] _arrowsConditions = null;
		bool[] _visibleArrows = null;
		GameObject[] _blockedArrows = null;
		Camera _camera3D = null;
		
		/// <summary>
		/// Records a control unlocked by the tutorial, with its Enabled state from before, so
		/// unlocking can restore it.
		/// </summary>
		struct ControlInputStatus{
			public IControlInput Control;
			public bool Active;
			public Toggle ToggleControl; // If this Control Input is a toggle button
			public int ArrowIndex; // Index of the condition, and of its arrow, that unlocked this control
		}
		List<ControlInputStatus> _blockAndInterest = new List<ControlInputStatus>();
		
	    public bool IsBlockedAndInteresting
	    {
		    get
		    {
			    return _blockedAndInterest;
		    }
	    }

		#endregion

		/// <summary>
		/// Collects canvases, controls and toggles under this view. If a world camera name is set
		/// and both the object and its Camera exist, every canvas becomes world space on that
		/// camera; if either is missing, canvases keep their render mode.
		/// </summary>
		public void OnFinishedLoading( ScreenController screenControllerSource ) {
			System.Diagnostics.Debug.Assert( screenControllerSource != null );

			_screenCanvases = new List<Canvas>();
			Scene.SearchForComponentsByGameObject( gameObject, ref _screenCanvases );

			_controlInputs = new List<ControlInput>();
			Scene.SearchForComponentsByGameObject( gameObject, ref _controlInputs );

			_toggles 	  = new List<Toggle>(); 
			Scene.SearchForComponentsByGameObject( gameObject, ref _toggles );

			if( !string.IsNullOrEmpty( screenControllerSource.WorldCameraName ) ) {
				GameObject camera = GameObject.Find( screenControllerSource.WorldCameraName );
				if( camera == null ) {
					return;
				}

				Camera worldCamera = camera.GetComponent< Camera >();
				if( worldCamera == null ) {
					return;
				}

				foreach (Canvas canvas in _screenCanvases) {
					canvas.renderMode  = RenderMode.WorldSpace;
					canvas.worldCamera = worldCamera;
				}
			}
		}
		
		#region ControlInputs access
		public List<Canvas> GetCanvasList() {
			return _screenCanvases;
		}
		
		/// <summary>
		/// Adds every ControlInput under the object, inactive ones too. If a lock is active, each
		/// new control has its state saved, is disabled, and is then checked against the conditions
		/// so it is unlocked if named.
		/// </summary>
		public List<ControlInput> RegisterControlInput(GameObject objectToRegister){
			List<ControlInput> RegisterComponents = new List<ControlInput>();
			objectToRegister.GetComponentsInChildren<ControlInput>(true,RegisterComponents);
			
			for (int i=0;i<RegisterComponents.Count;i++){
				ControlInput control = RegisterComponents[i];
				if (control != null){
					if (!_controlInputs.Contains(control)) _controlInputs.Add(control);
					
					// The ContainsKey check keeps a second registration from replacing the saved
					// state with the disabled one.
					if (_blockedAndInterest && _controlInputsState.ContainsKey(control) == false) {
						_controlInputsState.Add(control, control.Enabled);
						control.Enabled = false;
						ApplyBlockInputs(control);
					}
				}
			}
			return RegisterComponents;
		}
		
		/// <summary>
		/// Removes the controls under the object. During a lock it hands back their saved Enabled
		/// state, so RestoreBlockedInput does not later find them missing.
		/// </summary>
		public void UnregisterControlInput(GameObject objectToUnregister) {
			List<ControlInput> RegisterComponents = new List<ControlInput>();
			objectToUnregister.GetComponentsInChildren<ControlInput>(true,RegisterComponents);
			
			for (int i=0;i<RegisterComponents.Count;i++){
				ControlInput control = RegisterComponents[i];
				if (control != null){
					_controlInputs.Remove(control);
					
					bool bWasEnabled = false;
					if (_blockedAndInterest && _controlInputsState.TryGetValue(control, out bWasEnabled)) {
						control.Enabled = bWasEnabled;
						_controlInputsState.Remove(control);
					}
				}
			}
		}

		/// <summary>
		/// Rebuilds the control and toggle lists from the hierarchy; the saved states of the lock
		/// are left as they are.
		/// </summary>
		public void RecomputeRegisteredControlInputs() {
			_controlInputs = new List<ControlInput>();
			Scene.SearchForComponentsByGameObject( gameObject, ref _controlInputs );

			_toggles 	  = new List<Toggle>(); 
			Scene.SearchForComponentsByGameObject( gameObject, ref _toggles );
		}
		#endregion		
		
		#region BlockAndInterest
		
		/// <summary>
		/// Starts a lock; ignored while one is already active. Each inputs[i] is
		/// "path[:angle[:order]]" and goes with arrows[i], so the two arrays must be the same
		/// length. A path of the form "view+child" looks for the child under that view; both forms
		/// search from this view's parent.
		/// </summary>
		public void SetBlockInputAndInterestpoints(string[] inputs, GameObject[] arrows, Camera camera) {
			if (_blockedAndInterest == false) {
				// With arrows null this check passes and the lock runs without arrows.
				if (arrows != null && inputs.Length != arrows.Length) {
					return;
				}
				
				_blockedAndInterest = true;
				_blockInputsConditions = inputs;
				_arrowsConditions = arrows;
				_camera3D = camera;
				
				// Making everything unable.
				BlockInput();
				// Paint with readable what we want to be the focus of attention.
				_blockAndInterest.Clear();
				_blockedArrows = arrows;
				_visibleArrows = new bool[inputs.Length];
				ApplyBlockInputs(null);		
				UpdateBlockingArrows();
		
				if (OnBlockedAndInsteresting!=null) OnBlockedAndInsteresting(this, true);
			}
		}
		
		/// <summary>
		/// Ends the lock. Unlocked controls and their toggles get back their state from before, the
		/// arrows are hidden, and everything else is restored. Returns the arrows, or null if no
		/// lock was active.
		/// </summary>
		public GameObject[] UnblockInputAndInterest() {
			if (_blockedAndInterest) {
				_arrowsConditions = null;
				_blockInputsConditions = null;
				_blockedAndInterest = false;
				
				if (OnBlockedAndInsteresting!=null) OnBlockedAndInsteresting(this, false);
				
				GameObject[] returnArrows = _blockedArrows;
				
				for(int i = 0; i < _blockAndInterest.Count; i++) {
					ControlInputStatus control = _blockAndInterest[i];
					OnUnBlockObject(control.Control.GameObject);
					control.Control.Enabled = control.Active;
					if (control.ToggleControl != null) control.ToggleControl.interactable = control.Active;
				}
				if (_blockedArrows != null) {
					for(int i=0; i<_blockedArrows.Length; i++ ){
						_blockedArrows[i].SetActive(false);
					}
					_blockedArrows = null;
				}
				_blockAndInterest.Clear();
				
				// Restoring comes after the per-control reset, so the state saved in BlockInput,
				// which comes earlier, is the one that stays.
				RestoreBlockedInput();
				_visibleArrows = null;
				_camera3D = null;
				
				return returnArrows;
			}
			
			return null;
		}
		
		/// <summary>
		/// This virtual method allows to let the render listen about an object that must be painted with a blocked input.
		/// i.e.: Paint a border with a suitable shader to let the user understand that must click over that button.
		/// </summary>
		/// <param name="obj">Object blocked input</param>
		public virtual void OnBlockObject(string order, GameObject obj) {}
		/// <summary>
		/// This virtual method allows to let the render listen about an object that stop being blocked by the Inputs.
		/// </summary>
		/// <param name="obj">Object non Blocked</param>		
		public virtual void OnUnBlockObject(GameObject obj) {}
		#endregion
		
		public void SetControlsInputActive(bool bState) {
			foreach (ControlInput input in _controlInputs) {
				if (input!=null) input.Enabled = bState;
			}
			foreach (Toggle toggle in _toggles)	toggle.interactable = bState;
		}
		
		#region GUI Block And Restore
		/// <summary>
		/// Saves each control's and toggle's state and disables it. The saved dictionaries are
		/// cleared first, so calling this twice stores the disabled states as the original ones.
		/// </summary>
		public void BlockInput()
		{	
			_controlInputsState.Clear();
			foreach( ControlInput input in _controlInputs ) {
				// A destroyed Unity object is not a C# null but prints "null", so both tests are
				// needed.
				if (object.ReferenceEquals(input,null) == false &&  input.ToString() != "null") {
					_controlInputsState.Add(input, input.Enabled);
					input.Enabled = false;
				}
			}
			
			_togglesState.Clear();
			foreach( Toggle toggle in _toggles ) {
				if (object.ReferenceEquals(toggle,null) == false && toggle.ToString() != "null") {
					try{
						_togglesState.Add( toggle, toggle.interactable );
						toggle.interactable = false;
					}
					catch(Exception e){
						UnityEngine.Debug.LogError("************** Exception blocking Input!! " + toggle.name);
					}
				}	
			}
		}
	
		/// <summary>
		/// Restores the saved states. Items with no saved state are enabled, not left as they are.
		/// </summary>
		public void RestoreBlockedInput()
		{
			foreach( ControlInput input in _controlInputs ) {
				if (object.ReferenceEquals(input,null) == false && input.ToString() != "null") {
					if (_controlInputsState.ContainsKey(input)) 
					{
						input.Enabled = _controlInputsState[input];	
					}
					else 
					{
						input.Enabled = true;
					}
				}
			}
			
			foreach( Toggle toggle in _toggles ) {
				if (toggle != null) {
					if (_togglesState.ContainsKey( toggle ) ) 
					{
						toggle.interactable = _togglesState[toggle];	
					}
					else 
					{
						toggle.interactable = true;
					}
				}
			}
			
			_controlInputsState.Clear();
			_togglesState.Clear();
		}
		#endregion
		
		#region helpers
		
		public static bool SetInteractableButton(GameObject button, bool enable) {
			if (button != null) {
				Button buttonObject = button.GetComponent<Button>();
				if (buttonObject != null) {
					buttonObject.interactable = enable;
					return true;
				}
			}
			return false;
		}
		public static bool IsButtonInteractable(GameObject button) {
			if (button != null) {
				Button buttonObject = button.GetComponent<Button>();
				if (buttonObject != null) {
					return buttonObject.interactable;
				}
			}
			return false;
		}
		
		#endregion
		#region UnityLifecycle
		
		protected virtual void Awake(){
		}
		
		/// <summary>
		/// Ensure that everything is correct ordered. The arrow must be in fron of all blocked input objects.
		/// </summary>
		void Update() {
			if (_blockedAndInterest) {
				UpdateBlockingArrows();
			}
		}
		#endregion
		
		#region BlockedAndInteret arrow section

		/// <summary>
		/// Arrow i goes with the control unlocked by condition i. Any arrow with no unlocked
		/// control is hidden.
		/// </summary>
		private void UpdateBlockingArrows() {
			if (_blockedArrows != null) {
				bool[] usedArrows = new bool[_blockedArrows.Length];
				for(int k = 0; k < _blockAndInterest.Count ; k++) {
					int i = _blockAndInterest[k].ArrowIndex;
					usedArrows[i] = true;
					if (_blockedArrows[i] != null) {
						
						ControlInputStatus controlInput = _blockAndInterest[k];
						if (object.ReferenceEquals(controlInput.Control, null) == false && controlInput.Control.ToString() != "null") {
							RectTransform rectControl = controlInput.Control.GameObject.transform as RectTransform;
							if (rectControl != null) {
								// we use the coordinates because we can be scaling it.
								Vector3[] corners = new Vector3[4]; 
								rectControl.GetWorldCorners(corners);
								
								// Middle of the rectangle: half the sum of the bottom-left and
								// top-right corners. Corners (0,0) and (200,100) give (100,50).
								Vector3 newPos = new Vector3(corners[2].x+corners[0].x, corners[2].y + corners[0].y, 0) * 0.50f;
								
								_blockedArrows[i].transform.position = newPos;
							
							} else if (_camera3D != null) {
								// for world canvas the arrows are created at screen position. 
								// Is the simpler way to transform when world position of the client is going to move in future 
								// it requires no change in the algoritm.
								Vector3 screenPos = _camera3D.WorldToScreenPoint(controlInput.Control.GameObject.transform.position);
								_blockedArrows[i].transform.position = screenPos;
							}
							
							_blockedArrows[i].transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
							if (_screenCanvases.Count > 0) {
								_blockedArrows[i].transform.SetParent(_screenCanvases[0].transform);
							}
							// An arrow is shown only while its control is active in the hierarchy
							// and an angle was given for it.
							_blockedArrows[i].SetActive(controlInput.Control.GameObject.activeInHierarchy && _visibleArrows[i]);
						}
					}
				}
				
				// Hide any unused arrow.
				
				for(int i = 0; i < _blockedArrows.Length ; i++) {
					if (!usedArrows[i] && _blockedArrows[i] != null) _blockedArrows[i].SetActive(false);
				}
			}
		}
		
		/// <summary>
		/// Disables everything again and then unlocks the named controls. Useful after new controls
		/// show up during a lock.
		/// </summary>
		public void ApplyBlockInputs() {
			if (_blockedAndInterest) {
				foreach (ControlInput input in _controlInputs) {
					if (input!=null) input.Enabled = false;
				}	
				foreach( Toggle toggle in _toggles ) {
					if (toggle != null) {
						toggle.interactable = false;
					}
				}
				ApplyBlockInputs(null);
			}
		}
		
		/// <summary>
		/// With applyThis null every condition is applied; otherwise only the condition whose
		/// control equals applyThis.
		/// </summary>
		void ApplyBlockInputs(ControlInput applyThis) {
			if (_blockedAndInterest) {
				for(int i = 0; i < _blockInputsConditions.Length; i++) {
					string controlName = _blockInputsConditions[i];
					
					string[] controlInfo = _blockInputsConditions[i].Split(new string[]{":"}, StringSplitOptions.RemoveEmptyEntries);
					if (controlInfo.Length>=1) {
						string controlPath = controlInfo[0];
						GameObject controlObj = null;
						if (!controlPath.Contains("+")) {
							controlObj = Scene.SearchForChildByGameObject(gameObject.transform.parent.gameObject, controlPath);	
						} else {
							string[] subView = controlPath.Split(new string[]{"+"}, StringSplitOptions.RemoveEmptyEntries);
							if (subView.Length==2) {
								GameObject viewObj = Scene.SearchForChildByGameObject(gameObject.transform.parent.gameObject, subView[0]);
								if (viewObj!=null) {
									controlObj = Scene.SearchForChildByGameObject(viewObj, subView[1]);
								}	
							}
						}
					
						if (controlObj != null) {
							IControlInput control = controlObj.GetComponent<IControlInput>();
							
							
							// if you have unique border/interestpoint and applytThis line allow only match this object and ignore the rest.
							if (applyThis == null || applyThis.Equals(control)) {
								int angle;
								// If its defined direction rotate the arrow.
								if (controlInfo.Length>1) {
									int.TryParse(controlInfo[1],out angle);
									angle += 180;
									_visibleArrows[i] = true;
								} else {
									angle=180;
									_visibleArrows[i] = false;
								}
								if (_blockedArrows != null) _blockedArrows[i].gameObject.transform.rotation = Quaternion.Euler(0, 0, angle);
								
								// A control is recorded only once, so its first saved Enabled
								// state is the one kept and OnBlockObject is called once for it.
								bool isRegistered = false;
								for (int j=0; j < _blockAndInterest.Count; j++) {
									if (_blockAndInterest[j].Control.Equals(control)) {
										isRegistered = true;
										break;
									}
								}
								
								Toggle toggle = controlObj.GetComponent<Toggle>();
								if (isRegistered == false){
									ControlInputStatus status;
									status.Control = control;
									status.Active = control.Enabled;
									status.ToggleControl = toggle;
									status.ArrowIndex = i;
									_blockAndInterest.Add(status);
								}
								
								control.Enabled = true;
								if(toggle!=null) {
									toggle.interactable = true;
								}
								
								// ensure to notify the render about a new object catch with mouse/input. Whether is the same no message.
								if (isRegistered == false){
									OnBlockObject(controlInfo.Length>2?controlInfo[2]:string.Empty,controlObj);
								}
							}
						}
					}
				}
			}
		}
		#endregion
	}
}
