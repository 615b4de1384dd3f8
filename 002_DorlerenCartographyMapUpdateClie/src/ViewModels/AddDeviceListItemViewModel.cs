/*
 * Supplies the fixed "add new device" entry for the device list. The title comes from a localized
 * resource and the icon from an application resource image. Every device member reports no device:
 * HasDevice is false, the market segment is Unknown, and the device and progress are null. List
 * code can therefore treat this entry like any other IDeviceListItemViewModel.
 */
using Dorleren.Cartography.MapUpdate.Client.Core.Mvvm;
using Dorleren.Cartography.MapUpdate.Client.Core.Operation;
using Dorleren.Cartography.MapUpdate.Client.renu.Properties;
using Dorleren.Cartography.MapUpdate.CoreLibrary;

using Dorleren.Cartography.MapUpdate.Client.Core.Device;
using Dorleren.Cartography.MapUpdate.GLib.Logging;
using Dorleren.Cartography.MapUpdate.GLib.Testing;

namespace Dorleren.Cartography.MapUpdate.Client.renu.ViewModels
{
    public class AddDeviceListItemViewModel : NotifyOnUIThreadViewModelBase, IDeviceListItemViewModel
    {
        public string TitleText
        {
            get { return Resources.AddNewDevice; }
        }

        public string GraphicPath
        {
            get { return "pack://application:,,,/Resources/Graphics/Express_Device_List_Icon_Add.png"; }
        }

        public bool HasDevice
        {
            get { return false; }
        }

        public CoreMarketSegment MarketSegment
        {
            get { return CoreMarketSegment.Unknown; }
        }

        public IClientDevice Device
        {
            get { return null; }
        }

        public IOperationQueueProgress QueueProgress
        {
            get { return null; }
        }
    }
}
