using System;
using System.Collections.Generic;
using System.Linq;
using Dorleren.Cartography.MapUpdate.Device.DataTypes;
using Dorleren.Cartography.MapUpdate.Client.Core.Device;
using Dorleren.Cartography.MapUpdate.Client.Core.LanguagePacks;
using Dorleren.Cartography.MapUpdate.Client.Core.Messaging;
using Dorleren.Cartography.MapUpdate.Client.Core.Mvvm;
using Dorleren.Cartography.MapUpdate.Client.Core.Operation;
using Dorleren.Cartography.MapUpdate.Client.Core.Properties;
using Dorleren.Cartography.MapUpdate.CoreLibrary;
using Dorleren.Cartography.MapUpdate.GLib.Logging;
using Dorleren.Cartography.MapUpdate.GLib.Testing;

namespace Dorleren.Cartography.MapUpdate.Client.Core.Repositories
{
	/// <summary>
	/// Maintains available device updates, abstracting them away from the current device
	/// </summary>
	public class UpdateRepository : NotifyOnUIThreadObservableObject, IUpdateRepository
	{
		private readonly IDeviceRepository m_deviceRepo;
		private readonly IOperationQueueRepository m_opRepo;
		private readonly CoreService m_service;

		/// <summary>
		/// Cached copy of the last device rejection list to allow us to see if any MFD changes are important
		/// </summary>
		private IEnumerable<string> m_lastDeviceRejectedMaps;

		/// <summary>
		/// Locking object for the operation queue state
		/// </summary>
		private readonly object m_opLock = new object();

		/// <summary>
		/// Locking object for the update collections
		/// </summary>
		private readonly object m_lock = new object();

		#region Properties

		private UpdateStatus m_mapAndSoftwareStatus;

		/// <summary>
		/// Gets the current status of the map&software update retrieval request
		/// </summary>
		public UpdateStatus MapAndSoftwareStatus
		{
			get { return m_mapAndSoftwareStatus; }

			private set
			{
				// Returning early on an unchanged value keeps both PropertyChanged and
				// MapAndSoftwareStatusChanged from firing.
				if (value == m_mapAndSoftwareStatus)
				{
					return;
				}

				m_mapAndSoftwareStatus = value;
				RaisePropertyChanged(() => MapAndSoftwareStatus);

				// The handler is copied to a local so an unsubscribe between the null check and
				// the call cannot cause a null invocation.
				EventHandler copy = MapAndSoftwareStatusChanged;
				if (copy != null)
				{
					copy(this, new EventArgs());
				}
			}
		}

		/// <summary>
		/// The message to display if map and software update retrieval failed
		/// </summary>
		private string m_mapAndSoftwareFailureMessage;

		/// <summary>
		/// Gets the message to display to the user if map and software update retrieval has failed.
		/// </summary>
		public string MapAndSoftwareFailureMessage
		{
			get { return m_mapAndSoftwareFailureMessage; }

			private set
			{
				if (value != m_mapAndSoftwareFailureMessage)
				{
					m_mapAndSoftwareFailureMessage = value;
					RaisePropertyChanged(() => MapAndSoftwareFailureMessage);
				}
			}
		}

		private UpdateStatus m_garageStatus;

		/// <summary>
		/// Gets the current status of the garage update retrieval request
		/// </summary>
		public UpdateStatus GarageStatus
		{
			get { return m_garageStatus; }
			private set
			{
				if (value == m_garageStatus)
				{
					return;
				}

				m_garageStatus = value;
				RaisePropertyChanged(() => GarageStatus);

				EventHandler copy = GarageStatusChanged;
				if (copy != null)
				{
					copy(this, new EventArgs());
				}
			}
		}

		private QueueStatus m_queueStatus;

		/// <summary>
		/// Gets the status of the current process operation queue
		/// </summary>
		public QueueStatus QueueStatus
		{
			get { return m_queueStatus; }
			private set
			{
				if (value == m_queueStatus)
				{
					return;
				}

				m_queueStatus = value;
				RaisePropertyChanged(() => QueueStatus);

				EventHandler copy = QueueStatusChanged;
				if (copy != null)
				{
					copy(this, new EventArgs());
				}
			}
		}

		/// <summary>
		/// Gets a value indicating whether or not the device has updates that require user 
		/// input such as EULAs to be accepted
		/// </summary>
		public bool HasImportantUpdates
		{
			get
			{
				// Only these four lists count. Optional software, reinstalls and rejected maps
				// never make updates important.
				return MapUpdates.Any() ||
					   MapsForSale.Any() ||
					   SoftwareRecommended.Any() ||
					   AppsUpdates.Any();
			}
		}

		// We wrap all of our retrieved service calls with properties that lock so that access is only ever entirely populated
		// or not. This handles the case when one web call may complete on a non-UI thread while another task may be accessing the
		// results from the UI thread.

		private IEnumerable<CoreMapUpdateDto> m_mapUpdates;

