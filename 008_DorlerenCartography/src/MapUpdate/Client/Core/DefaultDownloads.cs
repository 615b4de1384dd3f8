/*
 * Six default-download choices: all, none, no match, or an overnight, weekday or weekend schedule.
 */
namespace Dorleren.Cartography.MapUpdate.Client.Core
{
    public enum DefaultDownloads
    {
        All,
        NoMatch,
        None,
        Overnights,
        Weekdays,
        Weekends
    }
}
