// Base of the stand-ins for the JSON web services that src/ calls through IJsonWebClient (the
// address-validation utility service and the REST ticketing and booking service): a plain HTTP
// server on 127.0.0.1 that reads each request's JSON body, answers one request at a time, and
// writes the answer as JSON; an unknown path gets 404, a request it cannot read 500.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;

namespace Calrevel.Rest.StandIn
{
    public abstract class JsonServerStandIn
    {
        private readonly HttpListener _listener = new HttpListener();

        /// <summary>
        /// Port 0 takes a free port, so that starts side by side do not collide.
        /// </summary>
        protected JsonServerStandIn(int port)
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

        /// <summary>
        /// The answer to the request at the path (without its leading slash); null when the path
        /// and method are unknown.
        /// </summary>
        protected abstract object Answer(string method, string path, IDictionary<string, object> request);

        protected static string Text(IDictionary<string, object> values, string name)
        {
            object value;
            return values != null && values.TryGetValue(name, out value) && value != null ? Convert.ToString(value).Trim() : "";
        }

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
                var serializer = new JavaScriptSerializer();
                object answer;
                try
                {
                    var body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                    answer = Answer(context.Request.HttpMethod, context.Request.Url.AbsolutePath.Trim('/'),
                        serializer.DeserializeObject(body) as IDictionary<string, object> ?? new Dictionary<string, object>());
                    context.Response.StatusCode = answer == null ? 404 : 200;
                }
                catch (Exception e)
                {
                    context.Response.StatusCode = 500;
                    answer = e.Message;
                }
                var bytes = Encoding.UTF8.GetBytes(serializer.Serialize(answer));
                context.Response.ContentType = "application/json; charset=utf-8";
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }
    }
}
