// Stand-in for the game's server: the reward and store commands (missions, mail boxes, resources,
// in-app purchases, the special offer, the rescue team, the headquarters, leaderboard rewards and
// cheats).
using System;
using System.Collections.Generic;
using Game;
using Game.Docs.Shared;
using Game.Docs.Shared.Archetypes;
using Game.Docs.Shared.Archetypes.Missions;
using Game.Docs.Shared.Archetypes.Missions.Conditions;
using Game.Network;

public partial class ZooServer
{
    #region Missions
    protected override int DoCommandActivateMissions(string strUserGuid, List<string> missionArchetypeIdList, out List<MissionInstance> listInstances, out ZooStats statsChanged)
    {
        listInstances = new List<MissionInstance>();
        statsChanged = new ZooStats();
        ZooUser user = Find(strUserGuid);
        if (user == null)
        {
            return Fail(NetworkConstantsZoo.k_Result_InvalidGuid);
        }
        foreach (string id in missionArchetypeIdList ?? new List<string>())
        {
            MissionArchetype archetype;
            if (_content.Archetypes.Missions.TryGetValue(id, out archetype))
            {
                listInstances.Add(user.Missions.ActiveMissions.Find(m => m.ArchetypeID == id) ?? NewMission(user, archetype));
            }
        }
        return Fail(listInstances.Count > 0 ? Ok : NetworkConstantsZoo.k_Result_DataNotPresent);
    }

    /// <summary>
    /// A partial objective counts from the player's stats as they are now, a whole one from zero.
    /// </summary>
    private MissionInstance NewMission(ZooUser user, MissionArchetype archetype)
    {
        MissionInstance mission = new MissionInstance { Id = Guid.NewGuid(), ArchetypeID = archetype.Id };
        foreach (Condition objective in archetype.Objectives)
        {
            Condition condition = new Condition(objective);
            condition.Id = Guid.NewGuid();
            condition.ZooStats = objective.IsPartial ? new ZooStats(user.Stats) : new ZooStats();
            mission.Objectives.Add(condition);
        }
        user.Missions.ActiveMissions.Add(mission);
        AddToBoard(user, mission);
        return mission;
    }

    protected override int DoCommandMissionCompleted(string strUserGuid, Guid missionInstanceGuid, string archetypeId, int iScore, bool isDeclineEvent, out Currency reward, out ServerUserState userState, out ZooStats statsChanged)
    {
        reward = new Currency();
        userState = null;
        statsChanged = new ZooStats();
        ZooUser user = Find(strUserGuid);
        MissionInstance mission = user == null ? null : Mission(user, missionInstanceGuid.ToString());
        MissionArchetype archetype = Arch(archetypeId) as MissionArchetype;
        // An achievement is instanced by the client; one not completed yet is paid once.
        if (user == null || archetype == null || (mission == null ? !archetype.IsAchievement || Completed(user, archetype) : mission.ArchetypeID != archetypeId))
        {
            return Fail(user == null ? NetworkConstantsZoo.k_Result_InvalidGuid : NetworkConstantsZoo.k_Result_DataNotPresent);
        }
        reward = isDeclineEvent ? new Currency() : MissionReward(user, archetype, iScore);
        Give(user, reward);
        RemoveMission(user, missionInstanceGuid);
        // A claimed mission is accomplished, so it is not offered again; an event may come back.
        if (!archetype.IsEvent)
        {
            user.Stats.SetSpecificStat(ZooStats.eStat.MissionAccomplished, archetype.Id, 1);
            statsChanged.SetSpecificStat(ZooStats.eStat.MissionAccomplished, archetype.Id, 1);
        }
        if (!archetype.IsDaily && !archetype.IsTemporal && !archetype.IsEvent)
        {
            List<string> completed;
            if (!user.Missions.CompletedMissions.TryGetValue(archetype.MissionType, out completed))
            {
                completed = new List<string>();
                user.Missions.CompletedMissions.Add(archetype.MissionType, completed);
            }
            if (!completed.Contains(archetype.Id))
            {
                completed.Add(archetype.Id);
            }
        }
        userState = State(user);
        return Ok;
    }

