/*
 * Shared numeric settings for screens. The sorting orders stack layers so an edited building draws
 * above collectibles, animals and ordinary buildings. The transition durations come with fast and
 * slow variants.
 */
namespace Game.Screens
{
    public static class SortingOrders
    {
        public static readonly int Buildings = 10;
        public static readonly int Animals = 15;
        public static readonly int Collectibles = 20;
        public static readonly int EditingBuilding = 30;
    }

    public static class ScreenTransitions
    {
        public static readonly float HorizontalDuration = 0.3f;
        public static readonly float HorizontalDurationFast = 0.10f;
        public static readonly float AlphaPopupDuration = 0.3f;
        public static readonly float AlphaPopupDurationFast = 0.10f;
        public static readonly float AlphaPopupDurationSlow = 1.0f;
    }
}
