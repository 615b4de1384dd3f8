namespace Dorleren.Cartography.MapUpdate.CoreService.RemoteService
{
    /// <summary>
    /// Defines required functionality to translate json parsed objects into our DTOs
    /// </summary>
    public interface IJsonMetaObject
    {
        /// <summary>
        /// Returns the concrete translation of a json-deserialized
        /// object
        /// </summary>
        /// <returns></returns>
        object ConvertToConcrete();
    }
}
