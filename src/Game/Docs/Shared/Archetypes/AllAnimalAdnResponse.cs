/*
 * Wraps a string-keyed dictionary of AnimalAdn entries. The constructor creates it empty, so
 * AdnInformation is not null unless a caller assigns null.
 */
using System;
using System.Collections.Generic;

namespace Game.Docs.Shared.Archetypes
{
    [Serializable]
    public class AllAnimalAdnResponse
    {
        private Dictionary<string,AnimalAdn> _adnInfo;

        public AllAnimalAdnResponse()
        {
            _adnInfo = new Dictionary<string,AnimalAdn>();
        }

        public Dictionary<string,AnimalAdn> AdnInformation
        {
            get { return _adnInfo; }
            set { _adnInfo = value; }
        }
    }
}