    /// <summary>
    /// A mission pays its reward; an event pays by the stars its score reaches at the player's
    /// level: experience for one, coins for two, food for three.
    /// </summary>
    private static Currency MissionReward(ZooUser user, MissionArchetype archetype, int score)
    {
        int level = user.User.Level;
        if (!archetype.IsEvent)
        {
            return archetype.MissionReward + new Currency();
        }
        return new Currency
        {
            Experience = score >= archetype.GetScore1StarByLevel(level) ? archetype.Get1StarXPPrize(level) : 0,
            Coins = score >= archetype.GetScore2StarsByLevel(level) ? archetype.Get2StarCoinsPrize(level) : 0,
            Food = score >= archetype.GetScore3StarsByLevel(level) ? archetype.Get3StarCoinsPrize(level) : 0
        };
    }

    private static bool Completed(ZooUser user, MissionArchetype archetype)
    {
        List<string> completed;
        return user.Missions.CompletedMissions.TryGetValue(archetype.MissionType, out completed) && completed.Contains(archetype.Id);
    }

    private static MissionInstance Mission(ZooUser user, string strGuid)
    {
        Guid id;
        if (!Guid.TryParse(strGuid, out id))
        {
            return null;
        }
        return user.Missions.ActiveMissions.Find(m => m.Id == id) ?? user.Missions.PendingRewardMissions.Find(m => m.Id == id) ?? Instance<MissionInstance>(user, strGuid);
    }

    private static void RemoveMission(ZooUser user, Guid id)
    {
        user.Missions.ActiveMissions.RemoveAll(m => m.Id == id);
        user.Missions.PendingRewardMissions.RemoveAll(m => m.Id == id);
        user.Board.Instances.Remove(id);
    }

    /// <summary>
    /// A skipped objective is named by its own id: the active mission that holds it.
    /// </summary>
    private static MissionInstance MissionOfObjective(ZooUser user, string strObjectiveGuid)
    {
        return user.Missions.ActiveMissions.Find(m => m.Objectives.Exists(o => o.Id.ToString() == strObjectiveGuid));
    }

    private static void SkipObjective(MissionInstance mission, string strObjectiveGuid)
    {
        Condition objective = mission.Objectives.Find(o => o.Id.ToString() == strObjectiveGuid && o.Skippable);
        if (objective != null)
        {
            objective.Skipped = true;
        }
    }

    protected override int DoCommandDeleteInstances(string strUserGuid, List<string> instanceGuids)
    {
        ZooUser user = Find(strUserGuid);
        if (user == null)
        {
            return Fail(NetworkConstantsZoo.k_Result_InvalidGuid);
        }
        foreach (string strGuid in instanceGuids ?? new List<string>())
        {
            Guid id;
            if (Guid.TryParse(strGuid, out id))
            {
                RemoveMission(user, id);
            }
        }
        return Ok;
    }
    #endregion

