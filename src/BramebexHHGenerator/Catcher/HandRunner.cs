/*
 * Splits one hand's command list into the views HandDataParser reads: hand number and
 * cash-or-tournament from the first table command, the hero's seat, the seats with their
 * RegSeatNo, the seat changes and the commands of each street. All of these are computed once in
 * the constructor. Velocity, TableType and GameType are left for the caller to set.
 */
namespace BramebexHHGenerator.Catcher
{
    using System.Collections.Generic;
    using System.Linq;
    using BramebexHHGenerator.Helpers;

    /// <summary>
    /// A hand's commands, with its seats and its commands street by street.
    /// </summary>
    internal class HandRunner
    {
        public HandRunner(List<Command> commands)
        {
            this.Commands = commands;
            // With no table command, HandNumber and TournamentKey stay 0 and CashOrTournament
            // stays Cash.
            HandNumberTableName table = commands.FindByCommandType<HandNumberTableName>(CommandCodeEnum.HandNumberTableName).FirstOrDefault();
            if (table != null)
            {
                this.HandNumber = table.HandNumber;
                this.CashOrTournament = table.IsTournament ? CashOrTournament.Tournament : CashOrTournament.Cash;
                this.TournamentKey = table.TournamentId;
            }

            // The hero is taken to be the seat of the first visible pocket card, since other
            // players' cards arrive empty. Failing that, it is the first PlayerAdded marked
            // IsHero, and failing both, seat 0.
            PocketCardsInfo dealt = commands.FindByCommandType<PocketCardsInfo>(CommandCodeEnum.PocketCards).FirstOrDefault(x => !string.IsNullOrEmpty(x.Cards));
            PlayerAddedInfo hero = commands.FindByCommandType<PlayerAddedInfo>(CommandCodeEnum.PlayerAdded).FirstOrDefault(x => x.IsHero);
            this.HeroSeat = dealt != null ? dealt.Seat : hero != null ? hero.Seat : 0;

            // A seat's RegSeatNo is the last nonzero one its commands carry.
            this.RegSeatNumbers = commands.Select(x => x.CommandObject).OfType<SeatInfo>().GroupBy(x => x.Seat)
                .ToDictionary(x => x.Key, x => x.Select(s => s.RegSeatNo).LastOrDefault(r => r != 0));
            // Seats holds only seats named by some SeatInfo command, in ascending order.
            // PlayerRemovedInfo is not a SeatInfo, so a removal alone adds no seat. Example: seat
            // 3 with RegSeatNo 5, 0, 7 maps to 7, and all zeros map to 0.
            this.Seats = this.RegSeatNumbers.Keys.OrderBy(x => x).ToList();
            // The adds and removals keep the order they arrived in.
            this.SeatCommands = commands.Where(x => x.CommandCodeEnum == CommandCodeEnum.PlayerAdded || x.CommandCodeEnum == CommandCodeEnum.PlayerRemoved).ToList();

            // Each street starts with its phase command; everything before the flop is preflop.
            this.PreflopCommands = new List<Command>();
            this.FlopCommands = new List<Command>();
            this.TurnCommands = new List<Command>();
            this.RiverCommands = new List<Command>();
            this.ShowdownCommands = new List<Command>();
            // The phase command lands in the street it starts, and a Preflop phase keeps the
            // current list. Example: [table, Preflop, action, Flop, card] puts three commands in
            // preflop and two in flop.
            List<Command> street = this.PreflopCommands;
            foreach (Command command in commands)
            {
                HandPhaseV2 phase = command.CommandObject as HandPhaseV2;
                if (phase != null && phase.Phase == HandPhaseEnum.Flop)
                {
                    street = this.FlopCommands;
                }
                else if (phase != null && phase.Phase == HandPhaseEnum.Turn)
                {
                    street = this.TurnCommands;
                }
                else if (phase != null && phase.Phase == HandPhaseEnum.River)
                {
                    street = this.RiverCommands;
                }
                else if (phase != null && phase.Phase == HandPhaseEnum.ShowDown)
                {
                    street = this.ShowdownCommands;
                }

                street.Add(command);
            }
        }

        /// <summary>
        /// Commands is the list passed in, not a copy.
        /// </summary>
        public List<Command> Commands { get; }

        /// <summary>
        /// Velocity, TableType and GameType are never set here, so unless the caller sets them they
        /// stay Regular, Regular and Cash.
        /// </summary>
        public VelocityEnum Velocity { get; set; }

        public TableTypeEnum TableType { get; set; }

        public GameTypeEnum GameType { get; set; }

        public uint HandNumber { get; }

        public CashOrTournament CashOrTournament { get; }

        /// <summary>
        /// TournamentKey holds the uint TournamentId widened to long.
        /// </summary>
        public long TournamentKey { get; }

        public bool IsFastFold
        {
            get { return this.TableType == TableTypeEnum.FastFold; }
        }

        public int HeroSeat { get; }

        public List<int> Seats { get; }

        public Dictionary<int, int> RegSeatNumbers { get; }

        public List<Command> SeatCommands { get; }

        public List<Command> PreflopCommands { get; }

        public List<Command> FlopCommands { get; }

        public List<Command> TurnCommands { get; }

        public List<Command> RiverCommands { get; }

        public List<Command> ShowdownCommands { get; }
    }
}
