/*
 * Pairs an archetype id with a DNA point total and gathers the static DNA helpers. SpendAdnPoints
 * and GetPossibleParents read hybrid parentage from the Animal document. SpendAdnPoints also reads
 * current points from the ZooBoard and queues one task per parent instead of changing values
 * directly. GetPremiumCoinsForDna and GetDnaPerLevel are plain arithmetic on the factors they
 * receive.
 */
using System.Collections.Generic;
using Framework.Utils.Patterns;
using UnityEngine;
using Framework.Utils.Tasks;
using Framework.IO.DocumentService;
using Framework.Containers;
using System.Linq;
using Game.Docs.Shared.Archetypes;
using Game.Tasks;

namespace Game.Docs.Shared.Archetypes
{
    public class AnimalAdn
    {
        [SerializeField]
        private string _archetypeID;
        [SerializeField]
        private float _adnPoints;

        public AnimalAdn()
        {

        }

        public string ArchetypeID
        {
            get { return _archetypeID; }
            set { _archetypeID = value; }
        }

        public float AdnPoints
        {
            get { return _adnPoints; }
            set { _adnPoints = value; }
        }

        /// <summary>
        /// Does nothing for an animal not listed as a hybrid child. For a hybrid, each parent's
        /// value is its current AdnPoints minus the amount recorded as freed; for example, 50
        /// points with 20 freed gives 30. The father's task is queued before the mother's.
        /// </summary>
        public static void SpendAdnPoints(AnimalArchetype animalArchetype)
        {
            AnimalDocument animalDocument = DocumentService.Instance.GetDocument<AnimalDocument>("Animal");
            AnimalDocument.HybridData hybridDataHelper;
            if (animalDocument.ChildrenData.TryGetValue(animalArchetype.Id, out hybridDataHelper))
            {
                ZooBoard zooBoard = DocumentService.Instance.GetDocument<ZooBoard>("ZooBoard");
                float fatherSpent = zooBoard.AdnInfo[hybridDataHelper.Father].AdnPoints - hybridDataHelper.FatherFreed;
                float motherSpent = zooBoard.AdnInfo[hybridDataHelper.Mother].AdnPoints - hybridDataHelper.MotherFreed;
                SetAnimalAdnTask tskSetAdnFather = new SetAnimalAdnTask(hybridDataHelper.Father, fatherSpent);
                TaskManager.Instance.AddTask(tskSetAdnFather);
                SetAnimalAdnTask tskSetAdnMother = new SetAnimalAdnTask(hybridDataHelper.Mother, motherSpent);
                TaskManager.Instance.AddTask(tskSetAdnMother);
            }
        }

        /// <summary>
        /// Return all the animals that are parents of any hybrid
        /// </summary>
        public static List<string> GetPossibleParents()
        {
            AnimalDocument animalDocument = DocumentService.Instance.GetDocument<AnimalDocument>("Animal");
            // Used as a set: the value 1 is never read, and the ContainsKey checks keep a parent
            // shared by several hybrids from appearing twice.
            Dictionary<string, int> possibleParents = new Dictionary<string, int>();
            foreach (AnimalDocument.HybridData hybridData in animalDocument.ChildrenData.Values)
            {
                if (!possibleParents.ContainsKey(hybridData.Father))
                {
                    possibleParents[hybridData.Father] = 1;
                }
                if (!possibleParents.ContainsKey(hybridData.Mother))
                {
                    possibleParents[hybridData.Mother] = 1;
                }
            }
            return possibleParents.Keys.ToList<string>();
        }

        /// <summary>
        /// 1 ADN --> factorConversionDNATicket
        /// </summary>
        public static int GetPremiumCoinsForDna(int amount, float factorConversionDNATicket)
        {
            // The cast truncates toward zero; for example, amount 7 with factor 1.5 gives 10.5 and
            // returns 10.
            return (int)(amount * factorConversionDNATicket);
        }

        /// <summary>
        /// Tiered and cumulative. Levels up to 20 use factorTier3 linearly, including 0 and
        /// negative levels. Levels 21-25 and 26-30 add their tier factor per level on top of double
        /// the previous tier's top value, and level 31 adds one factorTier1 to double the level-30
        /// value. With tier3=1, tier2=2 and tier1=3, level 20 gives 20, 22 gives 44, 25 gives 50,
        /// 27 gives 106, 30 gives 115 and 31 gives 233. Levels above 31 return 0.
        /// </summary>
        public static float GetDnaPerLevel(int level, float factorTier1, float factorTier2, float factorTier3)
        {
            if (level <= 20)
            {
                return level * factorTier3;
            }
            else if (level > 20 && level <= 25)
            {
                return (((level - 20) * (factorTier2)) + (GetDnaPerLevel(20, factorTier1, factorTier2, factorTier3) * 2));
            }
            else if (level > 25 && level <= 30) 
            {
                return (((level - 25) * (factorTier1)) + (GetDnaPerLevel(25, factorTier1, factorTier2, factorTier3) * 2));
            }
            else if (level == 31)
            {
                return (factorTier1 + (GetDnaPerLevel(30, factorTier1, factorTier2, factorTier3) * 2));
            }
            return 0;
        }
    }
}
