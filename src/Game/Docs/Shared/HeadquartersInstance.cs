/*
 * Keeps the headquarters shop state: the current offers and the last refresh time. GenerateOffers
 * replaces the list with k_maxOffers offers, each built by CreateRandomOffer. That method rolls an
 * offer type from fixed weights, lets FillOffer set ID and quantity, and repeats until the offer
 * passes IsValidOffer and does not match one already in the list. Offer data comes from the
 * ArchetypeDB document and the BoardBehaviour singleton, so both must be available before
 * generating.
 */
using System;
using System.Collections.Generic;
using Framework.Utils.Patterns;
using Framework.IO.DocumentService;
using Game.Docs.Shared.Archetypes;
using Newtonsoft.Json;
using System.Linq;

namespace Game.Docs.Shared
{
    [Serializable]
    public class HeadquartersInstance : BuildingInstance
    {
        #region Private Fields

        /// <summary>
        /// Number of offers GenerateOffers creates per call.
        /// </summary>
        [NonSerialized]
        public const int k_maxOffers = 6;
        /// <summary>
        /// Used as cumulative thresholds in CreateRandomOffer: below 0.3 gives Animal, below 0.6
        /// Decoration, below 0.75 Dna, and anything else Fuel, with weights summing to 1.
        /// </summary>
        private const float k_animalChance = 0.3f;
        private const float k_decorationChance = 0.3f;
        private const float k_dnaChance = 0.15f;
        private const float k_fuelChance = 0.25f;

        private DateTime _lastOfferRefresh;
        private List<HeadquartersOffer> _offers = new List<HeadquartersOffer>();

        #endregion

        #region Constructor

        public HeadquartersInstance() : base()
        {
            // Starts at DateTime.MinValue.
            _lastOfferRefresh = new System.DateTime();
        }

        #endregion

        #region Public Properties

        public DateTime LastOfferRefresh
        {
            get
            { return _lastOfferRefresh; }
            set
            { _lastOfferRefresh = value; }
        }

        public List<HeadquartersOffer> Offers
        {
            get { return _offers; }
            set { _offers = value; }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Generates a full set of unique and valid random offers.
        /// </summary>
        public void GenerateOffers()
        {
            // A fresh list each call, so duplicates are checked only against offers made in this
            // call. The Random seed is the current millisecond, so two calls in the same
            // millisecond produce the same offers.
            _offers = new List<HeadquartersOffer>();
            System.Random randomizer = new System.Random(System.DateTime.Now.Millisecond);

            for (int itOffer = 0; itOffer < k_maxOffers; itOffer++)
            {
                HeadquartersOffer offer = new HeadquartersOffer();
                CreateRandomOffer(offer, randomizer);

                _offers.Add(offer);
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// The same offer object is reused across retries, and each pass overwrites its type, ID
        /// and quantity.
        /// </summary>
        private void CreateRandomOffer(HeadquartersOffer offer, System.Random r)
        {
            // Get archetypes and other data
            ArchetypeDatabase archDB = Framework.Utils.Patterns.Singleton<DocumentService>.Instance.GetDocument<ArchetypeDatabase>("ArchetypeDB");
            AnimalDocument animalDoc = Framework.Utils.Patterns.Singleton<BoardBehaviour>.Instance.AnimalDoc;

            List<AnimalArchetype> animalArchetypes = archDB.Animals.Values.ToList();
            List<DecorationArchetype> decorationArchetypes = archDB.Decorations.Values.ToList();
            List<string> possibleParentsID = AnimalAdn.GetPossibleParents();

            // Find a valid offer
            do
            {
                // Find a new offerType
                var randValue = (float)r.NextDouble();
                // Example: a roll of 0.65 fails the 0.3 and 0.6 tests and passes the 0.75 test,
                // giving Dna.
                if (randValue < k_animalChance)
                {
                    offer.offerType = HeadquartersOffer.OfferType.Animal;
                }
                else if (randValue < k_animalChance + k_decorationChance)
                {
                    offer.offerType = HeadquartersOffer.OfferType.Decoration;
                }
                else if (randValue < k_animalChance + k_decorationChance + k_dnaChance)
                {
                    offer.offerType = HeadquartersOffer.OfferType.Dna;
                }
                else
                {
                    offer.offerType = HeadquartersOffer.OfferType.Fuel;
                }

                // Fill the rest of the offer
                FillOffer(offer, animalArchetypes, decorationArchetypes, possibleParentsID, r);
            }
            while (AlreadyOffered(offer) || !IsValidOffer(offer));
        }

        /// <summary>
        /// Animal and Decoration pick a uniformly random archetype with quantity 1. Fuel uses ID
        /// "FUEL" and quantity 1 to 6, since Next's upper bound is exclusive. Dna picks a possible
        /// parent id with quantity 100. An empty list makes Next(0, 0) return 0, and the indexing
        /// then throws ArgumentOutOfRangeException.
        /// </summary>
        private void FillOffer(HeadquartersOffer offer, List<AnimalArchetype> animals, List<DecorationArchetype> decorations, List<string> parents, System.Random r)
        {
            if (offer.offerType == HeadquartersOffer.OfferType.Animal)
            {
                var i = r.Next(0, animals.Count);
                offer.ID = animals[i].Id;
                offer.quantity = 1;
            }
            else if (offer.offerType == HeadquartersOffer.OfferType.Decoration)
            {
                var i = r.Next(0, decorations.Count);
                offer.ID = decorations[i].Id;
                offer.quantity = 1;
            }
            else if (offer.offerType == HeadquartersOffer.OfferType.Fuel)
            {
                offer.ID = "FUEL";
                // Random quantity between [1,6]
                var q = r.Next(1, 7);
                offer.quantity = r.Next(1, 7);
            }
            else if (offer.offerType == HeadquartersOffer.OfferType.Dna)
            {
                var i = r.Next(0, parents.Count);
                offer.ID = parents[i];
                offer.quantity = 100;
            }

        }

        /// <summary>
        /// A duplicate means the same type and ID. Every fuel offer has ID "FUEL", so a set holds
        /// at most one fuel offer.
        /// </summary>
        private bool AlreadyOffered(HeadquartersOffer offer)
        {
            foreach (var uOffer in _offers)
            {
                if (uOffer.offerType == offer.offerType && uOffer.ID == offer.ID)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Animal offers reject three fixed ids and any id that is a key of
        /// AnimalDocument.ChildrenData. Decoration offers reject two fixed statue ids. Dna and Fuel
        /// offers are always accepted.
        /// </summary>
        private bool IsValidOffer(HeadquartersOffer offer)
        {
            if (offer.offerType == HeadquartersOffer.OfferType.Animal)
            {
                AnimalDocument animalDoc = Framework.Utils.Patterns.Singleton<BoardBehaviour>.Instance.AnimalDoc;
                return offer.ID != "Vakypandy" && offer.ID != "Trotuman" && offer.ID != "Wolf" && !animalDoc.ChildrenData.ContainsKey(offer.ID);
            }
            else if (offer.offerType == HeadquartersOffer.OfferType.Decoration)
            {
                return offer.ID != "TrotumanStatue" && offer.ID != "VakypandyStatue";
            }
            else
            {
                return true;
            }
        }

        #endregion
    }
}
