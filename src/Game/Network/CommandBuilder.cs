using System;
using System.Collections.Generic;
using Game.Docs.Shared;
using Game.Docs.Shared.Archetypes;
using static Game.Docs.Shared.LeaderboardRewards;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Framework.IO.DocumentService;

namespace Game.Network
{
	public static class CommandBuilder
	{
		/// <summary>
		/// The server's Result for a command that went through.
		/// </summary>
		public enum WebResult
		{
			OK = 0
		}

		public static T Deserialize<T> (string strString, System.Type type=null)
		{
			T _command = (T)JsonConvert.DeserializeObject(strString, (type == null ? typeof(T) : type), CommandProcessorZoo.GetSerializationSettings(new KnownTypesBinder()));
			return _command;
		}

		public static T Deserialize<T> (JObject jObject, System.Type type=null)
		{
			T _command = (T)JsonConvert.DeserializeObject (jObject.ToString (), (type == null ? typeof(T) : type), CommandProcessorZoo.GetSerializationSettings (new KnownTypesBinder ()));
			return _command;
		}

		public static string Serialize(object theObject)
		{
			return JsonConvert.SerializeObject(theObject, Formatting.Indented, CommandProcessorZoo.GetSerializationSettings(new KnownTypesBinder()));
		}
	
		public static JObject BuildCommandGetServerVersion(string strLanguage, int nClientServerVersion, string nClientVersion)
		{
			JObject jCommand = new JObject();
			jCommand.Add("Command", "GetServerVersion");
			jCommand.Add("Language", strLanguage);
			#if UNITY_ANDROID && !UNITY_EDITOR
			string strDevice = "Android";
			#elif  UNITY_IPHONE
			string strDevice = "IOS";
			#else
			string strDevice = "Android";
			#endif
			jCommand.Add("ServerVersionRequest", Serialize(new ServerVersionRequest(strDevice,strLanguage,nClientServerVersion,nClientVersion)));
			return jCommand;
		}
		
		public static JObject BuildCommandRequestNewGuid(string strUserName,string strFacebookID,string strGooglePlusÏD, string strEMail, string strPassword
			,string strBirthDate, string strLanguage, BiomaType eBiomaType)
		{
			return new JObject {
				{ "Command", "RequestNewGuid" },
				{ "UserName", strUserName },
				{ "FacebookID", strFacebookID },
				{ "GooglePlusID", strGooglePlusÏD },
				{ "EMail", strEMail },
				{ "Password", strPassword },
				{ "BirthDate", strBirthDate },
				{ "Language", strLanguage },
				{ "BiomaType", (int) eBiomaType },
			};
		}

		public static JObject BuildCommandRequestLogin()
		{
			return new JObject {
				{ "Command", "RequestLogin" },
				#if UNITY_IOS && !UNITY_EDITOR
				{ "OS", "IOS" },
				#elif UNITY_ANDROID && !UNITY_EDITOR
				{ "OS", "Android" },
				#else
				{ "OS", "Android" },
				#endif
			};
		}


		public static JObject BuildCommandGetServerTime()
		{
			return new JObject {
				{ "Command", "GetServerTime" },
			};
		}
		
		public static JObject BuildCommandCheckServerProductionPermission(string strClientVersion)
		{
			return new JObject {
				{ "Command", "CheckServerProductionPermission" },
				{ "ClientVersion", strClientVersion },
			};
		}
		
		public static JObject BuildCommandDeleteUserData()
		{
			return new JObject {
				{ "Command", "DeleteUserData" },
			};
		}
		
		public static JObject BuildCommandResetUserTables()
		{
			return new JObject {
				{ "Command", "ResetUserTables" },
			};
		}
		
		public static JObject BuildCommandResetPersistentID()
		{
			return new JObject {
				{ "Command", "ResetPersistentID" },
			};
		}
			
		public static JObject BuildCommandRequestDocument(string strDocumentType)
		{
			return new JObject 
			{
				{ "Command", "RequestDocument" },
				{ "DocumentType", strDocumentType },
			};
		}

