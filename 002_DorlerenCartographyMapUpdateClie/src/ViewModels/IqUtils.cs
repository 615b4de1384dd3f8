using Dorleren.Cartography.MapUpdate.CoreLibrary;
using Dorleren.Cartography.MapUpdate.CoreLibrary.Sync.ConnectIq;
using Dorleren.Cartography.MapUpdate.Device.DataTypes;

namespace Dorleren.Cartography.MapUpdate.Client.renu.ViewModels
{
    /// <summary>
    /// Maps a Connect IQ app type to the name of the device data type its apps are stored under,
    /// the key of the device's DataTypes (for example "IQWatchFaces" for a watch face).
    /// </summary>
    public static class IqUtils
    {
        /// <summary>
        /// Null for AppType.Unknown, which no data type holds.
        /// </summary>
        public static string GetDataTypeName(AppType appType)
        {
            switch (appType)
            {
                case AppType.WatchFace:
                    return DeviceDataType.IqWatchFace;
                case AppType.WatchApp:
                    return DeviceDataType.IqWatchApp;
                case AppType.Widget:
                    return DeviceDataType.IqWidget;
                case AppType.DataField:
                    return DeviceDataType.IqDataField;
                default:
                    return null;
            }
        }

        public static string GetDataTypeName(IqPreloadedApp app)
        {
            return GetDataTypeName(app.AppType);
        }

        public static string GetDataTypeName(IqStoreApp app)
        {
            return GetDataTypeName(app.AppType);
        }
    }
}
