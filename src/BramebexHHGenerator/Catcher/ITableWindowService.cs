namespace BramebexHHGenerator.Catcher
{
    using System;

    /// <summary>
    /// Keeps what is known of each table window.
    /// </summary>
    internal interface ITableWindowService
    {
        void SetLobbyHandle(IntPtr window, string lobbyHandle);

        void SetTournamentId(IntPtr window, uint tournamentId);

        uint GetTableNumber(IntPtr window);
    }
}
