namespace PLNe4MqcZ3RdXrIRNa8
{
    /// <summary>
    /// A listener that is initialized before messages reach it.
    /// </summary>
    internal interface IMessageListener
    {
        void Initialize(Context.IInitContext context);
    }
}
