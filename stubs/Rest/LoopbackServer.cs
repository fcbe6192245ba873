// Part of the plain stand-in servers (stubs/OData, stubs/Rest): an HTTP listener on 127.0.0.1
// that hands each request to the server that derives from it.
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Calrevel.Rest.StandIn
{
    public abstract class LoopbackServer
    {
        private readonly HttpListener _listener = new HttpListener();

        /// <summary>
        /// Port 0 takes a free port, so that starts side by side do not collide.
        /// </summary>
        protected LoopbackServer(int port)
        {
            if (port == 0)
            {
                var free = new TcpListener(IPAddress.Loopback, 0);
                free.Start();
                port = ((IPEndPoint)free.LocalEndpoint).Port;
                free.Stop();
            }

            BaseUri = new Uri("http://127.0.0.1:" + port + "/");
            _listener.Prefixes.Add(BaseUri.ToString());
        }

        public Uri BaseUri { get; private set; }

        public void Start()
        {
            _listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            _listener.Close();
        }

        protected abstract void Handle(HttpListenerContext context);

        private void Listen()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    // Stop closed the listener.
                    return;
                }

                Handle(context);
            }
        }
    }
}
