using System.Collections.Generic;
using System.Linq;

using Dorleren.Cartography.MapUpdate.CoreLibrary;

namespace Dorleren.Cartography.MapUpdate.TrayApplication
{
    /// <summary>
    /// Keeps the devices that core-service reports to the tray, one entry per unit id.
    /// </summary>
    public class TrayDeviceManager
    {
        /// <summary>
        /// Starts with the devices core-service knows about.
        /// </summary>
        /// <param name="devices">The devices known at startup.</param>
        public TrayDeviceManager(List<CoreDeviceDto> devices)
        {
            m_devices = new List<CoreDeviceDto>();
            AddOrUpdateDevices(devices);
        }

        /// <summary>
        /// A copy of the devices known so far, so callers on other threads can enumerate it while
        /// service events add to it.
        /// </summary>
        public List<CoreDeviceDto> Devices
        {
            get
            {
                lock (m_devices)
                {
                    return new List<CoreDeviceDto>(m_devices);
                }
            }
        }

        /// <summary>
        /// Adds the devices not known yet and replaces the known ones (same unit id) with the
        /// newer data.
        /// </summary>
        /// <param name="devices">The devices core-service just reported.</param>
        public void AddOrUpdateDevices(List<CoreDeviceDto> devices)
        {
            if (devices == null)
                return;

            lock (m_devices)
            {
                foreach (CoreDeviceDto device in devices.Where(x => x != null))
                {
                    int index = m_devices.FindIndex(x => x.UnitId == device.UnitId);

                    if (index < 0)
                        m_devices.Add(device);
                    else
                        m_devices[index] = device;
                }
            }
        }

        private readonly List<CoreDeviceDto> m_devices;
    }
}
