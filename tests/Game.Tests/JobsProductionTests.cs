using System;
using System.Linq;
using Framework.GUI;
using Game.Docs.Shared;
using Game.Screens;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Production and animals (collecting, auto-collect, crops, feeding, the habitat panel,
    /// setting free, breeding), each from a first start as a user goes through it: what the
    /// player owns is bought in the shop; savings, time passing and grown animals are the stored
    /// zoo's while the player is away.
    /// </summary>
    public class JobsProductionTests : GameTest
    {
        private ZooServer.ZooUser _stored;

        /// <summary>
        /// The first start to the map; with savings, the player comes back holding them.
        /// </summary>
        private void Start(float coins = 0f, float tickets = 0f)
        {
            StartToMap();
            _stored = Server.Server.Find(Game.UserPrefs.Registry.UserGuid.ToString());
            Wait(Still);
            if (coins > 0f || tickets > 0f)
            {
                Away(() => _stored.User.SetCurrency(new Currency { Coins = Math.Max(coins, _stored.User.Coins), PremiumCoins = Math.Max(tickets, _stored.User.PremiumCoins), Food = _stored.User.Food, Experience = _stored.User.XP }));
            }
        }

        /// <summary>
        /// The player leaves, the zoo changes meanwhile, and the Player starts again as the same
        /// user.
        /// </summary>
        private void Away(Action meanwhile)
        {
            Host.Reset();
            meanwhile();
            Player.Program.Boot();
            Wait(() => Loaded<ScreenControllerMap>() && Loaded<ScreenControllerHUD>() && BoardBehaviour.Instance.ZooBoard != null && Still());
        }

        /// <summary>
        /// Away for the given minutes: what the buildings hold and build moves on by that much.
        /// </summary>
        private void Later(double minutes, Action meanwhile = null)
        {
            Away(() =>
            {
                foreach (BuildingInstance building in _stored.Board.Instances.Values.OfType<BuildingInstance>())
                {
                    building.LastCoinsAccumDate = building.LastCoinsAccumDate == DateTime.MinValue ? DateTime.MinValue : building.LastCoinsAccumDate.AddMinutes(-minutes);
                    building.DateToInaugurate = building.DateToInaugurate.AddMinutes(-minutes);
                }
                if (meanwhile != null)
                {
                    meanwhile();
                }
            });
        }

        /// <summary>
        /// Runs frames until the condition holds, as long as a busy machine may take to answer.
        /// </summary>
        private static void Wait(Func<bool> condition)
        {
            RunUntil(condition, 3000);
        }

        /// <summary>
        /// No screen changes and no wait on the server: a tap reaches the screen on top.
        /// </summary>
        private static bool Still()
        {
            return !ScreenManager.Instance.IsInTransitionOrLoadingState() && !Visible<ScreenControllerServerLoading>();
        }

        private static void TapUntil(string name, Func<bool> condition, int nth = 1)
        {
            Wait(Still);
            Assert.True(Host.Tap(name, nth), name);
            Wait(() => condition() && Still());
        }

        private static bool Visible<T>() where T : ScreenController, new()
        {
            return ScreenManager.Instance.IsScreenVisible<T>();
        }

        private static string Dump<T>() where T : ScreenController, new()
        {
            return Host.Dump(ScreenManager.Instance.GetScreen<T>().gameObject);
        }

        private static string Hud()
        {
            return Host.Dump(ScreenControllerHUD.Controller.gameObject);
        }

        private int Owned(string archetypeID)
        {
            return _stored.Board.Instances.Values.Count(i => i.ArchetypeID == archetypeID);
        }

        private T Stored<T>() where T : ArchetypeInstance
        {
            return _stored.Board.Instances.Values.OfType<T>().Single();
        }

        /// <summary>
        /// Buys in the shop (a building from its tab) and places a new habitat or building where
        /// the buy mode puts it.
        /// </summary>
        private void Buy(string item, bool building = false)
        {
            int owned = Owned(item);
            TapUntil("_shopButton", Visible<ScreenControllerShop>);
            if (building)
            {
                TapUntil("_buildingsToggle", () => true);
            }
            TapUntil(item + "/_buyButton", () => !Visible<ScreenControllerShop>());
            if (BoardBehaviour.Instance.ZooState == eZooStates.Buy)
            {
                TapUntil("_buttonBuyAccept", () => BoardBehaviour.Instance.ZooState == eZooStates.Normal);
            }
            // Bought once the client holds the server's new instance.
            Wait(() => Owned(item) == owned + 1 && _stored.Board.Instances.Values.Where(i => i.ArchetypeID == item).All(i => BoardBehaviour.Instance.ZooBoard.Instances.ContainsKey(i.Id)) && Still());
        }

        /// <summary>
        /// Buildings bought in the shop one at a time, each built while the player is away and
        /// deployed with a tap.
        /// </summary>
        private void Build(params string[] buildings)
        {
            foreach (string building in buildings)
            {
                Buy(building, true);
                Later(5);
                TapUntil(building, () => Deployed(building));
            }
        }

        /// <summary>
        /// Operative on the server and on the board the player sees.
        /// </summary>
        private bool Deployed(string building)
        {
            return _stored.Board.Instances.Values.OfType<BuildingInstance>().Single(b => b.ArchetypeID == building).ConstructionState == BuildingInstance.eConstructionState.Operative
                && BoardBehaviour.Instance.GetBehaviourByArchetypeId(building).BuildingInstance.ConstructionState == BuildingInstance.eConstructionState.Operative;
        }

        /// <summary>
        /// The habitat screen, from the habitat's panel on the map.
        /// </summary>
        private void OpenHabitat()
        {
            TapUntil("JungleHabitat", () => Host.Dump().Contains("_feedButton"));
            TapUntil("_feedButton", () => Visible<ScreenControllerHabitat>() && Dump<ScreenControllerHabitat>().Contains("_headerAnimalPanels0"));
        }

        /// <summary>
        /// The server goes away as the button is tapped: once the game offers to retry, the board
        /// is back in the given state; the retry, with the server back, starts the game again.
        /// </summary>
        private void LoseTheConnectionAt(string button, eZooStates state)
        {
            float timeout = Framework.Network.NetworkScheduler.Instance.TimeoutSeconds;
            Framework.Network.NetworkScheduler.Instance.TimeoutSeconds = 0.2f;
            Server.Stop();
            Host.Tap(button);
            RunUntil(() => Host.Dump(GameObject.Find("Screens")).Contains("_text: \"_ERROR_SERVER_DOWN\""), 5000);
            Assert.Equal(state, BoardBehaviour.Instance.ZooState);
            Server.Start();
            Framework.Network.NetworkScheduler.Instance.TimeoutSeconds = timeout;
            TapUntil("_button2", () => Visible<ScreenControllerSplash>());
            RunUntil(() => Loaded<ScreenControllerMap>() && BoardBehaviour.Instance.ZooBoard != null && Visible<ScreenControllerMap>(), 900);
            Assert.Equal(eZooStates.Normal, BoardBehaviour.Instance.ZooState);
        }

        private Currency Now()
        {
            return _stored.User.Currency + new Currency();
        }

        private Currency Gain(Currency before)
        {
            return Now() - before;
        }

        [Fact]
        public void CollectsCoinsExperiencePremiumAndResearch()
        {
            Start(coins: 5000f);
            Buy("Monkey");
            Build("IceCreamShop", "InvestigationCenter");
            // An hour and a half later, at level 21 (the wonder pays from then on).
            int xp21 = BoardBehaviour.Instance.ZooDatabase.GetExperiencePerLevel(21) + 1;
            Later(90, () =>
            {
                _stored.User.Level = 21;
                _stored.User.SetCurrency(new Currency { Coins = _stored.User.Coins, PremiumCoins = _stored.User.PremiumCoins, Food = _stored.User.Food, Experience = xp21 });
            });

            Currency before = Now();
            TapUntil("Gate", () => Gain(before).Coins > 0);
            Assert.Equal(40f, Gain(before).Coins);

            before = Now();
            TapUntil("JungleHabitat", () => Gain(before).Coins > 0);
            Assert.Equal(100f, Gain(before).Coins);
            Assert.Equal(10f, Gain(before).Experience);

            before = Now();
            TapUntil("IceCreamShop", () => Gain(before).Coins > 0);
            Assert.Equal(50f, Gain(before).Coins);

            before = Now();
            TapUntil("WonderBuilding", () => Gain(before).PremiumCoins > 0);
            Assert.Equal(5f, Gain(before).PremiumCoins);

            // A research started, its time skipped, and claimed.
            TapUntil("InvestigationCenter", Visible<ScreenControllerInvestigation>);
            Assert.Contains("_investigationTitles0: \"_RESEARCHFOOD\"", Dump<ScreenControllerInvestigation>());
            TapUntil("_investigationButtons0", () => Stored<InvestigationCenterInstance>().InvestigationSlots[0].InvestigationInstanceId != Guid.Empty);
            before = Now();
            TapUntil("SkipButtons0", () => Gain(before).Food > 0);
            Assert.Equal(50f, Gain(before).Food);
            Assert.Equal(Guid.Empty, Stored<InvestigationCenterInstance>().InvestigationSlots[0].InvestigationInstanceId);
            // The research is the zoo's from then on.
            Wait(() => BoardBehaviour.Instance.ZooBoard.BoughtUpgrades.Contains("ResearchFood"));

            // The HUD counts up to what the server holds.
            Wait(() => Hud().Contains("_fremiumCoinText: \"" + ((int)_stored.User.Coins).ToString("#,0") + "\"")
                && Hud().Contains("_premiumCoinText: \"" + ((int)_stored.User.PremiumCoins).ToString("#,0") + "\"")
                && Hud().Contains("_foodCoinText: \"" + ((int)_stored.User.Food).ToString("#,0") + "\""));
        }

        [Fact]
        public void BuysAutoCollectWithTicketsAndTheFreeTierWantsAnAd()
        {
            Start();
            Buy("Monkey");
            Later(60);
            TapUntil("_specialShopButton", Visible<ScreenControllerAutocollect>);
            Assert.Contains("_packageCosts0: \"_FREE\"", Dump<ScreenControllerAutocollect>());

            // The free tier waits on a video; the ad stand-in has none, so nothing is bought.
            TapUntil("_packageButtons0", () => true);
            Frames(30);
            Assert.Equal(DateTime.MinValue, _stored.Board.AutoCollect.AutoCollectStopDate);
            Assert.DoesNotContain("_rootCollecting", Dump<ScreenControllerAutocollect>());

            Currency before = Now();
            TapUntil("_packageButtons1", () => _stored.Board.AutoCollect.AutoCollectStopDate > DateTime.UtcNow && Gain(before).Coins > 0);
            Assert.Equal(-5f, Gain(before).PremiumCoins);
            // The gate and the habitat, full, are collected at once.
            Assert.Equal(140f, Gain(before).Coins);
            Assert.Contains("_rootCollecting", Dump<ScreenControllerAutocollect>());
        }

        [Fact]
        public void PlantsSkipsAndClaimsACropAndUnlocksASlot()
        {
            Start(coins: 3000f);
            Build("Hothouse");
            TapUntil("Hothouse", Visible<ScreenControllerHothouse>);
            Assert.Contains("_nameText: \"_CARROT\"", Dump<ScreenControllerHothouse>());

            Currency before = Now();
            TapUntil("_buyButton", () => Stored<HothouseInstance>().CropSlots[0].CropsInstanceId != Guid.Empty);
            Assert.Equal(-20f, Gain(before).Coins);
            Wait(() => Dump<ScreenControllerHothouse>().Contains("SlotButtonTexts0: \"_SKIP\""));

            // Skipped for a ticket, then claimed for its food.
            before = Now();
            TapUntil("SlotButtons0", () => Gain(before).Food > 0);
            Assert.Equal(-1f, Gain(before).PremiumCoins);
            Assert.Equal(30f, Gain(before).Food);
            Assert.Equal(Guid.Empty, Stored<HothouseInstance>().CropSlots[0].CropsInstanceId);

            Assert.Contains("UnlockSlotButtonTexts1: \"1,000\"", Dump<ScreenControllerHothouse>());
            before = Now();
            TapUntil("UnlockSlotButtons1", () => Stored<HothouseInstance>().CropSlots[1].bUnlocked);
            Assert.Equal(-1000f, Gain(before).Coins);
            Wait(() => !Dump<ScreenControllerHothouse>().Contains("SlotLocked1"));
        }

        [Fact]
        public void FeedsEachAnimalByThrowingFoodAtIt()
        {
            Start();
            Buy("Monkey");
            Buy("Monkey");
            // A third born meanwhile.
            Away(() =>
            {
                AnimalInstance born = new AnimalInstance { Id = Guid.NewGuid(), ArchetypeID = "Monkey", Level = 1 };
                _stored.Board.Instances[born.Id] = born;
                Stored<HabitatInstance>().AddAnimalInstance(born);
            });
            OpenHabitat();
            Assert.Contains("_feedCost: \"_COST: 2\"", Dump<ScreenControllerHabitat>());

            // A press on an animal's selection disk throws that animal food.
            for (int slot = 0; slot < 3; slot++)
            {
                string disk = "AnimalSel" + slot + "(Clone)";
                Wait(() => Dump<ScreenControllerHabitat>().Contains(disk));
                Currency before = Now();
                int fed = slot + 1;
                Assert.True(Host.Press(disk));
                Wait(() => _stored.Board.Instances.Values.OfType<AnimalInstance>().Count(a => a.Food > 0) == fed);
                Assert.Equal(-2f, Gain(before).Food);
            }
            Assert.All(BoardBehaviour.Instance.ZooBoard.AnimalInstances.Values, a => Assert.Equal(2f, a.Food));
        }

        [Fact]
        public void HabitatPanelMaximizesFusesMovesToInventoryAndWantsAnAdForAVideo()
        {
            Start(tickets: 50f);
            Buy("Monkey");
            Buy("Monkey");
            OpenHabitat();

            for (int panel = 0; panel < 2; panel++)
            {
                TapUntil("_headerAnimalPanels" + panel, () => Dump<ScreenControllerHabitat>().Contains("_maxLevelButton"));
                TapUntil("_maxLevelButton", () => Dump<ScreenControllerHabitat>().Contains("_animalInfoMaxLevel: \"_MAXLEVEL_CONFIRM\""));
                int done = panel + 1;
                TapUntil("_buttonConfirmationMaxLevel", () => _stored.Board.Instances.Values.OfType<AnimalInstance>().Count(a => a.Level == 20) == done);
            }
            Assert.True(_stored.User.PremiumCoins < 50f);

            TapUntil("_headerAnimalPanels0", () => Dump<ScreenControllerHabitat>().Contains("_fusionButton"));
            TapUntil("_fusionButton", () => true);
            TapUntil("_headerAnimalPanels1", () => Dump<ScreenControllerHabitat>().Contains("_buttonConfirmationFusion"));
            TapUntil("_buttonConfirmationFusion", () => Owned("Monkey") == 1);
            Assert.Equal(21, Stored<AnimalInstance>().Level);

            // More yield for a video: the ad stand-in has none, and the game says so.
            TapUntil("_getMoreButton", () => Visible<ScreenControllerPopupGeneric>());
            Assert.Contains("_text: \"_NOT_AVAILABLE_ADS\"", Dump<ScreenControllerPopupGeneric>());
            Assert.Equal(0, Stored<HabitatInstance>().CurrentVideoReward);
            TapUntil("ScreenViewPopupGeneric/_button2", () => !Visible<ScreenControllerPopupGeneric>());

            // The last animal goes to the inventory with its habitat's place.
            TapUntil("_headerAnimalPanels0", () => Dump<ScreenControllerHabitat>().Contains("_moveToInventoryButton"));
            TapUntil("_moveToInventoryButton", () => _stored.Board.ZooInventory.AnimalInstances.Count == 1);
            Wait(() => !Visible<ScreenControllerHabitat>() && Still());
            Assert.Equal(0, Owned("JungleHabitat"));
            Assert.Equal("Monkey", _stored.Board.ZooInventory.AnimalInstances.Values.Single().ArchetypeID);
        }

        [Fact]
        public void SetsAnimalsFreeForDnaFromTheHabitatAndTheDnaCentre()
        {
            Start();
            Buy("Monkey");
            Buy("Monkey");
            // Grown up meanwhile; the DNA centre's mission seen.
            Away(() =>
            {
                foreach (AnimalInstance animal in _stored.Board.Instances.Values.OfType<AnimalInstance>())
                {
                    animal.Level = 10;
                }
                _stored.Stats.SetSpecificStat(ZooStats.eStat.MissionViewed, "Mission_Campaign_226", 1);
            });
            OpenHabitat();

            TapUntil("_headerAnimalPanels0", () => Dump<ScreenControllerHabitat>().Contains("_setFreeButton"));
            TapUntil("_setFreeButton", () => Dump<ScreenControllerHabitat>().Contains("_buttonConfirmationSetFree"));
            TapUntil("_buttonConfirmationSetFree", () => Owned("Monkey") == 1);
            float dna = _stored.Adn["Monkey"].AdnPoints;
            Assert.True(dna > 0f);
            Assert.True(_stored.User.AnimalsReleased > 0);
            TapUntil("_exitButton", () => !Visible<ScreenControllerHabitat>() && BoardBehaviour.Instance.ZooState == eZooStates.Normal);

            // The connection is lost as the last monkey is set free: the board leaves the edition
            // its habitat's removal began, and the retry starts the game again.
            TapUntil("JungleHabitat", () => Host.Dump().Contains("_feedButton"));
            TapUntil("_feedButton", () => Visible<ScreenControllerHabitat>() && Dump<ScreenControllerHabitat>().Contains("_headerAnimalPanels1"));
            TapUntil("_headerAnimalPanels1", () => Dump<ScreenControllerHabitat>().Contains("_setFreeButton"));
            TapUntil("_setFreeButton", () => Dump<ScreenControllerHabitat>().Contains("_buttonConfirmationSetFree"));
            LoseTheConnectionAt("_buttonConfirmationSetFree", eZooStates.FeedingAnimal);

            // The same from the DNA centre, whose screen the retry does not leave behind; then the
            // monkey is set free there.
            for (int attempt = 0; attempt < 2; attempt++)
            {
                TapUntil("GeneticReserve", Visible<ScreenControllerAdnCenter>);
                TapUntil("_adnCenterTab", () => Dump<ScreenControllerAdnCenter>().Contains("_animalNickText: \"Monkey\""));
                TapUntil("_horizontalLayoutGroup/_controlInput", () => Dump<ScreenControllerAdnCenter>().Contains("_freeButton"));
                Assert.Contains("_animalLevelText: \"10\"", Dump<ScreenControllerAdnCenter>());
                TapUntil("_freeButton", () => Dump<ScreenControllerAdnCenter>().Contains("_buttonConfirmationSetFree"));
                if (attempt == 0)
                {
                    LoseTheConnectionAt("ScreenViewAdnCenter/_buttonConfirmationSetFree", eZooStates.Normal);
                }
            }
            TapUntil("ScreenViewAdnCenter/_buttonConfirmationSetFree", () => Owned("Monkey") == 0);
            Assert.Equal(2f * dna, _stored.Adn["Monkey"].AdnPoints);
            Assert.Equal(0, Owned("JungleHabitat"));
        }

        [Fact]
        public void BreedsTwoAnimalsInTheBreedingCentre()
        {
            Start(coins: 4000f);
            Buy("Tiger");
            Buy("Tiger");
            Build("BreedingCenter");
            // Grown up meanwhile.
            Away(() =>
            {
                foreach (AnimalInstance animal in _stored.Board.Instances.Values.OfType<AnimalInstance>())
                {
                    animal.Level = 5;
                }
            });

            TapUntil("JungleHabitat", () => Host.Dump().Contains("_breedButton"));
            TapUntil("_breedButton", Visible<ScreenControllerBreedingCenter>);
            TapUntil("_horizontalLayoutGroup/_controlInput", () => true);
            TapUntil("_horizontalLayoutGroup/_controlInput", () => Dump<ScreenControllerBreedingCenter>().Contains("_breedButton"), 2);
            TapUntil("ScreenViewBreedingCenter/_breedButton", () => Visible<ScreenControllerBreedingPopup>());

            BreedInstance breed = Stored<BreedInstance>();
            Assert.Equal("Tiger", breed.ChildId);
            Assert.Equal(breed.Id, Stored<BreedingCenterInstance>().BreedSlots[0].BreedInstanceId);
            Assert.All(_stored.Board.Instances.Values.OfType<AnimalInstance>(), a => Assert.True(a.IsBreeding));
            Assert.Matches("Time: \"[12]m [0-9]+s\"", Dump<ScreenControllerBreedingPopup>());
            TapUntil("ButtonWaitCompatibility", () => !Visible<ScreenControllerBreedingPopup>());
        }
    }
}
