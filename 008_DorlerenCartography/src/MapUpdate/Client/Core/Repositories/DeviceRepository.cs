using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;

using GalaSoft.MvvmLight.Threading;

using Dorleren.Cartography.MapUpdate.Client.Core.Device;
using Dorleren.Cartography.MapUpdate.CoreLibrary;
using Dorleren.Cartography.MapUpdate.GLib;
using Dorleren.Cartography.MapUpdate.GLib.Logging;
using Dorleren.Cartography.MapUpdate.GLib.Testing;
using Dorleren.Cartography.MapUpdate.Device.DataTypes;
using Dorleren.Cartography.MapUpdate.Device.IO.DotNet;
using Dorleren.Cartography.MapUpdate.Client.Core.Mvvm;

namespace Dorleren.Cartography.MapUpdate.Client.Core.Repositories
{
	public class DeviceRepository : NotifyOnUIThreadObservableObject, IDeviceRepository
	{
		private readonly CoreService m_service;

		private readonly object m_refreshLock = new object();
		private bool m_isRefreshing;

		private readonly HashSet<long> m_devicesToPoll;
		private Timer m_pollTimer;

		/// <summary>
		/// Sentinel for no current device. Passed to PollForDevice, it polls for any device and
		/// turns the poll flag on.
		/// </summary>
		private const long UnitIDNone = -1;

		private readonly bool m_remountDevices;

		#region Properties

		private long m_currentUnitID;
		private Dictionary<long, IClientDevice> m_devices;

		/// <summary>
		/// Normally there should be a single "current" device, but
		/// some commands operate on the device that is NOT attached.
		/// This property could be need later
		/// </summary>
		public IClientDevice CurrentDevice
		{
			get
			{
				if(m_currentUnitID == UnitIDNone)
					return null;
				
				IClientDevice current;
				if(m_devices.TryGetValue(m_currentUnitID, out current))
					return current;
				
				// Occurs if CurrentDevice is still "disconnected"
				return null;
			}
		}

		/// <summary>
		/// Gets list of all the attached and disconnected 
		/// (but not detected as "forgotten") devices
		/// </summary>
		/// <seealso cref="CurrentDevice"/>
		public IEnumerable<IClientDevice> AllDevices
		{
			// List returned here was immutable, but that caused crash
			get { return new ReadOnlyCollection<IClientDevice>(m_devices.Values.ToList()); }
		}

		#endregion Properties

		#region Events

		public event EventHandler<KnownDeviceEventArgs> DeviceAttached;
		public event EventHandler RefreshAttachedDevicesFinished;

		public event EventHandler<KnownDeviceEventArgs> DeviceDetached;
		public event EventHandler<KnownDeviceEventArgs> DeviceForgotten;
		public event EventHandler<KnownDeviceEventArgs> CurrentDeviceSwitched;
		public event EventHandler<KnownDeviceEventArgs> CurrentDevicePropertiesChanged;
		public event EventHandler<KnownDeviceEventArgs> DeviceUpdated;

		#endregion Events

		/// <param name="knownDevices">Known devices</param>
		/// <param name="service">Core Service</param>
		/// <param name="remountDevices">Optional parameter to enable remounting of
		/// Dorleren Connect-incompatible devices if the portable (Windows) remounting
		/// methodology is required. May only be enabled on Windows systems.</param>
		public DeviceRepository(IEnumerable<IClientDevice> knownDevices,
								CoreService service,
								bool remountDevices = false)
		{
			GAssert.ArgumentIsNotNull(() => knownDevices, "knownDevices");
			GAssert.ArgumentIsNotNull(() => service, "service");

			m_service = service;
			m_devicesToPoll = new HashSet<long>();
			m_remountDevices = remountDevices;

			SetDevices(knownDevices);

			m_service.AttachedDevicesRefreshFinished += OnRefreshFinished;
			m_service.DevicesAttachedV2 += CoreService_DevicesAttached;
			m_service.DevicesDetachedV2 += CoreService_DevicesDetached;
			m_service.DevicesUpdated += CoreService_DevicesUpdated;
			if (m_remountDevices)
			{
				m_service.UnsupportedDevicesAttached += UnsupportedDevicesAttached;
			}
		}

		public void Dispose()
		{
			m_service.AttachedDevicesRefreshFinished -= OnRefreshFinished;
			m_service.DevicesAttachedV2 -= CoreService_DevicesAttached;
			m_service.DevicesDetachedV2 -= CoreService_DevicesDetached;
			m_service.DevicesUpdated -= CoreService_DevicesUpdated;
			// Removing a handler that was never added is a no-op, so this is harmless when
			// remounting is disabled.
			m_service.UnsupportedDevicesAttached -= UnsupportedDevicesAttached;
		}

