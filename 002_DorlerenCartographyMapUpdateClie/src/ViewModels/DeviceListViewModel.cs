/*
 * Keeps a UI-bound list of device items in step with a device repository and an operation queue
 * repository. The list is rebuilt whenever the repository reports a change to AllDevices or an
 * attached device, and a trailing add-device entry is appended after the devices. The selected
 * item is mapped to the repository's current device by UnitID. RefreshCommand asks the core
 * service, from a pool thread, to rescan attached devices, and IsRefreshing stays true until the
 * service reports it finished or a known failure is caught. Cleanup detaches every handler the
 * constructor adds.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Dorleren.Cartography.MapUpdate.Client.Core;
using Dorleren.Cartography.MapUpdate.Client.Core.Device;
using Dorleren.Cartography.MapUpdate.Client.Core.Messaging;
using Dorleren.Cartography.MapUpdate.Client.Core.Mvvm;
using Dorleren.Cartography.MapUpdate.Client.Core.Operation;
using Dorleren.Cartography.MapUpdate.Client.Core.Repositories;
using Dorleren.Cartography.MapUpdate.CoreLibrary;
using Dorleren.Cartography.MapUpdate.Device.DataTypes;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Threading;
using System.Collections.ObjectModel;
using Dorleren.Cartography.MapUpdate.GLib.Logging;

namespace Dorleren.Cartography.MapUpdate.Client.renu.ViewModels
{
	public class DeviceListViewModel : NotifyOnUIThreadViewModelBase
	{
		#region Fields

		private readonly ObservableCollection<IDeviceListItemViewModel> m_allDevices = new ObservableCollection<IDeviceListItemViewModel>();
		private readonly IDeviceRepository m_deviceRepo;
		private readonly IOperationQueueRepository m_queueRepo;
		private bool m_isRefreshing;

		#endregion

		#region Properties

		public bool AnyDevices
		{
			// Reads the repository, not m_allDevices, so the add entry is not counted and devices
			// skipped for lacking a queue still count.
			get { return m_deviceRepo.AllDevices.Any(); }
		}

		public ObservableCollection<IDeviceListItemViewModel> AllDevices
		{
			get { return m_allDevices; }
		}

		public IDeviceListItemViewModel CurrentDevice
		{
			get
			{
				if (m_deviceRepo.CurrentDevice != null)
				{
					// Matches by UnitID because items are recreated on each rebuild; the Device
					// null check excludes the add entry, and null results when the current device
					// has no item.
					return m_allDevices.FirstOrDefault(x => x.Device != null &&
					                                        x.Device.UnitID == m_deviceRepo.CurrentDevice.UnitID);
				}

				return null;
			}
			set
			{
				if (value != null)
				{
					IDeviceListItemViewModel item = value;

					// The add entry has no device, so choosing it opens the About screen instead;
					// the rebuild then raises CurrentDevice again so a bound selection is reread
					// from the repository.
					if (item.HasDevice)
					{
						m_deviceRepo.SetCurrentDevice(item.Device.UnitID);
					}
					else
					{
						ChangeScreenMessage.Send(ScreenType.About);
						SetupDeviceListItems();
					}
				}
			}
		}

		public bool IsRefreshing
		{
			get
			{
				return m_isRefreshing;
			}

			set
			{
				m_isRefreshing = value;
				RaisePropertyChanged(() => IsRefreshing);
			}
		}

		public RelayCommand RefreshCommand { get; private set; }

		#endregion

		public DeviceListViewModel(IDeviceRepository deviceRepo, IOperationQueueRepository opQueueRepo)
		{
			m_deviceRepo = deviceRepo;
			m_queueRepo = opQueueRepo;
			SetupDeviceListItems();
			// Subscribed after the first build, so later repository changes trigger rebuilds.
			m_deviceRepo.PropertyChanged += DeviceRepo_PropertyChanged;
			m_deviceRepo.CurrentDevicePropertiesChanged += DeviceRepoOnCurrentDevicePropertiesChanged;
			m_deviceRepo.CurrentDeviceSwitched += DeviceRepoOnCurrentDeviceSwitched;
			m_deviceRepo.DeviceAttached += DeviceRepoOnDeviceAttached;

			// CoreService is a shared instance, so this handler stays attached until Cleanup runs.
			CoreService.Instance.AttachedDevicesRefreshFinished += OnRefreshFinished;
			RefreshCommand = new RelayCommand(Refresh);
		}

		public override void Cleanup()
		{
			m_deviceRepo.PropertyChanged -= DeviceRepo_PropertyChanged;
			m_deviceRepo.CurrentDevicePropertiesChanged -= DeviceRepoOnCurrentDevicePropertiesChanged;
			m_deviceRepo.CurrentDeviceSwitched -= DeviceRepoOnCurrentDeviceSwitched;
			m_deviceRepo.DeviceAttached -= DeviceRepoOnDeviceAttached;

			CoreService.Instance.AttachedDevicesRefreshFinished -= OnRefreshFinished;
			base.Cleanup();
		}

		private void SetupDeviceListItems()
		{
			List<IDeviceListItemViewModel> devices = new List<IDeviceListItemViewModel>();
			foreach (IClientDevice device in m_deviceRepo.AllDevices)
			{
				// Each device's queue supplies the progress shown on its item.
				var queue = m_queueRepo.GetOperationQueue(device.UnitID);
				// A device without an operation queue yet is skipped; the rest of the list is
				// still rebuilt.
				if (queue == null)
					continue;
				DeviceListItemViewModel deviceItem = new DeviceListItemViewModel(device, queue.QueueProgress);
				devices.Add(deviceItem);
			}

			//Add 'AddDeviceListItemViewModel'
			AddDeviceListItemViewModel addItem = new AddDeviceListItemViewModel();
			devices.Add(addItem);

			// Repository events may arrive off the UI thread; the list is built here, but the
			// bound collection is only cleared and refilled on the UI thread.
			GalaSoft.MvvmLight.Threading.DispatcherHelper.CheckBeginInvokeOnUI(() =>
			{
				m_allDevices.Clear();

				foreach (IDeviceListItemViewModel device in devices)
				{
					m_allDevices.Add(device);
				}
				RaisePropertyChanged(() => AllDevices);
				RaisePropertyChanged(() => CurrentDevice);
				RaisePropertyChanged(() => AnyDevices);
			});
		}

		private void Refresh()
		{
			IsRefreshing = true;
			// Runs on a pool thread so the two-second pause does not block the UI.
			ThreadPool.QueueUserWorkItem(s =>
			{
				Thread.Sleep(2000); //Wait so I can access the device
				try
				{
					// This only starts the rescan; IsRefreshing is cleared later by
					// OnRefreshFinished, or here on either caught failure.
					CoreService.Instance.BeginRefreshingAttachedDevices(false);
				}
				catch (CoreServiceCallFailedException)
				{
					GLog.Error("Failed to refresh: CoreService call failed");
					IsRefreshing = false;
				}
				catch (CoreServiceUnavailableException)
				{
					GLog.Error("Failed to refresh: CoreService is unavailable");
					IsRefreshing = false;
				}
			});
		}

		private void DeviceRepoOnCurrentDeviceSwitched(object sender, KnownDeviceEventArgs knownDeviceEventArgs)
		{
			RaisePropertyChanged(() => CurrentDevice);
		}

		private void DeviceRepoOnCurrentDevicePropertiesChanged(object sender, KnownDeviceEventArgs knownDeviceEventArgs)
		{
			RaisePropertyChanged(() => CurrentDevice);
		}


		void DeviceRepo_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			// Only an AllDevices change rebuilds the list; other repository properties are
			// ignored.
			if (e.PropertyName == "AllDevices") SetupDeviceListItems();
		}

		private void DeviceRepoOnDeviceAttached(object sender, KnownDeviceEventArgs knownDeviceEventArgs)
		{
			SetupDeviceListItems();
		}

		private void OnRefreshFinished(CoreException error)
		{
			// The error is ignored, so the flag clears whether the rescan succeeded or failed.
			IsRefreshing = false;
		}
	}
}
