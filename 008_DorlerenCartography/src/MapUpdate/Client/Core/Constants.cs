/*
 * Gathers the client's fixed names, limits and locations in one static class: mutex and log names,
 * URL format strings, file paths under the user's roaming application data folder, WPF pack URIs
 * for default images, model and data-type patterns, manifest element names and map header values.
 * Path properties such as AppDataPath call Environment.GetFolderPath on every read, while static
 * readonly fields like BackupPath and TempFilepath are fixed once when the type initializes. The
 * seven-by-24 hour schedule grids are built on first read, cached in private fields and then
 * shared by every caller. Several strings hold {0}-style placeholders and must go through
 * string.Format before use.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Dorleren.Cartography.MapUpdate.CoreLibrary;
using Dorleren.Cartography.MapUpdate.GLib.Testing;
using Dorleren.Cartography.MapUpdate.GLib.IO;
using System.IO;

namespace Dorleren.Cartography.MapUpdate.Client.Core
{
    /// <summary>
    /// Every member is const or static, so the class is used only by its name and never needs an
    /// instance.
    /// </summary>
    public class Constants
    {
        public const string ClientLogInstance = "ClientLogInstance";

        public const string ExpressMutex = "ExpressDorlerenSetup";

        public const string FleetMutex = "DorlerenFmu";

        public const string LoginWidgetUrl = "https://sso.mapvendor.example/sso/renu";

        public const int MinimumBackupTime = 10;

        /// <summary>
        /// WPF pack URI format: {0} takes the assembly's short name, and the result points into
        /// that assembly's Resources/Graphics folder, so a file name can be appended to it.
        /// </summary>
        public const string RelativeGraphicPath = "pack://application:,,,/{0};component/Resources/Graphics/";

        /// <summary>
        /// A percentage on a 0 to 100 scale, not a fraction, so 5 means five percent.
        /// </summary>
        public const double RemainingSpacePercentageThreshhold = 5;

        /// <summary>
        /// 5 * 1024 * 1024 = 5,242,880 bytes, which stays well within int range.
        /// </summary>
        public const int TempFileSize = 5 * 1024 * 1024;

        /// <summary>
        /// 100 * 1024 = 102,400 bytes.
        /// </summary>
        public const int MinSpeedTestFileSize = 100 * 1024;

        /// <summary>
        /// Format string whose {0} takes the unit id.
        /// </summary>
        public const string MapPurchaseUrl = "http://my.mapvendor.example/maps/updates.htm?unitId={0}";

        public const string SdCardPurchaseUrl = "https://buy.mapvendor.example/shop/shop.do?pID=69976";

        public const string MapUpdaterUrl = "http://download.mapvendor.example/lmu/MapUpdater.exe";

        public const string BaseCampUrl = "http://www.mapvendor.example/en-US/shop/downloads/basecamp";

        /// <summary>
        /// Needs one argument for the {0} path segment before it can be used.
        /// </summary>
        public const string PrivacyStatementUrl = "http://www.mapvendor.example/{0}/legal/privacy-statement";

        public const string DorlerenExpressFaqUrl = "http://www.mapvendor.example/us/support/";

        public const string ContactSupportUrl = "http://www.mapvendor.example/contactsupport";

        public const string AviationUpdateUrl = "http://fly.mapvendor.example/";

        public const string ManualSearchUrl = "http://support.mapvendor.example/support/manuals/searchManuals.faces";

        public const string PairingHelpUrl = "https://support.mapvendor.example/support/searchSupport/case.faces?caseId=%7B600f3dd0-3e6a-11dd-d7af-000000000000%7D";

        public const string ZalnodorUrl = "https://partner.mapvendor.example/partner/";

        /// <summary>
        /// A relative path with an escaped backslash, so it has to be combined with a root folder
        /// before use.
        /// </summary>
        public const string DorlerenBackupFolders = "Dorleren\\Backups";

        /// <summary>
        /// Rebuilt on each read from the user's roaming application data folder. The login,
        /// auto-launch, config and lifetime paths below are all built on top of it.
        /// </summary>
        public static string AppDataPath
        {
            get
            {
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Dorleren\\Express");
            }
        }

        public static string AutoLauchConfig
        {
            get
            {
                return Path.Combine(AppDataPath, "autolaunch.config");
            }
        }

        public static string LoginConfig
        {
            get
            {
                return Path.Combine(AppDataPath, "login.config");
            }
        }

        public static string AutoInstallConfig
        {
            get
            {
                // Unlike the per-user files beside it, this one lives in the shared program data
                // folder that GPath.MakeProgramDataPath returns.
                return Path.Combine(GPath.MakeProgramDataPath(), "autoinstall.config");
            }
        }

        public static string ComputerMapsDirectory
        {
            get
            {
                return Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                    "Dorleren\\Maps");
            }
        }

        public static string ComputerUnlockCodesFilePath
        {
            get { return Path.Combine(ComputerMapsDirectory, "UnlockCodes.ucx"); }
        }

        public static string ConfigFilePath
        {
            get { return Path.Combine(AppDataPath, "expressconfig.xml"); }
        }

        public static string LifetimeConfigPath
        {
            get { return Path.Combine(AppDataPath, "Lifetime Conversion"); }
        }

        public static string LifetimeFriendlyNameFile
        {
            get { return Path.Combine(LifetimeConfigPath, "LifetimeNames.txt"); }
        }

        /// <summary>
        /// The Maps, Devices and Devices-Usb folders sit next to the folder AppDataPath names,
        /// under the same roaming root, rather than inside it.
        /// </summary>
        public static string AntAgentDeviceDirectory
        {
            get
            {
                return Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                    "Dorleren\\Devices");
            }
        }

        public static string ExpressFitDeviceDirectory
        {
            get
            {
                return Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                    "Dorleren\\Devices-Usb");
            }
        }

        public static readonly bool BooleanTrue = true;

        public static readonly bool BooleanFalse = false;

        // Read-only properties rather than fields, so that loading Constants does not need WPF's
        // Visibility type, which Mono lacks.
        public static Visibility VisibilityVisible { get { return Visibility.Visible; } }

        public static Visibility VisibilityCollapsed { get { return Visibility.Collapsed; } }

        public static Visibility VisibilityHidden { get { return Visibility.Hidden; } }

        public static readonly CoreInstallLocations CoreInstallLocationsComputer = CoreInstallLocations.Computer;

        public static readonly CoreInstallLocations CoreInstallLocationsUnit = CoreInstallLocations.Unit;

        public static readonly CoreInstallLocations CoreInstallLocationsUnitAndComputer = CoreInstallLocations.Unit | CoreInstallLocations.Computer;

        /// <summary>
        /// Read once when Constants initializes. {0}, {1} and {2} fill the sku, unitId and appType
        /// query values.
        /// </summary>
        public static readonly string ConnectIqStoreForDeviceUrl = CoreOverride.ConnectIqStoreUrl + "express?sku={0}&unitId={1}&appType={2}";

        /// <summary>
        /// Fixed when the type initializes, so later changes to the Personal (Documents) folder
        /// location are not picked up. ManualsPath below is a plain static field, so other code can
        /// reassign it.
        /// </summary>
        public static readonly string BackupPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

        public static string ManualsPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Dorleren", "Manuals");

        /// <summary>
        /// Both temp files have fixed names in the temp folder, so every run reuses the same two
        /// paths.
        /// </summary>
        public static readonly string TempFilepath = Path.Combine(Path.GetTempPath(), "ratetest.tmp");

        public static readonly string TempUnitIdPath = Path.Combine(Path.GetTempPath(), "unitid.txt");

        /// <summary>
        /// These image paths keep RelativeGraphicPath's {0} placeholder, so each one still needs an
        /// assembly name formatted in before it names a real resource.
        /// </summary>
        public static readonly string DefaultAutoImage = RelativeGraphicPath + "nuvi_default.png";

        public static readonly string DefaultGolfImage = RelativeGraphicPath + "golf_default.png";

        public static readonly string DefaultFitnessImage = RelativeGraphicPath + "fitness_default.png";

        public static readonly string DefaultWellnessImage = RelativeGraphicPath + "wellness_default.png";

        public static readonly string DefaultExtrasImage = RelativeGraphicPath + "renu_image_not_found.png";

        public static readonly string DefaultAppsImage = RelativeGraphicPath + "Express_App_App_Icon.png";

        public static readonly string DefaultDataFieldsImage = RelativeGraphicPath + "Express_App_Data_Icon.png";

        public static readonly string DefaultWatchFacesImage = RelativeGraphicPath + "Express_App_Clock_Icon.png";

        public static readonly string DefaultWidgetsImage = RelativeGraphicPath + "Express_App_Gear_Icon.png";

        public static readonly string DefaultPreloadedAppImage = RelativeGraphicPath + "Express_Icon_Dorleren_Triangle.png";

        public static readonly string DefaultZalnodorImage = RelativeGraphicPath + "zalnodor_default.png";

        public static readonly string DefaultDeviceImage = RelativeGraphicPath + "unknown_default.png";

        public static readonly string DefaultRecreationImage = RelativeGraphicPath + "recreation_default.png";

        public static readonly string DefaultSmartbandImage = RelativeGraphicPath + "smartband_default.png";

        /// <summary>
        /// Points at the same place as AppDataPath plus Firmware, but it is computed only once, at
        /// type initialization.
        /// </summary>
        public static readonly string FirmwareBackupFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"Dorleren\Express\Firmware");

        /// <summary>
        /// A mutable list that is shared by all callers.
        /// </summary>
        public static List<string> AsrDataTypes = new List<String>() { "ASR", "ASR2", "OSAE_ASR", "OSPOI_ASR" };

        public const int OneDayInHours = 24;
        public const int OneWeekInHours = 24*7;
        /// <summary>
        /// 60 * 168 = 10,080 minutes.
        /// </summary>
        public const int OneWeekInMinutes = 60*OneWeekInHours;

        /// <summary>
        /// OvernightStart is greater than OvernightEnd, so the window wraps past midnight and
        /// covers hours 22, 23 and 0 through 4.
        /// </summary>
        public const int OvernightStart = 22;
        public const int OvernightEnd = 5;

        public const string PromDataTypeName = "PreProgrammedMaps";

        public const string Nuvi500TopoMapPart = "006-D2047-00";

        public const string NMapsDataType = "NMaps";

        public const string SuppMaps1DataType = "SupplementalMaps1";

        public const string InitialSDMapInstallFile = "Dorleren\\gmappupdate.gsd";

        /// <summary>
        /// Regular-expression patterns for model names. The first is anchored at both ends, so only
        /// the bare name matches. The others end in ($|\D+), so a three-digit model number must be
        /// followed by the end of the string or a non-digit: a name ending in 3 plus two digits
        /// matches, but the same text with a fourth digit does not.
        /// </summary>
        public static readonly List<string> Under2GBPromUnits = new List<string>() 
            { 
                @"^n[uü]vi$", 
                @"n[uü]vi 3\d{2}($|\D+)", 
                @"n[uü]vi 6\d{2}($|\D+)", 
                @"n[uü]vi[®]? 5000($|\D+)", 
                @"n[uü]vi 9 Series", 
                @"StreetPilot[®]? [cC]510($|\D+)", 
                @"StreetPilot [cC]550($|\D+)" 
            };

        /// <summary>
        /// Matches the data-type name alone or followed by exactly one digit: "PreProgrammedMaps"
        /// and "PreProgrammedMaps3" match, but "PreProgrammedMaps10" does not.
        /// </summary>
        public const string PromFileDataTypePattern = @"^PreProgrammedMaps[0-9]?$";

        /// <summary>
        /// Counted in KB: 2,097,152 = 2 * 1024 * 1024. It is a long so comparisons against large
        /// sizes cannot overflow.
        /// </summary>
        public const long MaxPromKBForOlderDevices = 2097152;

        /// <summary>
        /// HashSet uses the default case-sensitive string equality, so a lookup must match the
        /// exact case of the part number.
        /// </summary>
        public static readonly HashSet<string> EfigsPartNumbers = new HashSet<String> { "006-D0397-00", "006-D0275-02", "006-D0376-00", "006-D0398-00", "006-D0377-00", "006-D0401-00", "006-D0379-00", "006-D0409-00", "006-D0521-00", "006-D0399-00", "006-D0381-00", "006-D0400-00", "006-D0380-00", "006-D0402-00", "006-D0382-00", "006-D0383-00" };

        #region Offline download and computer install

        /// <summary>
        /// Element names of a download manifest: each File holds a RelativeDLPath, SourceUrl, MD5
        /// and Size; a files-to-remove list holds Filename elements.
        /// </summary>
        public const string File = "File";
        public const string RelativeDLPath = "RelativeDLPath";
        public const string SourceUrl = "SourceUrl";
        public const string MD5 = "MD5";
        public const string Size = "Size";
        public const string Filename = "Filename";

        /// <summary>
        /// Folder of a map DVD (in a region and at its root) that holds the add-on files.
        /// </summary>
        public const string Additions = "Additions";

        /// <summary>
        /// Part of the file name of the installer that installs the full map update.
        /// </summary>
        public const string Update = "Update";

        /// <summary>
        /// Element names of the computer's unlock-code file: a List of Unlock elements, each with
        /// a Code and a Description.
        /// </summary>
        public const string List = "List";
        public const string Unlock = "Unlock";
        public const string Code = "Code";
        public const string Description = "Description";

        public const string BackwardSlash = "\\";
        public const string ForwardSlash = "/";

        /// <summary>
        /// Registry value that holds a Dorleren program's install folder.
        /// </summary>
        public const string InstallDir = "InstallDir";

        /// <summary>
        /// The shared data folder the offline downloader keeps its downloads in.
        /// </summary>
        public static string ProgramDataPath
        {
            get { return GPath.MakeProgramDataPath(); }
        }

        /// <summary>
        /// Folder that holds the map bundles installed to the computer.
        /// </summary>
        public static string DefaultComputerInstallPath
        {
            get { return CoreConstants.DefaultComputerInstallPath; }
        }

        /// <summary>
        /// Download hosts the offline downloader picks from when the web services name none: the
        /// primary host and its mirrors.
        /// </summary>
        public static readonly string[] DownloadHosts =
        {
            "downloadg.mapvendor.example",
            "downloadg1.mapvendor.example",
            "downloadg2.mapvendor.example",
            "downloadg3.mapvendor.example",
            "downloadg4.mapvendor.example",
            "downloadg5.mapvendor.example"
        };

        #endregion

        #region Maps Version CORE and BASE

        public const int gcFileID = 0x7247704B;

        public const ushort gcLowLevelVersion = 100;

        public const ushort gcDataVersion = 100;

        /// <summary>
        /// One-character record tags that tell data-version records apart from region records.
        /// </summary>
        public const char gcDataVersRecordType = 'D';

        public const char gcRegionRecordType = 'R';

        public const ushort HWM_RGN_RAM_CODE = 0xC;

        #endregion Maps Version CORE and BASE

        /// <summary>
        /// Each backing array stays null until its property is first read. After that the same
        /// instance is returned every time, so a caller that writes into it changes what all later
        /// readers see.
        /// </summary>
        private static bool[,] s_defaultAll;

        private static bool[,] s_defaultNone;

        private static bool[,] s_defaultOvernights;

        private static bool[,] s_defaultWeekdays;

        private static bool[,] s_localizedWeekdays;

        private static bool[,] s_defaultWeekends;

        private static bool[,] s_localizedWeekends;

        /// <summary>
        /// Every grid is indexed [day row 0 to 6, hour 0 to 23]. Each one is filled by walking the
        /// 168 hours of the week with i, using row i / 24 and column i % 24.
        /// </summary>
        public static bool[,] DefaultAll
        {
            get
            {
                if (s_defaultAll == null)
                {
                    s_defaultAll = new bool[7, OneDayInHours];
                    // For example, i = 50 sets row 2, hour 2, and i = 167 sets the last cell, row
                    // 6, hour 23.
                    for (int i = 0; i < OneWeekInHours; ++i)
                    {
                        s_defaultAll[i / OneDayInHours, i % OneDayInHours] = true;
                    }
                }
                return s_defaultAll;
            }
        }

        /// <summary>
        /// An all-false grid of the same shape as DefaultAll.
        /// </summary>
        public static bool[,] DefaultNone
        {
            get
            {
                if (s_defaultNone == null)
                {
                    s_defaultNone = new bool[7, OneDayInHours];
                    for (int i = 0; i < OneWeekInHours; ++i)
                    {
                        s_defaultNone[i / OneDayInHours, i % OneDayInHours] = false;
                    }
                }
                return s_defaultNone;
            }
        }

        /// <summary>
        /// Marks the same overnight hours on all seven day rows.
        /// </summary>
        public static bool[,] DefaultOvernights
        {
            get
            {
                if (s_defaultOvernights == null)
                {
                    s_defaultOvernights = new bool[7, OneDayInHours];
                    for (int i = 0; i < OneWeekInHours; ++i)
                    {
                        // i = 29 gives hour 5, which is outside the window, so the cell is false.
                        // i = 46 gives hour 22, so the cell is true.
                        if ((i % OneDayInHours) < OvernightEnd || (i % OneDayInHours) >= OvernightStart)
                        {
                            s_defaultOvernights[i / OneDayInHours, i % OneDayInHours] = true;
                        }
                        else
                        {
                            s_defaultOvernights[i / OneDayInHours, i % OneDayInHours] = false;
                        }
                    }
                }
                return s_defaultOvernights;
            }
        }

        /// <summary>
        /// Marks rows 1 through 5 true, that is i from 24 to 143. Rows 0 and 6 stay false, which is
        /// exactly the reverse of DefaultWeekends.
        /// </summary>
        public static bool[,] DefaultWeekdays
        {
            get
            {
                if (s_defaultWeekdays == null)
                {
                    s_defaultWeekdays = new bool[7, OneDayInHours];
                    for (int i = 0; i < OneWeekInHours; ++i)
                    {
                        // i = 23 (row 0) is false, i = 24 (row 1) is true, and i = 144 (row 6) is
                        // false again.
                        if (i >= OneDayInHours && i < (6 * OneDayInHours))
                        {
                            s_defaultWeekdays[i / OneDayInHours, i % OneDayInHours] = true;
                        }
                        else
                        {
                            s_defaultWeekdays[i / OneDayInHours, i % OneDayInHours] = false;
                        }
                    }
                }
                return s_defaultWeekdays;
            }
        }

        /// <summary>
        /// Shifts the working days to rows 0 through 4 (i from 0 to 119). Rows 5 and 6 are false,
        /// which is the reverse of LocalizedWeekends.
        /// </summary>
        public static bool[,] LocalizedWeekdays
        {
            get
            {
                if (s_localizedWeekdays == null)
                {
                    s_localizedWeekdays = new bool[7, OneDayInHours];
                    for (int i = 0; i < OneWeekInHours; ++i)
                    {
                        if (i >= 0 && i < (5 * OneDayInHours))
                        {
                            s_localizedWeekdays[i / OneDayInHours, i % OneDayInHours] = true;
                        }
                        else
                        {
                            s_localizedWeekdays[i / OneDayInHours, i % OneDayInHours] = false;
                        }
                    }
                }
                return s_localizedWeekdays;
            }
        }

        /// <summary>
        /// Marks row 0 (i &lt; 24) and row 6 (i &gt;= 144) true and leaves every hour of rows 1
        /// through 5 false.
        /// </summary>
        public static bool[,] DefaultWeekends
        {
            get
            {
                if (s_defaultWeekends == null)
                {
                    s_defaultWeekends = new bool[7, OneDayInHours];
                    for (int i = 0; i < OneWeekInHours; ++i)
                    {
                        if (i < OneDayInHours ||
                            i >= (6 * OneDayInHours))
                        {
                            s_defaultWeekends[i / OneDayInHours, i % OneDayInHours] = true;
                        }
                        else
                        {
                            s_defaultWeekends[i / OneDayInHours, i % OneDayInHours] = false;
                        }
                    }
                }
                return s_defaultWeekends;
            }
        }

        /// <summary>
        /// Marks rows 5 and 6 true (i &gt;= 120), matching the row order LocalizedWeekdays uses.
        /// </summary>
        public static bool[,] LocalizedWeekends
        {
            get
            {
                if (s_localizedWeekends == null)
                {
                    s_localizedWeekends = new bool[7, OneDayInHours];
                    for (int i = 0; i < OneWeekInHours; ++i)
                    {
                        if (i >= 5 * OneDayInHours)
                        {
                            s_localizedWeekends[i / OneDayInHours, i % OneDayInHours] = true;
                        }
                        else
                        {
                            s_localizedWeekends[i / OneDayInHours, i % OneDayInHours] = false;
                        }
                    }
                }
                return s_localizedWeekends;
            }
        }

        public const string BackupOperationKey = "Backup";

        public const string RestoreOperationKey = "Restore";

        public const string TransferOperationKey = "Transfer";

        /// <summary>
        /// Only the start of a key: operation keys for computer installs begin with this text and
        /// carry more after it.
        /// </summary>
        public const string ComputerInstallOperationKeyPrefix = "ComputerInstall";

        public const string RestartOperationKey = "Restart";
    }
}
