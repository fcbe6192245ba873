// Base of the stand-ins for the JSON web services that src/ calls through IJsonWebClient (the
// address-validation utility service and the REST ticketing and booking service): a plain HTTP
// server on 127.0.0.1 that reads each request's JSON body, answers one request at a time, and
// writes the answer as JSON; an unknown path gets 404, a request it cannot read 500.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Web.Script.Serialization;

namespace Calrevel.Rest.StandIn
{
    public abstract class JsonServerStandIn : LoopbackServer
    {
        protected JsonServerStandIn(int port)
            : base(port)
        {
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

        /// <summary>
        /// One request at a time: the listener waits for each answer before it takes the next.
        /// </summary>
        protected override void Handle(HttpListenerContext context)
        {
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
