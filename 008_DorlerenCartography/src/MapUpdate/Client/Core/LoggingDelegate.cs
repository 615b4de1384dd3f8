/*
 * Logging callback taking a format string plus its arguments.
 */
namespace Dorleren.Cartography.MapUpdate.Client.Core
{
    public delegate void LoggingDelegate(string log, params object[] args);
}