		#region Internal/Public methods

		public void SetCurrentDevice(long unitID)
		{
			// No event fires when the ID is unchanged. The ID is not checked against the
			// dictionary, so CurrentDevice may then be null.
			if(m_currentUnitID != unitID)
			{
				m_currentUnitID = unitID;
				OnCurrentDeviceSwitched();
			}
		}

		public bool RefreshAttachedDevices()
		{
			lock(m_refreshLock)
			{
				if(!m_isRefreshing)
				{
					GLog.Debug("DeviceRepository: RefreshDevices");
					m_isRefreshing = true;

					try
					{
						CoreService.Instance.BeginRefreshingAttachedDevices(false);
					}
					catch (CoreServiceCallFailedException)
					{
						GLog.Error("Failed to refresh: CoreService call failed");
						m_isRefreshing = false;
					}
					catch (CoreServiceUnavailableException)
					{
						GLog.Error("Failed to refresh: CoreService is unavailable");
						m_isRefreshing = false;
					}
				}
			}
			// Read after the lock is released. True means a refresh is in flight, whether this
			// call started it or an earlier one did. False means the service call failed.
			return m_isRefreshing;
		}

		/// <summary>
		/// Add device to known Device collection.
		/// This currently used by Activation VM, which checks
		/// software for certain device identified by CORE
		/// </summary>
		/// <param name="device"></param>
		/// <returns></returns>
		public bool AddDevice(IClientDevice device)
		{
			m_devices.Add(device.UnitID, device);
			RaisePropertyChanged(() => AllDevices);

			// Dictionary.Add throws on a duplicate UnitID. The attach handling is posted to the UI
			// thread and forces the added device to become current.
			DispatcherHelper.CheckBeginInvokeOnUI(() => HandleDeviceAttached(device, true));
			return true;
		}

		/// <summary>
		/// Tell dorleren core to remove storage and software from device and delete device
		/// </summary>
		/// <param name="unitID"></param>
		/// <returns></returns>
		public bool ForgetDevice(long unitID)
		{
			try
			{
				// Core is told first, so when that call fails the local list is left untouched and
				// false is returned.
				m_service.ForgetDevice(unitID);
			}
			catch (CoreException e)
			{
				GLog.Warning("Unable to delete device {0}", unitID);
				GLog.Warning(e);
				return false;
			}

			IClientDevice device;
			if(!m_devices.TryGetValue(unitID, out device))
			{
				GLog.Warning(
					"Unable to delete device {0}. Device was not found.",
					unitID);
				return false;
			}

			m_devices.Remove(unitID);

			bool switchedCurrentDevice = false;
			if(unitID == m_currentUnitID)
			{
				// Raised before the new ID is chosen, while CurrentDevice still resolves to null
				// because the entry is gone. Listeners see null first, then DeviceForgotten, then
				// the replacement device.
				OnCurrentDeviceSwitched();
				// Picks whichever entry enumerates first, or UnitIDNone when no devices remain.
				m_currentUnitID = (m_devices.Any() ? m_devices.First().Value.UnitID : UnitIDNone);
				switchedCurrentDevice = true;
			}

			RaisePropertyChanged(() => AllDevices);

			var forgottenEvent = DeviceForgotten;
			if(forgottenEvent != null)
			{
				forgottenEvent(this, new KnownDeviceEventArgs(device));
			}

			if(switchedCurrentDevice)
			{
				OnCurrentDeviceSwitched();
			}

			return true;
		}

		
		
		public void SetDevices(IEnumerable<IClientDevice> knownDevices)
		{
			m_devices = new Dictionary<long, IClientDevice>();

			long current = UnitIDNone;
			var remounted = false;
			foreach(var device in knownDevices)
			{
				// Devices being remounted are left out here; they return through the attach events
				// after the refresh below.
				if(DeviceNeedsRemounting(device))
				{
					RemountUtilities.RemountMassStorage(device.MountPoint);
					remounted = true;
				}
				else
				{
					m_devices[device.UnitID] = device;
					// First choice is the first connected non-ANT device.
					if(current == UnitIDNone && device.IsConnected && !device.IsAntDevice)
						current = device.UnitID;
				}
			}
			// Otherwise any non-ANT device, and failing that the first device.
			if((current == UnitIDNone) && m_devices.Any())
			{
				var nonAntCandidate = m_devices.FirstOrDefault(x => !x.Value.IsAntDevice);
				// FirstOrDefault yields the default pair when there is no non-ANT entry, which
				// this comparison detects.
				current = !nonAntCandidate.Equals(default(KeyValuePair<long,IClientDevice>)) ? nonAntCandidate.Key : m_devices.First().Key;
			}

			m_currentUnitID = current;

			// ugly dispatcher for now - even if not strictly needed on windows and in dotnet
			DispatcherHelper.CheckBeginInvokeOnUI(
				() =>
					{
						var handler = PropertyChangedHandler;
						if(handler != null)
						{
							handler(
								this, new PropertyChangedEventArgs("AllDevices"));
						}

						OnCurrentDeviceSwitched();
					});
			if(remounted)
			{
				RefreshAttachedDevices();
			}
		}

