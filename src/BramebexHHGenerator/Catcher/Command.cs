namespace BramebexHHGenerator.Catcher
{
    /// <summary>
    /// One step of a hand: its code, hand number and command object.
    /// </summary>
    internal class Command
    {
        public int CommandCode { get; set; }

        public CommandCodeEnum CommandCodeEnum { get; set; }

        public uint HandNumber { get; set; }

        public object CommandObject { get; set; }
    }
}
