namespace Messaging
{
    using System;

    /// <summary>
    /// Names the event that a class stands for.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    internal sealed class EventName : Attribute
    {
        public EventName(string name)
        {
            this.Name = name;
        }

        public string Name { get; }
    }
}
