/*
 * Maps each CoreGarageContentType to a three-letter code through a static table; a value absent
 * from the table, such as an undefined numeric cast, makes ShortString throw KeyNotFoundException.
 */
using System.Collections.Generic;

namespace Dorleren.Cartography.MapUpdate.CoreLibrary
{
    public static class CoreGarageContentTypeExtensions
    {
        public static string ShortString(this CoreGarageContentType type)
        {
            return s_shortStrings[type];
        }
        private static Dictionary<CoreGarageContentType, string> s_shortStrings = new Dictionary<CoreGarageContentType, string>
        {
            { CoreGarageContentType.None,       "NUL" },
            { CoreGarageContentType.Vehicle,    "VEH" },
            { CoreGarageContentType.Voices,     "VOI" },
            { CoreGarageContentType.Collection, "COL" },
            { CoreGarageContentType.All,        "ALL" },
        };
    }
}
