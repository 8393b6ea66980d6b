/*
 * Holds the string names of network commands and message attributes, the integer result codes a
 * reply can carry, and small enums used as parameters for skip-time and slot-unlock commands.
 * Everything is a constant or an enum, so the class keeps no state and needs no instance to be
 * used. Because the strings are what travel in messages, the value, not the identifier, is what
 * has to match the receiving side.
 */
namespace Game.Network
{
    /// <summary>
    /// Being const, these values are copied into each call site when that code is compiled, so a
    /// changed value only reaches code that is rebuilt.
    /// </summary>
    public class NetworkConstantsZoo
    {
        /// <summary>
        /// Command names. Each value is the identifier without its k_Command_ prefix, except for
        /// the few noted below.
        /// </summary>
        public const string k_Command_CheckServerProductionPermission = "CheckServerProductionPermission";
        public const string k_Command_GetServerVersion = "GetServerVersion";

        public const string k_Command_ResetUserTables = "ResetUserTables";
        public const string k_Command_ResetPersistentID = "ResetPersistentID";
        public const string k_Command_GetServerTime = "GetServerTime";
        public const string k_Command_DeleteUserData = "DeleteUserData";

        public const string k_Command_RequestNewGuid = "RequestNewGuid";
        public const string k_Command_RequestLogin = "RequestLogin";
        public const string k_Command_RequestDocument = "RequestDocument";
        public const string k_Command_SaveDocument = "SaveDocument";
        public const string k_Command_GetForeignerBoard = "GetForeignerBoard";

        public const string k_Command_EndVisit = "EndVisit";

        public const string k_Command_BuyMapItemShop = "BuyMapItemShop";
        public const string k_Command_BuyAnimalShop = "BuyAnimalShop";
        public const string k_Command_UpdateMapItemsPosition = "UpdateMapItemsPosition";
        public const string k_Command_ReclaimMapItem = "ReclaimMapItem";

        public const string k_Command_FeedAnimal = "FeedAnimal";
        public const string k_Command_MaxLevelAnimal = "MaxLevelAnimal";
        public const string k_Command_BuyCrop = "BuyCrop";
        public const string k_Command_BuyInvestigation = "BuyInvestigation";

        public const string k_Command_MissionCompleted = "MissionCompleted";

        public const string k_Command_CheatCode = "CheatCode";
        public const string k_Command_LevelsCount = "LevelsCount";

        public const string k_Command_SkipTime = "SkipTime";

        public const string k_Command_UnlockSlot = "UnlockSlot";
        public const string k_Command_CrossBreedAnimal = "CrossBreedAnimal";

        public const string k_Command_DonateAnimal = "DonateAnimal";
        public const string k_Command_CancelAnimalDonation = "CancelAnimalDonation";
        public const string k_Command_RequestGeneticReserveAnimals = "RequestGeneticReserveAnimals";
        public const string k_Command_CheckGeneticReserveAnimalsAvailable = "CheckGeneticReserveAnimalsAvailable";
        public const string k_Command_CheckGeneticReservePendingClaims = "CheckGeneticReservePendingClaims";
        public const string k_Command_GeneticReserveClaim = "GeneticReserveClaim";

        public const string k_Command_BuyServiceItem = "BuyServiceItem";
        public const string k_Command_DeployBuilding = "DeployBuilding";
        public const string k_Command_ActivateMissions = "ActivateMissions";
        public const string k_Command_BuyMailBox = "BuyMailBox";

        public const string k_Command_BuyResources = "BuyResources";
        /// <summary>
        /// The identifier has an underscore that the value lacks; the string sent is BuyIAP.
        /// </summary>
        public const string k_Command_Buy_IAP = "BuyIAP";

        public const string k_Command_GetSocialGeneral = "GetSocialGeneral";
        public const string k_Command_GetSocialFriends = "GetSocialFriends";

        public const string k_Command_GetLeaderboardGeneral = "GetLeaderboardGeneral";
        public const string k_Command_GetLeaderboardFriends = "GetLeaderboardFriends";

        public const string k_Command_AnimalsFusion = "AnimalsFusion";

        public const string k_Command_UpdateServerStats = "UpdateServerStats";
        public const string k_Command_SetSocialInfo = "SetSocialInfo";

