using System;
using System.IO;
using System.Linq;
using Framework.GUI;
using Game.Docs.Shared;
using Game.Network;
using Game.Screens;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Jobs 34-39: social, account, settings, tools and what runs by itself.
    /// </summary>
    public class JobsSocialTests : GameTest
    {
        /// <summary>
        /// Shown, with its transition over (it has the focus its buttons need).
        /// </summary>
        private static bool Visible<T>() where T : ScreenController, new()
        {
            return Loaded<T>() && ScreenManager.Instance.IsScreenVisible<T>() && !ScreenManager.Instance.IsInTransitionOrLoadingState();
        }

        /// <summary>
        /// Taps until the screen the tap opens is shown (taps during a transition are ignored).
        /// </summary>
        private static void Open<T>(string button) where T : ScreenController, new()
        {
            RunUntil(() => { Host.Tap(button); return Visible<T>(); });
        }

        /// <summary>
        /// A second player on the same server: the Player's start again with a data folder of its own.
        /// </summary>
        private void StartAnotherPlayer()
        {
            Host.Reset();
            Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", Directory.CreateDirectory(Path.Combine(DataPath, "other")).FullName);
            StartToMap();
        }

        [Fact]
        public void VisitAnotherZooCollectThereAndComeBack()
        {
            StartToMap();
            Guid friend = Game.UserPrefs.Registry.UserGuid;
            // The friend buys a monkey (it comes with its habitat) and two hours go by: the habitat is full.
            JObject buy = CommandBuilder.BuildCommandBuyMapItemShop("Monkey", 10, 10, string.Empty, string.Empty, null, false);
            buy["Guid"] = friend.ToString();
            buy["PersistentID"] = 1000;
            bool decodingError;
            Assert.Contains("\"Result\": \"0\"", Server.Server.Process(buy.ToString(), out decodingError));
            Server.Server.Find(friend.ToString()).Board.Instances.Values.OfType<HabitatInstance>().Single().LastCoinsAccumDate = DateTime.UtcNow.AddHours(-2);
            // And a second zoo to visit.
            JObject register = CommandBuilder.BuildCommandRequestNewGuid("Second", "", "", "", "", "", "en", Game.Docs.Shared.Archetypes.BiomaType.Jungle);
            register["Guid"] = string.Empty;
            register["PersistentID"] = 0;
            Guid second = Guid.Parse((string)JObject.Parse(Server.Server.Process(register.ToString(), out decodingError))["Guid"]);

            StartAnotherPlayer();
            ZooServer.ZooUser me = Server.Server.Find(Game.UserPrefs.Registry.UserGuid.ToString());
            float coins = me.User.Coins;
            Open<ScreenControllerProfile>("_profileButton");
            Open<ScreenControllerSocial>("_socialButton");
            RunUntil(() => Host.Dump(ScreenControllerSocial.Controller.gameObject).Contains("_nameText: \"" + Server.Server.Find(friend.ToString()).User.UserName + "\""));
            Host.Tap("_visitButton");
            RunUntil(() => BoardBehaviour.Instance.IsVisitMode && Host.Dump(ScreenControllerMap.Controller.gameObject).Contains("Monkey(Clone)"));
            Assert.Equal(friend, me.Visiting);

            RunUntil(() => { Host.Tap("JungleHabitat"); return me.User.Coins > coins; });
            RunUntil(() => Host.Dump(ScreenControllerHUD.Controller.gameObject).Contains("_fremiumCoinText: \"" + ((int)me.User.Coins).ToString("#,0") + "\""));

            Host.Tap("_backVisitModeButton");
            RunUntil(() => me.Visiting == Guid.Empty && Host.Dump(ScreenControllerSocial.Controller.gameObject).Contains("_visitCountText: \"4\""));
            Assert.Contains(friend, me.User.VisitInformation.UsersVisited);
            Assert.False(BoardBehaviour.Instance.IsVisitMode);
            Assert.Contains("_visitButtonOff", Host.Dump(ScreenControllerSocial.Controller.gameObject));

            // The second zoo, visited in the same session, has its buildings as the first had.
            RunUntil(() => !ScreenManager.Instance.IsInTransitionOrLoadingState());
            Host.Tap("_visitButton");
            RunUntil(() => BoardBehaviour.Instance.IsVisitMode && me.Visiting == second && !ScreenManager.Instance.IsInTransitionOrLoadingState());
            RunUntil(() => Host.Dump(ScreenControllerMap.Controller.gameObject).Contains("\n  RescueTeam\n"));
            Frames(30);
            foreach (string building in new[] { "Gate", "RescueTeam", "Headquarters", "AdministrativeCenter" })
            {
                Assert.Matches("\n  " + building + "\n    \\S+\\(Clone\\)\n", Host.Dump(ScreenControllerMap.Controller.gameObject));
            }
        }

        [Fact]
        public void ProfileRefusesTheFacebookLinkAndNamesTheZoo()
        {
            StartToMap();
            ZooServer.ZooUser me = Server.Server.Find(Game.UserPrefs.Registry.UserGuid.ToString());
            Open<ScreenControllerProfile>("_profileButton");

            // The sign-in stand-in answers not signed in: the account stays unlinked and no
            // restore is offered.
            Host.Tap("_facebookLinkButton");
            Frames(30);
            Assert.Contains("_facebookLinkButtonText: \"_LINKACCOUNT\"", Host.Dump(ScreenControllerProfile.Controller.gameObject));
            Assert.Equal(string.Empty, me.User.FacebookID);
            Assert.Null(ScreenControllerRestoreAccount.Controller);

            Assert.True(Host.TypeText("_zooNameInputField", "Lemur Park"));
            RunUntil(() => me.Board.ZooName == "Lemur Park" && BoardBehaviour.Instance.ZooBoard.ZooName == "Lemur Park");
            Assert.Equal("Lemur Park", me.User.UserName);

            // The next start shows the name the server keeps.
            Host.Reset();
            Player.Program.Boot();
            RunUntil(() => Loaded<ScreenControllerMap>() && BoardBehaviour.Instance.ZooBoard != null, 900);
            Open<ScreenControllerProfile>("_profileButton");
            Assert.Contains("_zooNameInputField: \"Lemur Park\"", Host.Dump(ScreenControllerProfile.Controller.gameObject));
        }

        [Fact]
        public void OptionsAndLanguageAreSavedWhenTheOptionsClose()
        {
            StartToMap();
            ZooServer.ZooUser me = Server.Server.Find(Game.UserPrefs.Registry.UserGuid.ToString());
            Open<ScreenControllerOptions>("_settingsButton");

            // Music off: the slider is dragged to its end and released.
            Assert.True(Host.Slide("_musicSlider", 0.2f));
            Host.Tap("_musicControlInput");
            Assert.Contains("_musicSlider: 0", Host.Dump(ScreenControllerOptions.Controller.gameObject));

            // The second of the languages the game holds.
            Open<ScreenControllerLanguages>("_languageButton");
            Host.Tap("_toggle", 3);
            Assert.Contains("_textSelect: \"_LANGUAGE__languages1\"", Host.Dump(ScreenControllerOptions.Controller.gameObject));
            Assert.Equal("_languages1", Game.UserPrefs.Registry.UserLanguage);
            RunUntil(() => { Host.Tap("_closeButton", 2); return !ScreenManager.Instance.IsScreenVisible<ScreenControllerLanguages>(); });

            Open<ScreenControllerCredits>("_creditsButton");
            RunUntil(() => { Host.Tap("_closeButton"); return !ScreenManager.Instance.IsScreenVisible<ScreenControllerCredits>(); });
            RunUntil(() => { Host.Tap("_closeButton"); return !ScreenManager.Instance.IsScreenVisible<ScreenControllerOptions>(); });

            RunUntil(() => me.Options.Language == "_languages1");
            Assert.False(me.Options.Music);
            Assert.True(me.Options.Sound);
        }

        [Fact]
        public void BrowseTheWelcomeTipsAchievementsAndCollection()
        {
            Player.Program.Boot();
            RunUntil(() => Visible<ScreenControllerCharacterTip>() && Host.Dump(ScreenControllerCharacterTip.Controller.gameObject).Contains("_message: \"_TUTORIAL_WELCOME_1\""), 900);
            foreach (string tip in new[] { "_TUTORIAL_WELCOME_2", "_TUTORIAL_WELCOME_3" })
            {
                RunUntil(() => { Host.Tap("_continueButton"); return Host.Dump(ScreenControllerCharacterTip.Controller.gameObject).Contains("_message: \"" + tip + "\""); });
            }
            RunUntil(() => { Host.Tap("_continueButton"); return !ScreenManager.Instance.IsScreenVisible<ScreenControllerCharacterTip>(); });
            RunUntil(() => Host.Tap("_buttonJungle"));
            RunUntil(() => Host.Tap("_buttonConfirmation"));
            RunUntil(() => Loaded<ScreenControllerMap>() && BoardBehaviour.Instance.ZooBoard != null, 900);

            // The content's one achievement, with its reward.
            Open<ScreenControllerAchievements>("_achievementsButton");
            string achievements = Host.Dump(ScreenControllerAchievements.Controller.gameObject);
            Assert.Contains("_achievementTitle: \"_MISSION_ACHIEVEMENT_001\"", achievements);
            Assert.Contains("_achievementXP: \"20\"", achievements);
            RunUntil(() => { Host.Tap("_exitButton"); return !ScreenManager.Instance.IsScreenVisible<ScreenControllerAchievements>(); });

            // The content's one collection, its animals named.
            Open<ScreenControllerProfile>("_profileButton");
            Open<ScreenControllerCollection>("_collectionsButton");
            string collection = Host.Dump(ScreenControllerCollection.Controller.gameObject);
            Assert.Contains("_titleText: \"_COLLECTION_TITLE_SAVANNAHCOLLECTION\"", collection);
            Assert.Contains("_nameText: \"_LION\"", collection);
            Assert.Contains("_nameText: \"_ZEBRA\"", collection);
        }

        [Fact]
        public void DeveloperToolsCheatSaveLoadDeleteZoosRemoveUsersAndDeleteTheUser()
        {
            StartToMap();
            Guid other = Game.UserPrefs.Registry.UserGuid;
            StartAnotherPlayer();
            ZooServer.ZooUser me = Server.Server.Find(Game.UserPrefs.Registry.UserGuid.ToString());
            float coins = me.User.Coins;

            // The profile's cheat popup: a code the server pays.
            Open<ScreenControllerProfile>("_profileButton");
            Open<ScreenControllerCheatPopUp>("_cheatButton");
            Assert.True(Host.TypeText("_cheatInputField", "coins 500"));
            Host.Tap("_cheatButton", 2);
            RunUntil(() => !ScreenManager.Instance.IsScreenVisible<ScreenControllerCheatPopUp>() && me.User.Coins == coins + 500);

            // The street fix: the buildings go to the inventory, the server puts back a new zoo's
            // roads and the game restarts and lays them anew.
            Open<ScreenControllerCheatPopUp>("_cheatButton");
            Host.TypeText("_cheatInputField", "Street Fix");
            Host.Tap("_cheatButton", 2);
            RunUntil(() => Loaded<ScreenControllerMap>() && ScreenManager.Instance.IsScreenVisible<ScreenControllerMap>() && !ScreenManager.Instance.IsScreenVisible<ScreenControllerProfile>(), 900);
            RunUntil(() => me.Board.Roads.Count == 7);
            Assert.Equal(me.Board.Roads.OrderBy(r => r), BoardBehaviour.Instance.ZooBoard.Roads.Distinct().OrderBy(r => r));

            // The cheats screen: a level up, then a zoo saved, loaded (a copy the game restarts as) and deleted.
            int frames;
            Player.Program.Run("cheats", out frames);
            RunUntil(() => Visible<ScreenControllerCheats>());
            Host.Tap("_cheat2Button");
            RunUntil(() => me.User.Level == 2 && Host.Dump(ScreenControllerHUD.Controller.gameObject).Contains("_levelText: \"2\"") && Visible<ScreenControllerLevelUp>());
            RunUntil(() => { Host.Tap("_claimButton"); return !ScreenManager.Instance.IsScreenVisible<ScreenControllerLevelUp>(); });
            Open<ScreenControllerLoadSaveScene>("_loadSaveButton");
            RunUntil(() => Visible<ScreenControllerPopupGeneric>());
            Assert.Contains("_text: \"No available zoos to load\"", Host.Dump(GameObject.Find("Screens")));
            RunUntil(() => { Host.Tap("_button2"); return !ScreenManager.Instance.IsScreenVisible<ScreenControllerPopupGeneric>(); });
            RunUntil(() => Visible<ScreenControllerLoadSaveScene>());
            Assert.True(Host.TypeText("_sceneNameInputField", "Level two"));
            Host.Tap("_buttonSaveScene");
            RunUntil(() => Host.Dump(ScreenControllerLoadSaveScene.Controller.gameObject).Contains("SceneName: \"SAVE Level two\""));
            Host.Tap("ButtonLoad");
            RunUntil(() => Game.UserPrefs.Registry.UserGuid != me.User.UserGuid && Loaded<ScreenControllerMap>() && BoardBehaviour.Instance.ZooBoard != null, 900);
            ZooServer.ZooUser copy = Server.Server.Find(Game.UserPrefs.Registry.UserGuid.ToString());
            Assert.Equal(2, copy.User.Level);
            Player.Program.Run("cheats", out frames);
            Open<ScreenControllerLoadSaveScene>("_loadSaveButton");
            RunUntil(() => Host.Tap("ButtonDelete"));
            RunUntil(() => copy.SavedZoos.Count == 0);

            // The users listed in the working folder's file are removed.
            File.WriteAllText("hackers_alt.txt", other + "\n");
            try
            {
                Player.Program.Run("removeusers", out frames);
                RunUntil(() => Server.Server.Find(other.ToString()) == null);
            }
            finally
            {
                File.Delete("hackers_alt.txt");
            }

            // Deleting the user's data starts the game anew as a new player.
            Player.Program.Run("cheats", out frames);
            RunUntil(() => Visible<ScreenControllerCheats>());
            Host.Tap("_resetProfileButton");
            RunUntil(() => Server.Server.Find(copy.User.UserGuid.ToString()) == null && Visible<ScreenControllerSelectBioma>(), 900);
            Assert.Equal(Guid.Empty, Game.UserPrefs.Registry.UserGuid);
        }

        [Fact]
        public void StatsMissionsDailyResetPauseResumeAndLostConnectionRunByThemselves()
        {
            int recorded = GameAnalyticsSDK.GameAnalytics.RecordedEvents.Count;
            StartToMap();
            ZooServer.ZooUser me = Server.Server.Find(Game.UserPrefs.Registry.UserGuid.ToString());
            // At boot: the missions are activated on the server; the analytics record the screens
            // and the biome chosen.
            RunUntil(() => me.Missions.ActiveMissions.Any(m => m.ArchetypeID == "Mission_Campaign_001"));
            string[] events = GameAnalyticsSDK.GameAnalytics.RecordedEvents.Skip(recorded).ToArray();
            Assert.Contains("Design|Bioma:SelectBioma:Jungle", events);
            Assert.Contains("Design|Screen:Scr_Map", events);

            // A day goes by, yesterday's daily mission done; the player has a monkey. The next start
            // resets the daily missions and syncs the stats.
            JObject buy = CommandBuilder.BuildCommandBuyMapItemShop("Monkey", 10, 10, string.Empty, string.Empty, null, false);
            buy["Guid"] = me.User.UserGuid.ToString();
            buy["PersistentID"] = 1000;
            bool decodingError;
            Server.Server.Process(buy.ToString(), out decodingError);
            HabitatInstance habitat = me.Board.Instances.Values.OfType<HabitatInstance>().Single();
            me.User.LastLoginDate = DateTime.UtcNow.AddDays(-1);
            me.Stats.SetSpecificStat(ZooStats.eStat.MissionAccomplished, "Mission_Daily_001", 1);
            Host.Reset();
            Player.Program.Boot();
            RunUntil(() => Loaded<ScreenControllerMap>() && BoardBehaviour.Instance.ZooBoard != null, 900);
            RunUntil(() => me.Stats.GetSpecificStat(ZooStats.eStat.MissionAccomplished, "Mission_Daily_001") == 0);

            // Auto-collect bought (it collects at once); back on the map, the player leaves: reminders
            // are scheduled, and while away an hour goes by. Back: the reminders are cancelled, the
            // server time asked, the zoo collected.
            Open<ScreenControllerAutocollect>("_specialShopButton");
            Host.Tap("_packageButtons1");
            RunUntil(() => BoardBehaviour.Instance.ZooBoard.AutoCollectEnabled && habitat.LastCoinsAccumDate >= me.Board.AutoCollect.AutoCollectStartDate);
            RunUntil(() => { Host.Tap("_closeButton"); return Visible<ScreenControllerMap>(); });
            Host.Pause(true);
            Assert.Contains(LocalNotifications.Scheduled, n => n.Id == 2);
            habitat.LastCoinsAccumDate = DateTime.UtcNow.AddHours(-1);
            float coins = me.User.Coins;
            Host.Pause(false);
            Assert.Empty(LocalNotifications.Scheduled);
            RunUntil(() => me.User.Coins >= coins + habitat.CapCoins);
            RunUntil(() => Host.Dump(ScreenControllerHUD.Controller.gameObject).Contains("_fremiumCoinText: \"" + ((int)me.User.Coins).ToString("#,0") + "\""));

            // The server goes away: the next request gives up and the game offers to retry. Once
            // the server is back, the retry starts the game again from the splash, as the same
            // player.
            Framework.Network.NetworkScheduler.Instance.TimeoutSeconds = 0.2f;
            Server.Stop();
            Host.Pause(true);
            Host.Pause(false);
            RunUntil(() => Visible<ScreenControllerPopupGeneric>() && Host.Dump(GameObject.Find("Screens")).Contains("_text: \"_ERROR_SERVER_DOWN\""), 5000);
            Server.Start();
            Assert.True(Host.Tap("_button2"));
            RunUntil(() => Visible<ScreenControllerSplash>(), 900);
            RunUntil(() => Loaded<ScreenControllerMap>() && BoardBehaviour.Instance.ZooBoard != null && Visible<ScreenControllerMap>(), 900);
            Assert.Equal(me.User.UserGuid, Game.UserPrefs.Registry.UserGuid);
            Assert.Same(me, Server.Server.Find(me.User.UserGuid.ToString()));

            // A retry drops the request the server is still working on: its answer is not taken,
            // and the requests after it go on.
            Framework.Network.NetworkScheduler scheduler = Framework.Network.NetworkScheduler.Instance;
            scheduler.TimeoutSeconds = 10f;
            Frames(30);
            bool dropped = false, next = false;
            scheduler.ScheduleMessage(CommandBuilder.BuildCommandGetServerTime(), message => dropped = true);
            System.Threading.Thread.Sleep(500);
            scheduler.DropAllMessagesAndRunAgain();
            scheduler.ScheduleMessage(CommandBuilder.BuildCommandGetServerTime(), message => next = true);
            RunUntil(() => next);
            Assert.False(dropped);
        }
    }
}
