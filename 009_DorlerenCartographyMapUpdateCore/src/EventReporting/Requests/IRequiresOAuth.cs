/*
 * Gives a request read-only access to its OAuth data and its long unit id.
 */
using Dorleren.Cartography.MapUpdate.CoreLibrary.OAuth;

namespace Dorleren.Cartography.MapUpdate.CoreLibrary.EventReporting.Requests
{
    public interface IRequiresOAuth
    {
        CoreOAuthDto OAuthInfo { get; }
        long UnitId { get; }
    }
}