        public const string k_Command_AutoCollect = "AutoCollect";

        public const string k_Command_SaveZoo = "SaveZoo";
        public const string k_Command_LoadZoo = "LoadZoo";
        public const string k_Command_DeleteZoo = "DeleteZoo";
        public const string k_Command_GetSavedZoos = "GetSavedZoos";

        public const string k_Command_ChangeBiome = "ChangeBiome";

        public const string k_Command_DeleteInstances = "DeleteInstances";

        public const string k_Command_HabitatWatchVideo = "HabitatWatchVideo";

        public const string k_Command_GetAllAnimalAdn = "GetAllAnimalAdn";
        public const string k_Command_GetAnimalAdn = "GetAnimalAdn";
        public const string k_Command_SetAnimalAdn = "SetAnimalAdn";

        public const string k_Command_RemoveUsersByDate = "RemoveUsersByDate";
        public const string k_Command_RemoveUsersByList = "RemoveUsersByList";

        public const string k_Command_InvestigateAnimal = "InvestigateAnimal";
        public const string k_Command_SetAnimalInstanceNick = "SetAnimalInstanceNick";
        public const string k_Command_UploadAnimalStatsToDynamo = "UploadAnimalStatsToDynamo";

        public const string k_Command_FinishLeaderboard = "FinishLeaderboard";
        public const string k_Command_ClaimLeaderboardRewards = "ClaimLeaderboardRewards";
        public const string k_Command_UpdateRescueTeam = "UpdateRescueTeam";
        public const string k_Command_StartRescueMission = "StartRescueMission";
        public const string k_Command_CompleteRescueMission = "CompleteRescueMission";
        public const string k_Command_BuyFuel = "BuyFuel";
        /// <summary>
        /// These two values keep a Command_ prefix that no other command string carries, so a
        /// receiver has to match Command_ResizeBoard and Command_GetOffer exactly.
        /// </summary>
        public const string k_Command_ResizeBoard = "Command_ResizeBoard";
        public const string k_Command_GetOffer = "Command_GetOffer";
        public const string k_Command_FreeAnimal = "FreeAnimal";
        public const string k_Command_DeleteDecorationFromInventory = "DeleteDecorationFromInventory";
        /// <summary>
        /// The value is spelled BuyDNA in capitals, unlike the identifier.
        /// </summary>
        public const string k_Command_BuyDna = "BuyDNA";
        public const string k_Command_UpdateHeadquarters = "UpdateHeadquarters";
        public const string k_Command_UpdateHeadquartersOffers = "UpdateHeadquartersOffers";
        public const string k_Command_BuyHeadquartersOffer = "BuyHeadquartersOffer";
        /// <summary>
        /// The identifier starts with a lowercase k_command_, so references must use that exact
        /// spelling; the value follows the usual pattern.
        /// </summary>
        public const string k_command_ResetHeadquarters = "ResetHeadquarters";

        /// <summary>
        /// Attribute keys. As with commands, each value usually equals the identifier without
        /// k_Attrib_. ServerVersionRequest and ServerVersionResponse are the first of several
        /// request/response key pairs.
        /// </summary>
        public const string k_Attrib_ServerVersionRequest = "ServerVersionRequest";
        public const string k_Attrib_ServerVersionResponse = "ServerVersionResponse";
        public const string k_Attrib_ServerTime = "ServerTime";

        public const string k_Attrib_ClientVersion = "ClientVersion";

        public const string k_Attrib_UserName = "UserName";
        public const string k_Attrib_ForeignerId = "ForeignerId";
        public const string k_Attrib_FacebookID = "FacebookID";
        public const string k_Attrib_GooglePlusID = "GooglePlusID";
        public const string k_Attrib_EMail = "EMail";
        public const string k_Attrib_Password = "Password";
        public const string k_Attrib_BirthDate = "BirthDate";
        public const string k_Attrib_Language = "Language";
        public const string k_Attrib_BiomaType = "BiomaType";
        public const string k_Attrib_OS = "OS";
        public const string k_Attrib_Board = "Board";
        public const string k_Attrib_LoginResult = "LoginResult";

