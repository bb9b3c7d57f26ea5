namespace BramebexHHGenerator.Catcher
{
    using System;
    using System.Collections.Concurrent;
    using System.Globalization;
    using System.Text.RegularExpressions;

    /// <summary>
    /// Keeps the lobby handle and tournament id of each window, and reads table numbers from
    /// window titles.
    /// </summary>
    internal class TableWindowService : ITableWindowService
    {
        private readonly ConcurrentDictionary<IntPtr, string> lobbyHandles = new ConcurrentDictionary<IntPtr, string>();

        private readonly ConcurrentDictionary<IntPtr, uint> tournamentIds = new ConcurrentDictionary<IntPtr, uint>();

        public void SetLobbyHandle(IntPtr window, string lobbyHandle)
        {
            this.lobbyHandles[window] = lobbyHandle;
        }

        public void SetTournamentId(IntPtr window, uint tournamentId)
        {
            this.tournamentIds[window] = tournamentId;
        }

        /// <summary>
        /// The first number in the window's title, or 0.
        /// </summary>
        public uint GetTableNumber(IntPtr window)
        {
            Match number = Regex.Match(Interop.NativeMethods.GetWindowText(window) ?? string.Empty, "[0-9]+");
            uint tableNumber;
            return number.Success && uint.TryParse(number.Value, NumberStyles.None, CultureInfo.InvariantCulture, out tableNumber) ? tableNumber : 0;
        }
    }
}
