/*
 * Lets listeners subscribe to create and release notifications. OnCreate and OnRelease raise them,
 * and do nothing when no listener is attached.
 */
using UnityEngine;

namespace Framework.Logic.Objects
{
	public class GameObjectPoolEvents
	{
		public delegate void OnCreateDelegate();
		public event OnCreateDelegate OnCreateEvent;
		
		public delegate void OnReleaseDelegate();
		public event OnReleaseDelegate OnReleaseEvent;
		
		public void OnCreate()
		{
			if(OnCreateEvent != null)
				OnCreateEvent();
		}
		
		public void OnRelease()
		{
			if(OnReleaseEvent != null)
				OnReleaseEvent();
		}
		
	}
}
