/*
 * Gives one completion interface over three sources: an already loaded asset, an already loaded
 * array, or a pending AssetBundleRequest. The owner must call Update repeatedly. It raises OnDone
 * once, on the first call for loaded sources or the first call after the request is done, and then
 * sets Finished. The getters read whichever source was supplied.
 */
using System;
using System.Linq;
using UnityEngine;
namespace Framework.IO
{
	public class AssetBundleAsync
	{
		public delegate void DoneDelegate( AssetBundleAsync obj , object param);
		/// <summary>
		/// Handlers added after the completing Update are never called.
		/// </summary>
		public event DoneDelegate OnDone;

		bool _finished;
		public bool Finished { get { return _finished; } }

		UnityEngine.Object	_singleFinal = null;
		UnityEngine.Object[]	_arrayFinal = null;
		UnityEngine.AssetBundleRequest _request;
		object	_param;

		public AssetBundleAsync( UnityEngine.Object asset , object param )
		{
			_param = param;
			_finished = false;
			_singleFinal = asset;
		}
		public AssetBundleAsync( UnityEngine.Object[] array , object param )
		{
			_param = param;
			_finished = false;
			_arrayFinal = array;
		}
		public AssetBundleAsync( AssetBundleRequest request , object param )
		{
			_param = param;
			_finished = false;
			_request = request;
		}

		/// <summary>
		/// The single asset loaded, or the first of an array; null while a request is not done.
		/// </summary>
		public T GetAsset<T>() where T : UnityEngine.Object
		{
			// A single asset of the wrong type gives null rather than falling through to the other
			// sources.
			if( _singleFinal != null )
			{
				return _singleFinal as T;
			}
			if( _arrayFinal != null )
			{
				return _arrayFinal.OfType<T>().FirstOrDefault();
			}
			if( _request != null && _request.isDone == true )
			{
				return _request.asset as T;
			}
			return null;
		}

		public T[] GetAllAssets<T>() where T : UnityEngine.Object
		{
			// A single-asset wrapper returns null, not a one-element array.
			if( _singleFinal != null)
			{
				return null;
			}
			if( _arrayFinal != null )
			{
				return _arrayFinal.OfType<T> ().ToArray();
			}
			if( _request != null )
			{
				if( _request.isDone == true )
				{
					var arrayTemp = _request.allAssets;
					return arrayTemp.OfType<T> ().ToArray();
				}
				else
					return null;
			}
			return null;
		}

		/// <summary>
		/// If the constructor got null, no branch matches, so OnDone never fires and Finished stays
		/// false.
		/// </summary>
		public void Update()
		{
			if( _finished == false)
			{
				if( _singleFinal != null )
				{
					if( OnDone != null)
						OnDone( this , _param );
					// Finished is set after OnDone, so it still reads false inside a handler.
					_finished = true;
				}
				else if( _arrayFinal != null )
				{
					if( OnDone != null)
						OnDone( this , _param );
					_finished = true;
				}
				else if( _request != null )
				{
					if( _request.isDone == true )
					{
						if( OnDone != null)
							OnDone( this , _param );
						_finished = true;
					}
				}

			}
		}
	}
}
