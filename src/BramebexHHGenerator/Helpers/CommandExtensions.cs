namespace BramebexHHGenerator.Helpers
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using BramebexHHGenerator.Catcher;

    /// <summary>
    /// Extension methods on commands and sequences.
    /// </summary>
    internal static class CommandExtensions
    {
        /// <summary>
        /// The command objects of the commands with that code.
        /// </summary>
        public static IEnumerable<T> FindByCommandType<T>(this IEnumerable<Command> commands, CommandCodeEnum code)
        {
            return commands.Where(x => x.CommandCodeEnum == code).Select(x => (T)x.CommandObject);
        }

        /// <summary>
        /// Calls the action for each item.
        /// </summary>
        public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (T item in items)
            {
                action(item);
            }
        }
    }
}
