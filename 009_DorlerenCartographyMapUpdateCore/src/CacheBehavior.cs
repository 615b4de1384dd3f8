/*
 * Lists three data-source choices that combine a cache and a server.
 */
namespace Dorleren.Cartography.MapUpdate.CoreLibrary
{
    public enum CacheBehavior
    {
        CacheOrServer,
        CacheOnly,
        ServerOnly
    }
}
