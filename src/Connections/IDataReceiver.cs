namespace Connections
{
    /// <summary>
    /// Receives the data that a connection reads.
    /// </summary>
    internal interface IDataReceiver
    {
        void OnDataReceived(byte[] data);
    }
}
