using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Dorleren.Cartography.MapUpdate.Client.Core.Device;
using Dorleren.Cartography.MapUpdate.Client.renu.FitnessProto;
using Dorleren.Cartography.MapUpdate.CoreLibrary.OAuth;
using Dorleren.Cartography.MapUpdate.Device.IO;
using Dorleren.Cartography.MapUpdate.GLib.Logging;
using Dorleren.Cartography.MapUpdate.GLib.Testing;

namespace Dorleren.Cartography.MapUpdate.Client.renu.Classes.Wifi
{
    /// <summary>
    /// Reads and writes the Wi-Fi set-up files of a Wi-Fi device. The device leaves what it knows
    /// (scanned and stored networks, its limits) in its OUT file as a WifiSetupDevice message; the
    /// networks to keep, and the account credentials when there are new ones, go back in its IN
    /// file as a WifiSetupAgent message.
    /// </summary>
    public class WifiConfigManager
    {
        #region Fields

        private readonly IDeviceIO m_deviceIO;
        private readonly List<StoredAccessPoint> m_storedAccessPoints = new List<StoredAccessPoint>();
        private readonly List<ScannedAccessPoint> m_scannedAccessPoints = new List<ScannedAccessPoint>();
        private Limits m_limits;

        #endregion Fields

        #region Properties

        /// <summary>
        /// The networks to be stored on the device. Edits made to these objects, and networks
        /// added to or removed from this list, are what SaveConfigFile writes.
        /// </summary>
        public List<StoredAccessPoint> StoredAccessPoints
        {
            get { return m_storedAccessPoints; }
        }

        /// <summary>
        /// The networks the device saw in its last scan.
        /// </summary>
        public List<ScannedAccessPoint> ScannedAccessPoints
        {
            get { return m_scannedAccessPoints; }
        }

        /// <summary>
        /// How many stored networks may be marked preferred; 0 when the device gave no limit.
        /// </summary>
        public int MaxFavorites
        {
            get { return m_limits == null ? 0 : m_limits.max_favorites; }
        }

        /// <summary>
        /// True when as many stored networks are preferred as the device allows. Without a limit
        /// from the device there is no maximum.
        /// </summary>
        public bool HasMaxedFavorites
        {
            get { return MaxFavorites > 0 && m_storedAccessPoints.Count(x => x.favorite) >= MaxFavorites; }
        }

        #endregion Properties

        #region Constructors

        /// <summary>
        /// Reads the device's OUT file at once. A device without one, or one that cannot be read,
        /// leaves every list empty and no limits.
        /// </summary>
        public WifiConfigManager(IDeviceIO deviceIO, IClientDevice device)
        {
            GAssert.ArgumentIsNotNull(() => deviceIO, "deviceIO");
            GAssert.ArgumentIsNotNull(() => device, "device");

            m_deviceIO = deviceIO;

            ReadConfigFile(device);
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Writes the stored networks and the limits to the device's IN file. The credentials go
        /// with them only when writeCredentials is set and they are complete, so that a device
        /// keeps the ones it has when only the networks change.
        /// </summary>
        public void SaveConfigFile(IClientDevice device, CoreWifiOAuthConsumerDto credentials, bool writeCredentials)
        {
            GAssert.ArgumentIsNotNull(() => device, "device");

            var path = device.GetWifiInBinFilePath();
            if (string.IsNullOrWhiteSpace(path))
            {
                throw new InvalidOperationException(string.Format("Device {0} has no Wi-Fi configuration file.", device.UnitID));
            }

            var message = new WifiSetupAgent { limits = m_limits };
            message.stored_aps.AddRange(m_storedAccessPoints);

            if (writeCredentials && credentials != null && credentials.IsValid())
            {
                message.credentials = new OAuthCredentials
                {
                    consumer_key = credentials.Consumer,
                    consumer_secret = credentials.Secret,
                    oauth_token = credentials.OAuthToken,
                    oauth_token_secret = credentials.OAuthTokenSecret
                };
            }

            byte[] data;
            using (var stream = new MemoryStream())
            {
                ProtoBuf.Serializer.Serialize(stream, message);
                data = stream.ToArray();
            }

            GLog.Info("Writing {0} Wi-Fi networks to device {1} (credentials: {2})", m_storedAccessPoints.Count, device.UnitID, message.credentials != null);
            var transfer = TransferObject.CreateDataTransferObject(data, path, TransferObject.StorageLocation.Internal);
            m_deviceIO.TransferFileToDevice(device.MountPoint, transfer, null);
        }

        private void ReadConfigFile(IClientDevice device)
        {
            var path = device.GetWifiOutBinFilePath();
            if (string.IsNullOrWhiteSpace(path) || device.MountPoint == null)
            {
                return;
            }

            try
            {
                if (!m_deviceIO.FileExistsInternal(device.MountPoint, path))
                {
                    GLog.Info("Device {0} has no Wi-Fi set-up file yet: {1}", device.UnitID, path);
                    return;
                }

                WifiSetupDevice setup;
                using (var stream = m_deviceIO.ReadFileInternal(device.MountPoint, path))
                {
                    setup = ProtoBuf.Serializer.Deserialize<WifiSetupDevice>(stream);
                }

                m_limits = setup.limits;
                m_storedAccessPoints.AddRange(setup.stored_aps);
                m_scannedAccessPoints.AddRange(setup.scanned_aps);
            }
            catch (Exception ex)
            {
                GLog.Warning("Unable to read the Wi-Fi set-up file of device {0}", device.UnitID);
                GLog.Warning(ex);
            }
        }

        #endregion Methods
    }
}
