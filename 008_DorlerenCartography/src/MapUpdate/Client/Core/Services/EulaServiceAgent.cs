/*
 * Tracks which EULA texts the user has accepted and downloads EULA text from a list of URLs.
 * Acceptance lives only in an in-memory set, so GetNewEulas filters against what AcceptEulas added
 * during this instance's lifetime. DownloadEulas fetches each distinct URL and decodes it with
 * code page 1252. It returns one string per successful download and logs and skips failed URLs, so
 * the result can be shorter than the input.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

using Dorleren.Cartography.MapUpdate.GLib.Logging;

namespace Dorleren.Cartography.MapUpdate.Client.Core.Services
{
    /// <summary>
    /// Agent that coordinates the retrieval of new EULAs from the server and
    /// recording the acknowledgement of such EULAs by the user.
    /// </summary>
    public class EulaServiceAgent : IEulaServiceAgent
    {
        /// <summary>
        /// Keys are the exact EULA strings compared with the default ordinal, case-sensitive string
        /// comparer, so text that differs by one character counts as a new EULA.
        /// </summary>
        private readonly HashSet<string> m_agreedEulas = new HashSet<string>();

        /// <summary>
        /// Filter down to the EULAs that are new to the user.
        /// </summary>
        /// <param name="eulas">EULAs to filter.</param>
        /// <returns>Filtered list of EULAs.</returns>
        public IEnumerable<string> GetNewEulas(IEnumerable<string> eulas)
        {
            // The query is deferred and runs when enumerated, so EULAs accepted after this call
            // but before enumeration are already filtered out.
            return eulas.Where(eula => !m_agreedEulas.Contains(eula));
        }

        /// <summary>
        /// Acknowledge the specified EULAs.
        /// </summary>
        /// <param name="eulas">EULAs to acknowledge.</param>
        public void AcceptEulas(IEnumerable<string> eulas)
        {
            foreach (string eula in eulas)
            {
                m_agreedEulas.Add(eula);
            }
        }

        /// <summary>
        /// Retrieve the EULAs from their canonical sources on the internet.
        /// </summary>
        /// <param name="urls">URLS to download from.</param>
        /// <returns>Downloaded EULA text.</returns>
        public List<string> DownloadEulas(List<string> urls)
        {
            var eulaStringBuilder = new StringBuilder();
            var downloadedEulas = new List<string>();
            // Duplicate URLs, by exact string match, are fetched only once.
            foreach (string url in urls.Distinct())
            {
                try
                {
                    // EULA's are in a windows code page...
                    Encoding encoding = Encoding.GetEncoding(1252);
                    WebRequest eulaDownload = WebRequest.Create(url);
                    // A Timeout of -1 means the request waits without limit for the response.
                    eulaDownload.Timeout = -1;
                    WebResponse eulaResponse = eulaDownload.GetResponse();
                    using (Stream eulaStream = eulaResponse.GetResponseStream())
                    using (var textReader = new StreamReader(eulaStream, encoding))
                    {
                        string nxtline;
                        do
                        {
                            // The loop appends once more after ReadLine returns null, and
                            // AppendLine(null) adds only a line terminator, so every downloaded
                            // text ends with one extra empty line.
                            nxtline = textReader.ReadLine();
                            eulaStringBuilder.AppendLine(nxtline);
                        }
                        while (null != nxtline);
                    }
                    downloadedEulas.Add(eulaStringBuilder.ToString());
                    // The builder is reused across URLs and is emptied after each successful add,
                    // so the next URL starts from an empty buffer.
                    eulaStringBuilder.Clear();
                }
                catch (Exception ex)
                {
                    // Any failure while creating, sending or reading the request only logs and
                    // moves on to the next URL.
                    GLog.Warning("Unable to retrieve EULA from {0}", url);
                    GLog.Warning(ex);
                }
            }
            return downloadedEulas;
        }
    }
}
