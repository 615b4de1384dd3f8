// Stand-in for the maker's web servers: a plain HTTP/1.1 server on this machine only (loopback),
// one listener for http and one for https (TLS with the self-signed localhost certificate that
// start.sh makes). Mono's HttpListener needs its own certificate files for https, so requests are
// read here by hand: request line, headers, a Content-Length or chunked body, keep-alive.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Web;

namespace Dorleren.Cartography.Stubs.WebServices
{
    /// <summary>
    /// One request as read from the wire.
    /// </summary>
    internal sealed class HttpRequest
    {
        public string Method;
        public string Scheme;
        /// <summary>Path as sent, still escaped, without the query.</summary>
        public string RawPath;
        /// <summary>Query as sent, without '?'.</summary>
        public string RawQuery = string.Empty;
        public readonly Dictionary<string, string> Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public byte[] Body = new byte[0];
        public string RemoteAddress;

        public string Path
        {
            get { return Uri.UnescapeDataString(RawPath); }
        }

        public NameValueCollection Query
        {
            get { return HttpUtility.ParseQueryString(RawQuery); }
        }

        public string Header(string name)
        {
            string value;
            return Headers.TryGetValue(name, out value) ? value : null;
        }

        public string BodyText
        {
            get { return Encoding.UTF8.GetString(Body); }
        }

        public NameValueCollection Form
        {
            get { return HttpUtility.ParseQueryString(BodyText); }
        }
    }

    /// <summary>
    /// The answer: a status, headers and either a body or a part of a file.
    /// </summary>
    internal sealed class HttpResponse
    {
        public int Status = 200;
        public string ContentType = "application/octet-stream";
        public readonly Dictionary<string, string> Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public byte[] Body = new byte[0];
        public string FilePath;
        public long FileOffset;
        public long FileLength;

        public static HttpResponse Text(int status, string text, string contentType = "text/plain; charset=utf-8")
        {
            return new HttpResponse { Status = status, ContentType = contentType, Body = Encoding.UTF8.GetBytes(text ?? string.Empty) };
        }

        public static HttpResponse Json(object value, int status = 200)
        {
            return Text(status, Newtonsoft.Json.JsonConvert.SerializeObject(value), "application/json; charset=utf-8");
        }

        public static HttpResponse NotFound(string what)
        {
            return Text(404, what + " not found");
        }
    }

    internal sealed class HttpServer
    {
        private readonly Func<HttpRequest, HttpResponse> m_handler;
        private readonly X509Certificate2 m_certificate;
        private readonly List<TcpListener> m_listeners = new List<TcpListener>();

        public HttpServer(Func<HttpRequest, HttpResponse> handler, X509Certificate2 certificate)
        {
            m_handler = handler;
            m_certificate = certificate;
        }

        /// <summary>
        /// Listens on the loopback address; port 0 takes a free port. Returns the port.
        /// </summary>
        public int Listen(int port, bool https)
        {
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            m_listeners.Add(listener);
            var thread = new Thread(() => AcceptLoop(listener, https)) { IsBackground = true, Name = (https ? "https:" : "http:") + port };
            thread.Start();
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        private void AcceptLoop(TcpListener listener, bool https)
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = listener.AcceptTcpClient();
                }
                catch (SocketException)
                {
                    return;
                }
                catch (ObjectDisposedException)
                {
                    return;
                }

