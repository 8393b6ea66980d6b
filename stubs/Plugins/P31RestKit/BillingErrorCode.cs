// Stand-in for the P31RestKit library: P31RestKit.Util.BillingErrorCode, whose values
// src/Game/Screens/ScreenControllerIAP.cs compares (as int) with a BuyIAPTask result code.
// INSUFFICIENT_RESOURCES is the code a BuyIAP answer carries for too few premium coins (5, as
// NetworkConstantsZoo has it); the others are this stand-in's own: negative, so that none equals
// a game-server result code (0 and 1..28 in NetworkConstantsZoo), the store-failure code 28 that
// BuyIAPTask sets, or an Android billing response code (0..8).
namespace P31RestKit.Util
{
	public enum BillingErrorCode
	{
		ERROR_RESULT = -1,
		NOT_SUPPORTED_RESULT = -2,
		SERVICE_ERROR_RESULT = -3,
		INITIALIZATION_ERROR_RESULT = -4,
		INSUFFICIENT_RESOURCES = 5
	}
}
