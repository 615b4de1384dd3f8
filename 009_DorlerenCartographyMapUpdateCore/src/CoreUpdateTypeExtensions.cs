using System.Collections.Generic;

namespace Dorleren.Cartography.MapUpdate.CoreLibrary
{
    /// <summary>
    /// Short codes of the update types, used at the start of update keys and update folder names.
    /// </summary>
    public static class CoreUpdateTypeExtensions
    {
        public static string ShortString(this CoreUpdateType type)
        {
            return s_shortStrings[type];
        }
        private static Dictionary<CoreUpdateType, string> s_shortStrings = new Dictionary<CoreUpdateType, string>
        {
            { CoreUpdateType.Application, "APP" },
            { CoreUpdateType.Software,    "SFW" },
            { CoreUpdateType.Map,         "MAP" },
            { CoreUpdateType.Garage,      "GAR" },
            { CoreUpdateType.Apps,        "IQA" },
        };
    }
}
