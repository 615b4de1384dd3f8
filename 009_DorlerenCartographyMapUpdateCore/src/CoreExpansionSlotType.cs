using System.ComponentModel;

namespace Dorleren.Cartography.MapUpdate.CoreLibrary
{
    /// <summary>
    /// Specifies the known expansion slot types
    /// </summary>
    [DefaultValue(Unspecified)]
    public enum CoreExpansionSlotType : int
    {
        /// <summary>
        /// Unspecified is zero and the declared default; None is a real answer meaning the device
        /// has no slot.
        /// </summary>
        Unspecified = 0,
        None = 1,
        FullSD = 2,
        MicroSD = 3
    }
}
