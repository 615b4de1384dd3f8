namespace Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.GCS
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    /// <summary>
    /// Model of ephemeris response.
    /// </summary>
    [DataContract(IsReference = true)]
    public class EphemerisResponse
    {
        /// <summary>
        /// Gets or sets data.
        /// </summary>
        [DataMember(Order = 1)]
        public List<byte[]> Data { get; set; }
    }
}
