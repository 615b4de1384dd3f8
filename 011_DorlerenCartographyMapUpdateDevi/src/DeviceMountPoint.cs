using System;
using System.Runtime.Serialization;

namespace Dorleren.Cartography.MapUpdate.Device.DataTypes
{
    /// <summary>
    /// Defines how mount point shall be interpreted.
    /// </summary>
	[DataContract]
	[KnownType(typeof(string))]
    [KnownType(typeof(DeviceIdentifier))]
    public class DeviceMountPoint : IEquatable<DeviceMountPoint>
    {
        /// <summary>
        /// Storage types
        /// </summary>
	    public enum StorageType
	    {
            /// <summary>
            /// unknown
            /// </summary>
	        Unknown,
            /// <summary>
            /// Plain Mass Storage
            /// </summary>
            MassStorage,
            /// <summary>
            /// Windows portable devices
            /// </summary>
	        PortableDevice,
            /// <summary>
            /// Dorleren USB mode for mass storage
            /// </summary>
	        DorlerenModeUsb,
            /// <summary>
            /// Dorleren ant mode
            /// </summary>
	        DorlerenModeAnt,
            /// <summary>
            /// Dorleren ANT-FS
            /// </summary>
	        AntFS,
            /// <summary>
            /// Unmounted volume, attached to device
            /// </summary>
	        UnmountedButAttached,
            /// <summary>
            /// Storage kinds the callers name; no device reader reports them
            /// </summary>
	        internalFlash,
	        AutoLock,
	        BaseMapLocked,
	        Encrypted,
	        ContentProvider,
	        SmartContentProvider,
	        DiskMode,
	        NonMountable,
	        Mountable,
            /// <summary>
            /// ANT-FS, under the name the client's migration uses
            /// </summary>
	        ConnectIQ = AntFS,
	    }

        /// <summary>
        /// Store the number of instances of MountPoint that we have created for Mass Storage devices.
        /// This is should in theory never approach the number 2^31 (2.147 billion).
        /// </summary>
        private static int s_mountPointCreationCount = 0;
        /// <summary>
        /// The counter increment is not atomic, so the lock keeps concurrent constructions from
        /// getting the same Id.
        /// </summary>
        private static readonly object s_lock = new Object();

        /// <summary>
        /// Storage Type <see cref="StorageType"/>
        /// </summary>
	    [DataMember]
        public StorageType DeviceStorageType
        {
            get;
            private set;
        }

        /// <summary>
        /// Value
        /// </summary>
        [DataMember]
        public object Value
        {
            // Value is either a string or an IDeviceIdentifier. The KnownType entries on the class
            // let the serializer round-trip both.
            get;
            private set;
        }

        /// <summary>
        /// Holds the ID of the DeviceMountPoint object. 
        /// </summary>
        /// <remarks>This ID is generated when the object is created.</remarks>       
        [DataMember]
        public Int32 Id
        {
            get;
            private set;
        }

        /// <summary>
        /// Holds the Guid of a special volume
        /// </summary>
        /// <remarks>We use this when the DeviceMountPoint is associated with a Volume.  For example, a
        /// GPS device might be plugged in, but firmware might not be installed, which means there will be
        /// a volume with special access rights attached.</remarks>    
        [DataMember]
        public String VolumeGuid
        {
            // This is set only by the mass storage and unmounted factories and stays null for the
            // other kinds. The mass storage factory accepts null here.
            get;
            private set;
        }

        #region Factory methods

        /// <summary>
        /// Creates a mass storage mountpoint,
        /// </summary>
        /// <param name="path">path - must not be null or empty!</param>
        /// <param name="volumeGuid">volume GUID.</param>
        /// <returns>Created mass storage mount point.</returns>
        public static DeviceMountPoint CreateMassStorageMountPoint(string path, string volumeGuid)
        {
            // Whitespace-only paths are rejected as well as null and empty ones.
            if (String.IsNullOrWhiteSpace(path))
            {
                throw new ArgumentException("path can not be empty");
            }

            return new DeviceMountPoint
            {
                DeviceStorageType = StorageType.MassStorage,
                Value = path,
                VolumeGuid = volumeGuid
            };
        }

        /// <summary>
        /// Creates a mount point for portable device.
        /// </summary>
        /// <param name="deviceID">device identifier - must not be null or empty!</param>
        /// <returns>Created portable device mount point.</returns>
        public static DeviceMountPoint CreatePortableDeviceMountPoint(string deviceID)
        {
            if (String.IsNullOrWhiteSpace(deviceID))
            {
                throw new ArgumentException("device ID can not be empty");
            }

            return new DeviceMountPoint
            {
                DeviceStorageType = StorageType.PortableDevice,
                Value = deviceID
            };
        }

