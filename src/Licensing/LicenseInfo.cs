namespace Licensing
{
    /// <summary>
    /// A license entry found by LicenseStore.FindLicense.
    /// </summary>
    internal class LicenseInfo
    {
        /// <summary>
        /// Whether the entry's flag holds the expected text.
        /// </summary>
        public bool jDRlhWjRAm;

        /// <summary>
        /// The entry's file name.
        /// </summary>
        public string FvmlRM1BDr;

        /// <summary>
        /// The file name within the data folder.
        /// </summary>
        public string in6lF30Wyb;

        /// <summary>
        /// The name the entry was found under.
        /// </summary>
        public string DyUlGF3xml;

        /// <summary>
        /// The entry's number.
        /// </summary>
        public string EDklTZp1to;
    }
}
