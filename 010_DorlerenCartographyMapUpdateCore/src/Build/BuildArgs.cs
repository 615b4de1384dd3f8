using System;

namespace Dorleren.Cartography.MapUpdate.CoreService.Build
{
    /// <summary>
    ///  The event argument used for the build completed event.
    /// </summary>
    internal class BuildCompletedEventArgs: EventArgs
    {
        /// <summary>
        ///  Full file path of the build output folder
        /// </summary>
        public string OutputPath { get; set; }

        /// <summary>
        /// Description of the build
        /// </summary>
        public string Description { get; set; }
    }

    /// <summary>
    /// The event argument used for the build starting event.
    /// </summary>
    internal class BuildStartingEventArgs : EventArgs
    {
        /// <summary>
        ///  Description of the build
        /// </summary>
        public string Description { get; set; }
    }
}
