/*
 * Fixed channel numbers that screens are shown on and closed by through ScreenManager, such as
 * POPUPMESSAGES for the connection-error popup. They are static readonly rather than const, so
 * they are read at run time and cannot serve as switch case labels.
 */
namespace Game.Screens
{
    public static class ScreenChannels
    {
        public static readonly int GAME = 2;

        public static readonly int MENUS = 10;

        public static readonly int MAPHUD = 15;

        public static readonly int ACHIEVEMENT = 20;

        public static readonly int HABITATOVERLAY = 23;

        public static readonly int MENUSPOPUP = 25;

        public static readonly int POPUPGENETICRESERVE = 26;

        public static readonly int POPUPMESSAGES = 30;

        public static readonly int POPUPMISSIONS = 35;

        public static readonly int POPUPLEVELUP = 40;

        public static readonly int POPUPTIPS = 45;

        public static readonly int GAMEHUD = 50;

        public static readonly int DAILYREWARDS = 55;

        public static readonly int SERVERLOADING = 100;

        public static readonly int CONNECTIONERROR = 101;
    }
}
