using System;
using System.Collections.Generic;
using Dorleren.Cartography.MapUpdate.CoreLibrary;
using Dorleren.Cartography.MapUpdate.Device.DataTypes;

namespace Dorleren.Cartography.MapUpdate.Client.Core.Device
{
    /// <summary>
    /// Represents data stored with an attached (though not necessarily mounted or connected)
    /// device. This will generally include data stored in a JSON file on the device.
    /// </summary>
    public interface IAttachedDeviceData
    {
        /// <summary>
        /// The user-friendly name provided by the server for this device (e.g. "eTrex® 20")
        /// </summary>
        string FriendlyName { get; }

        /// <summary>
        /// The relative path to the device graphic (jpeg or transparent gif) on the disk
        /// </summary>
        string GraphicPath { get; }

        /// <summary>
        /// The URLs and titles of the device' manuals (user, installation, oem, etc.)
        /// </summary>
        IEnumerable<IHyperlink> Manuals { get; }

        /// <summary>
        /// The external slot types supported by this device
        /// </summary>
        CoreExpansionSlotType ExpansionSlotType { get; }

        /// <summary>
        /// The full support Url (on dorleren.com) for support and downloads for this device
        /// </summary>
        string SupportPageUrl { get; }
        
        /// <summary>
        /// Device serial number
        /// AKA DeviceIdentifier
        /// </summary>
        string SerialNumber { get; }

        /// <summary>
        /// The registration state of the device (restricted, unrestricted, not registered, etc)
        /// </summary>
        CoreDeviceRegistrationState RegistrationState { get; }

        /// <summary>
        /// Calculated (internally) at the completion of map installs
        /// </summary>
        double HistoricalTransferRate { get; }

        /// <summary>
        /// Boolean stating if this device has opted into sending us usage data. [null == we haven't asked the user]
        /// </summary>
        bool? CanSendUsageData { get; }

        /// <summary>
        /// Force the device/host to always do a backup,
        /// even if we detect no items have been added/updated/removed
        /// </summary>
        bool ShouldAlwaysBackup { get; }

        /// <summary>
        /// Gets the language pack language bcp47 tags.
        /// </summary>
        /// <value>The language pack ids.</value>
        IEnumerable<string> LanguagePacks { get; }

        /// <summary>
        /// Rejected map list from connect
        /// </summary>
        IEnumerable<string> RejectedMaps { get; }

        /// <summary>
        /// Gets the (cached) MarketSegment value for the device.
        /// </summary>
        /// <value>The market segment.</value>
        CoreMarketSegment MarketSegment { get; }

		/// <summary>
		/// Gets a value indicating whether this device uses internal (flash) storage or SD card
		/// </summary>
		/// <value>The map storage location.</value>
		CoreMapStorageLocation MapStorageLocation { get; }

		/// <summary>
		/// Gets a value indicating whether this device type is a hybrid or compound device (one main device, 
        /// one or more accessory devices).
		/// </summary>
		/// <value>Boolean indicating whether this device type is a hybrid or compound device</value>
		bool IsHybrid { get; }

		/// <summary>
		/// Gets a value indicating whether this instance has seen an activity tracker error.
		/// </summary>
		/// <value><c>true</c> if this instance has seen an activity tracker error; otherwise, <c>false</c>.</value>
		bool HasSeenActivityTrackerError {get; }
        
        /// <summary>
        /// Indicates that this device is supported by Dorleren Connect
        /// </summary>
        bool IsSupportedByConnect {get;}

        /// <summary>
        /// Gets the client social profile.
        /// </summary>
        ClientSocialProfile SocialProfile { get; }
    }
}
