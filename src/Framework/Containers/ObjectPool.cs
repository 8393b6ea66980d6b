/*
 * Keeps reusable class instances in a queue and lists the ones handed out. When a request finds
 * the queue empty, it allocates as many more as are currently out, so with nSize 4 the fifth
 * request adds 4.
 */
using System;
using System.Collections.Generic;

namespace Framework.Containers
{
	public class ObjectPool<T> : IObjectPool where T : class, new ()
	{
		private List<T> _Allocated = null;
		private Queue<T> _Pool = null;
		
		public ObjectPool (int nSize)
		{
			_Pool = new Queue<T> (nSize);
			_Allocated = new List<T> (nSize);
			
			Allocate (nSize);
		}
		
		int IObjectPool.GetEffectiveSize ()
		{
			return _Allocated.Count;
		}
		
		public void Alloc (int count)
		{
			for (int i = 0; i < count; i++)
			{
				T obj = new T ();
				_Pool.Enqueue (obj);
			}
		}
		
		public T RequestElement ()
		{
			// With an empty queue and nothing handed out, as after constructing with 0, nothing is
			// allocated and Dequeue throws.
			if (_Pool.Count == 0)
			{
				Allocate (_Allocated.Count);
			}
			T nextElement = _Pool.Dequeue ();
			_Allocated.Add (nextElement);
			
			return nextElement;
		}
		
		public bool RemoveElement (object obj)
		{
			// Only an element currently handed out is requeued, and the result is true in every
			// case.
			if (_Allocated.Remove (obj as T))
			{
				_Pool.Enqueue (obj as T);
			}
			
			return true;
		}
		
		public void Allocate (int nElements)
		{
			for (uint i = 0; i < nElements; i++)
			{
				T obj = new T ();
				_Pool.Enqueue (obj);
			}
		}
	}
}
