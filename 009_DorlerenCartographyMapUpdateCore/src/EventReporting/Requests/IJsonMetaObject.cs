/*
 * Returns another object from ConvertToConcrete, typed only as object, so callers must cast it.
 */
namespace Dorleren.Cartography.MapUpdate.CoreLibrary.EventReporting.Requests
{
    public interface IJsonMetaObject
    {
        object ConvertToConcrete();
    }
}
