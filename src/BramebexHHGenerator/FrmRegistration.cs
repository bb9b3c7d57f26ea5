namespace BramebexHHGenerator
{
    using Registration;

    /// <summary>
    /// The game kinds that the registration settings enable.
    /// </summary>
    internal enum GameKind
    {
        Cash,
        Tournament
    }

    /// <summary>
    /// The registration settings that the program reads.
    /// </summary>
    internal static class FrmRegistration
    {
        /// <summary>
        /// While set, no license is found.
        /// </summary>
        public static bool SqqGAXytcg;

        /// <summary>
        /// Whether the registration settings enable the game kind: the value named by the kind,
        /// read as a bool; anything else is false.
        /// </summary>
        public static bool IsEnabledFor(GameKind kind)
        {
            bool enabled;
            return bool.TryParse(LicenseStore.ReadRegistryValue(kind.ToString()), out enabled) && enabled;
        }
    }
}
