namespace Dorleren.Cartography.MapUpdate.CoreLibrary
{
    /// <summary>
    /// Kinds of app the app store offers. The values follow the device's own app data types
    /// (widget 1, watch face 2, data field 3, application 4); the store names a watch app
    /// "application" and the others by their lower-case names (see AppItemResponse.ConvertAppType).
    /// The other names are aliases that callers use for the same values; Enum.ToString may give
    /// any alias of a value, whose lower-case name is the same.
    /// </summary>
    public enum AppType : int
    {
        Unknown = 0,
        Widget = 1,
        WatchFace = 2,
        DataField = 3,
        WatchApp = 4,

        WIDGET = Widget,
        WATCHFACE = WatchFace,
        Watchface = WatchFace,
        DATAFIELD = DataField,
        Datafield = DataField,
        Watchapp = WatchApp,
        App = WatchApp
    }
}
