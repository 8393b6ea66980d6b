/*
 * Keeps a list of offers and chooses which one is active. ActiveOffer returns null until
 * PickActiveOffer has run.
 */
using System.Collections.Generic;
using Framework.IO.DocumentService;

namespace Game.Docs.Shared.Archetypes
{
	public class OffersList : Document
	{
		/// <summary>
		/// Null until the List setter assigns it.
		/// </summary>
		private List<OfferArchetype> _list;

		private OfferArchetype _activeOffer;

        public OffersList()
		{
		}		

        public List<OfferArchetype> List
        {
            get { return _list; }
            set { _list = value; }
        }

        public OfferArchetype ActiveOffer {
            get { return _activeOffer; }
        }

        public void PickActiveOffer() {
            // Takes the first offer in list order. A null list throws NullReferenceException, and
            // an empty one throws ArgumentOutOfRangeException.
            _activeOffer = _list[0]; 
        }

        private bool CheckTutorialCondition() {
        	return true;
        }

        private bool CheckMissingBiomaAnimalsCondition( BiomaType biomaType) {
        	return true;
        }

        private bool CheckMissingAnimalsCommonAndBioma() {
        	return true;
        }

        private bool CheckAdnCenterUnlocked() {
        	return true;
        }

        private int CheckNumAnimals(string archetypeId) {
        	int numAnimals = 0;

        	return  numAnimals;
        }
    }
}
