
namespace Dorleren.Cartography.MapUpdate.CoreService.Download
{
    /// <exclude/>
    internal delegate void BandwidthCalculatedEventHandler(object sender, double bandwidth);

    #region Section: Enumerated types

    /// <summary>
    /// Describes the download type used for a new update package
    /// </summary>
    public enum CoreDownloadLocation
    {
        /// <summary>
        /// Download the package to a temporary location on the disk
        /// </summary>
        Temp,

        /// <summary>
        /// Download the package to the program data folder
        /// </summary>
        ProgramData,

        /// <summary>
        /// Download the package to the location specified by the CustomLocation property
        /// </summary>
        Custom
    }
    #endregion

}
