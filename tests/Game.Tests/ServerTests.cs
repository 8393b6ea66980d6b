using System;
using System.Collections.Generic;
using Framework.Network;
using Game.Docs.Shared;
using Game.Docs.Shared.Archetypes;
using Game.Network;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Game.Tests
{
    public class ServerTests : GameTest
    {
        private NetworkScheduler _scheduler;

        /// <summary>
        /// Sends one command through the scheduler's HTTP send thread and returns the answer its
        /// response handler receives in Update.
        /// </summary>
        private JObject Send(JObject command)
        {
            JObject answer = null;
            _scheduler.ScheduleMessage(command, message => answer = message.JSONResponse);
            RunUntil(() => answer != null);
            return answer;
        }

        private Guid NewUserLoggedIn()
        {
            _scheduler = Put<NetworkScheduler>();
            _scheduler.ServerURL = Server.URL;
            JObject created = Send(CommandBuilder.BuildCommandRequestNewGuid("Guest1", "", "", "", "", "", "English", BiomaType.Jungle));
            Guid guid = new Guid((string)created["Guid"]);
            _scheduler.SetUserGuid(guid);
            Assert.Equal(0, (int)Send(CommandBuilder.BuildCommandResetPersistentID())["Result"]);
            return guid;
        }

        [Fact]
        public void NewUserLogsInAndBuysThroughTheHttpPath()
        {
            Guid guid = NewUserLoggedIn();

            JObject login = Send(CommandBuilder.BuildCommandRequestLogin());
            LoginResult loginResult = CommandBuilder.Deserialize<LoginResult>(login["LoginResult"].ToString());
            GameUser user = CommandBuilder.Deserialize<GameUser>(loginResult.DocGameUser);
            Assert.Equal(guid, user.UserGuid);

            JObject bought = Send(CommandBuilder.BuildCommandBuyMapItemShop("Tree", 30, 30, Guid.Empty.ToString(), Guid.Empty.ToString(), new List<int>(), false));

            Assert.Equal(0, (int)bought["Result"]);
            Assert.Equal("Tree", CommandBuilder.Deserialize<ArchetypeInstance>((string)bought["ArchetypeInstance"]).ArchetypeID);
            Assert.Equal(user.Coins - 50, Server.Server.Find(guid.ToString()).User.Coins);
        }

        [Fact]
        public void PurchaseBeyondTheUsersCoinsIsRefused()
        {
            Guid guid = NewUserLoggedIn();
            float coins = Server.Server.Find(guid.ToString()).User.Coins;

            JObject refused = Send(CommandBuilder.BuildCommandBuyMapItemShop("InvestigationCenter", 30, 30, Guid.Empty.ToString(), Guid.Empty.ToString(), new List<int>(), false));

            Assert.Equal(NetworkConstantsZoo.k_Result_NotEnoughCoins, (int)refused["Result"]);
            Assert.Equal(coins, Server.Server.Find(guid.ToString()).User.Coins);
        }
    }
}
