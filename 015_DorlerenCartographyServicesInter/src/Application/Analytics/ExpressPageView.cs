/*
 * One page visit in an exit event's page history: the page name, its start and end times, and a
 * free-form state string.
 */
namespace Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.Application.Analytics
{
    using System.Runtime.Serialization;

    [DataContract]
    public class ExpressPageView
    {
        [DataMember(Order = 1)]
        public string PageName { get; set; }

        [DataMember(Order = 2)]
        public Duration Duration { get; set; }

        [DataMember(Order = 3)]
        public string PageState { get; set; }
    }
}
