using System;
using System.Collections.Generic;
using System.IO;

namespace Dorleren.Cartography.MapUpdate.Client.Core.DataClasses
{
    /// <summary>
    /// One file of a download manifest: where it comes from (SourceUrl), where it goes (BasePath
    /// and RelativeDLPath, giving PathToFile) and how it is checked (MD5, Size). An instance also
    /// serves as the equality comparer of such elements: two are equal when they name the same
    /// source for the same place, whatever their checksums.
    /// </summary>
    public class DownloadManifestElement : IEqualityComparer<DownloadManifestElement>
    {
        public string BasePath { get; set; }

        public string RelativeDLPath { get; set; }

        public string SourceUrl { get; set; }

        public string MD5 { get; set; }

        public long Size { get; set; }

        /// <summary>
        /// The local file: the source's file name under RelativeDLPath under BasePath.
        /// </summary>
        public string PathToFile
        {
            get { return Utilities.GetLocalFilePath(BasePath, RelativeDLPath ?? string.Empty, Path.GetFileName(SourceUrl)); }
        }

        public bool Equals(DownloadManifestElement x, DownloadManifestElement y)
        {
            if (ReferenceEquals(x, y))
            {
                return true;
            }
            if (x == null || y == null)
            {
                return false;
            }
            return string.Equals(x.SourceUrl, y.SourceUrl, StringComparison.OrdinalIgnoreCase)
                && string.Equals(x.RelativeDLPath ?? string.Empty, y.RelativeDLPath ?? string.Empty, StringComparison.OrdinalIgnoreCase)
                && string.Equals(x.BasePath, y.BasePath, StringComparison.OrdinalIgnoreCase);
        }

        public int GetHashCode(DownloadManifestElement obj)
        {
            return obj == null || obj.SourceUrl == null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(obj.SourceUrl);
        }
    }
}
