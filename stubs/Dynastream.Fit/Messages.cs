// Stand-in for the profile message classes of the Dynastream FIT SDK (not served by any
// registry): the fields the callers read, by FIT profile field number.
namespace Dynastream.Fit
{
    /// <summary>
    /// file_id (message 0).
    /// </summary>
    public class FileIdMesg : Mesg
    {
        internal FileIdMesg(Mesg mesg) : base(mesg)
        {
        }

        /// <summary>
        /// Field 0, type (the FIT file type).
        /// </summary>
        public new File? GetType()
        {
            return (File?)GetByteValue(0);
        }

        /// <summary>
        /// Field 1, manufacturer.
        /// </summary>
        public ushort? GetManufacturer()
        {
            return GetUShortValue(1);
        }

        /// <summary>
        /// Field 2, product.
        /// </summary>
        public ushort? GetProduct()
        {
            return GetUShortValue(2);
        }

        /// <summary>
        /// Field 4, time_created; null when absent or invalid.
        /// </summary>
        public DateTime GetTimeCreated()
        {
            uint? timeStamp = GetUIntValue(4);
            return timeStamp.HasValue ? new DateTime(timeStamp.Value) : null;
        }
    }

    /// <summary>
    /// capabilities (message 1).
    /// </summary>
    public class CapabilitiesMesg : Mesg
    {
        internal CapabilitiesMesg(Mesg mesg) : base(mesg)
        {
        }

        /// <summary>
        /// Field 23, connectivity_supported (bit field).
        /// </summary>
        public uint? GetConnectivitySupported()
        {
            return GetUIntValue(23);
        }
    }

    /// <summary>
    /// hrm_profile (message 4).
    /// </summary>
    public class HrmProfileMesg : Mesg
    {
        internal HrmProfileMesg(Mesg mesg) : base(mesg)
        {
        }

        /// <summary>
        /// Field 0, enabled.
        /// </summary>
        public Bool? GetEnabled()
        {
            return (Bool?)GetByteValue(0);
        }
    }

    /// <summary>
    /// software (message 35).
    /// </summary>
    public class SoftwareMesg : Mesg
    {
        private const float VersionScale = 100;

        internal SoftwareMesg(Mesg mesg) : base(mesg)
        {
        }

        /// <summary>
        /// Field 3, version, stored times 100.
        /// </summary>
        public float? GetVersion()
        {
            ushort? version = GetUShortValue(3);
            return version.HasValue ? version.Value / VersionScale : (float?)null;
        }

        /// <summary>
        /// Field 5, part_number (string bytes).
        /// </summary>
        public byte[] GetPartNumber()
        {
            return GetStringBytes(5);
        }
    }

    /// <summary>
    /// file_capabilities (message 37).
    /// </summary>
    public class FileCapabilitiesMesg : Mesg
    {
        internal FileCapabilitiesMesg(Mesg mesg) : base(mesg)
        {
        }

        /// <summary>
        /// Field 0, type (the FIT file type).
        /// </summary>
        public new File? GetType()
        {
            return (File?)GetByteValue(0);
        }

        /// <summary>
        /// Field 1, flags (0x02 read, 0x04 write, 0x08 erase).
        /// </summary>
        public byte? GetFlags()
        {
            return GetByteValue(1);
        }

        /// <summary>
        /// Field 2, directory (string bytes).
        /// </summary>
        public byte[] GetDirectory()
        {
            return GetStringBytes(2);
        }

        /// <summary>
        /// Field 3, max_count.
        /// </summary>
        public ushort? GetMaxCount()
        {
            return GetUShortValue(3);
        }
    }

    /// <summary>
    /// mesg_capabilities (message 38).
    /// </summary>
    public class MesgCapabilitiesMesg : Mesg
    {
        // Field 2, count_type: what field 3 counts (0 num_per_file, 1 max_per_file,
        // 2 max_per_file_type).
        private const byte CountTypeMaxPerFileType = 2;

        internal MesgCapabilitiesMesg(Mesg mesg) : base(mesg)
        {
        }

        /// <summary>
        /// Field 0, file (the FIT file type).
        /// </summary>
        public File? GetFile()
        {
            return (File?)GetByteValue(0);
        }

        /// <summary>
        /// Field 1, mesg_num.
        /// </summary>
        public ushort? GetMesgNum()
        {
            return GetUShortValue(1);
        }

        /// <summary>
        /// Field 3, count.
        /// </summary>
        public ushort? GetCount()
        {
            return GetUShortValue(3);
        }

        /// <summary>
        /// Field 3 read as its max_per_file_type subfield: the count when count_type says so,
        /// otherwise null.
        /// </summary>
        public ushort? GetMaxPerFileType()
        {
            return GetByteValue(2) == CountTypeMaxPerFileType ? GetCount() : null;
        }
    }

    /// <summary>
    /// file_creator (message 49).
    /// </summary>
    public class FileCreatorMesg : Mesg
    {
        internal FileCreatorMesg(Mesg mesg) : base(mesg)
        {
        }

        /// <summary>
        /// Field 0, software_version.
        /// </summary>
        public ushort? GetSoftwareVersion()
        {
            return GetUShortValue(0);
        }
    }
}
