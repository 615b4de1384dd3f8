using DorlerenMode;

namespace Dorleren.Cartography.MapUpdate.Device.IO.DotNet.Ant
{
    /// <summary>
    /// Carries the DorlerenMode ANT link's frames over the AntManager's manual transfers.
    /// </summary>
    internal class AntBridge : IAntBridge
    {
        private readonly AntManager m_antManager;

        public AntBridge(AntManager antManager)
        {
            m_antManager = antManager;
        }

        public byte[] ManualTransfer(uint deviceID, byte[] data, uint timeout)
        {
            return m_antManager.ManualTransfer(deviceID, data, timeout);
        }
    }
}
