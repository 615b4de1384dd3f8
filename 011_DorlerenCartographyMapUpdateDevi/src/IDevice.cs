using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Dorleren.Cartography.MapUpdate.Device.DataTypes.ConnectIq;

namespace Dorleren.Cartography.MapUpdate.Device.DataTypes
{
	/// <summary>
	/// The intent of this interface is to represent a single dorleren unit connected to the host. It should provide clients a means by
	/// which to query and identify the device. It should also provide clients a means by which to perform I/O on the device and any
	/// attached device storage.
	/// </summary>
	public interface IDevice : IDeviceInfo, IDeviceIdentifier, IMountable
	{
		/// <summary>
		/// Provides access to all available data types on the device.
		/// </summary>
		ILookup<string, DeviceDataType> DataTypes { get; }

		/// <summary>
		/// Provides the device update files that are on the device.
		/// </summary>
		ILookup<string, DeviceUpdateFile> UpdateFiles { get; }

		/// <summary>
		/// The device firmware part number.
		/// </summary>
		string FirmwarePartNumber { get; }

		/// <summary>
		/// The device firmware version. This is the most recently downloaded version for Stage 3 devices.
		/// </summary>
		string FirmwareVersion { get; }

		/// <summary>
		/// A list of currently active voices.
		/// </summary>
		ReadOnlyCollection<string> ActiveVoices { get; }

		/// <summary>
		/// The unlock codes.
		/// </summary>
		ReadOnlyCollection<string> UnlockCodes { get; }

		/// <summary>
		/// The active language on the device.
		/// </summary>
		string ActiveLanguage { get; }

		/// <summary>
		/// The device xml setting on the device.
		/// </summary>
		string DeviceXml { get; }

		/// <summary>
		/// Date of first fix, encoded in UTC as whole seconds since 12:00 noon 31 December 1989. If the first fix has not
		/// yet happened, this value will be 0.
		/// </summary>
		long FirstFix { get; }

		/// <summary>
		/// True if the device requires an explicit file deletion otherwise false.
		/// </summary>
		bool RequiresExplicitFileDelete { get; }

		/// <summary>
		/// If the device has just been unboxed and the device has yet to receive enough information (typically assumed to be that it has
		/// not been connected to a pc) to know if it wants to upgrade its firmware version this flag is set to true. Otherwise, it can 
		/// be assumed it is false.
		/// </summary>
		bool IsSetupIncomplete { get; }

		/// <summary>
		/// OEM-specific volumes that are not accessible but still must be preserved when doing a restore.
		/// </summary>
		ReadOnlyCollection<OEMVolume> OEMVolumes { get; }

		/// <summary>
		/// The device languages as reported by Stage 2.
		/// </summary>
		ReadOnlyCollection<string> SupportedDeviceLanguages { get; }

		/// <summary>
		/// The storage type of the device.
		/// </summary>
		DeviceMountPoint.StorageType DeviceStorageType { get; }

		/// <summary>
		/// ConnectIq number of apps allowed to be installed on the device.
		/// </summary>
		int MaxIqApps { get; }

		/// <summary>
		/// ConnectIq max number of bytes for apps installed on the device.
		/// </summary>
		long MaxIqAppsBytes { get; }

		/// <summary>
		/// The ConnectIq apps on the device.
		/// </summary>
		IqCollection IqCollection { get; }
	}

	/// <summary>
	/// Device identification interface.
	/// </summary>
	public interface IDeviceIdentifier
	{
		/// <summary>
		/// The long ID that is unique to each device (if non-zero).
		/// </summary>
		long UnitID { get; }

		/// <summary>
		/// The device type.
		/// </summary>
		ushort DeviceType { get; }

		/// <summary>
		/// Manufacturer ID.
		/// </summary>
		ushort ManufacturerID { get; }

		/// <summary>
		/// The model name.
		/// </summary>
		string Model { get; }

		/// <summary>
		/// Specifies whether pairing is required needed for this device.
		/// </summary>
		PairingStatus PairingStatus { get; }
	}

	/// <summary>
	/// A device reader.
	/// </summary>
	public interface IDeviceReader : System.IDisposable
	{
		/// <summary>
		/// Gets the device unit identifier.
		/// </summary>
		/// <returns>The unit identifier.</returns>
		long GetUnitID();

		/// <summary>
		/// Gets the device type.
		/// </summary>
		/// <returns>The device type.</returns>
		ushort GetDeviceType();

