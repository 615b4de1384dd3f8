using System;
using System.Runtime.Serialization;

namespace Dorleren.Cartography.MapUpdate.CoreLibrary.OAuth
{
    /// <summary>
    /// OAuth consumer and token that a Wi-Fi device uses to reach the online account on its own;
    /// handed out when the device is registered and written to the device.
    /// </summary>
    [DataContract]
    public class CoreWifiOAuthConsumerDto : IEquatable<CoreWifiOAuthConsumerDto>, IExtensibleDataObject
    {
        private ExtensionDataObject m_extensionDataObjectValue;

        [DataMember]
        public string Consumer { get; set; }

        [DataMember]
        public string Secret { get; set; }

        [DataMember]
        public string OAuthToken { get; set; }

        [DataMember]
        public string OAuthTokenSecret { get; set; }

        public ExtensionDataObject ExtensionData
        {
            get { return m_extensionDataObjectValue; }
            set { m_extensionDataObjectValue = value; }
        }

        /// <summary>
        /// All four values start empty, which callers treat as "no credentials".
        /// </summary>
        public CoreWifiOAuthConsumerDto()
        {
            Consumer = string.Empty;
            Secret = string.Empty;
            OAuthToken = string.Empty;
            OAuthTokenSecret = string.Empty;
        }

        public bool Equals(CoreWifiOAuthConsumerDto other)
        {
            return other != null &&
                   Consumer == other.Consumer &&
                   Secret == other.Secret &&
                   OAuthToken == other.OAuthToken &&
                   OAuthTokenSecret == other.OAuthTokenSecret;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as CoreWifiOAuthConsumerDto);
        }

        public override int GetHashCode()
        {
            var hashCode = 1;

            hashCode = (31 * hashCode) + (Consumer ?? string.Empty).GetHashCode();
            hashCode = (31 * hashCode) + (Secret ?? string.Empty).GetHashCode();
            hashCode = (31 * hashCode) + (OAuthToken ?? string.Empty).GetHashCode();
            hashCode = (31 * hashCode) + (OAuthTokenSecret ?? string.Empty).GetHashCode();

            return hashCode;
        }
    }
}
