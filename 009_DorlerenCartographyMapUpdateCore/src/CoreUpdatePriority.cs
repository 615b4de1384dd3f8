using System.ComponentModel;

namespace Dorleren.Cartography.MapUpdate.CoreLibrary
{
    /// <summary>
    /// an enumeration describing the downloading policy of a free map update
    /// </summary>
        [DefaultValue(Auto)]
    public enum CoreUpdatePriority : int
    {
        /// <summary>
        /// Listed highest first, but values are explicit, so reordering changes nothing; Auto is
        /// the declared default.
        /// </summary>
        Required = 2,
        Normal = 1,
        Auto = 0
    }

}
