/*
 * Creates a GameObject asynchronously, either by instantiating a prefab loaded from an asset
 * bundle or by asking a GameObjectPool. Both paths carry an AsyncContext as the opaque parameter:
 * Param goes to the internal ready callback, which always runs and receives the cancelled flag,
 * and UserTag goes to OnLoaded. OnLoaded is raised only if the task was not cancelled, and the
 * result is stored only in that case. Cancel just sets a flag that the completion handlers and
 * Asset check.
 */
namespace Framework.Containers
{
	using UnityEngine;
	using Framework.Utils.Patterns;
	using Framework.IO;

	public class GameObjectAsyncTask
	{
		private GameObject _result = null;
		private bool _cancelled = false;

		public GameObject Asset
		{
			get
			{
				// After Cancel this returns null even if a result was already stored.
				if( _cancelled == true )
				{
					return null;
				}
				return _result;
			}
		}

		internal delegate void ReadyAssetDelegate( GameObject instantiated, bool cancelled, object param );
		public delegate void InstantiatedAssetDelegate( GameObject instantiated, object param );
		public event InstantiatedAssetDelegate OnLoaded;

		private struct AsyncContext
		{
			public object Param;
			public object UserTag;
			public ReadyAssetDelegate Callback;
		}
		
		public void Cancel()
		{
			_cancelled = true;
		}


		//---- Constructor 1 ------------------------------------------------------
		/// <summary>
		/// Constructor used when the request are done only from bundles (No pool!)
		/// </summary>
		internal GameObjectAsyncTask( string bundle, string path, object param, object userTag, ReadyAssetDelegate readyCallback )
		{
			// Setup the context
			GameObjectAsyncTask.AsyncContext context = new GameObjectAsyncTask.AsyncContext();
			context.UserTag = userTag;
			context.Param = param;
			context.Callback = readyCallback;

			//Request the bundle instance to the AssetBundleManager to get the GameObject.
			AssetBundleAsync readyAsset = Singleton<AssetBundleManager>.Instance.LoadAssetAsync<GameObject>( bundle, path, context);
			// The context travels through the bundle request and comes back as the handler's
			// param.
			readyAsset.OnDone += OnAsyncByPassGameObjectOnDone;
		}

		private void OnAsyncByPassGameObjectOnDone( AssetBundleAsync obj, object param )
		{
			// Instantiate and report to the caller when the prefab is ready
			GameObject newGameObject = GameObject.Instantiate( obj.GetAsset<GameObject>() );
			GameObjectAsyncTask.AsyncContext context = (GameObjectAsyncTask.AsyncContext)param;
			if( context.Callback != null )
			{
				// With a callback present, a cancelled instance is handed to the callback together
				// with the flag, and this method does not destroy it.
				context.Callback( newGameObject, _cancelled, context.Param );
			}
			else if( _cancelled == true )
			{
				GameObject.Destroy( newGameObject );
			}
			if( _cancelled == false )
			{
				_result = newGameObject;
				if( OnLoaded != null )
				{
					OnLoaded( newGameObject, context.UserTag );
				}
			}
		}

		//---- Constructor 2 ------------------------------------------------------
		/// <summary>
		/// 	Using pool!
		/// </summary>
		internal GameObjectAsyncTask( GameObjectPool pool, bool forceNoPooling, object param, object userTag, ReadyAssetDelegate readyCallback )
		{
			// Setup the context
			GameObjectAsyncTask.AsyncContext context = new GameObjectAsyncTask.AsyncContext();
			context.UserTag = userTag;
			context.Param = param;
			context.Callback = readyCallback;

			// The pool calls OnAsyncGameObjectOnDone with the context, and forceNoPooling is
			// passed through to the pool.
			pool.RequestPrefabAsync( forceNoPooling, context, OnAsyncGameObjectOnDone );
		}
		

		private void OnAsyncGameObjectOnDone( GameObject newGameObject, object param )
		{
			// Report to the caller when the prefab is ready
			GameObjectAsyncTask.AsyncContext context = (GameObjectAsyncTask.AsyncContext)param;
			// Unlike the bundle path, this handler never destroys the object when the task is
			// cancelled.
			if( context.Callback != null )
			{
				context.Callback( newGameObject, _cancelled, context.Param );
			}
			if( _cancelled == false )
			{
				_result = newGameObject;
				if( OnLoaded != null )
				{
					OnLoaded( newGameObject, context.UserTag );
				}
			}
		}



	}
}
