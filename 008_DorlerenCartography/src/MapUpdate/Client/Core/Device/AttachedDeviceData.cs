/*
 * Copies the descriptive fields of a device record from a CoreDeviceDto into read-only properties,
 * once, at construction. Missing collections become empty sequences and a missing
 * IsSupportedByConnect becomes true, so readers of these properties need no null checks for those
 * fields.
 */
using System.Collections.Generic;
using System.Linq;
using Dorleren.Cartography.MapUpdate.CoreLibrary;
using Dorleren.Cartography.MapUpdate.GLib.Testing;


namespace Dorleren.Cartography.MapUpdate.Client.Core.Device
{
    public class AttachedDeviceData : IAttachedDeviceData
    {
        public string FriendlyName { get; private set; }

        public string GraphicPath { get; private set; }

        public IEnumerable<IHyperlink> Manuals { get; private set; }

        public CoreExpansionSlotType ExpansionSlotType { get; private set; }

        public string SupportPageUrl { get; private set; }

        public string SerialNumber { get; private set; }

        public CoreDeviceRegistrationState RegistrationState { get; private set; }

        public double HistoricalTransferRate { get; private set; }

        public bool? CanSendUsageData { get; private set; }

        public bool ShouldAlwaysBackup { get; private set; }

        public IEnumerable<string> LanguagePacks { get; private set; }

        public IEnumerable<string> RejectedMaps { get; private set; }

        public CoreMarketSegment MarketSegment { get; private set; }

        public CoreMapStorageLocation MapStorageLocation { get; private set; }

        public bool IsHybrid { get; private set; }

        public bool HasSeenActivityTrackerError { get; private set; }

        public bool IsSupportedByConnect { get; private set; }

        public bool RequiresExplicitFileDelete { get; private set; }

        public ClientSocialProfile SocialProfile { get; private set; }

        public AttachedDeviceData(CoreDeviceDto coreDevice)
        {
            // Throws at once when the dto is null, before any field is read.
            GAssert.ArgumentIsNotNull(() => coreDevice, "coreDevice");

            FriendlyName = coreDevice.FriendlyName;
            SerialNumber = coreDevice.SerialNumber;
            GraphicPath = coreDevice.GraphicPath;

            // A null manual list becomes empty. Select is deferred, so each enumeration of Manuals
            // builds new DescriptiveUrl objects from the dto's manual entries.
            var manuals = coreDevice.Manuals ?? Enumerable.Empty<CoreDeviceManualDto>();
            Manuals = manuals.Select(dto => new DescriptiveUrl(dto.Name, dto.Url));

            MarketSegment = coreDevice.MarketSegment;
            MapStorageLocation = coreDevice.MapStorageLocation;

            IsHybrid = coreDevice.IsHybrid;
            HasSeenActivityTrackerError = coreDevice.HasSeenActivityTrackerError;
            // An unknown value (null) counts as supported.
            IsSupportedByConnect = coreDevice.IsSupportedByConnect ?? true;

            HistoricalTransferRate = coreDevice.HistoricalTransferRate;
            ExpansionSlotType = coreDevice.ExpansionSlotType;
            SupportPageUrl = coreDevice.SupportPageUrl;
            RegistrationState = coreDevice.RegistrationState;
            CanSendUsageData = coreDevice.CanSendUsageData;
            ShouldAlwaysBackup = coreDevice.ShouldAlwaysBackup;
            // Null language-pack and rejected-map lists become empty sequences, so callers can
            // enumerate them without checking.
            LanguagePacks = coreDevice.LanguagePacks ?? Enumerable.Empty<string>();
            RejectedMaps = coreDevice.RejectedMaps ?? Enumerable.Empty<string>();
            RequiresExplicitFileDelete = coreDevice.RequiresExplicitFileDelete;
            // The dto's SocialProfile must not be null, because ClientSocialProfile reads its
            // members directly.
            SocialProfile = new ClientSocialProfile(coreDevice.SocialProfile);
        }
    }
}
