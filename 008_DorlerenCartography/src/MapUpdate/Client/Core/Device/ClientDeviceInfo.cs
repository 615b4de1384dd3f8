using System;
using System.Collections.Generic;
using Dorleren.Cartography.MapUpdate.CoreLibrary;
using Dorleren.Cartography.MapUpdate.Device.DataTypes;
using Dorleren.Cartography.MapUpdate.GLib.Logging;
using Dorleren.Cartography.MapUpdate.GLib.Testing;

namespace Dorleren.Cartography.MapUpdate.Client.Core.Device
{
    /// <summary>
    /// This class is documented in <see cref="IClientDeviceInfo"/> as stipulated by ICR rule SA0006
    /// </summary>
    /// <seealso cref="IClientDeviceInfo"/>
    public class ClientDeviceInfo : IClientDeviceInfo
    {
        /// <summary>
        /// Constructor requires a <see cref="CoreDeviceDto"/> that was created from a <see cref="CoreDevice"/>
        /// </summary>
        /// <param name="coreDevice">the core device</param>
        /// <remarks>The access is public because client layer security requirements are set by controls (properties in this case)</remarks>
        public ClientDeviceInfo(CoreDeviceDto coreDevice)
       {
           // coreDevice must not be null. The check runs before any member of it is read.
           GAssert.ArgumentIsNotNull(()=>coreDevice, "coreDevice");
            // Every pass-through property below reads AttachedData on each get, so it is built
            // first from the same DTO.
            AttachedData = new AttachedDeviceData(coreDevice);
            // These four values are read from the DTO once, here. Unlike the forwarded members,
            // they keep their construction-time values.
            UnitID = coreDevice.UnitId;
            Model = coreDevice.Model;
            MountPoint = coreDevice.MountPoint;
            PairingStatus = coreDevice.PairingStatus;
        }

        #region Implementation of IClientDeviceInfo

        /// <summary>
        /// This class is documented in <see cref="IClientDeviceInfo"/> as stipulated by ICR rule SA0006
        /// </summary>
        /// <seealso cref="IClientDeviceInfo"/>
        public long UnitID { get; private set; }

        /// <summary>
        /// This class is documented in <see cref="IClientDeviceInfo"/> as stipulated by ICR rule SA0006
        /// </summary>
        /// <seealso cref="IClientDeviceInfo"/>
        public ushort DeviceType { get; private set; }

        /// <summary>
        /// This class is documented in <see cref="IClientDeviceInfo"/> as stipulated by ICR rule SA0006
        /// </summary>
        /// <seealso cref="IClientDeviceInfo"/>
        public ushort ManufacturerID { get; private set; }

        /// <summary public="yes">
        /// Dorleren recognized model name of the device 
        /// </summary>
        public String Model { get; private set; }

        /// <summary public="yes">
        /// A value indicating whether the device is paired or not
        /// </summary>
        public PairingStatus PairingStatus { get; private set; }

        /// <summary public="yes">
        /// A value indicating the device mount point (where it's connected?).
        /// </summary>
        public DeviceMountPoint MountPoint { get; private set; }

        /// <summary public="yes">
        /// The real "user-friendly" name of the device, which is different from the "Model" which is a string of numbers
        /// </summary>
        public String FriendlyName
        {
            // Pure pass-through. The value is whatever AttachedData holds at the time of the get.
            get { return AttachedData.FriendlyName; }
        }

        /// <summary>
        /// Absolute path to the manifest graphic.
        /// </summary>
        public String GraphicPath
        {
            get { return AttachedData.GraphicPath; }
        }

        /// <summary public="yes">
        /// Gets the associated manual binaries to download in <see cref="IHyperlink"/> format.
        /// </summary>
        public IEnumerable<IHyperlink> Manuals
        {
            get { return AttachedData.Manuals; }
        }

        /// <summary public="yes">
        /// The serial number of the USB device.
        /// </summary>
        public String SerialNumber
        {
            get { return AttachedData.SerialNumber; }
        }

        /// <summary public="yes">
        /// Gets the expansion slot type.
        /// </summary>
        public CoreExpansionSlotType ExpansionSlotType
        {
            get { return AttachedData.ExpansionSlotType; }
        }

        /// <summary public="yes">
        /// Gets the device support page.
        /// </summary>
        public string SupportPageUrl
        {
            get { return AttachedData.SupportPageUrl; }
        }

        /// <summary public="yes">
        /// Gets the device registration state.
        /// </summary>
        public CoreDeviceRegistrationState RegistrationState
        {
            get { return AttachedData.RegistrationState; }
        }

        /// <summary public="yes">
        /// The market segment for the device.
        /// </summary>
        public CoreMarketSegment MarketSegment
        {
            get { return AttachedData.MarketSegment; }
        }

        /// <summary public="yes">
        /// The map storage location for this device.
        /// </summary>
        public CoreMapStorageLocation MapStorageLocation
        {
            get { return AttachedData.MapStorageLocation; }
        }

        /// <summary>
        /// Whether or not the device is a hybrid device.
        /// </summary>
        public bool IsHybrid
        {
            get { return AttachedData.IsHybrid; }
        }

        /// <summary>
        /// This property indicates that the activity tracker got an error from the activity tracker view device setting
        /// </summary>
        public bool HasSeenActivityTrackerError
        {
            get { return AttachedData.HasSeenActivityTrackerError; }
        }

        /// <summary>
        /// Gets a value indicating whether this device is supported in Dorleren Connect.
        /// </summary>
        public bool IsSupportedByConnect
        {
            get { return AttachedData.IsSupportedByConnect; }
        }

        /// <summary>
        /// Gets the social profile state.
        /// </summary>
        /// <note title="Note">This property is null if the user does not have a profile set up with Dorleren HQ.</note>
        public ClientSocialProfile SocialProfile
        {
            // May be null when no profile is set up, so callers must check before use.
            get { return AttachedData.SocialProfile; }
        }

        /// <summary>
        /// Gets the historical transfer rate for the device.
        /// </summary>
        public double HistoricalTransferRate
        {
            get { return AttachedData.HistoricalTransferRate; }
        }

        /// <summary>
        /// Returns True if user has opted-in to sending usage data, False if user has opted-out, and null if the user has not been asked.
        /// </summary>
        public bool? CanSendUsageData
        {
            // Three states. Null means the user was never asked and must not be treated as false.
            get { return AttachedData.CanSendUsageData; }

        }

        /// <summary>
        /// Gets a value indicating whether this device should always be backed up or whether the user only wants to back up the device when other maps get updated.
        /// </summary>
        public bool ShouldAlwaysBackup
        {
            get { return AttachedData.ShouldAlwaysBackup; }
        }

        /// <summary>
        /// The list of language packs that are installed onto this device.
        /// </summary>
        public IEnumerable<string> LanguagePacks
        {
            // The sequence is handed back as AttachedData exposes it. This getter does not copy
            // it.
            get { return AttachedData.LanguagePacks; }
        }

        /// <summary public="yes">
        /// The list of map product keys that the user does not want to update on this device
        /// </summary>
        public IEnumerable<string> RejectedMaps
        {
            get { return AttachedData.RejectedMaps; }
        }

        /// <summary>
        /// Assigned only in the constructor. The private setter keeps it fixed for the life of the
        /// object.
        /// </summary>
        private IAttachedDeviceData AttachedData { get; set; }
        #endregion
    }
}
