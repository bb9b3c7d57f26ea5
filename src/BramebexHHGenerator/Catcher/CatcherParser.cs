namespace BramebexHHGenerator.Catcher
{
    using System;
    using System.Globalization;

    /// <summary>
    /// Parses the table fields of the web client's page address and commands.
    /// </summary>
    internal static class CatcherParser
    {
        public static GameTypeEnum ParseGameType(string value)
        {
            return CatcherParser.ParseEnum<GameTypeEnum>(value);
        }

        public static VelocityEnum ParseVelocity(string value)
        {
            return CatcherParser.ParseEnum<VelocityEnum>(value);
        }

        public static TableTypeEnum ParseTableType(string value)
        {
            return CatcherParser.ParseEnum<TableTypeEnum>(value);
        }

        /// <summary>
        /// The table state's number.
        /// </summary>
        public static int ParseTableState(object value)
        {
            return int.Parse(Convert.ToString(value, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The member of that name, in any case; anything else gives the first member.
        /// </summary>
        internal static T ParseEnum<T>(string value)
            where T : struct
        {
            T result;
            return Enum.TryParse(value, true, out result) && Enum.IsDefined(typeof(T), result) ? result : default(T);
        }
    }
}
