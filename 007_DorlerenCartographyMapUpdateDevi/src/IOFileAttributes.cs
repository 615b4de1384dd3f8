using System;

namespace Dorleren.Cartography.MapUpdate.Device.IO
{
    /// <summary>
    /// Per-file metadata from the device; every field except the creation date defaults to zero or
    /// false.
    /// </summary>
    public class IOFileAttributes
    {
        /// <summary>
        /// Creation data and time
        /// </summary>
        public DateTime CreationDate { get; private set; }

        public ushort FileNumber { get; private set; }

        /// <summary>
        /// True if the file is new device is not yet notified (e.g. creation event is not yet fired)
        /// </summary>
        public bool IsNew { get; private set; }

        public byte DataType { get; private set; }
        public byte SubType { get; private set; }

        public IOFileAttributes(DateTime creation, bool isNew = false, ushort fileNumber = 0, byte dataType = 0, byte subType = 0)
        {
            CreationDate = creation;
            FileNumber = fileNumber;
            IsNew = isNew;
            DataType = dataType;
            SubType = subType;
        }
    }
}
