namespace Game.Docs.Shared
{
	/// <summary>
	/// Runs 0 to 4 in this order; Currency's per-type loops count on it.
	/// </summary>
	public enum eCurrencyType
	{
		coins,
		premiumCoins,
		food,
		experience,
		satisfaction
	}

	public enum eMailBoxType
	{
		Freemium,
		Premium
	}

	public enum RoadType
	{
		RoadType1,
		RoadType2,
		RoadType3
	}
}
