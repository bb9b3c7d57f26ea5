namespace L8aad1BarbY4uG45PjB
{
    /// <summary>
    /// Receives the data that a connection reads.
    /// </summary>
    internal interface IDataReceiver
    {
        void OnDataReceived(byte[] data);
    }
}
