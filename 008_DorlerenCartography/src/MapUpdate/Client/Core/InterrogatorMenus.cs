/*
 * Menu entries of the interrogator; unlike InterrogatorState, this list includes Exit.
 */
namespace Dorleren.Cartography.MapUpdate.Client.Core
{
    public enum InterrogatorMenus
    {
        Interrogator,
        FreeSpace,
        SD,
        Region,
        Exit
    }
}
