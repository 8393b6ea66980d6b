/*
 * Defines one string constant per document kind so every user of a key shares a single spelling;
 * the value is the key itself, so editing a string changes it for every place that refers to it.
 */
namespace Game.Docs.Shared
{
	public class DocumentTypes
	{	
		public const string k_Doc_ZooBoard = "ZooBoard";
		public const string k_Doc_ArchetypeDB = "ArchetypeDB";
		public const string k_Doc_ZooDB = "ZooDB";
		public const string k_Doc_GameUser = "GameUser";		
		public const string k_Doc_MissionManager = "MissionManager";		
		public const string k_Doc_ZooStats = "ZooStats";
		public const string k_Doc_DailyRewards = "DailyRewards";		
		public const string k_Doc_AnimalsReleasedLeaderboardRewards = "AnimalsReleasedLeaderboardRewards";	
		public const string k_Doc_CoinsGeneratedLeaderboardRewards = "CoinsGeneratedLeaderboardRewards";
		public const string k_Doc_ExpLeaderboardRewards = "ExpLeaderboardRewards";	
		public const string k_Doc_PlayerOptions = "PlayerOptions";
		public const string k_Doc_Leaderboards = "Leaderboards";
		public const string k_Doc_IAP = "IAP";
        public const string k_Doc_Animal = "Animal";
		public const string k_Doc_ZooMailOffice = "ZooMailOffice";
    }
}