		/// <summary>
		/// Gets the map updates that are available for the loaded device, or empty enumerable if there are none.
		/// </summary>
		public IEnumerable<CoreMapUpdateDto> MapUpdates
		{
			get
			{
				lock (m_lock)
				{
					// The lock only guards the reference swap. The stored collections are
					// read-only wrappers over lists that LoadUpdates never touches again, so
					// callers can enumerate them without the lock.
					return m_mapUpdates;
				}
			}

			private set
			{
				lock (m_lock)
				{
					m_mapUpdates = value;
				}
			}
		}

		private IEnumerable<CoreAppsUpdateDto> m_appsUpdates;

		/// <summary>
		/// Gets the list of app updates that are available for the loaded device.
		/// </summary>
		public IEnumerable<CoreAppsUpdateDto> AppsUpdates
		{
			get
			{
				lock (m_lock)
				{
					return m_appsUpdates;
				}
			}

			private set
			{
				lock (m_lock)
				{
					m_appsUpdates = value;
				}
			}
		}

		private IEnumerable<CoreMapUpdateDto> m_mapReinstalls;

		/// <summary>
		/// Gets the map updates that are available for the loaded device, or empty enumerable if there are none.
		/// </summary>
		public IEnumerable<CoreMapUpdateDto> MapReinstalls
		{
			get
			{
				lock (m_lock)
				{
					return m_mapReinstalls;
				}
			}

			private set
			{
				lock (m_lock)
				{
					m_mapReinstalls = value;
				}
			}
		}

		private IEnumerable<CoreMapUpdateDto> m_rejectedMaps;

		/// <summary>
		/// Gets the map updates that have been rejected by the user individually (they remain viewable under the map rejections dialog)
		/// or empty enumerable if there are none.
		/// </summary>
		public IEnumerable<CoreMapUpdateDto> RejectedMaps
		{
			get
			{
				lock (m_lock)
				{
					return m_rejectedMaps;
				}
			}

			private set
			{
				lock (m_lock)
				{
					m_rejectedMaps = value;
				}
			}
		}

		private IEnumerable<CoreMapUpdateDto> m_mapsForSale;

		/// <summary>
		/// Gets the map updates that are available for the loaded device, or empty enumerable if there are none.
		/// </summary>
		public IEnumerable<CoreMapUpdateDto> MapsForSale
		{
			get
			{
				lock (m_lock)
				{
					return m_mapsForSale;
				}
			}

			private set
			{
				lock (m_lock)
				{
					m_mapsForSale = value;
				}
			}
		}

		private IEnumerable<CoreSoftwareUpdateDto> m_softwareRecommended;

		/// <summary>
		/// Gets the software updates that are available for the loaded device, or empty if there are none.
		/// </summary>
		/// <remarks>
		/// What makes software updates normal, recommended or optional?
		/// It's a combination of how the server feels about the update (which is communicated to the client via the GetDeviceUpdatesResponse)
		/// and how we feel about install changes (which has to be implemented in the client).
		/// </remarks>
		public IEnumerable<CoreSoftwareUpdateDto> SoftwareRecommended
		{
			get
			{
				lock (m_lock)
				{
					return m_softwareRecommended;
				}
			}
			private set
			{
				lock (m_lock)
				{
					m_softwareRecommended = value;
				}
			}
		}

		private IEnumerable<CoreSoftwareUpdateDto> m_softwareOptional;

		/// <summary>
		/// Gets the software updates that are available for the loaded device, or empty if there are none.
		/// </summary>
		/// <remarks>
		/// What makes software updates normal, recommended or optional?
		/// It's a combination of how the server feels about the update (which is communicated to the client via the GetDeviceUpdatesResponse)
		/// and how we feel about install changes (which has to be implemented in the client).
		/// </remarks>
		public IEnumerable<CoreSoftwareUpdateDto> SoftwareOptional
		{
			get
			{
				lock (m_lock)
				{
					return m_softwareOptional;
				}
			}
			private set
			{
				lock (m_lock)
				{
					m_softwareOptional = value;
				}
			}
		}

		private IEnumerable<CoreSoftwareUpdateDto> m_softwareReinstalls;

		/// <summary>
		/// Gets the software updates that are available for the loaded device, or empty if there are none.
		/// </summary>
		/// <remarks>
		/// What makes software updates normal, recommended or optional?
		/// It's a combination of how the server feels about the update (which is communicated to the client via the GetDeviceUpdatesResponse)
		/// and how we feel about install changes (which has to be implemented in the client).
		/// </remarks>
		public IEnumerable<CoreSoftwareUpdateDto> SoftwareReinstalls
		{
			get
			{
				lock (m_lock)
				{
					return m_softwareReinstalls;
				}
			}
			private set
			{
				lock (m_lock)
				{
					m_softwareReinstalls = value;
				}
			}
		}

		private IEnumerable<CoreGarageUpdateDto> m_garageUpdates;

		/// <summary>
		/// Gets the garage updates that are available
		/// </summary>
		public IEnumerable<CoreGarageUpdateDto> GarageUpdates
		{
			get
			{
				lock (m_lock)
				{
					return m_garageUpdates;
				}
			}
			private set
			{
				lock (m_lock)
				{
					m_garageUpdates = value;
				}
			}
		}

		private IEnumerable<LanguagePack> m_languagePacks;

