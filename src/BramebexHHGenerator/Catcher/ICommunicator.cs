namespace BramebexHHGenerator.Catcher
{
    /// <summary>
    /// The link between the program and the web client.
    /// </summary>
    internal interface ICommunicator
    {
    }
}