		public static JObject BuildCommandSaveDocument (string strDocumentType, string data)
		{
			return new JObject
			{
				{ "Command", "SaveDocument" },
				{ "DocumentType", strDocumentType },
				{ "DocumentData", data },
			};
		}

		public static JObject BuildCommandGetFriendBoard(Guid userId)
		{
			return new JObject
			{
				{ "Command", "GetForeignerBoard" },
				{ "ForeignerId", userId.ToString() },
			};
		}

		public static JObject BuildCommandBuyMapItemShop(string archetypeId, int tileX, int tileY, string strFromCrossBreedId, string strCrossBreedCenterId, List<int> tilesInfo, bool isHybrid)
		{
			return new JObject {
				{ "Command", "BuyMapItemShop" },
				{ "ArchetypeID", archetypeId },
				{ "BoardTileX", tileX },
				{ "BoardTileY", tileY },
				{ "FromCrossBreed", strFromCrossBreedId},
				{ "CrossBreedCenterID", strCrossBreedCenterId},
				{ "TilesInfo", Serialize(tilesInfo) },
				{"IsHybrid", isHybrid}
			};
		}

		public static JObject BuildCommandBuyAnimalShop(string archetypeId, Guid habitatGuid, string strFromCrossBreedId, string strFromGeneticCenterId, string strCrossBreedCenterId, string strGeneticCenterId, bool isHybrid)
		{
			return new JObject {
				{ "Command", "BuyAnimalShop" },
				{ "ArchetypeID", archetypeId },
				{ "ArchetypeInstance", habitatGuid.ToString() },
				{ "FromCrossBreed", strFromCrossBreedId},
				{ "FromGeneticCenter", strFromGeneticCenterId},
				{ "CrossBreedCenterID", strCrossBreedCenterId},
				{ "GeneticCenterID", strGeneticCenterId},
				{"IsHybrid", isHybrid}
			};
		}

		public static JObject BuildCommandInvestigateAnimal(string instanceID, bool[] statsLocked)
		{
			return new JObject {
				{ "Command", "InvestigateAnimal" },
				{ "InstanceId", instanceID },
				{ "AnimalStatsLocked", Serialize(statsLocked) }
			};
		}

		public static JObject BuildCommandSetAnimalInstanceNick(string instanceID, string newNick)
		{
			return new JObject {
				{ "Command", "SetAnimalInstanceNick" },
				{ "InstanceId", instanceID },
				{ "UserName", newNick }
			};
		}
		
		public static JObject BuildCommandUpdateMapItemsPosition(UpdateEditionModeTaskSendInfo sendInfo)
		{
			return new JObject 
			{
				{ "Command", "UpdateMapItemsPosition" },
				{ "UpdateMapSendInfo", Serialize(sendInfo) }
			};
		}

		public static JObject BuildCommandReclaimMapItem(Guid foreignerGuid, ArchetypeInstance archetypeInstance, Guid slotId)
		{
			return new JObject {
				{ "Command", "ReclaimMapItem" },
				{ "ForeignerId", foreignerGuid.ToString() },
				{ "ArchetypeInstanceID", archetypeInstance.Id.ToString() },
				{ "SlotId", slotId.ToString() }
			};
		}

		public static JObject BuildCommandFeedAnimal(HabitatInstance habitatInstance, AnimalInstance animalInstance, float fFoodAmount, int timesFed)
		{
			return new JObject {
				{ "Command", "FeedAnimal" },
				{ "ArchetypeInstanceID", animalInstance.Id.ToString() },
				{ "HabitatInstance", habitatInstance.Id.ToString() },
				{ "ArchetypeID", animalInstance.ArchetypeID.ToString() },
				{ "Food", fFoodAmount},
				{ "TimesFed", timesFed}
			};
		}

		public static JObject BuildCommandMaxLevelAnimal(HabitatInstance habitatInstance, AnimalInstance animalInstance)
		{
			return new JObject {
				{ "Command", "MaxLevelAnimal" },
				{ "ArchetypeInstanceID", animalInstance.Id.ToString() },
				{ "HabitatInstance", habitatInstance.Id.ToString() },
				{ "ArchetypeID", animalInstance.ArchetypeID.ToString() },
			};
		}

