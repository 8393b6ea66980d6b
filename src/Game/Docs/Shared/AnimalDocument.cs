/*
 * Stores two breeding tables keyed by animal id: the partners each animal can breed with and their
 * breed times, and the child id that results from each father and mother pair.
 * AreAnimalsCompatible reads the first table. GetChildFor and GetAnimalIdsHaveCross read the
 * second, and the latter resolves each child id against the ArchetypeDB document from the
 * DocumentService singleton.
 */
namespace Game.Docs.Shared {
    using UnityEngine;
    using System.Collections.Generic; 
    using System;
    using Framework.IO.DocumentService;
    using Game.Docs.Shared.Archetypes;
    using Framework.Utils.Patterns;
    using Framework.Containers;

    [Serializable]
    public class AnimalDocument : Document {

        #region Nested Clases

        /// <summary>
        /// One partner entry, holding the partner's animal id and the breed time for that pairing.
        /// </summary>
        [Serializable]
        public class BreedCompatibility {
            public string Animal { get; set; }
            public int TimeToBreed { get; set; }
        }

        [Serializable]
        public class HybridData {
            public string Father { get; set; }
            public string Mother { get; set; }
            public int FatherFreed { get; set; }
            public int MotherFreed { get; set; }

            /// <summary>
            /// The match ignores order, since each id only has to equal either parent; two equal
            /// ids that both match the father also pass.
            /// </summary>
            public bool AreParents(string animal1Id, string animal2Id) {
                return (String.Equals(animal1Id, this.Father) || String.Equals(animal1Id, this.Mother)) &&
                       (String.Equals(animal2Id, this.Father) || String.Equals(animal2Id, this.Mother));
            }
        }

        #endregion

        #region Members

        private SerializableDictionary<string, List<BreedCompatibility> > _compatibilityData = new SerializableDictionary<string, List<BreedCompatibility> >();
        private SerializableDictionary<string, HybridData> _childrenData = new SerializableDictionary<string, HybridData>();

        #endregion

        #region Properties

        public SerializableDictionary<string, List<BreedCompatibility> > CompatibilityData {
            get { return _compatibilityData; }
            set { _compatibilityData = value; }
        }

        public SerializableDictionary<string, HybridData> ChildrenData {
            get{ return _childrenData ; }
            set{ _childrenData = value; }
        }

        #endregion
        #region Public Methods

        /// <summary>
        /// Returns the breed time of the first entry for animal2Id in animal1Id's list, or 0 when
        /// there is no list or no such entry, so 0 also means not compatible. The lookup runs in
        /// one direction only.
        /// </summary>
        public int AreAnimalsCompatible(string animal1Id, string animal2Id) {
            List<BreedCompatibility> animal1Compat = new List<BreedCompatibility>();
            if(_compatibilityData.TryGetValue(animal1Id,out animal1Compat)) {
                foreach(BreedCompatibility animalComp in animal1Compat) {
                    if(animalComp.Animal == animal2Id) {
                        return animalComp.TimeToBreed;
                    }

                }

            }
    
            return 0;                      
        }

        /// <summary>
        /// Only equality of the two ids is tested; the compatibility table is not consulted.
        /// </summary>
        public bool CanAnimalsBreed(string animalId, string animalToBreedId) {
            return String.Equals(animalId,animalToBreedId);
        }

        /// <summary>
        /// Equal ids return that same id. Otherwise the first child whose parents match is
        /// returned, in dictionary enumeration order, and null or empty input or no match yields an
        /// empty string.
        /// </summary>
        public string GetChildFor(string animal1Id, string animal2Id) {

            if (!string.IsNullOrEmpty(animal1Id) && !string.IsNullOrEmpty(animal2Id) )
            {
                if(animal1Id == animal2Id) {
                    return animal1Id;
                }

                foreach(string key in _childrenData.Keys) {
                    HybridData hybridD = _childrenData[key];
                    if(hybridD.AreParents(animal1Id ,animal2Id)) {
                        return key;
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Child ids with no entry in the archetype database are skipped.
        /// </summary>
        public List<AnimalArchetype> GetAnimalIdsHaveCross() {
            List<AnimalArchetype> animalarchetypeWithStuff = new List<AnimalArchetype>();
            ArchetypeDatabase ArquetipoDB = Singleton<DocumentService>.Instance.GetDocument<ArchetypeDatabase>("ArchetypeDB");
            foreach(string key in _childrenData.Keys) {
                AnimalArchetype ArquetipoTemp; 
                if(ArquetipoDB.Animals.TryGetValue(key,out ArquetipoTemp)){
                    animalarchetypeWithStuff.Add(ArquetipoTemp);
                }
            }
            return animalarchetypeWithStuff;
        }
        #endregion



    }

}
