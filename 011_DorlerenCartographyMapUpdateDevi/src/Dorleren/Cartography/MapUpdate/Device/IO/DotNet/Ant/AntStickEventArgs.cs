/*
 * Carries one AntStickStatus value in an EventArgs; it is set in the constructor and is read-only
 * to handlers afterwards.
 */
namespace Dorleren.Cartography.MapUpdate.Device.IO.DotNet.Ant
{
    using System;
    using Dorleren.Cartography.MapUpdate.Device;

    public class AntStickEventArgs : EventArgs
    {
        public AntStickStatus Status { get; private set; }

        public AntStickEventArgs(AntStickStatus status)
        {
            this.Status = status;
        }
    }
}
