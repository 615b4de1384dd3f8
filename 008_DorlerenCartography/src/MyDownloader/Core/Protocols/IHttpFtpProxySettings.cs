/*
 * Proxy settings shared by HTTP and FTP transfers: whether to use one, its address, port,
 * credentials and local bypass.
 */
namespace Dorleren.Cartography.MyDownloader.Core.Protocols
{
    public interface IHttpFtpProxySettings
    {
        string ProxyAddress { get; set; }
        string ProxyUserName { get; set; }
        string ProxyPassword { get; set; }
        string ProxyDomain { get; set; }

        bool UseProxy { get; set; }
        bool ProxyByPassOnLocal { get; set; }

        int ProxyPort { get; set; }
    }
}
