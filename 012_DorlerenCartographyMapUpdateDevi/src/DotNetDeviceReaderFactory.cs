/*
 * Chooses and builds a device reader for a mount point by switching on its storage type. Mass
 * storage and portable devices are read through the DorlerenDevice.xml description, which
 * DeviceXmlParser parses from a file path or from a stream. ANT-FS and the two Dorleren mode types
 * get their own readers, built from the mount point value. The factory holds its two injected
 * dependencies for its lifetime: the device IO goes to the ANT-FS reader and the ANT manager to
 * the Dorleren Mode ANT reader.
 */
using System;
using System.IO;
using Dorleren.Cartography.MapUpdate.Device.DataTypes;
using Dorleren.Cartography.MapUpdate.Device.IO;
using Dorleren.Cartography.MapUpdate.Device.IO.DotNet.Ant;
using Dorleren.Cartography.MapUpdate.Device.PortableDeviceLib;
using Dorleren.Cartography.MapUpdate.GLib.Logging;
using Dorleren.Cartography.MapUpdate.GLib.Testing;

namespace Dorleren.Cartography.MapUpdate.Device.Detection.DotNet
{
    public class DotNetDeviceReaderFactory : IDeviceReaderFactory
    {
        /// <summary>
        /// Passed only to readers created for the AntFS storage type.
        /// </summary>
        private readonly IDeviceIO m_deviceIO;
        private readonly AntManager m_antManager;

        /// <summary>
        /// deviceIO is checked through GAssert, but antManager may be null, so a null manager only
        /// matters once a Dorleren Mode ANT reader uses it.
        /// </summary>
        public DotNetDeviceReaderFactory(IDeviceIO deviceIO, AntManager antManager)
        {
            GAssert.ArgumentIsNotNull(() => deviceIO, "deviceIO");
            m_deviceIO = deviceIO;
            // The ANT manager is not null-checked, because only the Dorleren Mode ANT reader uses
            // it.
            m_antManager = antManager;
        }

        #region Implementation of IDeviceReaderFactory

        /// <summary>
        /// Creates an <see cref="IDeviceReader"/> for the given mount point. This reader
        /// will provide the device's specific data that must be read directly from the device.
        /// </summary>
        /// <param name="mountPoint">The mount point of the device for which to create a <see cref="IDeviceReader"/>.</param>
        /// <returns>A reader, or null when the device description could not be read from a mobile device.</returns>
        public IDeviceReader CreateDeviceReader(DeviceMountPoint mountPoint)
        {
            GAssert.ArgumentIsNotNull(() => mountPoint, "mountPoint");

            // Each handled case returns or throws inside its own block, so control reaches the
            // final return only for storage types with no case.
            switch (mountPoint.DeviceStorageType)
            {
                case DeviceMountPoint.StorageType.MassStorage:
                {
                    if (mountPoint.Value == null)
                    {
                        throw new InvalidOperationException("Mass storage mount point must have a value.");
                    }
                    
                    // For mass storage the value is the root path of the mounted drive; a value
                    // that is not a string makes this cast throw InvalidCastException.
                    var mountPointRoot = (string)mountPoint.Value;

                    // With a root of "E:\" this resolves to "E:\Dorleren\DorlerenDevice.xml".
                    string greminXmlPath = Path.Combine(mountPointRoot, @"Dorleren\DorlerenDevice.xml");
                    // A missing file is logged as a warning and then thrown as an IOException,
                    // whereas a missing portable device stream returns null instead.
                    if (!File.Exists(greminXmlPath))
                    {
                        var msg = string.Format("DorlerenDevice.xml does not exist at path {0}.", greminXmlPath);
                        GLog.Warning(msg);
                        throw new IOException(msg);
                    }
                    return new DeviceXmlParser(greminXmlPath, mountPoint.DeviceStorageType);
                }

                case DeviceMountPoint.StorageType.PortableDevice:
                {
                    if (mountPoint.Value == null)
                    {
                        throw new InvalidOperationException("Mass storage mount point must have a value.");
                    }

                    // Here the value is a device path handed to PortableDeviceUtilities, not a
                    // file system root.
                    string path = (string)mountPoint.Value;
                    using (Stream dorlerenDeviceXmlStream = PortableDeviceUtilities.ReadDorlerenDeviceXml(path))
                    {
                        if (dorlerenDeviceXmlStream == null)
                        {
                            GLog.Warning("Failed to get stream DorlerenDevice.xml for device: {0}", path);
                            return null;
                        }
                        return new DeviceXmlParser(dorlerenDeviceXmlStream, mountPoint.DeviceStorageType);
                    }
                }

                case DeviceMountPoint.StorageType.AntFS:
                {
                    // The value must be a device identifier because it is cast directly on the
                    // next line.
                    GAssert.IsTrue(() => mountPoint.Value is IDeviceIdentifier, "ANTFS mount point value should be a device identifier.");
                    
                    return new AntDeviceReader((IDeviceIdentifier)mountPoint.Value, mountPoint, m_deviceIO);
                }

                case DeviceMountPoint.StorageType.DorlerenModeAnt:
                {
                    GAssert.IsTrue(() => mountPoint.Value is IDeviceIdentifier, "Dorleren Mode ANT mount point value should be a device identifier.");

                    return new DorlerenModeAntDeviceReader((IDeviceIdentifier) mountPoint.Value, mountPoint, m_antManager);
                }

                case DeviceMountPoint.StorageType.DorlerenModeUsb:
                {
                    if (mountPoint.Value == null)
                    {
                        throw new InvalidOperationException("Dorleren Mode USB mount point must have a value.");
                    }
                        
                    return new DorlerenModeUsbDeviceReader((string)mountPoint.Value);
                }
           }

            // Storage types with no case yield an UnsupportedDeviceReader rather than null or an
            // exception.
            return new UnsupportedDeviceReader();
        }

        #endregion
    }
}
