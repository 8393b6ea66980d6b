/*
 * Records a player's claims waiting to be collected from the genetic reserve, each pairing an
 * animal instance with a coin amount and a slot index, inside a document whose list is created
 * lazily on the first Add.
 */
using Framework.IO.DocumentService;
using Game.Docs.Shared;
using System;
using System.Collections.Generic;

namespace Game.Docs.Shared
{
    [System.Serializable]
	public class GeneticReservePendingClaim
	{
		private AnimalInstance _animalInstance;
		private int _coins;
		private int _slot;

		public GeneticReservePendingClaim(AnimalInstance animal, int coins, int slot)
		{
			_animalInstance = animal;
            _coins = coins;
			_slot = slot;
		}

		public AnimalInstance Animal
		{
			get { return _animalInstance; }
			set { _animalInstance = value; }
		}

        public int Coins
        {
            get { return _coins; }
            set { _coins = value; }
        }

        public int Slot
        {
            get { return _slot; }
            set { _slot = value; }
        }
	}

    [System.Serializable]
    public class GeneticReservePendingClaims : Document
    {
        /// <summary>
        /// Null until the first Add or an assignment, so readers of PendingClaims must handle null.
        /// </summary>
        private List<GeneticReservePendingClaim> _pendingClaims; //status not needed since we use one doc per user

		public List<GeneticReservePendingClaim> PendingClaims
		{
			get
			{
				return _pendingClaims;
			}
			set
			{
				_pendingClaims = value;
			}
		}

		/// <summary>
		/// Appends without a duplicate check, so the same claim can be added twice.
		/// </summary>
		public void Add(GeneticReservePendingClaim claim)
		{
			if(_pendingClaims == null)
			{
				_pendingClaims = new List<GeneticReservePendingClaim>();
			}
			_pendingClaims.Add(claim);
		}

    }
}
