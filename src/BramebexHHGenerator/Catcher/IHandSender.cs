namespace BramebexHHGenerator.Catcher
{
    /// <summary>
    /// Sends a built hand on.
    /// </summary>
    internal interface IHandSender
    {
        void Send(HandResult result);
    }
}
