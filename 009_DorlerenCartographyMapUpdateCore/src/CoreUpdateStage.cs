namespace Dorleren.Cartography.MapUpdate.CoreLibrary
{
    /// <summary>
    /// Enumeration that describes the update stage
    /// </summary>
    public enum CoreUpdateStage : int
    {
        /// <summary>
        /// Stages are numbered explicitly; Failed sits before Complete, so do not compare them
        /// numerically as progress.
        /// </summary>
        Available = 0,
        Downloading = 1,
        Building = 2,
        Failed = 3,
        Complete = 4,
        Canceled = 5,
        Deleted = 6,
        Done = Failed,
        Delaying = Building,
        Built = 9
    }
}
