/*
 * Connects the screen system to GameObjectManager. Each screen load request registers the screen's
 * root object as a scene, and each unload unregisters it. Instance creation and release events are
 * forwarded to the ScreenController on the scene root, when there is one.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Framework.GUI;
using Framework.Utils.Patterns;

namespace Framework.Containers
{
	public class GameObjectManagerBindings : MonoBehaviour
	{	
		private void Start()
		{
			// Removing each handler before adding it keeps it attached at most once.
			ScreenManager.Instance.OnScreenLoadRequest -= OnSceneLoadRequest;
			ScreenManager.Instance.OnScreenLoadRequest += OnSceneLoadRequest;
			
			ScreenManager.Instance.OnScreenUnloadRequest -= OnSceneUnload;
			ScreenManager.Instance.OnScreenUnloadRequest += OnSceneUnload;
		}

		private void OnSceneLoadRequest(ScreenController controller)
		{
			GameObjectManager.Instance.RegisterScene(controller.gameObject);
			GameObjectManager.Instance.OnGameObjectInstantiated -= OnGameObjectCreated;
			GameObjectManager.Instance.OnGameObjectInstantiated += OnGameObjectCreated;
			
			GameObjectManager.Instance.OnGameObjectReleased -= OnGameObjectReleased;
			GameObjectManager.Instance.OnGameObjectReleased += OnGameObjectReleased;
		}

		private void OnSceneUnload(ScreenController controller)
		{
			// Unregistering before unsubscribing lets the controller receive OnGameObjectReleased
			// for each instance released during the unload.
			GameObjectManager.Instance.UnregisterScene(controller.gameObject);
			// These handlers are detached for all screens until the next load request attaches
			// them again.
			GameObjectManager.Instance.OnGameObjectInstantiated -= OnGameObjectCreated;
			GameObjectManager.Instance.OnGameObjectReleased -= OnGameObjectReleased;

		}
		
		private void OnGameObjectCreated(GameObject parent, GameObject go)
		{
			ScreenController controller = parent.GetComponent<ScreenController>();
			if(controller != null)
				controller.OnGameObjectCreated(go);
		}
		
		private void OnGameObjectReleased(GameObject parent, GameObject go)
		{
			ScreenController controller = parent.GetComponent<ScreenController>();
			if(controller != null)
				controller.OnGameObjectReleased(go);
		}
		
	}
}
