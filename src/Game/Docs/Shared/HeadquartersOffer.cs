/*
 * Describes one headquarters shop offer (type, ID, quantity and consumed flag) and prices it.
 * GetBaseCost picks the price by offer type from archetype and global data, and GetCost applies
 * the ZooDB headquarters discount to it, rounding down.
 */
using System;
using Framework.Utils.Patterns;
using Framework.IO.DocumentService;
using Game.Docs.Shared.Archetypes;
using Newtonsoft.Json;

namespace Game.Docs.Shared
{
	[Serializable]
	public class HeadquartersOffer
	{
		#region OfferType Enum

		public enum OfferType {
			Animal,
			Decoration,
			Dna,
			Fuel,
			/// <summary>
			/// The constructor default, held until CreateRandomOffer assigns a rolled type.
			/// </summary>
			None
		}

		#endregion
        #region Public Fields

        public OfferType offerType;
		public string ID;
		public int quantity;
		public bool consumed;

        #endregion

        #region Constructor

        public HeadquartersOffer()
		{
			offerType = OfferType.None;
			ID = string.Empty;
			quantity = 0;
			consumed = false;
		}

        #endregion

        #region Public Methods

        /// <summary>
        /// k_discount is a fraction and the result is floored: price 250 with 0.2 gives 200, and
        /// price 99 with 0.15 gives floor(84.15) = 84.
        /// </summary>
        public static float ApplyDiscount(float price, float k_discount)
        {
            return (float)Math.Floor((1 - k_discount) * price);
        }

		/// <summary>
		/// Gets the cost with discount applied.
		/// </summary>
		/// <returns>The cost, discounted if necessary.</returns>
		public Currency GetCost()
		{
			ZooDatabase zooDB = Framework.Utils.Patterns.Singleton<DocumentService>.Instance.GetDocument<ZooDatabase>("ZooDB");
			float k_Discount = zooDB.GlobalParams[GameConstants.StrHeadquartersDiscount];

			// Both fields are discounted; the one the offer type leaves unset is discounted from
			// its initial value.
			Currency cost = GetBaseCost();
            cost.Coins = ApplyDiscount(cost.Coins, k_Discount);
            cost.PremiumCoins = ApplyDiscount(cost.PremiumCoins, k_Discount);
			return cost;
		}

		/// <summary>
		/// Gets the cost without discount.
		/// </summary>
		/// <returns>The cost, not discounted.</returns>
		public Currency GetBaseCost()
		{
			Currency cost = new Currency();
			ArchetypeDatabase archDB = Framework.Utils.Patterns.Singleton<DocumentService>.Instance.GetDocument<ArchetypeDatabase>("ArchetypeDB");

			// Animals cost their own coin price when common or in their own biome, and
			// OtherBiomaCost otherwise. Decorations cost their coin price. Dna converts quantity
			// to premium coins through AnimalAdn. Fuel costs k_ticketsPerBarrel × quantity premium
			// coins. None sets no price.
			switch(offerType) {
			case OfferType.Animal:
				AnimalArchetype archAnimal = archDB.Archetypes[ID] as AnimalArchetype;
				// Cost depends on biome
				if (archAnimal.IsCommonBioma || archAnimal.IsOwnBioma)
				{
                    cost.Coins = archAnimal.Cost.Coins;
				}
				else
				{
                    cost.Coins = archAnimal.OtherBiomaCost.Coins;
				}
				break;
			case OfferType.Decoration:
				UpgradeableArchetype archDecoration = archDB.Archetypes[ID] as UpgradeableArchetype;
                cost.Coins = archDecoration.Cost.Coins;
				break;
            case OfferType.Dna:
                cost.PremiumCoins = AnimalAdn.GetPremiumCoinsForDna(quantity, Singleton<BoardBehaviour>.Instance.ZooDatabase.GetGlobalParam(GameConstants.StrDnaToTicketConversion));
				break;
			case OfferType.Fuel:
				cost.PremiumCoins = RescueTeamInstance.k_ticketsPerBarrel * quantity;
				break;
            }
			return cost;
		}

        #endregion
    }
}
