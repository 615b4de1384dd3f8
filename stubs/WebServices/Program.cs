// Stand-in for the maker's web services, which cannot be reached from here: the protobuf update
// API, the upload settings, the account, sign-on and sync services signed with OAuth 1.0, the
// download hosts and the app store. One server on this machine only (loopback) plays them all,
// over http and https (a self-signed certificate for localhost), answering from a data folder.
//
// Usage: mono WebServices.exe --data DIR [--http-port N] [--https-port N] [--cert FILE.pfx]
//   DIR may also come from WEBSERVICES_DATA. Port 0 (the default) takes a free port. The
//   certificate defaults to $WEBSERVICES_CERT_DIR/localhost.pfx, or bin/cert/localhost.pfx beside
//   the project; trust.sh makes it and makes Mono trust it. When listening, the server prints the
//   settings that point the service at it (export lines), then "READY".
//
// Data folder layout (all optional; JSON property names are not case-sensitive):
//   units/<unitId>.json      a unit the servers know: model part number, serial number, graphic,
//                            manuals, its software updates (part number, version "4.30", file)
//                            and map updates (part number, version, contents with their files,
//                            computer-install files, files to remove), upload data types,
//                            notifications, ephemeris file. See Models.cs (UnitData).
//   files/…                  what the download hosts serve at /files/…; sizes and MD5s handed
//                            out are computed from these files. files/dlm/… is served at /dlm/…
//                            too: files/dlm/temp.tmp is the bandwidth test file.
//   application-updates.json [{applicationName, version, file, isRequired, canInstallSilently}]
//   notifications.json       [{title, message, type, level, linkText, linkUrl}] for everyone
//   garage.json              [{id, contentType, displayName, description, file, previewImages, …}]
//   apps.json                the app store: [{appId, name, developerName, type, icon,
//                            versions: [{internalVersionNumber, versionName, file, permissions}]}]
//   accounts.json            consumers {key: secret} (made at start if none), accounts, and the
//                            tickets, tokens and web tokens handed out (written by the server)
//   devices/<unitId>.json    registration, status, language, wifi, messages waiting for the
//                            unit's sync ({messageType, messageName, deviceXmlDataType, file}),
//                            contacts, map activations, upload records (written by the server)
//   settings/<unitId>.fit, settings/sport-<name>.fit   settings files pushed to ANT units
//   uploads/<unitId>/<id>_<dataType>.fit   files units uploaded (kept)
//   uploads/logs/<time>-<kind>.zip + .json error reports and their logs (kept)
//   events/sync.jsonl, events/analytic.jsonl   sync and analytic events (kept)
// data-sample/ beside this file is a small example folder; copy it before use, as the server
// writes into its data folder.
//
// Paths served (http and https alike):
//   POST /Rce/ProtobufApi/<Service>/<Method>                       ProtobufApi.cs
//   GET  /UploadConfigurationService/UnitUploadSettings/<unitId>   DeviceApi.cs
//   GET  /files/<path>, /dlm/<path>, /manifests/<unitId>/<update>/<content|computer>.xml   FileHost.cs, ProtobufApi.cs
//   /sso/…, /connect/…, /oauth-service/…, /user-service-1.0/…, /userprofile-service/…   AccountApi.cs
//   /device-service/…, /activity-search-service-1.2/…, /upload-service/…, /wellness-service/…   DeviceApi.cs
//   /appstore/…                                                    AppStoreApi.cs
// Sign-in for a test: POST /sso/signin with form username=NAME (service=URL optional) and
// "Accept: application/json" answers {ticket, service, userId}; the service's GetOAuthToken(service,
// ticket) then gets the account's token. DORLEREN_CONNECT_UPLOAD_URL is best left unset: the upload
// settings name a URL per unit; set, every upload lands under uploads/0/.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Threading;

