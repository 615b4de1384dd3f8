/*
 * States of the interrogator flow; Update takes the place of the menu list's Exit entry.
 */
namespace Dorleren.Cartography.MapUpdate.Client.Core
{
    public enum InterrogatorState
    {
        Update,
        Interrogator,
        FreeSpace,
        SD,
        Region
    }
}
