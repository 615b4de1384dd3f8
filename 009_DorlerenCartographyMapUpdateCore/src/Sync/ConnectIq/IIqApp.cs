/*
 * Read-only identity of an app: a Guid id, its AppType, a name and a preloaded flag.
 */
using System;

namespace Dorleren.Cartography.MapUpdate.CoreLibrary.Sync.ConnectIq
{
    public interface IIqApp
    {
        Guid AppId { get; }

        AppType AppType { get; }

        String Name { get; }

        Boolean IsPreloaded { get; }
    }
}
