// Stands in for IWshRuntimeLibrary.IWshShell_Class, the WScript.Shell COM class of the Windows Script
// Host interop. Only CreateShortcut is kept.
namespace IWshRuntimeLibrary
{
    public class IWshShell_Class
    {
        /// <summary>
        /// As in WSH, this only makes the shortcut object for the given .lnk path; nothing is
        /// written until its Save is called.
        /// </summary>
        public object CreateShortcut(string PathLink)
        {
            return new WshShortcutClass(PathLink);
        }
    }
}
