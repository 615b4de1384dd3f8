/*
 * Choices for where downloads are stored; Temp is marked obsolete.
 */
using System;

namespace Dorleren.Cartography.MapUpdate.Client.Core.DataClasses
{
    public enum DownloadLocations
    {
        ProgramData,
        [Obsolete("Temp will no longer be a valid download location")]
        Temp,
        Custom
    }
}