		public void PollForDevice(long unitId)
		{
			lock(m_devicesToPoll)
			{
				m_devicesToPoll.Add(unitId);
				var poll = unitId == UnitIDNone;

				if(m_pollTimer == null)
				{
					// The timer fires at once and then every 5000 ms. Its poll flag is fixed when
					// the timer is created, so later calls only add IDs to the set.
					m_pollTimer = new Timer(RefreshDevices,
										  poll,
										  0,
										  5*1000);
				}
			}
		}

		public void StopPollingForDevice(long unitId)
		{
			lock(m_devicesToPoll)
			{
				// Any stop also clears the UnitIDNone wildcard, and the timer is disposed only
				// once no IDs are left to poll.
				m_devicesToPoll.Remove(UnitIDNone);
				m_devicesToPoll.Remove(unitId);
				if(!m_devicesToPoll.Any() && m_pollTimer != null)
				{
					m_pollTimer.Dispose();
					m_pollTimer = null;
				}
			}
		}

		#endregion Internal/Public methods

		#region On Events

		private void CoreService_DevicesAttached(IEnumerable<CoreDeviceDto> knowns, IEnumerable<CoreDeviceDto> news)
		{
			ParallelQuery<CoreDeviceDto> remountDevices = null;
			if (m_remountDevices)
			{
				// This PLINQ query is deferred, so Except, Any and ForAll each evaluate
				// DeviceNeedsRemounting again over knowns and news.
				remountDevices = knowns
					// Known Devices that need remounting are already mounted.
					// We haven't been informed of unsupported devices yet,
					// so linq should return all Known empty mass storage devices.
					.Where(x => DeviceNeedsRemounting(x))
					// Concat Unknown devices that need remounting
					.Concat(news.Where(x => DeviceNeedsRemounting(x)))
					.AsParallel();

				// Remove devices from knowns, so that
				// we don't attempt to attach an unmounted or ejected drive.
				knowns = knowns.Except(remountDevices);
			}

			// Materialised once so the attach loop below sees the same filtered set that
			// AttachDevices stored.
			var knownsList = knowns as IList<CoreDeviceDto> ?? knowns.ToList();
			AttachDevices(knownsList);
			foreach (var device in knownsList)
			{
				// AttachDevices has just stored an entry for every ID in knownsList, so this
				// indexer lookup cannot miss.
				var d = m_devices[device.UnitId];
				HandleDeviceAttached(d);
			}

			// Remount here so we don't have to fire anything
			// twice for devices from the flow above. Anything
			// that needs remounting here will again appear in
			// the list of attached devices after refreshing.
			if (m_remountDevices &&
				remountDevices.Any())
			{
				remountDevices.ForAll(
					x => RemountUtilities.RemountMassStorage(x.MountPoint));

				// Previously a call was made to
				// CoreService_DevicesUpdated here,
				// but it seems to have created race
				// conditions where we get multiple events
				// fired for device updates

				RefreshAttachedDevices();
			}
		}

		private void CoreService_DevicesDetached(IEnumerable<CoreDeviceDto> known, IEnumerable<CoreDeviceDto> unknown)
		{
			bool switchedCurrentDevice = false;
			bool allDevices = false;
			
			// Only IDs already held are touched. A detached device stays listed, replaced by a
			// fresh ClientDevice built from the DTO; the unknown list is ignored.
			foreach(var d in known)
			{
				if(m_devices.ContainsKey(d.UnitId))
				{
					allDevices = true;

					var dev = new ClientDevice(d);
					m_devices[d.UnitId] = dev;
					
					var detached = DeviceDetached;
					if(detached != null)
					{
						detached(this, new KnownDeviceEventArgs(dev));
					}

					OnDeviceUpdated(dev);

					if(d.UnitId == m_currentUnitID)
					{
						switchedCurrentDevice = true;
					}
				}
			}
			RaiseEvents(allDevices, switchedCurrentDevice);
		}

