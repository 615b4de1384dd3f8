/*
 * Describes the mobile device behind an analytics record by locale, model and manufacturer.
 */
namespace Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.Application.ConnectMobile.Analytics
{
    using ProtoBuf;
    using System;
    using System.Runtime.Serialization;

    [DataContract(IsReference = true)]
    public class MobileDeviceInfo
    {
        [DataMember(Order = 1)]
        public String LocaleCode { get; set; }

        /// <summary>
        /// Manufacturer is field 3 and Model is field 2 despite declaration order, so these numbers
        /// must stay as they are when editing.
        /// </summary>
        [DataMember(Order = 3)]
        public String Manufacturer { get; set; }

        [DataMember(Order = 2)]
        public String Model { get; set; }
    }
}
