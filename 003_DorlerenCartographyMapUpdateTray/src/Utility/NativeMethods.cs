namespace Dorleren.Cartography.MapUpdate.TrayApplication.Utility
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Provides access to native methods in the tray application.
    /// </summary>
    public class NativeMethods
    {
        /// <summary>
        /// Defines a constant that denotes the target hwnd parameter of 
        /// <see cref="NativeMethods.PostMessage">PostMessage</see> 
        /// as broadcasting to all windows.
        /// </summary>
        public const int HWND_BROADCAST = 0xFFFF;

        /// <summary>
        /// Defines a windows message that directs the running tray application to show itself.
        /// </summary>
        public static readonly int WM_SHOWME = RegisterWindowMessage("WM_SHOWME");

        /// <summary>
        /// Posts a message to the message queue of a windows program.
        /// </summary>
        /// <param name="hwnd">Identifies the window whose message queue is to receive the message.</param>
        /// <param name="msg">Specifies the message to post.</param>
        /// <param name="wparam">Specifies additional message-specific information.</param>
        /// <param name="lparam">Specifies additional message-specific information.</param>
        /// <param name="handled">Additional by-reference argument passed to the native call.</param>
        /// <returns><b>true</b> if the method succeeds, <b>false</b> if the method fails.</returns>
        [DllImport("user32", EntryPoint = "PostMessage")]
        public static extern bool PostMessage(IntPtr hwnd, int msg, IntPtr wparam, IntPtr lparam, ref bool handled);

        /// <summary>
        /// Defines a message that is guaranteed to be unique throughout the operating system.
        /// </summary>
        /// <param name="message">The text of the message to be registered.</param>
        /// <returns>The message identifier if the message is successfully registered; zero otherwise.</returns>
        [DllImport("user32", EntryPoint = "RegisterWindowMessage")]
        public static extern int RegisterWindowMessage(string message);
    }
}
