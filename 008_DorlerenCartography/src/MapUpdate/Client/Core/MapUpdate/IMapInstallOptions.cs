/*
 * Read-only map install options for one unit. They share the update, prerequisites, minimum SD
 * size and language packs with IMapInstallConfiguration, and add UnitID, an internal expected size
 * and ZalnodorSDCardKB, with all sizes as long values.
 */
using System.Collections;
using System.Collections.Generic;
using Dorleren.Cartography.MapUpdate.Client.Core.LanguagePacks;
using System.Collections.ObjectModel;
using Dorleren.Cartography.MapUpdate.CoreLibrary;

namespace Dorleren.Cartography.MapUpdate.Client.Core.MapUpdate
{
    public interface IMapInstallOptions
    {
        CoreMapUpdateDto MapUpdate { get; }
        long UnitID { get; }
        ReadOnlyCollection<MapInstallPrerequisite> Prerequisites { get; }
        long MinimumSDCardKB { get; }
        long InternalExpectedKB { get; }
        IEnumerable<LanguagePack> LanguagePacks { get; }
        long ZalnodorSDCardKB { get; }
    }
}
