/*
 * Protocol-buffer enum of wireless security modes. Each member carries the name and integer value
 * that protobuf-net writes when serializing it.
 */
#pragma warning disable 1591, 0612
#region Designer generated code

using ProtoBuf;

namespace Dorleren.Cartography.MapUpdate.Client.renu.FitnessProto
{
    [global::ProtoBuf.ProtoContract(Name=@"SecurityType")]
    public enum SecurityType
            {
                
              /// <summary>
              /// Zero is the default of any C# enum, so an unset SecurityType reads as OPEN.
              /// </summary>
              [global::ProtoBuf.ProtoEnum(Name=@"OPEN", Value=0)]
              OPEN = 0,
              [global::ProtoBuf.ProtoEnum(Name=@"WEP", Value=1)]
              WEP = 1,
              [global::ProtoBuf.ProtoEnum(Name=@"WPA", Value=2)]
              WPA = 2,
              [global::ProtoBuf.ProtoEnum(Name=@"WPA2", Value=3)]
              WPA2 = 3
            }
}
#endregion
#pragma warning restore 1591, 0612
