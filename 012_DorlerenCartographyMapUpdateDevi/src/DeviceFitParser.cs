/*
 * Reads a device's FIT description file and exposes what it reports: manufacturer and product IDs,
 * software versions, supported file types, course and workout limits, and a few capability flags.
 * The decoder events are routed through a broadcaster, and the stream is read twice. The first
 * pass handles only message-capability records, filling the course and workout limit dictionaries.
 * The second pass handles file ID, software, file capabilities, capabilities, HRM profile and file
 * creator records, then groups the collected data types by name. Every property is filled during
 * construction.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Dynastream.Fit;
using Dorleren.Cartography.MapUpdate.Device.DataTypes;
using Dorleren.Cartography.MapUpdate.GLib.Testing;

namespace Dorleren.Cartography.MapUpdate.Device.Detection.DotNet
{
    public class DeviceFitParser
    {
        #region Fields

        /// <summary>
        /// Filled by OnFileCapabilitiesMesg during the second pass, then exposed through DataTypes
        /// as a lookup by name.
        /// </summary>
        private List<DeviceDataType> m_dataTypes;

        private int m_softwareVersionMajor;
        private int m_softwareVersionMinor;

        /// <summary>
        /// Used by SoftwareVersion only while both parsed version parts are zero.
        /// </summary>
        private string m_fileCreatorSoftwareVersion = "0";

        /// <summary>
        /// Both limit objects are created fresh in ParseFitFile and filled by both passes, so the
        /// same instance can end up attached to several data types.
        /// </summary>
        public DeviceDataType.ExtensionDataType WorkoutLimits;
        public DeviceDataType.ExtensionDataType CourseLimits;

        #endregion

        #region Properties
        public ushort ManufacturerID { get; private set; }

        public ushort DeviceType { get; private set; }

        public string SoftwarePartNumber { get; private set; }

        /// <summary>
        /// Concatenates the major number with a two-digit minor number. For example, major 2 and
        /// minor 5 give "205", and major 3 and minor 46 give "346".
        /// </summary>
        public string SoftwareVersion
        {
            get
            {
                if (m_softwareVersionMajor > 0 || m_softwareVersionMinor > 0)
                {
                    return m_softwareVersionMajor + m_softwareVersionMinor.ToString("D2");
                }
                return m_fileCreatorSoftwareVersion;
            }
        }

        public bool RequiresExplicitFileDelete { get; private set; }

        public bool IsSetupIncomplete { get; private set; }

        public ILookup<string, DeviceDataType> DataTypes { get; private set; }

        public List<DeviceUpdateFile> UpdateFiles { get; private set; }

        public bool HasHeartRateMonitor { get; private set; }
        
        #endregion

        #region Constructors

        /// <summary>
        /// Opens an existing file and disposes the stream once parsing returns.
        /// </summary>
        public DeviceFitParser(string path)
        {
            GAssert.ArgumentIsNotNull(() => path, "path");
            using (var fitSource = new FileStream(path, FileMode.Open))
            {
                ParseFitFile(fitSource);
            }
        }

        /// <summary>
        /// The caller keeps ownership of the stream; it is not disposed here.
        /// </summary>
        public DeviceFitParser(Stream stream)
        {
            GAssert.ArgumentIsNotNull(() => stream, "stream");
            ParseFitFile(stream);
        }
        
        #endregion

        #region Methods

        /// <summary>
        /// Resets all collected state, so each parse starts from empty lists and empty limit
        /// dictionaries.
        /// </summary>
        private void ParseFitFile(Stream fitSource)
        {
            m_dataTypes = new List<DeviceDataType>();
            UpdateFiles = new List<DeviceUpdateFile>();
            WorkoutLimits = new DeviceDataType.ExtensionDataType("WorkoutLimits", new Dictionary<string, string>());
            CourseLimits = new DeviceDataType.ExtensionDataType("CourseLimits", new Dictionary<string, string>());

            var fitDecode = new Dynastream.Fit.Decode();

            var fitBroadcaster = new Dynastream.Fit.MesgBroadcaster();

            fitDecode.MesgEvent += fitBroadcaster.OnMesg;
            fitDecode.MesgDefinitionEvent += fitBroadcaster.OnMesgDefinition;

            try
            {
                bool isFit = fitDecode.IsFIT(fitSource);
                // A failed integrity check leaves DataTypes null, while UpdateFiles and both
                // limits stay empty.
                isFit &= fitDecode.CheckIntegrity(fitSource);

                if (isFit)
                {
                    // This handler is subscribed alone for the first read. Because it is
                    // unsubscribed before the second read, capability limits are added only once,
                    // and they are already present when file-capability records attach the limit
                    // objects.
                    fitBroadcaster.MesgCapabilitiesMesgEvent += OnMesgCapabilitiesMesg;
                    fitDecode.Read(fitSource);
                    fitBroadcaster.MesgCapabilitiesMesgEvent -= OnMesgCapabilitiesMesg;

                    fitBroadcaster.FileIdMesgEvent += OnFileIDMesg;
                    fitBroadcaster.SoftwareMesgEvent += OnSoftwareMesg;
                    fitBroadcaster.FileCapabilitiesMesgEvent += OnFileCapabilitiesMesg;
                    fitBroadcaster.CapabilitiesMesgEvent += OnCapabilitiesMesg;

                    fitBroadcaster.HrmProfileMesgEvent += OnHrmProfileMesg;
                    fitBroadcaster.FileCreatorMesgEvent += OnFileCreatorMesg;
                    // OnFileIDMesg and OnSoftwareMesg run in the same pass. The current version is
                    // recorded only when a software record's part number matches
                    // SoftwarePartNumber, and that property is set by the file ID record.
                    fitDecode.Read(fitSource);

                    // A name appearing under both transfer directions yields one key holding two
                    // entries.
                    DataTypes = m_dataTypes.ToLookup(x => x.Name);
                }
                else
                {
                    GLib.Logging.GLog.Warning("Device FIT File Integrity Check Failed");
                }
            }
            catch (FitException e)
            {
                GLib.Logging.GLog.Warning("ActivityFitParser failed to parse fit file.");
                GLib.Logging.GLog.Warning(e);
            }
        }

        private void OnFileIDMesg(object sender, MesgEventArgs e)
        {
            var fileIdMesg = (FileIdMesg) e.mesg;
            // A missing field becomes 0.
            ManufacturerID = fileIdMesg.GetManufacturer() ?? 0;
            DeviceType = fileIdMesg.GetProduct() ?? 0;
            if (DeviceType != 65535)
            {
                // Formats the product as four digits, so product 123 gives "006-B0123-00". For
                // product 65535, SoftwarePartNumber stays null.
                SoftwarePartNumber = String.Format("006-B{0}-00", DeviceType.ToString("D4"));
            }
        }

        private void OnCapabilitiesMesg(object sender, MesgEventArgs e)
        {
            var capabilities = (CapabilitiesMesg)e.mesg;
            var connectivity = capabilities.GetConnectivitySupported();
            if (!connectivity.HasValue)
            {
                return;
            }
            // Each bit only ever sets its flag to true; no record clears it.
            if ((connectivity.Value & 0x0400) != 0)
            {
                RequiresExplicitFileDelete = true;
            }
            if ((connectivity.Value & 0x0800) != 0)
            {
                IsSetupIncomplete = true;
            }
        }

        private void OnMesgCapabilitiesMesg(object sender, MesgEventArgs e)
        {
            var mesgCapabilities = (MesgCapabilitiesMesg)e.mesg;
            // Only records for the Course and Schedules file types are considered. A missing
            // message number becomes 0 and falls to the default case.
            if (mesgCapabilities.GetFile() == Dynastream.Fit.File.Course && mesgCapabilities.GetFile() != null)
            {
                switch (mesgCapabilities.GetMesgNum() ?? 0)
                {
                    case 19:
                        CourseLimits.Items.Add("MaxCourseLaps", mesgCapabilities.GetMaxPerFileType().ToString());
                        return;

                    case 20:
                        CourseLimits.Items.Add("MaxCourseTrackPoints", mesgCapabilities.GetMaxPerFileType().ToString());
                        return;

                    case 32:
                        CourseLimits.Items.Add("MaxCoursePoints", mesgCapabilities.GetMaxPerFileType().ToString());
                        return;
                    default:
                        return;
                }
            }
            if (mesgCapabilities.GetFile() == Dynastream.Fit.File.Schedules && mesgCapabilities.GetFile() != null)
            {
                switch (mesgCapabilities.GetMesgNum() ?? 0)
                {
                    case 28:
                        WorkoutLimits.Items.Add("MaxOccurrences", mesgCapabilities.GetCount().ToString());
                        return;
                    default:
                        return;
                }
            }
        }

        private void OnSoftwareMesg(object sender, MesgEventArgs e)
        {
            var softwareMesg = (SoftwareMesg)e.mesg;
            float? version = softwareMesg.GetVersion();
            byte[] partNumber = softwareMesg.GetPartNumber();
            if (partNumber != null && version.HasValue && version >= 0)
            {
                string swPartNumber = Encoding.Default.GetString(partNumber);
                // Scales to hundredths with rounding. For example, version 3.456 gives 346.1,
                // truncated to 346, which splits into major 3 and minor 46.
                var versionAsInt = (int) ((version * 100) + 0.5);
                var versionMajor = versionAsInt / 100;
                var versionMinor = versionAsInt - (100 * versionMajor);

                var updateFile = new DeviceUpdateFile(swPartNumber, null, null, versionMajor, versionMinor);

                // Keeps one entry per part number, the one with the highest CombinedVersion. A
                // record whose version is equal to or lower than a stored one is ignored, while a
                // higher one replaces it.
                if (!UpdateFiles.Any(x => x.PartNumber == updateFile.PartNumber && x.CombinedVersion >= updateFile.CombinedVersion))
                {
                    UpdateFiles.RemoveAll(x => x.PartNumber == updateFile.PartNumber);
                    UpdateFiles.Add(updateFile);
                    if (swPartNumber == SoftwarePartNumber)
                    {
                        m_softwareVersionMajor = versionMajor;
                        m_softwareVersionMinor = versionMinor;
                    }
                }
            }
        }

        private void OnFileCapabilitiesMesg(object sender, MesgEventArgs e)
        {
            var fileCapabilitiesMesg = (FileCapabilitiesMesg)e.mesg;
            // The name is built from the numeric file type, so records of the same type share a
            // name.
            var name = string.Format("FIT_TYPE_{0}", (int)fileCapabilitiesMesg.GetType());
            var directory = Encoding.Default.GetString(fileCapabilitiesMesg.GetDirectory() ?? new byte[0]);
            // A missing, empty or blank directory falls back to "./".
            if (string.IsNullOrWhiteSpace(directory))
            {
                directory = "./";
            }

            DeviceDataType.ExtensionDataType extensionData = null;

            if (fileCapabilitiesMesg.GetType() == Dynastream.Fit.File.Course && fileCapabilitiesMesg.GetType() != null)
            {
                // MaxCount is stringified as-is; a missing value gives an empty string.
                CourseLimits.Items.Add("MaxCourses", fileCapabilitiesMesg.GetMaxCount().ToString());
                extensionData = CourseLimits;
            }
            else if (fileCapabilitiesMesg.GetType() == Dynastream.Fit.File.Workout && fileCapabilitiesMesg.GetType() != null)
            {
                WorkoutLimits.Items.Add("MaxWorkouts", fileCapabilitiesMesg.GetMaxCount().ToString());
                // Both keys receive the same MaxCount value.
                WorkoutLimits.Items.Add("MaxUnscheduledWorkouts", fileCapabilitiesMesg.GetMaxCount().ToString());
                extensionData = WorkoutLimits;
            }

            var flags = fileCapabilitiesMesg.GetFlags();
            // Bit 2 adds a type read from the unit in the reported directory. Bit 4 adds a type
            // written to the unit under "NewFiles". A record with both bits set yields two
            // entries.
            if ((flags & 2) == 2)
            {
                var deviceDataType = new DeviceDataType(name, directory, null, "FIT", null, TransferDirectionType.OutputFromUnit, "FIT", null, extensionData);
                m_dataTypes.Add(deviceDataType);
            }

            if ((flags & 4) == 4)
            {
                var deviceDataType = new DeviceDataType(name, "NewFiles", null, "FIT", null, TransferDirectionType.InputToUnit, "FIT", null, extensionData);
                m_dataTypes.Add(deviceDataType);
            }
        }

        private void OnHrmProfileMesg(object sender, MesgEventArgs e)
        {
            var hrmProfileMesg = (HrmProfileMesg) e.mesg;
            Bool? isEnabled = hrmProfileMesg.GetEnabled();
            // The flag is set once any enabled HRM profile is seen and is never reset.
            if (isEnabled.HasValue && isEnabled.HasValue && isEnabled.Value == Bool.True)
            {
                HasHeartRateMonitor = true;
            }
        }

        private void OnFileCreatorMesg(object sender, MesgEventArgs e)
        {
            var fileCreatorMesg = (FileCreatorMesg)e.mesg;
            ushort? softwareVersion = fileCreatorMesg.GetSoftwareVersion();
            if ((softwareVersion.HasValue ? (int?) softwareVersion.GetValueOrDefault() : null).HasValue)
            {
                // A later file creator record overwrites an earlier value.
                m_fileCreatorSoftwareVersion = softwareVersion.ToString();
            }
        }

        #endregion
    }
}
