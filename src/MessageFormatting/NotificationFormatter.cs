/*
 * Builds display strings for table windows from parsed title data, and splits them into cash and
 * tournament forms. FormatFull and FormatShort take an IWindowInfo. BuildWindowName works from a
 * raw title and a window handle, and reads live text from that window. Names pass through
 * CleanName before they go into the full forms and the tournament window name.
 */
using System;
using Formatting;
using Options;
using Strings;
using Tables;
using TitleParsing;
using WindowReading;

namespace MessageFormatting
{
    class NotificationFormatter : TitleFormatterBase, HandleOptions
    {
        public NotificationFormatter()
        {
        }

        protected NotificationFormatter(TitleFormatterContext c): base(c)
        {
        }

        public override String FormatFull(IWindowInfo c)
        {
            if (!c.IsTournament())
            {
                // For cash tables, the name may be combined with a prefix resource when the window
                // reports one, then cleaned. The table number is left out.
                return CleanName(c.HasPrefix() ? String.Format(Resources.GetString(39696), Resources.GetString(32934), c.GetTableName()) : c.GetTableName());
            }
            String result = String.Format(Resources.GetString(39718), c.GetTournamentId(), CleanName(c.GetTableName()), c.GetTableNumber());
            return result;
        }

        public override String FormatShort(IWindowInfo c)
        {
            if (!c.IsTournament())
            {
                // Only tournament windows have a short form, so callers get an empty string for
                // cash tables.
                return String.Empty;
            }
            return String.Format(Resources.GetString(39756), c.GetTableName(), c.GetTableNumber());
        }

        public override String BuildWindowName(String c, IntPtr e)
        {
            var i = new ParsedWindowTitle(c);

            // The name read from the live window wins, and the name parsed from the title is used
            // only when the reader returns null.
            string tableNumber = WindowTextReader.ReadTableName(e) ?? i.GetTableName();

            if (i.IsTournament())
            {
                string tournamentNumber = WindowTextReader.ReadTournamentText(e);

                // The tournament form also carries the window handle's integer value, so two
                // windows with the same title still get different names.
                string gSResult = String.Format(Resources.GetString(39774), i.GetTournamentId(), CleanName(tableNumber), tournamentNumber, i.GetDescription(), e.ToInt32());
                return gSResult;
            }
            String result = String.Format(Resources.GetString(39878), tableNumber, i.GetDescription(), i.GetDetails());
            return result;
        }

        private String CleanName(String c)
        {
            // Trimming comes first, then one substitution and two removals run in order, so each
            // later step sees the output of the earlier ones.
            return c.Trim().Replace(Resources.GetString(6166), Resources.GetString(28586)).Replace(Resources.GetString(33786), string.Empty).Replace(Resources.GetString(33792), string.Empty);
        }
    }
}
