using System.Collections.Generic;
using Dorleren.Cartography.MapUpdate.CoreLibrary;
using Dorleren.Cartography.MapUpdate.GLib;

namespace Dorleren.Cartography.MapUpdate.Client.Core.MapUpdate
{
    /// <summary>
    /// Sorts PreProgrammedMaps content after all other content, and otherwise by ascending expected
    /// size.
    /// </summary>
    public class DtlxFileComparer : IComparer<CoreContentDto>
    {
        public int Compare(CoreContentDto x, CoreContentDto y)
        {
            // These always have a low KB size, sorting them last so they install
            // on top of HCM and After Market Detail
            if (x.ContentType.EqualsIgnoreCase("PreProgrammedMaps") && !y.ContentType.EqualsIgnoreCase("PreProgrammedMaps"))
            {
                return 1;
            }

            if (y.ContentType.EqualsIgnoreCase("PreProgrammedMaps") && !x.ContentType.EqualsIgnoreCase("PreProgrammedMaps"))
            {
                return -1;
            }

            // Within the same group, including two PreProgrammedMaps items, smaller expected KB
            // comes first.
            return x.DeliverableFile.ExpectedKB.CompareTo(y.DeliverableFile.ExpectedKB);
        }
    }
}
