namespace BramebexHHGenerator.Catcher
{
    using System;

    /// <summary>
    /// The kinds of command in a hand.
    /// </summary>
    internal enum CommandCodeEnum
    {
        HandNumberTableName,
        HandPhaseV2,
        DealerSeat,
        PocketCards,
        CommunityCard,
        CardShown,
        PlayerAction,
        SetStack,
        PlayerAdded,
        PlayerRemoved,
        TourneyPlayerFinished
    }

    /// <summary>
    /// The states a table goes through in a hand.
    /// </summary>
    internal enum TableState
    {
        Unknown = 0,
        NotEnoughPlayers = 1,
        Initializing = 2,
        Preparing = 4,
        Preflop = 8,
        Flop = 16,
        Turn = 32,
        River = 64,
        ShowDown = 4096,
        ShowStacks = 8192
    }

    /// <summary>
    /// The phases of a hand, with the values of the table states.
    /// </summary>
    internal enum HandPhaseEnum
    {
        Unknown = 0,
        NotEnoughPlayers = 1,
        Initializing = 2,
        WaitingForBB = 4,
        Preflop = 8,
        Flop = 16,
        Turn = 32,
        River = 64,
        ShowDown = 4096,
        ShowStacks = 8192
    }

    internal enum GameTypeEnum
    {
        Cash,
        Tournament,
        SitAndGo
    }

    internal enum TableTypeEnum
    {
        Regular,
        FastFold
    }

    internal enum VelocityEnum
    {
        Regular,
        Turbo,
        HyperTurbo
    }

    internal enum PokerSiteEnum
    {
        Default,
        Bovada
    }

    internal enum PlayerStateEnum
    {
        SeatChange = 1
    }

    internal enum CashOrTournament
    {
        Cash,
        Tournament
    }

    internal enum PlayerActionEnum
    {
        Unknown,
        Fold,
        Check,
        Call,
        Bet,
        Raise,
        AllIn,
        Post,
        PostSB,
        PostBB,
        Ante
    }

    /// <summary>
    /// The buttons of an action, as bits.
    /// </summary>
    [Flags]
    internal enum ButtonEnum
    {
        None = 0,
        Check = 2,
        Call = 4,
        Bet = 8,
        Raise = 16,
        AllIn = 32,
        PostSB = 64,
        PostBB = 128,
        Post = 256,
        Fold = 1024,
        Ante = 16384
    }
}