                // A thread per connection: a kept-alive connection waits in a read between requests.
                client.ReceiveTimeout = 120000;
                new Thread(() => Serve(client, https)) { IsBackground = true }.Start();
            }
        }

        private void Serve(TcpClient client, bool https)
        {
            using (client)
            {
                try
                {
                    Stream stream = client.GetStream();
                    if (https)
                    {
                        var ssl = new SslStream(stream, false);
                        ssl.AuthenticateAsServer(m_certificate, false, SslProtocols.Tls12 | SslProtocols.Tls11 | SslProtocols.Tls, false);
                        stream = ssl;
                    }

                    var remote = ((IPEndPoint)client.Client.RemoteEndPoint).Address.ToString();
                    using (stream)
                    {
                        bool keepAlive = true;
                        while (keepAlive)
                        {
                            var request = ReadRequest(stream, https ? "https" : "http");
                            if (request == null)
                            {
                                return;
                            }

                            request.RemoteAddress = remote;
                            // The version on the request line is never read, so the connection
                            // stays open for every request without Connection: close, including
                            // HTTP/1.0 requests, where HTTP/1.0 itself closes by default.
                            keepAlive = !"close".Equals(request.Header("Connection"), StringComparison.OrdinalIgnoreCase);
                            HttpResponse response;
                            try
                            {
                                response = m_handler(request);
                            }
                            catch (Exception ex)
                            {
                                Console.Error.WriteLine("{0} {1}: {2}", request.Method, request.RawPath, ex);
                                response = HttpResponse.Text(500, ex.Message);
                            }

                            Console.WriteLine("{0} {1} {2}://{3}{4} -> {5}", DateTime.Now.ToString("HH:mm:ss", CultureInfo.InvariantCulture),
                                request.Method, request.Scheme, request.Header("Host"), request.RawPath, response.Status);
                            WriteResponse(stream, request, response, keepAlive);
                        }
                    }
                }
                catch (IOException)
                {
                    // The client went away.
                }
                catch (AuthenticationException ex)
                {
                    Console.Error.WriteLine("TLS handshake failed: {0}", ex.Message);
                }
                catch (Exception ex)
                {
                    // A request that cannot be read ends its connection, never the server.
                    Console.Error.WriteLine("Connection dropped: {0}", ex.Message);
                }
            }
        }

        private static string ReadLine(Stream stream)
        {
            var bytes = new List<byte>();
            while (true)
            {
                int b = stream.ReadByte();
                if (b < 0)
                {
                    return bytes.Count == 0 ? null : Encoding.ASCII.GetString(bytes.ToArray());
                }

                if (b == '\n')
                {
                    return Encoding.ASCII.GetString(bytes.ToArray()).TrimEnd('\r');
                }

                bytes.Add((byte)b);
            }
        }

        private static HttpRequest ReadRequest(Stream stream, string scheme)
        {
            string line = ReadLine(stream);
            while (line != null && line.Length == 0)
            {
                line = ReadLine(stream);
            }

            if (line == null)
            {
                return null;
            }

            var parts = line.Split(' ');
            if (parts.Length < 2)
            {
                throw new IOException("Bad request line: " + line);
            }

            var request = new HttpRequest { Method = parts[0].ToUpperInvariant(), Scheme = scheme };
            var target = parts[1];
            if (target.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || target.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            {
                target = new Uri(target).PathAndQuery;
            }

            int question = target.IndexOf('?');
            request.RawPath = question < 0 ? target : target.Substring(0, question);
            request.RawQuery = question < 0 ? string.Empty : target.Substring(question + 1);

            while (!string.IsNullOrEmpty(line = ReadLine(stream)))
            {
                int colon = line.IndexOf(':');
                if (colon > 0)
                {
                    // A header sent more than once keeps only its last value here, where HTTP lets
                    // repeated fields be joined into one comma-separated list.
                    request.Headers[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
                }
            }

            if ("100-continue".Equals(request.Header("Expect"), StringComparison.OrdinalIgnoreCase))
            {
                var cont = Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n");
                stream.Write(cont, 0, cont.Length);
                stream.Flush();
            }

            var body = new MemoryStream();
            if ("chunked".Equals(request.Header("Transfer-Encoding"), StringComparison.OrdinalIgnoreCase))
            {
                while (true)
                {
                    var sizeLine = ReadLine(stream) ?? "0";
                    int size = int.Parse(sizeLine.Split(';')[0].Trim(), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                    if (size == 0)
                    {
                        // Any trailer fields after the last chunk are read and dropped, never
                        // added to Headers.
                        while (!string.IsNullOrEmpty(ReadLine(stream)))
                        {
                        }

                        break;
                    }

                    CopyExactly(stream, body, size);
                    ReadLine(stream);
                }
            }
            else
            {
                long length;
                if (long.TryParse(request.Header("Content-Length"), NumberStyles.Integer, CultureInfo.InvariantCulture, out length) && length > 0)
                {
                    CopyExactly(stream, body, length);
                }
            }

            request.Body = body.ToArray();
            return request;
        }

        private static void CopyExactly(Stream from, Stream to, long count)
        {
            var buffer = new byte[65536];
            while (count > 0)
            {
                int read = from.Read(buffer, 0, (int)Math.Min(buffer.Length, count));
                if (read <= 0)
                {
                    throw new IOException("The body ended early.");
                }

                to.Write(buffer, 0, read);
                count -= read;
            }
        }

        private static string Reason(int status)
        {
            switch (status)
            {
                case 555:
                    return "Custom Server Error";
                default:
                    var reason = HttpWorkerRequest.GetStatusDescription(status);
                    return string.IsNullOrEmpty(reason) ? "Status" : reason;
            }
        }

        private static void WriteResponse(Stream stream, HttpRequest request, HttpResponse response, bool keepAlive)
        {
            long length = response.FilePath != null ? response.FileLength : response.Body.Length;
            var head = new StringBuilder();
            head.AppendFormat(CultureInfo.InvariantCulture, "HTTP/1.1 {0} {1}\r\n", response.Status, Reason(response.Status));
            head.AppendFormat("Content-Type: {0}\r\n", response.ContentType);
            head.AppendFormat(CultureInfo.InvariantCulture, "Content-Length: {0}\r\n", length);
            head.AppendFormat("Connection: {0}\r\n", keepAlive ? "keep-alive" : "close");
            foreach (var header in response.Headers)
            {
                head.AppendFormat("{0}: {1}\r\n", header.Key, header.Value);
            }

            head.Append("\r\n");
            var headBytes = Encoding.ASCII.GetBytes(head.ToString());
            stream.Write(headBytes, 0, headBytes.Length);

            if (request.Method != "HEAD")
            {
                if (response.FilePath != null)
                {
                    using (var file = File.OpenRead(response.FilePath))
                    {
                        file.Position = response.FileOffset;
                        CopyExactly(file, stream, response.FileLength);
                    }
                }
                else
                {
                    stream.Write(response.Body, 0, response.Body.Length);
                }
            }

            stream.Flush();
        }
    }
}
