/*
 * Extends a building with the ids of the habitats it improves, kept free of duplicates by the add
 * method, and asks the board singleton to recompute decoration bonuses on each deploy, after the
 * base deployment.
 */
using System.Collections.Generic;
using System;

namespace Game.Docs.Shared
{
	/// <summary>
	/// Binding Document
	/// </summary>
	[System.Serializable]
	public class DecorationInstance : BuildingInstance
	{
		private List<Guid> _habitatsImproved = new List<Guid>();

		public List<Guid> HabitatsImproved 
		{
			get { return _habitatsImproved; }
			set { _habitatsImproved = value; }
		}

		/// <summary>
		/// A null habitat throws on Id access; adding an id already present changes nothing.
		/// </summary>
		public void AddHabitatImproved(HabitatInstance habitatInstance)
		{
			if(!_habitatsImproved.Contains(habitatInstance.Id))
			{
				_habitatsImproved.Add(habitatInstance.Id);
			}
		}

		public void RemoveHabitatImproved(HabitatInstance habitatInstance)
		{
			if(_habitatsImproved.Contains(habitatInstance.Id))
			{
				_habitatsImproved.Remove(habitatInstance.Id);
			}
		}

		public override void Deploy ()
		{
			base.Deploy ();
			Framework.Utils.Patterns.Singleton<BoardBehaviour>.Instance.UpdateDecorationBonuses();
		}

		public void ClearHabitatsImproved()
		{
			_habitatsImproved.Clear();
		}
	}
}
