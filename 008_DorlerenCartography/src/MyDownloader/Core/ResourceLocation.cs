namespace Dorleren.Cartography.MyDownloader.Core
{
    /// <summary>
    /// Where a download is fetched from: the primary location or one of its mirrors.
    /// </summary>
    public class ResourceLocation
    {
        public string URL { get; set; }

        public static ResourceLocation FromURL(string url)
        {
            return new ResourceLocation { URL = url };
        }

        public override string ToString()
        {
            return URL;
        }
    }
}
