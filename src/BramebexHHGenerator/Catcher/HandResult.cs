namespace BramebexHHGenerator.Catcher
{
    using System.Xml;

    /// <summary>
    /// A built hand history and where it goes.
    /// </summary>
    internal class HandResult
    {
        public XmlDocument Document { get; set; }

        public string HandNumber { get; set; }

        public string OutputName { get; set; }

        public bool IsPartial { get; set; }

        public bool IsReplay { get; set; }
    }
}
