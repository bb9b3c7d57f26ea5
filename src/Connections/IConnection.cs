namespace Connections
{
    using System;

    internal interface IConnection : IDisposable
    {
        [System.Runtime.CompilerServices.SpecialName]
        void AddDisconnected(EventHandler handler);
        [System.Runtime.CompilerServices.SpecialName]
        void RemoveDisconnected(EventHandler handler);
        [System.Runtime.CompilerServices.SpecialName]
        bool IsConnected();
        void Connect();
        void Disconnect();
    }
}
