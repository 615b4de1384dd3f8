/*
 * Read-only view of a planned map install: the update DTO, its projection, a minimum SD card size
 * in kilobytes, the SD parts to install, the language packs and the prerequisites as
 * MapInstallPrerequisite values.
 */
using System.Collections;
using System.Collections.Generic;
using Dorleren.Cartography.MapUpdate.Client.Core.LanguagePacks;
using System.Collections.ObjectModel;
using Dorleren.Cartography.MapUpdate.CoreLibrary;

namespace Dorleren.Cartography.MapUpdate.Client.Core.MapUpdate
{
    public interface IMapInstallConfiguration
    {
        CoreMapUpdateDto MapUpdate { get; }
        MapInstallProjection Projection { get; }
        long MinimumSDCardKB { get; }
        IEnumerable<string> InstallSDParts { get; }
        IEnumerable<LanguagePack> LanguagePacks { get; }
        ReadOnlyCollection<MapInstallPrerequisite> Prerequisites { get; }
    }
}
