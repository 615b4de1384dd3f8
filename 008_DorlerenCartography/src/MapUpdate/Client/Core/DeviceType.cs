namespace Dorleren.Cartography.MapUpdate.Client.Core
{
    /// <summary>
    /// Values follow declaration order from zero, so MassStorage is the default.
    /// </summary>
    public enum DeviceType
    {
        MassStorage,
        MTP,
        DorlerenMode,
        Unknown //this is only used internally if there's a miscommunication or error
    }
}
