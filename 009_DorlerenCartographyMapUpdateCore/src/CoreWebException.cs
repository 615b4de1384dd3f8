/*
 * Wraps a failed remote call as a CoreException that also carries the HTTP status and three
 * server-side error strings. These four values travel by every route the base class supports:
 * binary serialization through GetObjectData and the protected constructor, XML through Serialize
 * and Deserialize, and log output through Log. Each override calls the base first and then appends
 * its own four values, so the base part always comes before them.
 */
using System;
using System.Net;
using System.Runtime.Serialization;
using System.Security.Permissions;
using System.Xml.Linq;
using Dorleren.Cartography.MapUpdate.GLib;
using Dorleren.Cartography.MapUpdate.GLib.Logging;

namespace Dorleren.Cartography.MapUpdate.CoreLibrary
{
    /// <summary>
    /// A failed call to a remote server. HttpStatusCode is the HTTP status of the reply, or 0 when
    /// no reply arrived (the cause, e.g. a SocketException, is then the InnerException). Status 555
    /// carries the server's own error text in the three Server/Custom members.
    /// </summary>
    [Serializable]
    public class CoreWebException : CoreException
    {
        public int HttpStatusCode { get; set; }

        public string CustomServerMessage { get; set; }

        public string ServerExceptionMessage { get; set; }

        public string ServerExceptionType { get; set; }

        public CoreWebException(WebException exception)
            : base(exception)
        {
            // A null exception and a response that is not an HttpWebResponse both give status 0,
            // the same as when no reply arrived.
            var response = exception == null ? null : exception.Response as HttpWebResponse;
            HttpStatusCode = response == null ? 0 : (int)response.StatusCode;
            // In every constructor the three strings start empty rather than null.
            CustomServerMessage = string.Empty;
            ServerExceptionMessage = string.Empty;
            ServerExceptionType = string.Empty;
        }

        public CoreWebException(string message)
            : base(typeof(CoreWebException).Name, message)
        {
            // A message-only exception has no reply, so its status is 0.
            HttpStatusCode = 0;
            CustomServerMessage = string.Empty;
            ServerExceptionMessage = string.Empty;
            ServerExceptionType = string.Empty;
        }

        protected CoreWebException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Under Mono a client reads any fault as the first fault type the operation declares,
            // so a CoreException may arrive here without the four values; they then keep defaults.
            CustomServerMessage = string.Empty;
            ServerExceptionMessage = string.Empty;
            ServerExceptionType = string.Empty;
            // Scans the entries for HttpStatusCode and reads the four values only when that key
            // exists, because GetInt32 and GetString throw SerializationException for a missing
            // key. When the key is present, the other three keys are expected as well.
            foreach (SerializationEntry entry in info)
            {
                if (entry.Name != "HttpStatusCode")
                    continue;
                HttpStatusCode = info.GetInt32("HttpStatusCode");
                CustomServerMessage = info.GetString("CustomServerMessage");
                ServerExceptionMessage = info.GetString("ServerExceptionMessage");
                ServerExceptionType = info.GetString("ServerExceptionType");
            }
        }

        [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Base data goes in first; the four key names here must match the ones the protected
            // constructor reads.
            base.GetObjectData(info, context);
            info.AddValue("HttpStatusCode", HttpStatusCode);
            info.AddValue("CustomServerMessage", CustomServerMessage, typeof(string));
            info.AddValue("ServerExceptionMessage", ServerExceptionMessage, typeof(string));
            info.AddValue("ServerExceptionType", ServerExceptionType, typeof(string));
        }

        public override XElement Serialize(string elementName)
        {
            // Adds the four elements to the element the base class built; Deserialize reads them
            // back by these same names.
            return base.Serialize(elementName)
                .AddElement("HttpStatusCode", HttpStatusCode)
                .AddElement("CustomServerMessage", CustomServerMessage)
                .AddElement("ServerExceptionMessage", ServerExceptionMessage)
                .AddElement("ServerExceptionType", ServerExceptionType);
        }

        public override void Deserialize(XElement xml)
        {
            // Restores the base fields first, then reads the four values by name; a name changed
            // here must also be changed in Serialize.
            base.Deserialize(xml);
            HttpStatusCode = xml.ParseElementAnyNS<int>("HttpStatusCode");
            CustomServerMessage = xml.ParseElementAnyNS<string>("CustomServerMessage");
            ServerExceptionMessage = xml.ParseElementAnyNS<string>("ServerExceptionMessage");
            ServerExceptionType = xml.ParseElementAnyNS<string>("ServerExceptionType");
        }

        public override void Log(GLogWriter writer)
        {
            // Base log entries come first, then the four values under their property names.
            base.Log(writer);
            writer.Log(HttpStatusCode, "HttpStatusCode");
            writer.Log(CustomServerMessage, "CustomServerMessage");
            writer.Log(ServerExceptionMessage, "ServerExceptionMessage");
            writer.Log(ServerExceptionType, "ServerExceptionType");
        }
    }
}
