namespace Game.Screens
{
    /// <summary>
    /// Time unit conversions.
    /// </summary>
    public static class Constants
    {
        public const int SECONDS_IN_HOUR = 3600;
    }
}