        public const string k_Attrib_ArchetypeID = "ArchetypeID";
        public const string k_Attrib_BuildingArchetypeID = "BuildingArchetypeID";
        public const string k_Attrib_ArchetypeInstanceID = "ArchetypeInstanceID";
        public const string k_Attrib_AnimalInstance = "AnimalInstance";
        public const string k_Attrib_HabitatInstance = "HabitatInstance";
        public const string k_Attrib_ArchetypeInstance = "ArchetypeInstance";
        public const string k_Attrib_ExtraInstance = "ExtraInstance";
        public const string k_Attrib_BoardTileX = "BoardTileX";
        public const string k_Attrib_BoardTileY = "BoardTileY";
        public const string k_Attrib_MapItemsPosition = "MapItemsPosition";
        public const string k_Attrib_UpdateMapSendInfo = "UpdateMapSendInfo";
        /// <summary>
        /// These two identifiers say Elements but the keys they carry say Buildings. The strings
        /// actually written are BuildingsToInventory and BuildingsFromInventory.
        /// </summary>
        public const string k_Attrib_ElementsToInventory = "BuildingsToInventory";
        public const string k_Attrib_ElementsFromInventory = "BuildingsFromInventory";

        public const string k_Attrib_DocumentType = "DocumentType";
        public const string k_Attrib_DocumentData = "DocumentData";
        public const string k_Attrib_Food = "Food";
        public const string k_Attrib_TimesFed = "TimesFed";
        public const string k_Attrib_Coin = "Coin";
        public const string k_Attrib_PremiumCoin = "PremiumCoin";
        public const string k_Attrib_Duration = "Duration";
        public const string k_Attrib_Currency = "Currency";

        public const string k_Attrib_MissionArchetypeIdList = "MissionArchetypeIdList";
        public const string k_Attrib_MissionInstanceList = "MissionInstanceList";
        public const string k_Attrib_ClaimedItems = "ClaimedItems";
        public const string k_Attrib_DateToCollect = "DateToCollect";

        public const string k_Attrib_MissionInstanceID = "MissionInstanceID";

        public const string k_Attrib_CheatCodeID = "CheatCodeID";
        public const string k_Attrib_CheatReward = "CheatReward";

        /// <summary>
        /// Has the same value as the LevelsCount command constant.
        /// </summary>
        public const string k_Attrib_LevelsCount = "LevelsCount";

        public const string k_Attrib_MissionReward = "MissionReward";

        public const string k_Attrib_SkipTimeCostParam = "SkipTimeCostParam";
        public const string k_Attrib_SkipTimeCostSpent = "SkipTimeCostSpent";
        public const string k_Attrib_SkipTimeDate = "SkipTimeDate";
        public const string k_Attrib_TilesInfo = "TilesInfo";

        public const string k_Attrib_UnlockSlotParam = "UnlockSlotParam";
        public const string k_Attrib_UnlockSlotNumber = "UnlockSlotNumber";
        public const string k_Attrib_SlotNumber = "SlotNumber";
        public const string k_Attrib_SlotId = "SlotId";
        public const string k_Attrib_Animal1Id = "Animal1Id";
        public const string k_Attrib_Animal2Id = "Animal2Id";
        public const string k_Attrib_IsCrossBreed = "IsCrossBreed";
        public const string k_Attrib_BreedInstance = "BreedInstance";

        public const string k_Attrib_FromCrossBreed = "FromCrossBreed";
        public const string k_Attrib_FromGeneticCenter = "FromGeneticCenter";

        public const string k_Attrib_CrossBreedCenterID = "CrossBreedCenterID";
        public const string k_Attrib_GeneticCenterID = "GeneticCenterID";

        public const string k_Attrib_DonatePrice = "DonatePrice";
        public const string k_Attrib_DonateSlotIndex = "DonateSlotIndex";
        public const string k_Attrib_ListAnimals = "ListAnimals";
        public const string k_Attrib_ListPrices = "ListPrices";
        public const string k_Attrib_ExpirationDate = "ExpirationDate";
        public const string k_Attrib_MailBoxReward = "MailBoxReward";
        public const string k_Attrib_LeaderboardRewards = "LeaderboardRewards";
        public const string k_Attrib_MailBoxType = "MailBoxType";
        public const string k_Attrib_ViaDailyReward = "ViaDailyReward";
        
