/*
 * Holds fixed values shared across the game: layer names, board and tile numbers, stat and
 * archetype ids, asset paths for sounds and prefabs, separator characters, and the key strings
 * used to look up tunable parameters. It also has helpers that build such keys from a slot or
 * index number. FreeVideoWatcher, for example, passes StrFreeVideoPoolSize, StrFreeVideoTimer and
 * StrFreeVideoProbability to GetGlobalParam on the ZooDB document. Fields declared const are
 * compiled into the code that uses them, while static fields are ordinary variables read at run
 * time that can be reassigned. For keys and ids, the string text reaches the lookup, not the field
 * name.
 */
using UnityEngine;
using Game.Docs.Shared;
using Framework.IO.DocumentService;
using Framework.Utils.Patterns;
using Framework.Utils;
using Game.Docs.Shared.Archetypes;
using Framework.Analytics;

namespace Game
{
    /// <summary>
    /// Declared as a normal class, not static, so it could be instantiated, but every member shown
    /// is const or static and no instance carries any data.
    /// </summary>
    public class GameConstants
    {
        #region constant members

        // Layer names
        public const string LayerRoadName   = "Roads";
        /// <summary>
        /// Layer names are matched by exact text, so they must equal the layer names set up in the
        /// Unity project, including case.
        /// </summary>
        public const string LayerGridName   = "Grid";

        // Board
        public const int k_TerrainChunkSize = 12;
        /// <summary>
        /// 72 = 6 × 12, so k_BoardSize is a whole multiple of k_TerrainChunkSize. If either changes
        /// without keeping that ratio whole, dividing one by the other leaves a remainder.
        /// </summary>
        public const int k_BoardSize        = 72;
        /// <summary>
        /// Declared static rather than const, so unlike its neighbours this text can be reassigned
        /// at run time and is read afresh at each use.
        /// </summary>
        public static string AnimalCapStr = "AnimalCap";

        // Tiles for roads
        public const int RoadEmptyTileIndex = 48;
        public const int RoadGridTileIndex  = 49;

        public const int MaxAnimalsPerHabitat = 4;



        // Stat IDs

        public const string AnyBuildingStatId = "AnyBuilding";
        /// <summary>
        /// The Any… ids go into the stat id argument of ZooStats.GetSpecificStat. FreeVideoWatcher
        /// passes AnyCropStatId with eStat.CropSeeded and needs a result above zero before it will
        /// offer a free video.
        /// </summary>
        public const string AnyShopStatId = "AnyShop";
        public const string AnyMaintenanceElementStatId = "AnyMaintenanceElement";
        public const string AnySecurityElementStatId = "AnySecurityElement";
        public const string AnyAnimalHabitatStatId = "AnyAnimalHabitat";
        public const string AnyHabitatTypeStatId = "AnyHabitatType";
        public const string AnyDecorationStatId = "AnyDecoration";
        public const string AnyAnimalStatId = "AnyAnimal";
        public const string AnyCropStatId = "AnyCrop";
        public const string AnyInvestigationStatId = "AnyInvestigation";
        public const string AnyHabitatUpgradeStatId = "AnyHabitatUpgrade";

        /// <summary>
        /// The field name is spelled differently from its text; "AnyBalloon" is what callers pass
        /// on, so that is the text to match in stat data.
        /// </summary>
        public const string AnyBallonStatId = "AnyBalloon";
        public const string AnyRestaurantFoodStatId = "AnyRestaurantFood";
        public const string AnyIceCreamStatId = "AnyIceCream";
        public const string AnySouvenirStatId = "AnySouvenir";
        public const string AnyCostumeStatId = "AnyCostume";
        public const string AnyCuddlyStatId = "AnyCuddly";
        public const string AnyShirtStatId = "AnyShirt";
        public const string AnySurpriseBoxStatId = "AnySurpriseBox";
        public const string AnyScreenStatId = "AnyScreen";
        public const string AnyEventStatId = "AnyEvent";
        public const string AnyCollectionStatId = "AnyCollection";


        // Building unlock trigger
        public const string BuildingUnlockStr = "_Unlock";

        // Building archetypes

        public const string MaintenanceCenterId         = "MaintenanceCenter";
        /// <summary>
        /// Building archetype ids are compared by exact text. The shop ids below hold the same text
        /// as the StrSouvenirShopId group further down, so either field compares equal.
        /// </summary>
        public const string EntertainmentCenterId       = "EntertainmentCenter";
        public const string CarerCenterId               = "CarerCenter";
        public const string SecurityCenterId            = "SecurityCenter";
        public const string InvestigationCenterId       = "InvestigationCenter";

