/*
 * Holds the proxy choices for HTTP and FTP transfers: whether to use a proxy, its address and
 * port, the credentials and domain, and whether local addresses bypass it.
 */
namespace Dorleren.Cartography.MyDownloader.Core.Protocols
{
    public class HttpFtpProxySettings : IHttpFtpProxySettings
    {
        public string ProxyAddress { get; set; }
        public string ProxyUserName { get; set; }
        public string ProxyPassword { get; set; }
        public string ProxyDomain { get; set; }

        public bool UseProxy { get; set; }
        public bool ProxyByPassOnLocal { get; set; }

        public int ProxyPort { get; set; }
    }
}
