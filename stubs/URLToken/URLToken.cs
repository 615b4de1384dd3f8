// Stands in for URLToken of the URL-token library: a download path signed for a time window, so
// that a download server sharing the secret accepts it until the window ends. The token is
// "<expiry>_<MD5 of secret, path, extract and expiry>", expiry in Unix seconds.
using System;
using System.Security.Cryptography;
using System.Text;

public class URLToken
{
    private readonly string m_url;
    private readonly long m_window;
    private readonly string m_salt;
    private readonly string m_extract;
    private readonly long m_time;
    private readonly string m_param;

    /// <param name="url">The path to sign, e.g. "/maps/a.img".</param>
    /// <param name="window">Seconds the signed URL stays valid.</param>
    /// <param name="salt">The secret shared with the download server.</param>
    /// <param name="extract">Extra text signed with the path (may be empty).</param>
    /// <param name="time">Start of the window in Unix seconds; 0 means now.</param>
    /// <param name="param">Name of the query parameter that carries the token.</param>
    public URLToken(string url, long window, string salt, string extract, long time, string param)
    {
        m_url = url ?? string.Empty;
        m_window = window;
        m_salt = salt ?? string.Empty;
        m_extract = extract ?? string.Empty;
        m_time = time;
        m_param = param;
    }

    /// <summary>
    /// The URL with the token added as the query parameter param.
    /// </summary>
    public string AuthUrl
    {
        get
        {
            long start = m_time > 0 ? m_time : (long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
            long expiry = start + m_window;
            string token = string.Format("{0}_{1}", expiry, Md5Hex(m_salt + m_url + m_extract + expiry));
            return string.Format("{0}{1}{2}={3}", m_url, m_url.Contains("?") ? "&" : "?", m_param, token);
        }
    }

    private static string Md5Hex(string text)
    {
        using (MD5 md5 = MD5.Create())
        {
            byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(text));
            return BitConverter.ToString(hash).Replace("-", string.Empty).ToLowerInvariant();
        }
    }
}