        public const string TShirtShopId                = "TShirtShop";
        public const string IceCreamShopId              = "IceCreamShop";
        /// <summary>
        /// Field name and text are spelled differently; the value "BalloonShop" is what counts in
        /// any comparison.
        /// </summary>
        public const string BallonShopId                = "BalloonShop";
        public const string RestaurantShopId            = "RestaurantShop";
        public const string SouvenirShopId              = "SouvenirShop";
        public const string CuddlyShopId                = "CuddlyShop";

        /// <summary>
        /// This key has no digit; StrCoinsCapStr2 to StrCoinsCapStr4 further down continue the
        /// series as CapCoin2 to CapCoin4.
        /// </summary>
        public const string CoinsCapStr = "CapCoin";

        public const string DecorationBonusStr = "Bonus";
        public const string ShopLimitStr = "Limit";
        public const string HabitatYieldingStr = "Yielding";

        public const string CompatibilityBreedingRandomStr = "CompatibilityBreedingRandom";
        public const string HybridationRandomStr = "HybridationRandom";

        public const string HotHouseTimeFoodStr = "HotHouseTimeFood";
        public const string ProbabilityBabyBottleStr = "ProbabilityBabyBottle";

        public const string ImprovementRoad1Str = "ImprovementRoad1";
        public const string ImprovementRoad2Str = "ImprovementRoad2";

        public const string MailOfficeArchetypeId = "MailOffice";
        public const string GateArchetypeId = "Gate";

        public const string GateInvestigation1         = "YieldTimeLimitZooGate1";
        public const string GateInvestigation2         = "YieldTimeLimitZooGate2";
        
        public const string RescueTeamArchetypeId       = "RescueTeam";

        public const string HeadquartersArchetypeId     = "Headquarters";

        public const string WonderArchetypeId = "WonderBuilding";

        /// <summary>
        /// The key text AnimalSellFreedomLevel differs from the field name, and lookups use the
        /// text.
        /// </summary>
        public const string AnimalMinLevelSetFree = "AnimalSellFreedomLevel";

        // Bundle Files
        public const string DefaultBundleName = "main";
        /// <summary>
        /// Bundle names are plain text, so a name that matches no built bundle fails only when
        /// loading is attempted, not at compile time.
        /// </summary>
        public const string DefaultBundleHabitats = "habitats";
        public const string DefaultBundleBuildingElements = "buildingelements";
        public const string DefaultBundleIAP = "iap";
        public const string DefaultBundleVersion123 = "v_1_2_3";
        public const string DefaultBundleVersion201 = "v_2_0_1";

        // Sound
        public const string AmbientBackgroundPath = "Assets/Game/Audio/UI/Sound_ambiental_zoo.wav";
        /// <summary>
        /// Paths are project-relative, start at Assets/ and include the file extension. Moving or
        /// renaming an asset means updating the string here, because the compiler cannot catch a
        /// stale path.
        /// </summary>
        public const string MusicBackgroundPath = "Assets/Game/Audio/Music/Zoo_Ingame_theme.wav";
        public const string MusicShopPath = "Assets/Game/Audio/Music/Zoo_Store_theme.wav";
        public const string MusicLevelUpPath = "Assets/Game/Audio/Music/Zoo_Subida_Nivel.wav";
        public const string MusicMissionCompletedPath = "Assets/Game/Audio/Music/Zoo_Completar_Mision.wav";
        /// <summary>
        /// FXNewAnimal and FXMailBoxReward hold the same path as MusicLevelUpPath, so all three
        /// name one file. Pointing one of them elsewhere needs only its own string changed.
        /// </summary>
        public const string FXNewAnimal = "Assets/Game/Audio/Music/Zoo_Subida_Nivel.wav";
        public const string FXMailBoxReward = "Assets/Game/Audio/Music/Zoo_Subida_Nivel.wav";
      

        public const string FXAnimalLevelUpPath = "Assets/Game/Audio/UI/Animal_Level_up.wav";
        public const string FXMissionAccessPath = "Assets/Game/Audio/UI/Mission_access.wav";
        public const string FXAnimalCrossPath = "Assets/Game/Audio/UI/Animal_Cross.wav";


