#region Using Directives

using System;
using System.Collections.Generic;
using System.ComponentModel;
using Dorleren.Cartography.MapUpdate.Client.Core.Device;

#endregion

namespace Dorleren.Cartography.MapUpdate.Client.Core.Repositories
{
   /// <summary>
   /// Defines the members that must be implemented by a repository class that
   /// keeps track of information about devices that have been attached in 
   /// the.
   /// </summary>
   public interface IDeviceRepository : INotifyPropertyChanged
   {
      /// <summary>
      /// Gets a collection of all the devices that have been attached since the 
      /// device list was last refreshed.
      /// </summary>
      /// <value>A collection of objects that expose information about attached devices.</value>
      IEnumerable<IClientDevice> AllDevices { get; }

      /// <summary>
      /// Gets the currently-selected device.
      /// </summary>
      /// <value>The object that exposes information about a currently-selected device.</value>
      IClientDevice CurrentDevice { get; }

      /// <summary>
      /// Switches the current active device to a device with a given Unit ID.
      /// </summary>
      /// <param name="unitID">The Unit ID of the device to switch to.</param>
      /// <exception cref="System.ArgumentException">The client application does not currently have 
      /// any knowledge of a device with the specified unit ID.  Check either the <see cref="IDeviceRepository.AllDevices" />
      /// collection or the <see cref="IDeviceRepository.CurrentDevice" /> property for valid unit IDs to specify.</exception>
      void SetCurrentDevice( long unitID );

      /// <summary>
      /// Adds a device to the repository
      /// </summary>
      /// <param name="device">The device to add.</param>
      /// <returns><c>true</c> if the device is successfully added; otherwise <c>false</c> if a device with 
      /// the same unit ID has already been added.</returns>
      /// <exception cref="System.ArgumentNullException">device parameter is null</exception>
      bool AddDevice( IClientDevice device );

      /// <summary>
      /// Instructs the device repository to generate a new, empty list of attached 
      /// devices.  This should be used when a device has been detached from the 
      /// computer, and you want the repository to forget everything it knows about 
      /// it.  Internally, this will raise the <see cref="IDeviceRepository.DeviceForgotten" /> event.
      /// </summary>
      bool ForgetDevice( long unitID );

      /// <summary>
      /// Instructs the device repository to re-scan for locally-attached devices.
      /// </summary>
      /// <remarks>This method is typically used when the UI receives notification that a WM_DEVICECHANGE
      /// notification has been received.  This will cause the <see cref="IDeviceRepository.RefreshAttachedDevicesFinished" />
      /// event to be raised once the attached device list has been brought up-to-date with the devices 
      /// that are currently attached.</remarks>
      bool RefreshAttachedDevices();

      /// <summary>
      /// Tells the device repository to use this collection as its standard collection.
      /// </summary>
      void SetDevices( IEnumerable<IClientDevice> knownDevices );

      /// <summary>
      /// Adds a unit ID to list of devices to poll for device changes every timer interval.
      /// </summary>
      void PollForDevice( long unitId );

      /// <summary>
      /// Removes a unit ID from list of devices to poll for device changes.
      /// </summary>
      void StopPollingForDevice( long unitId );

      /// <summary>
      /// Raised when a call to <see cref="IDeviceRepository.RefreshAttachedDevices" /> has completed 
      /// and the list of attached devices has been refreshed.
      /// </summary>
      event EventHandler RefreshAttachedDevicesFinished;

      /// <summary>
      /// Raised when a <see cref="IClientDevice" /> is attached.
      /// </summary>
      event EventHandler<KnownDeviceEventArgs> DeviceAttached;

      /// <summary>
      /// Raised when a <see cref="IClientDevice" /> is detached.
      /// </summary>
      event EventHandler<KnownDeviceEventArgs> DeviceDetached;

      /// <summary>
      /// Raised when a <see cref="IClientDevice" /> is forgotten.
      /// </summary>
      event EventHandler<KnownDeviceEventArgs> DeviceForgotten;

      /// <summary>
      /// Raised when the current Dorleren device is switched.
      /// </summary>
      event EventHandler<KnownDeviceEventArgs> CurrentDeviceSwitched;

      /// <summary>
      /// Raised when a property of the current Dorleren device is changed.
      /// </summary>
      event EventHandler<KnownDeviceEventArgs> CurrentDevicePropertiesChanged;

      /// <summary>
      /// Raised when a field is updated on any of the known attached Dorleren devices.
      /// </summary>
      event EventHandler<KnownDeviceEventArgs> DeviceUpdated;
   }
}
