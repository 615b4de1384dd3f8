namespace Dorleren.Cartography.MapUpdate.Client.Core.Operation
{
   #region Using Directives
   using System.Collections.Generic;
   using System.ComponentModel;
   #endregion

   /// <summary>
   /// Defines the members that must be implemented by a class that provides status updates
   /// on the overall progress of a queue of device operations (such as map updates, software
   /// updates, backups, and synchronizations).
   /// </summary>
   public interface IOperationQueueProgress: INotifyPropertyChanged
   {
      /// <summary>
      /// Gets the ID of the device to which this queue is assigned.
      /// </summary>
      /// <value>The unique ID of a device.</value>
      long UnitID { get; }

      /// <summary>
      /// Gets a value indicating whether or not the queue is currently running any
      /// operations.
      /// </summary>
      /// <value><c>true</c> if there are operations in progress; <c>false</c> if all operations
      /// have completed, either successfully, unsuccessfully, or have been canceled.</value>
      bool IsRunning { get; }

      /// <summary>
      /// Gets a value indicating whether a map update is running.
      /// </summary>
      /// <value>
      /// 	<c>true</c> if [is map update running]; otherwise, <c>false</c>.
      /// </value>
      bool IsMapUpdateRunning { get; }

      /// <summary>
      /// Gets a value indicating the overall map update phase of the operation queue.
      /// </summary>
      OperationPhase OverallMapUpdatePhase { get; }

      /// <summary>
      /// Gets the map update barrier.
      /// </summary>
      OperationBarrier OverallMapUpdateBarriers { get; }

      /// <summary>
      /// Gets a value indicating whether a software update is running.
      /// </summary>
      /// <value>
      /// 	<c>true</c> if a software is running; otherwise, <c>false</c>.
      /// </value>
      bool IsSoftwareUpdateRunning { get; }

      /// <summary>
      /// Gets a value indicating whether a backup is running.
      /// </summary>
      /// <value>
      /// 	<c>true</c> if a backup is running; otherwise, <c>false</c>.
      /// </value>
      bool IsBackupRunning { get; }

      /// <summary>
      /// Gets a value indicating whether a sync is running.
      /// </summary>
      /// <value>
      /// 	<c>true</c> if a sync is running; otherwise, <c>false</c>.
      /// </value>
      bool IsSyncRunning { get; }

      /// <summary>
      /// Gets a value indicating the overall software update phase of the operation queue.
      /// </summary>
      OperationPhase OverallSoftwareUpdatePhase { get; }

      /// <summary>
      /// Gets the software update barrier.
      /// </summary>
      OperationBarrier OverallSoftwareUpdateBarriers { get; }

      /// <summary>
      /// Gets a value indicating the overall sync phase of the operation queue.
      /// </summary>
      OperationPhase OverallSyncPhase { get; }

      /// <summary>
      /// Gets a value indicating whether the queue requires user attention (e.g. to provide input or restart).
      /// </summary>
      /// <value>
      /// 	<c>true</c> if the queue being in a state that requires user attention; <c>false</c> otherwise.
      /// </value>
      bool RequiresUserAttention { get; }

      /// <summary>
      /// Gets a set of device operation types that have failed.
      /// </summary>
      HashSet<DeviceOpType> FailedOpTypes { get; }

      /// <summary>
      /// Gets a value indicating whether or not this queue has failed.
      /// </summary>
      /// <value><c>true</c> if one or more operations in the queue have failed; otherwise, 
      /// <c>false</c>.</value>
      bool HasFailed { get; }

      /// <summary>
      /// Gets a value indicating whether or not this queue has succeeded.
      /// </summary>
      /// <value><c>true</c> if all operations required have succeeded; otherwise, 
      /// <c>false</c>.</value>
      bool HasSucceeded { get; }

      /// <summary>
      /// Gets or sets a value indicating whether or not this queue has a tracker conflict.
      /// </summary>
      /// <value><c>true</c> if one or more operations in the queue has a tracker conflict; otherwise, 
      /// <c>false</c>.</value>
      bool HasTrackerConflict { get; set; }

      /// <summary>
      /// Gets the percentage of work that the queue has completed.
      /// </summary>
      /// <value>The completion percentage, as a value between 0.0 and 100.0.</value>
      double PercentComplete { get; }

      /// <summary>
      /// Gets the estimated amount of time remaining before the queue will be empty.
      /// </summary>
      /// <value>The time remaining (estimated), in seconds.</value>
      long TimeRemaining { get; }

      /// <summary>
      /// Gets the number of device operations that this queue has completed, regardless
      /// of whether they succeeded or failed.
      /// </summary>
      int CompletedOperations { get; }

      /// <summary>
      /// Gets the total number of device operations that this queue contains.
      /// </summary>
      int TotalOperations { get; }

      /// <summary>
      /// Gets a value indicating whether or not this queue requires a single device
      /// to be attached and selected in order to execute.
      /// </summary>
      /// <value>If this value is <c>false</c>, the queue can execute both with or without
      /// a device present.</value>
      bool RequiresDevice { get; }

      /// <summary>
      /// Gets a bitmask flag value combining all operation barrier flags that currently
      /// apply to this queue.
      /// </summary>
      OperationBarrier AllOperationBarriers { get; }
   }
}
