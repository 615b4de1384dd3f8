namespace Dorleren.Cartography.MapUpdate.CoreLibrary
{
    /// <summary>
    /// Kinds of app the app store offers. The values follow the device's own app data types
    /// (widget 1, watch face 2, data field 3, application 4); the store names a watch app
    /// "application" and the others by their lower-case names (see AppItemResponse.ConvertAppType).
    /// </summary>
    public enum AppType : int
    {
        Unknown = 0,
        Widget = 1,
        WatchFace = 2,
        DataField = 3,
        WatchApp = 4
    }
}
