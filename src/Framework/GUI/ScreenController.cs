/*
 * Abstract base for a screen's behaviour. Subclasses supply the scene, persistence, audio and
 * camera values and may override the empty virtual hooks. Update turns an Escape key press into
 * OnEscape. When a ScreenView is attached, objects created or released under the screen are passed
 * to it to register or unregister input.
 */
using UnityEngine;

namespace Framework.GUI
{
	public abstract class ScreenController : MonoBehaviour
	{
		private ScreenView _screenView;

		public ScreenView View
		{
			get { return _screenView; }
			set { _screenView = value; }
		}

		public virtual string AudioBundleName
		{
			get { return "main"; }
		}

		public virtual bool AudioLoop
		{
			get { return true; }
		}


		public virtual void Update()
		{
			if (Input.GetKeyDown(KeyCode.Escape))
			{
				this.OnEscape();
			}
		}

		public virtual void OnScreenLoaded()
		{
		}

		public virtual void OnScreenClose()
		{
		}

		public virtual void OnScreenDestroy()
		{
		}

		public virtual void OnScreenActivate()
		{
		}

		public virtual void OnScreenDeactivate()
		{
		}

		public virtual void OnTransitionBegin(bool isTransitionIn)
		{
		}

		public virtual void OnTransitionEnd(bool isTransitionIn)
		{
		}

		public virtual void OnFocus(bool bEnable)
		{
		}

		public void ActivateScreen(bool bActive)
		{
			// Order matters here: the object is activated before OnScreenActivate runs, and
			// OnScreenDeactivate runs while the object is still active.
			if (bActive)
			{
				this.gameObject.SetActive(true);
				this.OnScreenActivate();
			}
			else
			{
				this.OnScreenDeactivate();
				this.gameObject.SetActive(false);
			}
		}

		internal void OnGameObjectCreated(GameObject go)
		{
			if (_screenView != null)
			{
				_screenView.RegisterControlInput(go);
			}
		}

		internal void OnGameObjectReleased(GameObject go)
		{
			if (_screenView != null)
			{
				_screenView.UnregisterControlInput(go);
			}
		}

        protected virtual void OnEscape()
        {
        }

		public abstract string SceneName {get;}

		public abstract ScreenManager.PersistenceHint Persistence { get;}

		public abstract string AudioName { get;}

		public abstract bool AudioOverrides { get;}

		public abstract string WorldCameraName{get;}
}
}
