/*
 * Handler signature that receives a single CoreMessage from the Messages namespace.
 */
namespace Dorleren.Cartography.MapUpdate.CoreLibrary
{
    public delegate void CoreMessageReceivedEventHandler(Messages.CoreMessage message);
}
