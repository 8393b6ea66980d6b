/*
 * One donation slot: the donated animal id, empty when vacant, plus expiry, unlock flag and coins.
 */
using System;

namespace Game.Docs.Shared
{
    [Serializable]
	public class DonateSlot
	{
		public Guid AnimalInstanceId = Guid.Empty;
		public System.DateTime TimeExpires = System.DateTime.Now;
		public bool bUnlocked;
        public int Coins;
	}		
}
