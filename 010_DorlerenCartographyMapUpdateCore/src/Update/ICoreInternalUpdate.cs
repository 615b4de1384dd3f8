using Dorleren.Cartography.MapUpdate.CoreLibrary;

namespace Dorleren.Cartography.MapUpdate.CoreService.Update
{
    /// <summary>
    /// This interface describes required functionality for any type of class that wants to expose a "Start/Done" interface
    /// on CoreService, as well as modify options that affect behavior of that event
    /// </summary>
    internal interface ICoreInternalUpdate
    {
        /// <summary>
        /// Returns the key identifying the event represented by this instance
        /// for example, a unit-id for a map exchange event, or the object id for
        /// a backup event
        /// </summary>
        string Key { get; }

        /// <summary>
        /// Returns true if the event should automatically start on its own
        /// without needing to be triggered separately
        /// <remarks>
        /// We use this to figure out whether we can count on a sortcut to start an event
        /// or whether we need to create our own shortcut/ the user needs to start it
        /// </remarks>
        /// </summary>
        bool ShouldAutoStart { get; }
        
        /// <summary>
        /// Retrieve the current update status DTO
        /// </summary>
        CoreUpdateStatusDto Status { get; }

        /// <summary>
        /// Retrieve the current update options DTO
        /// </summary>
        CoreUpdateOptionsDto Options { get; }

        /// <summary>
        /// Configures the update's options
        /// </summary>
        void SetOptions(CoreUpdateOptionsDto options);

        /// <summary>
        /// Checks the update to see if the present options are valid for the underlying operation.
        /// </summary>
        void ValidateOptions();

        /// <summary>
        /// Returns a DTO of this update to pass to clients.
        /// </summary>
        CoreUpdateDto ToDto();
    }
}
