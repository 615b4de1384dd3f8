using System;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

using Dorleren.Cartography.MapUpdate.Device.DataTypes;
using Dorleren.Cartography.MapUpdate.GLib.Logging;

namespace Dorleren.Cartography.MapUpdate.Device.Detection.DotNet
{
    internal static class DeviceDetectionUtilities
    {
        /// <summary>
        /// 310XT is a special case.
        /// On firmware before version 3.80 does not have a Device.xml file. The gdxml and all the other data is instead
        /// hardcoded in the firmware. A completely wrong gdxml is returned by the device driver then.
        /// Because of this we replace the gdxml with a hardcoded one that is correct.
        /// </summary>
        internal static DorlerenDevice CreateDefault310XTDevice(DorlerenDevice incompleteDevice)
        {
            using (new GLogScope())
            {
                // If loading or parsing fails, the device passed in is returned unchanged. Errors
                // are logged and never thrown.
                DorlerenDevice default310XTDevice = incompleteDevice;

                try
                {
                    XElement defaultXml;

                    // ReSharper disable InconsistentNaming
                    {
                        // ReSharper restore InconsistentNaming
                        XNamespace DefaultNS = "http://www.dorleren.com/xmlschemas/DorlerenDevice/v2";

                        // The embedded resource name must match the assembly's default namespace
                        // plus the file name. Otherwise the stream is null and the load fails into
                        // the catch below.
                        defaultXml       = XElement.Load(Assembly.GetExecutingAssembly().GetManifestResourceStream("Dorleren.Cartography.MapUpdate.Device.Detection.DotNet.310XTDefaultDorlerenDevice.xml"));

                        // The Id, PartNumber, SoftwareVersion and Description elements must exist
                        // in the template, otherwise a null reference is caught below. Id is
                        // formatted with the current culture.
                        defaultXml.Element(DefaultNS + "Id").Value                            = incompleteDevice.UnitID.ToString();

                        XElement model = defaultXml.Element(DefaultNS + "Model");
                        model.Element(DefaultNS + "PartNumber").Value                         = incompleteDevice.FirmwarePartNumber;
                        model.Element(DefaultNS + "SoftwareVersion").Value                    = incompleteDevice.FirmwareVersion;
                        model.Element(DefaultNS + "Description").Value                        = incompleteDevice.Model;

                        UInt16 firmwareVersion;
                        // The version is a plain integer holding major times 100 plus minor. If it
                        // does not parse, the update file keeps its template placeholder values.
                        if (UInt16.TryParse(incompleteDevice.FirmwareVersion, out firmwareVersion))
                        {
                            // The template's main update file is found by the "#PART_NUMBER#"
                            // placeholder. If no entry has it, mainUpdateFile is null and the next
                            // line throws into the catch.
                            var mainUpdateFile = defaultXml.Elements(DefaultNS + "MassStorageMode").Elements(DefaultNS + "UpdateFile").FirstOrDefault(x => x.Element(DefaultNS + "PartNumber").Value == "#PART_NUMBER#");

                            mainUpdateFile.Element(DefaultNS + "PartNumber").Value = incompleteDevice.FirmwarePartNumber;
                            // Integer division splits the version number, for example 380 gives
                            // major 3 and minor 80, and 90 gives major 0 and minor 90.
                            mainUpdateFile.Element(DefaultNS + "Version").Element(DefaultNS + "Major").Value = (firmwareVersion / 100).ToString();
                            mainUpdateFile.Element(DefaultNS + "Version").Element(DefaultNS + "Minor").Value = (firmwareVersion % 100).ToString();
                        }
                    }

                    // The fields are filled in before parsing, so the new device carries the real
                    // id and firmware details together with the template's file and data type
                    // lists.
                    var reader                                                                = new DeviceXmlParser(defaultXml);

                    // Replace the device returned by the driver with our default device
                    default310XTDevice = new DorlerenDevice(reader, incompleteDevice.MountPoint);
                }
                catch (Exception e)
                {
                    GLog.Error("Error parsing default 310XT XML.");
                    GLog.Error(e);
                }

                return default310XTDevice;
            }
        }
    }
}
