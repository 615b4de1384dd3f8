namespace Dorleren.Cartography.Services.Rce.Core.Dto.Application.Analytics
{
    /// <summary>
    /// Describes an interrogator option.
    /// </summary>
    public enum ExpressInterrogatorOption
    {
        /// <summary>
        /// Always use InterrogatorOptionUnspecified to catch upgrade issues, as an unspecified enum will throw an exception within the Analytics services.
        /// </summary>
        ExpressInterrogatorOptionUnspecified,
        
        /// <summary>
        /// Indicates the option to free up space.
        /// </summary>
        FreeUpSpace,

        /// <summary>
        /// Indicates the option to add an SD card.
        /// </summary>
        AddSdCard,
        
        /// <summary>
        /// Indicates the option to change the region.
        /// </summary>
        ChangeRegion,
    }
}
