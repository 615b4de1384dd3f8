// Stand-in for the maker's download hosts (CDN): serves the files below the data folder's files/
// at /files/<path> (those below files/dlm/ also at /dlm/<path>, the bandwidth test file), with
// byte ranges so that downloads can resume, and the download manifests of map contents at
// /manifests/<unitId>/<updatePartNumber>/<contentPartNumber or "computer">.xml.
using System;
using System.Globalization;
using System.IO;

namespace Dorleren.Cartography.Stubs.WebServices
{
    internal static class FileHost
    {
        /// <summary>A GET or HEAD of the file, whole or the range asked for ("bytes=N-" or "bytes=N-M").</summary>
        public static HttpResponse Serve(HttpRequest request, string fullPath)
        {
            if (fullPath == null || !File.Exists(fullPath))
            {
                return HttpResponse.NotFound("File " + request.RawPath);
            }

            long length = new FileInfo(fullPath).Length;
            var response = new HttpResponse
            {
                ContentType = ContentTypeOf(fullPath),
                FilePath = fullPath,
                FileOffset = 0,
                FileLength = length,
            };
            response.Headers["Accept-Ranges"] = "bytes";
            response.Headers["Last-Modified"] = File.GetLastWriteTimeUtc(fullPath).ToString("R", CultureInfo.InvariantCulture);

            var range = request.Header("Range");
            if (range != null && range.StartsWith("bytes=", StringComparison.OrdinalIgnoreCase) && !range.Contains(","))
            {
                var bounds = range.Substring(6).Split('-');
                long start, end = length - 1;
                if (bounds[0].Length == 0)
                {
                    // A suffix range: the last N bytes.
                    long suffix;
                    long.TryParse(bounds[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out suffix);
                    start = Math.Max(0, length - suffix);
                }
                else
                {
                    long.TryParse(bounds[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out start);
                    if (bounds.Length > 1 && bounds[1].Length > 0)
                    {
                        long.TryParse(bounds[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out end);
                    }
                }

                if (start >= length)
                {
                    var refused = HttpResponse.Text(416, "Range not satisfiable");
                    refused.Headers["Content-Range"] = "bytes */" + length.ToString(CultureInfo.InvariantCulture);
                    return refused;
                }

                end = Math.Min(end, length - 1);
                response.Status = 206;
                response.FileOffset = start;
                response.FileLength = end - start + 1;
                response.Headers["Content-Range"] = string.Format(CultureInfo.InvariantCulture, "bytes {0}-{1}/{2}", start, end, length);
            }

            return response;
        }

        private static string ContentTypeOf(string path)
        {
            switch (Path.GetExtension(path).ToLowerInvariant())
            {
                case ".xml":
                    return "text/xml";
                case ".json":
                    return "application/json";
                case ".png":
                    return "image/png";
                case ".jpg":
                case ".jpeg":
                    return "image/jpeg";
                case ".pdf":
                    return "application/pdf";
                case ".html":
                    return "text/html";
                default:
                    return "application/octet-stream";
            }
        }
    }
}