        public const string FXBuildingPlaceOperativePath = "Assets/Game/Audio/UI/Building_place.wav";
        public const string FXBuildingPlaceInProgressPath = "Assets/Game/Audio/UI/Building_in_progress_1.wav";
        public const string FXBuildingMovePath = "Assets/Game/Audio/UI/Building_move.wav";
        public const string FXBuildingSavePath = "Assets/Game/Audio/UI/Building_save.wav";
        /// <summary>
        /// Same path as FXMissionAccessPath, so both fields refer to one file.
        /// </summary>
        public const string FXBuildingInauguratePath = "Assets/Game/Audio/UI/Mission_access.wav";
        public const string CollecCoinsAudio = "Assets/Game/Audio/UI/Collect_Coin.wav";
        public const string CollecFriendAudio = "Assets/Game/Audio/UI/Friend_zoo_photo_2.wav";


        // Prefabs
        public const string FXReceivedAnimal = "Assets/Game/Prefabs/Main/Fx/Vfx_AnimalInstance.prefab";
        public const string FXDeployBuilding = "Assets/Game/Prefabs/Main/Fx/Vfx_InaugurateConfeti.prefab";
        public const string FXCarerEvent = "Assets/Game/Prefabs/Main/Fx/Vfx_HeartsEvent.prefab";
        public const string FXShopEvent = "Assets/Game/Prefabs/Main/Fx/Vfx_ShopEvent.prefab";
        public const string FXMaintenanceEvent = "Assets/Game/Prefabs/Main/Fx/Vfx_MaintenanceEvent.prefab";
        public const string FXEntertainerEvent = "Assets/Game/Prefabs/Main/Fx/Vfx_EntertanerEvent.prefab";
        public const string CurrencySplash = "Assets/Game/Prefabs/Main/CurrencyData/Text_SPLASH.prefab";
        public const string CurrencyWorldSplash = "Assets/Game/Prefabs/Main/CurrencyData/CurrencyWorldMsg.prefab";
        /// <summary>
        /// StrToInauguratePrefabPath and ItemShopViewPath are static, not const, making them the
        /// only single path strings here that code can reassign at run time.
        /// </summary>
        public static string StrToInauguratePrefabPath = "Assets/Game/Prefabs/Main/CurrencyData/toInagurate.prefab";
        public const string TutorialArrowPath = "Assets/Game/Prefabs/Main/GUI/Gui_TutorialArrow.prefab";
        public const string UnlockRegionButtonPath = "Assets/Game/Prefabs/Main/Props/TerrainForSale.prefab";

        public static string ItemShopViewPath = "Assets/Game/Prefabs/Main/ItemShop.prefab";

        /// <summary>
        /// static readonly fixes only the array reference: any caller can still overwrite an
        /// element, and every user then sees that change. The array has four entries, matching
        /// NumBiomas, but NumBiomas is a separate literal that does not follow the array's Length.
        /// </summary>
        public static readonly string[] BiomaDecorations = new string[] { "Assets/Game/Prefabs/Main/Props/Floors/Sc_Ti_Ju_Ecosystem1_Deco.prefab",
                                                                          "Assets/Game/Prefabs/Main/Props/Floors/Sc_Ti_De_Ecosystem2_Deco.prefab", 
                                                                          "Assets/Game/Prefabs/Main/Props/Floors/Sc_Ti_Sa_Ecosystem3_Deco.prefab",
                                                                          "Assets/Game/Prefabs/Main/Props/Floors/Sc_Ti_Po_Ecosystem4_Deco.prefab" };

        /// <summary>
        /// Uses the same four suffixes in the same order as BiomaDecorations (Ju, De, Sa, Po), so
        /// one index picks corresponding entries in both arrays.
        /// </summary>
        public static readonly string[] BiomaEasterEggs = new string[] { "Assets/Game/Prefabs/Main/Props/EasterEggs/Easter_Egg_Ju.prefab",
                                                                         "Assets/Game/Prefabs/Main/Props/EasterEggs/Easter_Egg_De.prefab",
                                                                         "Assets/Game/Prefabs/Main/Props/EasterEggs/Easter_Egg_Sa.prefab",
                                                                         "Assets/Game/Prefabs/Main/Props/EasterEggs/Easter_Egg_Po.prefab" };
 

        public const int NumBiomas = 4;

