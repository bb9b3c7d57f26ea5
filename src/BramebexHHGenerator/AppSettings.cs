namespace BramebexHHGenerator
{
    using System;
    using System.Collections.Specialized;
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
        /// The settings, copied at first use: under Mono a test host's configuration reads empty
        /// once System.Web has parsed a query.
        /// </summary>
        private static readonly NameValueCollection settings = new NameValueCollection(ConfigurationManager.AppSettings);

        /// <summary>
        /// Whether decoded messages are traced to the log.
        /// </summary>
        public static bool GetTraceMessages()
        {
            return AppSettings.GetBool("TraceMessages");
        }

        public static PokerSiteEnum GetPokerSite()
        {
            return CatcherParser.ParseEnum<PokerSiteEnum>(AppSettings.settings["PokerSite"]);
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
            return AppSettings.settings["HeroName"];
        }

        /// <summary>
        /// The loopback port that the web client sends its messages to.
        /// </summary>
        public static int GetWebClientPort()
        {
            return int.Parse(AppSettings.settings["WebClientPort"], CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The hand-history folder; a relative one lies beside the program.
        /// </summary>
        public static string GetHandHistoryFolder()
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, AppSettings.settings["HandHistoryFolder"]);
        }

        private static bool GetBool(string key)
        {
            bool value;
            return bool.TryParse(AppSettings.settings[key], out value) && value;
        }
    }
}
