/*
 * Three proxy modes: automatic, turned off, or set by hand.
 */
namespace Dorleren.Cartography.MapUpdate.Client.renu.ViewModels
{
    public enum ProxyOption
    {
        Auto, Off, Manual
    }
}
