namespace Utilities
{
    using System;

    /// <summary>
    /// The program's one shared random source.
    /// </summary>
    internal static class RandomSource
    {
        /// <summary>
        /// The shared instance.
        /// </summary>
        private static readonly Random shared = new Random();

        public static Random Shared()
        {
            return RandomSource.shared;
        }
    }
}
