namespace Dorleren.Cartography.MapUpdate.CoreService.RemoteService
{
    /// <summary>
    /// Defines a mechanism to rewrite the default OAuth URI for operations
    /// that operate against other web servers than the default one.
    /// </summary>
    public interface ICustomOAuthUri
    {
        /// <summary>
        /// Fully-qualified OAuth URI
        /// </summary>
        string OAuthUri { get; }
    }
}