        public const string k_Attrib_Cost = "Cost";
        public const string k_Attrib_RefreshCounter = "RefreshCounter";

        /// <summary>
        /// Habitat changes are split into created, modified and deleted lists, while decorations
        /// have only a modified list.
        /// </summary>
        public const string k_Attrib_ListHabitatsCreated = "ListHabitatsCreated";
        public const string k_Attrib_ListHabitatsModified = "ListHabitatsModified";
        public const string k_Attrib_ListHabitatsDeleted = "ListHabitatsDeleted";
        public const string k_Attrib_ListDecorationsModified = "ListDecorationsModified";

        public const string k_Attrib_ServerUserState = "ServerUserState";
        public const string k_Attrib_Level = "Level";

        /// <summary>
        /// Another request/response pair, like those for SetSocialInfo, AutoCollect and BuyIAP
        /// below.
        /// </summary>
        public const string k_Attrib_FriendsInformationRequest = "FriendsInformationRequest";
        public const string k_Attrib_FriendsInformationResponse = "FriendsInformationResponse";

        public const string k_Attrib_HasRewardsUnclaimed = "HasRewardsUnclaimed";

        public const string k_Attrib_VisitInfo = "VisitInfo";

        public const string k_Attrib_PendingClaimsGR = "PendingClaimsGR";
        public const string k_Attrib_AnimalsToCheckGR = "AnimalsToCheckGR";
        public const string k_Attrib_AnimalsAvailableGR = "AnimalsAvailableGR";

        public const string k_Attrib_EventScore = "EventScore";
        public const string k_Attrib_EventDeclined = "EventDeclined";

        public const string k_Attrib_ZooStats = "ZooStats";

        public const string k_Attrib_AbsoluteStats = "AbsoluteStats";

        public const string k_Attrib_AnimalFood = "AnimalFood";
        public const string k_Attrib_AnimalLevel = "AnimalLevel";

        public const string k_Attrib_SetSocialInfoRequest = "SetSocialInfoRequest";
        public const string k_Attrib_SetSocialInfoResponse = "SetSocialInfoResponse";

        public const string k_Attrib_AutoCollectRequest = "AutoCollectRequest";
        public const string k_Attrib_AutoCollectResponse = "AutoCollectResponse";

        public const string k_Attrib_AllAnimalAdnResponse = "AllAnimalAdnResponse";
        public const string k_Attrib_AnimalAdnResponse = "AnimalAdnResponse";

        /// <summary>
        /// These identifiers keep an underscore before Request and Response that the values drop.
        /// </summary>
        public const string k_Attrib_BuyIAP_Request = "BuyIAPRequest";
        public const string k_Attrib_BuyIAP_Response = "BuyIAPResponse";

        public const string k_Attrib_ZooName = "ZooName";
        public const string k_Attrib_SavedZoos = "SavedZoos";
        public const string k_Attrib_ZooUserGuid = "ZooUserGuid";

        public const string k_Attrib_AffectedBuildings = "AffectedBuildings";
        public const string k_Attrib_AffectedHabitats = "AffectedHabitats";

        public const string k_Attrib_InstancesToDelete = "InstancesToDelete";

        public const string k_Attrib_HabitatVideo = "HabitatVideo";

        public const string k_Attrib_AdnPoints = "AdnPoints";

        public const string k_Attrib_LimitDate = "LimitDate";

        public const string k_Attrib_NextFinishLeaderboards = "NextFinishLeaderboards";  
        public const string k_Attrib_Fuel = "Fuel";    
        public const string k_Attrib_FuelReset = "FuelReset";

        public const string k_Attrib_RescueCenterId = "RescueCenterId";
        public const string k_Attrib_RescueMissionInstance = "RescueMissionInstance";

        public const string k_Attrib_UsersToRemove = "UsersToRemove";

        public const string k_Attrib_IsHybrid = "IsHybrid";

        public const string k_Attrib_LastReset = "LastReset";
        public const string k_Attrib_AnimalStatsLocked = "AnimalStatsLocked";
        public const string k_Attrib_InstanceId = "InstanceId";
        public const string k_Attrib_NeedsReset = "NeedsReset";
        public const string k_Attrib_AnimalStats = "AnimalStats";