namespace Dorleren.Cartography.Stubs.WebServices
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            string data = Environment.GetEnvironmentVariable("WEBSERVICES_DATA");
            string cert = null;
            int httpPort = 0, httpsPort = 0;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--data":
                        data = args[i + 1];
                        break;
                    case "--http-port":
                        httpPort = int.Parse(args[i + 1], CultureInfo.InvariantCulture);
                        break;
                    case "--https-port":
                        httpsPort = int.Parse(args[i + 1], CultureInfo.InvariantCulture);
                        break;
                    case "--cert":
                        cert = args[i + 1];
                        break;
                    default:
                        Console.Error.WriteLine("Unknown option {0}", args[i]);
                        return 2;
                }
            }

            if (string.IsNullOrEmpty(data))
            {
                Console.Error.WriteLine("Usage: WebServices.exe --data DIR [--http-port N] [--https-port N] [--cert FILE.pfx]");
                return 2;
            }

            var store = new DataStore(data);
            var certDir = Environment.GetEnvironmentVariable("WEBSERVICES_CERT_DIR");
            cert = cert ?? Path.Combine(string.IsNullOrEmpty(certDir) ? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "cert") : certDir, "localhost.pfx");
            if (!File.Exists(cert))
            {
                Console.Error.WriteLine("No certificate at {0}; trust.sh makes one.", cert);
                return 2;
            }

            var accounts = new AccountApi(store);
            var devices = new DeviceApi(store, accounts);
            var protobuf = new ProtobufApi(store);
            var appStore = new AppStoreApi(store, accounts, devices);
            Func<HttpRequest, HttpResponse> route = request =>
            {
                var path = request.Path;
                if (path.StartsWith("/Rce/ProtobufApi/", StringComparison.Ordinal))
                {
                    return protobuf.Handle(request, path.Substring("/Rce/ProtobufApi/".Length));
                }

                if (path.StartsWith("/files/", StringComparison.Ordinal))
                {
                    return FileHost.Serve(request, store.ServedFile(path.Substring("/files/".Length)));
                }

                if (path.StartsWith("/dlm/", StringComparison.Ordinal))
                {
                    return FileHost.Serve(request, store.ServedFile(path.Substring(1)));
                }

                var segments = path.Trim('/').Split('/');
                long unitId;
                if (segments[0] == "manifests" && segments.Length == 4 && long.TryParse(segments[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out unitId))
                {
                    return protobuf.Manifest(unitId, segments[2], Path.GetFileNameWithoutExtension(segments[3]));
                }

                if (path.StartsWith("/appstore/", StringComparison.Ordinal))
                {
                    return appStore.Handle(request, path.Substring("/appstore/".Length)) ?? HttpResponse.NotFound("Store path " + path);
                }

                return accounts.Handle(request, path) ?? devices.Handle(request, path) ?? HttpResponse.NotFound("Path " + path);
            };

            var server = new HttpServer(route, new X509Certificate2(cert, string.Empty, X509KeyStorageFlags.Exportable));
            httpPort = server.Listen(httpPort, false);
            httpsPort = server.Listen(httpsPort, true);
            store.HttpBase = string.Format(CultureInfo.InvariantCulture, "http://127.0.0.1:{0}", httpPort);

            // The service signs with the first consumer; a data folder without one gets one.
            var known = store.Accounts();
            if (known.Consumers.Count == 0)
            {
                known.Consumers["express-" + DataStore.NewSecret().Substring(0, 8)] = DataStore.NewSecret();
                store.Save(known);
            }

            var consumer = known.Consumers.First().Key;
            var secret = known.Consumers.First().Value;

            Console.WriteLine("export DORLEREN_OMT_BASE_URL=https://localhost:{0}", httpsPort);
            Console.WriteLine("export DORLEREN_SYNC_BASE_URL={0}/", store.HttpBase);
            Console.WriteLine("export DORLEREN_CONNECT_BASE_URL={0}/connect/", store.HttpBase);
            Console.WriteLine("export DORLEREN_CONNECTIQ_STORE_URL={0}/appstore/", store.HttpBase);
            Console.WriteLine("export DORLEREN_SSO_BASE_URL={0}/sso/", store.HttpBase);
            Console.WriteLine("export DORLEREN_BANDWIDTH_TEST_URL={0}/dlm/temp.tmp", store.HttpBase);
            Console.WriteLine("export DORLEREN_OAUTH_CONSUMER_KEY={0}", consumer);
            Console.WriteLine("export DORLEREN_OAUTH_CONSUMER_SECRET={0}", secret);
            Console.WriteLine("READY data={0}", store.Root);
            Console.Out.Flush();

            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
