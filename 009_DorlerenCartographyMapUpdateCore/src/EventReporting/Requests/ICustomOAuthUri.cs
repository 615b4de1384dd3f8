/*
 * Lets a request supply its own OAuth URI as a read-only string.
 */
namespace Dorleren.Cartography.MapUpdate.CoreLibrary.EventReporting.Requests
{
    public interface ICustomOAuthUri
    {
        string OAuthUri { get; }
    }
}
