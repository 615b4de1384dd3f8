namespace Dorleren.Cartography.Services.Rce.Core.Dto.Dlc
{
    /// <summary>
    /// Enumeration of the kinds of part numbers
    /// </summary>
    public enum PartNumberType
    {
        /// <summary>
        /// There is no unspecified member, so an unset value reads as Subscription.
        /// </summary>
        Subscription,
        Download,
        Software,
        Region,
        Image
    }
}
