namespace Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.Application.ConnectMobile.Analytics
{
    using System.Runtime.Serialization;

    /// <summary>
    /// The mobile device's network at the time of an event. No client fills it yet.
    /// </summary>
    [DataContract(IsReference = true)]
    public class NetworkInfo
    {
    }
}
