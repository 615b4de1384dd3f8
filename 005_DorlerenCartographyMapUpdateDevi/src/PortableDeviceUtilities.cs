/*
 * Finds Dorleren\DorlerenDevice.xml on an MTP device through the Windows Portable Devices COM API
 * and returns its bytes. ReadDorlerenDeviceXml opens the device and walks each storage under the
 * DEVICE root. GetChildren lists object IDs, and FindChild matches first a folder and then the
 * file by name. ReadObject copies the match into memory, so the device can be closed before the
 * caller reads it. COM errors become MTPException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using Dorleren.Cartography.MapUpdate.GLib.Logging;
using PortableDeviceApiLib;

namespace Dorleren.Cartography.MapUpdate.Device.PortableDeviceLib
{
    /// <summary>
    /// Reads files of portable (MTP) devices through the Windows Portable Devices API.
    /// </summary>
    public static class PortableDeviceUtilities
    {
        /// <summary>
        /// The root object; its children are the device's storages.
        /// </summary>
        private const string DeviceObjectID = "DEVICE";

        private const uint STGM_READ = 0;

        /// <summary>
        /// Property key that FindChild reads to get each object's file name.
        /// </summary>
        private static _tagpropertykey WPD_OBJECT_ORIGINAL_FILE_NAME = new _tagpropertykey
        {
            fmtid = new Guid("EF6B490D-5CD8-437A-AFFC-DA8B60EE4A3C"),
            pid = 12
        };

        /// <summary>
        /// Resource key passed to GetStream in ReadObject to open the object's data.
        /// </summary>
        private static _tagpropertykey WPD_RESOURCE_DEFAULT = new _tagpropertykey
        {
            fmtid = new Guid("E81E79BE-34F0-41BF-B53F-F1A06AE87842"),
            pid = 0
        };

        /// <summary>
        /// Reads Dorleren\DorlerenDevice.xml of the device into memory. Returns null when no storage of the
        /// device holds the file; throws MTPException when the device cannot be opened or read.
        /// </summary>
        public static Stream ReadDorlerenDeviceXml(string deviceID)
        {
            var device = new PortableDeviceClass();
            try
            {
                // Only the open is wrapped here, so the finally below, which closes the device,
                // runs only for a device that opened.
                device.Open(deviceID, (IPortableDeviceValues)new PortableDeviceTypesLib.PortableDeviceValuesClass());
            }
            catch (COMException e)
            {
                throw new MTPException("Failed to open portable device " + deviceID, e);
            }

            try
            {
                IPortableDeviceContent content;
                device.Content(out content);
                IPortableDeviceProperties properties;
                content.Properties(out properties);

                // Storages are searched in the order the device lists them, and the first one
                // holding Dorleren\DorlerenDevice.xml wins.
                foreach (string storageID in GetChildren(content, DeviceObjectID))
                {
                    string folderID = FindChild(content, properties, storageID, "Dorleren");
                    string fileID = folderID == null ? null : FindChild(content, properties, folderID, "DorlerenDevice.xml");
                    if (fileID != null)
                    {
                        // Returning inside the try still runs the finally, after the file has been
                        // copied into memory.
                        return ReadObject(content, fileID);
                    }
                }

                GLog.Warning("DorlerenDevice.xml not found on portable device {0}.", deviceID);
                return null;
            }
            catch (COMException e)
            {
                // Covers COM failures while listing objects, reading properties or copying the
                // file.
                throw new MTPException("Failed to read DorlerenDevice.xml from portable device " + deviceID, e);
            }
            finally
            {
                device.Close();
            }
        }

        /// <summary>
        /// Lists the IDs directly under parentID, one per Next call, until a call fetches none; an
        /// object with no children gives an empty list.
        /// </summary>
        private static List<string> GetChildren(IPortableDeviceContent content, string parentID)
        {
            IEnumPortableDeviceObjectIDs objectIDs;
            content.EnumObjects(0, parentID, null, out objectIDs);

            var result = new List<string>();
            uint fetched;
            do
            {
                string objectID;
                // Reset before each call, so a call that fetches nothing ends the loop instead of
                // reusing the last count.
                fetched = 0;
                objectIDs.Next(1, out objectID, ref fetched);
                if (fetched > 0)
                {
                    result.Add(objectID);
                }
            }
            while (fetched > 0);
            return result;
        }

        /// <summary>
        /// The child whose file name matches, ignoring case; null if there is none.
        /// </summary>
        private static string FindChild(IPortableDeviceContent content, IPortableDeviceProperties properties, string parentID, string name)
        {
            // Each child's properties are read in turn and the first match in listing order is
            // returned, so of two names differing only in case the earlier one wins.
            foreach (string objectID in GetChildren(content, parentID))
            {
                IPortableDeviceValues values;
                properties.GetValues(objectID, null, out values);
                string fileName;
                try
                {
                    values.GetStringValue(ref WPD_OBJECT_ORIGINAL_FILE_NAME, out fileName);
                }
                catch (COMException)
                {
                    // Objects such as functional objects have no file name.
                    continue;
                }

                if (string.Equals(fileName, name, StringComparison.OrdinalIgnoreCase))
                {
                    return objectID;
                }
            }
            return null;
        }

        /// <summary>
        /// Copies the object's default resource into a MemoryStream rewound to position 0, so it
        /// stays readable after the device closes.
        /// </summary>
        private static unsafe Stream ReadObject(IPortableDeviceContent content, string objectID)
        {
            IPortableDeviceResources resources;
            content.Transfer(out resources);

            uint optimalBufferSize = 0;
            PortableDeviceApiLib.IStream wpdStream;
            resources.GetStream(objectID, ref WPD_RESOURCE_DEFAULT, STGM_READ, ref optimalBufferSize, out wpdStream);
            var source = (System.Runtime.InteropServices.ComTypes.IStream)wpdStream;

            var result = new MemoryStream();
            // Uses the device's suggested size, but at least 4096 bytes: a suggestion of 0 gives
            // 4096, and one of 65536 gives 65536.
            var buffer = new byte[Math.Max(optimalBufferSize, 4096u)];
            int read = 0;
            do
            {
                // The count is written through a pointer to read; a read of 0 bytes writes nothing
                // and ends the loop.
                source.Read(buffer, buffer.Length, new IntPtr(&read));
                result.Write(buffer, 0, read);
            }
            while (read > 0);

            result.Position = 0;
            return result;
        }
    }
}
