namespace BramebexHHGenerator.Catcher
{
    /// <summary>
    /// The table and hand fields that open a hand.
    /// </summary>
    internal class HandNumberTableName
    {
        public uint HandNumber { get; set; }

        public uint TableNumber { get; set; }

        public string LobbyHandle { get; set; }

        public int SeatCount { get; set; }

        public int WindowHandle { get; set; }

        public uint TournamentId { get; set; }

        public bool IsTournament { get; set; }

        public decimal Buyin { get; set; }

        public decimal BuyinFee { get; set; }

        public bool TableChanged { get; set; }

        public GameTypeEnum GameType { get; set; }

        public int FinishPlace { get; set; }
    }

    /// <summary>
    /// A new phase of the hand.
    /// </summary>
    internal class HandPhaseV2
    {
        public int PhaseCode { get; set; }

        public HandPhaseEnum Phase { get; set; }
    }

    /// <summary>
    /// The dealer's seat.
    /// </summary>
    internal class DealerSeatInfo
    {
        public int Seat { get; set; }
    }

    /// <summary>
    /// A command about a seated player.
    /// </summary>
    internal abstract class SeatInfo
    {
        public int Seat { get; set; }

        public int RegSeatNo { get; set; }
    }

    /// <summary>
    /// A pocket card; empty when hidden.
    /// </summary>
    internal class PocketCardsInfo : SeatInfo
    {
        public string Cards { get; set; }
    }

    /// <summary>
    /// A community card.
    /// </summary>
    internal class CommunityCardInfo
    {
        public string Card { get; set; }
    }

    /// <summary>
    /// A card a player shows.
    /// </summary>
    internal class CardShownInfo : SeatInfo
    {
        public string Card { get; set; }
    }

    /// <summary>
    /// A player's action.
    /// </summary>
    internal class PlayerActionInfo : SeatInfo
    {
        public int ActionCode { get; set; }

        public PlayerActionEnum Action { get; set; }
    }

    /// <summary>
    /// A player's stack in dollars.
    /// </summary>
    internal class SetStackInfo : SeatInfo
    {
        public decimal Stack { get; set; }
    }

    /// <summary>
    /// A player who sat down.
    /// </summary>
    internal class PlayerAddedInfo : SeatInfo
    {
        public bool IsHero { get; set; }

        public bool IsCarriedOver { get; set; }
    }

    /// <summary>
    /// A player who left the seat.
    /// </summary>
    internal class PlayerRemovedInfo
    {
        public int Seat { get; set; }

        public bool IsCarriedOver { get; set; }
    }

    /// <summary>
    /// A player's place on leaving the tournament.
    /// </summary>
    internal class TournamentPlayerFinished : SeatInfo
    {
        public int Place { get; set; }
    }
}
