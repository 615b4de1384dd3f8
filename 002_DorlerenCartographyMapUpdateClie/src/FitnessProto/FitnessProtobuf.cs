/*
 * Declares protobuf-net contracts for Wi-Fi setup messages: a stored access point, a pair of
 * limits, WifiSetupAgent carrying credentials, stored access points and limits, and
 * WifiSetupDevice carrying scanned and stored access points, limits and a needs-credentials flag.
 * Each ProtoMember number is the field's tag on the wire, so renumbering a member breaks reading
 * of data encoded with the old numbers. Every class implements IExtensible and keeps fields it
 * does not recognize in its extensionObject, so they survive being read and written again.
 */
#pragma warning disable 0662

namespace Dorleren.Cartography.MapUpdate.Client.renu.FitnessProto
{
  using System;
  using System.Collections.Generic;
  using System.ComponentModel;
  [global::ProtoBuf.ProtoContract(Name = @"StoredAccessPoint")]
  [global::System.Serializable]
  public class StoredAccessPoint : global::ProtoBuf.IExtensible
  {
    /// <summary>
    /// Backing fields start at the same values the DefaultValue attributes name, so an optional
    /// member left unset matches its default and protobuf-net leaves it out when writing.
    /// </summary>
    private string _ssid = default(string);
    private SecurityType _security_type = default(SecurityType);
    private bool _favorite = default(bool);
    private ulong _timestamp = default(ulong);
    private byte[] _password = null;
    private byte[] _mac_address = null;
    private int _password_len = default(int);
    private bool _password_is_hex = default(bool);

