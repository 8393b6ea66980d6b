// Stand-in for the game's server: the dispatcher's commands, worked on an in-memory store keyed by
// user guid. This file holds the store, the shared helpers and the account and document commands;
// the other ZooServer.*.cs files hold the other command groups.
using System;
using System.Collections.Generic;
using System.Reflection;
using Framework.IO.DocumentService;
using Game.Docs.Shared;
using Game.Docs.Shared.Archetypes;
using Game.Network;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

public partial class ZooServer : CommandProcessorZoo
{
    /// <summary>
    /// One player's stored state: the documents the client loads at login and what the server
    /// keeps beside them.
    /// </summary>
    public class ZooUser
    {
        public GameUser User;
        public ZooBoard Board;
        public MissionManager Missions;
        public ZooStats Stats;
        public PlayerOptions Options;
        public Dictionary<string, AnimalAdn> Adn = new Dictionary<string, AnimalAdn>();
        public GeneticReservePendingClaims PendingClaims = new GeneticReservePendingClaims();
        public Dictionary<Guid, Guid> ReserveSellers = new Dictionary<Guid, Guid>();
        public Dictionary<Guid, string> SavedZoos = new Dictionary<Guid, string>();
        public Dictionary<LeaderboardRewards.LeaderboardType, int> LeaderboardPositions = new Dictionary<LeaderboardRewards.LeaderboardType, int>();
        public bool DailyAnimalPending;
        public Guid Visiting = Guid.Empty;
        public int VisitPhotos;
        public int LastPersistentID = -1;
    }

    private const int Ok = 0;
    private const string ResultPrefix = "k_Result_";

    private static readonly JsonSerializerSettings WriteSettings = GetSerializationSettings(new KnownTypesBinder());
    private static readonly JsonSerializerSettings ReadSettings = ServerReadSettings();

    private readonly ZooContent _content;
    private readonly int _serverVersion;
    private readonly Dictionary<Guid, ZooUser> _users = new Dictionary<Guid, ZooUser>();
    private readonly Random _random = new Random();

    /// <summary>
    /// serverVersion is the data/protocol version this server answers for; clients sending an
    /// older one are told to update.
    /// </summary>
    public ZooServer(ZooContent content, int serverVersion)
    {
        _content = content;
        _serverVersion = serverVersion;
    }

    #region Dispatcher hooks
    /// <summary>
    /// A message number a user has already sent since the last ResetPersistentID is a repeat: it
    /// is answered RepeatedRID instead of being run again.
    /// </summary>
    protected override bool ProcessCommand(JObject jsonRequest, out string strResponseOut, out bool bExceptionOut)
    {
        ZooUser user = Find((string)jsonRequest["Guid"]);
        int? id = (int?)jsonRequest["PersistentID"];
        if (user != null && id <= user.LastPersistentID && (string)jsonRequest["Command"] != NetworkConstantsZoo.k_Command_ResetPersistentID)
        {
            int repeated = (int)Framework.Network.Terminals.ECommandResult.RepeatedRID;
            strResponseOut = new JObject { { "Result", repeated.ToString() }, { "Status", "RepeatedRID" } }.ToString();
            bExceptionOut = false;
            return false;
        }
        return base.ProcessCommand(jsonRequest, out strResponseOut, out bExceptionOut);
    }

    protected override void OnMessageStarted(out bool serverMaintenance)
    {
        serverMaintenance = false;
    }

    protected override void OnMessageProcessed(string strUserGuid, int nMessagePersistentID, string strCommand, JObject jsonResponse)
    {
        ZooUser user = Find(strUserGuid);
        if (user != null)
        {
            user.LastPersistentID = nMessagePersistentID;
        }
    }
    #endregion

    #region Version, time and account
    protected override int DoCommandGetServerVersion(string strUserGuid, ServerVersionRequest request, out ServerVersionResponse response)
    {
        bool outdated = request.ClientServerVersion < _serverVersion;
        response = new ServerVersionResponse(!outdated, outdated, null, null, null, null, null, null);
        return Ok;
    }

    protected override int DoCommandCheckServerProductionPermission(string strUserVersion, out bool havePermission)
    {
        // This stand-in is a testing server: no client version gets production.
        havePermission = false;
        return Fail(string.IsNullOrEmpty(strUserVersion) ? NetworkConstantsZoo.k_Result_InvalidParameter : Ok);
    }

