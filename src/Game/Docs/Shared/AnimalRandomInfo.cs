/*
 * Holds one entry for a weighted random animal draw: an archetype id and an integer weight that
 * DailyRewards.GetAnimalRandom sums and walks cumulatively.
 */
using Framework.IO.DocumentService;
using UnityEngine;
using System;

namespace Game.Docs.Shared
{
	[System.Serializable]
	public class AnimalRandomInfo
	{
		private string _animalArchetypeId;
		private int _probability;


		public AnimalRandomInfo()
		{

		}

		public string AnimalArchetypeId
		{
			get
				{
					return _animalArchetypeId;
				}
				set
				{
					_animalArchetypeId = value;
				}
		}	
		public int Probability
		{
			get
			{
				return _probability;
			}
			set
			{
				_probability = value;
			}
		}
	}
}
