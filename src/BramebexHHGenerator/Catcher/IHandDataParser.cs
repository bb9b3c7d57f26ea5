namespace BramebexHHGenerator.Catcher
{
    using System.Xml;
    using RendatoCardCatcher.Utils;

    /// <summary>
    /// Builds a hand's hand history.
    /// </summary>
    internal interface IHandDataParser
    {
        XmlDocument BuildHandHistory(HandRunner hand, TableRunningInfo table, out bool isPartial);
    }
}