    #region Mail boxes, resources, purchases, offer, cheats
    protected override int DoCommandBuyMailBox(string strUserGuid, string mailBoxType, bool viaDailyReward, out ZooReward mailBoxReward, out DateTime newTimer, out Currency cost, out ServerUserState userState, out ZooStats statsChanged)
    {
        mailBoxReward = null;
        newTimer = DateTime.MinValue;
        cost = new Currency();
        userState = null;
        statsChanged = new ZooStats();
        ZooUser user = Find(strUserGuid);
        eMailBoxType box;
        if (user == null || !Enum.TryParse(mailBoxType, out box) || (viaDailyReward && !user.DailyAnimalPending))
        {
            return Fail(user == null ? NetworkConstantsZoo.k_Result_InvalidGuid : NetworkConstantsZoo.k_Result_InvalidParameter);
        }
        bool premium = box == eMailBoxType.Premium;
        ZooMailOfficeDocument office = _content.MailOffice;
        DateTime now = DateTime.UtcNow;
        newTimer = premium ? user.User.NextFreePremiumBoxDate : user.User.NextFreeFreemiumBoxDate;
        if (viaDailyReward)
        {
            // The animal of the day's login reward, once.
            user.DailyAnimalPending = false;
            mailBoxReward = Grant(user, new ZooReward { AnimalId = _content.DailyRewards.GetAnimalRandom() });
        }
        else
        {
            // Free once the box's cooldown has run out, else at the office's price.
            bool free = now >= newTimer;
            cost = free ? new Currency() : premium ? new Currency { PremiumCoins = office.PremiumCost } : new Currency { Coins = office.FreemiumCost };
            int result = Pay(user, cost);
            if (result != Ok)
            {
                return Fail(result);
            }
            newTimer = free ? now.AddSeconds(premium ? office.PremiumCooldown : office.FreemiumCooldown) : newTimer;
            user.User.NextFreePremiumBoxDate = premium ? newTimer : user.User.NextFreePremiumBoxDate;
            user.User.NextFreeFreemiumBoxDate = premium ? user.User.NextFreeFreemiumBoxDate : newTimer;
            List<ZooReward> rewards = premium ? office.PremiumRewardsList : office.FreemiumRewardsList;
            mailBoxReward = Grant(user, Draw(rewards, r => r.Probability, premium ? office.MaxRandomPremium : office.MaxRandomFreemium));
        }
        userState = State(user);
        return Ok;
    }

    /// <summary>
    /// Pays out a box's reward: its currency, and its animal or building into the inventory.
    /// </summary>
    private ZooReward Grant(ZooUser user, ZooReward drawn)
    {
        ZooReward reward = new ZooReward { Coins = drawn.Coins, Food = drawn.Food, BuildingId = drawn.BuildingId, AnimalId = drawn.AnimalId, Probability = drawn.Probability };
        Give(user, new Currency { Coins = reward.Coins, Food = reward.Food });
        AnimalArchetype animal = Arch(reward.AnimalId) as AnimalArchetype;
        PlaceableArchetype building = Arch(reward.BuildingId) as PlaceableArchetype;
        if (animal != null)
        {
            reward.AnimalRewarded = NewAnimal(animal);
            user.Board.ZooInventory.AddInstancePublic(reward.AnimalRewarded);
        }
        if (building != null)
        {
            reward.BuildingRewarded = (BuildingInstance)NewInstance(building);
            reward.BuildingRewarded.ConstructionState = BuildingInstance.eConstructionState.Operative;
            user.Board.ZooInventory.AddInstancePublic(reward.BuildingRewarded);
        }
        return reward;
    }

    protected override int DoCommandBuyResources(string strUserGuid, Currency currency, int iLevelsToAdd, out ServerUserState userState, out ZooStats statsChanged)
    {
        userState = null;
        statsChanged = new ZooStats();
        ZooUser user = Find(strUserGuid);
        if (user == null || currency == null || iLevelsToAdd < 0 || currency.Coins < 0 || currency.PremiumCoins < 0 || currency.Food < 0 || currency.Experience < 0 || currency.Satisfaction < 0)
        {
            return Fail(user == null ? NetworkConstantsZoo.k_Result_InvalidGuid : NetworkConstantsZoo.k_Result_InvalidParameter);
        }
        Give(user, currency);
        for (int level = 0; level < iLevelsToAdd; level++)
        {
            Give(user, new Currency { Experience = _content.Zoo.GetExperiencePerLevel(user.User.Level + 1) + 1 - user.User.XP });
        }
        userState = State(user);
        return Ok;
    }

