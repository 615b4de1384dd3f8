/*
 * Decides whether a file name fits a device data type by comparing its extension and its base name
 * against the type's FileExtension and FileBase, ignoring case. Either check is skipped when that
 * property is blank, so a type with both blank matches any file.
 */
using System;

using Dorleren.Cartography.MapUpdate.Device.DataTypes;

namespace Dorleren.Cartography.MapUpdate.Client.Core.Firmware {
    public static class DeviceDataTypeExtensions {
        public static bool MatchesFile(this DeviceDataType dt, string filename) {
            if (!String.IsNullOrWhiteSpace(dt.FileExtension)) {
                String ext = System.IO.Path.GetExtension(filename);
                if (ext != null) {
                    // GetExtension keeps the leading dot. For example, "map.IMG" gives ".IMG",
                    // which becomes "IMG" and then matches a FileExtension of "img".
                    ext = ext.Replace(".", "");
                }

                if (!dt.FileExtension.Equals(ext, StringComparison.InvariantCultureIgnoreCase)) {
                    return false;
                }
            }

            if (!String.IsNullOrWhiteSpace(dt.FileBase)) {
                String fileBase = System.IO.Path.GetFileNameWithoutExtension(filename);

                if (!dt.FileBase.Equals(fileBase, StringComparison.InvariantCultureIgnoreCase)) {
                    return false;
                }
            }
            return true;
        }
    }
}
