using System;

namespace Dorleren.Cartography.MapUpdate.CoreLibrary
{
    /// <summary>
    /// Specifies the known install locations
    /// </summary>
    [Flags]
    public enum CoreInstallLocations : int
    {
        None = 0,
        Unit = 1,
        Computer = 2,
        /// <summary>
        /// UnitAndComputer equals Unit | Computer, 1 + 2 = 3, so either form tests alike.
        /// </summary>
        UnitAndComputer = 3,
        Card = 4
    }
}