		/// <summary>
		/// Gets the full list of language packs. Call ToList() to take the current state of the list.
		/// </summary>
		public IEnumerable<LanguagePack> LanguagePacks
		{
			get
			{
				lock (m_lock)
				{
					return m_languagePacks;
				}
			}
			private set
			{
				lock (m_lock)
				{
					m_languagePacks = value;
				}
			}
		}

		private IEnumerable<IDeviceOpProgress> m_runningOperations;

		/// <summary>
		/// Gets the set of running operations for the current device.
		/// </summary>
		public IEnumerable<IDeviceOpProgress> RunningOperations
		{
			get 
			{
				lock (m_opLock)
				{
					return m_runningOperations;
				}
			}
			private set 
			{
				lock (m_opLock)
				{
					m_runningOperations = value;
				}
			}
		}

		private IDeviceOpProgress m_currentOperation;

		/// <summary>
		/// Gets the operation that the current device is running that pertains to the progress of the queue
		/// </summary>
		public IDeviceOpProgress CurrentOperation 
		{
			get 
			{
				lock (m_opLock)
				{
					return m_currentOperation;
				}
			}
			private set 
			{
				// The change is detected inside the lock, but events are raised after it is
				// released, so handlers never run while m_opLock is held.
				bool changed = false;

				lock (m_opLock)
				{
					if (m_currentOperation != value)
					{
						m_currentOperation = value;
						changed = true;
					}
				}

				if (changed)
				{
					RaisePropertyChanged(() => CurrentOperation);

					EventHandler copy = CurrentOperationChanged;
					if (copy != null)
					{
						copy(this, new EventArgs());
					}
				}
			}
		}

		/// <summary>
		/// Gets or sets the current device's operation queue
		/// </summary>
		private IOperationQueue CurrentQueue { get; set; }

		/// <summary>
		/// Gets the current queue progress object
		/// </summary>
		public IOperationQueueProgress CurrentQueueProgress
		{
			get
			{
				// Null when no queue has been loaded or the device was removed.
				return CurrentQueue != null ? CurrentQueue.QueueProgress : null;
			}			
		}

		#endregion

		#region Events

		/// <summary>
		/// Fires when map and software service processing has finished
		/// </summary>
		public event EventHandler MapAndSoftwareStatusChanged;

		/// <summary>
		/// Fires when the queue status changes its status
		/// </summary>
		public event EventHandler QueueStatusChanged;

		/// <summary>
		/// Fires when the current operation has changed.
		/// </summary>
		public event EventHandler CurrentOperationChanged;

		/// <summary>
		/// Fires when garage service processing has finished
		/// </summary>
		public event EventHandler GarageStatusChanged;

		#endregion

		/// <summary>
		/// Create a new update repository - from this constructor updates will be queried for all known devices
		/// </summary>
		/// <param name="deviceRepo">Device repository that handles devices being attached and removed
		/// 	(required)
		/// </param>
		/// <param name="opRepo">Operation queue repository</param>
		/// <exception cref="ArgumentNullException">If the provided device repository is null</exception>
		public UpdateRepository(IDeviceRepository deviceRepo, IOperationQueueRepository opRepo)
		{
			// Both repositories are checked before any event subscription is made.
			GAssert.ArgumentIsNotNull(() => deviceRepo);
			GAssert.ArgumentIsNotNull(() => opRepo);

			m_deviceRepo = deviceRepo;
			m_opRepo = opRepo;

			// Dispose removes these two handlers.
			deviceRepo.CurrentDeviceSwitched += DeviceRepo_CurrentDeviceSwitched;
			deviceRepo.CurrentDevicePropertiesChanged += DeviceRepo_CurrentDevicePropertiesChanged;

			// Set up to receive device and garage updates from the service
			m_service = CoreService.Instance;
			// Listen to finished events
			m_service.DeviceUpdateRetrievalFinished += ServiceOnDeviceUpdateRetrievalFinished;			
			m_service.GarageContentRetrievalFinished += ServiceOnGarageContentRetrievalFinished;

			// Get the list of updates for the currently attached devices

			foreach (IClientDevice device in m_deviceRepo.AllDevices)
			{
				// Updates are requested for every known device, not only the current one. Results
				// for other units are ignored when they finish but stay with the service, where
				// LoadUpdates reads them after a switch.
				try
				{
					m_service.BeginRetrievingDeviceUpdatesFromServer(device.UnitID);
				}
				catch (CoreServiceCallFailedException e)
				{
					GLog.Warning("Unable to start getting device updates from server for device: {0}", device.UnitID);
					GLog.Warning(e);
				}
				catch (CoreServiceUnavailableException e)
				{
					GLog.Warning("Unable to start getting device updates from server for device: {0}", device.UnitID);
					GLog.Warning(e);
				}
			}

			// If we have no devices currently attached we need to explicitly set the state to idle
			// so that UI updates if it needs to
			DeviceRepo_CurrentDeviceSwitched(null, null);
		}

		/// <summary>
		/// Rids the object of extra resources, namely events from the device repo
		/// </summary>
		public void Dispose()
		{
			m_deviceRepo.CurrentDeviceSwitched -= DeviceRepo_CurrentDeviceSwitched;
			m_deviceRepo.CurrentDevicePropertiesChanged -= DeviceRepo_CurrentDevicePropertiesChanged;
		}

