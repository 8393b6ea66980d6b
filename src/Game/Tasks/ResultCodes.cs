using Game.Network;

namespace Game.Tasks
{
    /// <summary>
    /// The server's Result codes as the tasks and screens compare them; 0 is success and the
    /// others are NetworkConstantsZoo's k_Result_* codes.
    /// </summary>
    public enum ServerCommadResults
    {
        COMMAND_SUCCESFULL = 0,
        CONTENT_NOT_FOUND = NetworkConstantsZoo.k_Result_DataNotPresent,
        NOT_ENOUGH_COINS = NetworkConstantsZoo.k_Result_NotEnoughCoins,
        NOT_ENOUGH_INVENTORY_ITEMS = NetworkConstantsZoo.k_Result_NotEnoughFood,
        ALREADY_MAX_CAPACITY = NetworkConstantsZoo.k_Result_AlreadyAtMaxLevel
    }

    public enum CommandResult
    {
        CommandOK = 0,
        CommandDuplicatedIAP = NetworkConstantsZoo.k_Result_IAPAlreadyProcessed
    }

    public class ProcesingExceptionReason
    {
        public enum Reason
        {
            Ok = 0
        }
    }

    public enum AllAnimalAdnResultCode
    {
        NOT_ENOUGH_RESOURCES = NetworkConstantsZoo.k_Result_NotEnoughCoins
    }

    public enum ErrorCode
    {
        AnimalMaxLevelReached = NetworkConstantsZoo.k_Result_AlreadyAtMaxLevel,
        AnimalFusionMaxLevelReached = NetworkConstantsZoo.k_Result_FusionMaxLevel
    }

    /// <summary>
    /// Compared with BuyAnimalShopTaskResult.Result.
    /// </summary>
    public static class AnimalResult
    {
        public const int NotEnoughCurrency = NetworkConstantsZoo.k_Result_NotEnoughCoins;
    }

    /// <summary>
    /// Compared with a visit's ResultCode.
    /// </summary>
    public static class FriendResult
    {
        public const int MaximumVisitsReached = NetworkConstantsZoo.k_Result_MaxVisitsReached;
        public const int AlreadyVisited = NetworkConstantsZoo.k_Result_ZooAlreadyVisited;
    }
}