    /// <summary>
    /// A package bought with premium coins is paid here. One bought from the store needs a receipt
    /// checked with the store, which this stand-in has none of: such a purchase answers unpaid.
    /// </summary>
    protected override int DoCommandBuyIAP(string strUserGuid, BuyIAPRequest request, out BuyIAPResponse response, out List<ArchetypeInstance> rewards)
    {
        response = null;
        rewards = new List<ArchetypeInstance>();
        ZooUser user = Find(strUserGuid);
        IAPDocument.Package package = request == null ? null : _content.IAP.GetPackageByID(request.Id);
        if (user == null || package == null)
        {
            return Fail(user == null ? NetworkConstantsZoo.k_Result_InvalidGuid : NetworkConstantsZoo.k_Result_IAPPackageNotFound);
        }
        response = new BuyIAPResponse(user.User.PurchaseInformation, State(user));
        if (package.IsPurchase)
        {
            return Fail(string.IsNullOrEmpty(request.PurchaseToken) ? NetworkConstantsZoo.k_Result_IAPFailed : NetworkConstantsZoo.k_Result_IAPServerFailed);
        }
        int result = Pay(user, new Currency { PremiumCoins = package.TicketCost });
        if (result == Ok)
        {
            Give(user, _content.IAP.GetPackageReward(package));
            response.NewServerUserState = State(user);
        }
        return Fail(result);
    }

    /// <summary>
    /// The running offer, or the next one by priority that the player's zoo is old enough for, has
    /// a store package and was not the last one offered.
    /// </summary>
    protected override int DoCommandGetOffer(string strUserGuid, out OfferInstance offer)
    {
        offer = null;
        ZooUser user = Find(strUserGuid);
        if (user == null)
        {
            return Fail(NetworkConstantsZoo.k_Result_InvalidGuid);
        }
        DateTime now = DateTime.UtcNow;
        foreach (ArchetypeInstance instance in new List<ArchetypeInstance>(user.Board.Instances.Values))
        {
            OfferInstance running = instance as OfferInstance;
            if (running != null && running.EndDate > now)
            {
                offer = running;
            }
            else if (running != null)
            {
                user.Board.Instances.Remove(running.Id);
            }
        }
        if (offer != null)
        {
            return Ok;
        }
        List<OfferArchetype> offers = new List<OfferArchetype>(_content.Archetypes.Offers.Values);
        offers.Sort((a, b) => a.Priority.CompareTo(b.Priority));
        OfferArchetype next = offers.Find(o => o.AvailableFromDay <= (now - user.User.CreationDate).TotalDays && o.Id != user.User.LastSpecialOffer && _content.IAP.GetPackageByID(o.Id) != null);
        if (next != null)
        {
            offer = (OfferInstance)NewInstance(next);
            offer.EndDate = now.AddHours(next.TimeHours);
            offer.Items = next.Items;
            AddToBoard(user, offer);
            user.User.LastSpecialOffer = next.Id;
            user.User.SpecialOffersCounter++;
        }
        return Ok;
    }

