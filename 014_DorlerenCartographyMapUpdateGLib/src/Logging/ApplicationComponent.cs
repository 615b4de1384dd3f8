namespace Dorleren.Cartography.MapUpdate.GLib.Logging
{
    /// <summary>
    /// The program that writes a log. Its name is the log folder under ProgramData\Logs and the
    /// prefix of the log file names, e.g. Logs\CoreService\CoreServiceLog_[2020-03-01].txt.
    /// </summary>
    public enum ApplicationComponent
    {
        Unspecified,
        ExpressClient,
        CoreService,
        Tray,
        ElevatedInstaller,
    }
}