		/// <summary>
		/// Checks for device updates
		/// </summary>
		public void CheckForDeviceUpdates()
		{
			// A current device is required; UnitID is read without a null check.
			IClientDevice currentDevice = m_deviceRepo.CurrentDevice;

			// Already fetching updates for this device, don't kick off another request
			if (MapAndSoftwareStatus == UpdateStatus.CheckingServer)
			{
				return;
			}

			try
			{
				m_service.BeginRetrievingDeviceUpdatesFromServer(currentDevice.UnitID);
				// The status moves to CheckingServer only after the request starts, so a failed
				// start goes straight to CheckFailed.
				MapAndSoftwareStatus = UpdateStatus.CheckingServer;
			}
			catch (CoreServiceCallFailedException e)
			{
				GLog.Warning("Unable to start getting device updates from server for device: {0}", currentDevice.UnitID);
				GLog.Warning(e);
				MapAndSoftwareStatus = UpdateStatus.CheckFailed;
			}
			catch (CoreServiceUnavailableException e)
			{
				GLog.Warning("Unable to start getting device updates from server for device: {0}", currentDevice.UnitID);
				GLog.Warning(e);
				MapAndSoftwareStatus = UpdateStatus.CheckFailed;
			}
		}

		/// <summary>
		/// Check for unlock code updates
		/// </summary>
		public void CheckForGarageUpdates()
		{
			if (GarageStatus == UpdateStatus.CheckingServer)
			{
				return;
			}

			try
			{
				m_service.BeginRetrievingGarageContentFromServer();
				// The status moves to CheckingServer only after the request starts; the guard
				// above relies on this to skip duplicates.
				GarageStatus = UpdateStatus.CheckingServer;
			}
			catch (CoreServiceCallFailedException e)
			{
				GLog.Warning("Unable to start getting garage updates from server");
				GLog.Warning(e);

				GarageStatus = UpdateStatus.CheckFailed;
			}
			catch (CoreServiceUnavailableException e)
			{
				GLog.Warning("Unable to start getting garage updates from server");
				GLog.Warning(e);
				GarageStatus = UpdateStatus.CheckFailed;
			}
		}

		#region Private Methods

		private void DeviceRepo_CurrentDeviceSwitched(object sender, KnownDeviceEventArgs e)
		{			
			IClientDevice device = m_deviceRepo.CurrentDevice;

			// We may have no device now
			if (device == null)
			{
				// This takes m_opLock, through the operation setters, while m_lock is held. Code
				// that takes these locks in the opposite order on another thread could deadlock.
				lock (m_lock)
				{
					ClearMapAndSoftwareUpdates();
					ReleaseCurrentQueue();
				}

				MapAndSoftwareStatus = UpdateStatus.Idle;
				QueueStatus = QueueStatus.Idle;

				// Clearing the cache makes the next properties change on a new device always
				// reload, through the null check in DeviceRepo_CurrentDevicePropertiesChanged.
				m_lastDeviceRejectedMaps = null;
			}
			else
			{
				// First load the device's queue and use the state to determine how 
				// Map & SW updates should be loaded
				QueueStatus = LoadQueue(device);

				// Loads the update information for the current device from the update service
				MapAndSoftwareStatus = LoadUpdates(device);

				// Save the last known rejection state so we be notified of changes
				m_lastDeviceRejectedMaps = device.RejectedMaps;
			}

			NotifyMapAndSoftwareChanged();
			RaisePropertyChanged(() => CurrentQueueProgress);
			RaisePropertyChanged(() => RunningOperations);
		}

		/// <summary>
		/// Handles properties being changed on the current device object
		/// </summary>
		private void DeviceRepo_CurrentDevicePropertiesChanged(object sender, KnownDeviceEventArgs e)
		{
			IClientDevice device = m_deviceRepo.CurrentDevice;

			// We may have no device now
			if (device != null)
			{
				// If the current list of rejected maps is not the same as our cached list, update the 
				// displayed lists. The device knows nothing about rejections for apps so they don't need
				// to be updated.
				if (m_lastDeviceRejectedMaps == null ||
					 !device.RejectedMaps.OrderBy(x => x).SequenceEqual(m_lastDeviceRejectedMaps.OrderBy(x => x)))
				{
						// The comparison ignores order but not duplicates. For example, A,B equals
						// B,A, but A,A does not equal A.
						MapAndSoftwareStatus = LoadUpdates(device);
						NotifyMapAndSoftwareChanged();
				}

				// The cache is refreshed even when nothing changed, so the next comparison is
				// against the latest list.
				m_lastDeviceRejectedMaps = device.RejectedMaps;
			}
		}