    protected override int DoCommandResetUserTables()
    {
        _users.Clear();
        return Ok;
    }

    protected override int DoCommandResetPersistentID(string strUserGuid)
    {
        // The client numbers its messages anew; this one starts the count. An unknown guid is
        // answered by the login that follows, so the reset itself succeeds.
        ZooUser user = Find(strUserGuid);
        if (user != null)
        {
            user.LastPersistentID = -1;
        }
        return Ok;
    }

    protected override int DoCommandGetServerTime(string strUserGuid, out string strServerTime)
    {
        strServerTime = Write(DateTime.UtcNow);
        return Ok;
    }

    protected override int DoCommandDeleteUserData(string strUserGuid)
    {
        ZooUser user = Find(strUserGuid);
        if (user == null)
        {
            return Fail(NetworkConstantsZoo.k_Result_InvalidGuid);
        }
        _users.Remove(user.User.UserGuid);
        return Ok;
    }

    protected override int DoCommandRequestNewGuid(string strDeviceID, string strUserName, string strFacebookID, string strGooglePlusID, string strEmail, string strPassword, string strBirthdate, string strLanguage, int nBiomaType, out string strNewUserGuid)
    {
        strNewUserGuid = string.Empty;
        BiomaType bioma = (BiomaType)nBiomaType;
        if (bioma == BiomaType.None || !Enum.IsDefined(typeof(BiomaType), bioma) || string.IsNullOrEmpty(strUserName))
        {
            return Fail(NetworkConstantsZoo.k_Result_InvalidParameter);
        }

        ZooUser user = new ZooUser();
        user.User = new GameUser { UserGuid = Guid.NewGuid(), UserName = strUserName, DeviceID = strDeviceID ?? string.Empty, FacebookID = strFacebookID ?? string.Empty,
                                   GooglePlusID = strGooglePlusID ?? string.Empty, Email = strEmail ?? string.Empty, Birthdate = strBirthdate ?? string.Empty,
                                   Language = strLanguage ?? string.Empty, BiomaType = bioma, CreationDate = DateTime.UtcNow };
        user.User.SetCurrency(new Currency { Coins = Param("StartCoins"), PremiumCoins = Param("StartTickets"), Food = Param("StartFood") });

        user.Missions = new MissionManager();
        user.Stats = new ZooStats();
        user.Options = new PlayerOptions();
        user.Options.SetDefaults();
        user.Options.Language = user.User.Language;

        ZooBoard board = new ZooBoard(bioma);
        board.GenerateDefault();
        board.ZooName = strUserName;
        board.AutoCollect = new AutoCollectInfo();
        // The round trip gives the new buildings the slots the client's loading gives them.
        user.Board = Clone(board);
        foreach (ArchetypeInstance instance in user.Board.Instances.Values)
        {
            Refresh(user, instance as BuildingInstance);
        }

        _users.Add(user.User.UserGuid, user);
        strNewUserGuid = user.User.UserGuid.ToString();
        return Ok;
    }

    protected override int DoCommandRequestLogin(string strUserGuid, string strOS, out LoginResult loginResult)
    {
        loginResult = new LoginResult();
        ZooUser user = Find(strUserGuid);
        if (user == null)
        {
            return Fail(NetworkConstantsZoo.k_Result_InvalidGuid);
        }

        DateTime now = DateTime.UtcNow;
        bool newDay = user.User.LastLoginDate.Date < now.Date;
        if (newDay)
        {
            GiveDailyReward(user, loginResult);
        }
        user.User.LastLoginDate = now;
        user.User.LoginCounter++;
        Visits(user);

        loginResult.DocArchetypes = _content.Zipped("ArchetypeDB");
        loginResult.DocZooDB = _content.Zipped("ZooDB");
        loginResult.DocGameUser = Write(user.User);
        loginResult.DocZooBoard = Write(user.Board);
        loginResult.DocMissionManager = Write(user.Missions);
        loginResult.DocZooStats = Write(user.Stats);
        loginResult.DocDailyRewards = _content.Zipped("DailyRewards");
        loginResult.DocExpLeaderboardRewards = _content.Zipped("ExpLeaderboardRewards");
        loginResult.DocAnimalsReleasedLeaderboardRewards = _content.Zipped("AnimalsReleasedLeaderboardRewards");
        loginResult.DocCoinsGeneratedLeaderboardRewards = _content.Zipped("CoinsGeneratedLeaderboardRewards");
        loginResult.DocPlayerOptions = Write(user.Options);
        loginResult.DocLeaderboards = _content.Zipped("Leaderboards");
        loginResult.DocIAP = _content.Zipped("IAP");
        loginResult.DocAnimal = _content.Zipped("Animal");
        loginResult.DocZooMailOffice = _content.Zipped("ZooMailOffice");
        loginResult.DateTimeServer = Write(now);
        loginResult.ResetDailyMissions = newDay;
        loginResult.LeaderboardRewardsPending = user.User.LeaderboardRewardsPending ? 1 : 0;
        return Ok;
    }

