/*
 * Three-level warning scale, numbered 0 for Green to 2 for Red.
 */
namespace Dorleren.Cartography.MapUpdate.Client.renu.ViewModels
{
    public enum SDWarnings
    {
        Green, Yellow, Red
    }
}