		/// <summary>
		/// LanguagePacks and GarageUpdates are not cleared here, so they keep their previous
		/// values.
		/// </summary>
		private void ClearMapAndSoftwareUpdates()
		{
			MapUpdates = Enumerable.Empty<CoreMapUpdateDto>();
			MapReinstalls = Enumerable.Empty<CoreMapUpdateDto>();
			RejectedMaps = Enumerable.Empty<CoreMapUpdateDto>();
			MapsForSale = Enumerable.Empty<CoreMapUpdateDto>();
			SoftwareRecommended = Enumerable.Empty<CoreSoftwareUpdateDto>();
			SoftwareOptional = Enumerable.Empty<CoreSoftwareUpdateDto>();
			SoftwareReinstalls = Enumerable.Empty<CoreSoftwareUpdateDto>();
			AppsUpdates = Enumerable.Empty<CoreAppsUpdateDto>();
		}

		/// <summary>
		/// Sends the updates changed & has updates important outwards
		/// </summary>
		private void NotifyMapAndSoftwareChanged()
		{
			RaisePropertyChanged(() => MapUpdates);
			RaisePropertyChanged(() => MapReinstalls);
			RaisePropertyChanged(() => RejectedMaps);
			RaisePropertyChanged(() => MapsForSale);
			RaisePropertyChanged(() => SoftwareRecommended);
			RaisePropertyChanged(() => SoftwareOptional);
			RaisePropertyChanged(() => SoftwareReinstalls);
			RaisePropertyChanged(() => AppsUpdates);
			RaisePropertyChanged(() => HasImportantUpdates);
		}

		/// <summary>
		/// Removes this repository's handlers from the current queue, if there is one.
		/// </summary>
		private void DetachCurrentQueue()
		{
			if (CurrentQueue != null)
			{
				CurrentQueue.OperationsFinished -= QueueOnOperationsFinished;
				CurrentQueue.QueueChanged -= QueueOnQueueChanged;
				CurrentQueue.OperationComplete -= QueueOnOperationComplete;
			}
		}

		/// <summary>
		/// Detaches from the current queue and clears it with its operations, as when no queue
		/// belongs to the current device.
		/// </summary>
		private void ReleaseCurrentQueue()
		{
			DetachCurrentQueue();
			RunningOperations = Enumerable.Empty<IDeviceOpProgress>();
			CurrentOperation = null;
			CurrentQueue = null;
		}

		/// <summary>
		/// Loads the state of the queue for maps and software for the device provided
		/// </summary>
		/// <param name="device">
		/// The device that the updates are for
		/// </param>
		/// <returns> The status of the queue for the device </returns>
		private QueueStatus LoadQueue(IClientDevice device)
		{
			IOperationQueue queue = m_opRepo.GetOperationQueue(device.UnitID);
			if (queue == null)
			{
				lock (m_opLock)
				{
					ReleaseCurrentQueue();
				}

				return QueueStatus.Idle;
			}

			lock (m_opLock)
			{
				// The old queue's handlers are removed before the new ones are added. If the same
				// queue is loaded again, it ends up with exactly one subscription per event.
				DetachCurrentQueue();

				queue.OperationsFinished += QueueOnOperationsFinished;
				queue.QueueChanged += QueueOnQueueChanged;
				queue.OperationComplete += QueueOnOperationComplete;

				RunningOperations = queue.GetDeviceOpProgresses();
				CurrentOperation = queue.CurrentOperation;
				CurrentQueue = queue;
			}

			// We may have assigned a new queue or the old one, fire to update the UI with the new queue for this device.
			RaisePropertyChanged(() => CurrentQueueProgress);

			// Running is checked before Failed, so a queue that is still running reports Running
			// even if an earlier step failed.
			if (queue.QueueProgress.IsRunning)
			{
				return QueueStatus.Running;
			}

			if (queue.QueueProgress.HasFailed)
			{
				return QueueStatus.Failed;
			}

			return QueueStatus.Idle;
		}

		/// <summary>
		/// Loads the current updates into the repository
		/// </summary>
		/// <param name="device">Device to get updates for</param>
		/// <returns>The new update status for map and software</returns>
		private UpdateStatus LoadUpdates(IClientDevice device)
		{
			try
			{
				var errors = m_service.GetDeviceUpdateRetrievalStatus(device.UnitID).Errors;

				return LoadUpdates(device, errors != null ? errors.ToList() : null);
			}
			catch (CoreServiceCallFailedException e)
			{
				GLog.Warning("Unable to get device update retrieval status for unit: {0}", device.UnitID);
				GLog.Warning(e);
				return UpdateStatus.CheckFailed;
			}
			catch (CoreServiceUnavailableException e)
			{
				GLog.Warning("Unable to get device update retrieval status for unit: {0}", device.UnitID);
				GLog.Warning(e);
				return UpdateStatus.CheckFailed;
			}
		}

