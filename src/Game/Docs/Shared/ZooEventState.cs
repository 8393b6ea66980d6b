/*
 * Tracks the zoo's running event together with the id and time of the last one. From these and the
 * mission archetype's cooldown, it decides whether a new event may start.
 */
using System;

using UnityEngine;
using Newtonsoft.Json;

namespace Game.Docs.Shared
{
	[Serializable]
	public class ZooEventState
	{
		private string _lastEventId = string.Empty;
		private DateTime _lastEventDate = DateTime.MinValue;

		private	MissionInstance	_currentEvent = null;

		/// <summary>
		/// Excluded from JSON, unlike LastEventId and LastEventDate.
		/// </summary>
		[JsonIgnore]
		public MissionInstance CurrentEvent
        {
			get
            {
				return _currentEvent;
            }
			set				
			{ 
				if(value != null)
                {

                }
				_currentEvent = value;
			}
		}


		public string LastEventId
		{
			get { return _lastEventId; }
			set { _lastEventId = value; }
		}

		public DateTime LastEventDate
		{
			get { return _lastEventDate; }
			set { _lastEventDate = value; }
		}


		/// <summary>
		/// True only with no running event and either no previous id or a previous mission found in
		/// the ArchetypeDB document whose EventCooldown seconds have passed since LastEventDate. An
		/// id missing from Missions leaves the result false.
		/// </summary>
		public bool CanStartEvent()
        {
			if (_currentEvent == null)
			{
				if (!string.IsNullOrEmpty(_lastEventId))
				{
					ArchetypeDatabase database = Framework.Utils.Patterns.Singleton<Framework.IO.DocumentService.DocumentService>.Instance.GetDocument<ArchetypeDatabase>("ArchetypeDB");

					Game.Docs.Shared.Archetypes.Missions.MissionArchetype missionArchetype = null;

					if (database.Missions.TryGetValue(_lastEventId, out missionArchetype))
					{
						TimeSpan eventCooldown = TimeSpan.FromSeconds(missionArchetype.EventCooldown);

						if (TimeSpanGame.Now() > _lastEventDate + eventCooldown)
						{
							return true;
						}
					}
				}
				else
				{
					return true;
				}
			}

			return false;
        }

    }
}
