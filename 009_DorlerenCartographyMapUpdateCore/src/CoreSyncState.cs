namespace Dorleren.Cartography.MapUpdate.CoreLibrary
{
    /// <summary>
    /// Specifies known device synchronization states
    /// </summary>
    public enum CoreSyncState : int
    {
        /// <summary>
        /// From Preparing to Finished, values follow the order of the sync steps, so a higher
        /// value means a later step.
        /// </summary>
        Preparing     = 0, // computer uploads device changes and downloads actions to be completed
        Transferring  = 1, // computer transfers update payload to device
        Finalizing    = 2, // device writes payload and commits changes, computer sends ack to service and checks for completion of the payload
        Finished      = 3,
        NA            = 4,
        Failed        = 5
    }
}