        public const string k_Attrib_Offers = "Offers";
        public const string k_Attrib_Offer = "Offer";

        /// <summary>
        /// SkipCrop is pinned to 0 and the rest follow by position, so SkipCrossBreed is 1 and
        /// SkipInvestigationTime is 4. Inserting or reordering members shifts the value of every
        /// later one.
        /// </summary>
        public enum eSkipTimeParam
        {
            SkipCrop = 0,
            SkipCrossBreed,
            SkipMissionObjective,
            SkipConstructionTime,
            SkipInvestigationTime
        }

        /// <summary>
        /// No member has an explicit value, so they run from 0 for UnlockSlotHothouse to 4 for
        /// UnlockInvestigationSlot by declaration order. Reordering would change the values just as
        /// with eSkipTimeParam.
        /// </summary>
        public enum eUnlockSlotParam
        {
            UnlockSlotHothouse,
            UnlockSlotBreedingCenter,
            UnlockSlotGeneticReserve,
            UnlockRegionSlot,
            UnlockInvestigationSlot
        }

        /// <summary>
        /// Result codes run from 1 to 28 with no gaps. No constant names 0, which eResultTypes
        /// treats as success.
        /// </summary>
        public const int k_Result_InvalidGuid = 1;
        public const int k_Result_DataNotPresent = 2;
        public const int k_Result_InvalidParameter = 3;
        public const int k_Result_NotEnoughCoins = 4;
        public const int k_Result_NotEnoughPremiumCoins = 5;
        public const int k_Result_NotEnoughFood = 6;
        public const int k_Result_NotEnoughSatisfaction = 7;
        public const int k_Result_NotEnoughExperience = 8;
        public const int k_Result_AlreadyAtMaxLevel = 9;
        public const int k_Result_NotEnoughLevel = 10;
        public const int k_Result_DateTimeNotMetYet = 11;
        public const int k_Result_SlotIsOccupied = 12;
        public const int k_Result_MaxVisitsReached = 13;
        public const int k_Result_AlreadySold = 14;
        public const int k_Result_FusionDifferentLevels = 15;
        public const int k_Result_FusionMaxLevel = 16;
        public const int k_Result_FusionDifferentArchetypes = 17;
        public const int k_Result_FusionNotFusableLevel = 18;
        public const int k_Result_SocialAccountAlreadyExists = 19;
        public const int k_Result_SocialAccountDoesNotExist = 20;
        public const int k_Result_AutoCollectNotActive = 21;
        public const int k_Result_ZooAlreadyVisited = 22;
        public const int k_Result_IAPDocumentNotFound = 23;
        /// <summary>
        /// The in-app purchase codes occupy 23 to 28, the end of the range.
        /// </summary>
        public const int k_Result_IAPPackageNotFound = 24;
        public const int k_Result_IAPServerFailed = 25;
        public const int k_Result_IAPAlreadyProcessed = 26;
        public const int k_Result_IAPAlreadyOwned = 27;
        public const int k_Result_IAPFailed = 28;

        /// <summary>
        /// The result codes above as the genetic reserve screens compare them; 0 is success.
        /// </summary>
        public enum eResultTypes
        {
            Ok = 0,
            /// <summary>
            /// Members take the values of the constants above, so a result code casts straight to
            /// this enum; for example, 4 casts to NotSufficientCoins.
            /// </summary>
            NotSufficientCoins = k_Result_NotEnoughCoins,
            NotSufficientPremiumCoins = k_Result_NotEnoughPremiumCoins,
            /// <summary>
            /// DonateSlotAlreadySold and GeneticReserveAnimalsAlreadySold are both 14, so they
            /// compare equal and cannot both appear as case labels in one switch. ToString on 14
            /// gives only one of the two names.
            /// </summary>
            DonateSlotAlreadySold = k_Result_AlreadySold,
            /// <summary>
            /// Reuses the general data-not-present code 2.
            /// </summary>
            DonateSlotDeleted = k_Result_DataNotPresent,
            GeneticReserveAnimalsAlreadySold = k_Result_AlreadySold
        }
    }
}
