namespace Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.MapUpdate
{
    /// <summary>
    /// Java Enum containing the type of available map update.
    /// </summary>
    public enum MapUpdateType
    {
        /// <summary>
        /// Values are implicit ordinals; add new members at the end to keep numbers stable.
        /// </summary>
        MapUpdateTypeUnspecified,
        Lifetime,
        Onetime,
        NuMapsGuarantee,
        PurchaseNow
    }
}
