/*
 * Holds every instance created from one prefab path and tracks free instances by index. _elements
 * keeps the objects, _indexTable is a stack of indices free for reuse, and _indexTableNull queues
 * indices whose object was destroyed so the next new instance fills that slot. A request pops the
 * top free index, first creating and pushing a new instance when none is free or pooling is
 * refused; a release pushes the index back. Init must run before any other member.
 */
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using Framework.Utils.Patterns;
using Framework.IO;

namespace Framework.Containers
{
	public sealed class GameObjectPool
	{
		public delegate void AsyncRequestDelegate(GameObject gameObject, object param);

		private struct AsyncContext
		{
			public object Param;
			public AsyncRequestDelegate AsyncCallback;
		}

		private static readonly string OnInstantiateMethod = "OnPoolInstantiate";
		private static readonly string OnReleaseMethod = "OnPoolRelease";

		private string _prefabPath;
		private string _bundle;
		private List<GameObject> _elements;
		private List<int> _indexTable;
		private Queue<int> _indexTableNull;
		private int _instances;

		public GameObjectPool()
		{
		}

		public void Init(string bundle, string prefabPath)
		{
			_instances = 0;
			_prefabPath = prefabPath;
			_bundle = bundle;
			_elements = new List<GameObject>(16);
			_indexTable = new List<int>();
			_indexTableNull = new Queue<int>();
		}

		public void End()
		{
			_instances = 0;
			_elements = null;
			_indexTable = null;
			_indexTableNull = null;
		}
		
		public GameObject RequestPrefab(bool forceNoPooling = false)
		{
			GameObject retval = null;
			// Example: elements [A, B] with free stack [1] return B. With an empty stack, a new C
			// goes to index 2, or into a queued destroyed slot, and its index is pushed and popped
			// again at once.
			if(_indexTable.Count == 0 || forceNoPooling)
			{
				UnityEngine.Object asset = AssetBundleManager.Instance.LoadAsset<GameObject>(_bundle, _prefabPath);
				if (asset == null || (asset is GameObject) == false) return null;
				retval = GameObject.Instantiate(asset) as GameObject;

				if (_indexTableNull.Count > 0)
				{
					int index = _indexTableNull.Dequeue();
					_elements[index] = retval;
					_indexTable.Add(index);
				}
				else
				{
					_elements.Add(retval);
					_indexTable.Add(_elements.Count-1);
				}
			}

			int freeIndex = _indexTable[_indexTable.Count-1];
			_indexTable.RemoveAt(_indexTable.Count-1);
			retval = _elements[freeIndex];

			// A slot whose object was destroyed outside the pool yields null, and its index has
			// already been popped.
			if (retval == null)
				return null;

			retval.SetActive(true);
			retval.SendMessage(OnInstantiateMethod, null, SendMessageOptions.DontRequireReceiver);
			
			return retval;
		}

		public void RequestPrefabAsync(bool forceNoPooling, object param, AsyncRequestDelegate async)
		{
			// When a free instance exists, the callback runs synchronously. Otherwise the prefab
			// loads through AssetBundleManager and OnAsyncOnDone finishes the request.
			if(_indexTable.Count == 0 || forceNoPooling)
			{
				AsyncContext context = new AsyncContext();
				context.Param = param;
				context.AsyncCallback = async;

				AssetBundleAsync task = AssetBundleManager.Instance.LoadAssetAsync<GameObject>(_bundle, _prefabPath, context);
				task.OnDone += OnAsyncOnDone;
			}
			else
			{
				async(RequestPrefab(), param);
			}
		}

		public void InsertInstance(GameObject element)
		{
			// Example: the path "Units/Tank" gives the names Tank_00, Tank_01 and so on. The
			// instance is stored as in use, not as free.
			element.name = string.Format("{0}_{1:00}", Path.GetFileName(_prefabPath), _instances++);
			_elements.Add(element);
			element.SetActive(true);
			element.SendMessage(OnInstantiateMethod, null, SendMessageOptions.DontRequireReceiver);
		}

		public bool ReleaseElement(GameObject element)
		{
			// Matches by reference with a linear scan, and returns false for an object this pool
			// does not hold.
			for (int i = _elements.Count, j = 0; j < i; ++j)
			{
				if (_elements[j] == element)
				{
					element.SendMessage(OnReleaseMethod, null, SendMessageOptions.DontRequireReceiver);
					element.SetActive(false);
					_indexTable.Add(j);
					return true;
				}
			}

			return false;
		}

		public void ReleaseAll()
		{
			for (int i = _elements.Count, j = 0; j < i; ++j)
			{
				// Skips indices that are already free or emptied by destruction. Each Contains
				// call is a linear scan.
				if (!_indexTable.Contains(j) && !_indexTableNull.Contains(j))
				{
					_elements[j].SendMessage(OnReleaseMethod, null, SendMessageOptions.DontRequireReceiver);
					_elements[j].SetActive(false);
					_indexTable.Add(j);
				}
			}
		}

		public bool DestroyElement(GameObject element)
		{
			if (_elements != null)
			{
				for (int i = 0; i < _elements.Count; i++)
				{
					if (_elements[i] == element)
					{
						// The slot leaves the free stack and joins the destroyed queue. The list
						// entry is kept so the other indices stay valid.
						if (_indexTable.Contains(i))
						{
							_indexTable.Remove(i);
						}
						GameObject.Destroy(_elements[i]);
						_indexTableNull.Enqueue(i);
						return true;
					}
				}
			}
			return false;
		}

		public void DestroyAll()
		{
			if (_elements != null)
			{
				for(int i = 0; i < _elements.Count; i++)
				{
					if (_elements[i] != null)
						GameObject.Destroy(_elements[i]);
				}
				// Clearing every table makes indices start again from zero.
				_elements.Clear();
			}
			if (_indexTable != null)
				_indexTable.Clear();
			if (_indexTableNull != null)
				_indexTableNull.Clear();
		}
		
		public int GetReusableObjectCount()
		{
			if (_indexTable == null) return 0;
			return _indexTable.Count;
		}

		public void OnAsyncOnDone(AssetBundleAsync obj, object param)
		{
			// Stores the new instance the same way RequestPrefab does, but does not activate it.
			// The callback then receives it along with the caller's parameter.
			AsyncContext context = (AsyncContext)param;
			GameObject asset = obj.GetAsset<GameObject>();
			GameObject element = GameObject.Instantiate(asset);
			
			if (_indexTableNull.Count > 0)
			{
				int index = _indexTableNull.Dequeue();
				_elements[index] = element;
				_indexTable.Add(index);
			}
			else
			{
				_elements.Add(element);
				_indexTable.Add(_elements.Count-1);
			}

			int freeIndex = _indexTable[_indexTable.Count-1];
			_indexTable.RemoveAt(_indexTable.Count-1);
			element = _elements[freeIndex];
			
			if(element != null)
				element.SendMessage(OnInstantiateMethod, null, SendMessageOptions.DontRequireReceiver);

			context.AsyncCallback(element, context.Param);
		}

	}
}
