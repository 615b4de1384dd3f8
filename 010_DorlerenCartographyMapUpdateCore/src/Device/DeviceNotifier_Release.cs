/*
 * Registers a service for Windows device-interface arrival and removal broadcasts, then filters
 * each broadcast by the vendor ID in its device name before asking DeviceManager to rescan. Start
 * must run with the service handle before NotifyDeviceEvent is fed events, and Stop undoes the
 * registration using the handle that Start stored. A small XML reader subclass ties a parser to
 * one storage type and carries a manufacturer ID.
 */
using Dorleren.Cartography.MapUpdate.Device.Detection;
using Dorleren.Cartography.MapUpdate.Device.Detection.DotNet;
using Dorleren.Cartography.MapUpdate.GLib.Logging;
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

namespace Dorleren.Cartography.MapUpdate.CoreService.Device
{
	/// <summary>
	/// Registers a service handle for device-interface arrival and removal messages. It rescans
	/// devices when the device name contains the Dorleren vendor ID.
	/// </summary>
	public class DeviceNotifier_Release
	{
		public const Int32 DEVICE_NOTIFY_SERVICE_HANDLE = 1;
		public const Int32 DEVICE_NOTIFY_ALL_INTERFACE_CLASSES = 4;
		/// <summary>
		/// These are the only two event codes NotifyDeviceEvent reacts to; any other code falls
		/// through the switch unhandled.
		/// </summary>
		public const Int32 DBT_DEVICEARRIVAL = 0x8000;
		public const Int32 DBT_DEVICEREMOVECOMPLETE = 0x8004;
		public const Int32 DBT_DEVTYP_DEVICEINTERFACE = 5;
		/// <summary>
		/// The fixed 16-byte GUID and 128-character name make the marshaled size constant, so
		/// Marshal.SizeOf gives the value Windows expects in dbcc_size.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		public struct DEV_BROADCAST_DEVICEINTERFACE
		{
			public Int32 dbcc_size;
			public Int32 dbcc_devicetype;
			public Int32 dbcc_reserved;

			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 16, ArraySubType = UnmanagedType.U1)]
			public byte[] dbcc_classguid;

			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
			public char[] dbcc_name;
		}
		/// <summary>
		/// This is the common prefix of every broadcast, read first to learn the payload type
		/// before reading the larger structure.
		/// </summary>
		public struct DEV_BROADCAST_HDR
		{
			public Int32 dbcc_size;
			public Int32 dbcc_devicetype;
			public Int32 dbcc_reserved;
		}
		[DllImport("user32.dll", SetLastError = true)]
		public static extern IntPtr RegisterDeviceNotification(IntPtr intPtr, IntPtr notificationFilter, Int32 flags);
		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		public static extern UInt32 UnregisterDeviceNotification(IntPtr hHandle);
		private const String DorlerenVendorID = "vid_091e";
		private const String ANTVenderID= "vid_0fcf";
		private IntPtr m_deviceEventHandle;
		/// <summary>
		/// The handle must be a service status handle, because the flags passed below include
		/// DEVICE_NOTIFY_SERVICE_HANDLE.
		/// </summary>
		public void Start(IntPtr handle)
		{
			using (var scope = new GLogScope())
			{
				var dbcc = new DEV_BROADCAST_DEVICEINTERFACE();
				var stringSize = Marshal.SizeOf(dbcc);

				dbcc.dbcc_size = stringSize;
				dbcc.dbcc_devicetype = DBT_DEVTYP_DEVICEINTERFACE;

				var intPtr = new IntPtr();
				intPtr = Marshal.AllocHGlobal(stringSize);
				Marshal.StructureToPtr(dbcc, intPtr, true);
				// The flags combine to 1 | 4 = 5, so every interface class is reported and the
				// zeroed class GUID in the filter does not narrow the results.
				m_deviceEventHandle = RegisterDeviceNotification(handle, intPtr, DeviceNotifier_Release.DEVICE_NOTIFY_SERVICE_HANDLE | DeviceNotifier_Release.DEVICE_NOTIFY_ALL_INTERFACE_CLASSES);

				// A failed registration is only logged; m_deviceEventHandle stays zero and no
				// events arrive.
				if (m_deviceEventHandle == IntPtr.Zero)
				{
					scope.Log("Failed to register for device notifications.");
				}
			}
		}

		public void Stop()
		{
			try
			{
				UnregisterDeviceNotification(m_deviceEventHandle);
			}
			catch (Exception exception)
			{
				if (!(exception is DllNotFoundException || exception is EntryPointNotFoundException))
					throw;
				// Not on Windows (mono-service): Start never registered, so there is nothing to undo.
				GLog.Warning("Cannot unregister device notifications.");
				GLog.Warning(exception);
			}
		}

		internal void NotifyDeviceEvent(int eventType, IntPtr eventData)
		{
			switch (eventType)
			{
				case DeviceNotifier_Release.DBT_DEVICEARRIVAL:
				case DeviceNotifier_Release.DBT_DEVICEREMOVECOMPLETE:
					// Only the header is read here, so non-interface broadcasts are never read as
					// the full interface structure.
					var hdr = (DeviceNotifier_Release.DEV_BROADCAST_HDR)Marshal.PtrToStructure(eventData, typeof(DeviceNotifier_Release.DEV_BROADCAST_HDR));
					if (hdr.dbcc_devicetype == DBT_DEVTYP_DEVICEINTERFACE)
					{
						var deviceInterface = (DeviceNotifier_Release.DEV_BROADCAST_DEVICEINTERFACE)Marshal.PtrToStructure(eventData, typeof(DeviceNotifier_Release.DEV_BROADCAST_DEVICEINTERFACE));
						// The string keeps the whole 128-character buffer, including trailing null
						// characters, but the case-insensitive search still finds the vendor ID.
						var deviceNameString = new String(deviceInterface.dbcc_name);
						var vendorIndex = deviceNameString.IndexOf(DorlerenVendorID, StringComparison.OrdinalIgnoreCase);
						using (var scope = new GLogScope())
						{
							if (vendorIndex > 0)
							{
								// The rescan runs on a worker task, so the five-second sleep does
								// not block the thread that delivers device events.
								Task.Factory.StartNew(() =>
								{
									// Registry won't propagate immediately. Add delay.
									scope.Log("NotifyDeviceEvent notifies on this change");
									DeviceManager.Instance.NotifyDevicesChanged();									
									// Arrivals trigger a second rescan five seconds after the
									// first; removals trigger only one.
									if (eventType == DBT_DEVICEARRIVAL)
									{
                                        //wait 5 seconds and check again
										Thread.Sleep(5 * 1000);
										scope.Log("second call on arrival");
										DeviceManager.Instance.NotifyDevicesChanged();
									};
								});
							}
							else
							{
								scope.Log("Ignoring non-Dorleren device {0}", deviceNameString);
							}
						}
					}
					break;
			}
		}
	}
	/// <summary>
	/// Parses device XML as the DorlerenModeAnt storage type and keeps the manufacturer ID passed
	/// in, returning it unchanged from GetManufacturerID.
	/// </summary>
	internal class DorlerenModeMigrationReader : DeviceXmlParser
	{
		public DorlerenModeMigrationReader(System.IO.Stream stream, UInt16 manufactureId)
			: base(stream, Dorleren.Cartography.MapUpdate.Device.DataTypes.DeviceMountPoint.StorageType.DorlerenModeAnt)
		{
			this.m_manufactureId = manufactureId;
		}
		public UInt16 GetManufacturerID()
		{
			return m_manufactureId;
		}
		private UInt16 m_manufactureId;
	}
}