    /// <summary>
    /// The first login of a day pays the next day of the calendar: its currency at once, or an
    /// animal the client then claims as a free mail box.
    /// </summary>
    private void GiveDailyReward(ZooUser user, LoginResult loginResult)
    {
        int days = _content.DailyRewards.Rewards.Count;
        int day = user.User.DailyRewardCounter % days;
        int month = user.User.DailyRewardCounter / days + 1;
        user.User.DailyRewardCounter++;

        string archetype;
        int quantity;
        Currency currency;
        _content.DailyRewards.GetReward(day, month, out archetype, out quantity, out currency);
        Give(user, currency);
        user.DailyAnimalPending = !string.IsNullOrEmpty(archetype);
        loginResult.DailyRewardDayRewarded = day + 1;
        loginResult.DailyRewardMonthRewarded = month;
    }
    #endregion

    #region Documents
    protected override int DoCommandRequestDocument(string strUserGuid, string strDocumentType, out string strDocumentData)
    {
        strDocumentData = _content.Document(strDocumentType);
        if (strDocumentData != null)
        {
            return Ok;
        }
        ZooUser user = Find(strUserGuid);
        if (user == null)
        {
            return Fail(NetworkConstantsZoo.k_Result_InvalidGuid);
        }
        object document = UserDocument(user, strDocumentType);
        strDocumentData = document == null ? null : Write(document);
        return Fail(document == null ? NetworkConstantsZoo.k_Result_DataNotPresent : Ok);
    }

    protected override int DoCommandSaveDocument(string strUserGuid, string strDocumentType, string strDocumentData)
    {
        ZooUser user = Find(strUserGuid);
        if (user == null)
        {
            return Fail(NetworkConstantsZoo.k_Result_InvalidGuid);
        }
        object document = UserDocument(user, strDocumentType);
        if (document == null || string.IsNullOrEmpty(strDocumentData))
        {
            return Fail(NetworkConstantsZoo.k_Result_InvalidParameter);
        }
        object stored = JsonConvert.DeserializeObject(strDocumentData, document.GetType(), ReadSettings);
        switch (strDocumentType)
        {
            case "GameUser": user.User = (GameUser)stored; user.User.UserGuid = Guid.Parse(strUserGuid); break;
            case "ZooBoard": user.Board = (ZooBoard)stored; break;
            case "MissionManager": user.Missions = (MissionManager)stored; break;
            case "ZooStats": user.Stats = (ZooStats)stored; break;
            case "PlayerOptions": user.Options = (PlayerOptions)stored; break;
        }
        return Ok;
    }

    private static object UserDocument(ZooUser user, string strDocumentType)
    {
        switch (strDocumentType)
        {
            case "GameUser": return user.User;
            case "ZooBoard": return user.Board;
            case "MissionManager": return user.Missions;
            case "ZooStats": return user.Stats;
            case "PlayerOptions": return user.Options;
            default: return null;
        }
    }

    protected override int DoCommandUpdateServerStats(string strUserGuid, string strStats, string strAbsoluteStats)
    {
        ZooUser user = Find(strUserGuid);
        if (user == null)
        {
            return Fail(NetworkConstantsZoo.k_Result_InvalidGuid);
        }
        // Absolute stats arrive whole and differences only as the changed values; both overwrite.
        user.Stats.AddDifferential(Read<ZooStats>(strStats));
        return Ok;
    }
    #endregion

