namespace BramebexHHGenerator.Catcher
{
    using System;
    using System.Globalization;
    using System.Text.RegularExpressions;
    using System.Threading;
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// Conversions of the values the web client sends.
    /// </summary>
    internal static class CatcherHelper
    {
        /// <summary>
        /// The buttons that name an action, in the order they are tried.
        /// </summary>
        private static readonly ButtonEnum[] actionButtons =
        {
            ButtonEnum.Fold, ButtonEnum.Ante, ButtonEnum.PostSB, ButtonEnum.PostBB, ButtonEnum.Post,
            ButtonEnum.AllIn, ButtonEnum.Raise, ButtonEnum.Bet, ButtonEnum.Call, ButtonEnum.Check
        };

        /// <summary>
        /// The last id given to a player without one; generated ids count down from -1, so they
        /// never meet a real one.
        /// </summary>
        private static int lastPlayerId;

        /// <summary>
        /// Parses a window handle written as hex, such as 0x1A2B.
        /// </summary>
        public static int ParseHandle(string handle)
        {
            return Convert.ToInt32(handle, 16);
        }

        /// <summary>
        /// The lobby handle of a match that sent none.
        /// </summary>
        public static string GetLobbyHandle(uint matchId)
        {
            return matchId.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Turns a prize into dollars: a whole number is in cents, a text or fraction in dollars.
        /// </summary>
        public static decimal ParsePrize(object prize)
        {
            JValue value = prize as JValue;
            object raw = value != null ? value.Value : prize;
            if (raw == null)
            {
                return 0m;
            }

            if (raw is long || raw is int)
            {
                return Convert.ToDecimal(raw) / 100;
            }

            return decimal.Parse(Regex.Replace(Convert.ToString(raw, CultureInfo.InvariantCulture), "[^0-9.-]", string.Empty), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Turns a card number from 1 to 52 into text such as "Ah"; any other number is a hidden
        /// card and gives an empty text.
        /// </summary>
        public static string ToCardString(int card)
        {
            if (card < 1 || card > 52)
            {
                return string.Empty;
            }

            return "23456789TJQKA"[(card - 1) % 13].ToString() + "cdhs"[(card - 1) / 13];
        }

        /// <summary>
        /// The action that the buttons name; the first of actionButtons set wins.
        /// </summary>
        public static PlayerActionEnum ToPlayerAction(ButtonEnum button)
        {
            foreach (ButtonEnum actionButton in CatcherHelper.actionButtons)
            {
                if ((button & actionButton) == actionButton)
                {
                    return (PlayerActionEnum)Enum.Parse(typeof(PlayerActionEnum), actionButton.ToString());
                }
            }

            return PlayerActionEnum.Unknown;
        }

        /// <summary>
        /// The index of the first item that fits, or -1.
        /// </summary>
        public static int IndexOf<T>(T[] items, Func<T, bool> predicate)
        {
            return Array.FindIndex(items, x => predicate(x));
        }

        /// <summary>
        /// A new player id, unlike any other.
        /// </summary>
        public static int NewPlayerId()
        {
            return Interlocked.Decrement(ref CatcherHelper.lastPlayerId);
        }

        /// <summary>
        /// The nickname of a player id; the same id gives the same nickname.
        /// </summary>
        public static string GenerateNickname(int id)
        {
            return string.Format(CultureInfo.InvariantCulture, "Player{0:X}", id);
        }
    }
}
