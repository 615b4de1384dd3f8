namespace Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.Application.Analytics
{
    /// <summary>
    /// If UE launched, describes how.
    /// </summary>
    public enum ExpressLaunchMethod
    {
        /// <summary>
        /// Always use LaunchMethodUnspecified to catch upgrade issues, as an unspecified enum will throw an exception within the Analytics services.
        /// </summary>
        ExpressLaunchMethodUnspecified,
        
        /// <summary>
        /// UE was started via internal commands.  
        /// </summary>
        FromExecutable,

        /// <summary>
        /// UE was started via the install executable.  
        /// </summary>
        FromInstaller,
        
        /// <summary>
        /// UE was started via the unit detect.  
        /// </summary>
        FromUnitDetect,
        
        /// <summary>
        /// UE was started via the tray menu.  
        /// </summary>
        FromTrayMenu,
        
        /// <summary>
        /// UE was started via notifications.  
        /// </summary>
        FromNotification
    }
}
