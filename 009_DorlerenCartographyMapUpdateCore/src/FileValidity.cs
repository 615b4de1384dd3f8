/*
 * Three-state validity; Unknown comes first, so it is the default value.
 */
namespace Dorleren.Cartography.MapUpdate.CoreLibrary
{
    public enum FileValidity
    {
        Unknown,
        Invalid,
        Valid
    }
}
