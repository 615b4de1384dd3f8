using System.Runtime.Serialization;

namespace Dorleren.Cartography.Services.Rce.Core.Dto.Common
{
    /// <summary>
    /// DataMember attributes on interface members are not inherited; each implementing class needs
    /// its own for these to serialize. SupportsUnicode has only a getter here.
    /// </summary>
    public interface IBasicUnitInfo
    {
        /// <summary>
        /// Gets or sets the Unit ID for the connected unit
        /// </summary>
        [DataMember(Order = 1)]
        long UnitId { get;  set; }

        /// <summary>
        /// Gets or sets the serial number
        /// </summary>
        [DataMember(Order = 2)]
        string SerialNumber { get; set; }

        /// <summary>
        /// Gets or sets the F1 of the connected unit
        /// </summary>
        [DataMember(Order = 3)]
        long? FirstFix { get; set; }

        /// <summary>
        /// Gets a value indicating whether this unit can display unicode glyphs (extended characters).
        /// </summary>
        /// <value>
        ///   <c>true</c> if the unit supports unicode; otherwise, <c>false</c>.
        /// </value>
        [DataMember(Order = 4)]
        bool SupportsUnicode { get;  }
    }
}
