using System;
using System.Collections.Generic;
using Dorleren.Cartography.MapUpdate.Client.Core.DataClasses;

namespace Dorleren.Cartography.MapUpdate.Client.Core
{
    /// <summary>
    /// Tells that a CoreDownloader finished: the error that stopped it (null when it succeeded),
    /// the map add-on files downloaded and the build manifest among the files, if any.
    /// </summary>
    public class CoreDownloaderCompletedEventArgs : EventArgs
    {
        public Exception Error { get; set; }

        public List<AdditionsElement> AdditionsFiles { get; set; }

        public string BuildManifestPath { get; set; }
    }
}
