using System;
using System.Runtime.Serialization;
using ProtoBuf;

namespace Dorleren.Cartography.MapUpdate.CoreLibrary.OAuth
{
    /// <summary>
    /// OAuth 1.0 access token of a user's online account, with the account it belongs to. Sent
    /// through WCF and stored per device with protobuf, so both member lists must stay stable. An
    /// empty Token means requests are signed with the consumer credentials alone (two-legged).
    /// </summary>
    [DataContract]
    [ProtoContract]
    public class CoreOAuthDto : IExtensibleDataObject
    {
        private ExtensionDataObject m_extensionDataObjectValue;

        [DataMember]
        [ProtoMember(1)]
        public string Token { get; set; }

        [DataMember]
        [ProtoMember(2)]
        public string TokenSecret { get; set; }

        [DataMember]
        [ProtoMember(3)]
        public string Username { get; set; }

        [DataMember]
        [ProtoMember(4)]
        public Int64 UserId { get; set; }

        public ExtensionDataObject ExtensionData
        {
            get { return m_extensionDataObjectValue; }
            set { m_extensionDataObjectValue = value; }
        }

        public CoreOAuthDto()
        {
            Token = string.Empty;
            TokenSecret = string.Empty;
            Username = string.Empty;
            UserId = 0;
        }
    }
}
