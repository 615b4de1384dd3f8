using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Dorleren.Cartography.MapUpdate.CoreLibrary.OAuth;

namespace Dorleren.Cartography.MapUpdate.CoreLibrary.Sync
{
    /// <summary>
    /// Data Transfer Object that intentionally mirrors the functionallity of SyncDeviceRegistration. This
    /// exists so that services can easily communicate this type of information in a serializable way.
    /// </summary>
    [DataContract]
    public class CoreSyncDeviceRegistrationDto : IEquatable<CoreSyncDeviceRegistrationDto>, IExtensibleDataObject
    {
        /// <summary>
        /// Holds members from a newer contract version so they survive a round trip through this
        /// older type.
        /// </summary>
        private ExtensionDataObject m_extensionDataObjectValue;

        /// <summary>
        /// The OAuth consumer used for OAuth pairing
        /// </summary>
        [DataMember]
        public CoreWifiOAuthConsumerDto WifiOAuthConsumerDto { get; set; }

        /// <summary>
        /// Indicates the last error type the Sync Client has encountered
        /// </summary>
        [DataMember]
        public string ErrorType { get; set; }

        /// <summary>
        /// User choice overrides to registration (e.g. ignore a connected mass storage device)
        /// </summary>
        [DataMember(Order = 2)]
        public RegistrationOverrideOptions[] Overrides { get; set; }

        /// <summary>
        /// Whether this device has a MSD registered with Express so that it can sync over USB
        /// </summary>
        [DataMember(Order = 2)]
        public bool IsHybrid { get; set; }

        /// <summary>
        /// The current tracker ID stored on this device
        /// </summary>
        [DataMember(Order = 2)]
        public long CurrentTrackerId { get; set; }

        /// <summary>
        /// The name of the device that owns the tracker ID with CurrentTrackerId
        /// </summary>
        [DataMember(Order = 2)]
        public string CurrentTrackerName { get; set; }

        /// <summary>
        /// Construct an instance with the given params.
        /// </summary>
        public CoreSyncDeviceRegistrationDto(CoreWifiOAuthConsumerDto dto, string errorType, RegistrationOverrideOptions[] overrides, bool isHybrid, long currentTrackerId, string currentTrackerName)
        {
            // The overrides array is stored as given, not copied, so later changes by the caller
            // show through this instance.
            WifiOAuthConsumerDto = dto;
            ErrorType = errorType;
            Overrides = overrides;
            IsHybrid = isHybrid;
            CurrentTrackerId = currentTrackerId;
            CurrentTrackerName = currentTrackerName;
        }

        #region IExtensibleDataObject Interface Support

        public ExtensionDataObject ExtensionData
        {
            get { return m_extensionDataObjectValue; }
            set { m_extensionDataObjectValue = value; }
        }

        #endregion

        /// <summary>
        /// WifiOAuthConsumerDto may be null on either instance.
        /// Overrides is compared entry by entry, so two arrays with the same entries count as
        /// equal.
        /// </summary>
        public bool Equals(CoreSyncDeviceRegistrationDto other)
        {
            return other != null &&
                   (WifiOAuthConsumerDto == null ? other.WifiOAuthConsumerDto == null : WifiOAuthConsumerDto.Equals(other.WifiOAuthConsumerDto)) &&
                   ErrorType == other.ErrorType &&
                   (Overrides == other.Overrides || (Overrides != null && other.Overrides != null && Overrides.SequenceEqual(other.Overrides))) &&
                   IsHybrid == other.IsHybrid &&
                   CurrentTrackerId == other.CurrentTrackerId &&
                   CurrentTrackerName == other.CurrentTrackerName;
        }

        public override bool Equals(object obj)
        {
            // A null or a different type gives null here, which the typed Equals turns into false.
            return Equals(obj as CoreSyncDeviceRegistrationDto);
        }

        public override int GetHashCode()
        {
            // Starts at 1 and folds each field in as 31 * hash + field, in the same field order as
            // Equals. A null reference field contributes 0.
            var hashCode = 1;

            // Integer overflow wraps silently because the default context is unchecked.
            hashCode = (31 * hashCode) + (WifiOAuthConsumerDto == null ? 0 : WifiOAuthConsumerDto.GetHashCode());
            hashCode = (31 * hashCode) + (ErrorType == null ? 0 : ErrorType.GetHashCode());
            hashCode = (31 * hashCode) + (Overrides == null ? 0 : Overrides.Aggregate(1, (h, o) => (31 * h) + EqualityComparer<RegistrationOverrideOptions>.Default.GetHashCode(o)));
            hashCode = (31 * hashCode) + IsHybrid.GetHashCode();
            hashCode = (31 * hashCode) + CurrentTrackerId.GetHashCode();
            hashCode = (31 * hashCode) + (CurrentTrackerName == null ? 0 : CurrentTrackerName.GetHashCode());

            return hashCode;
        }
    }
}
