/*
 * Startup equals Unspecified (0) and StartupTray equals FromExecutable (1), so each alias cannot
 * be told apart from its target.
 */
namespace Dorleren.Cartography.MapUpdate.CoreLibrary.EventReporting
{
    public enum CoreLaunchMethod
    {
        Unspecified,
        FromExecutable,
        FromInstaller,
        FromDeviceDetect,
        FromTrayMenu,
        FromNotification,
        Startup = Unspecified,
        StartupTray = FromExecutable
    }
}
