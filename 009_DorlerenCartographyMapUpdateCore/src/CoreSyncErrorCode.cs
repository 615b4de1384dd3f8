/*
 * Lists sync error codes with explicit numbers zero to six.
 */
namespace Dorleren.Cartography.MapUpdate.CoreLibrary
{
    /// <summary>
    /// Specifies known sync error codes
    /// </summary>
    public enum CoreSyncErrorCode : int
    {
        /// <summary>
        /// Zero is the enum's default value, so an unset code reads as None.
        /// </summary>
        None                = 0,
        Generic             = 1,
        Network             = 2,
        AntDeviceNotFound   = 3,
        NoAntStick          = 4,
        TrackerConflict     = 5,
        PartialFailure      = 6
    }
}
