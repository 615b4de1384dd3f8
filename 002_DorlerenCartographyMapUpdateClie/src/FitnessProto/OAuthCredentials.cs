namespace Dorleren.Cartography.MapUpdate.Client.renu.FitnessProto
{
  /// <summary>
  /// Wire contract for the account credentials a Wi-Fi device uploads with (field 1 of
  /// WifiSetupAgent): the OAuth consumer and the token issued for the device. All four are
  /// required, so a message is only built from complete credentials.
  /// </summary>
  [global::ProtoBuf.ProtoContract(Name = @"OAuthCredentials")]
  [global::System.Serializable]
  public class OAuthCredentials : global::ProtoBuf.IExtensible
  {
    private string _consumer_key = default(string);
    private string _consumer_secret = default(string);
    private string _oauth_token = default(string);
    private string _oauth_token_secret = default(string);

    public OAuthCredentials() {}

    [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name=@"consumer_key", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public string consumer_key
    {
      get { return _consumer_key; }
      set { _consumer_key= value; }
    }

    [global::ProtoBuf.ProtoMember(2, IsRequired = true, Name=@"consumer_secret", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public string consumer_secret
    {
      get { return _consumer_secret; }
      set { _consumer_secret= value; }
    }

    [global::ProtoBuf.ProtoMember(3, IsRequired = true, Name=@"oauth_token", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public string oauth_token
    {
      get { return _oauth_token; }
      set { _oauth_token= value; }
    }

    [global::ProtoBuf.ProtoMember(4, IsRequired = true, Name=@"oauth_token_secret", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public string oauth_token_secret
    {
      get { return _oauth_token_secret; }
      set { _oauth_token_secret= value; }
    }

    private global::ProtoBuf.IExtension extensionObject;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      => global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing);

  }
}
