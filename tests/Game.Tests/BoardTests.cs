/*
 * Checks that a board rebuilt from a zoo document with a habitat, its one animal and a shop gives
 * each building a behaviour of its kind, maps the tiles it covers and refuses to place one
 * building over another. The helper adds the instances to both the loaded document and the
 * server's stored user before calling SetupBoard, and the test then only queries the board.
 */
using System;
using System.Linq;
using Framework.IO.DocumentService;
using Game.Docs.Shared;
using Game.Network;
using Xunit;

namespace Game.Tests
{
    public class BoardTests : GameTest
    {
        /// <summary>
        /// A habitat with a monkey and an ice-cream shop added to the user's zoo, on the server
        /// and in the loaded document, and the board set up again from it as the map does.
        /// </summary>
        private HabitatInstance AddHabitatAndShop(out ShopInstance shop)
        {
            StartToMap();
            ZooServer.ZooUser stored = Server.Server.Find(BoardBehaviour.Instance.User.UserGuid.ToString());
            ZooBoard document = DocumentService.Instance.GetDocument<ZooBoard>("ZooBoard");
            // In the first region, which a new zoo has unlocked.
            int x = 1;
            int y = 1;
            HabitatInstance habitat = new HabitatInstance { Id = Guid.NewGuid(), ArchetypeID = "JungleHabitat", X = x, Y = y, ConstructionState = BuildingInstance.eConstructionState.Operative, LastCoinsAccumDate = DateTime.UtcNow.AddDays(-1), YieldPerSec = 0.01f, CapCoins = 100, XPCap = 10 };
            AnimalInstance monkey = new AnimalInstance { Id = Guid.NewGuid(), ArchetypeID = "Monkey" };
            habitat.AddAnimalInstance(monkey);
            shop = new ShopInstance { Id = Guid.NewGuid(), ArchetypeID = "IceCreamShop", X = x + 6, Y = y };
            foreach (ArchetypeInstance instance in new ArchetypeInstance[] { habitat, monkey, shop })
            {
                document.AddInstance(instance);
                // The server gets a serialized and read-back copy, not the same object, so the two
                // sides hold separate instances.
                stored.Board.AddInstance(CommandBuilder.Deserialize<ArchetypeInstance>(CommandBuilder.Serialize(instance)));
            }
            BoardBehaviour.Instance.SetupBoard(document);
            return habitat;
        }

        [Fact]
        public void BuildingsTakeTheirTilesAndNothingIsPlacedOverThem()
        {
            ShopInstance shop;
            HabitatInstance habitat = AddHabitatAndShop(out shop);

            PlaceableBehaviour habitatBehaviour = BoardBehaviour.Instance.GetBehaviourByArchetypeInstanceId(habitat.Id);
            PlaceableBehaviour shopBehaviour = BoardBehaviour.Instance.GetBehaviourByArchetypeInstanceId(shop.Id);
            Assert.IsType<HabitatBehaviour>(habitatBehaviour);
            Assert.IsType<ShopBehaviour>(shopBehaviour);
            // With the corners at (1, 1) and (7, 1): (4, 4) is on the habitat, (8, 2) is on the
            // shop, and (9, 1), two past the shop's corner, is on nothing.
            Assert.Same(habitatBehaviour, BoardBehaviour.Instance.GetBuildingAt(habitat.X + 3, habitat.Y + 3));
            Assert.Same(shopBehaviour, BoardBehaviour.Instance.GetBuildingAt(shop.X + 1, shop.Y + 1));
            Assert.Null(BoardBehaviour.Instance.GetBuildingAt(shop.X + 2, shop.Y));
            Assert.Equal(habitat.ListAnimalIds[0], BoardBehaviour.Instance.ZooBoard.HabitatInstances[habitat.Id].GetListAnimals().Single().Id);

            // (3, 3) lies on the habitat, yet the shop's own tiles at (7, 1) do not block it.
            Assert.False(BoardBehaviour.Instance.CanPlaceBuilding(shopBehaviour, habitat.X + 2, habitat.Y + 2));
            Assert.True(BoardBehaviour.Instance.CanPlaceBuilding(shopBehaviour, shop.X, shop.Y));
        }
    }
}