        public static string Android = "Android";
        public static string iOS = "iOS";
        /// <summary>
        /// Static field initializers run in textual order, so MyOS copies the text of Android when
        /// the type is initialized. Reassigning Android later does not change MyOS, and moving MyOS
        /// above Android would leave it null.
        /// </summary>
        public static string MyOS = Android;

        /// <summary>
        /// Single-character arrays in the form string.Split takes as separators. Like the other
        /// arrays here they are mutable, so changing an element changes every later split.
        /// </summary>
        public static char[] TutorialScreensSplit = new char[] { '/' };
        public static char[] TutorialScreenSplit = new char[] { '|' };
        public static char[] TutorialScreenButtonsSplit = new char[] { ',' };

        /// <summary>
        /// Ids elsewhere in this class also contain underscores: "Mission_Campaign_217" split on
        /// this array gives "Mission", "Campaign" and "217", not two parts.
        /// </summary>
        public static char[] IdSeparatorSplit = new char[] { '_' };

        public static string EventScoreStr = "EventScore";
        public static string EventDateToEndStr = "DateToEnd";
        public static string EventJoinedStr = "EventJoined";

        public const string StrHothouse = "Hothouse";
        public static string StrHothouseEmptySprite = "Sprite_Building";
        public static string StrHothouseInProgressSprite = "Sprite_Building_2";
        public static string StrHothouseFullSprite = "Sprite_Building_3";

        public const float RewardClaimButtonDelay = 2f;


        public const string StrExperienceModifierAnimalFreed = "ExperienceModifierAnimalFreed";


        public static string StrVideoHothouseSlotCooldown = "VideoSkipHothouseCooldown";

        public const string StrNextFinishLeaderboards = "NextFinishLeaderboards";
        public const string StrTimeToFinishLeaderboards = "TimeToFinishLeaderboards";

        public static string StrHeadquartersDiscount = "HeadquartersDiscount";

        /// <summary>
        /// The braces are part of the text, so a string Replace with StrQuantity swaps the whole
        /// {Quantity} token. Passing text containing it to string.Format would throw
        /// FormatException, because Format expects a number inside braces.
        /// </summary>
        public const string StrQuantity = "{Quantity}";
        public const string StrNumAutoCollectibles = "NumAutocollectibles";

        /// <summary>
        /// Exact mission archetype ids; the digits are part of each id and must match the mission
        /// data character for character.
        /// </summary>
        public const string StrMailOfficeMission = "Mission_Campaign_217";
        public const string StrGeneticReserveMission = "Mission_Campaign_226";
        public const string StrAdministrativeCenterMission = "Mission_Campaign_030";
        public const string StrFBPopUpMissionId = "Mission_Campaign_004";

        public const string StrAutocollectLevelLimit = "AutocollectLevelLimit";
        public const string StrAutocollectUpperLimitMultiplier = "AutocollectUpperLimitMultiplier";
        public const string StrAutocollectMinValuePercent = "AutocollectMinValuePercent";




        public static string StrAnimalCountPerBioma = "AnimalCountPerBioma";
        public static string StrAnimalCommonBioma = "Common";

        public static string StrStartCoins = "StartCoins";
        public static string StrStartTickets = "StartTickets";
        public static string StrStartFood = "StartFood";

        public static string StrCoinsCapStr2 = "CapCoin2";
        public static string StrCoinsCapStr3 = "CapCoin3";
        public static string StrCoinsCapStr4 = "CapCoin4";

        public static string StrMaxAnimalLevel = "MaxAnimalLevel";

        public static string StrFusionMinLevel = "FusionMinLevel";
        public static string StrFusionLevelsBetweenSteps = "FusionLevelsBetweenSteps";

        public static string StrFactorMultiplierExoticAnimal = "FactorMultiplierExoticAnimal";
        public static string StrFactorMultiplierFantasticAnimal = "FactorMultiplierFantasticAnimal";
        public static string StrFactorMultiplierLegendaryAnimal = "FactorMultiplierLegendaryAnimal";

        public static string StrCostIdentify0Lock = "CostIdentify0Lock";
        public static string StrCostIdentify1Lock = "CostIdentify1Lock";
        public static string StrCostIdentify2Lock = "CostIdentify2Lock";
        public static string StrCostIdentify3Lock = "CostIdentify3Lock";