    /// <summary>
    /// Developer codes: an animal or building archetype id puts one in the inventory (an animal's
    /// id with a number, as "Lion 5", at that level); "coins|tickets|food|xp amount" gives that
    /// currency.
    /// </summary>
    protected override int DoCommandCheatCode(string strUserGuid, string cheatCode, out ZooReward zooReward, out Currency reward, out ServerUserState userState)
    {
        zooReward = null;
        reward = new Currency();
        userState = null;
        ZooUser user = Find(strUserGuid);
        if (user == null || string.IsNullOrEmpty(cheatCode))
        {
            return Fail(user == null ? NetworkConstantsZoo.k_Result_InvalidGuid : NetworkConstantsZoo.k_Result_InvalidParameter);
        }
        string[] parts = cheatCode.Split(' ');
        Archetype archetype = Arch(parts[0]);
        float amount = 0;
        bool counted = parts.Length == 2 && float.TryParse(parts[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out amount) && amount > 0;
        if ((archetype is AnimalArchetype && (parts.Length == 1 || counted)) || (archetype is PlaceableArchetype && !(archetype is HabitatArchetype) && parts.Length == 1))
        {
            zooReward = Grant(user, archetype is AnimalArchetype ? new ZooReward { AnimalId = archetype.Id } : new ZooReward { BuildingId = archetype.Id });
            if (counted)
            {
                zooReward.AnimalRewarded.Level = (int)amount;
            }
        }
        else if (cheatCode == "Street Fix")
        {
            // The client has put every building into the inventory: the roads go back to a new
            // zoo's, which the client lays anew as it restarts.
            ZooBoard fresh = new ZooBoard(user.User.BiomaType);
            fresh.GenerateDefault();
            user.Board.Roads.Clear();
            user.Board.Roads.AddRange(fresh.Roads);
        }
        else if (counted)
        {
            switch (parts[0].ToLowerInvariant())
            {
                case "coins": reward.Coins = amount; break;
                case "tickets": reward.PremiumCoins = amount; break;
                case "food": reward.Food = amount; break;
                case "xp": reward.Experience = amount; break;
                default: return Fail(NetworkConstantsZoo.k_Result_InvalidParameter);
            }
            Give(user, reward);
        }
        else
        {
            return Fail(NetworkConstantsZoo.k_Result_InvalidParameter);
        }
        userState = State(user);
        return Ok;
    }
    #endregion

    #region Rescue team
    protected override int DoCommandUpdateRescueTeam(string strUserGuid, string instanceId, out int fuel, out DateTime lastReset)
    {
        fuel = 0;
        lastReset = DateTime.MinValue;
        ZooUser user = Find(strUserGuid);
        RescueTeamInstance team = user == null ? null : Instance<RescueTeamInstance>(user, instanceId);
        if (team == null)
        {
            return Fail(user == null ? NetworkConstantsZoo.k_Result_InvalidGuid : NetworkConstantsZoo.k_Result_DataNotPresent);
        }
        // The tank fills up again once a day.
        DateTime now = DateTime.UtcNow;
        if (now - team.LastReset >= TimeSpan.FromDays(1))
        {
            team.Fuel = Math.Max(team.Fuel, RescueTeamInstance.k_maxFuel);
            team.LastReset = now;
        }
        fuel = team.Fuel;
        lastReset = team.LastReset;
        return Ok;
    }

    protected override int DoCommandStartRescueMission(string strUserGuid, string missionArchetypeId, string rescueCenterId, out RescueMissionInstance mission, out int newFuel)
    {
        mission = null;
        newFuel = 0;
        ZooUser user = Find(strUserGuid);
        RescueTeamInstance team = user == null ? null : Instance<RescueTeamInstance>(user, rescueCenterId);
        RescueMissionArchetype archetype = Arch(missionArchetypeId) as RescueMissionArchetype;
        if (team == null || archetype == null)
        {
            return Fail(user == null ? NetworkConstantsZoo.k_Result_InvalidGuid : NetworkConstantsZoo.k_Result_DataNotPresent);
        }
        if (Instance<RescueMissionInstance>(user, team.CurrentMissionId) != null || team.Fuel < archetype.FuelCost)
        {
            return Fail(team.Fuel < archetype.FuelCost ? NetworkConstantsZoo.k_Result_InvalidParameter : NetworkConstantsZoo.k_Result_SlotIsOccupied);
        }
        team.Fuel -= archetype.FuelCost;
        mission = new RescueMissionInstance { Id = Guid.NewGuid(), ArchetypeID = archetype.Id, DateStart = DateTime.UtcNow };
        mission.DateEnd = mission.DateStart.AddSeconds(archetype.Duration);
        AddToBoard(user, mission);
        team.CurrentMissionId = mission.Id.ToString();
        newFuel = team.Fuel;
        return Ok;
    }

    protected override int DoCommandCompleteRescueMission(string strUserGuid, string rescueCenterId, int skipCost, out Currency finalUserCurrency, out AnimalInstance animalReward, out ZooStats statsChanged)
    {
        finalUserCurrency = null;
        animalReward = null;
        statsChanged = new ZooStats();
        ZooUser user = Find(strUserGuid);
        RescueTeamInstance team = user == null ? null : Instance<RescueTeamInstance>(user, rescueCenterId);
        RescueMissionInstance mission = team == null ? null : Instance<RescueMissionInstance>(user, team.CurrentMissionId);
        RescueMissionArchetype archetype = mission == null ? null : Arch(mission.ArchetypeID) as RescueMissionArchetype;
        if (archetype == null)
        {
            return Fail(user == null ? NetworkConstantsZoo.k_Result_InvalidGuid : NetworkConstantsZoo.k_Result_DataNotPresent);
        }
        // A mission still running finishes at once for the premium price the client shows.
        bool running = mission.DateEnd > DateTime.UtcNow;
        int result = running && skipCost <= 0 ? NetworkConstantsZoo.k_Result_DateTimeNotMetYet : running ? Pay(user, new Currency { PremiumCoins = skipCost }) : Ok;
        if (result != Ok)
        {
            return Fail(result);
        }
        RescueMissionReward reward = archetype.GetReward();
        Give(user, reward.GetCurrency());
        List<RescueTeamAnimalReward> animals = _content.Archetypes.RescueTeam.AnimalRewards;
        AnimalArchetype rescued = reward.IsAnimalRewarded() && animals != null && animals.Count > 0 ? Arch(Draw(animals, a => a.Probability).AnimalId) as AnimalArchetype : null;
        if (rescued != null)
        {
            animalReward = NewAnimal(rescued);
            user.Board.ZooInventory.AddInstancePublic(animalReward);
        }
        user.Board.Instances.Remove(mission.Id);
        team.CurrentMissionId = string.Empty;
        finalUserCurrency = user.User.Currency;
        return Ok;
    }

    protected override int DoCommandBuyFuel(string strUserGuid, string rescueCenterId, out Currency finalUserCurrency, bool isOffer = false)
    {
        finalUserCurrency = null;
        ZooUser user = Find(strUserGuid);
        RescueTeamInstance team = user == null ? null : Instance<RescueTeamInstance>(user, rescueCenterId);
        if (team == null || team.Fuel >= RescueTeamInstance.k_maxFuel)
        {
            return Fail(user == null ? NetworkConstantsZoo.k_Result_InvalidGuid : team == null ? NetworkConstantsZoo.k_Result_DataNotPresent : NetworkConstantsZoo.k_Result_AlreadyAtMaxLevel);
        }
        // Each missing barrel costs its premium coins.
        int result = Pay(user, new Currency { PremiumCoins = (RescueTeamInstance.k_maxFuel - team.Fuel) * RescueTeamInstance.k_ticketsPerBarrel });
        if (result == Ok)
        {
            team.Fuel = RescueTeamInstance.k_maxFuel;
            finalUserCurrency = user.User.Currency;
        }
        return Fail(result);
    }
    #endregion

    #region Headquarters
    protected override int DOCommandUpdateHeadquarters(string strUserGuid, string instanceID, out DateTime lastReset, out bool offersReset)
    {
        lastReset = DateTime.MinValue;
        offersReset = false;
        ZooUser user = Find(strUserGuid);
        HeadquartersInstance headquarters = user == null ? null : Instance<HeadquartersInstance>(user, instanceID);
        if (headquarters == null)
        {
            return Fail(user == null ? NetworkConstantsZoo.k_Result_InvalidGuid : NetworkConstantsZoo.k_Result_DataNotPresent);
        }
        // The offers last a day; the client then draws new ones and sends them back.
        DateTime now = DateTime.UtcNow;
        offersReset = headquarters.Offers.Count == 0 || now - headquarters.LastOfferRefresh >= TimeSpan.FromDays(1);
        if (offersReset)
        {
            headquarters.Offers.Clear();
            headquarters.LastOfferRefresh = now;
        }
        lastReset = headquarters.LastOfferRefresh;
        return Ok;
    }

    protected override int DOCommandSaveHeadquartersOffers(string strUserGuid, string instanceID, List<HeadquartersOffer> offers)
    {
        ZooUser user = Find(strUserGuid);
        HeadquartersInstance headquarters = user == null ? null : Instance<HeadquartersInstance>(user, instanceID);
        if (headquarters == null || offers == null || offers.Count > HeadquartersInstance.k_maxOffers)
        {
            return Fail(user == null ? NetworkConstantsZoo.k_Result_InvalidGuid : headquarters == null ? NetworkConstantsZoo.k_Result_DataNotPresent : NetworkConstantsZoo.k_Result_InvalidParameter);
        }
        headquarters.Offers = offers;
        return Ok;
    }

    protected override int DoCommandBuyHeadquartersOffer(string strUserGuid, string instanceID, int offerToBuy, string rescueCenterId, out ServerUserState userState, out ZooStats statsChanged, out HeadquartersBuyOfferResponse buyResponse)
    {
        userState = null;
        statsChanged = new ZooStats();
        buyResponse = null;
        ZooUser user = Find(strUserGuid);
        HeadquartersInstance headquarters = user == null ? null : Instance<HeadquartersInstance>(user, instanceID);
        RescueTeamInstance team = user == null ? null : Instance<RescueTeamInstance>(user, rescueCenterId);
        if (headquarters == null || offerToBuy < 0 || offerToBuy >= headquarters.Offers.Count)
        {
            return Fail(user == null ? NetworkConstantsZoo.k_Result_InvalidGuid : NetworkConstantsZoo.k_Result_DataNotPresent);
        }
        HeadquartersOffer offer = headquarters.Offers[offerToBuy];
        if (offer.consumed)
        {
            return Fail(NetworkConstantsZoo.k_Result_AlreadySold);
        }
        int result = Pay(user, OfferCost(user, offer));
        if (result != Ok)
        {
            return Fail(result);
        }
        offer.consumed = true;
        buyResponse = new HeadquartersBuyOfferResponse { tOffer = offer.offerType, dnaArchetypeId = offer.ID };
        switch (offer.offerType)
        {
            case HeadquartersOffer.OfferType.Animal: buyResponse.instanceCreated = Grant(user, new ZooReward { AnimalId = offer.ID }).AnimalRewarded; break;
            case HeadquartersOffer.OfferType.Decoration: buyResponse.instanceCreated = Grant(user, new ZooReward { BuildingId = offer.ID }).BuildingRewarded; break;
            case HeadquartersOffer.OfferType.Dna: Adn(user, offer.ID).AdnPoints += offer.quantity; break;
            case HeadquartersOffer.OfferType.Fuel: if (team != null) { team.Fuel = Math.Min(team.Fuel + offer.quantity, RescueTeamInstance.k_maxFuel); } break;
        }
        buyResponse.finalFuel = team == null ? 0 : team.Fuel;
        buyResponse.finalDna = offer.offerType == HeadquartersOffer.OfferType.Dna ? (int)Adn(user, offer.ID).AdnPoints : 0;
        userState = State(user);
        return Ok;
    }

    /// <summary>
    /// An offer's price: what the item costs elsewhere, less the headquarters' discount.
    /// </summary>
    private Currency OfferCost(ZooUser user, HeadquartersOffer offer)
    {
        Currency cost = offer.offerType == HeadquartersOffer.OfferType.Dna ? new Currency { PremiumCoins = AnimalAdn.GetPremiumCoinsForDna(offer.quantity, Param(GameConstants.StrDnaToTicketConversion)) }
                      : offer.offerType == HeadquartersOffer.OfferType.Fuel ? new Currency { PremiumCoins = RescueTeamInstance.k_ticketsPerBarrel * offer.quantity }
                      : new Currency { Coins = PriceOf(Arch(offer.ID), user.User).Coins };
        float discount = Param(GameConstants.StrHeadquartersDiscount);
        return new Currency { Coins = HeadquartersOffer.ApplyDiscount(cost.Coins, discount), PremiumCoins = HeadquartersOffer.ApplyDiscount(cost.PremiumCoins, discount) };
    }

    protected override int DoCommandResetHeadquarters(string strUserGuid, string instanceID, int cost, out ServerUserState userState, out DateTime lastReset)
    {
        userState = null;
        lastReset = DateTime.MinValue;
        ZooUser user = Find(strUserGuid);
        HeadquartersInstance headquarters = user == null ? null : Instance<HeadquartersInstance>(user, instanceID);
        if (headquarters == null || cost < 0)
        {
            return Fail(user == null ? NetworkConstantsZoo.k_Result_InvalidGuid : headquarters == null ? NetworkConstantsZoo.k_Result_DataNotPresent : NetworkConstantsZoo.k_Result_InvalidParameter);
        }
        // The client prices the wait it skips; new offers follow as after a day.
        int result = Pay(user, new Currency { PremiumCoins = cost });
        if (result == Ok)
        {
            headquarters.Offers.Clear();
            headquarters.LastOfferRefresh = DateTime.UtcNow;
        }
        lastReset = headquarters.LastOfferRefresh;
        userState = State(user);
        return Fail(result);
    }
    #endregion

    #region Leaderboard rewards
    protected override int DoCommandClaimLeaderboardRewards(string strUserGuid, out List<DailyRewardInfo> zooReward, out Currency totalCurrencyReward, out ServerUserState userState, out ZooStats statsChanged)
    {
        zooReward = new List<DailyRewardInfo>();
        totalCurrencyReward = new Currency();
        userState = null;
        statsChanged = new ZooStats();
        ZooUser user = Find(strUserGuid);
        if (user == null || !user.User.LeaderboardRewardsPending)
        {
            return Fail(user == null ? NetworkConstantsZoo.k_Result_InvalidGuid : NetworkConstantsZoo.k_Result_DataNotPresent);
        }
        // Each board of the finished period pays the reward of the player's position, answered
        // with that position as its day (the place the rewards popup shows).
        foreach (KeyValuePair<LeaderboardRewards.LeaderboardType, int> position in user.LeaderboardPositions)
        {
            DailyRewardInfo reward = Clone(_content.LeaderboardRewards[position.Key].GetRewardInfo(position.Value));
            reward.Day = position.Value;
            zooReward.Add(reward);
            totalCurrencyReward = totalCurrencyReward + reward.GetCurrency();
        }
        Give(user, totalCurrencyReward);
        user.LeaderboardPositions.Clear();
        user.User.LeaderboardRewardsPending = false;
        userState = State(user);
        return Ok;
    }

    /// <summary>
    /// Closes the leaderboards' period: every player at the boards' level keeps a position on each
    /// and has rewards to claim.
    /// </summary>
    protected override int DoCommandFinishLeaderboard()
    {
        foreach (KeyValuePair<LeaderboardRewards.LeaderboardType, LeaderboardRewards> board in _content.LeaderboardRewards)
        {
            List<ZooUser> ranked = Ranked(board.Key, _users.Values);
            for (int i = 0; i < ranked.Count; i++)
            {
                if (ranked[i].User.Level >= board.Value.UnlockAtZooLvl)
                {
                    ranked[i].LeaderboardPositions[board.Key] = i + 1;
                    ranked[i].User.LeaderboardRewardsPending = true;
                }
            }
        }
        return Ok;
    }
    #endregion
}
