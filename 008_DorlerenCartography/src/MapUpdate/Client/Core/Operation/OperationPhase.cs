namespace Dorleren.Cartography.MapUpdate.Client.Core.Operation
{
   /// <summary>
   /// The phases that can occur as a device operation executes.
   /// </summary>
   public enum OperationPhase
   {
      /// <summary>
      /// Indicates that the operation has not started executing.
      /// </summary>
      NotStarted,

      /// <summary>
      /// Indicates that the operation is performing some preliminary tasks needed
      /// before the device is activated.
      /// </summary>
      Preparing,

      /// <summary>
      /// Indicates that the operation is sending one or more activation-dependent
      /// commands to the device.
      /// </summary>
      Activating,

      /// <summary>
      /// Indicates that the operation is backing up the device and checking the 
      /// backup for errors.
      /// </summary>
      Backup,

      /// <summary>
      /// Indicates that the operation is copying files to the device.
      /// </summary>
      Copying,

      /// <summary>
      /// Indicates that the operation is verifying the copied files and performing
      /// any procedures necessary to complete the operation.
      /// </summary>
      Finalizing,

      /// <summary>
      /// Indicates that the operation has completed successfully.
      /// </summary>
      Succeeded,

      /// <summary>
      /// Indicates that the operation has failed.
      /// </summary>
      Failed,

      /// <summary>
      /// Indicates that the operation was cancelled before completion.
      /// </summary>
      Canceled,

      /// <summary>
      /// Phases the client's views and converters name; no operation sets them.
      /// </summary>
      WaitCheckForUpdates,
      CheckForUpdates,
      PartialUpdateUserApproval,
      WaitPartialUpdateUserApproval,

      /// <summary>
      /// Names the client's views and converters use for the phases above.
      /// </summary>
      AnnounceMapDownload = Activating,
      Download = Preparing,
      Counting = Preparing,
      Search = Preparing
   }
}
