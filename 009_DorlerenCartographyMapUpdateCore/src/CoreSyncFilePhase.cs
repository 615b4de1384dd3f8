namespace Dorleren.Cartography.MapUpdate.CoreLibrary
{
    /// <summary>
    /// Specifies the phase of sync for a given file (uploading from the device, downloading from activity safe, transferring to the device)
    /// </summary>
    public enum CoreSyncFilePhase : int
    {
        /// <summary>
        /// The phase names the direction of the transfer; values follow sync order starting at
        /// zero.
        /// </summary>
        Upload      = 0, // device to computer
        Download    = 1, // activity safe to computer
        Transfer    = 2, // computer to device
        None        = Upload,
        Copying     = Transfer,
        Proxy       = Download
    }
}