        public static string StrProbabilityIdentifyCommon = "ProbabilityIdentifyCommon";
        public static string StrProbabilityIdentifyUncommon = "ProbabilityIdentifyUncommon";
        public static string StrProbabilityIdentifyRare = "ProbabilityIdentifyRare";
        public static string StrProbabilityIdentifyMythical = "ProbabilityIdentifyMythical";
        public static string StrProbabilityIdentifyUnique = "ProbabilityIdentifyUnique";

        public static string StrCompatibilityGrade2MinLevel = "CompatibilityGrade2MinLevel";
        public static string StrCompatibilityGrade3MinLevel = "CompatibilityGrade3MinLevel";
        /// <summary>
        /// The key text uses hyphens, as in CompatibilityGrade1-3HeartProbability, where the field
        /// names use underscores, because a hyphen cannot appear in a C# identifier.
        /// </summary>
        public static string StrCompatibilityGrade1_3HeartProbability = "CompatibilityGrade1-3HeartProbability";
        public static string StrCompatibilityGrade1_2HeartProbability = "CompatibilityGrade1-2HeartProbability";
        public static string StrCompatibilityGrade1_1HeartProbability = "CompatibilityGrade1-1HeartProbability";
        public static string StrCompatibilityGrade2_3HeartProbability = "CompatibilityGrade2-3HeartProbability";
        public static string StrCompatibilityGrade2_2HeartProbability = "CompatibilityGrade2-2HeartProbability";
        public static string StrCompatibilityGrade2_1HeartProbability = "CompatibilityGrade2-1HeartProbability";
        public static string StrCompatibilityGrade3_3HeartProbability = "CompatibilityGrade3-3HeartProbability";
        public static string StrCompatibilityGrade3_2HeartProbability = "CompatibilityGrade3-2HeartProbability";
        public static string StrCompatibilityGrade3_1HeartProbability = "CompatibilityGrade3-1HeartProbability";

        public static string StrOneHeartBonusTimeReduction = "OneHeartBonusTimeReduction";
        public static string StrTwoHeartBonusTimeReduction = "TwoHeartBonusTimeReduction";
        public static string StrThreeHeartBonusTimeReduction = "ThreeHeartBonusTimeReduction";

        public static string StrFactorMultiplierExoticCompatibility = "FactorMultiplierExoticCompatibility";
        public static string StrFactorMultiplierFantasticCompatibility = "FactorMultiplierFantasticCompatibility";
        public static string StrFactorMultiplierLegendaryCompatibility = "FactorMultiplierLegendaryCompatibility";

        public static string StrMaxLevel = "MaxLevel";

        public static string StrServerInMaintenance = "ServerInMaintenance";
        public static string StrMaintenanceIcon = "MaintenanceIcon";
        public static string StrMaintenanceStartDate = "MaintenanceStartDate";
        public static string StrMaintenanceEndDate = "MaintenanceEndDate";


        public static string StrMaxVersionAllowedOnDevelopment = "MaxVersionAllowedOnDevelopment";
        public static string StrMinVersionAllowedOnDevelopmentAndroid = "MinVersionAllowedOnDevelopmentAndroid";
        public static string StrMinVersionAllowedOnDevelopmentIos = "MinVersionAllowedOnDevelopmentIos";

        public static string StrMinRewardCoinsPerLevel = "MinRewardCoinsPerLevel";
        /// <summary>
        /// The key text is spelled MinRewardTicktesPerLevel, which differs from the field name; the
        /// text is what gets looked up. The same holds for the Max key below.
        /// </summary>
        public static string StrMinRewardTicketsPerLevel = "MinRewardTicktesPerLevel";
        public static string StrMinRewardFoodPerLevel = "MinRewardFoodPerLevel";
        public static string StrMaxRewardCoinsPerLevel = "MaxRewardCoinsPerLevel";
        public static string StrMaxRewardTicketsPerLevel = "MaxRewardTicktesPerLevel";
        public static string StrMaxRewardFoodPerLevel = "MaxRewardFoodPerLevel";

        public static string StrDnaToTicketConversion = "DnaToTicketConversion";
        public static string StrAnimalDnaFactorTier1 = "AnimalDnaFactorTier1";
        public static string StrAnimalDnaFactorTier2 = "AnimalDnaFactorTier2";
        public static string StrAnimalDnaFactorTier3 = "AnimalDnaFactorTier3";

