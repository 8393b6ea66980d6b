using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Framework.GUI;
using Game.Docs.Shared;
using Game.Docs.Shared.Archetypes.Missions;
using Game.Screens;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Missions, rewards and the store, each from the first start as a user goes through it.
    /// </summary>
    public class JobsRewardsTests : GameTest
    {
        private ZooServer.ZooUser Stored
        {
            get { return Server.Server.Find(Game.UserPrefs.Registry.UserGuid.ToString()); }
        }

        private static bool Visible<T>() where T : ScreenController, new()
        {
            return Loaded<T>() && ScreenManager.Instance.IsScreenVisible<T>();
        }

        /// <summary>
        /// Shown, with its transition over, so its buttons take taps.
        /// </summary>
        private static bool Shown<T>() where T : ScreenController, new()
        {
            return Visible<T>() && !ScreenManager.Instance.IsInTransitionOrLoadingState();
        }

        /// <summary>
        /// Taps the named object until the screen it opens is shown.
        /// </summary>
        private static void Open<T>(string path) where T : ScreenController, new()
        {
            RunUntil(() => Visible<T>() || (Tap(path) && false), 900);
            RunUntil(() => Shown<T>());
        }

        /// <summary>
        /// Taps the object named last in a path "a/b" (b below a), picking which of the objects
        /// of that name it is in the dump's order, as a player reading the screen would; a path
        /// that says which ("name#N") is the host's.
        /// </summary>
        private static bool Tap(string path)
        {
            if (path.Contains("#"))
            {
                return Host.Tap(path);
            }
            string[] names = path.Split('/');
            List<string> chain = new List<string>();
            int nth = 0;
            foreach (string line in Host.Dump().Split('\n'))
            {
                string trimmed = line.TrimStart(' ');
                int depth = (line.Length - trimmed.Length) / 2;
                int text = trimmed.IndexOf(": \"", StringComparison.Ordinal);
                string name = text < 0 ? trimmed : trimmed.Substring(0, text);
                chain.RemoveRange(Math.Min(depth, chain.Count), chain.Count - Math.Min(depth, chain.Count));
                if (name == names[names.Length - 1] && ++nth > 0 && (names.Length == 1 || chain.Contains(names[0])))
                {
                    return Host.Tap(name, nth);
                }
                chain.Add(name);
            }
            return false;
        }

        private static string Dump<T>() where T : ScreenController, new()
        {
            return Host.Dump(ScreenManager.Instance.GetScreen<T>().gameObject);
        }

        /// <summary>
        /// The first start to the map, where the new user's login reward is shown first; its claim
        /// (taken at login) closes it once the screen lets input through.
        /// </summary>
        private void StartPastDailyReward()
        {
            StartToMap();
            RunUntil(() => Visible<ScreenControllerDailyRewards>());
            RunUntil(() => { Host.Tap("_claimButton"); return !Visible<ScreenControllerDailyRewards>(); });
        }

        /// <summary>
        /// The player quits; meanwhile the server's stored user changes as days of play would
        /// change it; the player starts again, as the same user, to the map.
        /// </summary>
        private void ComeBack(ZooServer.ZooUser stored, Action<ZooServer.ZooUser> meanwhile)
        {
            Host.Reset();
            meanwhile(stored);
            Player.Program.Boot();
            RunUntil(() => Loaded<ScreenControllerMap>() && BoardBehaviour.Instance.ZooBoard != null, 900);
        }

        [Fact]
        public void AMissionObjectiveIsSkippedAndTheMissionsRewardClaimed()
        {
            StartPastDailyReward();
            ZooServer.ZooUser stored = Stored;
            float coins = stored.User.Coins;
            float premium = stored.User.PremiumCoins;

            // The zoo's event is declined first; its pending end holds back no other mission's
            // window.
            RunUntil(() => stored.Missions.ActiveMissions.Exists(m => m.ArchetypeID == "Event_Maintenance_001"));
            Open<ScreenControllerEvent>("_buttonEvent");
            RunUntil(() => { Host.Tap("_declineButton"); return !Visible<ScreenControllerEvent>(); });
            RunUntil(() => BoardBehaviour.Instance.MissionManager.PendingRewardMissions.Exists(m => m.Declined));

            // The keeper's balloon opens his mission.
            RunUntil(() => Balloon("Keeper") != null);
            Open<ScreenControllerMissions>(Balloon("Keeper"));
            MissionArchetype archetype = BoardBehaviour.Instance.MissionManager.GetActiveMission(ScreenControllerMissions.Controller.MissionInstanceID).Archetype as MissionArchetype;
            Assert.Equal("Keeper", archetype.StartCharacterId);
            Assert.Contains("_missionTitle: \"" + archetype.Name + "\"", Dump<ScreenControllerMissions>());
            Assert.Contains("ObjectiveSkipButtonTexts0: \"" + archetype.SkipCost + "\"", Dump<ScreenControllerMissions>());

            Host.Tap("ObjectiveSkipButtons0");
            RunUntil(() => Shown<ScreenControllerMissionsCompleted>());
            Assert.Equal(premium - archetype.SkipCost, stored.User.PremiumCoins);
            Assert.True(stored.Missions.ActiveMissions.Find(m => m.ArchetypeID == archetype.Id).Objectives[0].Skipped);
            Assert.Contains("_missionRewardCoins: \"" + (int)archetype.MissionReward.Coins + "\"", Dump<ScreenControllerMissionsCompleted>());

            Host.Tap("_claimButton");
            RunUntil(() => !Visible<ScreenControllerMissionsCompleted>());
            Assert.Equal(coins + archetype.MissionReward.Coins, stored.User.Coins);
            Assert.Equal(archetype.MissionReward.Experience, stored.User.XP);
            Assert.DoesNotContain(stored.Missions.ActiveMissions, m => m.ArchetypeID == archetype.Id);
            Assert.Contains(archetype.Id, stored.Missions.CompletedMissions[archetype.MissionType]);
            Assert.Null(BoardBehaviour.Instance.MissionManager.GetMissionInstanceByArchetype(archetype));
            RunUntil(() => Host.Dump(ScreenControllerHUD.Controller.gameObject).Contains("_fremiumCoinText: \"" + ((int)stored.User.Coins).ToString("#,0") + "\""));
            Assert.Contains("_premiumCoinText: \"" + (int)stored.User.PremiumCoins + "\"", Host.Dump(ScreenControllerHUD.Controller.gameObject));

            // From level 3 the day's daily mission is on the map's daily panel, skipped and
            // claimed the same way.
            ZooDatabase zoo = Framework.IO.DocumentService.DocumentService.Instance.GetDocument<ZooDatabase>("ZooDB");
            ComeBack(stored, user =>
            {
                user.User.SetCurrency(user.User.Currency + new Currency { Experience = zoo.GetExperiencePerLevel(3) + 1 });
                user.User.Level = 3;
            });
            RunUntil(() => Host.Dump().Contains("_dailyMissionButtons0") || (Host.Tap("_dailyMissionButton") && false));
            Open<ScreenControllerMissions>("_dailyMissionButtons0");
            archetype = BoardBehaviour.Instance.MissionManager.GetActiveMission(ScreenControllerMissions.Controller.MissionInstanceID).Archetype as MissionArchetype;
            Assert.True(archetype.IsDaily);
            Currency before = stored.User.Currency + new Currency();
            Host.Tap("ObjectiveSkipButtons0");
            RunUntil(() => Shown<ScreenControllerMissionsCompleted>());
            Host.Tap("_claimButton");
            RunUntil(() => !Visible<ScreenControllerMissionsCompleted>());
            Assert.Equal(before.PremiumCoins - archetype.SkipCost, stored.User.PremiumCoins);
            Assert.Equal(before.Food + archetype.MissionReward.Food, stored.User.Food);
        }

        [Fact]
        public void TheLoginRewardOfAnAnimalDayIsClaimedAsABox()
        {
            StartToMap();
            ZooServer.ZooUser stored = Stored;
            DailyRewards rewards = Framework.IO.DocumentService.DocumentService.Instance.GetDocument<DailyRewards>("DailyRewards");
            RunUntil(() => Shown<ScreenControllerDailyRewards>());
            // A new user's first login is the first day, its coins paid at login.
            Assert.Contains("_todaySlot\n      _textMultiplier: \"x" + (int)rewards.Rewards[0].RewardCoins + "\"", Dump<ScreenControllerDailyRewards>());
            Assert.Contains("_videoButton", Dump<ScreenControllerDailyRewards>());
            Assert.Equal(1, stored.User.DailyRewardCounter);
            RunUntil(() => { Host.Tap("_claimButton"); return !Visible<ScreenControllerDailyRewards>(); });

            // The seventh day in a row gives a random animal.
            ComeBack(stored, user => { user.User.DailyRewardCounter = 6; user.User.LastLoginDate = DateTime.UtcNow.AddDays(-1); });
            RunUntil(() => Shown<ScreenControllerDailyRewards>());
            Assert.Contains("_todaySlot\n      _textMultiplier: \"???\"", Dump<ScreenControllerDailyRewards>());
            Assert.DoesNotContain("_videoButton", Dump<ScreenControllerDailyRewards>());
            Assert.Empty(stored.Board.ZooInventory.AnimalInstances);

            RunUntil(() => { Host.Tap("_claimButton"); return !Visible<ScreenControllerDailyRewards>(); });
            RunUntil(() => Shown<ScreenControllerZooReward>());
            AnimalInstance animal = Assert.Single(stored.Board.ZooInventory.AnimalInstances.Values);
            Assert.Contains(rewards.AnimalRandomList, a => a.AnimalArchetypeId == animal.ArchetypeID);
            Assert.True(BoardBehaviour.Instance.ZooBoard.ZooInventory.AnimalInstances.ContainsKey(animal.Id));
            // The box's roulette turns, then offers to place the animal.
            RunUntil(() => Dump<ScreenControllerZooReward>().Contains("_placeButton"));
            Assert.False(stored.DailyAnimalPending);
        }

        [Fact]
        public void AVideoRewardFindsNoVideoAndGrantsNothing()
        {
            StartPastDailyReward();
            ZooServer.ZooUser stored = Stored;
            float coins = stored.User.Coins;
            float premium = stored.User.PremiumCoins;

            Open<ScreenControllerVideoRewards>("_videoRewardsButton");
            Assert.Contains("_videoRewardsText: \"_VIDEO_REWARDS_DESCRIPTION\"", Dump<ScreenControllerVideoRewards>());
            Assert.Equal(0, BoardBehaviour.Instance.dailyAdsData.AdsWatched);

            // The ad stand-in has no video: the screen closes on it and nothing is paid.
            RunUntil(() => { Host.Tap("_joinButton"); return !Visible<ScreenControllerVideoRewards>(); });
            RunUntil(() => !ScreenManager.Instance.IsInTransitionOrLoadingState());
            Assert.Equal(0, BoardBehaviour.Instance.dailyAdsData.AdsWatched);
            Assert.Null(BoardBehaviour.Instance.dailyAdsData.DateWatched);
            Assert.Equal(coins, stored.User.Coins);
            Assert.Equal(premium, stored.User.PremiumCoins);
            Assert.Contains("_fremiumCoinText: \"" + ((int)coins).ToString("#,0") + "\"", Host.Dump(ScreenControllerHUD.Controller.gameObject));
        }

        [Fact]
        public void CurrencyPacksAreRefusedUnpaidAndTheFreePackHasNoVideo()
        {
            StartPastDailyReward();
            ZooServer.ZooUser stored = Stored;
            float coins = stored.User.Coins;
            float premium = stored.User.PremiumCoins;

            // A pack of premium coins is bought through the billing stand-in, which answers
            // unpaid: the store closes and nothing is granted.
            Open<ScreenControllerIAP>("_premiumButton");
            Assert.Contains("_headerText: \"_IAP_HEADER_TICKETS\"", Dump<ScreenControllerIAP>());
            Assert.Contains("_nameText: \"_IAP_TITLE_TICKETSPACK1\"", Dump<ScreenControllerIAP>());
            string refused = null;
            Action<string, int> onRefused = (message, code) => refused = message;
            Prime31.GoogleIABManager.purchaseFailedEvent += onRefused;
            Host.Tap("_buyButton");
            RunUntil(() => !Visible<ScreenControllerIAP>() && !ScreenManager.Instance.IsInTransitionOrLoadingState());
            Frames(30);
            Prime31.GoogleIABManager.purchaseFailedEvent -= onRefused;
            Assert.Contains("tickets_pack_1", refused);
            Assert.Equal(premium, stored.User.PremiumCoins);
            Assert.Equal(premium, BoardBehaviour.Instance.User.PremiumCoins);

            // The free pack of coins asks for a video, which the ad stand-in does not have.
            Open<ScreenControllerIAP>("_fremiumButton");
            Assert.Contains("_headerText: \"_IAP_HEADER_COINS\"", Dump<ScreenControllerIAP>());
            Assert.Contains("_nameText: \"_IAP_TITLE_FREECOINSPACK\"", Dump<ScreenControllerIAP>());
            Tap("IAPPackage_Slot(Clone)/_buyButton");
            RunUntil(() => !Visible<ScreenControllerIAP>() && !ScreenManager.Instance.IsInTransitionOrLoadingState());
            Frames(30);
            Assert.NotNull(BoardBehaviour.Instance.dailyAdsData.DateFreeCoinsWatched);
            Assert.Equal(coins, stored.User.Coins);
            Assert.Equal(premium, stored.User.PremiumCoins);
            Assert.Contains("_fremiumCoinText: \"" + ((int)coins).ToString("#,0") + "\"", Host.Dump(ScreenControllerHUD.Controller.gameObject));

            // The next pack of coins is paid with the player's tickets; with none left, the game
            // says there are not enough.
            IAPDocument.Package pack = Framework.IO.DocumentService.DocumentService.Instance.GetDocument<IAPDocument>("IAP").GetPackageByID("CoinsPack1");
            for (int bought = 1; bought <= 2; bought++)
            {
                Open<ScreenControllerIAP>("_fremiumButton");
                Host.Tap("IAPPackage_Slot(Clone)/_buyButton", 2);
                RunUntil(() => !Visible<ScreenControllerIAP>() && !ScreenManager.Instance.IsInTransitionOrLoadingState());
                Frames(30);
                Assert.Equal(coins + pack.Reward, stored.User.Coins);
                Assert.Equal(premium - pack.TicketCost, stored.User.PremiumCoins);
            }
            Assert.True(Visible<ScreenControllerNoResources>());
        }

        [Fact]
        public void TheSpecialOfferShownAtMapLoadIsRefusedUnpaid()
        {
            StartPastDailyReward();
            ZooServer.ZooUser stored = Stored;
            float premium = stored.User.PremiumCoins;
            // The map asked for the running offer as it loaded.
            RunUntil(() => BoardBehaviour.Instance.ZooBoard.OfferInstance != null);
            OfferInstance offer = BoardBehaviour.Instance.ZooBoard.OfferInstance;
            Assert.Equal(offer.ArchetypeID, stored.User.LastSpecialOffer);
            Assert.True(stored.Board.Instances.ContainsKey(offer.Id));

            RunUntil(() => Host.Dump(ScreenControllerMap.Controller.gameObject).Contains(offer.ArchetypeID + "(Clone)"));

            Open<ScreenControllerSpecialOffer>("_specialOfferButton");
            // Two days left, or a moment less.
            Assert.Matches("_timeText: \"(2d 0h|1d 23h)\"", Dump<ScreenControllerSpecialOffer>());
            Assert.Contains("_amountText: \"x" + offer.Items[1].Amount + "\"", Dump<ScreenControllerSpecialOffer>());

            // Buying goes to the billing stand-in, which answers unpaid: the offer stays.
            string refused = null;
            Action<string, int> onRefused = (message, code) => refused = message;
            Prime31.GoogleIABManager.purchaseFailedEvent += onRefused;
            Host.Tap("_buyButton");
            RunUntil(() => !Visible<ScreenControllerSpecialOffer>() && !ScreenManager.Instance.IsInTransitionOrLoadingState());
            Frames(30);
            Prime31.GoogleIABManager.purchaseFailedEvent -= onRefused;
            Assert.Contains(Framework.IO.DocumentService.DocumentService.Instance.GetDocument<IAPDocument>("IAP").GetPackageByID(offer.ArchetypeID).AndroidId, refused);
            Assert.Same(offer, BoardBehaviour.Instance.ZooBoard.OfferInstance);
            Assert.True(stored.Board.Instances.ContainsKey(offer.Id));
            Assert.Equal(premium, stored.User.PremiumCoins);
            Assert.Empty(stored.Board.ZooInventory.AnimalInstances);
            Assert.Contains(offer.ArchetypeID + "(Clone)", Host.Dump(ScreenControllerMap.Controller.gameObject));

            // Opened again, it shows the offer's items anew, and closes.
            Open<ScreenControllerSpecialOffer>("_specialOfferButton");
            Assert.Contains("_amountText: \"x" + offer.Items[1].Amount + "\"", Dump<ScreenControllerSpecialOffer>());
            Host.Tap("_closeButton");
            RunUntil(() => !Visible<ScreenControllerSpecialOffer>() && !ScreenManager.Instance.IsInTransitionOrLoadingState());
        }

        [Fact]
        public void TheMailOfficesPremiumBoxIsOpenedAndItsAnimalPlaced()
        {
            StartPastDailyReward();
            ZooServer.ZooUser stored = Stored;
            // Until its mission has been seen, the office names the mission.
            RunUntil(() => Host.Tap("MailOffice") && Host.Dump().Contains("_MISSION_UNLOCK_BUILDING"));
            RunUntil(() => { Host.Tap("_button2"); return !Host.Dump().Contains("_MISSION_UNLOCK_BUILDING"); });

            // The keeper's mission about the office is seen.
            RunUntil(() => Balloon("Keeper") != null);
            Open<ScreenControllerMissions>(Balloon("Keeper"));
            Assert.Contains("_missionTitle: \"Mission_Campaign_217\"", Dump<ScreenControllerMissions>());
            RunUntil(() => { Host.Tap("_exitButton"); return !Visible<ScreenControllerMissions>(); });
            float coins = stored.User.Coins;
            float premium = stored.User.PremiumCoins;
            Open<ScreenControllerMailOffice>("MailOffice");
            RunUntil(() => Dump<ScreenControllerMailOffice>().Contains("_premiumText: \"_FREE\""));
            Assert.Contains("_freemiumText: \"_SHOW_VIDEO\"", Dump<ScreenControllerMailOffice>());

            // The free box of the day asks for a video, which the ad stand-in does not have.
            Host.Tap("_freemiumBuyButton");
            RunUntil(() => !ScreenManager.Instance.IsInTransitionOrLoadingState());
            Frames(30);
            Assert.Equal(DateTime.MinValue, stored.User.NextFreeFreemiumBoxDate);
            Assert.Equal(coins, stored.User.Coins);
            Assert.Contains("_freemiumText: \"_SHOW_VIDEO\"", Dump<ScreenControllerMailOffice>());

            // The first premium box is free; its animal goes to the inventory, the next one waits a day.
            Host.Tap("_premiumBuyButton");
            RunUntil(() => Shown<ScreenControllerZooReward>());
            AnimalInstance animal = Assert.Single(stored.Board.ZooInventory.AnimalInstances.Values);
            Assert.Contains(Framework.IO.DocumentService.DocumentService.Instance.GetDocument<ZooMailOfficeDocument>("ZooMailOffice").PremiumRewardsList, r => r.AnimalId == animal.ArchetypeID);
            Assert.Equal(premium, stored.User.PremiumCoins);
            Assert.True(stored.User.NextFreePremiumBoxDate > DateTime.UtcNow.AddHours(23));
            Assert.Matches("_premiumTimer: \"(1d 0h|23h 59m)\"", Dump<ScreenControllerMailOffice>());

            // Once the roulette has turned, the animal goes from the inventory into a new habitat
            // of its kind, which the player now places on the map.
            RunUntil(() => Dump<ScreenControllerZooReward>().Contains("_placeButton"));
            Host.Tap("_placeButton");
            RunUntil(() => !Visible<ScreenControllerZooReward>() && !Visible<ScreenControllerMailOffice>());
            Assert.Equal(eZooStates.PlaceFromInventory, BoardBehaviour.Instance.ZooState);
            Assert.False(BoardBehaviour.Instance.ZooBoard.ZooInventory.AnimalInstances.ContainsKey(animal.Id));
            Assert.Contains(BoardBehaviour.Instance.ZooBoard.Instances.Values, i => i is HabitatInstance && ((HabitatInstance)i).ListAnimalIds.Contains(animal.Id));
        }

        [Fact]
        public void ALevelUpIsSharedWithoutASignInAndTheGameRated()
        {
            StartPastDailyReward();
            ZooServer.ZooUser stored = Stored;
            ZooDatabase zoo = Framework.IO.DocumentService.DocumentService.Instance.GetDocument<ZooDatabase>("ZooDB");
            // A returning user a few points short of the next level.
            ComeBack(stored, user => user.User.SetCurrency(user.User.Currency + new Currency { Experience = zoo.GetExperiencePerLevel(2) - 5 }));

            // The keeper's mission about the office, claimed, takes the zoo past it and asks
            // for a rating.
            RunUntil(() => Balloon("Keeper") != null);
            Open<ScreenControllerMissions>(Balloon("Keeper"));
            Host.Tap("ObjectiveSkipButtons0");
            RunUntil(() => Shown<ScreenControllerMissionsCompleted>());
            Host.Tap("_claimButton");
            RunUntil(() => Shown<ScreenControllerLevelUp>(), 900);
            Assert.Equal(2, stored.User.Level);
            Assert.Equal(2, BoardBehaviour.Instance.User.Level);
            Assert.Contains("_titleText: \"_LEVEL 2\"", Dump<ScreenControllerLevelUp>());
            Assert.Contains("_rewardText: \"" + ((int)zoo.GetRewardPerLevel(2).Coins).ToString("#,0") + "\"", Dump<ScreenControllerLevelUp>());
            float premium = stored.User.PremiumCoins;

            // Sharing asks for a Facebook sign-in, which the stand-in refuses: nothing is shared
            // or paid, and the share's reward is still offered.
            Host.Tap("_shareButton");
            Frames(30);
            Assert.False(Framework.Social.FacebookProxy.Instance.IsLoggedIn);
            Assert.Equal(premium, stored.User.PremiumCoins);
            Assert.Contains("_shareRewardSprite", Dump<ScreenControllerLevelUp>());
            RunUntil(() => { Tap("ScreenViewLevelUp/_claimButton"); return !Visible<ScreenControllerLevelUp>(); });

            // Rating opens the store's page; the player's stats keep that the game was rated.
            Assert.Contains("_text: \"_ASK_RATE\"", Host.Dump());
            Assert.Equal(0, stored.Stats.GetGenericStat(ZooStats.eStat.RateUs));
            Host.Tap("_button3");
            RunUntil(() => stored.Stats.GetGenericStat(ZooStats.eStat.RateUs) == 1);
            Assert.DoesNotContain("_ASK_RATE", Host.Dump());
        }

        [Fact]
        public void TheZooEventIsPlayedItsRewardClaimedAndTheAchievementItCompletes()
        {
            StartPastDailyReward();
            ZooServer.ZooUser stored = Stored;
            MissionArchetype eventArchetype = BoardBehaviour.Instance.MissionManager.ArchetypeDB.Missions["Event_Maintenance_001"];
            MissionArchetype achievement = BoardBehaviour.Instance.MissionManager.ArchetypeDB.Missions["Mission_Achievement_002"];
            Currency before = stored.User.Currency + new Currency();

            // The event the zoo was given at its start is opened from the map's HUD and joined.
            RunUntil(() => stored.Missions.ActiveMissions.Exists(m => m.ArchetypeID == eventArchetype.Id));
            Open<ScreenControllerEvent>("_buttonEvent");
            Assert.Contains("_eventTitle: \"" + eventArchetype.Name + "\"", Dump<ScreenControllerEvent>());
            Assert.Contains("_eventCoins: \"" + (int)eventArchetype.MissionReward.Coins + "\"", Dump<ScreenControllerEvent>());
            RunUntil(() => { Host.Tap("_joinButton"); return !Visible<ScreenControllerEvent>(); });

            // Litter turns up on the paths; each tap on it scores, until the third star ends it.
            RunUntil(() => Visible<ScreenControllerEventCompleted>() || (Host.Tap("Ev_Maintenance(Clone)") && false), 900);
            RunUntil(() => Shown<ScreenControllerEventCompleted>());
            Assert.Contains("_eventText: \"" + eventArchetype.MissionAccomplishedText + "\"", Dump<ScreenControllerEventCompleted>());
            Assert.Contains("_starsOn2", Dump<ScreenControllerEventCompleted>());
            Host.Tap("_claimButton");
            RunUntil(() => !Visible<ScreenControllerEventCompleted>());
            Assert.Equal(before.Experience + eventArchetype.MissionReward.Experience, stored.User.XP);
            Assert.Equal(before.Coins + eventArchetype.MissionReward.Coins, stored.User.Coins);
            Assert.Equal(before.Food + eventArchetype.MissionReward.Food, stored.User.Food);
            Assert.DoesNotContain(stored.Missions.ActiveMissions, m => m.ArchetypeID == eventArchetype.Id);
            Assert.Null(BoardBehaviour.Instance.User.ZooEventStateInfo.CurrentEvent);

            // Its first event completes an achievement, claimed on the achievements screen; its
            // experience takes the zoo to the next level, which pays too.
            Open<ScreenControllerAchievements>("_achievementsButton");
            Assert.Contains("_achievementTitle: \"" + achievement.Name.ToUpperInvariant().Insert(0, "_") + "\"", Dump<ScreenControllerAchievements>());
            Tap("ScrollRect/_claimButton");
            RunUntil(() => Completed(stored, achievement));
            Assert.Equal(2, stored.User.Level);
            Assert.Equal(before.PremiumCoins + achievement.MissionReward.PremiumCoins + BoardBehaviour.Instance.ZooDatabase.GetRewardPerLevel(2).PremiumCoins, stored.User.PremiumCoins);
            RunUntil(() => !Dump<ScreenControllerAchievements>().Contains("_claimButton"));
            Assert.Null(BoardBehaviour.Instance.MissionManager.GetMissionInstanceByArchetype(achievement));
        }

        private static bool Completed(ZooServer.ZooUser stored, MissionArchetype archetype)
        {
            List<string> completed;
            return stored.Missions.CompletedMissions.TryGetValue(archetype.MissionType, out completed) && completed.Contains(archetype.Id);
        }

        [Fact]
        public void TheLeaderboardsAreShownAndTheirRewardsClaimed()
        {
            StartPastDailyReward();
            ZooServer.ZooUser stored = Stored;
            ZooDatabase zoo = Framework.IO.DocumentService.DocumentService.Instance.GetDocument<ZooDatabase>("ZooDB");
            // A returning player at the boards' level, second to a rival on experience, whose
            // period the server has since closed.
            ComeBack(stored, user =>
            {
                user.User.SetCurrency(user.User.Currency + new Currency { Experience = zoo.GetExperiencePerLevel(5) + 1 });
                user.User.Level = 5;
                bool decodingError;
                string rivalGuid = Regex.Match(Server.Server.Process("{\"Command\": \"RequestNewGuid\", \"Guid\": \"\", \"PersistentID\": 0, \"UserName\": \"Rival\", \"BiomaType\": 2}", out decodingError), "[0-9a-f]{8}(-[0-9a-f]{4}){3}-[0-9a-f]{12}").Value;
                ZooServer.ZooUser rival = Server.Server.Find(rivalGuid);
                rival.User.SetCurrency(rival.User.Currency + new Currency { Experience = zoo.GetExperiencePerLevel(6) + 1 });
                rival.User.Level = 6;
                Assert.Contains("\"Result\": \"0\"", Server.Server.Process("{\"Command\": \"FinishLeaderboard\", \"Guid\": \"\", \"PersistentID\": 0}", out decodingError));
            });
            Assert.True(stored.User.LeaderboardRewardsPending);
            RunUntil(() => Host.Dump(ScreenControllerMap.Controller.gameObject).Contains("_exclamationMarkProfile"));

            // The profile opens the boards on the experience board among all players.
            Open<ScreenControllerProfile>("_profileButton");
            Open<ScreenControllerLeaderboard>("_leaderboardButton");
            RunUntil(() => Dump<ScreenControllerLeaderboard>().Contains("Social_Slot(Clone)"));
            Assert.Contains("_nameText: \"" + stored.User.UserName + "\"", Dump<ScreenControllerLeaderboard>());
            Assert.Contains("_rankingText: \"2\"", Dump<ScreenControllerLeaderboard>());
            Assert.Matches("_leaderboardTimer: \"\\d+d \\d+h\"", Dump<ScreenControllerLeaderboard>());

            // Friends come from Facebook, which is not signed in: there is nobody to ask about.
            Host.Tap("_friendsToggle");
            RunUntil(() => !Dump<ScreenControllerLeaderboard>().Contains("Social_Slot(Clone)"));
            Assert.DoesNotContain("_leaderboardTimerGameObject", Dump<ScreenControllerLeaderboard>());

            // The closed period's rewards, one per board, for the player's place on each.
            Currency before = stored.User.Currency + new Currency();
            Currency rewards = new Currency();
            string[] boards = { DocumentTypes.k_Doc_ExpLeaderboardRewards, DocumentTypes.k_Doc_CoinsGeneratedLeaderboardRewards, DocumentTypes.k_Doc_AnimalsReleasedLeaderboardRewards };
            LeaderboardRewards.LeaderboardType[] types = { LeaderboardRewards.LeaderboardType.Exp, LeaderboardRewards.LeaderboardType.CoinsEarned, LeaderboardRewards.LeaderboardType.AnimalsReleased };
            for (int i = 0; i < boards.Length; i++)
            {
                rewards = rewards + Framework.IO.DocumentService.DocumentService.Instance.GetDocument<LeaderboardRewards>(boards[i]).GetRewardInfo(stored.LeaderboardPositions[types[i]]).GetCurrency();
            }
            Host.Tap("_claimRewardsButtonControlInput");
            RunUntil(() => Shown<ScreenControllerLeaderboardRewardsPopUp>());
            Assert.Contains("ExpRewardPosition: \"2º\"", Dump<ScreenControllerLeaderboardRewardsPopUp>());
            Assert.False(stored.User.LeaderboardRewardsPending);
            Assert.Equal(before.Coins + rewards.Coins, stored.User.Coins);
            Assert.Equal(before.PremiumCoins + rewards.PremiumCoins, stored.User.PremiumCoins);
            RunUntil(() => { Host.Tap("ButtonClaim"); return !Visible<ScreenControllerLeaderboardRewardsPopUp>(); });
            RunUntil(() => Host.Dump(ScreenControllerHUD.Controller.gameObject).Contains("_fremiumCoinText: \"" + ((int)stored.User.Coins).ToString("#,0") + "\""));
        }
    }
}
