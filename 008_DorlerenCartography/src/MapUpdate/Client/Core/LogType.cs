/*
 * Kinds of log entry: map install outcome or application error.
 */
namespace Dorleren.Cartography.MapUpdate.Client.Core
{
    public enum LogType
    {
        MapInstallSuccess,
        MapInstallError,
        ApplicationError
    }
}