		public static JObject BuildCommandBuyCrop(string cropArchetypeID, Guid hothouseGuid)
		{
			return new JObject {
				{ "Command", "BuyCrop" },
				{ "ArchetypeInstanceID", hothouseGuid.ToString() },
				{ "ArchetypeID", cropArchetypeID}
			};
		}

		public static JObject BuildCommandCrossBreedAnimal(Guid habitatGuid, Guid animal1Id, Guid animal2Id, bool bIsCrossBreed, Guid breedingCenterGuid, int iSlotNumber)
		{
			return new JObject {
				{ "Command", "CrossBreedAnimal" },
				{ "HabitatInstance", habitatGuid.ToString() },
				{ "Animal1Id", animal1Id.ToString() },
				{ "Animal2Id", animal2Id.ToString() },
				{ "ArchetypeInstanceID", breedingCenterGuid.ToString() },
				{ "IsCrossBreed", bIsCrossBreed },
				{ "SlotNumber", iSlotNumber },
			};
		}

		public static JObject BuildCommandMissionCompleted (Guid missionInstanceID, string archetypeId, int iScore, bool isEventDeclined)
		{
			return new JObject {
				{ "Command", "MissionCompleted" },
				{ "MissionInstanceID", missionInstanceID.ToString() },
				{ "ArchetypeID", archetypeId.ToString() },
				{ "EventScore", iScore.ToString()},
				{"EventDeclined", isEventDeclined.ToString()}
			};
		}

		public static JObject BuildCommandCheatCoded(string cheatCode)
		{
			return new JObject {
				{ "Command", "CheatCode" },
				{ "CheatCodeID",  cheatCode }
			};
		}

		public static JObject BuildCommandClaimLeaderboardRewardTask()
		{
			return new JObject {
				{ "Command", "ClaimLeaderboardRewards" }
			};
		}

		public static JObject BuildCommandSkipTime(ArchetypeInstance _archetypeInstance, string buildingArchetypeID, NetworkConstantsZoo.eSkipTimeParam skipTimeParam, int iSkipTimeCost)
		{
			return new JObject {
				{ "Command", "SkipTime" },
				{ "ArchetypeInstance", _archetypeInstance.Id.ToString() },
				{ "ArchetypeID", buildingArchetypeID },
				{"SkipTimeCostParam", skipTimeParam.ToString()},
				{"SkipTimeCostSpent", iSkipTimeCost.ToString() }
			};
		}

		public static JObject BuildCommandUnlockSlot(string archetypeInstanceId, NetworkConstantsZoo.eUnlockSlotParam unlockSlotParam, int iSlotNumber)
		{
			return new JObject {
				{ "Command", "UnlockSlot" },
				{ "ArchetypeInstance", archetypeInstanceId },
				{"UnlockSlotParam", unlockSlotParam.ToString()},
				{"UnlockSlotNumber", iSlotNumber.ToString() }
			};
		}
			
		public static JObject BuildCommandDonateAnimal(Guid geneticReserveID, Guid habitatInstanceGuid, Guid animalInstanceGuid, int slot, int coins)
		{
			return new JObject {
				{ "Command", "DonateAnimal" },
				{ "GeneticCenterID", geneticReserveID.ToString() },
				{ "HabitatInstance", habitatInstanceGuid.ToString()},
				{ "ArchetypeInstance", animalInstanceGuid.ToString() },
				{ "DonateSlotIndex", slot },
				{ "DonatePrice", coins },
			};
		}
			
		public static JObject BuildCommandCancelAnimalDonation(Guid geneticReserveID, Guid animalInstanceGuid, int slot)
		{
			return new JObject {
				{ "Command", "CancelAnimalDonation" },
				{ "GeneticCenterID", geneticReserveID.ToString() },
				{ "ArchetypeInstance", animalInstanceGuid.ToString() },
				{ "DonateSlotIndex", slot },
			};
		}		
	
		public static JObject BuildCommandRequestGeneticReserveAnimals(Guid geneticReserveID)
		{
			return new JObject {
				{ "Command", "RequestGeneticReserveAnimals" },
				{ "GeneticCenterID", geneticReserveID.ToString() }
			};
		}