		/// <summary>
		/// Loads the current updates into the repository
		/// </summary>
		/// <param name="device">Device to get updates for</param>
		/// <param name="errors">Errors from service call</param>
		/// <returns>The new update status for map and software</returns>
		private UpdateStatus LoadUpdates(IClientDevice device, List<CoreException> errors)
		{
			if (device == null)
			{
				throw new ArgumentNullException("LoadUpdates: device cannot be null");
			}
			
			// Any error outranks the retrieved results: the lists are cleared and the status
			// becomes CheckFailed.
			if (errors != null && errors.Any())
			{
				ClearMapAndSoftwareUpdates();

				// Pick an arbitrary error and use the server message in it if there is one.
				var webException = errors.OfType<CoreWebException>().FirstOrDefault(x => !string.IsNullOrWhiteSpace(x.CustomServerMessage));
				MapAndSoftwareFailureMessage = webException == null ? null : webException.CustomServerMessage;

				return UpdateStatus.CheckFailed;
			}

			MapAndSoftwareFailureMessage = null;

			// Check status of the request
			CoreUpdateRetrievalStatus status;
			try
			{
				status = m_service.GetDeviceUpdateRetrievalStatus(device.UnitID);

				// If we are still getting results, we can't display the right updates yet so
				// set the status back to checking server
				if (status.IsRetrieving)
				{
					// Cleared while retrieval is running so lists left over from a previous device
					// are not shown. Returning CheckingServer also makes CheckForDeviceUpdates
					// skip a duplicate request.
					ClearMapAndSoftwareUpdates();
					return UpdateStatus.CheckingServer;
				}
			}
			catch (CoreServiceCallFailedException e)
			{
				GLog.Warning("Unable to get device update retrieval status for unit: {0}", device.UnitID);
				GLog.Warning(e);

				// On this path the collections keep whatever they held before.
				return UpdateStatus.CheckFailed;
			}
			catch (CoreServiceUnavailableException e)
			{
				GLog.Warning("Unable to get device update retrieval status for unit: {0}", device.UnitID);
				GLog.Warning(e);

				return UpdateStatus.CheckFailed;
			}

			// Filter the list of updates for our purposes
			List<CoreDeviceUpdateDto> updates = m_service.GetDeviceUpdates(device.UnitID);
			var mapUpdates = new List<CoreMapUpdateDto>();
			var mapReinstalls = new List<CoreMapUpdateDto>();
			var rejectedMaps = new List<CoreMapUpdateDto>();
			var mapsForSale = new List<CoreMapUpdateDto>();
			var softwareRecommended = new List<CoreSoftwareUpdateDto>();
			var softwareOptional = new List<CoreSoftwareUpdateDto>();
			var softwareReinstalls = new List<CoreSoftwareUpdateDto>();
			var languagePacks = new Dictionary<string, LanguagePack>();

			var appUpdates = new List<CoreAppsUpdateDto>();

			foreach (CoreDeviceUpdateDto update in updates)
			{
				switch (update.Type)
				{
					case CoreUpdateType.Map:			// Map updates go into one of: installable, rejected, or recommended
						var mapUpdate = (CoreMapUpdateDto) update;

						// Rejection is checked first and ends the case, so a rejected map goes
						// only into rejectedMaps. It never reaches the for-sale or install lists
						// and adds nothing to language packs.
						if (device.RejectedMaps.Contains(mapUpdate.GroupCode))
						{
							rejectedMaps.Add(mapUpdate);
							break;
						}

						// Being for sale is not exclusive: the same map can also land in
						// mapUpdates or mapReinstalls below.
						if (mapUpdate.MapUpdateType == CoreMapUpdateType.Purchasable)
						{
							mapsForSale.Add(mapUpdate);
						}

						// HasFlag matches Device alone or Device combined with Card. Only these
						// maps are scanned for language content.
						if (mapUpdate.SupportedInstallLocations.HasFlag(CoreInstallLocations.Unit))
						{
							if (update.IsReinstall)
							{
								mapReinstalls.Add(mapUpdate);
							}
							else
							{
								mapUpdates.Add(mapUpdate);
							}

							FindLanguageFilesInMapUpdate(languagePacks, mapUpdate);
						}

						// Exact equality with Card keeps a Device-plus-Card map from being added
						// twice. Card-only maps never contribute language packs. A map with
						// neither location lands in no install list.
						if (mapUpdate.SupportedInstallLocations == CoreInstallLocations.Card)
						{
							if (update.IsReinstall)
							{
								mapReinstalls.Add(mapUpdate);
							}
							else
							{
								mapUpdates.Add(mapUpdate);
							}
						}

						break;

					case CoreUpdateType.Software:
						// Defer some software updates since Dorleren would prefer JIT downloads when possible.
						if (device.MarketSegment == CoreMarketSegment.Fitness || 
						    device.DeviceStorageType == DeviceMountPoint.StorageType.DorlerenModeUsb ||
						    device.DeviceStorageType == DeviceMountPoint.StorageType.PortableDevice ||
						    device.DeviceStorageType == DeviceMountPoint.StorageType.AntFS)
						{
							// continue moves to the next update in the foreach. Devices matching
							// these checks get no software entries at all, including reinstalls
							// and language packs.
							continue;
						}

						var softwareUpdate = (CoreSoftwareUpdateDto) update;

						// Reinstalls with a locale go both to reinstalls and to a language pack.
						// Critical and Recommended updates stay recommended even when they have a
						// locale. Other localized updates go only to a language pack, and the rest
						// are optional.
						string locale = LanguagePackHelper.NormalizeLocale(softwareUpdate.Locale);
						if (update.IsReinstall)
						{
							softwareReinstalls.Add(softwareUpdate);

							if (!string.IsNullOrEmpty(locale))
							{
								AddSoftwareToLanguagePack(languagePacks, softwareUpdate);
							}
						}
						else if (softwareUpdate.ChangeSeverity == CoreSoftwareSeverity.Critical ||
						         softwareUpdate.ChangeSeverity == CoreSoftwareSeverity.Recommended)
						{
							softwareRecommended.Add(softwareUpdate);
						}
						else if (!string.IsNullOrEmpty(locale))
						{
							AddSoftwareToLanguagePack(languagePacks, softwareUpdate);
						}
						else
						{
							softwareOptional.Add(softwareUpdate);
						}

						break;

					case CoreUpdateType.Apps:
						var appUpdate = (CoreAppsUpdateDto) update;
						// Only app updates with PermissionsChanged set are kept; any other app
						// update is dropped.
						if (appUpdate.PermissionsChanged)
						{
							appUpdates.Add(appUpdate);
						}
						break;
				}
			}

			// Update all of our collections - note these have to happen in one operation so that
			// updates are available atomically.
			lock (m_lock)
			{
				// The lock is held across every assignment, so a reader on another thread waits
				// until all collections come from the same load. Each setter takes m_lock again,
				// which Monitor allows on the same thread. The wrapped lists are local to this
				// call, so nothing mutates them after publication.
				MapUpdates = new System.Collections.ObjectModel.ReadOnlyCollection<CoreMapUpdateDto>(mapUpdates);
				MapReinstalls = new System.Collections.ObjectModel.ReadOnlyCollection<CoreMapUpdateDto>(mapReinstalls);
				RejectedMaps = new System.Collections.ObjectModel.ReadOnlyCollection<CoreMapUpdateDto>(rejectedMaps);
				MapsForSale = new System.Collections.ObjectModel.ReadOnlyCollection<CoreMapUpdateDto>(mapsForSale);
				SoftwareRecommended = new System.Collections.ObjectModel.ReadOnlyCollection<CoreSoftwareUpdateDto>(softwareRecommended);
				SoftwareOptional = new System.Collections.ObjectModel.ReadOnlyCollection<CoreSoftwareUpdateDto>(softwareOptional);
				SoftwareReinstalls = new System.Collections.ObjectModel.ReadOnlyCollection<CoreSoftwareUpdateDto>(softwareReinstalls);
				LanguagePacks = new System.Collections.ObjectModel.ReadOnlyCollection<LanguagePack>(languagePacks.Values.ToList());
				AppsUpdates = new System.Collections.ObjectModel.ReadOnlyCollection<CoreAppsUpdateDto>(appUpdates);
			}

			// LoadUpdates raises no change notifications for the collections; callers must call
			// NotifyMapAndSoftwareChanged afterwards or bound views keep showing the old lists.
			return UpdateStatus.UpdatesRetrieved;
		}

