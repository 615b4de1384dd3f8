using Dorleren.Cartography.MapUpdate.GLib.IO;
using System.IO;
using System.Net;

namespace Dorleren.Cartography.MapUpdate.GLib.Internet
{
    public static class GWeb
    {
        /// <summary>
        /// Downloads a URL into a file (the folder is created), replacing the file only once the
        /// download is complete. Throws WebException on failure or when timeoutMs passes.
        /// </summary>
        public static void DownloadFile(string url, string path, int timeoutMs)
        {
            var request = WebRequest.Create(url);
            request.Timeout = timeoutMs;
            var httpRequest = request as HttpWebRequest;
            if (httpRequest != null)
            {
                httpRequest.ReadWriteTimeout = timeoutMs;
            }

            GDirectory.EnsureExists(PathType.File, path);
            var temp = path + ".part";
            using (var response = request.GetResponse())
            using (var source = response.GetResponseStream())
            using (var target = File.Create(temp))
            {
                source.CopyTo(target);
            }

            GFile.Delete(path);
            File.Move(temp, path);
        }
    }
}
