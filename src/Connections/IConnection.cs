/*
 * Disposable connection contract with connect, disconnect, a status query, and add and remove
 * hooks for disconnect notifications.
 */
namespace Connections
{
    using System;

    internal interface IConnection : IDisposable
    {
        void AddDisconnected(EventHandler handler);
        void RemoveDisconnected(EventHandler handler);
        bool IsConnected();
        void Connect();
        void Disconnect();
    }
}
