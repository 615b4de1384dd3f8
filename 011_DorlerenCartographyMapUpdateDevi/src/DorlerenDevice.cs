using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;
using Dorleren.Cartography.MapUpdate.Device.DataTypes.ConnectIq;

namespace Dorleren.Cartography.MapUpdate.Device.DataTypes
{
	/// <summary>
	/// An implementation of IDevice based on the assumption that transferring data to the device is a one-way process. That is to say,
	/// after the all the required information is read from the device, the device may be disconnected from the system.<br />
	/// </summary>
	[DataContract]
	public class DorlerenDevice : IDevice
	{
		#region Constants

		/// <summary>
		/// This constant is not referenced anywhere in this class.
		/// </summary>
		private const string UnicodeMapsDataType = "UnicodeMaps";

		#endregion

		#region Public static attributes

		/// <summary>
		/// The device unit identifier.
		/// </summary>
		[DataMember(Order = 1)]
		public long UnitID { get; private set; }

		/// <summary>
		/// The device type.
		/// </summary>
		[DataMember(Order = 2)]
		public ushort DeviceType { get; private set; }

		/// <summary>
		/// The manufacturer identifier.
		/// </summary>
		[DataMember(Order = 3)]
		public ushort ManufacturerID { get; private set; }

		/// <summary>
		/// The device model name.
		/// </summary>
		[DataMember(Order = 4)]
		public string Model { get; private set; }

		/// <summary>
		/// Indicator as to whether the device is paired.
		/// </summary>
		[DataMember(Order = 5)]
		public PairingStatus PairingStatus { get; private set; }

		/// <summary>
		/// The firmware part number.
		/// </summary>
		[DataMember(Order = 6)]
		public string FirmwarePartNumber { get; private set; }

		/// <summary>
		/// The firmware version.
		/// </summary>
		[DataMember(Order = 7)]
		public string FirmwareVersion { get; private set; }

		/// <summary>
		/// Date of first fix, encoded in UTC as whole seconds since 12:00 noon 31 December 1989. If the first fix has not
		/// yet happened, this value will be 0.
		/// </summary>
		[DataMember(Order = 8)]
		public long FirstFix { get; private set; }

		/// <summary>
		/// Lists the names of all active voices on the device.
		/// </summary>
		[DataMember(Order = 9)]
		public ReadOnlyCollection<string> ActiveVoices { get; private set; }

		/// <summary>
		/// Lists the valid provisioning unlock codes.
		/// </summary>
		[DataMember(Order = 10)]
		public ReadOnlyCollection<string> UnlockCodes { get; private set; }

		/// <summary>
		/// Provides the contents of the device's device.xml file.
		/// </summary>
		[DataMember(Order = 11)]
		public string DeviceXml { get; private set; }

		/// <summary>
		/// Indicates the currently active language on the device.
		/// </summary>
		[DataMember(Order = 12)]
		public string ActiveLanguage { get; private set; }

		/// <summary>
		/// Indicates whether the device requires an explicit file deletion.
		/// </summary>
		[DataMember(Order = 13)]
		public bool RequiresExplicitFileDelete { get; private set; }

		/// <summary>
		/// Provides information general to USB mount points and generic to all mass storage devices.
		/// </summary>
		[DataMember(Order = 14)]
		public DeviceMountPoint MountPoint { get; private set; }

		[DataMember(Order = 15)]
		public bool IsSetupIncomplete { get; private set; }

		[DataMember(Order = 16)]
		public ReadOnlyCollection<OEMVolume> OEMVolumes { get; private set; }

		/// <summary>
		/// The device storage type.
		/// </summary>
		[DataMember(Order = 17)]
		public DeviceMountPoint.StorageType DeviceStorageType { get; private set; }

		/// <summary>
		/// The device languages as reported by Stage 2.
		/// </summary>
		[DataMember(Order = 18)]
		public ReadOnlyCollection<string> SupportedDeviceLanguages { get; private set; }

		[DataMember(Order = 19)]
		public IqCollection IqCollection { get; private set; }

