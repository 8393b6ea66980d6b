namespace Framework.Network.Terminals
{
    /// <summary>
    /// Result codes every command may answer with. The negative ones come from the server's
    /// front (ServerDown is the maintenance answer, -5); the others are the game's own codes for
    /// a missing currency (5) and missing data (2).
    /// </summary>
    public enum ECommandResult
    {
        ResponseViewNotFound = 2,
        NotEnoughCurrency = 5,
        RequestExpired = -2,
        LockedBoardForCheat = -3,
        ServerDown = -5,
        RepeatedRID = -6
    }
}
