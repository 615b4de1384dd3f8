/*
 * Reports an install stage: timing, result, error, the interrogator options shown and the one
 * selected, supported and selected install locations, free space before and after, kilobytes
 * transferred and removed, average speed, and the part numbers installed, removed or left
 * unaffected. ExpressUpdateStageEndedEvent carries it as InstallInfo.
 */
namespace Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.Application.Analytics
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    [DataContract]
    public class ExpressInstallInfo
    {
        [DataMember(Order=1)]
        public Duration Duration { get; set; }

        [DataMember(Order=2)]
        public ExpressActionResult Result { get; set; }

        [DataMember(Order=3)]
        public ErrorInfo Error { get; set; }

        [DataMember(Order=4)]
        public List< ExpressInterrogatorOption > InterrogatorOptionsShown { get; set; }

        [DataMember(Order=5)]
        public ExpressInterrogatorOption InterrogatorOptionSelected { get; set; }

        [DataMember(Order=6)]
        public List< ExpressInstallLocation > SupportedInstallLocations { get; set; }

        [DataMember(Order=7)]
        public List< ExpressInstallLocation > SelectedInstallLocations { get; set; }

        [DataMember(Order=8)]
        public bool IsSdInstall { get; set; }

        /// <summary>
        /// Both free-space values are stored as given and nothing here derives their difference; a
        /// consumer subtracts them itself, e.g. 5000 − 3200 = 1800 KB.
        /// </summary>
        [DataMember(Order=9)]
        public long PreInstallFreeKb { get; set; }

        [DataMember(Order=10)]
        public long PostInstallFreeKb { get; set; }

        [DataMember(Order=11)]
        public long TransferredKb { get; set; }

        [DataMember(Order=12)]
        public long RemovedFilesKb { get; set; }

        /// <summary>
        /// Set by the sender; it is not computed from TransferredKb and Duration here.
        /// </summary>
        [DataMember(Order=13)]
        public double AverageSpeedKbps { get; set; }

        /// <summary>
        /// Orders 14 to 16 hold three separate part-number lists, and the class does not stop one
        /// part number from appearing in more than one of them.
        /// </summary>
        [DataMember( Order = 14 )]
        public List<string> InstalledPartNumbers { get; set; }

        [DataMember( Order = 15 )]
        public List<string> RemovedPartNumbers { get; set; }

        [DataMember( Order = 16 )]
        public List<string> UnaffectedPartNumbers { get; set; }
    }
}
