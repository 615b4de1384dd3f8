namespace Dorleren.Cartography.MapUpdate.Client.Core
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Provides access to native methods in client assemblies.
    /// </summary>
    public class ClientNativeMethods
    {
        /// <summary>
        /// Defines a constant that denotes the target hwnd parameter of 
        /// <see cref="ClientNativeMethods.PostMessage">PostMessage</see> 
        /// as broadcasting to all windows.
        /// </summary>
        public const int HWND_BROADCAST = 0xFFFF;

        /// <summary>
        /// Defines a windows message that directs the host application to show itself.
        /// </summary>
        public static readonly int WM_RENUSHOWME = RegisterWindowMessage("WM_RENUSHOWME");

        /// <summary>
        /// Defines a windows message that directs the map update application to show itself.
        /// </summary>
        public static readonly int WM_FMUSHOWME = RegisterWindowMessage("WM_FMUSHOWME");

        /// <summary>
        /// Posts a message to the message queue of a windows program.
        /// </summary>
        /// <param name="hwnd">Identifies the window whose message queue is to receive the message.</param>
        /// <param name="msg">Specifies the message to post.</param>
        /// <param name="wparam">Specifies additional message-specific information.</param>
        /// <param name="lparam">Specifies additional message-specific information.</param>
        /// <returns><b>true</b> if the method succeeds, <b>false</b> if the method fails.</returns>
        [DllImport("user32", EntryPoint = "PostMessage")]
        public static extern bool PostMessage(IntPtr hwnd, int msg, IntPtr wparam, IntPtr lparam);

        /// <summary>
        /// Defines a message that is guaranteed to be unique throughout the operating system.
        /// </summary>
        /// <param name="message">The text of the message to be registered.</param>
        /// <returns>The message identifier if the message is successfully registered; zero otherwise.</returns>
        /// <remarks>
        /// Registered window messages lie in the range 0xC000 through 0xFFFF.<br/>
        /// MSDN documentation:<br/>
        /// http://msdn.microsoft.com/en-us/library/ms644931(VS.85).aspx
        /// </remarks>
        [DllImport("user32", EntryPoint = "RegisterWindowMessage")]
        public static extern int RegisterWindowMessage(string message);
    }
}
