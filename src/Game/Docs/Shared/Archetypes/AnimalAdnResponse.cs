/*
 * Wraps a single AnimalAdn, which the constructor creates so AdnInformation starts non-null.
 */
using System;

namespace Game.Docs.Shared.Archetypes
{
    [Serializable]
	public class AnimalAdnResponse
    {
        private AnimalAdn _adnInfo;

        public AnimalAdnResponse()
        {
            _adnInfo = new AnimalAdn();
        }

        public AnimalAdn AdnInformation
        {
            get { return _adnInfo; }
            set { _adnInfo = value; }
        }
    }
}
