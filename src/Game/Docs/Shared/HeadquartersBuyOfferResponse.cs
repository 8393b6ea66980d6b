/*
 * Carries the result of buying a headquarters offer: the instance created, the final fuel and DNA
 * amounts, a DNA archetype id and the offer type.
 */
using System;
using Game.Docs.Shared.Archetypes;
using Newtonsoft.Json;

namespace Game.Docs.Shared
{
    [Serializable]
    public class HeadquartersBuyOfferResponse
    {
        #region Public Properties

        public ArchetypeInstance instanceCreated;
        public int finalFuel;
        public int finalDna;
        public string dnaArchetypeId;
        public HeadquartersOffer.OfferType tOffer;

        #endregion
    }
}
