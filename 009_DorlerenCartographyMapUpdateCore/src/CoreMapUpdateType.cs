using System.ComponentModel;

namespace Dorleren.Cartography.MapUpdate.CoreLibrary
{
    /// <summary>
    /// Specifies the known map update types
    /// </summary>
    [DefaultValue(Unspecified)]
    public enum CoreMapUpdateType : int
    {
        /// <summary>
        /// Unspecified is zero and the declared default, so it stands for an update type not yet
        /// known.
        /// </summary>
        Unspecified = 0,
        Lifetime = 1, 
        Onetime = 2, 
        NuMapsGuarantee = 3,
        Purchasable = 4,
        Activated = 5,
        BaseMapFile = 6
    }
}