    #region Helpers
    /// <summary>
    /// A failing command says why in the answer's Status: the name of its result code.
    /// </summary>
    private int Fail(int result)
    {
        if (result != Ok)
        {
            FieldInfo field = Array.Find(typeof(NetworkConstantsZoo).GetFields(), f => f.Name.StartsWith(ResultPrefix) && (int)f.GetValue(null) == result);
            SetLastStatusMessage(field != null ? field.Name.Substring(ResultPrefix.Length) : "Result " + result);
        }
        return result;
    }

    public ZooUser Find(string strUserGuid)
    {
        Guid guid;
        ZooUser user;
        return Guid.TryParse(strUserGuid, out guid) && _users.TryGetValue(guid, out user) ? user : null;
    }

    private Archetype Arch(string archetypeID)
    {
        return string.IsNullOrEmpty(archetypeID) ? null : _content.Archetypes.GetArchetype(archetypeID);
    }

    private float Param(string key)
    {
        return _content.Zoo.GetGlobalParam(key);
    }

    /// <summary>
    /// An instance of the user's board or inventory, or null.
    /// </summary>
    private static T Instance<T>(ZooUser user, string strGuid) where T : ArchetypeInstance
    {
        Guid guid;
        ArchetypeInstance instance = null;
        if (Guid.TryParse(strGuid, out guid) && !user.Board.Instances.TryGetValue(guid, out instance))
        {
            user.Board.ZooInventory.Instances.TryGetValue(guid, out instance);
        }
        return instance as T;
    }

    private static void AddToBoard(ZooUser user, ArchetypeInstance instance)
    {
        user.Board.Instances[instance.Id] = instance;
    }

    private static ArchetypeInstance TakeFromInventory(ZooUser user, Guid id)
    {
        ZooInventory inventory = user.Board.ZooInventory;
        ArchetypeInstance instance;
        if (inventory.Instances.TryGetValue(id, out instance))
        {
            inventory.Instances.Remove(id);
            inventory.AnimalInstances.Remove(id);
            inventory.BuildingInstances.Remove(id);
        }
        return instance;
    }

    /// <summary>
    /// A new instance of the archetype's instance type, with its own guid; the JSON round trip
    /// gives it the defaults the client's loading gives (slots of the special buildings).
    /// </summary>
    private static ArchetypeInstance NewInstance(Archetype archetype)
    {
        ArchetypeInstance instance = (ArchetypeInstance)Activator.CreateInstance(archetype.GetAssociatedInstanceType());
        instance.Id = Guid.NewGuid();
        instance.ArchetypeID = archetype.Id;
        return Clone(instance);
    }

    /// <summary>
    /// A new animal at level 1. It is named after its archetype: an animal without a nick asks the
    /// client's localization for one when it is written.
    /// </summary>
    private static AnimalInstance NewAnimal(AnimalArchetype archetype)
    {
        return new AnimalInstance { Id = Guid.NewGuid(), ArchetypeID = archetype.Id, Level = 1, Nick = archetype.Name };
    }

    /// <summary>
    /// The price the shop asks: an animal of another bioma costs its OtherBiomaCost.
    /// </summary>
    private static Currency PriceOf(Archetype archetype, GameUser user)
    {
        AnimalArchetype animal = archetype as AnimalArchetype;
        if (animal != null && animal.ShowInStore && !animal.IsCommonBioma && !animal.CheckIsOwnBioma(user))
        {
            return animal.OtherBiomaCost ?? new Currency();
        }
        UpgradeableArchetype upgradeable = archetype as UpgradeableArchetype;
        return upgradeable != null && upgradeable.Cost != null ? upgradeable.Cost : new Currency();
    }

    /// <summary>
    /// Deducts the cost, or answers which currency is short.
    /// </summary>
    private static int Pay(ZooUser user, Currency cost)
    {
        Currency have = user.User.Currency;
        if (cost.Coins > have.Coins)
        {
            return NetworkConstantsZoo.k_Result_NotEnoughCoins;
        }
        if (cost.PremiumCoins > have.PremiumCoins)
        {
            return NetworkConstantsZoo.k_Result_NotEnoughPremiumCoins;
        }
        if (cost.Food > have.Food)
        {
            return NetworkConstantsZoo.k_Result_NotEnoughFood;
        }
        user.User.SetCurrency(have - cost);
        return Ok;
    }

