namespace Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.Common
{
    /// <summary>
    /// Enumeration to map the dependent Url for each type
    /// </summary>
    public enum UrlTypeEnum
    {
        /// <summary>
        /// As the first member it is zero, so an unset value reads as unspecified.
        /// </summary>
        UrlTypeUnspecified,
        Bundle,
        ManifestUrl,
        PreUnlock,
        ImagePreview,
        JsonPreview
    }
}
