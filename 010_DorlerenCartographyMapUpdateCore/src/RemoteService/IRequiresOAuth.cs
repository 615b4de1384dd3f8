using Dorleren.Cartography.MapUpdate.CoreLibrary.OAuth;

namespace Dorleren.Cartography.MapUpdate.CoreService.RemoteService
{
    /// <summary>
    /// Defines the basic requirements for using Core's OAuth provider
    /// </summary>
    public interface IRequiresOAuth
    {
        /// <summary>
        /// Must provide the OAuth token collection necessary to perform the operation
        /// </summary>
        CoreOAuthDto OAuthInfo { get; }

        /// <summary>
        /// Must provide the UnitID for the operation
        /// </summary>
        long UnitId { get; }

    }
}