        public static string StrMinLevelDecreasingExperience = "ZooLevelDecreasingExperienceMin";
        public static string StrMaxLevelDecreasingExperience = "ZooLevelDecreasingExperienceMax";
        /// <summary>
        /// Holds the same text as StrMaxLevel, so both fields read the one MaxLevel parameter;
        /// changing either field's text would separate them.
        /// </summary>
        public static string StrMaxLevelForNormalFormula = "MaxLevel";

        public static string StrDonateTimeFinish = "DonateTimeFinish";
        public static string StrAnimalCenterCommission = "AnimalCenterCommission";

        /// <summary>
        /// Unlike its neighbours this is a number, not a key, and as a static float it can be
        /// changed at run time.
        /// </summary>
        public static float DefaultAnimalCenterCommission = 10f;
        public static string StrDefaultDonateAnimalCost = "DefaultDonateAnimalCost";
        public static string StrAnimalLevelCostPercent = "AnimalLevelCostPercent";

        public static string StrMultiplierPricePremiumAnimal = "MultiplierPricePremiumAnimal";


        //Tamagotchi
        public static string StrFreeVideoProbability = "FreeVideoProbability";
        /// <summary>
        /// FreeVideoWatcher reads these through GetGlobalParam and casts them to int. The pool size
        /// fills the pool at start and on each refill, the timer is the refill period in seconds,
        /// and the probability is compared with a roll of 0 to 99, so it acts as a percentage.
        /// </summary>
        public static string StrFreeVideoTimer = "FreeVideoTimer";
        public static string StrFreeVideoPoolSize = "FreeVideoPoolSize";

        public const string StrNeedsVakypandy = "NeedsVakypandy";
        public const string StrNeedsTrotuman = "NeedsTrotuman";
        public const string StrAdnCenterUnlocked_NotAllHybrids = "AdnCenterUnlocked_NotAllHybrids";

        public const string StrMissingJungleBiomaAnimals = "MissingJungleBiomaAnimals";
        public const string StrMissingDesertBiomaAnimals = "MissingDesertBiomaAnimals";
        public const string StrMissingSavannahBiomaAnimals = "MissingSavannahBiomaAnimals";
        public const string StrMissingPolarBiomaAnimals = "MissingPolarBiomaAnimals";

        public const string StrMissingAnimalsCommonAndBioma_0Purchases_Chance0 = "MissingAnimalsCommonAndBioma_0Purchases_Chance0";
        public const string StrMissingAnimalsCommonAndBioma_0Purchases_Chance1 = "MissingAnimalsCommonAndBioma_0Purchases_Chance1";
        public const string StrMissingAnimalsCommonAndBioma_1Purchases = "MissingAnimalsCommonAndBioma_1Purchases";
        public const string StrMissingAnimalsCommonAndBioma_2Purchases = "MissingAnimalsCommonAndBioma_2Purchases";

        public const string StrTutorialFinished = "TutorialFinished";

        public const string StrRandomAnimal = "RandomAnimal";
        public const string StrRandomHybridAnimal = "RandomHybridAnimal";

        //ShopBehaviour
        public static string StrRefreshTime = "RefreshTime";
        public static string StrRefreshCost1 = "RefreshCost1";
        public static string StrRefreshCost2 = "RefreshCost2";
        public static string StrRefreshCost3 = "RefreshCost3";
        /// <summary>
        /// Hold the same text as the const ids SouvenirShopId, BallonShopId, TShirtShopId,
        /// CuddlyShopId, RestaurantShopId and IceCreamShopId above, so either set compares equal.
        /// These are static and can be reassigned; the const ones cannot.
        /// </summary>
        public static string StrSouvenirShopId = "SouvenirShop";
        public static string StrBalloonShopId = "BalloonShop";
        public static string StrShirtShopId = "TShirtShop";
        public static string StrCuddlyShopId = "CuddlyShop";
        public static string StrRestaurantId = "RestaurantShop";
        public static string StrIceCreamRestaurantId = "IceCreamShop";

        //Generic Buildings
        public static string StrChangeBiome = "ChangeBiome";