		private void FindLanguageFilesInMapUpdate(Dictionary<string, LanguagePack> languagePacks, CoreMapUpdateDto dto)
		{
			var content = dto.RecommendedContent;
			string locale = LanguagePackHelper.NormalizeLocale(content.Locale);

			// A locale on the recommended content takes precedence; AdditionalContent is scanned
			// only when it has none.
			if (!string.IsNullOrWhiteSpace(locale))
			{
				if (!languagePacks.ContainsKey(locale))
				{
					languagePacks[locale] = new LanguagePack(locale);
				}

				var lp = languagePacks[locale];
				lp.AddMapUpdate(content, dto.Key, dto.RecommendedContent.PartNumber, dto.EulaUrl);
			}
			else
			{
				// This map update does not specify which language its language pack will install
				// we have to scan the additional content
				foreach (var c in content.AdditionalContent)
				{
					locale = LanguagePackHelper.NormalizeLocale(c.Locale);
					if (!string.IsNullOrWhiteSpace(locale))
					{
						if (!languagePacks.ContainsKey(locale))
						{
							languagePacks[locale] = new LanguagePack(locale);
						}

						var lp = languagePacks[locale];
						// Every additional-content entry is recorded against the recommended
						// content's part number and the update's key and EULA.
						lp.AddMapUpdate(c, dto.Key, dto.RecommendedContent.PartNumber, dto.EulaUrl);
					}
				}
			}
		}

		private void AddSoftwareToLanguagePack(Dictionary<string, LanguagePack> languagePacks, CoreSoftwareUpdateDto dto)
		{
			string locale = LanguagePackHelper.NormalizeLocale(dto.Locale);

			// The locale must be non-null; Dictionary.ContainsKey throws ArgumentNullException on
			// null. Callers check IsNullOrEmpty before calling.
			if (languagePacks.ContainsKey(locale))
			{
				LanguagePack lp = languagePacks[locale];
				lp.AddSoftwareUpdate(dto);
			}
			else
			{
				var lp = new LanguagePack(locale);
				lp.AddSoftwareUpdate(dto);
				languagePacks.Add(locale, lp);
			}
		}

