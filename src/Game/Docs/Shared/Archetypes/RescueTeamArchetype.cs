/*
 * Describes a rescue team building: a list of animals it can award, each with an integer
 * probability, and a helper that lists their ids.
 */
using System;
using System.Collections.Generic;
using Game;
using Framework.IO.DocumentService;
using Game.Docs.Shared.Archetypes;

namespace Game.Docs.Shared.Archetypes
{
	[Serializable]
	public class RescueTeamAnimalReward
	{
		private string _animalId;
		private int _probability;

		public RescueTeamAnimalReward()
		{
			
		}

		public string AnimalId
		{
			get { return _animalId; }
			set { _animalId = value; }
		}

		public int Probability
		{
			get { return _probability; }
			set { _probability = value; }
		}

	}

	[Serializable]
	public class RescueTeamArchetype : BuildingArchetype
	{
		/// <summary>
		/// The constructor does not create this list, so it stays null until the AnimalRewards
		/// setter runs.
		/// </summary>
		private List<RescueTeamAnimalReward> _animalRewards;
	
		

		public RescueTeamArchetype()
		{
			
		}



		public List<RescueTeamAnimalReward> AnimalRewards
		{
			get { return _animalRewards; }
			set { _animalRewards = value; }
		}

		public List<string> GetAnimalRewardsIds()
		{
			// Copies the ids in list order and keeps duplicates. A null reward list throws
			// NullReferenceException.
			var ids = new List<string>();
			foreach (var rwd in _animalRewards)
			{
				ids.Add(rwd.AnimalId);
			}
			return ids;
		}

		
	}
}