    public StoredAccessPoint() {}
        
    
    /// <summary>
    /// IsRequired makes protobuf-net write this field even when its value equals the default,
    /// unlike the optional members.
    /// </summary>
    [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name=@"ssid", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public string ssid
    {
      get { return _ssid; }
      set { _ssid= value; }
    }

    /// <summary>
    /// TwosComplement writes the enum's numeric value as a plain varint rather than a zigzag one;
    /// being required, it is written even for value zero.
    /// </summary>
    [global::ProtoBuf.ProtoMember(2, IsRequired = true, Name=@"security_type", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public SecurityType security_type
    {
      get { return _security_type; }
      set { _security_type= value; }
    }

    /// <summary>
    /// Optional with a default of false: false is not written, and a message without tag 3 reads
    /// back as false.
    /// </summary>
    [global::ProtoBuf.ProtoMember(3, IsRequired = false, Name=@"favorite", DataFormat = global::ProtoBuf.DataFormat.Default)]
    [global::System.ComponentModel.DefaultValue(default(bool))]
    public bool favorite
    {
      get { return _favorite; }
      set { _favorite= value; }
    }

    /// <summary>
    /// Written as an unsigned varint; 0 is omitted and reads back as 0.
    /// </summary>
    [global::ProtoBuf.ProtoMember(4, IsRequired = false, Name=@"timestamp", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    [global::System.ComponentModel.DefaultValue(default(ulong))]
    public ulong timestamp
    {
      get { return _timestamp; }
      set { _timestamp= value; }
    }

    /// <summary>
    /// Raw bytes, written length-prefixed; null is the default, so a null array is not written and
    /// reads back as null.
    /// </summary>
    [global::ProtoBuf.ProtoMember(5, IsRequired = false, Name=@"password", DataFormat = global::ProtoBuf.DataFormat.Default)]
    [global::System.ComponentModel.DefaultValue(null)]
    public byte[] password
    {
      get { return _password; }
      set { _password= value; }
    }

    [global::ProtoBuf.ProtoMember(6, IsRequired = false, Name=@"mac_address", DataFormat = global::ProtoBuf.DataFormat.Default)]
    [global::System.ComponentModel.DefaultValue(null)]
    public byte[] mac_address
    {
      get { return _mac_address; }
      set { _mac_address= value; }
    }


    /// <summary>
    /// Required, so written even when 0; as a plain varint a negative value would take ten bytes.
    /// </summary>
    [global::ProtoBuf.ProtoMember(7, IsRequired = true, Name=@"password_len", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public int password_len
    {
      get { return _password_len; }
      set { _password_len= value; }
    }

    [global::ProtoBuf.ProtoMember(8, IsRequired = true, Name=@"password_is_hex", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public bool password_is_hex
    {
      get { return _password_is_hex; }
      set { _password_is_hex= value; }
    }



    private global::ProtoBuf.IExtension extensionObject;
    /// <summary>
    /// protobuf-net calls this to reach the store of unknown fields; with createIfMissing false it
    /// only reads, so extensionObject can stay null for messages without extra fields.
    /// </summary>
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      => global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing);

  }

  [global::ProtoBuf.ProtoContract(Name = @"Limits")]
  [global::System.Serializable]
  public class Limits : global::ProtoBuf.IExtensible
  {
    private int _max_access_points = default(int);
    private int _max_favorites = default(int);

    public Limits() {}
        
    /// <summary>
    /// Both limits are optional with default 0, so a zero limit is not written and a message
    /// lacking tag 1 or 2 yields 0.
    /// </summary>
    [global::System.ComponentModel.DefaultValue(default(int))]
    [global::ProtoBuf.ProtoMember(1, IsRequired = false, Name=@"max_access_points", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public int max_access_points
    {
      get { return _max_access_points; }
      set { _max_access_points= value; }
    }

    [global::System.ComponentModel.DefaultValue(default(int))]
    [global::ProtoBuf.ProtoMember(2, IsRequired = false, Name=@"max_favorites", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public int max_favorites
    {
      get { return _max_favorites; }
      set { _max_favorites= value; }
    }

    private global::ProtoBuf.IExtension extensionObject;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      => global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing);

  }

  [global::ProtoBuf.ProtoContract(Name = @"WifiSetupAgent")]
  [global::System.Serializable]
  public class WifiSetupAgent : global::ProtoBuf.IExtensible
  {
    /// <summary>
    /// Null is the default and is not written; when set, the credentials are encoded as a nested
    /// length-prefixed message under tag 1.
    /// </summary>
    private OAuthCredentials _credentials = null;
    private Limits _limits = null;

    public WifiSetupAgent() {}


    [global::ProtoBuf.ProtoMember(1, IsRequired = false, Name=@"credentials", DataFormat = global::ProtoBuf.DataFormat.Default)]
    [global::System.ComponentModel.DefaultValue(null)]
    public OAuthCredentials credentials
    {
      get { return _credentials; }
      set { _credentials= value; }
    }
    
    /// <summary>
    /// Getter-only list: protobuf-net adds each decoded entry to this existing instance, so
    /// deserializing into an object that already has entries appends rather than replaces.
    /// </summary>
    private readonly List<StoredAccessPoint> _stored_aps = new List<StoredAccessPoint>();
    /// <summary>
    /// Each access point is written as its own tag-2 nested message in list order; an empty list
    /// writes nothing.
    /// </summary>
    [global::ProtoBuf.ProtoMember(2, Name=@"stored_aps", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public List<StoredAccessPoint> stored_aps
    {
      get { return _stored_aps; }
    }
  

    [global::ProtoBuf.ProtoMember(3, IsRequired = false, Name=@"limits", DataFormat = global::ProtoBuf.DataFormat.Default)]
    [global::System.ComponentModel.DefaultValue(null)]
    public Limits limits
    {
      get { return _limits; }
      set { _limits= value; }
    }

    private global::ProtoBuf.IExtension extensionObject;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      => global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing);

  }

  [global::ProtoBuf.ProtoContract(Name = @"WifiSetupDevice")]
  [global::System.Serializable]
  public class WifiSetupDevice : global::ProtoBuf.IExtensible
  {
    private Limits _limits = null;
    private bool _needs_credentials = default(bool);

    public WifiSetupDevice() {}


    /// <summary>
    /// Same pattern as stored_aps: entries accumulate in the readonly instance during decoding and
    /// are written in list order under tag 1.
    /// </summary>
    private readonly List<ScannedAccessPoint> _scanned_aps = new List<ScannedAccessPoint>();
    [global::ProtoBuf.ProtoMember(1, Name=@"scanned_aps", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public List<ScannedAccessPoint> scanned_aps
    {
      get { return _scanned_aps; }
    }
  
    private readonly List<StoredAccessPoint> _stored_aps = new List<StoredAccessPoint>();
    [global::ProtoBuf.ProtoMember(2, Name=@"stored_aps", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public List<StoredAccessPoint> stored_aps
    {
      get { return _stored_aps; }
    }
  

    [global::ProtoBuf.ProtoMember(3, IsRequired = false, Name=@"limits", DataFormat = global::ProtoBuf.DataFormat.Default)]
    [global::System.ComponentModel.DefaultValue(null)]
    public Limits limits
    {
      get { return _limits; }
      set { _limits= value; }
    }

    /// <summary>
    /// Optional flag defaulting to false, so only a true value appears on the wire.
    /// </summary>
    [global::ProtoBuf.ProtoMember(4, IsRequired = false, Name=@"needs_credentials", DataFormat = global::ProtoBuf.DataFormat.Default)]
    [global::System.ComponentModel.DefaultValue(default(bool))]
    public bool needs_credentials
    {
      get { return _needs_credentials; }
      set { _needs_credentials= value; }
    }

    private global::ProtoBuf.IExtension extensionObject;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      => global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing);

  }
}
