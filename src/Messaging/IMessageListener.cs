namespace Messaging
{
    /// <summary>
    /// A listener that is initialized before messages reach it.
    /// </summary>
    internal interface IMessageListener
    {
        void Initialize(Context.IInitContext context);
    }
}
