namespace Dorleren.Cartography.MapUpdate.Client.renu
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    using Dorleren.Cartography.MapUpdate.Client.Core.Device;
    using Dorleren.Cartography.MapUpdate.Device.DataTypes;
    using Dorleren.Cartography.MapUpdate.GLib.IO;

    /// <summary>
    /// Extension methods for the <see cref="IClientDevice"/> interface.
    /// </summary>
    public static class ClientDeviceExtensions
    {
        /// <summary>
        /// Determines whether the device has Wifi capability.
        /// </summary>
        /// <param name="source">The device for which to check wifi compatibility.</param>
        /// <returns>true when the device has wifi capability, false otherwise</returns>
        public static bool IsWifiDevice(this IClientDevice source)
        {
            // A device counts as wifi capable when at least one data type is listed under this
            // key.
            return source.DataTypes["WiFiConfiguration"].Any();
        }

        /// <summary>
        /// Gets the input file path and filename which is necessary to execute commands.
        /// </summary>
        /// <param name="source">The device for which the operation shall be executed.</param>
        /// <returns>the fileName</returns>
        public static string GetWifiInBinFilePath(this IClientDevice source)
        {
            // Stays empty when no entry has the IN file base, so callers receive an empty string
            // rather than null.
            string path = string.Empty;
            string filename;

            IEnumerable<DeviceDataType> temp = source.DataTypes["WiFiConfiguration"];

            foreach (DeviceDataType member in temp)
            {
                // Get file for incoming messages
                if (member.FileBase.Equals("IN", StringComparison.InvariantCultureIgnoreCase))
                {
                    // The match ignores case, but the name keeps the file base as stored, e.g.
                    // "in" with "bin" gives "in.bin". If several entries match, the last one wins.
                    filename = string.Format("{0}.{1}", member.FileBase, member.FileExtension);
                    path = GPath.SafeCombine(member.FilePath, filename);
                }
            }

            return path;
        }

        /// <summary>
        /// Gets the output file path and filename which is necessary to execute commands.
        /// </summary>
        /// <param name="source">The device for which the operation shall be executed.</param>
        /// <returns>the fileName</returns>
        public static string GetWifiOutBinFilePath(this IClientDevice source)
        {
            // As for the IN file, the result is empty when no OUT entry exists, and the last match
            // wins.
            string path = string.Empty;
            string filename;

            IEnumerable<DeviceDataType> temp = source.DataTypes["WiFiConfiguration"];

            foreach (DeviceDataType member in temp)
            {
                // Get file for outgoing messages
                if (member.FileBase.Equals("OUT", StringComparison.InvariantCultureIgnoreCase))
                {
                    filename = string.Format("{0}.{1}", member.FileBase, member.FileExtension);
                    path = GPath.SafeCombine(member.FilePath, filename);
                }
            }

            return path;
        }

        /// <summary>
        /// Gets the output file path and filename which is necessary to execute commands.
        /// </summary>
        /// <param name="source">The device for which the operation shall be executed.</param>
        /// <returns>the fileName</returns>
        public static string GetAppsOutBinFilePath(this IClientDevice source)
        {
            string path = string.Empty;
            string filename;

            // Only entries whose direction is Outgoing or Both qualify. The last qualifying entry
            // sets the result, and with none the result is empty.
            IEnumerable<DeviceDataType> temp = source.DataTypes["IQAppsConfiguration"];

            foreach (DeviceDataType member in temp)
            {
                // Get file for outgoing messages
                if (member.TransferDirection == TransferDirectionType.OutputFromUnit || member.TransferDirection == TransferDirectionType.InputOutput)
                {
                    // Path.ChangeExtension inserts the dot itself and replaces any extension
                    // already on the file base, e.g. "apps" with "bin" gives "apps.bin".
                    filename = Path.ChangeExtension(member.FileBase, member.FileExtension);
                    path = GPath.SafeCombine(member.FilePath, filename);
                }
            }

            return path;
        }
    }
}
