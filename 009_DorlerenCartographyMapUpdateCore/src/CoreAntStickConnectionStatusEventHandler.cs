/*
 * Signature for handlers given a single AntStickStatus value.
 */
using Dorleren.Cartography.MapUpdate.Device.IO.DotNet.Ant;

namespace Dorleren.Cartography.MapUpdate.CoreLibrary
{
    public delegate void CoreAntStickConnectionStatusEventHandler(AntStickStatus connected);
}
