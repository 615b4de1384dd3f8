/*
 * Read-only contract for one device-list entry: its title text, graphic path, market segment, the
 * client device, and the progress of that device's operation queue.
 */
using Dorleren.Cartography.MapUpdate.Client.Core.Device;
using Dorleren.Cartography.MapUpdate.Client.Core.Operation;
using Dorleren.Cartography.MapUpdate.CoreLibrary;

namespace Dorleren.Cartography.MapUpdate.Client.renu.ViewModels
{
    public interface IDeviceListItemViewModel
    {
        string TitleText { get; }
        string GraphicPath { get; }
        bool HasDevice { get; }

        CoreMarketSegment MarketSegment { get; }

        IClientDevice Device { get; }
        IOperationQueueProgress QueueProgress { get; }
    }
}
