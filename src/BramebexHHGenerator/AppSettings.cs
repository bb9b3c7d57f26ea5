namespace BramebexHHGenerator
{
    using System;
    using System.Configuration;
    using System.Globalization;
    using System.IO;
    using BramebexHHGenerator.Catcher;

    /// <summary>
    /// Reads the program's settings from App.config.
    /// </summary>
    internal static class AppSettings
    {
        /// <summary>
        /// Whether decoded messages are traced to the log.
        /// </summary>
        public static bool KJircQIhsq()
        {
            return AppSettings.GetBool("TraceMessages");
        }

        public static PokerSiteEnum GetPokerSite()
        {
            return CatcherParser.ParseEnum<PokerSiteEnum>(ConfigurationManager.AppSettings["PokerSite"]);
        }

        public static bool GetAlternateFormat()
        {
            return AppSettings.GetBool("AlternateFormat");
        }

        public static bool GetFlashTableOnHand()
        {
            return AppSettings.GetBool("FlashTableOnHand");
        }

        public static string GetHeroName()
        {
            return ConfigurationManager.AppSettings["HeroName"];
        }

        /// <summary>
        /// The loopback port that the web client sends its messages to.
        /// </summary>
        public static int GetWebClientPort()
        {
            return int.Parse(ConfigurationManager.AppSettings["WebClientPort"], CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The hand-history folder; a relative one lies beside the program.
        /// </summary>
        public static string GetHandHistoryFolder()
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigurationManager.AppSettings["HandHistoryFolder"]);
        }

        private static bool GetBool(string key)
        {
            bool value;
            return bool.TryParse(ConfigurationManager.AppSettings[key], out value) && value;
        }
    }
}