		/// <summary>
		/// Handler for when the core service has finished retrieving a list of updates
		/// </summary>
		/// <param name="unitId">Unit ID of attached device</param>
		/// <param name="errors">List of errors if any during the retrieval</param>
		private void ServiceOnDeviceUpdateRetrievalFinished(long unitId, List<CoreException> errors)
		{
			IClientDevice device = m_deviceRepo.CurrentDevice;

			// Results for a unit that is not the current device are dropped here.
			if (device == null || unitId != device.UnitID)
			{
				return;
			}

			// LoadUpdates raises no collection notifications, so they are sent here.
			MapAndSoftwareStatus = LoadUpdates(device, errors);
			NotifyMapAndSoftwareChanged();
		}

		private void ServiceOnGarageContentRetrievalFinished(CoreException error)
		{
			if (error != null)
			{
				GLog.Warning("Unable to get garage updates from server");
				GLog.Warning(error);
				GarageStatus = UpdateStatus.CheckFailed;
				return;
			}

			var updates = m_service.GetGarageContent();
			lock (m_lock)
			{
				GarageUpdates = new System.Collections.ObjectModel.ReadOnlyCollection<CoreGarageUpdateDto>(updates);
				GarageStatus = UpdateStatus.UpdatesRetrieved;
			}

			// GarageUpdates is announced after the lock is released.
			RaisePropertyChanged(() => GarageUpdates);
		}

		void QueueOnOperationComplete(object sender, OperationCompleteArgs operationCompleteArgs)
		{
			// A completed operation refreshes the same state as a queue change.
			QueueOnQueueChanged(sender, null);
		}

		void QueueOnQueueChanged(object sender, EventArgs eventArgs)
		{
			// The sender must be an IOperationQueue or the cast throws.
			var queue = (IOperationQueue)sender;

			RunningOperations = queue.GetDeviceOpProgresses();

			lock (m_opLock)
			{
				// This handler only moves the status to Running. Idle and Failed are set in
				// QueueOnOperationsFinished.
				if (queue.QueueProgress.IsRunning)
				{
					QueueStatus = QueueStatus.Running;
				}
			}

			RaisePropertyChanged(() => RunningOperations);

			// The setter takes m_opLock itself and raises its events outside the lock.
			CurrentOperation = queue.CurrentOperation;
		}

		/// <summary>
		/// Handles the completion of the queue by updating maps and messaging completion
		/// </summary>
		void QueueOnOperationsFinished(object sender, EventArgs eventArgs)
		{
			if (m_deviceRepo.CurrentDevice != null)
			{
				// The updates are loaded here and loaded again at the end after ResetQueue and the
				// status change.
				MapAndSoftwareStatus = LoadUpdates(m_deviceRepo.CurrentDevice);
			}

			var queue = (IOperationQueue)sender;

			// Handle any errors
			if (queue.QueueProgress.HasFailed)
			{
				// A failed queue is neither reset nor sent to Idle. A reset happens only when the
				// queue has stopped without failing.
				QueueStatus = QueueStatus.Failed;
			}
			else if (!queue.QueueProgress.IsRunning)
			{
				if (queue.QueueProgress.HasSucceeded)
				{
					// A sync operation anywhere in the list selects the sync message.
					var operations = queue.GetDeviceOpProgresses();
					//If we have sync operations running then display a different message and sync url. A sync operation will only be last,
					//never in the middle.
					if (operations.Any(x => x.Type == DeviceOpType.SyncDownload || x.Type == DeviceOpType.SyncUpload))
					{
						string linkText = Resources.SyncCompleteLinkText;
						// The lambda runs later, when the link is used. It falls back to
						// ConnectBaseUrl when the URL is blank or any of the listed exceptions is
						// thrown.
						GlobalBannerLink link = new GlobalBannerLink(linkText, () =>
							{
									var url = string.Empty;
									try
									{
										url = m_service.GetAuthenticatedConnectUrl(queue.UnitID);
										if (string.IsNullOrWhiteSpace(url))
										{
											url = CoreOverride.ConnectBaseUrl;
										}
									}
									catch (CoreServiceUnavailableException ex)
									{
										url = CoreOverride.ConnectBaseUrl;
										GLog.Warning(ex);
									}
									catch (CoreServiceCallFailedException ex)
									{
										url = CoreOverride.ConnectBaseUrl;
										GLog.Warning(ex);
									}
									catch (CoreException ex)
									{
										url = CoreOverride.ConnectBaseUrl;
										GLog.Warning(ex);
									}

								return url;
							});
						GlobalBannerMessage.Send(Resources.SyncCompleteMessage, GlobalMessageType.PassiveMessage, link);
					}
					//If we have operations, but no sync operation then we know we will be on the updates complete message
					else if (operations.Any())
					{
						GlobalBannerMessage.Send(Resources.UpdatesCompletedSuccessfully, GlobalMessageType.PassiveMessage, null);
					}
				}

				// The reset happens after the banner is built from the operation list, which the
				// sync check above reads.
				queue.ResetQueue();

				QueueStatus = QueueStatus.Idle;
			}

			if (m_deviceRepo.CurrentDevice != null)
			{
				MapAndSoftwareStatus = LoadUpdates(m_deviceRepo.CurrentDevice);
				NotifyMapAndSoftwareChanged();
			}
		}

		#endregion
	}
}
