/*
 * Event arguments that hand the progress object of a finished device operation to whoever handles
 * the completion event.
 */
using System;
using Dorleren.Cartography.MapUpdate.Client.Core.Device;

namespace Dorleren.Cartography.MapUpdate.Client.Core.Operation
{
    public class OperationCompleteArgs : EventArgs
    {
        public IDeviceOpProgress Progress { get; private set; }

        public OperationCompleteArgs(IDeviceOpProgress progress)
        {
            Progress = progress;
        }
    }
}
