#region Using Directives

using System;
using System.Collections.Generic;
using System.ComponentModel;
using Dorleren.Cartography.MapUpdate.Client.Core.LanguagePacks;
using Dorleren.Cartography.MapUpdate.Client.Core.Operation;
using Dorleren.Cartography.MapUpdate.CoreLibrary;

#endregion

namespace Dorleren.Cartography.MapUpdate.Client.Core.Repositories
{
   /// <summary>
   /// Defines the members that must be implemented by a repository class that
   /// keeps track of the updates available as well as version information.
   /// </summary>
   public interface IUpdateRepository : INotifyPropertyChanged
   {
      /// <summary>
      /// Gets the overall status of contacting UMS to check for new device map and software updates
      /// since the program was started.
      /// </summary>
      /// <value>The current update status.</value>
      UpdateStatus MapAndSoftwareStatus { get; }

      /// <summary>
      /// Gets the error message associated with a failed contact with UMS if one occurred.
      /// </summary>
      /// <value>The descriptive message, or <c>null</c> if no update check has been performed
      /// or the check was successful.</value>
      string MapAndSoftwareFailureMessage { get; }

      /// <summary>
      /// Gets the overall status of contacting UMS to update the device garage.
      /// </summary>
      /// <value>The current update status.</value>
      UpdateStatus GarageStatus { get; }

      /// <summary>
      /// Gets the status of the aggregate device operation queue (combining all current data in all
      /// non-empty operation queues).
      /// </summary>
      /// <value>The current queue status.</value>
      QueueStatus QueueStatus { get; }

      /// <summary>
      /// Gets a value indicating whether there are any important device updates (e.g. software updates).
      /// </summary>
      /// <value><c>true</c> if there are important updates; otherwise, <c>false</c>.</value>
      bool HasImportantUpdates { get; }

      #region Available updates

      /// <summary>
      /// Gets a collection of map updates that are available.
      /// </summary>
      /// <value>The collection of updates, or an empty collection if there are no updates available.</value>
      IEnumerable<CoreMapUpdateDto> MapUpdates { get; }

      /// <summary>
      /// Gets a collection of map reinstalls that are available.
      /// </summary>
      /// <value>The collection of updates, or an empty collection if there are no updates available.</value>
      IEnumerable<CoreMapUpdateDto> MapReinstalls { get; }

      /// <summary>
      /// Gets a collection of maps that have been rejected from updating. Most likely due to space constraints.
      /// </summary>
      /// <value>The collection of updates, or an empty collection if there are no rejected maps.</value>
      IEnumerable<CoreMapUpdateDto> RejectedMaps { get; }

      /// <summary>
      /// Gets a collection of maps that are available for purchase.
      /// </summary>
      /// <value>The collection of maps, or an empty collection if there are no maps for sale.</value>
      IEnumerable<CoreMapUpdateDto> MapsForSale { get; }

      /// <summary>
      /// Gets a collection of critical software updates that are available.
      /// </summary>
      /// <value>The collection of updates, or an empty collection if there are no updates available.</value>
      IEnumerable<CoreSoftwareUpdateDto> SoftwareRecommended { get; }

      /// <summary>
      /// Gets a collection of optional software updates that are available.
      /// </summary>
      /// <value>The collection of updates, or an empty collection if there are no updates available.</value>
      IEnumerable<CoreSoftwareUpdateDto> SoftwareOptional { get; }

      /// <summary>
      /// Gets a collection of optional software reinstalls that are available.
      /// </summary>
      /// <value>The collection of reinstalls, or an empty collection if there are no reinstalls
      /// available.</value>
      IEnumerable<CoreSoftwareUpdateDto> SoftwareReinstalls { get; }

      /// <summary>
      /// Gets a collection of application updates that are available.
      /// </summary>
      /// <value>The collection of updates, or an empty collection if there are no updates available.</value>
      IEnumerable<CoreAppsUpdateDto> AppsUpdates { get; }

      /// <summary>
      /// Gets a collection of garage updates that are available.
      /// </summary>
      /// <value>The collection of updates, or an empty collection if there are no updates available.</value>
      IEnumerable<CoreGarageUpdateDto> GarageUpdates { get; }

      /// <summary>
      /// Gets an enumerator that exposes the available language packs in a collection.
      /// </summary>
      /// <value>The collection of language packs, or an empty collection if there are no updates available.</value>
      IEnumerable<LanguagePack> LanguagePacks { get; }

      /// <summary>
      /// Gets an enumerator for the collection of all device operations that have an operation status (regardless
      /// of whether they succeeded or failed).
      /// </summary>
      /// <value>
      /// The collection of operations.
      /// </value>
      IEnumerable<IDeviceOpProgress> RunningOperations { get;  }

      #endregion

      /// <summary>
      /// Gets the currently-running operation.
      /// </summary>
      IDeviceOpProgress CurrentOperation { get; }

      /// <summary>
      /// Gets an object that you can use to query the progress of all operation queues
      /// combined.
      /// </summary>
      IOperationQueueProgress CurrentQueueProgress { get; }

      /// <summary>
      /// Raised when <see cref="IUpdateRepository.MapAndSoftwareStatus" /> changes.
      /// </summary>
      event EventHandler MapAndSoftwareStatusChanged;

      /// <summary>
      /// Raised when <see cref="IUpdateRepository.GarageStatus" /> changes.
      /// </summary>
      event EventHandler GarageStatusChanged;

      /// <summary>
      /// Raised when <see cref="IUpdateRepository.QueueStatus" /> changes.
      /// </summary>
      event EventHandler QueueStatusChanged;

      /// <summary>
      /// Raised when <see cref="IUpdateRepository.CurrentOperation" /> changes.
      /// </summary>
      event EventHandler CurrentOperationChanged;

      /// <summary>
      /// Starts a new thread that checks for device updates on the server.
      /// </summary>
      void CheckForDeviceUpdates();

      /// <summary>
      /// Starts a new thread that checks for garage updates on the server.
      /// </summary>
      void CheckForGarageUpdates();
   }

   #region Enumerations

   /// <summary>
   /// Represents the possible statuses of the updates repository.
   /// </summary>
   public enum UpdateStatus
   {
      /// <summary>
      /// Not currently checking for updates, and the capability hasn't been used since the application was launched.
      /// </summary>
      Idle,

      /// <summary>
      /// The client is currently checking for device map updates.
      /// </summary>
      CheckingServer,

      /// <summary>
      /// Server update check has failed.
      /// </summary>
      CheckFailed,

      /// <summary>
      /// Server update check has succeeded.
      /// </summary>
      UpdatesRetrieved,
   }

   /// <summary>
   /// The possible states of the operation queue (aggregate of all operation queues that currently have operations).
   /// </summary>
   public enum QueueStatus
   {
      /// <summary>
      /// There are no device operations active.
      /// </summary>
      Idle,

      /// <summary>
      /// At least one device operation is running.
      /// </summary>
      Running,

      /// <summary>
      /// At least one device operation failed.
      /// </summary>
      Failed
   }

   #endregion
}
