/*
 * Defines a protobuf-net message for one scanned access point with three numbered fields. The SSID
 * and security type are required and the MAC address is optional. Fields this class does not know
 * are kept in an extension object, so they survive reading and writing again.
 */
namespace Dorleren.Cartography.MapUpdate.Client.renu.FitnessProto
{
  /// <summary>
  /// Wire contract for one network the device saw in its last scan (repeated field 1 of
  /// WifiSetupDevice); field numbers 1 to 3 are the identity on the wire.
  /// </summary>
  [global::ProtoBuf.ProtoContract(Name = @"ScannedAccessPoint")]
  [global::System.Serializable]
  public class ScannedAccessPoint : global::ProtoBuf.IExtensible
  {
    /// <summary>
    /// The SSID starts null and the security type starts at the enum's zero value until they are
    /// set or read.
    /// </summary>
    private string _ssid = default(string);
    private SecurityType _security_type = default(SecurityType);
    private byte[] _mac_address = null;

    public ScannedAccessPoint() {}

    [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name=@"ssid", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public string ssid
    {
      get { return _ssid; }
      set { _ssid= value; }
    }

    /// <summary>
    /// TwosComplement writes the enum's numeric value as a plain varint.
    /// </summary>
    [global::ProtoBuf.ProtoMember(2, IsRequired = true, Name=@"security_type", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public SecurityType security_type
    {
      get { return _security_type; }
      set { _security_type= value; }
    }

    /// <summary>
    /// With a DefaultValue of null, a null MAC address is left out of the output.
    /// </summary>
    [global::ProtoBuf.ProtoMember(3, IsRequired = false, Name=@"mac_address", DataFormat = global::ProtoBuf.DataFormat.Default)]
    [global::System.ComponentModel.DefaultValue(null)]
    public byte[] mac_address
    {
      get { return _mac_address; }
      set { _mac_address= value; }
    }

    /// <summary>
    /// Created on demand by protobuf-net to hold fields that match no member, so they are written
    /// back out unchanged.
    /// </summary>
    private global::ProtoBuf.IExtension extensionObject;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      => global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing);

  }
}
