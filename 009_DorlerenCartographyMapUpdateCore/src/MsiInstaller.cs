using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Dorleren.Cartography.MapUpdate.GLib.Logging;

namespace Dorleren.Cartography.MapUpdate.CoreLibrary
{
    /// <summary>
    /// Runs an MSI package through Windows Installer (msi.dll) with no installer UI, into
    /// TargetDirectory and with the LANG property set to Language. Progress is reported in percent
    /// through InstallProgress, every other installer message through InstallMessage. Install
    /// blocks until the package is done and throws when it fails; where msi.dll does not exist
    /// (not Windows) it throws DllNotFoundException.
    /// </summary>
    public class MsiInstaller
    {
        private const uint InstallUILevelNone = 2;
        private const uint InstallUILevelSourceResOnly = 0x100;
        private const uint InstallLogModeProgress = 0x400;
        private const uint InstallLogModeInfo = 0x10;
        private const uint InstallLogModeWarning = 0x20;
        private const uint InstallLogModeError = 0x02;
        private const uint InstallLogModeFatalExit = 0x01;
        private const uint InstallMessageTypeMask = 0xFF000000;
        private const uint InstallMessageProgress = 0x0A000000;
        private const uint ErrorSuccess = 0;
        private const uint ErrorSuccessRebootRequired = 3010;

        private delegate int InstallUIHandler(IntPtr context, uint messageType, [MarshalAs(UnmanagedType.LPWStr)] string message);

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        private static extern uint MsiSetInternalUI(uint uiLevel, ref IntPtr window);

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        private static extern InstallUIHandler MsiSetExternalUIW(InstallUIHandler handler, uint messageFilter, IntPtr context);

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        private static extern uint MsiInstallProductW(string packagePath, string commandLine);

        private double m_totalTicks;
        private double m_tickCount;
        private bool m_isProgressReset;

        /// <summary>
        /// Path of the .msi package to run.
        /// </summary>
        public string MsiPath { get; set; }

        /// <summary>
        /// Folder to install into (the TARGETDIR property).
        /// </summary>
        public string TargetDirectory { get; set; }

        /// <summary>
        /// Language of the installed content (the LANG property).
        /// </summary>
        public string Language { get; set; }

        public event MsiInstallProgressEventHandler InstallProgress;

        public event MsiInstallMessageEventHandler InstallMessage;

        public void Install()
        {
            using (var scope = new GLogScope(GLogLevel.Info))
            {
                scope.Log(MsiPath, "MsiPath");
                scope.Log(TargetDirectory, "TargetDirectory");
                scope.Log(Language, "Language");

                if (string.IsNullOrEmpty(MsiPath))
                {
                    throw new InvalidOperationException("MsiPath is not set.");
                }

                m_totalTicks = 0;
                m_tickCount = 0;
                m_isProgressReset = false;

                var window = IntPtr.Zero;
                MsiSetInternalUI(InstallUILevelNone | InstallUILevelSourceResOnly, ref window);

                // The handler must stay alive while Windows Installer calls back into it.
                InstallUIHandler handler = OnInstallerMessage;
                var handle = GCHandle.Alloc(handler);
                var previousHandler = MsiSetExternalUIW(handler,
                    InstallLogModeProgress | InstallLogModeInfo | InstallLogModeWarning | InstallLogModeError | InstallLogModeFatalExit,
                    IntPtr.Zero);
                uint result;
                try
                {
                    var properties = string.Format("TARGETDIR=\"{0}\" LANG={1}", EscapePropertyValue(TargetDirectory), EscapePropertyValue(Language));
                    result = MsiInstallProductW(MsiPath, properties);
                }
                finally
                {
                    MsiSetExternalUIW(previousHandler, 0, IntPtr.Zero);
                    handle.Free();
                }

                scope.Log(result, "result");
                if (result != ErrorSuccess && result != ErrorSuccessRebootRequired)
                {
                    throw new InvalidOperationException(string.Format("{0} exited with return code {1}.", MsiPath, result));
                }
            }
        }

        /// <summary>
        /// Quotes inside a property value are doubled, as Windows Installer expects.
        /// </summary>
        private static string EscapePropertyValue(string value)
        {
            return (value ?? string.Empty).Replace("\"", "\"\"");
        }

        /// <summary>
        /// Progress messages read "1: 0 2: 1000 3: 0 ...": field 1 is the kind (0 resets the bar
        /// to field 2 ticks, 2 adds field 2 ticks). Returning 0 lets the installer go on.
        /// </summary>
        private int OnInstallerMessage(IntPtr context, uint messageType, string message)
        {
            if (string.IsNullOrEmpty(message))
            {
                return 0;
            }

            if ((messageType & InstallMessageTypeMask) != InstallMessageProgress)
            {
                var messageHandler = InstallMessage;
                if (messageHandler != null)
                {
                    messageHandler(message);
                }
                return 0;
            }

            var fields = new Dictionary<int, int>();
            var tokens = message.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            for (var i = 0; i + 1 < tokens.Length; i += 2)
            {
                int field;
                int value;
                if (int.TryParse(tokens[i].TrimEnd(':'), out field) && int.TryParse(tokens[i + 1], out value))
                {
                    fields[field] = value;
                }
            }

            int kind;
            int ticks;
            if (!fields.TryGetValue(1, out kind) || !fields.TryGetValue(2, out ticks))
            {
                return 0;
            }

            switch (kind)
            {
                case 0:
                    // Installers may send the reset more than once; each one starts the bar over.
                    m_totalTicks = ticks;
                    m_tickCount = 0;
                    m_isProgressReset = true;
                    break;
                case 2:
                    m_tickCount += ticks;
                    break;
            }

            if (m_isProgressReset && m_totalTicks > 0)
            {
                var progressHandler = InstallProgress;
                if (progressHandler != null)
                {
                    progressHandler((int)Math.Min(100, m_tickCount * 100 / m_totalTicks));
                }
            }

            return 0;
        }
    }
}
