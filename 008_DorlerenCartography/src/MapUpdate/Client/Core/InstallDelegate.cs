/*
 * Callback reporting install progress as a number, with an optional message.
 */
namespace Dorleren.Cartography.MapUpdate.Client.Core
{
    public delegate void InstallDelegate(int progress, string message = null);
}
