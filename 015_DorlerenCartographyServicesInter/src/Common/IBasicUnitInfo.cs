namespace Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.Common
{
    /// <summary>
    /// The unit identity shared by BasicUnitInfo and FullUnitInfo. Each implementing class
    /// carries its own DataMember attributes.
    /// </summary>
    public interface IBasicUnitInfo
    {
        /// <summary>
        /// Gets or sets the Unit ID for the connected unit
        /// </summary>
        long UnitId { get;  set; }

        /// <summary>
        /// Gets or sets the serial number
        /// </summary>
        string SerialNumber { get; set; }

        /// <summary>
        /// Gets or sets the F1 of the connected unit
        /// </summary>
        long? FirstFix { get; set; }
    }
}
