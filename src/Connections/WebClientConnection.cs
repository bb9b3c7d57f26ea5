namespace Connections
{
    using System;
    using System.IO;
    using System.Net;
    using System.Threading;

    /// <summary>
    /// Listens on loopback for the messages that the web client forwards and hands each request
    /// body to the receiver.
    /// </summary>
    internal class WebClientConnection : IConnection, BramebexHHGenerator.Catcher.ICommunicator
    {
        /// <summary>
        /// Takes each request body.
        /// </summary>
        private readonly IDataReceiver receiver;

        /// <summary>
        /// The loopback port.
        /// </summary>
        private readonly int port;

        /// <summary>
        /// The listener while connected.
        /// </summary>
        private HttpListener listener;

        private EventHandler disconnected;

        public WebClientConnection(IDataReceiver receiver, int port)
        {
            this.receiver = receiver;
            this.port = port;
        }

        public void AddDisconnected(EventHandler handler)
        {
            this.disconnected += handler;
        }

        public void RemoveDisconnected(EventHandler handler)
        {
            this.disconnected -= handler;
        }

        public bool IsConnected()
        {
            return this.listener != null && this.listener.IsListening;
        }

        public void Connect()
        {
            HttpListener l = new HttpListener();
            l.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", this.port));
            l.Start();
            this.listener = l;
            new Thread(() => this.Listen(l)) { IsBackground = true }.Start();
        }

        public void Disconnect()
        {
            if (this.listener == null)
            {
                return;
            }

            this.listener.Close();
            this.listener = null;
            this.disconnected?.Invoke(this, EventArgs.Empty);
        }

        public void Dispose()
        {
            this.Disconnect();
        }

        /// <summary>
        /// Hands the body of each request to the receiver, one at a time and in order.
        /// </summary>
        private void Listen(HttpListener l)
        {
            while (l.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = l.GetContext();
                }
                catch (Exception)
                {
                    // Close ends the wait for the next request.
                    return;
                }

                using (MemoryStream body = new MemoryStream())
                {
                    context.Request.InputStream.CopyTo(body);
                    this.receiver.OnDataReceived(body.ToArray());
                }

                context.Response.Close();
            }
        }
    }
}
