/*
 * Free-list pool of T objects that also tracks arrays handed out, with _allocCount counting
 * objects and arrays still held by callers. Init must run before GetObject or ReleaseObject, which
 * use _pool without a null check; End clears everything.
 */
namespace Framework.Containers
{
	using System;
	using System.Collections.Generic;
    using System.Diagnostics;

	class DynamicPool<T> : IDynamicPool where T : new()
	{
		private List<object> _pool = null;
		private List<object> _arrays = new List<object>();
		private int _allocCount = 0;
		private Type _factoryType = null;

		public Type FactoryType
		{
			get 
			{
				return _factoryType;
			}
		}

		internal void Init( Type type )
		{
			_factoryType = type;
			_pool = new List<object>(2);
			_allocCount = 0;
		}
		public void End()
		{
			if( _pool != null )
			{
				_pool.Clear();
				_pool = null;
			}
			_arrays.Clear();
			_allocCount = 0;
			_factoryType = null;
		}

		internal T GetObject()
		{
			if( _pool.Count == 0 )
			{
				// An empty pool is refilled with as many new objects as the list's current
				// capacity, which is 2 right after Init.
				for( int n=0; n<_pool.Capacity; n++ )
				{
					_pool.Add( new T() );
				}			
			}

			T item = (T)_pool[_pool.Count-1];
			_pool.RemoveAt( _pool.Count-1 );

			_allocCount++;

			return item;
		}

		public bool CheckObject( object obj )
		{
			return true;
		}

		public void ReleaseObject( object obj )
		{
			// An object already in the free list is not added twice, so a repeated release does
			// not lower the count again.
			if( _pool.Contains( (T)obj ) == false )
			{
				_pool.Add((T)obj);
				_allocCount--;
			}
		}

		/// <summary>
		/// Arrays are tracked in their own list, apart from the free objects.
		/// </summary>
		internal T[] GetArray( int count )
		{
			T[] array = new T[count];
			_arrays.Add( array );
			_allocCount++;
			return array;
		}

		public void ReleaseArray( object obj )
		{
			if( _arrays.Contains( obj ) == true )
			{
				_arrays.Remove( obj );
				_allocCount--;
			}
		}
		
		public void _Dump()
		{
			return;
		}

		private string _GetCallStack()
        {
            StackTrace stackTrace = new StackTrace();
            string[] lines = stackTrace.ToString().Split('\n');
            string callStack = string.Empty;
            // The first three stack lines are skipped and the rest are joined with no separator.
            for( int i = 3; i < lines.Length; ++i )
            {
                callStack += lines[i];
            }
            return callStack;
        }
	}

}
