namespace BramebexHHGenerator.Catcher
{
    /// <summary>
    /// A forwarded message: its key, window handle, page address and command.
    /// </summary>
    internal class CatcherJsonDataObject
    {
        public string uid { get; set; }

        public string handle { get; set; }

        public string url { get; set; }

        public CommandJsonDataObject cmd { get; set; }
    }
}
