using System;
using Dorleren.Cartography.MapUpdate.CoreLibrary;
using Dorleren.Cartography.MapUpdate.CoreService.Update;

namespace Dorleren.Cartography.MapUpdate.CoreService.Download
{
    /// <exclude/>
    internal delegate void DownloadStateChangedEventHandler(object sender, DownloadStatusEventArgs e);

    /// <summary>
    /// Raised with the same event arguments as a state change.
    /// </summary>
    internal delegate void DownloadProgressEventHandler(object sender, DownloadStatusEventArgs e);

    /// <exclude/>
    internal delegate void ManifestDownloaderValidatedEventHandler();

    /// <exclude/>
    internal delegate void ManifestDownloaderProgressEventHandler(long totalKB, long validKB, long transferredKB, double progress, double speedKB, bool hasConnection);

    /// <exclude/>
    internal delegate void ManifestDownloaderCompletedEventHandler(long totalKB, long validKB, long transferredKB, Exception error);


    /// <summary>
    /// A directory that has been downloaded
    /// </summary>
    internal interface ICoreDownloadable
    {
        /// <summary>
        /// Return a pattern of the folder name and a regex pattern which
        /// matches this updatable's content.
        ///
        /// For example, KirkMap intelligent map family will return the following:
        /// 0008929900ED\00F9a5e80900ED.old* for old, inactive folders.
        /// 0008929900ED\X00E03c6b1300ED
        ///
        /// </summary>
        /// <returns></returns>
        string GetFolderPattern();

        /// <summary>
        /// Returns true if the folder the passed full path argument is 
        /// considered an old, inactive folder that should be deleted.
        /// </summary>
        bool IsFolderOld(string fullPath);

        /// <summary>
        /// Unique identifier corresponding to the inactive content folder on the device.
        /// For example, a map may have a folder named 0008929900ED\X00E03c6b1300ED which
        /// stores active updates, and 0008929900ED\00F9a5e80900ES5230.old.1383151579976050
        /// if a backup of a previous version exists.  The KernelLocation should be the folder
        /// containing the active and inactive folders.
        /// 
        /// Contract: must not match to other folders in the storage directory.
        /// </summary>
        string ContentKey { get; }

        /// <summary>
        /// Descriptive information about the download
        /// </summary>
        string Description { get; }

        /// <summary>
        /// The priority of this update.  This will be used to determine the entry in
        /// the queue of the update.
        /// </summary>
        CoreUpdatePriority Priority { get; }

        /// <summary>
        /// Manifest describing the items to download.
        /// </summary>
        CoreManifest DownloadManifest { get; }

        /// <summary>
        /// Current download status reported for this downloadable.
        /// </summary>
        CoreDownloadStatusDto DownloadStatus { get; }

        /// <summary>
        /// Called prior to starting downloads, should set the
        /// completed flag to false, progress to 0.0.
        /// Also should delete any folders associated with the
        /// last install that are no longer present on the manifest.
        /// </summary>
        void PrepareForDownload();

        /// <summary>
        /// Called after the download is complete, this should scan all the downloaded
        /// files for broken files, which need to be redownloaded.
        /// </summary>
        bool VerifyDownload();
    }
}
