namespace Connections
{
    /// <summary>
    /// Marks a listener of a connection.
    /// </summary>
    internal interface IConnectionListener
    {
    }
}
