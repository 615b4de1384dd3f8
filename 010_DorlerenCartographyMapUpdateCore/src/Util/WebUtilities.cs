/*
 * Builds fixed client-identification headers and a user agent once, in the static constructor,
 * from the calling assembly's file version and the running OS version. CreateRequest copies them
 * onto every new WebRequest it makes. The private constructor blocks instances, so the class is
 * used only through CreateRequest.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Reflection;
using Dorleren.Cartography.MapUpdate.GLib.Logging;
using Dorleren.Cartography.MapUpdate.GLib.Testing;
using System.Net;
using System.Runtime.Serialization.Json;
using System.Security;
using Ionic.Zip;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceModel.Channels;
using Newtonsoft.Json;
using Dorleren.Cartography.MapUpdate.GLib.IO;
using Dorleren.Cartography.MapUpdate.GLib.Internet;

namespace Dorleren.Cartography.MapUpdate.CoreService.Util
{
    public class WebUtilities
    {
        /// <summary>
        /// Common headers to use in all our requests
        /// </summary>
        private static readonly WebHeaderCollection s_standardHeaders;
        /// <summary>
        /// Common user-agent thats gets used (determined by our application version)
        /// </summary>
        private static readonly string s_userAgent;
        
        static WebUtilities()
        {
            var headers = new WebHeaderCollection();
            headers["Dorleren-Client-Name"] = "CoreService";
            
            // The version is taken from the file version resource of the assembly located by
            // GetCallingAssembly.
            var asm = Assembly.GetCallingAssembly();
            var fvi = FileVersionInfo.GetVersionInfo(asm.Location);
            var version =
                string.Format("{0}.{1}.{2}.{3}", fvi.FileMajorPart, fvi.FileMinorPart, fvi.FileBuildPart, fvi.FilePrivatePart);
            headers["Dorleren-Client-Version"] = version;
            headers["Dorleren-Client-Platform"] = "Windows";
            var os = Environment.OSVersion;
            var osver = os.Version;
            // Do not include build since it will always be different for each os update
            var osver_major_minor = (osver.Major * 100) + osver.Minor;
            // Major times 100 plus minor, so Windows 6.1 is sent as 601 and 10.0 as 1000.
            headers["Dorleren-Client-Platform-Version"] = osver_major_minor.ToString();
            var sp =  os.ServicePack;
            // No service pack gives "0", "Service Pack 1" gives "1", and any other text is sent as
            // it is.
            if (string.IsNullOrEmpty(sp))
            {
                sp = "0";
            }
            else if (sp.StartsWith("Service Pack"))
            {
                sp = sp.Substring("Service Pack ".Length);
            }
            headers["Dorleren-Client-Platform-Version-Revision"] = sp;
            s_standardHeaders = headers;

            s_userAgent = string.Format("Dorleren Core Service Win - {0}", version);
        }

        public static WebRequest CreateRequest(string address)
        {
            WebRequest request = HttpWebRequest.Create(address);
            // Copies every name and value from the shared collection into this request's own
            // headers.
            request.Headers.Add(s_standardHeaders);
            // Only HttpWebRequest has a UserAgent property, so requests for other schemes get the
            // headers but no user agent.
            var http = request as HttpWebRequest;
            if (http != null)
            {
                http.UserAgent = s_userAgent;
            }
            return request;
        }

        private WebUtilities()
        {
        }
    }
}
