using System;
using System.Linq;
using System.Text.RegularExpressions;
using Framework.GUI;
using Framework.IO.DocumentService;
using Game.Docs.Shared;
using Game.Docs.Shared.Archetypes;
using Game.Screens;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Building the zoo from the first start, tapped as a user would: the shop and its buy mode,
    /// construction, the layout, the inventory, land, services and the biome.
    /// </summary>
    public class JobsBuildTests : GameTest
    {
        // Reads the server's stored user between the commands it works on.
        private T Stored<T>(Func<ZooServer.ZooUser, T> read)
        {
            string guid = Game.UserPrefs.Registry.UserGuid.ToString();
            // Stored also carries writes: a lambda that assigns, as the construction and biome
            // tests use, changes the stored user, which a later Restart loads.
            return Server.Read(server => read(server.Find(guid)));
        }

        private static ZooBoard Board
        {
            // Read from the singleton on each use, so after Restart it yields the rebooted
            // client's board, not one held from before.
            get { return BoardBehaviour.Instance.ZooBoard; }
        }

        private static string Screen()
        {
            // The dump is text of the "Screens" hierarchy; tests search it for object names and
            // name: "text" pairs such as _fremiumCoinText.
            return Host.Dump(GameObject.Find("Screens"));
        }

        private static ArchetypeDatabase Database
        {
            get { return DocumentService.Instance.GetDocument<ArchetypeDatabase>("ArchetypeDB"); }
        }

        private static float Cost(string archetypeId)
        {
            // Only archetypes whose entry is an UpgradeableArchetype can be priced here; any other
            // throws on the cast.
            return ((UpgradeableArchetype)Database.GetArchetype(archetypeId)).Cost.Coins;
        }

        private static BuildingInstance Placed(ZooBoard board, string archetypeId)
        {
            // Null when absent, which the cancel and refused-purchase checks rely on; with two of
            // one archetype the first enumerated is returned.
            return board.Instances.Values.OfType<BuildingInstance>().FirstOrDefault(i => i.ArchetypeID == archetypeId);
        }

        // Taps once no screen is changing and the object is there.
        private static void Tap(string name)
        {
            // Host.Tap returns false while the object is not found, so frames keep running until
            // it is; the transition check keeps the tap from landing while screens change.
            RunUntil(() => !ScreenManager.Instance.IsInTransitionOrLoadingState() && Host.Tap(name));
        }

        private static void Buy(string tab, string item)
        {
            Tap("_shopButton");
            Tap(tab);
            // The item name prefixes the path, so the buy button under that shop entry is the one
            // tapped.
            Tap(item + "/_buyButton");
        }

        // Waits until the server holds the bought building and the board has swapped its
        // provisional one for it.
        private void Bought(string archetypeId)
        {
            // While the server holds none, the stored side is null and the comparison fails; while
            // the client still shows its provisional building, the two Ids differ.
            RunUntil(() => Placed(Board, archetypeId) != null && Placed(Board, archetypeId).Id == Stored(u => Placed(u.Board, archetypeId)?.Id));
        }

        // A second start as the same user, after the server's store has changed.
        private void Restart()
        {
            // Empties the engine world; the server keeps running with its store, so Boot starts
            // the same user over.
            Host.Reset();
            Player.Program.Boot();
            RunUntil(() => Loaded<ScreenControllerMap>() && BoardBehaviour.Instance.ZooBoard != null, 900);
        }

        private void BuyTreeAndPushItToTheInventory()
        {
            Buy("_decorationsToggle", "Tree");
            Tap("_buttonBuyAccept");
            Bought("Tree");
            Tap("_editButton");
            Tap("Tree");
            Tap("_buttonEditPush");
            Tap("_buttonEditAccept");
            // Waiting for the server here means the inventory opened next already holds the pushed
            // tree.
            RunUntil(() => Stored(u => u.Board.ZooInventory.DecorationItems.ContainsKey("Tree")));
            Tap("_inventoryButton");
            Tap("_decorationsToggle");
            Tap("Breed_AnimalSlot(Clone)/_controlInput");
        }

        [Fact]
        public void ABoughtItemIsPlacedOnAcceptDroppedOnCancelAndRefusedWithoutCoins()
        {
            StartToMap();
            // Read before any purchase, so each cost is checked as a difference from it.
            float coins = Stored(u => u.User.Coins);

            Buy("_buildingsToggle", "IceCreamShop");
            RunUntil(() => BoardBehaviour.Instance.ZooState == eZooStates.Buy);
            Assert.Contains("_buttonBuyAccept", Screen());
            Tap("_buttonBuyCancel");
            RunUntil(() => BoardBehaviour.Instance.ZooState == eZooStates.Normal);
            // Cancelling buy mode must leave nothing placed on the client's board.
            Assert.Null(Placed(Board, "IceCreamShop"));

            Buy("_decorationsToggle", "Tree");
            Tap("_buttonBuyAccept");
            Bought("Tree");
            Assert.Equal(coins - Cost("Tree"), Stored(u => u.User.Coins));
            // The HUD shows coins cast to int and formatted "#,0": 12345.0 coins appear as
            // "12,345".
            RunUntil(() => Screen().Contains("_fremiumCoinText: \"" + ((int)(coins - Cost("Tree"))).ToString("#,0") + "\""));

            Buy("_buildingsToggle", "BreedingCenter");
            // The test expects the coins left not to cover a BreedingCenter: the shop shows the
            // coins error and the server stores nothing.
            RunUntil(() => Screen().Contains("_textError: \"_POPUP_RESOURCES_COINS\""));
            Assert.Null(Stored(u => Placed(u.Board, "BreedingCenter")));
        }

        [Fact]
        public void AnAnimalBoughtForItsHabitatJoinsItUntilTheShopCallsTheHouseFull()
        {
            StartToMap();
            Buy("_animalsToggle", "Lion");
            Tap("_buttonBuyAccept");
            // The first lion comes with its habitat, so the wait is for the SavannahHabitat, not a
            // Lion instance.
            Bought("SavannahHabitat");

            float coins = Stored(u => u.User.Coins);
            Guid habitat = Placed(Board, "SavannahHabitat").Id;
            Buy("_animalsToggle", "Lion");
            // The second lion joins the existing habitat: two animal ids there, one lion's cost
            // taken, nothing left in the inventory.
            RunUntil(() => Board.HabitatInstances[habitat].ListAnimalIdsCount == 2);
            Assert.Equal(2, Stored(u => ((HabitatInstance)u.Board.Instances[habitat]).ListAnimalIdsCount));
            Assert.Equal(coins - Cost("Lion"), Stored(u => u.User.Coins));
            Assert.Equal(0, Stored(u => u.Board.ZooInventory.AnimalInstances.Count));

            Tap("_shopButton");
            // With 2/2 in the habitat the shop locks the lion as a full house.
            RunUntil(() => Screen().Contains("_lockText: \"_FULL_HOUSE\""));
            Assert.Contains("_quantityText: \"2/2\"", Screen());
        }

        [Fact]
        public void AFinishedBuildingIsDeployedByATap()
        {
            StartToMap();
            Buy("_buildingsToggle", "IceCreamShop");
            Tap("_buttonBuyAccept");
            Bought("IceCreamShop");
            Assert.True(Stored(u => u.User.IsBuilding));

            // Its construction time passes.
            Stored(u => Placed(u.Board, "IceCreamShop").DateToInaugurate = DateTime.UtcNow.AddMinutes(-1));
            // The stored inauguration date is a minute in the past; the rebooted client loads it
            // and finds the building ready to deploy.
            Restart();
            RunUntil(() => Placed(Board, "IceCreamShop").ConstructionState == BuildingInstance.eConstructionState.ReadyToDeploy);

            Tap("IceCreamShop");
            RunUntil(() => Placed(Board, "IceCreamShop").ConstructionState == BuildingInstance.eConstructionState.Operative);
            Assert.Equal(BuildingInstance.eConstructionState.Operative, Stored(u => Placed(u.Board, "IceCreamShop").ConstructionState));
            Assert.False(Stored(u => u.User.IsBuilding));
            // Both the stored and the client's own flag are checked, so the client cleared its
            // user state as well.
            Assert.False(BoardBehaviour.Instance.User.IsBuilding);
        }

        [Fact]
        public void SkippingConstructionPaysItsTicketsAndLeavesTheBuildingReadyToDeploy()
        {
            StartToMap();
            Buy("_buildingsToggle", "IceCreamShop");
            Tap("_buttonBuyAccept");
            Bought("IceCreamShop");
            float tickets = Stored(u => u.User.PremiumCoins);

            Tap("IceCreamShop");
            Match prompt = null;
            // The match is assigned inside the condition, so the successful one is kept after
            // RunUntil; its group holds the digits of the ticket price.
            RunUntil(() => (prompt = Regex.Match(Screen(), "_textTickets: \"([0-9]+)\"")).Success);
            int price = int.Parse(prompt.Groups[1].Value);
            Assert.True(price > 0);

            Tap("_skipButton");
            RunUntil(() => Placed(Board, "IceCreamShop").ConstructionState == BuildingInstance.eConstructionState.ReadyToDeploy);
            // The stored tickets drop by exactly the price the prompt showed.
            Assert.Equal(tickets - price, Stored(u => u.User.PremiumCoins));
            Assert.DoesNotContain("_buildingSkip", Screen());
        }

        [Fact]
        public void EditingMovesLaysRoadsRevertsAndPushesToTheInventory()
        {
            StartToMap();
            Buy("_decorationsToggle", "Tree");
            Tap("_buttonBuyAccept");
            Bought("Tree");
            int roads = Stored(u => u.Board.Roads.Count);

            Tap("_editButton");
            Tap("Tree");
            // "12_12" names the target cell, and the stored position becomes X 12, Y 12; tapping
            // "12_0" with the first road tool lays one road, hence roads + 1.
            Assert.True(Host.Drag("Tree", "12_12"));
            Tap("_buttonRoad1");
            Tap("12_0");
            Tap("_buttonEditAccept");
            RunUntil(() => Stored(u => u.Board.Roads.Count) == roads + 1);
            Assert.Equal("12,12", Stored(u => Placed(u.Board, "Tree").X + "," + Placed(u.Board, "Tree").Y));
            Assert.Equal(RoadType.RoadType1, Stored(u => u.Board.RoadsType));

            Tap("_editButton");
            Tap("Tree");
            Tap("_buttonEditPush");
            // The tree shows as its own dump line at that indentation; it vanishes on push and
            // returns on cancel, so cancel reverts the edit.
            RunUntil(() => !Screen().Contains("\n    Tree\n"));
            Tap("_buttonEditCancel");
            RunUntil(() => Screen().Contains("\n    Tree\n"));
            Assert.Equal(eZooStates.Normal, BoardBehaviour.Instance.ZooState);

            Tap("_editButton");
            Tap("Tree");
            Tap("_buttonEditPush");
            Tap("_buttonEditAccept");
            RunUntil(() => Stored(u => u.Board.ZooInventory.DecorationItems.ContainsKey("Tree")));
            // Push then accept stores the tree in the inventory and removes it from the stored
            // board.
            Assert.Null(Stored(u => Placed(u.Board, "Tree")));
        }

        [Fact]
        public void AnItemFromTheInventoryIsPlacedOnAccept()
        {
            StartToMap();
            BuyTreeAndPushItToTheInventory();

            Tap("_placeButton");
            RunUntil(() => BoardBehaviour.Instance.ZooState == eZooStates.PlaceFromInventory);
            Tap("_buttonEditAccept");
            RunUntil(() => Stored(u => Placed(u.Board, "Tree")) != null);
            // Placing empties the inventory on both sides and shows the tree on screen again.
            Assert.Equal(0, Stored(u => u.Board.ZooInventory.DecorationItems.Count));
            Assert.Empty(Board.ZooInventory.DecorationItems);
            Assert.Contains("\n    Tree\n", Screen());
        }

        [Fact]
        public void ADecorationDeletedFromTheInventoryIsGone()
        {
            StartToMap();
            BuyTreeAndPushItToTheInventory();

            Tap("_deleteButton");
            Tap("_confirmButton");
            RunUntil(() => Board.ZooInventory.DecorationItems.Count == 0 && Screen().Contains("_noItemsText"));
            Assert.Equal(0, Stored(u => u.Board.ZooInventory.DecorationItems.Count));
            // Deleting from the inventory removes the tree from both inventory and board; nothing
            // is placed back.
            Assert.Null(Stored(u => Placed(u.Board, "Tree")));
        }

        [Fact]
        public void ALandExpansionIsBoughtFromItsRegion()
        {
            StartToMap();
            float coins = Stored(u => u.User.Coins);
            float price = Database.Expansions["Land1"].Cost.Coins;
            // Region 8 starts locked; its price is the Land1 expansion's coins, shown in the same
            // "#,0" form as the HUD.
            Assert.False(Board.RegionMap.IsUnlocked(8));

            Tap("TerrainForSale8");
            RunUntil(() => Screen().Contains("PriceText: \"" + ((int)price).ToString("#,0") + "\""));
            Tap("UnlockRegionButton");
            RunUntil(() => Board.RegionMap.IsUnlocked(8));
            Assert.True(Stored(u => u.Board.RegionMap.IsUnlocked(8)));
            Assert.Equal(coins - price, Stored(u => u.User.Coins));
        }

        [Fact]
        public void AServiceBoughtAtTheGateUnlocksItsRoads()
        {
            StartToMap();
            float coins = Stored(u => u.User.Coins);

            Tap("Gate");
            RunUntil(() => Screen().Contains("_nameText: \"_IMPROVEMENTROAD1\""));
            // The first service of the gate's list, the one whose name the wait just found, is
            // bought.
            Tap("Child0/_buyButton");
            RunUntil(() => Board.BoughtUpgrades.Contains("ImprovementRoad1"));
            Assert.True(Stored(u => u.Stats.GetUpgradesBought().Contains("ImprovementRoad1")));
            Assert.Equal(coins - Database.BuildingElements["ImprovementRoad1"].Cost.Coins, Stored(u => u.User.Coins));

            Tap("_closeButton");
            Tap("_editButton");
            // The second road type is accepted by the server only once the service is bought.
            Tap("_buttonRoad2");
            Tap("_buttonEditAccept");
            RunUntil(() => Stored(u => u.Board.RoadsType) == RoadType.RoadType2);
        }

        [Fact]
        public void AChangeOfBiomeIsRefusedWithoutTicketsAndReloadsTheZooWhenPaid()
        {
            StartToMap();
            Tap("_profileButton");
            Tap("_changeBiomeButton");
            Tap("_buttonPolarBuy");
            Tap("_buttonConfirmation");
            RunUntil(() => Screen().Contains("_textError: \"_POPUP_RESOURCES_TICKETS\""));
            // Without enough tickets the stored biome stays Jungle.
            Assert.Equal(BiomaType.Jungle, Stored(u => u.User.BiomaType));

            // The assignment's value is the new ticket count, so tickets holds the stored amount
            // after the 100 are added; Restart makes the client load it.
            float tickets = Stored(u => u.User.Currency.PremiumCoins += 100);
            Restart();
            Tap("_profileButton");
            Tap("_changeBiomeButton");
            Tap("_buttonPolarBuy");
            Tap("_buttonConfirmation");
            // The paid change passes through the splash screen, then the zoo reloads in the Polar
            // biome, the tickets reduced by the ZooDB global parameter for changing biome.
            RunUntil(() => Loaded<ScreenControllerSplash>());
            RunUntil(() => Loaded<ScreenControllerMap>() && BoardBehaviour.Instance.ZooBoard != null && BoardBehaviour.Instance.CurrentBioma == BiomaType.Polar, 900);
            Assert.Equal(BiomaType.Polar, Stored(u => u.User.BiomaType));
            Assert.Equal(tickets - DocumentService.Instance.GetDocument<ZooDatabase>("ZooDB").GlobalParams[GameConstants.StrChangeBiome], Stored(u => u.User.PremiumCoins));
        }
    }
}