		public static JObject BuildCommandCheckGeneticReserveAnimalsAvailable(List<AnimalInstance> listAnimals)
		{
			JObject jCommand = new JObject();
			jCommand.Add("Command", "CheckGeneticReserveAnimalsAvailable");
			List<string> listAnimalGuids = new List<string>();
			foreach (AnimalInstance animal in listAnimals)
			{
				listAnimalGuids.Add(animal.Id.ToString());
			}
			jCommand.Add("AnimalsToCheckGR", Serialize(listAnimalGuids));
			return jCommand;
		}

		public static JObject BuildCommandCheckGeneticReservePendingClaims()
		{
			return new JObject {
				{ "Command", "CheckGeneticReservePendingClaims" }
			};
		}

		public static JObject BuildCommandGeneticReserveClaim(Guid animalGuid, string archetypeId)
		{
			return new JObject {
				{ "Command", "GeneticReserveClaim" },
				{ "ArchetypeInstanceID", animalGuid.ToString() },
				{ "ArchetypeID", archetypeId }
			};
		}

		public static JObject BuildCommandBuyServiceItem(string archetypeId, string buildingArchetypeID, List<Guid> affectedBuildings, List<Guid> affectedHabitats)
		{
			return new JObject {
				{ "Command", "BuyServiceItem" },
				{ "ArchetypeID", archetypeId },
				{ "BuildingArchetypeID", buildingArchetypeID },
				{ "AffectedBuildings", Serialize(affectedBuildings) },
				{ "AffectedHabitats", Serialize(affectedHabitats) },
			};
		}

		public static JObject BuildCommandDeployBuilding(ArchetypeInstance _archetypeInstance)
		{
			return new JObject
			{
				{ "Command", "DeployBuilding" },
				{ "ArchetypeInstance", _archetypeInstance.Id.ToString() }
			};
		}
		
		public static JObject BuildCommandActivateMissions(List<string> archetypeIds)
		{
			JObject jCommand = new JObject();
			jCommand.Add("Command", "ActivateMissions");
			string arrays = Serialize(archetypeIds);
			jCommand.Add("MissionArchetypeIdList", arrays);
			return jCommand;
		}

		public static JObject BuildCommandBuyMailBox(eMailBoxType _type, int cost, bool viaDailyReward)
		{
			return new JObject
			{
				{ "Command", "BuyMailBox" },
				{ "MailBoxType",  _type.ToString()},
				{ "Cost",  cost},
				{"ViaDailyReward",viaDailyReward}
			};
		}

		public static JObject BuildCommandBuyResources(Currency _currency, int _iLevelsToAdd)
		{
			JObject jCommand = new JObject();
			jCommand.Add("Command", "BuyResources");
			string currency = Serialize(_currency);
			jCommand.Add("Currency", currency);
			jCommand.Add("Level", _iLevelsToAdd);
			return jCommand;
		}

		public static JObject BuildCommandBuyIAP(BuyIAPRequest request)
		{
			JObject jCommand = new JObject();
			jCommand.Add ("Command", "BuyIAP");
			string jsonRequest = Serialize(request);
			jCommand.Add ("BuyIAPRequest", jsonRequest);
			return jCommand;
		}

		public static JObject BuildCommandBuyInvestigation(string idInvestigation, Guid idInvestigationCenter)
		{
			return new JObject {
				{ "Command", "BuyInvestigation" },
				{ "ArchetypeInstanceID", idInvestigationCenter.ToString() },
				{ "ArchetypeID", idInvestigation},
			};
		}
			
		public static JObject BuildCommandGetSocialGeneral()
		{
			return new JObject
			{
				{ "Command", "GetSocialGeneral" },
			};
		}
		
		public static JObject BuildCommandGetSocialFriends(List<string> facebookFriendIds, List<string> googlePlayFriendIds, List<string> gamecenterFriendIds)
		{
			return new JObject
			{
				{ "Command", "GetSocialFriends" },
				{ "FriendsInformationRequest", Serialize(new FriendsInformationRequest(facebookFriendIds,googlePlayFriendIds, gamecenterFriendIds)) }
			};
		}