		private void CoreService_DevicesUpdated(List<CoreDeviceDto> devices,
												List<CoreDeviceDetailRetrievalStatus> status)
		{
			// Known devices that need remounting are already mounted.
			// We haven't been informed of unsupported devices
			// that need remounting yet, so there is nothing to
			// handle here.

			if(!devices.Any())
			{
				return;
			}

			bool switchedCurrentDevice = false;
			bool knownDevicesChanged = false;
			
			// Updates for IDs the repository does not hold are ignored.
			foreach(var d in devices)
			{
				// Check if it is in the list of known devices
				if(m_devices.ContainsKey(d.UnitId))
				{
					knownDevicesChanged = true;

					var dev = new ClientDevice(d);
					m_devices[d.UnitId] = dev;

					OnDeviceUpdated(dev);

					if(d.UnitId == m_currentUnitID)
					{
						switchedCurrentDevice = true;
					}
				}
			}
			RaiseEvents(knownDevicesChanged, switchedCurrentDevice);
		}

		/// <summary>
		/// Raise any event or properties changed for devices just found
		/// </summary>
		/// <param name="device"></param>
		/// <param name="forceAsCurrent"></param>
		private void HandleDeviceAttached(IClientDevice device, bool forceAsCurrent = false)
		{
			if(device != null)
			{
				try
				{
					// A failure to start the server update check is only logged; the attach events
					// still fire.
					m_service.BeginRetrievingDeviceUpdatesFromServer(device.UnitID);
				}
				catch (CoreException e)
				{
					GLog.Warning("Unable to start checking for updates for device: {0}", device.UnitID);
					GLog.Warning(e);
				}

				var attachedEvent = DeviceAttached;
				if(attachedEvent != null)
					attachedEvent(this, new KnownDeviceEventArgs(device));

				// Takes over as current when there is no current device, the current one is
				// disconnected, or the caller forces it.
				if(CurrentDevice == null || !CurrentDevice.IsConnected || forceAsCurrent)
					SetCurrentDevice(device.UnitID);

				// Attaching a device ends polling for its ID and for the UnitIDNone wildcard.
				StopPollingForDevice(device.UnitID);
			}
		}

		/// <summary>
		/// Attach/connect runtime to "left over" but attached devices
		/// </summary>
		/// <param name="knownDevices"></param>
		private void AttachDevices(IEnumerable<CoreDeviceDto> knownDevices)
		{
			// CORE thinks it is "connected", but we need call HandleDeviceAttached
			var knownList = knownDevices as IList<CoreDeviceDto> ?? knownDevices.ToList();
			if(!knownList.Any())
			{
				return;
			}

			bool switchedCurrentDevice = false;
			var allDevices = knownList.Any(); // m_devices is empty, so if knowns is not empty, then allDevices is set

			foreach(var d in knownList)
			{
				m_devices[d.UnitId] = new ClientDevice(d);
				if(d.UnitId == m_currentUnitID)
				{
					switchedCurrentDevice = true;
				}
			}

			RaiseEvents(allDevices, switchedCurrentDevice);
		}

		private void RaiseEvents(bool allDevices, bool currentDevicePropChanged)
		{
			bool isCurrentDeviceSwitched = false;
			// The current ID is repaired synchronously, before the UI post, so reads made in the
			// meantime already see a valid ID or UnitIDNone.
			if(!m_devices.ContainsKey(m_currentUnitID))
			{
				m_currentUnitID = m_devices.Any() ? m_devices.First().Value.UnitID : UnitIDNone;
				isCurrentDeviceSwitched = true;
			}

			DispatcherHelper.CheckBeginInvokeOnUI(() =>
			{
				if(allDevices)
				{
					RaisePropertyChanged(() => AllDevices);
				}
				if(isCurrentDeviceSwitched)
				{
					OnCurrentDeviceSwitched();
				}
				if(currentDevicePropChanged)
				{
					OnCurrentDevicePropertiesChanged();
				}
			});
		}

		private void OnCurrentDeviceSwitched()
		{
			var device = CurrentDevice;
			var switchedEvent = CurrentDeviceSwitched;
			if(switchedEvent != null)
			{
				switchedEvent(this, new KnownDeviceEventArgs(device));
			}
			RaisePropertyChanged<IClientDevice>(() => CurrentDevice);
		}

		private void OnCurrentDevicePropertiesChanged()
		{
			var device = CurrentDevice;
			var propsChangedEvent = CurrentDevicePropertiesChanged;
			if (propsChangedEvent != null)
			{
				propsChangedEvent(this, new KnownDeviceEventArgs(device));
			}
			RaisePropertyChanged<IClientDevice>(() => CurrentDevice);
		}

