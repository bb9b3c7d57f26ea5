namespace vC8ykD7DtCY8fhvHnVl
{
    /// <summary>
    /// Marks a listener of a connection.
    /// </summary>
    internal interface IConnectionListener
    {
    }
}
