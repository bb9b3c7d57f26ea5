namespace BramebexHHGenerator.Catcher
{
    using System.IO;

    /// <summary>
    /// Saves each hand into the hand-history folder; replays and partial hands go to sub-folders
    /// of their own.
    /// </summary>
    internal class HandSender : IHandSender
    {
        public void Send(HandResult result)
        {
            string folder = AppSettings.GetHandHistoryFolder();
            if (result.IsReplay)
            {
                folder = Path.Combine(folder, "Replay");
            }

            if (result.IsPartial)
            {
                folder = Path.Combine(folder, "Partial");
            }

            Directory.CreateDirectory(folder);
            result.Document.Save(Path.Combine(folder, result.OutputName));
        }
    }
}