		[DataMember(Order = 20)]
		public int MaxIqApps { get; private set; }

		[DataMember(Order = 21)]
		public long MaxIqAppsBytes { get; private set; }

		#endregion

		#region Public attributes

		/// <summary>
		/// Returns the combined contents of all data types on the device.
		/// </summary>
		public ILookup<string, DeviceDataType> DataTypes
		{
			// A new lookup is built from the list on every access. Several data types may share a
			// name.
			get { return m_dataTypes.ToLookup(x => x.Name); }
		}

		/// <summary>
		/// The device update files.
		/// </summary>
		public ILookup<string, DeviceUpdateFile> UpdateFiles
		{
			// Keyed by part number. Several update files with the same part number are all kept
			// under that key.
			get { return m_updateFiles.ToLookup(x => x.PartNumber); }
		}

		#endregion

		#region Member fields

		/// <summary>
		/// Legacy data types.
		/// </summary>
		[DataMember(Order = 17, Name = "DataTypes")]
		private IList<DeviceDataType> m_dataTypes;

		[DataMember(Order = 18, Name = "UpdateFiles")]
		private IEnumerable<DeviceUpdateFile> m_updateFiles;

		#endregion

		/// <summary>
		/// Creates a new device state using the provided reader and mount point.
		/// </summary>
		/// <param name="reader">The device reader into which to read the device's state.</param>
		/// <param name="mountPoint">The mount point at which the device is mounted; or <code>null</code> to indicate that the device is not mounted.</param>
		/// <exception cref="System.ArgumentNullException">The parameter <paramref name="reader"/> must not be <code>null</code></exception>
		public DorlerenDevice(IDeviceReader reader, DeviceMountPoint mountPoint)
		{
			#region Preconditions

			// A null reader is rejected before any reads start. A null mount point is allowed and
			// means the device is not mounted.
			if (reader == null)
			{
				throw new System.ArgumentNullException("reader");
			}

			#endregion

			// PairingStatus is never set here, so it keeps its default value, PairingOff (0). The
			// DefaultValue attribute on the enum does not change that default.
			UnitID = reader.GetUnitID();
			Model = reader.GetModel();
			DeviceType = reader.GetDeviceType();
			ManufacturerID = reader.GetManufacturerID();
			FirmwarePartNumber = reader.GetFirmwarePartNumber();
			FirmwareVersion = reader.GetFirmwareVersion();
			FirstFix = reader.GetFirstFix();
			ActiveVoices = reader.GetActiveVoices();
			UnlockCodes = reader.GetUnlockCodes();
			DeviceXml = reader.GetDeviceXml();
			ActiveLanguage = reader.GetActiveLanguage();
			MaxIqApps = reader.GetMaxIqApps();
			MaxIqAppsBytes = reader.GetMaxIqAppsBytes();
			RequiresExplicitFileDelete = reader.RequiresExplicitFileDelete();
			IsSetupIncomplete = reader.IsSetupIncomplete();
			OEMVolumes = reader.GetOEMVolumes();
			SupportedDeviceLanguages = reader.GetSupportedDeviceLanguages();

			MountPoint = mountPoint;
			// Without a mount point the storage type comes from the reader. With one, the mount
			// point's storage type is used and the reader is not asked.
			DeviceStorageType = (mountPoint == null) ? reader.GetStorageType() : mountPoint.DeviceStorageType;

			var types = reader.GetDataTypes();
			// GetDataTypes is called a second time here instead of reusing "types". The null check
			// covers only the first result, and the reader's groups are flattened into one list.
			m_dataTypes = (types == null) ? new List<DeviceDataType>() : reader.GetDataTypes().SelectMany(x => x).ToList();
			// A null result from the reader becomes an empty sequence, so UpdateFiles never has to
			// handle null.
			m_updateFiles = reader.GetDeviceUpdateFiles() ?? Enumerable.Empty<DeviceUpdateFile>();

			// A null result is stored as is. Unlike the data types and update files, this value
			// gets no empty fallback.
			IqCollection = reader.GetConnectIqCollection();
		}
	}
}
