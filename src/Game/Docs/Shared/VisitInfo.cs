/*
 * Keeps the last zoo visit time and the list of visiting user ids; that list may be null, and the
 * count and lookup members treat a null list as empty.
 */
using System;
using System.Collections.Generic;


namespace Game.Docs.Shared
{
	[System.Serializable]
	public class VisitInfo 
	{
		private DateTime _lastZooVisitDate;
		private List<System.Guid> _usersVisited;

		public DateTime LastZooVisitDate
		{
			get { return _lastZooVisitDate; }
			set { _lastZooVisitDate = value; }
		}

		public List<System.Guid> UsersVisited
		{
			get { return _usersVisited; }
			set { _usersVisited = value; }
		}

		public int UsersVisitedCount
		{
			get { return (_usersVisited != null) ? _usersVisited.Count : 0; }
		}

		public bool IsUserVisited(System.Guid visitorGuid)
		{
			return (_usersVisited != null) ? _usersVisited.Contains(visitorGuid) : false;
		}

	}
}
