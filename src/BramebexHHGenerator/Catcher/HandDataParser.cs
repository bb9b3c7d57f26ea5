/*
 * Turns one hand, held by a HandRunner, and its table's TableRunningInfo into an XML document. The
 * document holds the header fields, one player element per seat and one element per street. Every
 * element is made through AddText, and AddStreet writes each command's object as attributes by
 * reflection. The caller also learns whether the hero's cards are missing.
 */
namespace BramebexHHGenerator.Catcher
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Reflection;
    using System.Xml;
    using BramebexHHGenerator.Helpers;
    using RendatoCardCatcher.Utils;

    /// <summary>
    /// Builds the hand history as an XML document with root HH.
    /// </summary>
    internal class HandDataParser : IHandDataParser
    {
        /// <summary>
        /// isPartial is true unless the hero's seat got at least one non-empty pocket card in this
        /// hand.
        /// </summary>
        public XmlDocument BuildHandHistory(HandRunner hand, TableRunningInfo table, out bool isPartial)
        {
            XmlDocument document = new XmlDocument();
            XmlElement root = document.CreateElement("HH");
            document.AppendChild(root);
            HandDataParser.AddText(root, "handnumber", hand.HandNumber);
            // The date is when the document is built, in local time, written in the sortable
            // pattern yyyy-MM-ddTHH:mm:ss.
            HandDataParser.AddText(root, "date", DateTime.Now.ToString("s", CultureInfo.InvariantCulture));
            HandDataParser.AddText(root, "gametype", hand.GameType);
            HandDataParser.AddText(root, "tabletype", hand.TableType);
            HandDataParser.AddText(root, "velocity", hand.Velocity);
            HandDataParser.AddText(root, "tablenumber", table.TableNumber);
            HandDataParser.AddText(root, "lobbyhandle", table.LobbyHandle);
            HandDataParser.AddText(root, "seatcount", table.SeatCount);
            HandDataParser.AddText(root, "heroseat", hand.HeroSeat);

            // Passing null makes an empty container element that the player elements go into.
            XmlElement players = HandDataParser.AddText(root, "players", null);
            foreach (int seat in hand.Seats)
            {
                string name;
                // A seat missing from PlayerNames leaves name null.
                table.PlayerNames.TryGetValue(seat, out name);
                XmlElement player = HandDataParser.AddText(players, "player", null);
                player.SetAttribute("seat", seat.ToString(CultureInfo.InvariantCulture));
                player.SetAttribute("name", name);
                // bool.ToString writes "True" or "False".
                player.SetAttribute("hero", (seat == hand.HeroSeat).ToString());
            }

            // Every street element is written even when its list is empty, so the five always
            // appear in this order.
            HandDataParser.AddStreet(root, "preflop", hand.PreflopCommands);
            HandDataParser.AddStreet(root, "flop", hand.FlopCommands);
            HandDataParser.AddStreet(root, "turn", hand.TurnCommands);
            HandDataParser.AddStreet(root, "river", hand.RiverCommands);
            HandDataParser.AddStreet(root, "showdown", hand.ShowdownCommands);

            // A tournament hand gets empty payout and finalposition elements, whatever its result.
            if (hand.CashOrTournament == CashOrTournament.Tournament)
            {
                // Filled when the hero's final position is known.
                HandDataParser.AddText(root, "payout", null);
                HandDataParser.AddText(root, "finalposition", null);
            }

            // If HeroSeat is 0 because no hero was found, no pocket card matches unless a command
            // names seat 0, so the hand counts as partial.
            isPartial = !hand.Commands.FindByCommandType<PocketCardsInfo>(CommandCodeEnum.PocketCards)
                .Any(x => x.Seat == hand.HeroSeat && !string.IsNullOrEmpty(x.Cards));
            return document;
        }

        /// <summary>
        /// Adds a street: one element a command, named by its code, with the command object's
        /// properties as attributes.
        /// </summary>
        private static void AddStreet(XmlElement root, string name, IEnumerable<Command> commands)
        {
            XmlElement street = HandDataParser.AddText(root, name, null);
            foreach (Command command in commands)
            {
                XmlElement element = HandDataParser.AddText(street, command.CommandCodeEnum.ToString(), null);
                // GetProperties includes inherited properties, so SeatInfo subclasses also write
                // Seat and RegSeatNo. Convert.ToString turns a null property value into an empty
                // attribute.
                foreach (PropertyInfo property in command.CommandObject.GetType().GetProperties())
                {
                    element.SetAttribute(property.Name, Convert.ToString(property.GetValue(command.CommandObject, null), CultureInfo.InvariantCulture));
                }
            }
        }

        /// <summary>
        /// Adds a child element holding the value's text, if any.
        /// </summary>
        private static XmlElement AddText(XmlElement parent, string name, object value)
        {
            // The element is created by the parent's own document, because XmlDocument refuses a
            // child made by another document.
            XmlElement element = parent.OwnerDocument.CreateElement(name);
            if (value != null)
            {
                element.InnerText = Convert.ToString(value, CultureInfo.InvariantCulture);
            }

            parent.AppendChild(element);
            return element;
        }
    }
}
