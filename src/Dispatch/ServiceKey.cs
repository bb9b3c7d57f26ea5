namespace Dispatch
{
    /// <summary>
    /// The names that services are registered under.
    /// </summary>
    internal enum ServiceKey
    {
        ForwardedHandReader
    }
}
