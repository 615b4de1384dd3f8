// Stand-in for the managed link types of the C++/CLI DorlerenMode module (its native half, 017,
// cannot be built): DorlerenModeIOLink, UsbDorlerenModeIOLink, AntDorlerenModeIOLink and
// ProgressDelegate. No device link is rebuilt: every operation reports that no Dorleren-mode
// device is attached.
using System;
using System.IO;

namespace DorlerenMode
{
    public delegate void ProgressDelegate(long sent, long total);

    /// <summary>
    /// A link to one Dorleren-mode unit: fitness history, firmware and fitness files.
    /// </summary>
    public abstract class DorlerenModeIOLink
    {
        private readonly long m_unitId;

        protected DorlerenModeIOLink(long unitId)
        {
            m_unitId = unitId;
        }

        public long UnitId { get { return m_unitId; } }

        public void TransferFitnessHistory(string directory, ProgressDelegate progress) { throw NoDevice(); }

        public void DeleteFitnessHistory() { throw NoDevice(); }

        public void InstallFirmware(string path, int imageType, ProgressDelegate progress) { throw NoDevice(); }

        public void TransferWorkout(string path, ProgressDelegate progress) { throw NoDevice(); }

        public void TransferGoals(string path, ProgressDelegate progress) { throw NoDevice(); }

        public void TransferCourse(string path, ProgressDelegate progress) { throw NoDevice(); }

        public void TransferUserProfile(string path, ProgressDelegate progress) { throw NoDevice(); }

        private IOException NoDevice()
        {
            return new IOException(string.Format("No Dorleren-mode device {0} is attached.", m_unitId));
        }
    }

    /// <summary>
    /// Link over USB. The unit id is read from the device when the link opens, so with no device
    /// attached the constructor throws IOException.
    /// </summary>
    public class UsbDorlerenModeIOLink : DorlerenModeIOLink
    {
        public UsbDorlerenModeIOLink(string devicePath) : base(OpenUnitId(devicePath))
        {
        }

        private static long OpenUnitId(string devicePath)
        {
            throw new IOException(string.Format("No Dorleren-mode USB device is attached at {0}.", devicePath));
        }
    }

    /// <summary>
    /// Link over ANT, carried by the bridge's manual transfers to the unit.
    /// </summary>
    public class AntDorlerenModeIOLink : DorlerenModeIOLink
    {
        private readonly IAntBridge m_bridge;

        public AntDorlerenModeIOLink(IAntBridge bridge, long unitId) : base(unitId)
        {
            if (bridge == null)
            {
                throw new ArgumentNullException("bridge");
            }

            m_bridge = bridge;
        }
    }
}