    /// <summary>
    /// Adds the currency; experience past the next level's threshold raises the level, and each
    /// level reached pays its reward.
    /// </summary>
    private void Give(ZooUser user, Currency currency)
    {
        user.User.SetCurrency(user.User.Currency + currency);
        while (user.User.XP > _content.Zoo.GetExperiencePerLevel(user.User.Level + 1))
        {
            user.User.Level++;
            user.User.SetCurrency(user.User.Currency + _content.Zoo.GetRewardPerLevel(user.User.Level));
        }
    }

    private ServerUserState State(ZooUser user, params ArchetypeInstance[] modified)
    {
        ServerUserState state = new ServerUserState { UserCurrency = user.User.Currency, UserLevel = user.User.Level, ServerDateTime = DateTime.UtcNow };
        foreach (ArchetypeInstance instance in modified)
        {
            if (instance is HabitatInstance)
            {
                state.HabitatsModified.Add((HabitatInstance)instance);
            }
            else if (instance is ShopInstance)
            {
                state.ShopsModified.Add((ShopInstance)instance);
            }
            else if (instance is WonderInstance)
            {
                state.WondersModified.Add((WonderInstance)instance);
            }
        }
        return state;
    }

    private List<string> Upgrades(ZooUser user)
    {
        return user.Stats.GetUpgradesBought();
    }

    /// <summary>
    /// Banks what a producing building has accrued so far, then sets its yield and caps from its
    /// archetype, its animals and the bought upgrades.
    /// </summary>
    private void Refresh(ZooUser user, BuildingInstance building)
    {
        if (building == null || !(building is HabitatInstance || building is ShopInstance || building is WonderInstance))
        {
            return;
        }
        DateTime now = DateTime.UtcNow;
        building.CoinsAccumulated = Accrued(user, building, now);
        building.LastCoinsAccumDate = now;

        HabitatInstance habitat = building as HabitatInstance;
        if (habitat != null)
        {
            List<AnimalInstance> animals = Animals(user, habitat);
            Dictionary<string, float> globalParams = _content.Zoo.GlobalParams;
            habitat.Bonus = HabitatBonus(user, habitat);
            habitat.CapCoins = HabitatInstance.CalculateCoinsCap(Arch(habitat.ArchetypeID) as HabitatArchetype, globalParams, Upgrades(user));
            habitat.XPCap = HabitatInstance.CalculateXPCap(animals, _content.Archetypes.Animals);
            habitat.YieldPerSec = HabitatInstance.CalculateYieldPerSec(animals, habitat.Bonus, _content.Archetypes.Animals, globalParams) * (1 + habitat.GetVideoAdsBonus());
        }
        else if (building is ShopInstance)
        {
            ShopInstance shop = (ShopInstance)building;
            shop.YieldPerSec = shop.CalculateYieldPerSec(Arch(shop.ArchetypeID) as BuildingArchetype, Upgrades(user), _content.Archetypes.BuildingElements);
        }
        else
        {
            WonderInstance wonder = (WonderInstance)building;
            wonder.YieldPerSec = wonder.CalculateYieldPerSec(Arch(wonder.ArchetypeID) as BuildingArchetype);
        }
    }

    /// <summary>
    /// The habitat's yield bonus: its kind's "Yielding" upgrade and each kind of operative
    /// decoration improving it, with that decoration's "Bonus" upgrade, counted once.
    /// </summary>
    private float HabitatBonus(ZooUser user, HabitatInstance habitat)
    {
        List<string> upgrades = Upgrades(user);
        HabitatArchetype archetype = Arch(habitat.ArchetypeID) as HabitatArchetype;
        float bonus = archetype == null ? 0f : UpgradeValue(upgrades, "Yielding" + archetype.HabitatType);
        HashSet<string> counted = new HashSet<string>();
        foreach (Guid id in habitat.DecorationsImproving)
        {
            DecorationInstance decoration = Instance<DecorationInstance>(user, id.ToString());
            DecorationArchetype decorationArchetype = decoration == null ? null : Arch(decoration.ArchetypeID) as DecorationArchetype;
            if (decorationArchetype != null && decoration.ConstructionState == BuildingInstance.eConstructionState.Operative && counted.Add(decorationArchetype.Id))
            {
                bonus += decorationArchetype.Bonus + UpgradeValue(upgrades, "Bonus" + decorationArchetype.Id);
            }
        }
        return bonus;
    }