		public static JObject BuildCommandEndVisit()
		{
			return new JObject
			{
				{ "Command", "EndVisit" },
			};
		}
		
		public static JObject BuildCommandGetLeaderboardGeneral(LeaderboardType typeLeaderboard)
		{
			return new JObject
			{
				{ "Command", "GetLeaderboardGeneral" },
				{ "Board", (int)typeLeaderboard }
			};
		}
		
		public static JObject BuildCommandGetLeaderboardFriends(List<string> facebookFriendIds, List<string> googlePlayFriendIds, List<string> gamecenterFriendIds)
		{
			return new JObject
			{
				{ "Command", "GetLeaderboardFriends" },
				{ "FriendsInformationRequest", Serialize(new FriendsInformationRequest(facebookFriendIds, googlePlayFriendIds, gamecenterFriendIds)) }
			};
		}
		
		public static JObject BuildCommandAnimalsFusion(Guid habitatGuid, Guid animal1Guid, Guid animal2Guid)
		{
			return new JObject
			{
				{ "Command", "AnimalsFusion" },
				{ "HabitatInstance", habitatGuid.ToString() },
				{ "Animal1Id", animal1Guid.ToString() },
				{ "Animal2Id", animal2Guid.ToString() }
			};
		}

		public static JObject BuildCommandUpdateServerStats(ZooStats stats, List<ZooStats.eStat> absoluteStats)
		{
			return new JObject
			{
				{ "Command", "UpdateServerStats" },
				{ "ZooStats", Serialize(stats) },
				{ "AbsoluteStats", Serialize(absoluteStats) }
			};
		}

		public static JObject BuildCommandSetSocialInfo (SocialSetInfoRequest request)
		{
			return new JObject
			{
				{ "Command", "SetSocialInfo" },
				{ "SetSocialInfoRequest", Serialize(request) }
			};
		}

		public static JObject BuildCommandAutoCollect (AutoCollectRequest request)
		{
			return new JObject
			{
				{ "Command", "AutoCollect" },
				{ "AutoCollectRequest", Serialize(request) }
			};
		}

		public static JObject BuildCommandSaveZoo(string strName)
		{
			return new JObject
			{
				{ "Command", "SaveZoo" },
				{ "ZooName", strName }
			};
		}

		public static JObject BuildCommandLoadZoo(string strUserGuid)
		{
			return new JObject
			{
				{ "Command", "LoadZoo" },
				{ "ZooUserGuid", strUserGuid }
			};
		}

		public static JObject BuildCommandUpdateAnimalStatsToDynamo(Dictionary<string, List<int>>[] dictionaries)
		{
			return new JObject
			{
				{ "Command", "UploadAnimalStatsToDynamo" },
				{ "AnimalStats", Serialize(dictionaries) }
			};
		}
			
		public static JObject BuildCommandDeleteZoo(string strUserGuid)
		{
			return new JObject
			{
				{ "Command", "DeleteZoo" },
				{ "ZooUserGuid", strUserGuid }
			};
		}
		
		public static JObject BuildCommandGetSavedZoos()
		{
			return new JObject
			{
				{ "Command", "GetSavedZoos" }
			};
		}
		
		public static JObject BuildCommandChangeBiome(BiomaType eBiomaType)
		{
			return new JObject
			{
				{ "Command", "ChangeBiome" },
				{ "BiomaType",  (int)eBiomaType }
			};
		}
		
		public static JObject BuildCommandDeleteInstances(List<string> guids)
		{
			return new JObject 
			{
				{ "Command", "DeleteInstances" },
				{ "InstancesToDelete", Serialize(guids) }
			};
		}

		public static JObject BuildCommandHabitatWatchVideoTask(string habitatId)
		{
			return new JObject {
				{ "Command", "HabitatWatchVideo" },
				{ "HabitatVideo", habitatId }
			};
		}

		public static JObject BuildCommandGetAllAnimalAdn()
		{
			return new JObject
			{
				{ "Command", "GetAllAnimalAdn" }
			};
		}

