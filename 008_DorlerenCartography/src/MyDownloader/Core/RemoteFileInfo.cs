namespace Dorleren.Cartography.MyDownloader.Core
{
    /// <summary>
    /// What the server said about a file when the download connected to it.
    /// </summary>
    public class RemoteFileInfo
    {
        /// <summary>
        /// Size of the whole file in bytes; -1 when the server did not say.
        /// </summary>
        public long FileSize { get; set; }

        /// <summary>
        /// The response headers as received, one per line.
        /// </summary>
        public string FullHeader { get; set; }
    }
}
