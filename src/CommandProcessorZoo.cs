/*
 * Receives one decoded JSON request, picks a handler by its "Command" string, and turns the
 * handler's out values into a flat JSON response string. ProcessCommand runs in a fixed order:
 * OnMessageStarted may put the server in maintenance, one branch of the if/else chain reads its
 * fields and calls the matching abstract handler, then "Status" is appended and OnMessageProcessed
 * sees the finished JObject. Derived classes implement the handlers and the two hooks, and each
 * handler returns an int result code. Nested objects cross the wire as JSON text, written with the
 * settings from GetSerializationSettings and a fresh KnownTypesBinder on every call.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.Serialization;
using Game.Docs.Shared;
using Game.Docs.Shared.Archetypes;
using Framework.Network;
using Framework.IO.DocumentService;
using Framework.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Converters;

/// <summary>
/// Base for a server-side command processor: this class parses request fields and shapes responses,
/// while every game action and both per-message hooks are abstract and supplied by a derived class.
/// The boolean that ProcessCommand returns and its exception flag come only from the int each
/// handler returns.
/// </summary>
public abstract class CommandProcessorZoo : CommandProcessor
{
	// ------------------------------------------------
	// Serialization family settings
	// ------------------------------------------------
	public static JsonSerializerSettings GetSerializationSettings(SerializationBinder binder)
	{
		// TypeNameHandling.Objects writes a "$type" entry for each serialized object and reads it
		// back when deserializing, so polymorphic members round-trip. The binder passed in
		// resolves those type names in both directions, and the client must use a matching binder
		// to read the responses.
		var settings = new JsonSerializerSettings {TypeNameHandling = TypeNameHandling.Objects, Binder = binder};
		var converters = new List<JsonConverter>();
		// Dates are written with AdjustToUniversal, so local times are converted to UTC first. The
		// round-trip pattern then gives seven fractional-second digits and a K suffix, which is
		// "Z" for UTC values, and InvariantCulture keeps the output the same on every server
		// locale.
		var dateTimeConverter = new IsoDateTimeConverter
		{
			DateTimeStyles = DateTimeStyles.AdjustToUniversal,
			Culture = System.Globalization.CultureInfo.InvariantCulture,
			DateTimeFormat = "yyyy'-'MM'-'dd'T'HH':'mm':'ss.fffffffK" // same as 'o'
		};
		converters.Add(dateTimeConverter);
		// Assigning a new list means this ISO converter is the only custom converter in the
		// settings, and each call builds a separate settings object that no other caller shares.
		settings.Converters = converters;
		return settings;
	}

	// ------------------------------------------------
	// Process and dispatch commands
	// ------------------------------------------------
	protected override bool ProcessCommand(JObject jsonRequest, out string strResponseOut, out bool bExceptionOut)
	{
		// Starts at 0, the value ProcessCommand treats as success. A branch that never calls a
		// handler (LevelsCount with an unparsable date) therefore reports 0. The maintenance
		// branch and the unknown-command branch set their own codes.
		int iCommandResult = 0;

		// Result
		JObject jsonResponse = new JObject();

		// The Command key must be present. Indexing a missing key gives null, and calling
		// Value<string> on it fails before any handler or hook runs.
		string strCommand = jsonRequest["Command"].Value<string>();
		// A (string) cast of a missing token yields null. The user guid is passed to handlers as
		// this raw string, and only ResetPersistentID parses it here.
		string strUserGuid = (string)(jsonRequest["Guid"]);
		string strDeviceID = (string) (jsonRequest["DeviceID"]);
		// An int cast has no null result, so every request must carry PersistentID even though
		// only OnMessageProcessed uses it.
		int nMessagePersistentID = (int) (jsonRequest["PersistentID"]);
		
		bool serverMaintenance = false;

		// Runs once per message before dispatch, whatever the command, and its out flag alone
		// decides whether the maintenance gate below applies.
		OnMessageStarted(out serverMaintenance);

		
		// During maintenance, only the four listed device IDs still reach the command branches.
		// Every other device gets the ServerDown result without any handler running. The
		// comparison is exact and case-sensitive.
		if (serverMaintenance &&  
			(strDeviceID != "A3AAB388-77FF-54D4-8201-09726F8EF29B" && 
			 strDeviceID != "eb1f23f15c0f648dac3af538616cf5fbf49fd460" &&
			 strDeviceID != "a66f8eb4941d534259eeea21e447f354ed14d446" &&
			 strDeviceID != "6f04c382828d260f136fa820cd929de5a1d7060b"))
		{
			// The enum value is written as its integer text. Whether ProcessCommand then returns
			// true depends on that number being 0, and bExceptionOut depends on it being -1.
			iCommandResult = (int)Framework.Network.Terminals.ECommandResult.ServerDown;
			jsonResponse.Add("Result", iCommandResult.ToString());
			jsonResponse.Add("ErrorMessage", "Server maintenance");
		}
		else if (strCommand == "GetServerVersion")
		{
			var requestJSON = (string)(jsonRequest["ServerVersionRequest"]);

			// ServerVersionRequest arrives as a JSON string inside the request, not as an embedded
			// object, so it is cast to string first and then deserialized with the shared
			// settings.
			var request = JsonConvert.DeserializeObject<ServerVersionRequest>(requestJSON, GetSerializationSettings(GetSerializationBinder()));

			ServerVersionResponse response;

			iCommandResult = DoCommandGetServerVersion(strUserGuid, request, out response);

			// Response objects are serialized to text and added as string values, so the client
			// parses the outer response and then each such field a second time. Most of the
			// branches below follow the same pattern.
			var responseJSON = JsonConvert.SerializeObject(response, Formatting.None, CommandProcessorZoo.GetSerializationSettings(GetSerializationBinder()));

			jsonResponse.Add("ServerVersionResponse", responseJSON);
			jsonResponse.Add("Result", iCommandResult.ToString());
		}
		else if (strCommand == "ResetUserTables")
		{
			// Takes no user guid or other field; only the command name selects it.
			iCommandResult = DoCommandResetUserTables();

			jsonResponse.Add("Result", iCommandResult.ToString());
		}
		else if (strCommand == "InvestigateAnimal")
		{
			var	instanceId = (string)(jsonRequest["InstanceId"]);
			
			// AnimalStatsLocked must be a string holding a JSON array of booleans, for example
			// "[true,false]", which becomes a two-element bool array for the handler.
			var animalStatsLocked = JsonConvert.DeserializeObject<bool[]>((string)(jsonRequest["AnimalStatsLocked"]), GetSerializationSettings(GetSerializationBinder()));

			AnimalInstance animalInstance;
			
			ServerUserState serverUserState;

			iCommandResult = DoCommandInvestigateAnimal(strUserGuid, instanceId, animalStatsLocked, out animalInstance, out serverUserState);
			
			jsonResponse.Add("Result", iCommandResult.ToString());
			
			// Both out values are serialized whatever Result holds. A null from the handler
			// serializes as the text "null", not as an absent key.
			string strAnimalInstance =  JsonConvert.SerializeObject(animalInstance, Formatting.None, CommandProcessorZoo.GetSerializationSettings(GetSerializationBinder()));
			jsonResponse.Add("AnimalInstance", strAnimalInstance);
			string strServerUserState = JsonConvert.SerializeObject(serverUserState, Formatting.None, CommandProcessorZoo.GetSerializationSettings(GetSerializationBinder()));
			jsonResponse.Add("ServerUserState", strServerUserState);		
		}
		else if (strCommand == "SetAnimalInstanceNick")
		{
			var	instanceId = (string)(jsonRequest["InstanceId"]);
			var userName = (string)(jsonRequest["UserName"]);
			// The nickname is read from the UserName key and passed as the nick argument, together
			// with the user and the animal instance id.
			iCommandResult = DoCommandSetAnimalInstanceNick(strUserGuid, instanceId, userName);
			jsonResponse.Add("Result", iCommandResult.ToString());
		}
		else if (strCommand == "ResetPersistentID")
		{
			// The Guid constructor parses the user guid string, so a null or malformed value
			// throws here instead of producing a result code. The all-zero guid skips the handler.
			if (new System.Guid(strUserGuid) != System.Guid.Empty)
			{
				iCommandResult = DoCommandResetPersistentID(strUserGuid);
			}
			else
			{
				iCommandResult = 0; // Ignore the reset persistentID for 00000000-0000-0000-0000-000000000000 (weird) user.
			}

			jsonResponse.Add("Result", iCommandResult.ToString());
		}
		else if (strCommand ==  "GetServerTime")
		{
			string strServerTime;
			iCommandResult = DoCommandGetServerTime(strUserGuid, out strServerTime);
			jsonResponse.Add("Result", iCommandResult.ToString());
			// The handler's time string goes out verbatim, so its format is whatever the derived
			// class chooses, not the ISO setting above.
			jsonResponse.Add("ServerTime", strServerTime);
		}
		else if (strCommand ==  "CheckServerProductionPermission")
		{
			bool havePermission;
			var strClientVersion = (string)(jsonRequest["ClientVersion"]);
			// The client's ClientVersion string is the only input, and the user guid is not used
			// by this command.
			iCommandResult = DoCommandCheckServerProductionPermission(strClientVersion, out havePermission);
			jsonResponse.Add("Result", iCommandResult.ToString());
			// The response reuses the key "ClientVersion" but stores the permission boolean under
			// it, as a JSON true/false rather than a string.
			jsonResponse.Add("ClientVersion", havePermission);
		}
		else if (strCommand == "DeleteUserData")
		{
			iCommandResult = DoCommandDeleteUserData(strUserGuid);

			jsonResponse.Add("Result", iCommandResult.ToString());
		}
		else if (strCommand == "RequestNewGuid")
		{
			string strNewUserGuid = string.Empty;
			var strUserName = (string)(jsonRequest["UserName"]);
			var strFacebookID = (string)(jsonRequest["FacebookID"]);
			var strGooglePlusID = (string)(jsonRequest["GooglePlusID"]);
			var strEmail = (string)(jsonRequest["EMail"]);
			var strPassword = (string)(jsonRequest["Password"]);
			var strBirthdate = (string)(jsonRequest["BirthDate"]);
			var strLanguage = (string) (jsonRequest["Language"]);
			int biomaType = (int) (jsonRequest["BiomaType"]);
			// Account creation keys off DeviceID, not the request Guid. BiomaType is read as a
			// required int, while the other profile fields are optional strings that may be null.
			iCommandResult = DoCommandRequestNewGuid(strDeviceID, strUserName, strFacebookID, strGooglePlusID,
														strEmail, strPassword, strBirthdate, strLanguage, biomaType, out strNewUserGuid);
			jsonResponse.Add("Result", iCommandResult.ToString());
			// The new guid comes back under the same "Guid" key the client sends on later
			// requests.
			jsonResponse.Add("Guid", strNewUserGuid.ToString());
		}
		else if (strCommand == "RequestLogin")
		{
			LoginResult loginResult;
			string strOS = "Not set";
			// OS is optional. When the key is absent, the handler receives the literal "Not set".
			if (jsonRequest["OS"] != null)
			{
				strOS = jsonRequest["OS"].Value<string>();
			}
			iCommandResult = DoCommandRequestLogin(strUserGuid, strOS, out loginResult);
			var strLoginResult = JsonConvert.SerializeObject(loginResult, Formatting.None, CommandProcessorZoo.GetSerializationSettings(GetSerializationBinder()));
			jsonResponse.Add("Result", iCommandResult.ToString());
			// Here the serialized text is parsed back with JObject.Parse, so LoginResult is
			// embedded as a real JSON object, unlike the double-encoded fields in most branches.
			jsonResponse.Add("LoginResult", JObject.Parse(strLoginResult));
		}
		else if (strCommand == "RequestDocument")
		{
			string strDocumentData;
			var strDocumentType = (string)(jsonRequest["DocumentType"]);
			iCommandResult = DoCommandRequestDocument(strUserGuid, strDocumentType, out strDocumentData);
			jsonResponse.Add("Result", iCommandResult.ToString());
			// A null document is sent as an empty string, so the key is always present and the
			// client cannot tell a missing document from an empty one.
			jsonResponse.Add("DocumentData", strDocumentData ?? string.Empty);			
		}
		else if (strCommand == "SaveDocument")
		{
			var strDocumentType = (string) jsonRequest["DocumentType"];
			// DocumentType and DocumentData are passed through as opaque strings and are not
			// deserialized here.
			var strDocumentData = (string) jsonRequest["DocumentData"];
			iCommandResult = DoCommandSaveDocument(strUserGuid, strDocumentType, strDocumentData);
			jsonResponse.Add("Result", iCommandResult.ToString());
		}
		else if (strCommand == "GetForeignerBoard")
		{
			// ToString() on the token requires the key to be present. It turns any JSON value into
			// text, so a numeric id such as 42 becomes "42".
			var ForeignerId  = jsonRequest["ForeignerId"].ToString();
			string strBoard;
			iCommandResult = DoCommandGetForeignerBoard(strUserGuid, ForeignerId, out strBoard);
			jsonResponse.Add("Result", iCommandResult.ToString());
			jsonResponse.Add("Board", strBoard);	
		}
		else if (strCommand == "EndVisit")
		{
			VisitInfo visitInfo;
			ZooStats statsChange;
			// VisitInfo and ZooStats are both filled by the handler and written as JSON strings
			// under their own keys.
			iCommandResult = DoCommandEndVisit(strUserGuid, out visitInfo ,out statsChange);

			jsonResponse.Add("Result", iCommandResult.ToString());
			jsonResponse.Add("VisitInfo", JsonConvert.SerializeObject(visitInfo, Formatting.None, CommandProcessorZoo.GetSerializationSettings(GetSerializationBinder())));
			jsonResponse.Add("ZooStats", JsonConvert.SerializeObject(statsChange, Formatting.None, CommandProcessorZoo.GetSerializationSettings(GetSerializationBinder())));
		}
		else if (strCommand == "BuyMapItemShop")
		{
			var	archetypeID = (string)(jsonRequest["ArchetypeID"]);
			var	tileX =  (int)(jsonRequest["BoardTileX"]);
			var tileY = (int)(jsonRequest["BoardTileY"]);
			string fromCrossBreed = (string)(jsonRequest["FromCrossBreed"]);
			string crossBreedCenterGuid = (string)(jsonRequest["CrossBreedCenterID"]);
			// TilesInfo is a JSON string of integers, for example "[3,4,5]", deserialized into a
			// List<int> in the same order.
			List<int> tilesInfo = JsonConvert.DeserializeObject<List<int>>((string)(jsonRequest["TilesInfo"]), GetSerializationSettings(GetSerializationBinder()));

			bool isHybrid = (bool)(jsonRequest["IsHybrid"]);

			ArchetypeInstance archetypeInstance, extraInstance;
			Currency cost;
			ServerUserState serverUserState;
			ZooStats statsChanged;

			// The tile coordinates are required ints, while FromCrossBreed and CrossBreedCenterID
			// may be null. The handler can fill a main instance and an optional extra one.
			iCommandResult = DoCommandBuyMapItemShop(strUserGuid, archetypeID, tileX, tileY, fromCrossBreed, crossBreedCenterGuid, tilesInfo, isHybrid, out archetypeInstance, out extraInstance, out cost, out serverUserState, out statsChanged);

			jsonResponse.Add("Result", iCommandResult.ToString());
			string strCost = JsonConvert.SerializeObject(cost, Formatting.None, CommandProcessorZoo.GetSerializationSettings(GetSerializationBinder()));
			jsonResponse.Add("Currency", strCost);
			string strArchetype = JsonConvert.SerializeObject(archetypeInstance, Formatting.None, CommandProcessorZoo.GetSerializationSettings(GetSerializationBinder()));
			jsonResponse.Add("ArchetypeInstance", strArchetype);
			string strExtra = JsonConvert.SerializeObject(extraInstance, Formatting.None, CommandProcessorZoo.GetSerializationSettings(GetSerializationBinder()));
			// A null extra instance is sent as an empty string instead of the text "null", so the
			// client can test for emptiness.
			jsonResponse.Add("ExtraInstance", extraInstance == null? string.Empty : strExtra);
			string strStatsChanged = JsonConvert.SerializeObject(statsChanged, Formatting.None, CommandProcessorZoo.GetSerializationSettings(GetSerializationBinder()));
			jsonResponse.Add("ZooStats", strStatsChanged);
			string strUserState = JsonConvert.SerializeObject(serverUserState, Formatting.None, CommandProcessorZoo.GetSerializationSettings(GetSerializationBinder()));
			jsonResponse.Add("ServerUserState", strUserState);
		}
		else if (strCommand == "BuyAnimalShop")
		{
			var	archetypeID = (string)(jsonRequest["ArchetypeID"]);
			// The habitat guid is read from the ArchetypeInstance key. The four cross-breed and
			// genetic-center strings may each be null when absent.
			var habitatInstanceGuid = (string)(jsonRequest["ArchetypeInstance"]);
			string fromCrossBreed = (string)(jsonRequest["FromCrossBreed"]);
			string fromGeneticCenter = (string)(jsonRequest["FromGeneticCenter"]);
			string crossBreedCenterGuid = (string)(jsonRequest["CrossBreedCenterID"]);
			string geneticCenterGuid = (string)(jsonRequest["GeneticCenterID"]);

			bool isHybrid = (bool)(jsonRequest["IsHybrid"]);

			AnimalInstance animalInstance;
			Currency cost;
			ServerUserState serverUserState;
			ZooStats statsChanged;
	
			// Arguments are passed in the order the abstract signature declares: first the two
			// "from" markers, then the two center ids, then the hybrid flag.
			iCommandResult = DoCommandBuyAnimalShop(strUserGuid, archetypeID, habitatInstanceGuid, fromCrossBreed, fromGeneticCenter, crossBreedCenterGuid, geneticCenterGuid, isHybrid, out animalInstance, out cost, out serverUserState, out statsChanged);

			jsonResponse.Add("Result", iCommandResult.ToString());
			string strAnimalInstance = JsonConvert.SerializeObject(animalInstance, Formatting.None, CommandProcessorZoo.GetSerializationSettings(GetSerializationBinder()));
			jsonResponse.Add("AnimalInstance", strAnimalInstance);
			string strCost = JsonConvert.SerializeObject(cost, Formatting.None, CommandProcessorZoo.GetSerializationSettings(GetSerializationBinder()));
			jsonResponse.Add("Currency",strCost);
			string strStatsChanged = JsonConvert.SerializeObject(statsChanged, Formatting.None, CommandProcessorZoo.GetSerializationSettings(GetSerializationBinder()));
			jsonResponse.Add("ZooStats",strStatsChanged);
			string strSeverUserState = JsonConvert.SerializeObject(serverUserState, Formatting.None, CommandProcessorZoo.GetSerializationSettings(GetSerializationBinder()));
			jsonResponse.Add("ServerUserState",strSeverUserState);
		}
		else if (strCommand == "UpdateMapItemsPosition")
		{
			// UpdateMapSendInfo is a JSON string deserialized into the edit-mode payload.
			// FreeAnimal reads the same key into the same type.
			var	updateEditionModeTaskSendInfo = JsonConvert.DeserializeObject<UpdateEditionModeTaskSendInfo>((string)(jsonRequest["UpdateMapSendInfo"]), GetSerializationSettings(GetSerializationBinder()));
			
			List<HabitatInstance> listHabitatsModifiedInServer;
			List<HabitatInstance> listHabitatsCreatedInServer;
			List<DecorationInstance> listDecorationsModifiedInServer;
			ServerUserState userState;
			ZooStats zooStats;

			// The handler returns three lists that separate habitats changed on the server,
			// habitats created there and decorations changed, plus the resulting user state and
			// stats.
			iCommandResult = DoCommandUpdateMapItemsPosition(strUserGuid, updateEditionModeTaskSendInfo, out listHabitatsModifiedInServer, out listHabitatsCreatedInServer, out listDecorationsModifiedInServer, out userState, out zooStats);
			
			string strlistHabitatsModified = JsonConvert.SerializeObject(listHabitatsModifiedInServer, Formatting.None, CommandProcessorZoo.GetSerializationSettings(GetSerializationBinder()));
			string strlistHabitatsCreated = JsonConvert.SerializeObject(listHabitatsCreatedInServer, Formatting.None, CommandProcessorZoo.GetSerializationSettings(GetSerializationBinder()));
			string strlistDecorationsModified = JsonConvert.SerializeObject(listDecorationsModifiedInServer, Formatting.None, CommandProcessorZoo.GetSerializationSettings(GetSerializationBinder()));
			string strServerUserState = JsonConvert.SerializeObject(userState, Formatting.None, CommandProcessorZoo.GetSerializationSettings(GetSerializationBinder()));
			string strZooStats = JsonConvert.SerializeObject(zooStats, Formatting.None, CommandProcessorZoo.GetSerializationSettings(GetSerializationBinder()));			

			jsonResponse.Add("ListHabitatsModified", strlistHabitatsModified);
			jsonResponse.Add("ListHabitatsCreated", strlistHabitatsCreated);
			jsonResponse.Add("ListDecorationsModified", strlistDecorationsModified);
			jsonResponse.Add("ServerUserState", strServerUserState);	
			jsonResponse.Add("ZooStats", strZooStats);
			jsonResponse.Add("Result", iCommandResult.ToString());
		}
		else if (strCommand == "ReclaimMapItem")
		{
			var	strArchetypeInstanceGuid = (string)(jsonRequest["ArchetypeInstanceID"]);

			Currency reward;
			List<System.Guid> claimedItems = new List<System.Guid>();
			ServerUserState userState;

			// ForeignerId and SlotId use ToString(), so both keys are required. SlotId is passed
			// where the handler expects a slot guid string.
			string ForeignerId = jsonRequest["ForeignerId"].ToString();
			string slotId = jsonRequest["SlotId"].ToString();

			ZooStats statsChanged;

			// claimedItems is overwritten by the out argument, so the list created above is never
			// what gets sent.
			iCommandResult = DoCommandReclaimMapItem(strUserGuid, ForeignerId, strArchetypeInstanceGuid, slotId, out reward, out claimedItems, out userState, out statsChanged);
			
			jsonResponse.Add("Result", iCommandResult.ToString());
			string strCost = JsonConvert.SerializeObject(reward, Formatting.None, CommandProcessorZoo.GetSerializationSettings(GetSerializationBinder()));
			jsonResponse.Add("Currency", strCost);
			string strClaimed = JsonConvert.SerializeObject(claimedItems, Formatting.None, CommandProcessorZoo.GetSerializationSettings(GetSerializationBinder()));
			jsonResponse.Add("ClaimedItems",strClaimed);
			string strUserState = JsonConvert.SerializeObject(userState, Formatting.None, CommandProcessorZoo.GetSerializationSettings(GetSerializationBinder()));
			jsonResponse.Add("ServerUserState", strUserState);
			string strStatsChanged= JsonConvert.SerializeObject(statsChanged, Formatting.None, CommandProcessorZoo.GetSerializationSettings(GetSerializationBinder()));
			jsonResponse.Add("ZooStats", strStatsChanged);
		}
		else if (strCommand == "FeedAnimal")
		{
			ServerUserState userState;
			float afterAnimalFood;
			int afterLevel;

			string strHabitatInstance = (string)jsonRequest["HabitatInstance"];
			string animalInstanceID = (string)jsonRequest["ArchetypeInstanceID"];
			string animalArchetypeID = (string)jsonRequest["ArchetypeID"];
			// Food is read as a float and TimesFed as an int, and both tokens must be present for
			// the casts to succeed.
			float fFoodAmount = (float)jsonRequest["Food"];
			int nTimesFed = (int)jsonRequest["TimesFed"];
			
			ZooStats statsChanged;

			iCommandResult	= DoCommandFeedAnimal(strUserGuid, strHabitatInstance, animalInstanceID, animalArchetypeID, fFoodAmount, nTimesFed, out afterAnimalFood, out afterLevel, out userState, out statsChanged);

			jsonResponse.Add("Result", iCommandResult.ToString());
			
			string strServerUserState = JsonConvert.SerializeObject(userState, Formatting.None, CommandProcessorZoo.GetSerializationSettings(GetSerializationBinder()));
			string strStatsChanged = JsonConvert.SerializeObject(statsChanged, Formatting.None, CommandProcessorZoo.GetSerializationSettings(GetSerializationBinder()));

			jsonResponse.Add("ServerUserState", strServerUserState);
			// AnimalFood and AnimalLevel are added as plain JSON numbers, not serialized strings,
			// so the client reads them directly.
			jsonResponse.Add("AnimalFood", afterAnimalFood);
			jsonResponse.Add("AnimalLevel", afterLevel);
			jsonResponse.Add("ZooStats", strStatsChanged);
		}
		else if (strCommand == "BuyCrop")
		{
			string cropInstanceID = (string)jsonRequest["ArchetypeInstanceID"];
			string cropArchetypeID = (string)jsonRequest["ArchetypeID"];
			float coin;
			DateTime dateToCollect;
			ZooStats statsChanged;

			CropInstance autoGeneratedCropInstance;

			// The handler reports the coin cost, the collection time and a crop instance it may
			// create, together with the stats change.
			iCommandResult	= DoCommandBuyCrop(strUserGuid, cropInstanceID, cropArchetypeID, out coin, out dateToCollect, out autoGeneratedCropInstance, out statsChanged);

			jsonResponse.Add("Result", iCommandResult.ToString());
			jsonResponse.Add("Coin", coin);
			// The DateTime goes in as a raw JValue, so it skips the converter in
			// GetSerializationSettings and uses the JObject's default date output.
			jsonResponse.Add("DateToCollect", dateToCollect);
			string strAutoGeneratedCropInstance = JsonConvert.SerializeObject(autoGeneratedCropInstance, Formatting.None, CommandProcessorZoo.GetSerializationSettings(GetSerializationBinder()));
			jsonResponse.Add("ArchetypeInstance", strAutoGeneratedCropInstance);
			string strStatsChanged = JsonConvert.SerializeObject(statsChanged, Formatting.None, CommandProcessorZoo.GetSerializationSettings(GetSerializationBinder()));
			jsonResponse.Add("ZooStats", strStatsChanged);
		}
		else if (strCommand == "BuyInvestigation")
		{
			string investigationInstanceID = (string)jsonRequest["ArchetypeInstanceID"];
			string investigationArchetypeID = (string)jsonRequest["ArchetypeID"];
			
			ServerUserState afterUserState;
			DateTime dateToCollect;
			ZooStats statsChanged;
			
			InvestigationInstance autoGeneratedInvestigationInstance;

			iCommandResult	= DoCommandBuyInvestigation(strUserGuid, investigationInstanceID, investigationArchetypeID, out dateToCollect, out autoGeneratedInvestigationInstance, out afterUserState, out statsChanged);

			jsonResponse.Add("Result", iCommandResult.ToString());
			string serverUserState = JsonConvert.SerializeObject(afterUserState, Formatting.None, CommandProcessorZoo.GetSerializationSettings(GetSerializationBinder()));
			jsonResponse.Add("ServerUserState", serverUserState);
			// Like BuyCrop, this date is a raw JValue, while the user state and instance beside it
			// are serialized text.
			jsonResponse.Add("DateToCollect", dateToCollect);
			string strAutoGeneratedHabitatInstance = JsonConvert.SerializeObject(autoGeneratedInvestigationInstance, Formatting.None, CommandProcessorZoo.GetSerializationSettings(GetSerializationBinder()));
			jsonResponse.Add("ArchetypeInstance", strAutoGeneratedHabitatInstance);
			string strStatsChanged = JsonConvert.SerializeObject(statsChanged, Formatting.None, CommandProcessorZoo.GetSerializationSettings(GetSerializationBinder()));
			jsonResponse.Add("ZooStats", strStatsChanged);
		}
		else if (strCommand ==  "CrossBreedAnimal")
		{
			string habitatInstanceID = (string)jsonRequest["HabitatInstance"];
			string animal1ID = (string)jsonRequest["Animal1Id"];
			string animal2ID = (string)jsonRequest["Animal2Id"];
			bool bIsCrossBreed = (bool)jsonRequest["IsCrossBreed"];
			string crossBreedArch = (string)jsonRequest["ArchetypeInstanceID"];
			// IsCrossBreed and SlotNumber are required. The id from ArchetypeInstanceID becomes
			// the breeding-center argument of the handler.
			int nSlotNumber = (int)jsonRequest["SlotNumber"];

			BreedInstance breedInstance = null;
			ServerUserState newServerUserState;

			iCommandResult = DoCommandCrossBreedAnimal(strUserGuid, habitatInstanceID, animal1ID, animal2ID, bIsCrossBreed, nSlotNumber, crossBreedArch, out breedInstance, out newServerUserState);
			
			jsonResponse.Add("Result", iCommandResult.ToString());
			string strNewServerUserState = JsonConvert.SerializeObject(newServerUserState, Formatting.None, CommandProcessorZoo.GetSerializationSettings(GetSerializationBinder()));
			jsonResponse.Add("ServerUserState", strNewServerUserState);
			string strBreedInstance = JsonConvert.SerializeObject(breedInstance, Formatting.None, CommandProcessorZoo.GetSerializationSettings(GetSerializationBinder()));
			// A null breed instance is sent as an empty string, the same convention as
			// ExtraInstance in BuyMapItemShop.
			jsonResponse.Add("BreedInstance", breedInstance == null? string.Empty : strBreedInstance);
		}
		else if (strCommand == "MissionCompleted")
		{
			string strMissionInstanceId = (string)jsonRequest["MissionInstanceID"];
			string strMissionArchetypeId = (string)jsonRequest["ArchetypeID"];
			int nScore = (int)jsonRequest["EventScore"];
			bool isDeclineEvent = (bool)jsonRequest["EventDeclined"];

			Guid missionInstanceGuid = Guid.Empty;
			// The parse result is not checked, and the handler receives whatever guid
			// GuidEx.TryParse leaves in missionInstanceGuid.
			GuidEx.TryParse(strMissionInstanceId, out missionInstanceGuid);
						
			Currency reward;
			ServerUserState userState;
			ZooStats statsChanged;

			iCommandResult = DoCommandMissionCompleted(strUserGuid, missionInstanceGuid, strMissionArchetypeId, nScore, isDeclineEvent, out reward, out userState, out statsChanged);
			
			// The mission id is echoed back as the raw request string, so the client can match the
			// reply to its request.
			jsonResponse.Add("MissionInstanceID", strMissionInstanceId);
			jsonResponse.Add("MissionReward", JsonConvert.SerializeObject(reward, Formatting.None, CommandProcessorZoo.GetSerializationSettings(GetSerializationBinder())));
			jsonResponse.Add("ServerUserState", JsonConvert.SerializeObject(userState, Formatting.None, CommandProcessorZoo.GetSerializationSettings(GetSerializationBinder())));
			jsonResponse.Add("Result", iCommandResult.ToString());
			string strStatsChanged = JsonConvert.SerializeObject(statsChanged, Formatting.None, CommandProcessorZoo.GetSerializationSettings(GetSerializationBinder()));
			jsonResponse.Add("ZooStats", strStatsChanged);
		}
		else if (strCommand == "CheatCode")
		{
			string strCheatCodeId = (string)jsonRequest["CheatCodeID"];
			Currency cheatReward;
			ServerUserState userState;
			ZooReward zooReward;
			iCommandResult = DoCommandCheatCode(strUserGuid, strCheatCodeId, out zooReward, out cheatReward, out userState);
			// The handler's ZooReward is sent under "MailBoxReward" and its currency under
			// "CheatReward".
			jsonResponse.Add("MailBoxReward", JsonConvert.SerializeObject(zooReward, Formatting.None, CommandProcessorZoo.GetSerializationSettings(GetSerializationBinder())));
			jsonResponse.Add("CheatReward", JsonConvert.SerializeObject(cheatReward, Formatting.None, CommandProcessorZoo.GetSerializationSettings(GetSerializationBinder())));
			jsonResponse.Add("ServerUserState", JsonConvert.SerializeObject(userState, Formatting.None, CommandProcessorZoo.GetSerializationSettings(GetSerializationBinder())));
			jsonResponse.Add("Result", iCommandResult.ToString());
		}
		else if (strCommand == "LevelsCount")
		{
			DateTime expirationDate;
			// TryParse uses the server's current culture. When parsing fails, the handler is
			// skipped, no LevelsCount key is written, and Result keeps its initial 0.
			if (DateTime.TryParse((string)jsonRequest["ExpirationDate"], out expirationDate))
			{
				Dictionary<int, int> levelsCount;
				iCommandResult = DoCommandGetLevelsCount(expirationDate, out levelsCount);
				// A Dictionary<int,int> is written as a JSON object whose keys are the integers in
				// text form, for example {"5":12}.
				jsonResponse.Add("LevelsCount", JsonConvert.SerializeObject(levelsCount, Formatting.None, CommandProcessorZoo.GetSerializationSettings(GetSerializationBinder())));
			}
			jsonResponse.Add("Result", iCommandResult.ToString());
		}
		else if (strCommand == "SkipTime")
		{
			string archetypeInstance = (string)jsonRequest["ArchetypeInstance"];
			string archetypeID = (string)jsonRequest["ArchetypeID"];
			string skipTimeCostParam = (string)jsonRequest["SkipTimeCostParam"];
			// SkipTimeCostSpent is a required int, while the other three fields are strings that
			// may be null.
			int skipTimeCostSpent = (int)jsonRequest["SkipTimeCostSpent"];
	
			ZooStats statsChanged;
			DateTime skipTimeDate, expirationDate;

			iCommandResult = DoCommandSkipTime(strUserGuid, archetypeInstance, archetypeID, skipTimeCostParam, skipTimeCostSpent, out skipTimeDate, out expirationDate, out statsChanged);

			string strSkipTimeDate = JsonConvert.SerializeObject(skipTimeDate, Formatting.None, CommandProcessorZoo.GetSerializationSettings(GetSerializationBinder()));
			string strExpirationDate = JsonConvert.SerializeObject(expirationDate, Formatting.None, CommandProcessorZoo.GetSerializationSettings(GetSerializationBinder()));
			string strStatsChanged = JsonConvert.SerializeObject(statsChanged, Formatting.None, CommandProcessorZoo.GetSerializationSettings(GetSerializationBinder()));

			// The instance, parameter and spent amount are echoed back, the spent amount as its
			// string form, for example 25 becomes "25".
			jsonResponse.Add("ArchetypeInstance", archetypeInstance);
			jsonResponse.Add("SkipTimeCostParam", skipTimeCostParam);
			jsonResponse.Add("SkipTimeCostSpent", skipTimeCostSpent.ToString());
			// Both dates go through the shared settings, so they are sent as quoted round-trip ISO
			// strings inside the JSON text.
			jsonResponse.Add("SkipTimeDate", strSkipTimeDate);
			jsonResponse.Add("ExpirationDate", strExpirationDate);
			jsonResponse.Add("ZooStats", strStatsChanged);
			jsonResponse.Add("Result", iCommandResult.ToString());
		}
		else if (strCommand ==  "UnlockSlot")
		{
			string archetypeInstance = (string)jsonRequest["ArchetypeInstance"];
			string unlockSlotParam = (string)jsonRequest["UnlockSlotParam"];
			// UnlockSlotNumber is a required int. The handler reports a cost and a stats change.
			int unlockSlotNumber = (int) jsonRequest["UnlockSlotNumber"];

			Currency cost;
			ZooStats statsChanged;

			iCommandResult = DoCommandUnlockSlot(strUserGuid, archetypeInstance, unlockSlotParam, unlockSlotNumber, out cost, out statsChanged);
			
			string strCost = JsonConvert.SerializeObject(cost, Formatting.None, CommandProcessorZoo.GetSerializationSettings(GetSerializationBinder()));		
			string strStatsChanged = JsonConvert.SerializeObject(statsChanged, Formatting.None, CommandProcessorZoo.GetSerializationSettings(GetSerializationBinder()));

			jsonResponse.Add("Currency", strCost);
			jsonResponse.Add("ZooStats", strStatsChanged);
			jsonResponse.Add("Result", iCommandResult.ToString());
		}
		else if (strCommand ==  "DonateAnimal")
		{
			string geneticReserveGuid = (string)jsonRequest["GeneticCenterID"];	
			string archetypeInstance = (string)jsonRequest["ArchetypeInstance"];
			string habitatGuid = (string)jsonRequest["HabitatInstance"];
			int price = (int) jsonRequest["DonatePrice"];
			// DonatePrice and DonateSlotIndex are both required ints.
			int nSlot = (int) jsonRequest["DonateSlotIndex"];
            
			Currency cost;
            ZooStats statsChanged;
			DateTime expirationDate;
			
			// The slot is passed before the price, the reverse of the order in which they are
			// read, to match the abstract signature.
			iCommandResult = DoCommandDonateAnimal(strUserGuid, geneticReserveGuid, habitatGuid, archetypeInstance, nSlot, price, out cost, out expirationDate, out statsChanged);

			string strCost = JsonConvert.SerializeObject(cost, Formatting.None, CommandProcessorZoo.GetSerializationSettings(GetSerializationBinder()));
			string strExpirationDate = JsonConvert.SerializeObject(expirationDate, Formatting.None, CommandProcessorZoo.GetSerializationSettings(GetSerializationBinder()));
			string strStatsChanged = JsonConvert.SerializeObject(statsChanged, Formatting.None, CommandProcessorZoo.GetSerializationSettings(GetSerializationBinder()));
			
			jsonResponse.Add("Currency", strCost);
			jsonResponse.Add("ExpirationDate", strExpirationDate);
			jsonResponse.Add("ZooStats", strStatsChanged);
			jsonResponse.Add("Result", iCommandResult.ToString());
		}
		else if (strCommand ==  "CancelAnimalDonation")
		{
			string geneticReserveGuid = (string)jsonRequest["GeneticCenterID"];
			string animalGuid = (string)jsonRequest["ArchetypeInstance"];
			int nSlot = (int) jsonRequest["DonateSlotIndex"];

			// Only the result code is returned, with no cost or state.
			iCommandResult = DoCommandCancelAnimalDonation(strUserGuid, geneticReserveGuid, animalGuid, nSlot);
			
			jsonResponse.Add("Result", iCommandResult.ToString());
		}
		else if (strCommand ==  "RequestGeneticReserveAnimals")
		{
			string geneticReserveGuid = (string)jsonRequest["GeneticCenterID"];	

			List<AnimalInstance> listAnimals;
			List<Currency> listPrices;
			Currency cost;
			DateTime expirationDate;
			int refreshCounter;
			ZooStats statsChanged;
			
			iCommandResult = DoCommandRequestGeneticReserveAnimals(strUserGuid, geneticReserveGuid, out listAnimals, out listPrices, out cost, out expirationDate, out refreshCounter, out statsChanged);

			string strCost = JsonConvert.SerializeObject(cost, Formatting.None, CommandProcessorZoo.GetSerializationSettings(GetSerializationBinder()));
			string strListAnimals = JsonConvert.SerializeObject(listAnimals, Formatting.None, CommandProcessorZoo.GetSerializationSettings(GetSerializationBinder()));
			string strListPrices = JsonConvert.SerializeObject(listPrices, Formatting.None, CommandProcessorZoo.GetSerializationSettings(GetSerializationBinder()));
			string strExpirationDate = JsonConvert.SerializeObject(expirationDate, Formatting.None, CommandProcessorZoo.GetSerializationSettings(GetSerializationBinder()));
			string strStatsChanged = JsonConvert.SerializeObject(statsChanged, Formatting.None, CommandProcessorZoo.GetSerializationSettings(GetSerializationBinder()));

			jsonResponse.Add("ListAnimals", strListAnimals);
			jsonResponse.Add("ListPrices", strListPrices);
			jsonResponse.Add("Currency", strCost);
			jsonResponse.Add("ExpirationDate", strExpirationDate);
			// RefreshCounter goes out as a plain number, next to the serialized lists and dates.
			jsonResponse.Add("RefreshCounter", refreshCounter);
			jsonResponse.Add("ZooStats", strStatsChanged);
			jsonResponse.Add("Result", iCommandResult.ToString());
		}
		else if (strCommand == "CheckGeneticReserveAnimalsAvailable")
		{
			// AnimalsToCheckGR is a JSON string of ids. The handler gets that list and returns the
			// subset it reports as available.
			List<string> listAnimalsToCheck = JsonConvert.DeserializeObject<List<string>>((string)(jsonRequest["AnimalsToCheckGR"]), GetSerializationSettings(GetSerializationBinder()));

			List<string> listAnimalsAvailable;
			iCommandResult = DoCommandCheckGeneticReserveAnimalsAvailable(strUserGuid, listAnimalsToCheck, out listAnimalsAvailable);
			
			string strListAnimalsAvailable = JsonConvert.SerializeObject(listAnimalsAvailable, Formatting.None, CommandProcessorZoo.GetSerializationSettings(GetSerializationBinder()));

			jsonResponse.Add("AnimalsAvailableGR", strListAnimalsAvailable);
			jsonResponse.Add("Result", iCommandResult.ToString());
		}
		else if (strCommand == "CheckGeneticReservePendingClaims")
		{
			GeneticReservePendingClaims pendingClaims;
			// The handler name is spelled as declared below, and its single out object is sent
			// under "PendingClaimsGR".
			iCommandResult = DoCommandCheckGeneticReeservePendingClaims(strUserGuid, out pendingClaims);
			
			string strAnimalsClaimed = JsonConvert.SerializeObject(pendingClaims, Formatting.None, CommandProcessorZoo.GetSerializationSettings(GetSerializationBinder()));

			jsonResponse.Add("PendingClaimsGR", strAnimalsClaimed);
			jsonResponse.Add("Result", iCommandResult.ToString());

		}
		else if (strCommand == "GeneticReserveClaim")
		{
			string archetypeInstance = (string)jsonRequest["ArchetypeInstanceID"];
			string archetypeID = (string)jsonRequest["ArchetypeID"];
			
			ServerUserState userState;
			ZooStats statsChanged;
			
			// The instance id and archetype id are both read as strings, and the resulting user
			// state and stats are returned.
			iCommandResult = DoCommandGeneticReserveClaim(strUserGuid, archetypeInstance, archetypeID, out userState, out statsChanged);
			
			string strUserState = JsonConvert.SerializeObject(userState, Formatting.None, CommandProcessorZoo.GetSerializationSettings(GetSerializationBinder()));
			jsonResponse.Add("ServerUserState", strUserState);
			jsonResponse.Add("Result", iCommandResult.ToString());
			string strStatsChanged = JsonConvert.SerializeObject(statsChanged, Formatting.None, CommandProcessorZoo.GetSerializationSettings(GetSerializationBinder()));
			jsonResponse.Add("ZooStats", strStatsChanged);
		}
		else if (strCommand ==  "BuyServiceItem")
		{
			string itemID = (string)jsonRequest["ArchetypeID"];		
			string buildingArchetypeId = (string)jsonRequest["BuildingArchetypeID"];
			// ToString() lets AffectedBuildings be either an embedded JSON array or a string that
			// holds one. Each element must parse as a Guid or deserialization throws.
			List<Guid> affectedBuildings = JsonConvert.DeserializeObject<List<Guid>>(jsonRequest["AffectedBuildings"].ToString(), GetSerializationSettings(GetSerializationBinder()));
			List<Guid> affectedHabitats = JsonConvert.DeserializeObject<List<Guid>>(jsonRequest["AffectedHabitats"].ToString(), GetSerializationSettings(GetSerializationBinder()));

			ServerUserState userState;
			ZooStats statsChanged;
			iCommandResult = DoCommandBuyServiceItem(strUserGuid, itemID, buildingArchetypeId, affectedBuildings, affectedHabitats, out userState, out statsChanged);
			
			string strUserState = JsonConvert.SerializeObject(userState, Formatting.None, CommandProcessorZoo.GetSerializationSettings(GetSerializationBinder()));
			string strStatsChanged = JsonConvert.SerializeObject(statsChanged, Formatting.None, CommandProcessorZoo.GetSerializationSettings(GetSerializationBinder()));
			jsonResponse.Add("ServerUserState", strUserState);
			jsonResponse.Add("ZooStats", strStatsChanged);
			jsonResponse.Add("Result", iCommandResult.ToString());
		}
		else if (strCommand ==  "DeployBuilding")
		{
			string itemId = (string)jsonRequest["ArchetypeInstance"];

			ServerUserState userState;
			ZooStats statsChanged;
			iCommandResult = DoCommandDeployBuilding(strUserGuid, itemId, out userState, out statsChanged);
			
			// The deployed item id is echoed back unchanged alongside the new state.
			jsonResponse.Add("ArchetypeInstance", itemId);
			string strUserState = JsonConvert.SerializeObject(userState, Formatting.None, CommandProcessorZoo.GetSerializationSettings(GetSerializationBinder()));
			string strStatsChanged = JsonConvert.SerializeObject(statsChanged, Formatting.None, CommandProcessorZoo.GetSerializationSettings(GetSerializationBinder()));
			jsonResponse.Add("ServerUserState", strUserState);
			jsonResponse.Add("ZooStats", strStatsChanged);
			jsonResponse.Add("Result", iCommandResult.ToString());
		}
		else if (strCommand ==  "ActivateMissions")
		{
			// MissionArchetypeIdList is required and is read with ToString(), so it may be
			// embedded or string-encoded.
			List<string> missionArchetypeIdList = JsonConvert.DeserializeObject<List<string>>(jsonRequest["MissionArchetypeIdList"].ToString(), GetSerializationSettings(GetSerializationBinder()));
			
			List<MissionInstance> listInstances = new List<MissionInstance>();
			ZooStats statsChanged;
			iCommandResult = DoCommandActivateMissions(strUserGuid, missionArchetypeIdList, out listInstances, out statsChanged);
			
			string strMissionInstanceList = JsonConvert.SerializeObject(listInstances, Formatting.None, CommandProcessorZoo.GetSerializationSettings(GetSerializationBinder()));
			string strStatsChanged = JsonConvert.SerializeObject(statsChanged, Formatting.None, CommandProcessorZoo.GetSerializationSettings(GetSerializationBinder()));
			jsonResponse.Add("MissionInstanceList", strMissionInstanceList);
			jsonResponse.Add("ZooStats", strStatsChanged);
			jsonResponse.Add("Result", iCommandResult.ToString());
		}
		else if (strCommand ==  "BuyMailBox")
		{
			string mailBoxType = jsonRequest["MailBoxType"].ToString();
			// ViaDailyReward is a required boolean, and MailBoxType must be present because it is
			// read through ToString().
			bool viaDailyReward = (bool)jsonRequest["ViaDailyReward"];

			Currency cost = new Currency();
			ZooReward mailBoxReward = new ZooReward();
			DateTime newTimer = new DateTime();
			ServerUserState userState;
			ZooStats statsChanged;

			iCommandResult = DoCommandBuyMailBox(strUserGuid, mailBoxType, viaDailyReward, out mailBoxReward, out newTimer, out cost, out userState, out statsChanged);
			
			string strMailBoxReward = JsonConvert.SerializeObject(mailBoxReward, Formatting.None, CommandProcessorZoo.GetSerializationSettings(GetSerializationBinder()));
			jsonResponse.Add("MailBoxReward", strMailBoxReward);
			string strNewTimer = JsonConvert.SerializeObject(newTimer, Formatting.None, CommandProcessorZoo.GetSerializationSettings(GetSerializationBinder()));
			// This collection time is serialized with the shared settings, so it is a JSON string,
			// unlike the raw date values in BuyCrop and BuyInvestigation.
			jsonResponse.Add("DateToCollect", strNewTimer);
			string strCost = JsonConvert.SerializeObject(cost, Formatting.None, CommandProcessorZoo.GetSerializationSettings(GetSerializationBinder()));
			jsonResponse.Add("Cost", strCost);
			string strUserState = JsonConvert.SerializeObject(userState, Formatting.None, CommandProcessorZoo.GetSerializationSettings(GetSerializationBinder()));
			jsonResponse.Add("ServerUserState", strUserState);
			string strStatsChanged = JsonConvert.SerializeObject(statsChanged, Formatting.None, CommandProcessorZoo.GetSerializationSettings(GetSerializationBinder()));
			jsonResponse.Add("ZooStats", strStatsChanged);
			jsonResponse.Add("Result", iCommandResult.ToString());
		}
		else if (strCommand ==  "BuyResources")
		{
			ServerUserState userState;

			// Currency is read with ToString() and deserialized with type-name handling, so the
			// payload may carry a "$type" that the binder must accept.
			Currency currency = JsonConvert.DeserializeObject<Currency>(jsonRequest["Currency"].ToString(), GetSerializationSettings(GetSerializationBinder()));
			int iLevelsToAdd = (int)jsonRequest["Level"];
			ZooStats statsChanged;

			// Level is a required int passed as the number of levels to add.
			iCommandResult = DoCommandBuyResources(strUserGuid, currency, iLevelsToAdd, out userState, out statsChanged);
			
			string strUserState = JsonConvert.SerializeObject(userState, Formatting.None, CommandProcessorZoo.GetSerializationSettings(GetSerializationBinder()));
			jsonResponse.Add("ServerUserState", strUserState);
			string strStatsChanged = JsonConvert.SerializeObject(statsChanged, Formatting.None, CommandProcessorZoo.GetSerializationSettings(GetSerializationBinder()));
			jsonResponse.Add("ZooStats", strStatsChanged);
			jsonResponse.Add("Result", iCommandResult.ToString());
		}
		else if (strCommand ==  "BuyIAP")
		{
			string strRequest = jsonRequest["BuyIAPRequest"].ToString();
			// BuyIAPRequest may be embedded or string-encoded, because ToString() yields the JSON
			// text either way.
			BuyIAPRequest request = JsonConvert.DeserializeObject<BuyIAPRequest>(strRequest, GetSerializationSettings(GetSerializationBinder()));

			BuyIAPResponse response;
			List<ArchetypeInstance> rewards;

			iCommandResult = DoCommandBuyIAP(strUserGuid, request, out response, out rewards);

			string strResponse = JsonConvert.SerializeObject(response, Formatting.None, CommandProcessorZoo.GetSerializationSettings(GetSerializationBinder()));
			string strRewards = JsonConvert.SerializeObject(rewards, Formatting.None, CommandProcessorZoo.GetSerializationSettings(GetSerializationBinder()));
			jsonResponse.Add("Result", iCommandResult.ToString());
			jsonResponse.Add("BuyIAPResponse", strResponse);
			// The reward list of ArchetypeInstance is sent under the "AnimalInstance" key.
			jsonResponse.Add("AnimalInstance", strRewards);
		}
		else if (strCommand == "GetLeaderboardGeneral")
		{
			FriendsInformationResponse response = null;

			// Board is cast straight to the LeaderboardType enum. Any integer converts, even one
			// that matches no named member.
			int intTypeLeaderboard = (int)jsonRequest["Board"];

			bool hasRewardsUnclaimed;
			int nextFinishLeaderboards;

			iCommandResult = DoCommandGetLeaderboardGeneral(strUserGuid, (LeaderboardRewards.LeaderboardType)intTypeLeaderboard, out response, out hasRewardsUnclaimed, out nextFinishLeaderboards);


			string strResponse = JsonConvert.SerializeObject(response, Formatting.None, CommandProcessorZoo.GetSerializationSettings(GetSerializationBinder()));
			jsonResponse.Add("FriendsInformationResponse", strResponse);
			// The unclaimed flag and the next-finish number are added as plain JSON values, not
			// serialized strings.
			jsonResponse.Add("HasRewardsUnclaimed", hasRewardsUnclaimed);
			jsonResponse.Add("NextFinishLeaderboards", nextFinishLeaderboards);
			jsonResponse.Add("Result", iCommandResult.ToString());
		}
		else if (strCommand == "GetLeaderboardFriends")
		{
			// FriendsInformationRequest must be a string holding JSON, because a (string) cast of
			// an embedded object does not produce its text.
			FriendsInformationRequest request = 
				JsonConvert.DeserializeObject<FriendsInformationRequest>(
					(string)(jsonRequest["FriendsInformationRequest"]), 
					GetSerializationSettings(GetSerializationBinder()));

			FriendsInformationResponse response = null;
			iCommandResult = DoCommandGetLeaderboardFriends(strUserGuid, request, out response);

			string strResponse = JsonConvert.SerializeObject(response, Formatting.None, CommandProcessorZoo.GetSerializationSettings(GetSerializationBinder()));
			jsonResponse.Add("FriendsInformationResponse", strResponse);
			jsonResponse.Add("Result", iCommandResult.ToString());
		}
		else if (strCommand == "GetSocialGeneral")
		{
			FriendsInformationResponse response = null;
			
			// No request fields are read beyond the common ones, and the handler fills the
			// response by itself.
			iCommandResult = DoCommandGetSocialGeneral(strUserGuid, out response);


			string strResponse = JsonConvert.SerializeObject(response, Formatting.None, CommandProcessorZoo.GetSerializationSettings(GetSerializationBinder()));
			jsonResponse.Add("FriendsInformationResponse", strResponse);
			jsonResponse.Add("Result", iCommandResult.ToString());
		}
		else if (strCommand == "GetSocialFriends")
		{
			FriendsInformationRequest request = 
				JsonConvert.DeserializeObject<FriendsInformationRequest>(
					(string)(jsonRequest["FriendsInformationRequest"]), 
					GetSerializationSettings(GetSerializationBinder()));

			FriendsInformationResponse response = null;
			iCommandResult = DoCommandGetSocialFriends(strUserGuid, request, out response);

			string strResponse = JsonConvert.SerializeObject(response, Formatting.None, CommandProcessorZoo.GetSerializationSettings(GetSerializationBinder()));
			jsonResponse.Add("FriendsInformationResponse", strResponse);
			jsonResponse.Add("Result", iCommandResult.ToString());
		}
		else if (strCommand ==  "AnimalsFusion")
		{
			// All three ids are read with ToString(), so each key is required.
			string animalInstance1Guid = jsonRequest["Animal1Id"].ToString();
			string animalInstance2Guid = jsonRequest["Animal2Id"].ToString();
			string habitatInstanceGuid = jsonRequest["HabitatInstance"].ToString();

			AnimalInstance animalInstanceOverride1;
			ServerUserState userState;
			ZooStats statsChanged;

			iCommandResult = DoCommandAnimalsFusion(strUserGuid, habitatInstanceGuid, animalInstance1Guid, animalInstance2Guid, out animalInstanceOverride1, out userState, out statsChanged);
			
			string strAnimalInstanceOverride = JsonConvert.SerializeObject(animalInstanceOverride1, Formatting.None, CommandProcessorZoo.GetSerializationSettings(GetSerializationBinder()));
			string strUserState = JsonConvert.SerializeObject(userState, Formatting.None, CommandProcessorZoo.GetSerializationSettings(GetSerializationBinder()));
			string strStatsChanged = JsonConvert.SerializeObject(statsChanged, Formatting.None, CommandProcessorZoo.GetSerializationSettings(GetSerializationBinder()));
			jsonResponse.Add("AnimalInstance", strAnimalInstanceOverride);
			jsonResponse.Add("ServerUserState", strUserState);
			jsonResponse.Add("ZooStats", strStatsChanged);
			jsonResponse.Add("Result", iCommandResult.ToString());
		}
		else if (strCommand ==  "UpdateServerStats")
		{
			// Both stats fields are passed as raw text and not deserialized here. An embedded
			// object becomes indented JSON text, and a string token becomes its contents.
			string strStats = jsonRequest["ZooStats"].ToString();
			string strAbsoluteStats = jsonRequest["AbsoluteStats"].ToString();
			iCommandResult = DoCommandUpdateServerStats(strUserGuid, strStats, strAbsoluteStats);
			jsonResponse.Add("Result", iCommandResult.ToString());
		}
		else if (strCommand ==  "SetSocialInfo")
		{
			string strRequest = jsonRequest["SetSocialInfoRequest"].ToString();
			SocialSetInfoRequest request = JsonConvert.DeserializeObject<SocialSetInfoRequest>(strRequest, GetSerializationSettings(GetSerializationBinder()));

			SocialSetInfoResponse response;
			// DeviceID is passed as well as the user guid, because the handler takes both.
			iCommandResult = DoCommandSocialSetInfo(strUserGuid, strDeviceID, request, out response);

			string strResponse = JsonConvert.SerializeObject(response, Formatting.None, CommandProcessorZoo.GetSerializationSettings(GetSerializationBinder()));
			jsonResponse.Add("Result", iCommandResult.ToString());
			jsonResponse.Add("SetSocialInfoResponse", strResponse);
		}
		else if (strCommand ==  "AutoCollect")
		{		
			string strRequest = jsonRequest["AutoCollectRequest"].ToString();
			AutoCollectRequest request = JsonConvert.DeserializeObject<AutoCollectRequest>(strRequest, GetSerializationSettings(GetSerializationBinder()));

			AutoCollectResponse response;
			ZooStats statsChanged;
			// The handler also takes the device id. Its response and stats change are both sent as
			// serialized text.
			iCommandResult = DoCommandAutoCollect(strUserGuid, strDeviceID, request, out response, out statsChanged);

			string strResponse = JsonConvert.SerializeObject(response, Formatting.None, CommandProcessorZoo.GetSerializationSettings(GetSerializationBinder()));
			string strStatsChanged = JsonConvert.SerializeObject(statsChanged, Formatting.None, CommandProcessorZoo.GetSerializationSettings(GetSerializationBinder()));
			jsonResponse.Add("Result", iCommandResult.ToString());
			jsonResponse.Add("ZooStats", strStatsChanged);
			jsonResponse.Add("AutoCollectResponse", strResponse);
		}
		else if (strCommand == "SaveZoo")
		{
			string strZooName = jsonRequest["ZooName"].ToString();
			string strSavedUserGuid;
			// The name gets a "SAVE " prefix before it reaches the handler, so the zoo name
			// "Savanna" arrives as "SAVE Savanna".
			iCommandResult = DoCommandSaveZoo(strUserGuid, ("SAVE " + strZooName), out strSavedUserGuid);

			jsonResponse.Add("Result", iCommandResult.ToString());
			jsonResponse.Add("ZooUserGuid", strSavedUserGuid);
		}
		else if (strCommand == "LoadZoo")
		{
			string strZooUserGuid = jsonRequest["ZooUserGuid"].ToString();
			string strLoadedUserGuid;
			// The handler returns the guid of the loaded zoo, which is echoed under the same
			// ZooUserGuid key the request used.
			iCommandResult = DoCommandLoadZoo(strUserGuid, strZooUserGuid, out strLoadedUserGuid);

			jsonResponse.Add("Result", iCommandResult.ToString());
			jsonResponse.Add("ZooUserGuid", strLoadedUserGuid);
		}
		else if (strCommand == "DeleteZoo")
		{
			string strZooUserGuid = jsonRequest["ZooUserGuid"].ToString();
			iCommandResult = DoCommandDeleteZoo(strUserGuid, strZooUserGuid);
			jsonResponse.Add("Result", iCommandResult.ToString());
		}
		else if (strCommand ==  "GetSavedZoos")
		{
			SavedZooData savedZoos;
			iCommandResult = DoCommandGetSavedZoos(strUserGuid, out savedZoos);

			// The saved-zoo list is written as one serialized string under "SavedZoos".
			string strSavedZoos = JsonConvert.SerializeObject(savedZoos, Formatting.None, CommandProcessorZoo.GetSerializationSettings(GetSerializationBinder()));
			jsonResponse.Add("Result", iCommandResult.ToString());
			jsonResponse.Add("SavedZoos",strSavedZoos);

		}
		else if(strCommand == "UploadAnimalStatsToDynamo")
		{
			string fullStats=jsonRequest["AnimalStats"].ToString();
			// AnimalStats is deserialized into an array of dictionaries, each mapping a string key
			// to a list of ints, for example [{"a":[1,2]}].
			Dictionary<string, List<int>>[] ArrAllStats = JsonConvert.DeserializeObject<Dictionary<string, List<int>>[]>(fullStats, GetSerializationSettings(GetSerializationBinder()));
			
			iCommandResult = DoCommandUploadAnimalStatsToDynamo(ArrAllStats);

			jsonResponse.Add("Result",iCommandResult.ToString());
		}
		else if (strCommand == "ChangeBiome")
		{			
			// The int is cast to BiomaType with no range check, the same as in RequestNewGuid.
			var biomaType = (BiomaType)(int) (jsonRequest["BiomaType"]);

			ServerUserState serverUserState = null;
			iCommandResult = DoCommandChangeBiome(strUserGuid, biomaType, out serverUserState);
			
			string userState = JsonConvert.SerializeObject(serverUserState, Formatting.None, CommandProcessorZoo.GetSerializationSettings(GetSerializationBinder()));
			jsonResponse.Add("Result", iCommandResult.ToString());
			jsonResponse.Add("ServerUserState", userState);
		}
		else if (strCommand == "DeleteInstances")
		{
			// InstancesToDelete here is a JSON string of guid strings.
			// DeleteDecorationFromInventory reads the same key as an int count.
			List<string> instanceGuids = JsonConvert.DeserializeObject<List<string>>((string)(jsonRequest["InstancesToDelete"]), GetSerializationSettings(GetSerializationBinder()));
			iCommandResult = DoCommandDeleteInstances(strUserGuid, instanceGuids);
			jsonResponse.Add("Result", iCommandResult.ToString());
		}
		else if (strCommand == "HabitatWatchVideo")
		{
			var idVideo = (string)(jsonRequest["HabitatVideo"]);
			HabitatInstance habitatInstance = null;
			// The handler receives the HabitatVideo id and returns a habitat instance, which is
			// sent back under the same "HabitatVideo" key.
			iCommandResult = DoCommandHabitatWatchVideo(strUserGuid, idVideo, out habitatInstance);
			var strHabitatInstance = JsonConvert.SerializeObject(habitatInstance, Formatting.None, CommandProcessorZoo.GetSerializationSettings(GetSerializationBinder()));
			jsonResponse.Add("HabitatVideo", strHabitatInstance);
			jsonResponse.Add("Result", iCommandResult.ToString());
		}
		else if(strCommand == "GetAllAnimalAdn")
		{
			AllAnimalAdnResponse response;
			// The aggregate response is written under "AllAnimalAdnResponse", the key FreeAnimal
			// also uses.
			iCommandResult = DoCommandGetAllAnimalAdn(strUserGuid, out response);
			string strResponse = JsonConvert.SerializeObject(response, Formatting.None, CommandProcessorZoo.GetSerializationSettings(GetSerializationBinder()));
			jsonResponse.Add("AllAnimalAdnResponse",strResponse);
			jsonResponse.Add("Result", iCommandResult.ToString());
		}
		else if(strCommand == "GetAnimalAdn")
		{
			AnimalAdnResponse response;
			string animalID = (string)(jsonRequest["ArchetypeID"]);
			iCommandResult = DoCommandGetAnimalAdn(strUserGuid, animalID, out response);
			string strResponse = JsonConvert.SerializeObject(response, Formatting.None, CommandProcessorZoo.GetSerializationSettings(GetSerializationBinder()));
			jsonResponse.Add("AnimalAdnResponse",strResponse);
			jsonResponse.Add("Result", iCommandResult.ToString());
		}
		else if(strCommand == "SetAnimalAdn")
		{
			string animalID = (string)(jsonRequest["ArchetypeID"]);
			// AdnPoints is read as a float here, while BuyDNA reads the same key as an int.
			float adnPoints = (float)(jsonRequest["AdnPoints"]);
			iCommandResult = DoCommandSetAnimalAdn(strUserGuid, animalID, adnPoints);

			jsonResponse.Add("Result", iCommandResult.ToString());
		}
 		else if (strCommand == "FinishLeaderboard")
		{
			// Takes no request data and is not tied to the calling user.
			iCommandResult = DoCommandFinishLeaderboard();
			jsonResponse.Add("Result", iCommandResult.ToString());
		}
		else if (strCommand == "ClaimLeaderboardRewards")
		{
			Currency userCurrency;
			ServerUserState userState;
			List<DailyRewardInfo> dailyRewardsClaimed;
			ZooStats statsChanged;
			iCommandResult = DoCommandClaimLeaderboardRewards(strUserGuid, out dailyRewardsClaimed, out userCurrency, out userState, out statsChanged);

			// The claimed daily-reward list, the final currency, the user state and the stats are
			// each serialized separately.
			jsonResponse.Add("LeaderboardRewards", JsonConvert.SerializeObject(dailyRewardsClaimed, Formatting.None, CommandProcessorZoo.GetSerializationSettings(GetSerializationBinder())));
			jsonResponse.Add("Currency", JsonConvert.SerializeObject(userCurrency, Formatting.None, CommandProcessorZoo.GetSerializationSettings(GetSerializationBinder())));
			jsonResponse.Add("ServerUserState", JsonConvert.SerializeObject(userState, Formatting.None, CommandProcessorZoo.GetSerializationSettings(GetSerializationBinder())));
			jsonResponse.Add("Result", iCommandResult.ToString());
			string strStatsChanged = JsonConvert.SerializeObject(statsChanged, Formatting.None, CommandProcessorZoo.GetSerializationSettings(GetSerializationBinder()));
			jsonResponse.Add("ZooStats", strStatsChanged);
		}
		else if (strCommand == "RemoveUsersByDate")
		{
			var level = (int)(jsonRequest["Level"]);
			// LimitDate is cast straight from the token to DateTime, without the TryParse path
			// that LevelsCount uses.
			var limitDate = (DateTime) (jsonRequest["LimitDate"]);
			iCommandResult = DoCommandRemoveUsersByDate(limitDate, level);
			jsonResponse.Add("Result", iCommandResult.ToString());
		}
		else if (strCommand == "RemoveUsersByList")
		{
			// UsersToRemove is a JSON string of user ids, and the caller's own guid is not passed
			// to the handler.
			List<string> users = JsonConvert.DeserializeObject<List<string>>((string)(jsonRequest["UsersToRemove"]), GetSerializationSettings(GetSerializationBinder()));
			iCommandResult = DoCommandRemoveUsersByList(users);
			jsonResponse.Add("Result", iCommandResult.ToString());
		}
		else if (strCommand == "UpdateRescueTeam")
		{
			string habitatInstance = (string)(jsonRequest["ArchetypeInstance"]);

			int fuel;
			DateTime lastReset;
			
			iCommandResult	= DoCommandUpdateRescueTeam(strUserGuid, habitatInstance, out fuel, out lastReset);

			jsonResponse.Add("Fuel", fuel);
			var culture = System.Globalization.CultureInfo.InvariantCulture;
			// Invariant-culture ToString gives the general "MM/dd/yyyy HH:mm:ss" form, not the ISO
			// round-trip format used elsewhere, so the client must parse this key in that form.
			jsonResponse.Add("FuelReset", lastReset.ToString(culture));

			jsonResponse.Add("Result", iCommandResult.ToString());
		}
		else if (strCommand == "StartRescueMission")
		{
			string archetypeInstance = (string)(jsonRequest["ArchetypeInstance"]);
			string rescueCenter = (string)(jsonRequest["RescueCenterId"]);
			
			RescueMissionInstance mission;
			int fuel;
			
			// The value from ArchetypeInstance is passed as the handler's mission archetype
			// argument, and the new fuel amount is returned as a plain number.
			iCommandResult	= DoCommandStartRescueMission(strUserGuid, archetypeInstance, rescueCenter, out mission, out fuel);
			
			string strRescueMission = JsonConvert.SerializeObject(mission, Formatting.None, CommandProcessorZoo.GetSerializationSettings(GetSerializationBinder()));
			jsonResponse.Add("Fuel", fuel);
			jsonResponse.Add("RescueMissionInstance", strRescueMission);
			jsonResponse.Add("Result", iCommandResult.ToString());
		}
		else if (strCommand == "CompleteRescueMission")
		{
			string rescueCenter = (string)(jsonRequest["RescueCenterId"]);
			// The spent skip cost is read from SkipTimeCostSpent, the same key that SkipTime uses.
			int timeSkipCost = (int) jsonRequest["SkipTimeCostSpent"];

			Currency userCurrency;
			AnimalInstance animalReward;
			ZooStats statsChanged;

			iCommandResult	= DoCommandCompleteRescueMission(strUserGuid, rescueCenter, timeSkipCost, out userCurrency, out animalReward, out statsChanged);
			
			// Currency and AnimalInstance are added only when the handler sets them, so the client
			// must treat a missing key as no value.
			if(userCurrency != null)
			{
				string strUserCurrency = JsonConvert.SerializeObject(userCurrency, Formatting.None, CommandProcessorZoo.GetSerializationSettings(GetSerializationBinder()));
				jsonResponse.Add("Currency", strUserCurrency);
			}

			if(animalReward != null)
			{
				string strReward = JsonConvert.SerializeObject(animalReward, Formatting.None, CommandProcessorZoo.GetSerializationSettings(GetSerializationBinder()));
				jsonResponse.Add("AnimalInstance", strReward);
			}

			string strStatsChanged = JsonConvert.SerializeObject(statsChanged, Formatting.None, CommandProcessorZoo.GetSerializationSettings(GetSerializationBinder()));
			jsonResponse.Add("ZooStats", strStatsChanged);
			jsonResponse.Add("Result", iCommandResult.ToString());
		}
		else if (strCommand == "BuyFuel")
		{
			string rescueCenter = (string)(jsonRequest["RescueCenterId"]);
	
			Currency userCurrency;
			
			// The optional isOffer parameter is not given, so the default false applies to
			// purchases made through this command.
			iCommandResult	= DoCommandBuyFuel(strUserGuid, rescueCenter, out userCurrency);
			
			if(userCurrency != null)
			{
				string strUserCurrency = JsonConvert.SerializeObject(userCurrency, Formatting.None, CommandProcessorZoo.GetSerializationSettings(GetSerializationBinder()));
				jsonResponse.Add("Currency", strUserCurrency);
			}
			
			jsonResponse.Add("Result", iCommandResult.ToString());
		}
		else if (strCommand == "Command_GetOffer")
		{
			OfferInstance offer;
			iCommandResult = DoCommandGetOffer(strUserGuid, out offer);

			// The offer is always serialized, so a null offer goes out as the text "null".
			jsonResponse.Add("Offer", JsonConvert.SerializeObject(offer, Formatting.None, CommandProcessorZoo.GetSerializationSettings(GetSerializationBinder())));
			jsonResponse.Add("Result", iCommandResult.ToString());
		}
		else if (strCommand == "MaxLevelAnimal")
		{
			ServerUserState userState;
			float afterAnimalFood;
			int afterLevel;
			
			string habitatInstance = (string)(jsonRequest["HabitatInstance"]);
			string animalInstanceID = (string)(jsonRequest["ArchetypeInstanceID"]);
			string animalArchetypeID = (string)(jsonRequest["ArchetypeID"]);
			
			ZooStats statsChanged;
			
			// Same response shape as FeedAnimal, but no food amount or feed count is read from the
			// request.
			iCommandResult	= DoCommandMaxLevelAnimal(strUserGuid, habitatInstance, animalInstanceID, animalArchetypeID, out afterAnimalFood, out afterLevel, out userState, out statsChanged);
			
			jsonResponse.Add("Result", iCommandResult.ToString());
			string strServerUserState = JsonConvert.SerializeObject(userState, Formatting.None, CommandProcessorZoo.GetSerializationSettings(GetSerializationBinder()));
			string strStatsChanged = JsonConvert.SerializeObject(statsChanged, Formatting.None, CommandProcessorZoo.GetSerializationSettings(GetSerializationBinder()));
			jsonResponse.Add("ServerUserState", strServerUserState);
			jsonResponse.Add("AnimalFood", afterAnimalFood);
			jsonResponse.Add("AnimalLevel", afterLevel);
			jsonResponse.Add("ZooStats", strStatsChanged);
		}
		else if (strCommand == "FreeAnimal")
		{
			var	updateEditionModeTaskSendInfo = JsonConvert.DeserializeObject<UpdateEditionModeTaskSendInfo>((string)(jsonRequest["UpdateMapSendInfo"]), GetSerializationSettings(GetSerializationBinder()));
			
			List<HabitatInstance> listHabitatsModifiedInServer;
			List<HabitatInstance> listHabitatsCreatedInServer;
			List<DecorationInstance> listDecorationsModifiedInServer;
			ServerUserState userState;
			AllAnimalAdnResponse response;
			ZooStats statsChanged;

			// Shares its input key and three lists with UpdateMapItemsPosition, and adds the
			// aggregate ADN response.
			iCommandResult = DOCommandFreeAnimal(strUserGuid, updateEditionModeTaskSendInfo, out listHabitatsModifiedInServer, out listHabitatsCreatedInServer, out listDecorationsModifiedInServer, out userState, out response, out statsChanged);
			
			string strlistHabitatsModified = JsonConvert.SerializeObject(listHabitatsModifiedInServer, Formatting.None, CommandProcessorZoo.GetSerializationSettings(GetSerializationBinder()));
			string strlistHabitatsCreated = JsonConvert.SerializeObject(listHabitatsCreatedInServer, Formatting.None, CommandProcessorZoo.GetSerializationSettings(GetSerializationBinder()));
			string strlistDecorationsModified = JsonConvert.SerializeObject(listDecorationsModifiedInServer, Formatting.None, CommandProcessorZoo.GetSerializationSettings(GetSerializationBinder()));
			string strServerUserState = JsonConvert.SerializeObject(userState, Formatting.None, CommandProcessorZoo.GetSerializationSettings(GetSerializationBinder()));
			string strAllAnimalAdnResponse = JsonConvert.SerializeObject(response, Formatting.None, CommandProcessorZoo.GetSerializationSettings(GetSerializationBinder()));
			string strZooStats = JsonConvert.SerializeObject(statsChanged, Formatting.None, CommandProcessorZoo.GetSerializationSettings(GetSerializationBinder()));	
			
			jsonResponse.Add("ListHabitatsModified", strlistHabitatsModified);
			jsonResponse.Add("ListHabitatsCreated", strlistHabitatsCreated);
			jsonResponse.Add("ListDecorationsModified", strlistDecorationsModified);
			jsonResponse.Add("ServerUserState", strServerUserState);	
			jsonResponse.Add("ZooStats", strZooStats);
			jsonResponse.Add("AllAnimalAdnResponse", strAllAnimalAdnResponse);
			jsonResponse.Add("Result", iCommandResult.ToString());
		}
		else if (strCommand ==  "DeleteDecorationFromInventory")
		{
			// ArchetypeID is read into a local called archetypeInstance. InstancesToDelete is an
			// int here, the number of copies to remove.
			string archetypeInstance = (string)jsonRequest["ArchetypeID"];
			int instancesToDelete = (int)jsonRequest["InstancesToDelete"];
			
			iCommandResult = DOCommandDeleteDecorationFromInventory(strUserGuid, archetypeInstance, instancesToDelete);

			jsonResponse.Add("Result", iCommandResult.ToString());
		}
		else if (strCommand == "BuyDNA")
		{
			ServerUserState userState;

			// AdnPoints is an int here, and the final DNA value comes back as a float under the
			// same key.
			int dna = (int)jsonRequest["AdnPoints"];
			string archetypeID = (string) jsonRequest["ArchetypeID"];
			float finalDNA;
			ZooStats statsChanged;

			// isOffer is left at its default of false, the same as in BuyFuel.
			iCommandResult = DOCommandBuyDna(strUserGuid, archetypeID, dna, out userState, out finalDNA, out statsChanged);
			
			string strUserState = JsonConvert.SerializeObject(userState, Formatting.None, CommandProcessorZoo.GetSerializationSettings(GetSerializationBinder()));
			string strStatsChanged = JsonConvert.SerializeObject(statsChanged, Formatting.None, CommandProcessorZoo.GetSerializationSettings(GetSerializationBinder()));
			jsonResponse.Add("AdnPoints", finalDNA);
			jsonResponse.Add("ServerUserState", strUserState);
			jsonResponse.Add("ZooStats", strStatsChanged);
			jsonResponse.Add("Result", iCommandResult.ToString());
			
			
		}
		
		// HEADQUARTERS
		
		else if (strCommand == "UpdateHeadquarters")
		{
			string headquartersID = (string)jsonRequest["ArchetypeInstanceID"];
			
			DateTime lastReset;
			bool offersReset;
			
			iCommandResult = DOCommandUpdateHeadquarters(strUserGuid, headquartersID, out lastReset, out offersReset);
			
			// Same invariant-culture date text as FuelReset, not the ISO format from the
			// serializer settings.
			string strLastReset = lastReset.ToString(System.Globalization.CultureInfo.InvariantCulture);
			jsonResponse.Add("LastReset", strLastReset);
			jsonResponse.Add("NeedsReset", offersReset);
			jsonResponse.Add("Result", iCommandResult.ToString());
		}
		else if (strCommand == "UpdateHeadquartersOffers")
		{
			string headquartersID = (string)jsonRequest["ArchetypeInstanceID"];
			string strOffers = (string)jsonRequest["Offers"];
			
			// Offers must be a string holding a JSON array of HeadquartersOffer, and it is
			// deserialized with type-name handling.
			List<HeadquartersOffer> offers = JsonConvert.DeserializeObject<List<HeadquartersOffer>>(strOffers, GetSerializationSettings(GetSerializationBinder()));
			
			iCommandResult = DOCommandSaveHeadquartersOffers(strUserGuid, headquartersID, offers);
			jsonResponse.Add("Result", iCommandResult.ToString());
		}
		else if (strCommand == "BuyHeadquartersOffer")
		{
			// Offer is an int index or id and is passed to the handler as offerToBuy.
			int offer = (int)jsonRequest["Offer"];
			string headquartersID = (string)jsonRequest["ArchetypeInstanceID"];
			string rescueCenterId = (string)jsonRequest["RescueCenterId"];
			
			ServerUserState userState;
			ZooStats statsCahnged;
			HeadquartersBuyOfferResponse buyResponse;
			
			iCommandResult = DoCommandBuyHeadquartersOffer(strUserGuid, headquartersID, offer, rescueCenterId, out userState, out statsCahnged, out buyResponse);
			
			jsonResponse.Add("ServerUserState", JsonConvert.SerializeObject(userState, Formatting.None, CommandProcessorZoo.GetSerializationSettings(GetSerializationBinder())));
			jsonResponse.Add("ZooStats", JsonConvert.SerializeObject(statsCahnged, Formatting.None, CommandProcessorZoo.GetSerializationSettings(GetSerializationBinder())));
			// The buy response is sent under "Offer", the same key name Command_GetOffer uses for
			// an OfferInstance.
			jsonResponse.Add("Offer", JsonConvert.SerializeObject(buyResponse, Formatting.None, CommandProcessorZoo.GetSerializationSettings(GetSerializationBinder())));
			jsonResponse.Add("Result", iCommandResult.ToString());
		}
		else if (strCommand == "ResetHeadquarters")
		{
			string instanceID = (string)jsonRequest["ArchetypeInstanceID"];
			int cost = (int)jsonRequest["Cost"];
			
			ServerUserState userState;
			DateTime lastReset;
			
			iCommandResult = DoCommandResetHeadquarters(strUserGuid, instanceID, cost, out userState, out lastReset);
			
			// lastReset is formatted with the invariant culture, as in UpdateHeadquarters.
			jsonResponse.Add("LastReset", lastReset.ToString(System.Globalization.CultureInfo.InvariantCulture));
			jsonResponse.Add("ServerUserState", JsonConvert.SerializeObject(userState , Formatting.None, CommandProcessorZoo.GetSerializationSettings(GetSerializationBinder())));
			jsonResponse.Add("Result", iCommandResult.ToString());
		}
		else
		{
			// An unrecognized name gives -1, which sets bExceptionOut below and makes the return
			// value false.
			iCommandResult = -1;

			jsonResponse.Add("Result", iCommandResult.ToString());
			jsonResponse.Add("ErrorMessage", string.Concat("Command ", strCommand, " not recognized"));
		}
		
		// Added after every branch, including maintenance and unknown commands. No branch may add
		// its own "Status", because JObject.Add throws on a duplicate key.
		jsonResponse.Add("Status", GetLastStatusMessage());


		// Call post process command virtual function.
		OnMessageProcessed(strUserGuid, nMessagePersistentID, strCommand, jsonResponse);

		// The text is produced after OnMessageProcessed has run, so anything that hook adds to or
		// changes in jsonResponse reaches the client.
		strResponseOut = jsonResponse.ToString();

		// Only a result of exactly -1 counts as an exception. A handler returning -1 is flagged
		// the same way as an unknown command.
		bExceptionOut = iCommandResult == -1;

		// True only for result 0. Any other code, including the maintenance result unless it
		// equals 0, reports failure to the caller.
		return iCommandResult == 0;
	}

	private SerializationBinder GetSerializationBinder()
	{
		// A new binder is created on every call, so each serialize or deserialize step above gets
		// its own instance. It resolves the "$type" names that TypeNameHandling.Objects writes and
		// reads.
		return new KnownTypesBinder();
	}


	// ------------------------------------------------
	// Functions that must be implemented in derived classes
	// ------------------------------------------------

	// ------------------------------------------------
	// Called before EVERY message is processed; reports whether
	// the server is in maintenance mode
	// ------------------------------------------------
	protected abstract void OnMessageStarted(out bool serverMaintenance);

	// ------------------------------------------------
	// Called after EVERY message has been processed
	// ------------------------------------------------
	protected abstract void OnMessageProcessed(string strUserGuid, int nMessagePersistentID, string strCommand, JObject jsonResponse);

	// ------------------------------------------------
	// Process all Install, High Scores and General type commands
	// ------------------------------------------------
	protected abstract int DoCommandGetServerVersion(string strUserGuid, ServerVersionRequest request, out ServerVersionResponse response);
	/// <summary>
	/// The handlers below return the int result code that ProcessCommand writes as "Result"; 0
	/// means success and -1 marks an exception. Each out parameter feeds one response key.
	/// </summary>
	protected abstract int DoCommandCheckServerProductionPermission(string strUserVersion, out bool havePermission);
	protected abstract int DoCommandResetUserTables();
	protected abstract int DoCommandResetPersistentID(string strUserGuid);
	protected abstract int DoCommandGetServerTime(string strUserGuid, out string strServerTime);
	protected abstract int DoCommandDeleteUserData(string strUserGuid);
	/// <summary>
	/// The argument order must match the call in RequestNewGuid, where the first argument is the
	/// device id, not a user guid.
	/// </summary>
	protected abstract int DoCommandRequestNewGuid(string strDeviceID, string strUserName, string strFacebookID, string strGooglePlusID, string strEmail, string strPassword, string strBirthdate, string strLanguage, int nBiomaType, out string strNewUserGuid);
	protected abstract int DoCommandRequestLogin(string strUserGuid, string strOS, out LoginResult loginResult);
	protected abstract int DoCommandRequestDocument(string strUserGuid, string strDocumentType, out string strDocumentData);
	
	protected abstract int DoCommandSaveDocument(string strUserGuid, string strDocumentType, string strDocumentData);
	protected abstract int DoCommandGetForeignerBoard(string strUserGuid, string strForeignerGuid, out string strBoard);
	protected abstract int DoCommandEndVisit(string strUserGuid, out VisitInfo visitInfo, out ZooStats statsChanged);

	/// <summary>
	/// The tile coordinates are declared as ints despite their str prefix, and extraInstance may be
	/// null to mean "no extra instance".
	/// </summary>
	protected abstract int DoCommandBuyMapItemShop(string strUserGuid, string archetypeID, int strBoardTileX, int strBoardTileY, string strFromCrossBreedGuid, string strBreedingCenterGuid, List<int> tilesInfo, bool isHybrid, out ArchetypeInstance archetypeInstance, out ArchetypeInstance extraInstance, out Currency cost, out ServerUserState userState, out ZooStats statsChanged);
	protected abstract int DoCommandBuyAnimalShop(string strUserGuid, string archetypeID, string habitatInstanceGuid, string strFromCrossBreedGuid, string strFromGeneticCenterGuid, string strBreedingCenterGuid, string strGeneticCenterGuid, bool isHybrid, out AnimalInstance animalInstanceGuid, out Currency cost, out ServerUserState userState, out ZooStats statsChanged);

	protected abstract int DoCommandUpdateMapItemsPosition(string strUserGuid, UpdateEditionModeTaskSendInfo updateEditionModeTaskSendInfo, out List<HabitatInstance> listHabitatsModifiedInServer, out List<HabitatInstance> listHabitatsCreatedInServer, out List<DecorationInstance> listDecorationsModifiedInServer, out ServerUserState userState, out ZooStats statsChanged);
	protected abstract int DoCommandReclaimMapItem(string strUserGuid, string strForeignerGuid, string strArchetypeInstanceGuid, string strSlotGuid, out Currency reward, out List<System.Guid> claimedItems, out ServerUserState userState, out ZooStats statsChanged);
	protected abstract int DoCommandFeedAnimal(string strUserGuid, string strHabitatInstanceGuid, string strArchetypeInstanceGuid, string strArchetypeID, float fFoodAmount, int timesFed, out float fAnimalFood, out int nAnimalLevel, out ServerUserState userState, out ZooStats statsChanged);
	protected abstract int DoCommandMaxLevelAnimal(string strUserGuid, string strHabitatInstanceGuid, string strArchetypeInstanceGuid, string strArchetypeID, out float fAnimalFood, out int nAnimalLevel, out ServerUserState userState, out ZooStats statsChanged);

	protected abstract int DoCommandBuyCrop(string strUserGuid, string strArchetypeInstanceGuid, string strArchetypeID, out float coinCost, out DateTime dateToCollect, out CropInstance cropInstance, out ZooStats statsChanged);

	protected abstract int DoCommandBuyInvestigation(string strUserGuid, string strArchetypeInstanceGuid, string strArchetypeID, out DateTime dateToCollect, out InvestigationInstance investigationInstance, out ServerUserState userState, out ZooStats statsChanged);

	protected abstract int DoCommandMissionCompleted(string strUserGuid, System.Guid missionInstanceGuid, string archetypeId, int iScore, bool isDeclineEvent, out Currency reward, out ServerUserState userState, out ZooStats statsChanged);

	protected abstract int DoCommandCheatCode(string strUserGuid, string cheatCode, out ZooReward zooReward, out Currency reward, out ServerUserState userState);

	/// <summary>
	/// The dispatcher passes the parsed ExpirationDate as this lastLogin argument.
	/// </summary>
	protected abstract int DoCommandGetLevelsCount(DateTime lastLogin, out Dictionary<int, int> levelsCount);

	/// <summary>
	/// The out value now is what the dispatcher serializes as SkipTimeDate.
	/// </summary>
	protected abstract int DoCommandSkipTime(string strUserGuid, string strInstanceGuid, string strBuildingArchetype, string strSkipTimeParam, int iSkipTimeCost, out DateTime now, out DateTime expireDate, out ZooStats statsChanged);
	protected abstract int DoCommandUnlockSlot(string strUserGuid, string strInstanceGuid, string strUnlockSlotParam, int iUnlockSlotNumber, out Currency cost, out ZooStats statsChanged);

	/// <summary>
	/// strBreedingCenterId receives the request's ArchetypeInstanceID value.
	/// </summary>
	protected abstract int DoCommandCrossBreedAnimal(string strUserGuid, string strHabitatGuid, string strAnimal1Id, string strAnimal2Id, bool bIsCrossBreed, int iSlotNumber, string strBreedingCenterId, out BreedInstance breedInstance, out ServerUserState newServerUserState);

	/// <summary>
	/// strAnimalId receives the request's ArchetypeInstance value, and nSlot precedes price.
	/// </summary>
	protected abstract int DoCommandDonateAnimal(string strUserGuid, string strGeneticReserveGuid, string strHabitatGuid, string strAnimalId, int nSlot, int price, out Currency cost, out DateTime expirationDate, out ZooStats statsChanged);
	protected abstract int DoCommandCancelAnimalDonation(string strUserGuid, string strGeneticReserveGuid, string strAnimalId, int nSlot);
	protected abstract int DoCommandRequestGeneticReserveAnimals(string strUserGuid, string strGeneticReserveGuid, out List<AnimalInstance> listAnimals, out List<Currency> listPrices, out Currency cost, out DateTime expirationDate, out int refreshCounter, out ZooStats statsChanged);
	protected abstract int DoCommandCheckGeneticReserveAnimalsAvailable(string strUserGuid, List<string> listAnimalsToCheck, out List<string> listAnimalsAvailable);
	protected abstract int DoCommandCheckGeneticReeservePendingClaims(string strUserGuid, out GeneticReservePendingClaims pendingClaims);
	protected abstract int DoCommandGeneticReserveClaim(string strUserGuid, string strAnimalGuid, string archetypeID, out ServerUserState userState, out ZooStats statsChanged);

	protected abstract int DoCommandBuyServiceItem(string strUserGuid, string stritemId, string strHabitatArchetypeId, List<Guid> affectedBuildings, List<Guid> affectedHabitats, out ServerUserState userState, out ZooStats statsChanged);
	protected abstract int DoCommandDeployBuilding(string strUserGuid, string strItemId, out ServerUserState userState, out ZooStats statsChanged);

	protected abstract int DoCommandActivateMissions(string strUserGuid, List<string> missionArchetypeIdList, out List<MissionInstance> listInstances, out ZooStats statsChanged);

	protected abstract int DoCommandBuyMailBox(string strUserGuid, string mailBoxType, bool viaDailyReward, out ZooReward mailBoxReward, out DateTime newTimer, out Currency cost, out ServerUserState userState, out ZooStats statsChanged);
	protected abstract int DoCommandBuyResources(string strUserGuid, Currency currency, int iLevelsToAdd, out ServerUserState userState, out ZooStats statsChanged);
	protected abstract int DoCommandBuyIAP(string strUserGuid, BuyIAPRequest request, out BuyIAPResponse response, out List<ArchetypeInstance> rewards);
	protected abstract int DoCommandGetLeaderboardGeneral(string strUserGuid, LeaderboardRewards.LeaderboardType typeLeaderboard, out FriendsInformationResponse response, out bool hasRewardsUnclaimed, out int nextFinishLeaderboards);
	protected abstract int DoCommandGetLeaderboardFriends(string strUserGuid, FriendsInformationRequest request, out FriendsInformationResponse response );
	protected abstract int DoCommandGetSocialGeneral(string strUserGuid, out FriendsInformationResponse response);
	protected abstract int DoCommandGetSocialFriends(string strUserGuid, FriendsInformationRequest request, out FriendsInformationResponse response );

	protected abstract int DoCommandAnimalsFusion(string strUserGuid, string strHabitatGuid, string strAnimal1Guid, string strAnimal2Guid, out AnimalInstance animalInstanceOverride1, out ServerUserState userState, out ZooStats statsChanged);

	/// <summary>
	/// Both stats arguments are raw JSON text that the implementation must parse itself.
	/// </summary>
	protected abstract int DoCommandUpdateServerStats(string strUserGuid, string strStats, string strAbsoluteStats);

	protected abstract int DoCommandSocialSetInfo(string strUserGuid, string strDeviceID, SocialSetInfoRequest request, out SocialSetInfoResponse response);

	protected abstract int DoCommandAutoCollect(string strUserGuid, string strDeviceID, AutoCollectRequest request, out AutoCollectResponse response, out ZooStats statsChanged);

	/// <summary>
	/// strNewUserName already includes the "SAVE " prefix that the dispatcher adds.
	/// </summary>
	protected abstract int DoCommandSaveZoo(string strUserGuid, string strNewUserName, out string strSavedUserGuid);
	protected abstract int DoCommandLoadZoo(string strUserGuid, string strLoadZooUserGuid, out string strLoadedUserGuid);
	protected abstract int DoCommandDeleteZoo(string strUserGuid, string strDeleteZooUserGuid);
	protected abstract int DoCommandGetSavedZoos(string strUserGuid, out SavedZooData savedZoos);

	/// <summary>
	/// Receives the array exactly as deserialized and no user guid.
	/// </summary>
	protected abstract int DoCommandUploadAnimalStatsToDynamo(Dictionary<string, List<int>>[] dictionaries);

	protected abstract int DoCommandChangeBiome(string strUserGuid, BiomaType biomaType, out ServerUserState newServerUserState);

	protected abstract int DoCommandDeleteInstances(string strUserGuid, List<string> instanceGuids);

	protected abstract int DoCommandHabitatWatchVideo(string strUserGuid, string habitatId, out HabitatInstance habitatInstance);

	protected abstract int DoCommandClaimLeaderboardRewards(string strUserGuid, out List<DailyRewardInfo> zooReward, out Currency totalCurrencyReward, out ServerUserState userState, out ZooStats statsChanged);

	protected abstract int DoCommandGetAllAnimalAdn(string strUserGuid, out AllAnimalAdnResponse response);
	protected abstract int DoCommandGetAnimalAdn(string strUserGuid, string archetypeID, out AnimalAdnResponse response);
	protected abstract int DoCommandSetAnimalAdn(string strUserGuid, string archetypeID, float adnPoints);

	protected abstract int DoCommandInvestigateAnimal(string strUserGuid, string animalInstanceID, bool[] animalStatsLockedout, out AnimalInstance animalInstanceGuid, out ServerUserState userState);
	protected abstract int DoCommandSetAnimalInstanceNick(string strUserGuid, string animalInstanceID, string nick);

	protected abstract int DoCommandFinishLeaderboard();
	/// <summary>
	/// Both values come from required request keys: limitDate from LimitDate and level from Level.
	/// </summary>
	protected abstract int DoCommandRemoveUsersByDate(DateTime limitDate, int level);
	protected abstract int DoCommandRemoveUsersByList(List<string> users);
  
	protected abstract int DoCommandUpdateRescueTeam(string strUserGuid, string instanceId, out int fuel, out DateTime lastReset);
	/// <summary>
	/// missionArchetypeId receives the request's ArchetypeInstance value.
	/// </summary>
	protected abstract int DoCommandStartRescueMission(string strUserGuid, string missionArchetypeId, string rescueCenterId, out RescueMissionInstance mission, out int newFuel);
	protected abstract int DoCommandCompleteRescueMission(string strUserGuid, string rescueCenterId, int skipCost, out Currency finalUserCurrency, out AnimalInstance animalReward, out ZooStats statsChanged);
	protected abstract int DoCommandGetOffer(string strUserGuid, out OfferInstance offer);
	/// <summary>
	/// The dispatcher never passes isOffer, so implementations see false on calls from
	/// ProcessCommand.
	/// </summary>
	protected abstract int DoCommandBuyFuel(string strUserGuid, string rescueCenterId, out Currency finalUserCurrency, bool isOffer = false);
	
	protected abstract int DOCommandFreeAnimal(string strUserGuid, UpdateEditionModeTaskSendInfo updateEditionModeTaskSendInfo, out List<HabitatInstance> listHabitatsModifiedInServer, out List<HabitatInstance> listHabitatsCreatedInServer, out List<DecorationInstance> listDecorationsModifiedInServer, out ServerUserState userState, out AllAnimalAdnResponse response, out ZooStats statsChanged);
	
	protected abstract int DOCommandDeleteDecorationFromInventory(string strUserGuid, string archetypeID, int amount);
	/// <summary>
	/// As with BuyFuel, isOffer stays false when this is called from the dispatcher.
	/// </summary>
	protected abstract int DOCommandBuyDna(string strUserGuid, string archetypeID, int dnaAmount, out ServerUserState userState, out float finalDNA, out ZooStats statsChanged, bool isOffer = false);
	
	/// <summary>
	/// The dispatcher formats lastReset with the invariant culture and sends offersReset as
	/// "NeedsReset".
	/// </summary>
	protected abstract int DOCommandUpdateHeadquarters(string strUserGuid, string instanceID, out DateTime lastReset, out bool offersReset);
	protected abstract int DOCommandSaveHeadquartersOffers(string strUserGuid, string instanceID, List<HeadquartersOffer> offers);
	protected abstract int DoCommandBuyHeadquartersOffer(string strUserGuid, string instanceID, int offerToBuy, string rescueCenterId, out ServerUserState userState, out ZooStats statsChanged, out HeadquartersBuyOfferResponse buyResponse);
	/// <summary>
	/// cost is the int read from the request's Cost key, and lastReset is returned as
	/// invariant-culture text.
	/// </summary>
	protected abstract int DoCommandResetHeadquarters(string strUserGuid, string instanceID, int cost, out ServerUserState userState, out DateTime lastReset);
}
