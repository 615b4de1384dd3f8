// Stands in for IWshRuntimeLibrary.WshShortcut (and its class WshShortcutClass) of the Windows Script
// Host interop. Windows Script Host is not present here, so Save fails as COM does when the class
// is not registered.
using System.Runtime.InteropServices;

namespace IWshRuntimeLibrary
{
    public interface WshShortcut
    {
        string TargetPath { get; set; }

        string Description { get; set; }

        void Save();
    }

    public class WshShortcutClass : WshShortcut
    {
        /// <summary>
        /// REGDB_E_CLASSNOTREG.
        /// </summary>
        private const int E_CLASSNOTREG = unchecked((int)0x80040154);

        private readonly string m_fullName;

        public WshShortcutClass(string fullName)
        {
            m_fullName = fullName;
        }

        public string TargetPath { get; set; }

        public string Description { get; set; }

        public void Save()
        {
            throw new COMException(string.Format("Windows Script Host is not available here: the shortcut {0} to {1} is not written.", m_fullName, TargetPath), E_CLASSNOTREG);
        }
    }
}