        //Friends
        public static string StrZooVisitCoinsMinReward = "HelpFriendCoinsMinReward"; 
        /// <summary>
        /// Key text differs from the field names here. The ZooVisit fields read the HelpFriend
        /// keys, and the StrUpgradePhotoPerVisit fields read PhotoPerVisit1 and PhotoPerVisit2.
        /// </summary>
        public static string StrZooVisitCoinsMaxReward = "HelpFriendCoinsMaxReward";
        public static string StrSharePremiumReward = "SharePremiumReward";
        public static string StrPhotosPerVisit = "PhotosPerVisit";
        public static string StrVisitLimitPerDay = "VisitLimitPerDay";
        public static string StrUpgradePhotoPerVisit1 = "PhotoPerVisit1";
        public static string StrUpgradePhotoPerVisit2 = "PhotoPerVisit2";

        /// <summary>
        /// Slot keys put nSlot into the text as given, with no offset or zero padding.
        /// GetInvestigationCenterUnlockSlotCoins(3) returns "SlotInvestigationCenter3Coins", and 0
        /// gives "SlotInvestigationCenter0Coins", so the caller's numbering must match the data
        /// keys.
        /// </summary>
        public static string GetInvestigationCenterUnlockSlotCoins(int nSlot)
        {
            return "SlotInvestigationCenter" + nSlot + "Coins";
        }
        /// <summary>
        /// Differs from the Coins key only in the last word: 3 gives
        /// "SlotInvestigationCenter3Tickets".
        /// </summary>
        public static string GetInvestigationCenterUnlockSlotTickets(int nSlot)
        {
            return "SlotInvestigationCenter" + nSlot + "Tickets";
        }

        /// <summary>
        /// Same pattern with the SlotHothouse prefix: GetHothouseUnlockSlotCoins(2) returns
        /// "SlotHothouse2Coins".
        /// </summary>
        public static string GetHothouseUnlockSlotCoins(int nSlot)
        {
            return "SlotHothouse" + nSlot + "Coins";
        }
        public static string GetHothouseUnlockSlotTickets(int nSlot)
        {
            return "SlotHothouse" + nSlot + "Tickets";
        }

        /// <summary>
        /// GetBreedingCenterUnlockSlotCoins(1) returns "SlotBreedingCenter1Coins"; the Tickets
        /// variant below ends in Tickets instead.
        /// </summary>
        public static string GetBreedingCenterUnlockSlotCoins(int nSlot)
        {
            return "SlotBreedingCenter" + nSlot + "Coins";
        }
        public static string GetBreedingCenterUnlockSlotTickets(int nSlot)
        {
            return "SlotBreedingCenter" + nSlot + "Tickets";
        }

        /// <summary>
        /// GetGeneticReserveUnlockSlotCoins(4) returns "SlotGeneticReserve4Coins".
        /// </summary>
        public static string GetGeneticReserveUnlockSlotCoins(int nSlot)
        {
            return "SlotGeneticReserve" + nSlot + "Coins";
        }
        public static string GetGeneticReserveUnlockSlotTickets(int nSlot)
        {
            return "SlotGeneticReserve" + nSlot + "Tickets";
        }

        #endregion

        /// <summary>
        /// Turns a zero-based index into a one-based, two-digit name. i = 0 gives
        /// "_AUTOCOLLECT_NAME_01" and i = 8 gives "_AUTOCOLLECT_NAME_09"; from i = 9 the padding
        /// stops, giving "_AUTOCOLLECT_NAME_10". Negative input is padded too, so i = -1 gives
        /// "_AUTOCOLLECT_NAME_00", and i = 99 gives a three-digit "_AUTOCOLLECT_NAME_100".
        /// </summary>
        public static string GetAutoCollectibleName(int i)
        {
            if (i > 8)
                return "_AUTOCOLLECT_NAME_" + (i + 1);
            else
                return "_AUTOCOLLECT_NAME_0" + (i + 1);
        }

        /// <summary>
        /// Uses the same i + 1 shift as GetAutoCollectibleName but no zero padding. i = 0 gives
        /// "Autocollectible1Time" while the matching name is "_AUTOCOLLECT_NAME_01", so the digits
        /// of the two keys differ for i = 0 to 8.
        /// </summary>
        public static string GetAutoCollectibleTimeStr(int i)
        {
            // Se usa una formula estandar por Autocollectible id
            return "Autocollectible" + (i + 1) + "Time";
        }

        /// <summary>
        /// Same one-based number as the time key: i = 4 gives "Autocollectible5Cost".
        /// </summary>
        public static string GetAutoCollectibleCostStr(int i)
        {
            // Se usa una formula estandar por Autocollectible id
            return "Autocollectible" + (i + 1) + "Cost";
        }
    }
}