		private void OnDeviceUpdated(IClientDevice device)
		{
			var e = DeviceUpdated;
			if (e != null)
			{
				e(this, new KnownDeviceEventArgs(device));
			}
		}

		/// <summary>
		/// Timer-based callback to check for new devices
		/// </summary>
		/// <param name="state"></param>
		private void RefreshDevices(object state)
		{
			// The state is the boxed bool handed to the Timer in PollForDevice.
			var poll = (bool)state;

			// Shares m_refreshLock and m_isRefreshing with RefreshAttachedDevices, so timer ticks
			// and explicit requests never start a second refresh while one is outstanding.
			lock(m_refreshLock)
			{
				if (!m_isRefreshing)
				{
					GLog.Debug("DeviceRepository: RefreshDevices");
					m_isRefreshing = true;

					try
					{
						CoreService.Instance.BeginRefreshingAttachedDevices(poll);
					}
					catch (CoreServiceCallFailedException)
					{
						GLog.Error("Failed to refresh: CoreService call failed");
						m_isRefreshing = false;
					}
					catch (CoreServiceUnavailableException)
					{
						GLog.Error("Failed to refresh: CoreService is unavailable");
						m_isRefreshing = false;
					}
				}
			}
		}

		private void OnRefreshFinished(CoreException e)
		{
			GLog.Debug("DeviceRepository: OnRefreshFinished");
			lock(m_refreshLock)
			{
				// Cleared whether or not e carries an error, so the next refresh can start.
				m_isRefreshing = false;
			}

			var refreshFinished = RefreshAttachedDevicesFinished;
			if (refreshFinished != null)
			{
				refreshFinished(this, new EventArgs());
			}
		}

		#endregion On Events

		private bool DeviceNeedsRemounting(IClientDevice device)
		{
			// False when remounting is disabled or there is no mount point. Otherwise true for
			// UNKNOWN_STORAGE, or for XD_TYPE_DRIVE mounted anywhere other than the remount
			// directory formatted with its unit ID, compared case-insensitively. Keep this in step
			// with the CoreDeviceDto overload.
			return m_remountDevices &&
				   device.MountPoint != null &&
				   (
					// Devices needing remounting but appear as CARD_DRIVE_STORAGE or
					// unmounted STORAGE are labeled UNKNOWN_STORAGE by Windows...
					// PLAIN_UNKNOWN_STORAGE appears to be empty...
					// Only ALIEN_UNKNOWN_STORAGE and NONALIEN_UNKNOWN_STORAGE are actionable.

					device.MountPoint.DeviceStorageType == DeviceMountPoint.StorageType.UnmountedButAttached ||
					// 'Normal' case when device is mounted appropriately.
					// Don't remount devices already mounted at the correct mount point
					(
						device.MountPoint.DeviceStorageType == DeviceMountPoint.StorageType.MassStorage &&
						// Being defensive with case of strings, in case Core changes
						!string.Format(RemountUtilities.DeviceRemountDirectory, device.UnitID).EqualsIgnoreCase(device.MountPoint.Value.ToString())
					));
		}

		private bool DeviceNeedsRemounting(CoreDeviceDto device)
		{
			return m_remountDevices &&
				   device.MountPoint != null &&
				   (device.MountPoint.DeviceStorageType == DeviceMountPoint.StorageType.UnmountedButAttached ||
					(device.MountPoint.DeviceStorageType == DeviceMountPoint.StorageType.MassStorage &&
						!string.Format(RemountUtilities.DeviceRemountDirectory, device.UnitId).EqualsIgnoreCase(device.MountPoint.Value.ToString())
					));
		}

		private void UnsupportedDevicesAttached(List<CoreDeviceDto> devices)
		{
			if (m_remountDevices)
			{
				// Only UNKNOWN_STORAGE cards are remounted; the refresh afterwards lets them
				// arrive as attached devices.
				var mountableCards = devices
					.Where(x => x.MountPoint.DeviceStorageType == DeviceMountPoint.StorageType.UnmountedButAttached)
					.AsParallel();
				if (mountableCards.Any())
				{
					mountableCards.ForAll(
						x => RemountUtilities.RemountMassStorage(x.MountPoint));

					// Previously a call was made to
					// CoreService_DevicesUpdated here,
					// but it seems to have created race
					// conditions where we get multiple events
					// fired for device updates

					RefreshAttachedDevices();
				}
			}
		}
	}
}
