namespace Dorleren.Cartography.MapUpdate.Client.renu.Classes
{
    using Dorleren.Cartography.MapUpdate.CoreLibrary.OAuth;

    /// <summary>
    /// Extension methods for the <see cref="CoreWifiOAuthConsumerDto"/> instances.
    /// </summary>
    public static class CoreWifiOAuthConsumerDtoExtensions
    {
        /// <summary>
        /// Checks if the given consumer data is valid.
        /// </summary>
        /// <param name="dto">The data transfer object instance.</param>
        /// <returns>true if the given instance contains valid data, false otherwise</returns>
        public static bool IsValid(this CoreWifiOAuthConsumerDto dto)
        {
            // All four values must be non-empty. A null dto is not treated as invalid: reading its
            // properties throws NullReferenceException.
            return !string.IsNullOrEmpty(dto.Consumer) &&
                   !string.IsNullOrEmpty(dto.Secret) &&
                   !string.IsNullOrEmpty(dto.OAuthToken) &&
                   !string.IsNullOrEmpty(dto.OAuthTokenSecret);
        }
    }
}
