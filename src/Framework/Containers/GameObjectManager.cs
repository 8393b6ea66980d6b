/*
 * Tracks prefab instances per registered scene root and recycles them through one GameObjectPool
 * per prefab path. A scene must be registered first. Instantiate or InstantiateAsync then takes an
 * instance from the path's pool, or in bypass mode creates an untracked one, parents it under the
 * scene's "Dynamic Objects" child and records it in the global and per-scene tables. Release
 * reverses this: it moves the object under the "Object Pool" child, returns it to its pool and
 * files it in the scene's released table, so a later request for the same path can reuse it.
 * Unregistering or clearing a scene releases or destroys its instances, and
 * OnGameObjectInstantiated and OnGameObjectReleased report each step to listeners.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;
using Framework.Utils.Patterns;

namespace Framework.Containers
{
	/// <summary>
	/// A singleton whose Awake builds every table, so no other member can run usefully before Awake
	/// has run.
	/// </summary>
	public class GameObjectManager : Singleton<GameObjectManager>
	{
		private static readonly string PoolRootName = "Object Pool";
		private static readonly string DynamicRootName = "Dynamic Objects";

		public delegate void GameObjectInstantiatedDelegate(GameObject root, GameObject obj);
		/// <summary>
		/// Raised with the scene root and the instance, after the instance has been parented and
		/// activated.
		/// </summary>
		public event GameObjectInstantiatedDelegate OnGameObjectInstantiated;

		public delegate void GameObjectReleasedDelegate(GameObject root, GameObject obj);
		/// <summary>
		/// Raised with the scene root and the instance while the instance is still parented under
		/// its scene.
		/// </summary>
		public event GameObjectReleasedDelegate OnGameObjectReleased;

		public delegate void GameObjectCreatedAsync(GameObject go);

		/// <summary>
		/// Records the scene root an instance belongs to and its prefab path, which is also the
		/// instance's pool key in _pools.
		/// </summary>
		public class PoolableGameObjectEntry
		{
			private GameObject _sceneRoot;
			private string _prefab;

			public PoolableGameObjectEntry(GameObject sceneRoot, string prefab)
			{
				_sceneRoot = sceneRoot;
				_prefab = prefab;
			}

			public GameObject SceneRoot {
				get { return _sceneRoot; }
			}

			public string Prefab {
				get { return _prefab; }
			}
		}

		/// <summary>
		/// Per-scene bookkeeping. The constructor creates the scene's dynamic root as a child of
		/// the scene root, and every managed instance of the scene is parented under that child.
		/// </summary>
		private class SceneEntry
		{
			private GameObject _dynamicRoot;
			private List<GameObject> _staticGameObjects;
			private List<GameObject> _dynamicGameObjects;
			/// <summary>
			/// Instances this scene has handed back to a pool. When the pool gives one of them back
			/// to this scene, it is taken off this table instead of being counted as new.
			/// </summary>
			private Dictionary<GameObject, PoolableGameObjectEntry> _releasedGameObjects; // same as _dynamicGameObjects
			/// <summary>
			/// Per prefab path, the number of distinct pool instances this scene has received.
			/// Getting back one it released does not add to the count.
			/// </summary>
			private Dictionary<string, int> _prefabInstanceCount;

			public SceneEntry(GameObject sceneRoot)
			{
				_dynamicRoot = new GameObject(DynamicRootName);
				_staticGameObjects = new List<GameObject>();
				_dynamicGameObjects = new List<GameObject>();
				_releasedGameObjects = new Dictionary<GameObject, PoolableGameObjectEntry>();
				_prefabInstanceCount = new Dictionary<string, int>();

				_dynamicRoot.transform.parent = sceneRoot.transform;

				// populate the static object list
				Framework.Utils.Scene.GetAllGameObjectsBelow(sceneRoot, ref _staticGameObjects);
			}

			public GameObject DynamicRoot {
				get { return _dynamicRoot; }
			}

			public List<GameObject> StaticGameObjects {
				get { return _staticGameObjects; }
			}

			public List<GameObject> DynamicGameObjects {
				get { return _dynamicGameObjects; }
			}

			public Dictionary<GameObject, PoolableGameObjectEntry> ReleasedGameObjects {
				get { return _releasedGameObjects; }
			}

			public Dictionary<string, int> PrefabInstanceCount {
				get { return _prefabInstanceCount; }
			}
		}

		/// <summary>
		/// Passed to the async task as its parameter and cast back in the completion callbacks.
		/// Prefab and Path both hold the same path.
		/// </summary>
		private struct AsyncContext
		{
			public SceneEntry Scene;
			public GameObject Root;
			public string Prefab;
			public string Path;
		}

		/// <summary>
		/// When true, every request skips the pools and creates untracked instances, which Release
		/// then destroys instead of recycling.
		/// </summary>
		private bool _bypassActive = false;
		private GameObject _poolRoot;
		/// <summary>
		/// Keyed by the scene root object passed to RegisterScene.
		/// </summary>
		private Dictionary<GameObject, SceneEntry> _scenes;
		/// <summary>
		/// Every pooled instance currently handed out, across all scenes. Release treats any object
		/// missing from here as unmanaged.
		/// </summary>
		private Dictionary<GameObject, PoolableGameObjectEntry> _dynamicGameObjects;
		/// <summary>
		/// One pool per prefab path. The bundle given on the first request for a path is the one
		/// that pool keeps loading from.
		/// </summary>
		private Dictionary<string, GameObjectPool> _pools;
		/// <summary>
		/// Folder to the prefab paths found in it by the first InstantiateAll call for that folder.
		/// </summary>
		private Dictionary<string, List<string>> _cachedResourceFolders;
		/// <summary>
		/// Per-path bypass. A path only counts as bypassed if its value is true.
		/// </summary>
		private Dictionary<string, bool> _prefabsBypass;
		
		public override void Awake()
		{
			base.Awake();

			_scenes = new Dictionary<GameObject, SceneEntry>();
			_dynamicGameObjects = new Dictionary<GameObject, PoolableGameObjectEntry>();
			_pools = new Dictionary<string, GameObjectPool>();
			_cachedResourceFolders = new Dictionary<string, List<string>>();
			_prefabsBypass = new Dictionary<string, bool>();

			// The pool root is a child of this object, so released instances are kept under the
			// manager rather than under a scene.
			_poolRoot = new GameObject(PoolRootName);
			_poolRoot.transform.parent = transform;
		}

		public void SetBypassMode(bool bypassActive)
		{
			_bypassActive = bypassActive;
		}

		public bool RegisterScene(GameObject sceneRoot)
		{
			// An already registered root returns false and keeps its existing entry.
			if (_scenes.ContainsKey(sceneRoot) == true) return false;

			_scenes.Add(sceneRoot, new SceneEntry(sceneRoot));
			return true;
		}

		public bool UnregisterScene(GameObject sceneRoot)
		{
			if (_scenes.ContainsKey(sceneRoot) == false) return false;

			// The list is copied first because Release removes each object from
			// DynamicGameObjects, and changing that list while enumerating it would throw.
			List<GameObject> toRelease = new List<GameObject>();
			foreach (var dyno in _scenes[sceneRoot].DynamicGameObjects)
			{
				toRelease.Add(dyno);
			}
			foreach (var dyno in toRelease)
			{
				Release(dyno);
			}

			// The scene is removed only after releasing, because Release looks the scene up in
			// _scenes and would otherwise destroy the objects instead of pooling them.
			_scenes.Remove(sceneRoot);

			return true;
		}

		public void RegisterPrefabBypass(string prefab)
		{
			if (_prefabsBypass.ContainsKey(prefab))
				_prefabsBypass[prefab] = true;
			else
				_prefabsBypass.Add(prefab, true);
		}

		public void UnregisterPrefabBypass(string prefab)
		{
			if (_prefabsBypass.ContainsKey(prefab))
				_prefabsBypass.Remove(prefab);
		}

		/// <summary>
		/// Returns null if the scene is not registered, the asset fails to load or the pool yields
		/// nothing. Example: on a registered scene with no bypass, the first request for
		/// "Units/Tank" creates that path's pool, takes a fresh instance, counts it as 1 for the
		/// scene and records it as dynamic.
		/// </summary>
		public GameObject Instantiate(GameObject sceneRoot, string bundle, string path, bool forceNoPooling = false)
		{
			if (_scenes.ContainsKey(sceneRoot) == false)
				return null;

			SceneEntry scene = _scenes[sceneRoot];
			
			bool prefabBypass = (_prefabsBypass.ContainsKey(path) && (_prefabsBypass[path] == true));
			GameObject go = null;
			// forceNoPooling also takes this direct path, so such instances are created here and
			// are never added to a pool.
			if (prefabBypass || _bypassActive || forceNoPooling)
			{
				// Bypass instances are parented to the scene but never added to
				// _dynamicGameObjects or the scene lists, so Release destroys them.
				UnityEngine.Object asset = AssetBundleManager.Instance.LoadAsset<GameObject>(bundle, path);
				if (asset == null || (asset is GameObject) == false) return null;

				go = GameObject.Instantiate(asset) as GameObject;
				go.transform.SetParent(scene.DynamicRoot.transform, false);
			}

			if (go == null)
			{
				if (_pools.ContainsKey(path) == false)
				{
					GameObjectPool pool = new GameObjectPool();
					pool.Init(bundle, path);
					_pools.Add(path, pool);
				}

				// This is reached only when no bypass applies, so forceNoPooling is false here.
				go = _pools[path].RequestPrefab(forceNoPooling);
				if (go == null) return null;
				go.transform.SetParent(scene.DynamicRoot.transform, false);

				// A reused instance that this scene released earlier is taken off its released
				// table. Any other instance is counted as new for this path.
				if (scene.ReleasedGameObjects.ContainsKey(go))
					scene.ReleasedGameObjects.Remove(go);
				else
				{
					if (!scene.PrefabInstanceCount.ContainsKey(path))
						scene.PrefabInstanceCount.Add(path, 1);
					else
						scene.PrefabInstanceCount[path]++;
				}

				_dynamicGameObjects.Add(go, new PoolableGameObjectEntry(sceneRoot, path));
				scene.DynamicGameObjects.Add(go);
			}

			// Both branches activate the instance, and listeners are told only after parenting and
			// activation.
			go.SetActive(true);

			if (OnGameObjectInstantiated != null)
				OnGameObjectInstantiated(sceneRoot, go);

			return go;
		}

		/// <summary>
		/// Returns a task rather than an instance. The object arrives later through
		/// OnByPassAsyncInstantiate or OnAsyncInstantiate. Unlike in Instantiate, forceNoPooling
		/// does not choose the bypass route here; it is passed on to the pool task.
		/// </summary>
		public GameObjectAsyncTask InstantiateAsync(GameObject sceneRoot, string bundle, string path, object userTag, bool forceNoPooling = false)
		{
			if (_scenes.ContainsKey(sceneRoot))
			{
				GameObjectAsyncTask task = null;
				SceneEntry scene = _scenes[sceneRoot];

				AsyncContext context = new AsyncContext();
				context.Path = path;
				context.Root = sceneRoot;
				context.Scene = scene;
				context.Prefab = path;

				bool prefabBypass = (_prefabsBypass.ContainsKey(path) && (_prefabsBypass[path] == true));
				if (prefabBypass || _bypassActive)
				{
					task = new GameObjectAsyncTask(bundle, path, context, userTag, OnByPassAsyncInstantiate);
				}
				else
				{
					if (_pools.ContainsKey(path) == false)
					{
						GameObjectPool pool = new GameObjectPool();
						pool.Init(bundle, path);
						_pools.Add(path, pool);
					}

					task = new GameObjectAsyncTask(_pools[path], forceNoPooling, context, userTag, OnAsyncInstantiate);
				}

				return task;
			}

			return null;
		}

		/// <summary>
		/// Instantiates every prefab in a Resources folder and returns null for an unregistered
		/// scene. The first call for a folder loads the prefabs with Resources.LoadAll and caches
		/// their paths. Later calls walk that cached list.
		/// </summary>
		public List<GameObject> InstantiateAll(GameObject sceneRoot, string folder)
		{
			if (!_scenes.ContainsKey(sceneRoot)) return null;
			SceneEntry scene = _scenes[sceneRoot];
			List<GameObject> result = new List<GameObject>();
			if (_cachedResourceFolders.ContainsKey(folder))
			{
				foreach (var path in _cachedResourceFolders[folder])
				{
					GameObject go = null;
					// Bypassed paths are loaded straight from Resources and are not tracked.
					if ((_prefabsBypass.ContainsKey(path) && _prefabsBypass[path]) || _bypassActive)
					{
						go = GameObject.Instantiate(Resources.Load(path)) as GameObject;
					}
					else
					{
						// A null bundle reaches the pool, which passes it to AssetBundleManager
						// along with the path when loading.
						go = Instantiate(sceneRoot, null, path);
					}
					go.transform.SetParent(scene.DynamicRoot.transform, false);
					result.Add(go);
				}
			}
			else
			{
				List<string> paths = new List<string>();
				UnityEngine.Object[] gos = Resources.LoadAll(folder, typeof(GameObject));
				foreach (GameObject obj in gos)
				{
					GameObject go = GameObject.Instantiate(obj);
					// The path is a plain concatenation, so the folder "Units/" and the prefab
					// "Tank" give "Units/Tank". The same string serves as the pool key and the
					// cached path.
					string path = folder + obj.name;
					paths.Add(path);
					// Bypassed prefabs keep their new instance, but it stays out of the pools and
					// the tracking tables.
					if ((_prefabsBypass.ContainsKey(path) && _prefabsBypass[path]) || _bypassActive)
					{
					}
					else
					{
						if (_pools.ContainsKey(path) == false)
						{
							GameObjectPool pool = new GameObjectPool();
							pool.Init(null, path);
							_pools.Add(path, pool);
						}

						// InsertInstance stores the object as in use, so it does not join the
						// pool's free list until it is released.
						_pools[path].InsertInstance(go);

						_dynamicGameObjects.Add(go, new PoolableGameObjectEntry(sceneRoot, path));
						scene.DynamicGameObjects.Add(go);
					}
					go.transform.SetParent(scene.DynamicRoot.transform, false);
					result.Add(go);
					// In this first-load branch the event fires for every instance, bypassed ones
					// included. In the cached branch only non-bypassed ones raise it, through
					// Instantiate.
					if (OnGameObjectInstantiated != null)
						OnGameObjectInstantiated(sceneRoot, go);
				}
				_cachedResourceFolders.Add(folder, paths);
			}
			return result;
		}

		public void PreCacheByResources(GameObject sceneRoot, string prefab, int count)
		{
			PreCache(sceneRoot, null, prefab, count);
		}

		public void PreCacheByAssetBundle(GameObject sceneRoot, string bundle, string path, int count)
		{
			PreCache(sceneRoot, bundle, path, count);
		}

		/// <summary>
		/// Release the specified gameObj.
		/// </summary>
		/// <param name="gameObj">Game object.</param>
		public bool Release(GameObject gameObj)
		{
			// Returns false for null. An object that is untracked, whose scene is no longer
			// registered or whose path has no pool is destroyed, and the result is also false.
			if (gameObj == null) return false;
			if (_dynamicGameObjects.ContainsKey(gameObj) == false)
			{
				GameObject.Destroy(gameObj);
				return false;
			}
			SceneEntry scene;
			if (!_scenes.TryGetValue(_dynamicGameObjects[gameObj].SceneRoot, out scene))
			{
				UnityEngine.Object.Destroy(gameObj);
				return false;
			}

			GameObjectPool pool;
			if (_pools.TryGetValue(_dynamicGameObjects[gameObj].Prefab, out pool) == false)
			{
				GameObject.Destroy(gameObj);
				return false;
			}

			if (OnGameObjectReleased != null)
				OnGameObjectReleased(_dynamicGameObjects[gameObj].SceneRoot, gameObj);

			// The object is reparented to the pool root before the pool deactivates it, so pooled
			// objects leave the scene hierarchy.
			gameObj.transform.SetParent(_poolRoot.transform, false);
			pool.ReleaseElement(gameObj);

			// Filing the object under the scene lets a later request that gets it back from the
			// pool count as reuse, not as a new instance.
			if (!scene.ReleasedGameObjects.ContainsKey(gameObj) && _dynamicGameObjects.ContainsKey(gameObj))
			{
				scene.ReleasedGameObjects.Add(gameObj, _dynamicGameObjects[gameObj]);
			}

			// Both tables are cleared last so the lookups above stay valid.
			scene.DynamicGameObjects.Remove(gameObj);
			_dynamicGameObjects.Remove(gameObj);

			return true;
		}

		/// <summary>
		/// Destroys, rather than pools, every instance of the scene, both those in use and those it
		/// released, and resets its counts. The scene stays registered, and an unknown root returns
		/// false.
		/// </summary>
		public bool DestroyAndClearAllDynamic(GameObject sceneRoot)
		{
			SceneEntry scene;
			if (!_scenes.TryGetValue(sceneRoot, out scene))
			{
				return false;
			}

			foreach (var gameObj in scene.DynamicGameObjects)
			{
				// Unity's overloaded comparison also treats already destroyed objects as null, so
				// those are skipped.
				if (gameObj != null)
				{
					string prefab = _dynamicGameObjects[gameObj].Prefab;
					// DestroyElement queues the slot, and the pool's next newly created instance
					// fills it.
					_pools[prefab].DestroyElement(gameObj);
					_dynamicGameObjects.Remove(gameObj);
				}
			}

			List<GameObjectPool> pools = new List<GameObjectPool>();
			List<GameObject> gameObjects = new List<GameObject>();
			// Released objects still sit inside pools, so each one is destroyed through the pool
			// that holds it.
			foreach (var pair in scene.ReleasedGameObjects)
			{
				if (pair.Key != null)
				{
					pools.Add(_pools[pair.Value.Prefab]);
					gameObjects.Add(pair.Key);
				}
			}

			for (int i = 0; i < gameObjects.Count; i++)
				pools[i].DestroyElement(gameObjects[i]);

			scene.DynamicGameObjects.Clear();
			scene.ReleasedGameObjects.Clear();
			scene.PrefabInstanceCount.Clear();

			return true;
		}

		/// <summary>
		/// Destroys the instances of every pool and forgets all scenes, tracking and pools, so
		/// scenes must be registered again before Instantiate returns anything. The folder cache
		/// and the bypass settings are kept.
		/// </summary>
		public void DestroyAndClearAllDynamic()
		{
			foreach (var pair in _pools)
				pair.Value.DestroyAll();

			_scenes.Clear();
			_dynamicGameObjects.Clear();
			_pools.Clear();
		}

		public void OutputConsolePrefabStats(GameObject sceneRoot)
		{
			SceneEntry scene;
			if (!_scenes.TryGetValue(sceneRoot, out scene))
			{
				return;
			}
		}

		/// <summary>
		/// Creates count instances and releases them all. Each Release call returns its instance
		/// to the pool for later reuse.
		/// </summary>
		private void PreCache(GameObject sceneRoot, string bundle, string path, int count)
		{
			// Instantiating all of them first makes the pool create count separate instances;
			// releasing each one right away would get the same instance back every time. Null
			// results from an unregistered scene or a failed load reach Release, which returns
			// false. In bypass mode the instances are untracked, so Release destroys them and none
			// stay cached.
			List<GameObject> instances = new List<GameObject>();
			for (int i = 0; i < count; i++)
				instances.Add(Instantiate(sceneRoot, bundle, path));

			for (int i = 0; i < instances.Count; i++)
				Release(instances[i]);
		}

		/// <summary>
		/// Completion for bypass tasks. A cancelled result is destroyed; otherwise it is parented
		/// to the scene. In neither case is it tracked, activated or announced.
		/// </summary>
		private void OnByPassAsyncInstantiate(GameObject instantiated, bool isCancelled, object param)
		{
			AsyncContext context = (AsyncContext)param;
			if(instantiated != null)
			{
				if (isCancelled)
				{
					Destroy(instantiated);
					return;
				}
				SceneEntry scene = context.Scene;
				instantiated.transform.SetParent(scene.DynamicRoot.transform, false);
			}
		}

		/// <summary>
		/// Completion for pooled tasks. A cancelled result goes back to its pool as Release would
		/// do it, or is destroyed if its scene or pool is gone. A completed result is registered
		/// the same way Instantiate registers one.
		/// </summary>
		private void OnAsyncInstantiate(GameObject instantiated, bool isCancelled, object param)
		{
			AsyncContext context = (AsyncContext)param;
			if(instantiated == null)
			{
				return;
			} 
			else if(isCancelled)
			{
				SceneEntry scene;
				if(!_scenes.TryGetValue(context.Root, out scene))
				{
					UnityEngine.Object.Destroy(instantiated);
					return;
				}

				GameObjectPool pool;
				if(!_pools.TryGetValue(context.Prefab, out pool))
				{
					UnityEngine.Object.Destroy(instantiated);
					return;
				}

				instantiated.transform.SetParent(_poolRoot.transform, false);
				pool.ReleaseElement(instantiated);

				if(!scene.ReleasedGameObjects.ContainsKey(instantiated) && _dynamicGameObjects.ContainsKey(instantiated))
					scene.ReleasedGameObjects.Add(instantiated, _dynamicGameObjects[instantiated]);

				scene.DynamicGameObjects.Remove(instantiated);
				_dynamicGameObjects.Remove(instantiated);
				return;
			}

			instantiated.transform.SetParent(context.Scene.DynamicRoot.transform, false);
			
			if (context.Scene.ReleasedGameObjects.ContainsKey(instantiated))
				context.Scene.ReleasedGameObjects.Remove(instantiated);
			else
			{
				if(!context.Scene.PrefabInstanceCount.ContainsKey(context.Path))
					context.Scene.PrefabInstanceCount.Add(context.Path, 1);
				else
					context.Scene.PrefabInstanceCount[context.Path]++;
			}
			
			_dynamicGameObjects.Add(instantiated, new PoolableGameObjectEntry(context.Root, context.Path));
			
			context.Scene.DynamicGameObjects.Add(instantiated);
			
			// The pool's asynchronous creation path never calls SetActive, so activation happens
			// here, before listeners are told.
			instantiated.SetActive(true);
			
			if (OnGameObjectInstantiated != null)
				OnGameObjectInstantiated(context.Root, instantiated);
		}
	}
}
