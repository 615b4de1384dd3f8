using System;
using Dorleren.Cartography.MapUpdate.Client.Core.Device;

namespace Dorleren.Cartography.MapUpdate.Client.Core.Repositories
{
	/// <summary>
	/// Event data for when a new device is found.
	/// </summary>
	public class NewDeviceEventArgs : EventArgs
	{
		/// <summary>
		/// The previously unknown device, as IClientDeviceInfo.
		/// </summary>
		public IClientDeviceInfo Device { get; private set; }

		/// <summary>
		/// Constructor - creates new object.
		/// </summary>
		/// <param name="device">The newly added device</param>
		public NewDeviceEventArgs( IClientDeviceInfo device )
		{
			// Carries IClientDeviceInfo rather than IClientDevice. It is stored as given, without
			// a null check.
			Device = device;
		}
	}
}
