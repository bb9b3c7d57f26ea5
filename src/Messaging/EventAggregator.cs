namespace Messaging
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Passes published events to the subscribers of their type.
    /// </summary>
    internal class EventAggregator
    {
        /// <summary>
        /// The subscribers by event type.
        /// </summary>
        private readonly Dictionary<Type, List<Delegate>> subscribers = new Dictionary<Type, List<Delegate>>();

        /// <summary>
        /// Subscribes to events of type T.
        /// </summary>
        public void Subscribe<T>(Action<T> action)
        {
            lock (this.subscribers)
            {
                List<Delegate> list;
                if (!this.subscribers.TryGetValue(typeof(T), out list))
                {
                    list = new List<Delegate>();
                    this.subscribers.Add(typeof(T), list);
                }

                list.Add(action);
            }
        }

        /// <summary>
        /// Removes a subscription; an equal delegate removes it.
        /// </summary>
        public void Unsubscribe<T>(Action<T> action)
        {
            lock (this.subscribers)
            {
                List<Delegate> list;
                if (this.subscribers.TryGetValue(typeof(T), out list))
                {
                    list.Remove(action);
                }
            }
        }

        /// <summary>
        /// Calls the subscribers of type T with the event.
        /// </summary>
        public void Publish<T>(T e)
        {
            Delegate[] actions;
            lock (this.subscribers)
            {
                List<Delegate> list;
                actions = this.subscribers.TryGetValue(typeof(T), out list) ? list.ToArray() : new Delegate[0];
            }

            foreach (Action<T> action in actions)
            {
                action(e);
            }
        }
    }
}