		/// <summary>
		/// Gets the manufacturer identifiers.
		/// </summary>
		/// <returns>The manufacturer identifier.</returns>
		ushort GetManufacturerID();

		/// <summary>
		/// Gets the device model name.
		/// </summary>
		/// <returns>The device model.</returns>
		string GetModel();

		/// <summary>
		/// Gets the firmware part number.
		/// </summary>
		/// <returns>The firmware part number.</returns>
		string GetFirmwarePartNumber();

		/// <summary>
		/// Gets the firmware version.
		/// </summary>
		/// <returns>The firmware version.</returns>
		string GetFirmwareVersion();

		/// <summary>
		/// Gets the time of first fix.
		/// </summary>
		/// <returns>Time of first fix, encoded in UTC as whole seconds since 12:00 noon 31 December 1989. If the first fix has not
		/// yet happened, this value will be 0.</returns>
		long GetFirstFix();

		/// <summary>
		/// Gets the contents of the device's device.xml file.
		/// </summary>
		/// <returns>The contents of the device's device.xml file.</returns>
		string GetDeviceXml();

		/// <summary>
		/// Lists the names of all active voices on the device.
		/// </summary>
		/// <returns>The names of all active voices.</returns>
		ReadOnlyCollection<string> GetActiveVoices();

		/// <summary>
		/// Lists the valid provisioning unlock codes.
		/// </summary>
		/// <returns>The valid provisioning unlock codes.</returns>
		ReadOnlyCollection<string> GetUnlockCodes();

		/// <summary>
		/// Gets all device data types.
		/// </summary>
		/// <returns>The device data types, or <code>null</code> if the data types are not known.</returns>
		ILookup<string, DeviceDataType> GetDataTypes();

		/// <summary>
		/// Gets the update files on the device.
		/// </summary>
		/// <returns>The update files on the device.</returns>
		IEnumerable<DeviceUpdateFile> GetDeviceUpdateFiles();

		/// <summary>
		/// Gets the currently active language on the device.
		/// </summary>
		/// <returns>The currently active language on the device.</returns>
		string GetActiveLanguage();

		/// <summary>
		/// Gets the maximum number of ConnectIq apps that are allowed to be installed on the device.
		/// </summary>
		/// <returns>The maximum number of ConnectIq apps that are allowed to be installed on the device.</returns>
		int GetMaxIqApps();

		/// <summary>
		/// Gets the maximum number of bytes that can be installed on the device for ConnectIq apps.
		/// </summary>
		/// <returns>The maximum number of bytes that can be installed on the device for ConnectIq apps.</returns>
		long GetMaxIqAppsBytes();

		/// <summary>
		/// Gets whether an explicit file delete is required.
		/// </summary>
		/// <returns>True if the device requires an explicit file deletion otherwise false.</returns>
		bool RequiresExplicitFileDelete();

		/// <summary>
		/// Gets whether the device setup is incomplete.
		/// </summary>
		/// <returns>
		/// If the device has just been unboxed and the device has yet to receive enough information (typically assumed to be that it has
		/// not been connected to a pc) to know if it wants to upgrade its firmware version this flag is set to true. Otherwise, it can 
		/// be assumed it is false.
		/// </returns>
		bool IsSetupIncomplete();

		/// <summary>
		/// Gets the OEM volumes that are on the device.
		/// </summary>
		/// <returns>The OEM volumes on the device.</returns>
		ReadOnlyCollection<OEMVolume> GetOEMVolumes();

		/// <summary>
		/// Gets the supported device languages of the device.
		/// </summary>
		/// <returns>The supported device languages of the device.</returns>
		ReadOnlyCollection<string> GetSupportedDeviceLanguages();

		/// <summary>
		/// Gets the storage type of the device.
		/// </summary>
		/// <returns>The storage type of the device.</returns>
		DeviceMountPoint.StorageType GetStorageType();

		/// <summary>
		/// Gets the ConnectIq apps on the device.
		/// </summary>
		/// <returns>The ConnectIq apps on the device.</returns>
		IqCollection GetConnectIqCollection();
	}

	/// <summary>
	/// A device that is mountable as a mass storage device.
	/// </summary>
	public interface IMountable
	{
		/// <summary>
		/// This is null when the device is not mounted as mass storage.
		/// </summary>
		DeviceMountPoint MountPoint { get; }
	}
}