    private float UpgradeValue(List<string> upgrades, string upgradeID)
    {
        BuildingElementArchetype element;
        return upgrades.Contains(upgradeID) && _content.Archetypes.BuildingElements.TryGetValue(upgradeID, out element) ? element.Value1 / 100f : 0f;
    }

    /// <summary>
    /// What the building holds now: the banked amount plus its yield since then, up to its cap.
    /// </summary>
    private float Accrued(ZooUser user, BuildingInstance building, DateTime now)
    {
        if (building.LastCoinsAccumDate == DateTime.MinValue || building.ConstructionState != BuildingInstance.eConstructionState.Operative)
        {
            return building.CoinsAccumulated;
        }
        float yield = building is HabitatInstance ? ((HabitatInstance)building).YieldPerSec
                    : building is ShopInstance ? ((ShopInstance)building).YieldPerSec
                    : ((WonderInstance)building).YieldPerSec;
        float cap = building is HabitatInstance ? ((HabitatInstance)building).CapCoins
                  : building is ShopInstance ? ((ShopInstance)building).CalculateCoinsCap(Arch(building.ArchetypeID) as BuildingArchetype, Upgrades(user), _content.Archetypes.BuildingElements)
                  : ((WonderInstance)building).CalculateCoinsCap(Arch(building.ArchetypeID) as BuildingArchetype);
        float seconds = Math.Max(0f, (float)(now - building.LastCoinsAccumDate).TotalSeconds);
        return Math.Min(cap, building.CoinsAccumulated + seconds * yield);
    }

    private static List<AnimalInstance> Animals(ZooUser user, HabitatInstance habitat)
    {
        List<AnimalInstance> animals = new List<AnimalInstance>();
        foreach (Guid id in habitat.ListAnimalIds)
        {
            ArchetypeInstance animal;
            animals.Add(user.Board.Instances.TryGetValue(id, out animal) ? animal as AnimalInstance : null);
        }
        return animals;
    }

    private static HabitatInstance HabitatOf(ZooUser user, Guid animalId)
    {
        foreach (ArchetypeInstance instance in user.Board.Instances.Values)
        {
            HabitatInstance habitat = instance as HabitatInstance;
            if (habitat != null && habitat.ListAnimalIds.Contains(animalId))
            {
                return habitat;
            }
        }
        return null;
    }

    /// <summary>
    /// Draws one entry by its weight; Total is the sum of the weights (or a larger range, whose
    /// excess falls on the last entry).
    /// </summary>
    private T Draw<T>(List<T> entries, Func<T, int> weight, int total = 0)
    {
        if (total <= 0)
        {
            foreach (T entry in entries)
            {
                total += weight(entry);
            }
        }
        int roll = _random.Next(Math.Max(total, 1));
        foreach (T entry in entries)
        {
            roll -= weight(entry);
            if (roll < 0)
            {
                return entry;
            }
        }
        return entries[entries.Count - 1];
    }

    private static string Write(object value)
    {
        return JsonConvert.SerializeObject(value, Formatting.None, WriteSettings);
    }

    private static T Read<T>(string json)
    {
        return JsonConvert.DeserializeObject<T>(json, ReadSettings);
    }

    private static T Clone<T>(T value)
    {
        return (T)JsonConvert.DeserializeObject(Write(value), value.GetType(), ReadSettings);
    }

    /// <summary>
    /// The project's settings; reading leaves out the board's index rebuild, which looks the
    /// archetypes up in the client's documents. The server works on the board's Instances alone.
    /// </summary>
    private static JsonSerializerSettings ServerReadSettings()
    {
        JsonSerializerSettings settings = GetSerializationSettings(new KnownTypesBinder());
        settings.ContractResolver = new BoardResolver();
        return settings;
    }

    private class BoardResolver : DefaultContractResolver
    {
        protected override JsonContract CreateContract(Type objectType)
        {
            JsonContract contract = base.CreateContract(objectType);
            if (objectType == typeof(ZooBoard))
            {
                contract.OnDeserializedCallbacks.Clear();
            }
            return contract;
        }
    }
    #endregion
}
