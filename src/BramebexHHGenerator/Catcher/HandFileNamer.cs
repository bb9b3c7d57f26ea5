namespace BramebexHHGenerator.Catcher
{
    using System.Globalization;
    using RendatoCardCatcher.Utils;

    /// <summary>
    /// Names a hand's file by its kind, match and hand number.
    /// </summary>
    internal class HandFileNamer : IHandFileNamer
    {
        public string GetOutputName(TableRunningInfo table)
        {
            return string.Format(CultureInfo.InvariantCulture, "{0}_{1}_{2}.xml", table.IsTournament ? "Tournament" : "Cash", table.MatchId, table.HandNumber);
        }
    }
}