        /// <summary>
        /// Creates the dorleren mode usb device mount point.
        /// </summary>
        /// <param name="devicePath">The device path.</param>
        /// <returns>Created dorleren mode usb device mount point.</returns>
        public static DeviceMountPoint CreateDorlerenModeUsbDeviceMountPoint(string devicePath)
        {
            if (String.IsNullOrWhiteSpace(devicePath))
            {
                throw new ArgumentException("device Path can not be empty");
            }

            return new DeviceMountPoint
            {
                DeviceStorageType = StorageType.DorlerenModeUsb,
                Value = devicePath
            };
        }

        /// <summary>
        /// Creates the ANT-FS mounpoint.
        /// </summary>
        /// <param name="identifier">Identifier of the ant device</param>
        /// <returns>Created ANT-FS mount point.</returns>
        public static DeviceMountPoint CreateAntFSMountPoint(IDeviceIdentifier identifier)
        {
            if (identifier == null)
            {
                throw new ArgumentNullException("identifier");
            }

            return new DeviceMountPoint
            {
                DeviceStorageType = StorageType.AntFS,
                Value = identifier
            };
        }

        /// <summary>
        /// Creates the ant dorleren mode mount point.
        /// </summary>
        /// <param name="identifier">Identifier of the ant device</param>
        /// <returns>Created ANT dorleren mode mount point.</returns>
        public static DeviceMountPoint CreateAntDorlerenModeMountPoint(IDeviceIdentifier identifier)
        {
            if (identifier == null)
            {
                throw new ArgumentNullException("identifier");
            }

            return new DeviceMountPoint
            {
                DeviceStorageType = StorageType.DorlerenModeAnt,
                Value = identifier
            };
        }

        /// <summary>
        /// Creates the unmoutned device mount point.
        /// This is a special case for things like .fwu files.  We can put the file in the root of the volume, but there
        /// is no need to mount the volume.
        /// </summary>
        /// <param name="volumeGuid">The volume GUID.</param>
        /// <returns>Created unmounted device mount point.</returns>
        public static DeviceMountPoint CreateUnmountedDeviceMountPoint(string volumeGuid)
        {
            if (String.IsNullOrWhiteSpace(volumeGuid))
            {
                throw new ArgumentException("volume GUID can not be empty");
            }

            // Every unmounted mount point shares this text, so two of them are equal exactly when
            // their VolumeGuids match, ignoring case.
            return new DeviceMountPoint
            {
                DeviceStorageType = StorageType.UnmountedButAttached,
                Value = "Unmounted Volume",
                VolumeGuid = volumeGuid
            };
        }

        #endregion

        /// <summary>
        /// Creates a new instance of the <c>DeviceMountPoint</c> class.
        /// </summary>
        protected DeviceMountPoint()
        {
            // Every instance of the DeviceMountPoint object will get a unique ID.
            lock (s_lock)
            {
                // Post-increment gives the first instance Id 0 and counts up. By default C#
                // arithmetic is unchecked, so after int.MaxValue the counter would wrap to
                // negative values. The data contract serializer does not run this constructor, so
                // a deserialized instance keeps its serialized Id and takes no new number.
                Id = s_mountPointCreationCount++;
            }
        }

        /// <summary>
        /// Equals.
        /// </summary>
        /// <param name="other">The other.</param>
        /// <returns>Returns <c>true</c> if the mount point is equal to this one.</returns>
        public bool Equals(DeviceMountPoint other)
        {
            // No == operator is defined, so this is a reference check against null.
            if (other == null)
            {
                return false;
            }

            if (DeviceStorageType != other.DeviceStorageType)
            {
                return false;
            }

            // String values compare ordinally and case-sensitively, unlike VolumeGuid. Identifier
            // values rely on their own Equals. Every factory sets a non-null Value.
            if (!Value.Equals(other.Value))
            {
                return false;
            }

            // String.Compare treats two null GUIDs as equal, and a null GUID as unequal to any
            // non-null one. GUIDs that differ only in letter case count as equal.
            if (String.Compare(VolumeGuid, other.VolumeGuid, StringComparison.OrdinalIgnoreCase) != 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Determines whether the specified <see cref="System.Object"/> is equal to this instance.
        /// </summary>
        /// <param name="obj">The obj.</param>
        /// <returns>
        /// <c>true</c> if the specified <see cref="System.Object"/> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj)
        {
            // A null or non-DeviceMountPoint argument becomes null here and yields false.
            return Equals(obj as DeviceMountPoint);
        }

        /// <summary>
        /// Gets the hash code.
        /// </summary>
        /// <returns>Returns the hash code for this object.</returns>
        public override int GetHashCode()
        {
            // Id is left out of the hash, as it is in Equals. VolumeGuid is hashed
            // case-insensitively to match the comparison in Equals. For example, MassStorage has
            // the underlying value 1 and adds 31, while PortableDevice adds 62. The sum may wrap
            // in unchecked arithmetic.
            return 31*DeviceStorageType.GetHashCode()
                + Value.GetHashCode()
                + (VolumeGuid != null ? StringComparer.OrdinalIgnoreCase.GetHashCode(VolumeGuid) : 0);
        }
    }
}