		public static JObject BuildCommandSetAnimalAdn(string archetypeID, float adnPoints)
		{
			return new JObject
			{
				{ "ArchetypeID", archetypeID },
				{ "AdnPoints", adnPoints },
				{ "Command", "SetAnimalAdn" }
			};
		}

		public static JObject BuildCommandRemoveUsersByDate(DateTime limitDate, int level)
		{
			return new JObject
			{
				{ "LimitDate", limitDate },
				{ "Level", level },
				{ "Command", "RemoveUsersByDate" }
			};
		}


		public static JObject BuildCommandRemoveUsersByList(List<string> users)
		{
			JObject jCommand = new JObject();
			string mapTypeSerialized = Serialize(users);
			jCommand.Add("UsersToRemove", mapTypeSerialized);
			jCommand.Add("Command", "RemoveUsersByList");
			return jCommand;
		}

		public static JObject BuildCommandUpdateRescueTeam(string rtInstanceID)
		{
			return new JObject
			{
				{ "ArchetypeInstance", rtInstanceID},
				{ "Command", "UpdateRescueTeam" }
			};
		}

		public static JObject BuildCommandStartRescueMission(string missionArchetypeId, string rescueTeamInstanceId)
		{
			return new JObject
			{
				{ "ArchetypeInstance", missionArchetypeId},
				{ "RescueCenterId", rescueTeamInstanceId},
				{ "Command", "StartRescueMission" }
			};
		}

		public static JObject BuildCommandCompleteRescueMission(string rescueTeamInstanceId, int cost)
		{
			return new JObject
			{
				{ "RescueCenterId", rescueTeamInstanceId},
				{ "SkipTimeCostSpent", cost},
				{ "Command", "CompleteRescueMission" }
			};
		}
	
		public static JObject BuildCommandBuyFuel(string rescueTeamInstanceId)
		{
			return new JObject
			{
				{ "RescueCenterId", rescueTeamInstanceId},
				{ "Command", "BuyFuel" }
			};
		}

		public static JObject BuildCommandGetOffer()
		{
			return new JObject
			{
				{ "Command", "Command_GetOffer" }
			};
		}
		
		public static JObject BuildCommandFreeAnimal(UpdateEditionModeTaskSendInfo sendInfo)
		{
			return new JObject 
			{
				{ "Command", "FreeAnimal" },
				{ "UpdateMapSendInfo", Serialize(sendInfo) }
			};
		}

		public static JObject BuildCommandDeleteDecorationInventory(string archetypeID, int amount)
		{
			return new JObject
			{
				{ "Command", "DeleteDecorationFromInventory" },
				{ "ArchetypeID", archetypeID },
				{ "InstancesToDelete", amount },
			};
		}

		public static JObject BuildCOmmandBuyDna(string archetypeID, int amount)
		{
			return new JObject
				{
				{ "Command", "BuyDNA" },
				{ "ArchetypeID", archetypeID },
				{ "AdnPoints", amount },
			};
		}

		public static JObject BuildCommandUpdateHeadquarters(string instanceID)
		{
			return new JObject 
			{
				{ "Command", "UpdateHeadquarters" },
				{ "ArchetypeInstanceID", instanceID },
			};
		}

		public static JObject BuildCommandUpdateHeadquartersOffers(string instanceID, List<HeadquartersOffer> offers)
		{
			return new JObject 
			{
				{ "Command", "UpdateHeadquartersOffers" },
				{ "Offers", Serialize(offers) },
				{ "ArchetypeInstanceID", instanceID },
			};
		}

		public static JObject BuildCommandBuyHeadquartersOffer(string instanceID, string rescueCenterId, int offer)
		{
			return new JObject 
			{
				{ "Command", "BuyHeadquartersOffer" },
				{ "Offer", offer },
				{ "ArchetypeInstanceID", instanceID },
				{ "RescueCenterId", rescueCenterId },
			};
		}

		public static JObject BuildCommandResetHeadquarters(string instanceID, int cost)
		{
			return new JObject 
			{
				{ "Command", "ResetHeadquarters" },
				{ "ArchetypeInstanceID", instanceID },
				{ "Cost", cost },
			};
		}

	}
}
