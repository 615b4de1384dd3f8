/*
 * Handler signature that receives the CoreException for a failed authentication.
 */
namespace Dorleren.Cartography.MapUpdate.CoreLibrary
{
    public delegate void CoreAuthenticationFailEventHandler(CoreException error);
}
