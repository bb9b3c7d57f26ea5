namespace AWfAtxaeCY7bZKpCf1e
{
    /// <summary>
    /// The names that services are registered under.
    /// </summary>
    internal enum ServiceKey
    {
        ForwardedHandReader
    }
}
