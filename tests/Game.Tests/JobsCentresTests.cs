using System.Collections.Generic;
using System.Linq;
using Framework.GUI;
using Game.Docs.Shared;
using Game.Screens;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The special buildings' jobs (nests, DNA centre, stats lab, genetic reserve, investigation,
    /// rescue team, headquarters), each from a first start as a user goes through it.
    /// </summary>
    public class JobsCentresTests : GameTest
    {
        private ZooServer.ZooUser _stored;

        /// <summary>
        /// The first start to the map, the day's reward closed, as a user sees it.
        /// </summary>
        private void StartAndCloseRewards()
        {
            StartToMap();
            _stored = Server.Server.Find(Game.UserPrefs.Registry.UserGuid.ToString());
            RunUntil(() => ScreenManager.Instance.IsScreenVisible<ScreenControllerDailyRewards>());
            // Its buttons answer two seconds after it shows.
            RunUntil(() => { Host.Tap("ScreenViewDailyRewards/_exitButton"); return !ScreenManager.Instance.IsScreenVisible<ScreenControllerDailyRewards>(); });
            RunUntil(() => Still());
        }

        /// <summary>
        /// A code typed in the profile's cheat popup, as a developer grants a test's means.
        /// </summary>
        private void Cheat(string code)
        {
            TapUntil("_profileButton", () => ScreenManager.Instance.IsScreenVisible<ScreenControllerProfile>());
            TapUntil("ScreenViewProfile/_cheatButton", () => ScreenManager.Instance.IsScreenVisible<ScreenControllerCheatPopUp>());
            Assert.True(Host.TypeText("_cheatInputField", code));
            TapUntil("ScreenViewCheatPopUp/_cheatButton", () => !ScreenManager.Instance.IsScreenVisible<ScreenControllerCheatPopUp>());
            TapUntil("ScreenViewProfile/_exitButton", () => !ScreenManager.Instance.IsScreenVisible<ScreenControllerProfile>());
        }

        /// <summary>
        /// An animal or a building granted by a cheat code, placed from the inventory (an animal
        /// into the habitat of its kind, a new one if there is none); its stored instance.
        /// </summary>
        private ArchetypeInstance Place(string archetypeId)
        {
            Cheat(archetypeId);
            archetypeId = archetypeId.Split(' ')[0];
            ArchetypeInstance granted = _stored.Board.ZooInventory.Instances.Values.Single(i => i.ArchetypeID == archetypeId);
            TapUntil("_inventoryButton", () => ScreenManager.Instance.IsScreenVisible<ScreenControllerInventory>());
            if (granted is BuildingInstance)
            {
                TapUntil("_buildingsToggle", () => Dump<ScreenControllerInventory>().Contains("_" + archetypeId.ToUpperInvariant()));
            }
            Host.Tap("ScreenViewInventory/Breed_AnimalSlot(Clone)/_controlInput");
            // An animal whose habitat stands goes into it at once; anything else is placed first.
            TapUntil("ScreenViewInventory/_placeButton", () => BoardBehaviour.Instance.ZooState == eZooStates.PlaceFromInventory || _stored.Board.Instances.ContainsKey(granted.Id));
            if (BoardBehaviour.Instance.ZooState == eZooStates.PlaceFromInventory)
            {
                TapUntil("_buttonEditAccept", () => _stored.Board.Instances.ContainsKey(granted.Id));
            }
            return granted;
        }

        /// <summary>
        /// Taps the object once the screens are still, then runs until the condition holds and
        /// they are still again.
        /// </summary>
        private static void TapUntil(string name, System.Func<bool> condition)
        {
            RunUntil(() => Still());
            Assert.True(Host.Tap(name), name);
            RunUntil(() => condition() && Still());
        }

        /// <summary>
        /// The stored zoo's instances, read again if the server's thread changed them meanwhile.
        /// </summary>
        private List<ArchetypeInstance> StoredInstances()
        {
            while (true)
            {
                try
                {
                    return _stored.Board.Instances.Values.ToList();
                }
                catch (System.InvalidOperationException)
                {
                }
            }
        }

        /// <summary>
        /// The server's one instance of a special building in the stored zoo.
        /// </summary>
        private T Stored<T>() where T : BuildingInstance
        {
            return StoredInstances().OfType<T>().Single();
        }

        /// <summary>
        /// No screen changes: a tap reaches the screen on top.
        /// </summary>
        private static bool Still()
        {
            return !ScreenManager.Instance.IsInTransitionOrLoadingState();
        }

        /// <summary>
        /// The screen's objects as the dump shows them; empty while it is not loaded.
        /// </summary>
        private static string Dump<T>() where T : ScreenController, new()
        {
            T screen = ScreenManager.Instance.GetScreen<T>();
            return screen != null && screen.View != null ? Host.Dump(screen.View.transform.parent.gameObject) : string.Empty;
        }

        [Fact]
        public void HeadquartersMakesSellsAndResetsItsOffers()
        {
            StartAndCloseRewards();
            Cheat("tickets 100");

            HeadquartersInstance headquarters = Stored<HeadquartersInstance>();
            OpenHeadquarters();
            Assert.Equal(HeadquartersInstance.k_maxOffers, headquarters.Offers.Count);

            // The first offer bought: fuel or DNA at once; an animal or a decoration is placed on
            // the board first, and the headquarters opened again.
            List<HeadquartersOffer> offers = headquarters.Offers;
            float spent = _stored.User.Currency.Coins + _stored.User.Currency.PremiumCoins;
            Host.Tap("_items0/_buyButton");
            RunUntil(() => offers[0].consumed && (BoardBehaviour.Instance.ZooState == eZooStates.PlaceFromInventory || !Dump<ScreenControllerHeadquarters>().Contains("_items0\n")));
            if (BoardBehaviour.Instance.ZooState == eZooStates.PlaceFromInventory)
            {
                TapUntil("_buttonEditAccept", () => BoardBehaviour.Instance.ZooState == eZooStates.Normal);
                OpenHeadquarters();
            }
            Assert.DoesNotContain("_items0\n", Dump<ScreenControllerHeadquarters>());
            Assert.True(_stored.User.Currency.Coins + _stored.User.Currency.PremiumCoins < spent);

            float tickets = _stored.User.Currency.PremiumCoins;
            Host.Tap("_resetButton");
            RunUntil(() => Host.Tap("_payButton"));
            RunUntil(() => headquarters.Offers != offers && Dump<ScreenControllerHeadquarters>().Contains("_items0\n"));
            Assert.Equal(HeadquartersInstance.k_maxOffers, headquarters.Offers.Count);
            Assert.DoesNotContain(headquarters.Offers, o => o.consumed);
            Assert.True(_stored.User.Currency.PremiumCoins < tickets);

            // A reset asked for and put off; the offers' time then runs out with the screen open,
            // and the refresh that follows is free.
            tickets = _stored.User.Currency.PremiumCoins;
            offers = headquarters.Offers;
            Host.Tap("_resetButton");
            RunUntil(() => Host.Tap("ScreenViewPopupGeneric/_button1"));
            BoardBehaviour.Instance.ZooBoard.Headquarters.LastOfferRefresh = System.DateTime.UtcNow.AddHours(-8);
            RunUntil(() => headquarters.Offers != offers && Dump<ScreenControllerHeadquarters>().Contains("_items0\n"));
            Assert.Equal(tickets, _stored.User.Currency.PremiumCoins);

            // Back later to offers of fuel, the tank full: a fuel offer bought leaves it full.
            Host.Reset();
            headquarters.Offers = Enumerable.Range(1, HeadquartersInstance.k_maxOffers).Select(q => new HeadquartersOffer { offerType = HeadquartersOffer.OfferType.Fuel, ID = "FUEL", quantity = q }).ToList();
            Player.Program.Boot();
            RunUntil(() => Loaded<ScreenControllerMap>() && BoardBehaviour.Instance.ZooBoard != null && Still(), 900);
            OpenHeadquarters();
            Host.Tap("_items0/_buyButton");
            RunUntil(() => headquarters.Offers[0].consumed && Still());
            Assert.Equal(RescueTeamInstance.k_maxFuel, Stored<RescueTeamInstance>().Fuel);
            Assert.Equal(RescueTeamInstance.k_maxFuel, BoardBehaviour.Instance.ZooBoard.RescueTeam.Fuel);
        }

        /// <summary>
        /// The headquarters tapped on the board; its offers are shown, and answer taps, once the
        /// server holds them.
        /// </summary>
        private void OpenHeadquarters()
        {
            HeadquartersInstance headquarters = Stored<HeadquartersInstance>();
            TapUntil("Headquarters", () => ScreenManager.Instance.IsScreenVisible<ScreenControllerHeadquarters>());
            RunUntil(() => headquarters.Offers.Count == HeadquartersInstance.k_maxOffers && !Dump<ScreenControllerHeadquarters>().Contains("nameText: \"\"")
                           && BoardBehaviour.Instance.ZooBoard.Headquarters.Offers.Count == HeadquartersInstance.k_maxOffers);
        }

        [Fact]
        public void RescueTeamFuelsStartsAndCompletesAMission()
        {
            StartAndCloseRewards();
            Cheat("tickets 100");

            RescueTeamInstance team = Stored<RescueTeamInstance>();
            TapUntil("RescueTeam", () => Dump<ScreenControllerRescueCenter>().Contains("_fuelValueText: \"6/6\""));

            TapUntil("MissionPopUpButton", () => ScreenManager.Instance.IsScreenVisible<ScreenControllerRescueTeamPopUp>());
            TapUntil("ButtonAccept", () => Dump<ScreenControllerRescueCenter>().Contains("_fuelValueText: \"4/6\""));
            Assert.Equal(4, team.Fuel);
            Assert.NotEmpty(team.CurrentMissionId);

            float tickets = _stored.User.Currency.PremiumCoins;
            TapUntil("_FuelButtonControlInput", () => ScreenManager.Instance.IsScreenVisible<ScreenControllerPopupGeneric>());
            TapUntil("_payButton", () => Dump<ScreenControllerRescueCenter>().Contains("_fuelValueText: \"6/6\""));
            Assert.Equal(RescueTeamInstance.k_maxFuel, team.Fuel);
            Assert.Equal(tickets - 2 * RescueTeamInstance.k_ticketsPerBarrel, _stored.User.Currency.PremiumCoins);

            // Finished at once for premium coins: the rescued animal goes to the inventory, the
            // reward's coins and food to the HUD, and the reward screen offers to place it.
            TapUntil("MissionCompleteButton", () => ScreenManager.Instance.IsScreenVisible<ScreenControllerPopupGeneric>());
            TapUntil("_button3", () => ScreenManager.Instance.IsScreenVisible<ScreenControllerZooReward>());
            Assert.Empty(team.CurrentMissionId);
            Assert.Single(_stored.Board.ZooInventory.AnimalInstances);
            RunUntil(() => Dump<ScreenControllerZooReward>().Contains("_placeButton"));
            string coins = "_fremiumCoinText: \"" + ((int)_stored.User.Coins).ToString("#,0") + "\"";
            RunUntil(() => Dump<ScreenControllerHUD>().Contains(coins));
            Assert.Contains("timerOFF", Dump<ScreenControllerRescueCenter>());
        }

        [Fact]
        public void StatsLabInvestigatesAndRenamesAnAnimal()
        {
            StartAndCloseRewards();
            Cheat("tickets 100");
            System.Guid id = Place("Zebra").Id;

            TapUntil("AdministrativeCenter", () => ScreenManager.Instance.IsScreenVisible<ScreenControllerStats>());
            TapUntil("_SelectAnimalButton", () => ScreenManager.Instance.IsScreenVisible<ScreenControllerSelectAnimal>());
            TapUntil("ScreenViewSelectAnimal/Breed_AnimalSlot(Clone)/_controlInput", () => Dump<ScreenControllerStats>().Contains("_AnimalText: \"_ZEBRA\""));
            Assert.False(((AnimalInstance)_stored.Board.Instances[id]).HasBeenIdentified());

            float tickets = _stored.User.Currency.PremiumCoins;
            TapUntil("_InvestigateButton", () => Dump<ScreenControllerStats>().Contains("_FieldTexts0: \"_ANIMAL_STAT_VERB_0\""));
            AnimalInstance investigated = ((AnimalInstance)_stored.Board.Instances[id]);
            Assert.True(investigated.HasBeenIdentified());
            Assert.Equal(tickets - 5, _stored.User.Currency.PremiumCoins);
            Assert.Contains("_ValuesText0: \"" + investigated.Stats[0].GetValueKey() + "\"", Dump<ScreenControllerStats>());

            // A locked stat is kept through the next investigation, at the one-lock price.
            AnimalStat kept = investigated.Stats[0];
            float oneLock = BoardBehaviour.Instance.ZooDatabase.GetGlobalParam(GameConstants.StrCostIdentify1Lock);
            TapUntil("_LockToggles0", () => Dump<ScreenControllerStats>().Contains("_CostText: \"" + oneLock + "\""));
            tickets = _stored.User.Currency.PremiumCoins;
            TapUntil("_InvestigateButton", () => _stored.User.Currency.PremiumCoins == tickets - oneLock);
            investigated = ((AnimalInstance)_stored.Board.Instances[id]);
            Assert.Equal(kept.GetValueKey(), investigated.Stats[0].GetValueKey());
            Assert.Equal(kept.Rarity, investigated.Stats[0].Rarity);

            Assert.True(Host.TypeText("_NameTextField", "Stripes"));
            RunUntil(() => ((AnimalInstance)_stored.Board.Instances[id]).Nick == "Stripes");
            Assert.Contains("_NameTextField: \"Stripes\"", Dump<ScreenControllerStats>());
        }

        [Fact]
        public void InvestigationCentreStartsSkipsAndUnlocks()
        {
            StartAndCloseRewards();
            InvestigationCenterInstance center = (InvestigationCenterInstance)Place("InvestigationCenter");
            TapUntil("InvestigationCenter", () => ScreenManager.Instance.IsScreenVisible<ScreenControllerInvestigation>());
            Assert.Contains("_investigationTitles0: \"_RESEARCHFOOD\"", Dump<ScreenControllerInvestigation>());

            float coins = _stored.User.Currency.Coins;
            TapUntil("_investigationButtons0", () => Dump<ScreenControllerInvestigation>().Contains("SlotButtonTexts0: \"_SKIP\""));
            System.Guid research = center.InvestigationSlots[0].InvestigationInstanceId;
            Assert.Equal("ResearchFood", _stored.Board.Instances[research].ArchetypeID);
            Assert.Equal(coins - 100, _stored.User.Currency.Coins);

            // Skipped for premium coins, the research is ready and claimed at once.
            float tickets = _stored.User.Currency.PremiumCoins;
            float food = _stored.User.Currency.Food;
            TapUntil("SkipButtons0", () => Dump<ScreenControllerInvestigation>().Contains("ClaimButtonTexts0: \"_CLAIM\""));
            Assert.True(_stored.User.Currency.PremiumCoins < tickets);
            InvestigationCenterInstance shown = (InvestigationCenterInstance)BoardBehaviour.Instance.ZooBoard.Instances[center.Id];
            RunUntil(() => shown.InvestigationSlots[0].InvestigationInstanceId == System.Guid.Empty);
            Assert.False(_stored.Board.Instances.ContainsKey(research));
            Assert.Contains("ResearchFood", _stored.Board.BoughtUpgrades);
            Assert.Equal(food + 50, _stored.User.Currency.Food);

            coins = _stored.User.Currency.Coins;
            Assert.Contains("SlotLocked1", Dump<ScreenControllerInvestigation>());
            TapUntil("UnlockSlotButtons1", () => Dump<ScreenControllerInvestigation>().Contains("SlotAvailable1"));
            Assert.True(center.InvestigationSlots[1].bUnlocked);
            Assert.Equal(coins - 1000, _stored.User.Currency.Coins);
            Assert.DoesNotContain("SlotLocked1", Dump<ScreenControllerInvestigation>());
        }

        [Fact]
        public void NestSlotsSkipUnlockAndHatch()
        {
            StartAndCloseRewards();
            Cheat("tickets 100");
            Place("Lion 5");
            Place("Lion 5");
            BreedingCenterInstance center = (BreedingCenterInstance)Place("BreedingCenter");
            TapUntil("BreedingCenter", () => ScreenManager.Instance.IsScreenVisible<ScreenControllerBreedingCenter>());

            // Two adult lions bred in the first nest.
            Host.Tap("ScreenViewBreedingCenter/Breed_AnimalSlot(Clone)/_controlInput");
            Host.Tap("ScreenViewBreedingCenter/Breed_AnimalSlot(Clone)/_controlInput#2");
            TapUntil("_breedButton", () => ScreenManager.Instance.IsScreenVisible<ScreenControllerBreedingPopup>());
            TapUntil("ButtonWaitCompatibility", () => Nest(0).Contains("_nestButton"));
            BreedInstance breed = (BreedInstance)_stored.Board.Instances[center.BreedSlots[0].BreedInstanceId];

            // Skipped for premium coins, the nest's lion is ready.
            float tickets = _stored.User.Currency.PremiumCoins;
            TapUntil("_nestView0/_nestButton", () => breed.DateToCollect <= System.DateTime.UtcNow && _stored.User.Currency.PremiumCoins < tickets
                                                      && BoardBehaviour.Instance.ZooBoard.BreedInstances[breed.Id].DateToCollect <= TimeSpanGame.Now());

            // The finished nest shows its newborn, which goes into the lions' habitat.
            int lions = StoredInstances().Count(i => i.ArchetypeID == "Lion");
            TapUntil("_nestView0/_nestButton", () => ScreenManager.Instance.IsScreenVisible<ScreenControllerBreedingNewAnimal>());
            Assert.Contains("_rarityText: \"_COMMON\"", Dump<ScreenControllerBreedingNewAnimal>());
            TapUntil("ButtonClaim", () => center.BreedSlots[0].BreedInstanceId == System.Guid.Empty);
            RunUntil(() => StoredInstances().Count(i => i.ArchetypeID == "Lion") == lions + 1 && Still()
                           && BoardBehaviour.Instance.ZooBoard.BreedingCenter.BreedSlots[0].BreedInstanceId == System.Guid.Empty);
            Assert.False(_stored.Board.Instances.ContainsKey(breed.Id));

            float coins = _stored.User.Currency.Coins;
            TapUntil("BreedingCenter", () => ScreenManager.Instance.IsScreenVisible<ScreenControllerBreedingCenter>());
            Assert.Contains("_availableObject", Nest(0));
            Assert.Contains("_lockedObject", Nest(1));
            TapUntil("_nestView1/_nestButton", () => Nest(1).Contains("_availableObject"));
            Assert.True(center.BreedSlots[1].bUnlocked);
            Assert.Equal(coins - 1000, _stored.User.Currency.Coins);
        }

        /// <summary>
        /// One nest of the breeding centre as the dump shows it.
        /// </summary>
        private static string Nest(int slot)
        {
            GameObject nest = GameObject.Find("_nestView" + slot);
            return nest != null ? Host.Dump(nest) : string.Empty;
        }

        [Fact]
        public void DnaCentreBuysDnaAndSpendsItOnAHybrid()
        {
            StartAndCloseRewards();
            Cheat("tickets 100");
            Place("Liger");

            // The DNA centre opens once its campaign mission has been seen, from the balloon of
            // the scientist who gives it.
            RunUntil(() => Balloon("Scientist") != null);
            TapUntil(Balloon("Scientist"), () => ScreenManager.Instance.IsScreenVisible<ScreenControllerMissions>());
            Assert.Contains("_missionTitle: \"Mission_Campaign_226\"", Dump<ScreenControllerMissions>());
            TapUntil("ScreenViewMissions/_exitButton", () => !ScreenManager.Instance.IsScreenVisible<ScreenControllerMissions>());
            TapUntil("GeneticReserve", () => Dump<ScreenControllerAdnCenter>().Contains("_fatherFreedText: \"0/1\""));

            // The liger's parents' DNA, bought in the centre's popup.
            TapUntil("_buyADNButton", () => ScreenManager.Instance.IsScreenVisible<ScreenControllerAdnPopup>());
            TapUntil("ControlInputBuyAdn1", () => Dump<ScreenControllerAdnCenter>().Contains("_fatherFreedText: \"1/1\""));
            TapUntil("_buyADNButton", () => ScreenManager.Instance.IsScreenVisible<ScreenControllerAdnPopup>());
            TapUntil("ControlInputBuyAdn2", () => Dump<ScreenControllerAdnCenter>().Contains("_motherFreedText: \"1/1\""));
            Assert.Equal(1, _stored.Adn["Lion"].AdnPoints);
            Assert.Equal(1, _stored.Adn["Tiger"].AdnPoints);

            // The hybrid bought into the ligers' habitat spends its parents' DNA.
            float tickets = _stored.User.Currency.PremiumCoins;
            TapUntil("_buyCrossButton", () => _stored.Adn["Lion"].AdnPoints == 0 && _stored.Adn["Tiger"].AdnPoints == 0);
            Assert.Equal(2, StoredInstances().Count(i => i.ArchetypeID == "Liger"));
            Assert.Equal(tickets - 20, _stored.User.Currency.PremiumCoins);
            Assert.Contains("Liger(Clone)", Dump<ScreenControllerBreedingNewAnimal>());
        }
    }
}
