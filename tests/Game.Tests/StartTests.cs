/*
 * Checks that a first start makes a guest user on the test server with a Jungle bioma and a filled
 * board, and that the client board holds every stored building and the HUD shows the stored coins
 * and level. It then resets the host and boots again, and expects the same user guid rather than a
 * new guest.
 */
using System;
using System.Linq;
using Framework.GUI;
using Game.Docs.Shared;
using Game.Docs.Shared.Archetypes;
using Game.Screens;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class StartTests : GameTest
    {
        [Fact]
        public void FirstStartMakesAGuestAndShowsItsZoo()
        {
            StartToMap();

            Guid guid = Game.UserPrefs.Registry.UserGuid;
            ZooServer.ZooUser stored = Server.Server.Find(guid.ToString());
            Assert.NotNull(stored);
            Assert.Equal(BiomaType.Jungle, stored.User.BiomaType);
            Assert.NotEmpty(stored.Board.Instances);
            foreach (ArchetypeInstance instance in stored.Board.Instances.Values.Where(i => i is BuildingInstance))
            {
                Assert.True(BoardBehaviour.Instance.ZooBoard.Instances.ContainsKey(instance.Id), instance.ArchetypeID);
            }
            // The cast drops any fraction and "#,0" groups thousands under the current culture, so
            // 1234.7 coins is expected as "1,234" with a comma separator.
            string coins = "_fremiumCoinText: \"" + ((int)stored.User.Coins).ToString("#,0") + "\"";
            // This polls instead of asserting once, so the test still passes when the HUD writes
            // its text in a later frame than the one where the map loads.
            RunUntil(() => Host.Dump(ScreenControllerHUD.Controller.gameObject).Contains(coins));
            Assert.Contains("_levelText: \"" + stored.User.Level + "\"", Host.Dump(ScreenControllerHUD.Controller.gameObject));

            // This is the second start: the host state is cleared and the program boots on the
            // same registry, then the test waits for the map screen and a board.
            Host.Reset();
            Player.Program.Boot();
            RunUntil(() => Loaded<ScreenControllerMap>() && BoardBehaviour.Instance.ZooBoard != null, 900);

            Assert.Equal(guid, Game.UserPrefs.Registry.UserGuid);
            Assert.Equal(guid, BoardBehaviour.Instance.User.UserGuid);
        }
    }
}
