/*
 * Writes each of the three login documents (the archetype database, the zoo board and the game
 * user) to JSON with the game's serializer settings, loads it back through the document service,
 * then checks that concrete types and field values survive. Only the database goes through the
 * gzipped form; the board and the user go as plain JSON.
 */
using System;
using System.Collections.Generic;
using Framework.Algorithms.Compression;
using Framework.IO.DocumentService;
using Game.Docs.Shared;
using Game.Docs.Shared.Archetypes;
using Game.Docs.Shared.Archetypes.Missions;
using Newtonsoft.Json;
using Xunit;

namespace Game.Tests
{
    public class DocumentsTests : EngineTest
    {
        /// <summary>
        /// Serialized as the server sends a login document, read back as StartTask hands it to
        /// the document service.
        /// </summary>
        private static T RoundTrip<T>(DocumentService service, string key, T document, bool gzipped) where T : Document
        {
            string json = JsonConvert.SerializeObject(document, Formatting.None, CommandProcessorZoo.GetSerializationSettings(new KnownTypesBinder()));
            // Both arms of the condition share a type, so GZip.Zip returns a string here; the flag
            // tells the manager which form the payload has.
            SchedulerDocumentServiceManager manager = new SchedulerDocumentServiceManager(key, typeof(T), gzipped ? GZip.Zip(json) : json, gzipped);
            service.AddDocument(key, manager, manager.ObjectManaged);
            return service.GetDocument<T>(key);
        }

        [Fact]
        public void LoginDocumentsKeepEveryKindOfArchetypeAndInstance()
        {
            DocumentService service = Put<DocumentService>();
            ArchetypeDatabase database = new ArchetypeDatabase();
            // One archetype of each kind, with distinct ids, since AddArchetype takes the id as
            // its key.
            List<Archetype> archetypes = new List<Archetype>
            {
                new HabitatArchetype { Id = "Savannah1", HabitatType = HabitatType.Savannah },
                new AnimalArchetype { Id = "Zebra" },
                new BuildingArchetype { Id = "IceCreamShop" },
                new DecorationArchetype { Id = "Tree" },
                new ObstacleArchetype { Id = "Rock" },
                new CharacterArchetype { Id = "Keeper" },
                new CropsArchetype { Id = "Carrot" },
                new OfferArchetype { Id = "Offer1" },
                new ExpansionArchetype { Id = "Region1" },
                new BuildingElementArchetype { Id = "LimitIceCreamShop", Building = "IceCreamShop" },
                new InvestigationArchetype { Id = "Research1", Building = "InvestigationCenter" },
                new UpgradeArchetype { Id = "Upgrade1" },
                new EventArchetype { Id = "Event1" },
                new MissionArchetype { Id = "Mission1" },
                new RescueMissionArchetype { Id = "Rescue1" },
                new RescueTeamArchetype { Id = "RescueTeam" },
            };
            foreach (Archetype archetype in archetypes)
            {
                database.AddArchetype(archetype.Id, archetype);
            }

            ArchetypeDatabase loaded = RoundTrip(service, "ArchetypeDB", database, true);

            foreach (Archetype archetype in archetypes)
            {
                // IsType wants the exact runtime type, not just Archetype, so an entry read back
                // as its base class fails here.
                Assert.IsType(archetype.GetType(), loaded.GetArchetype(archetype.Id));
            }
            // The per-kind dictionaries of the loaded database hold the entries as well, and
            // HabitatType, a field of a derived archetype, keeps its value.
            Assert.Equal(HabitatType.Savannah, loaded.Habitats["Savannah1"].HabitatType);
            Assert.Contains("Zebra", loaded.Animals.Keys);
            Assert.Contains("Research1", loaded.Investigations.Keys);
            Assert.Contains("LimitIceCreamShop", loaded.BuildingElements.Keys);

            ZooBoard board = new ZooBoard(BiomaType.Jungle);
            HabitatInstance habitat = new HabitatInstance { Id = Guid.NewGuid(), ArchetypeID = "Savannah1", X = 3, Y = 4 };
            ShopInstance shop = new ShopInstance { Id = Guid.NewGuid(), ArchetypeID = "IceCreamShop", X = 8, Y = 2 };
            board.AddInstance(habitat);
            board.AddInstance(shop);
            ZooBoard loadedBoard = RoundTrip(service, "ZooBoard", board, false);

            // Y is 4 and X is 3, so a swapped coordinate would fail.
            Assert.Equal(4, loadedBoard.HabitatInstances[habitat.Id].Y);
            Assert.Equal("IceCreamShop", loadedBoard.ShopInstances[shop.Id].ArchetypeID);

            GameUser user = new GameUser { UserGuid = Guid.NewGuid(), UserName = "Guest1", Currency = new Currency { Coins = 1500 }, BiomaType = BiomaType.Jungle };
            GameUser loadedUser = RoundTrip(service, "GameUser", user, false);

            Assert.Equal(user.UserGuid, loadedUser.UserGuid);
            // Coins were set through the nested Currency and are read back through the user's
            // Coins.
            Assert.Equal(1500, loadedUser.Coins);
            Assert.Equal(BiomaType.Jungle, loadedUser.BiomaType);
        }
    }
}
