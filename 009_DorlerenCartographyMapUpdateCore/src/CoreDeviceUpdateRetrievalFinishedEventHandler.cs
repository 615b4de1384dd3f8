/*
 * Handler signature receiving a unit id and a list of CoreException errors.
 */
using System.Collections.Generic;

namespace Dorleren.Cartography.MapUpdate.CoreLibrary
{
    public delegate void CoreDeviceUpdateRetrievalFinishedEventHandler(long unitId, List<CoreException> errors);
}
