/*
 * None is pinned to zero, so AddAsActive is 1 and AddAsInactive is 2.
 */
namespace Dorleren.Cartography.MapUpdate.CoreLibrary.Sync
{
    public enum RegistrationOverrideOptions
    {
        None = 0,
        AddAsActive,
        AddAsInactive
    }
}
