using System;
using Dorleren.Cartography.MapUpdate.Client.Core.Device;

namespace Dorleren.Cartography.MapUpdate.Client.Core.Repositories
{
	/// <summary>
	/// Event Arguments for DeviceAttached and DeviceDetached events.
	/// </summary>
	public class KnownDeviceEventArgs : EventArgs
	{
		/// <summary>
		/// IClientDevice attached or detached
		/// </summary>
		public IClientDevice Device { get; private set; }

		/// <summary>
		/// KnownDeviceEventArgs constructor
		/// </summary>
		/// <param name="device">IClientDevice for the new or removed device</param>
		public KnownDeviceEventArgs( IClientDevice device )
		{
			// Also carried by DeviceForgotten. The device is stored as given, without a null
			// check.
			Device = device;
		}
	}
}
