// Stand-in for the maker's web servers: the shapes of the files in the server's data folder
// (see Program.cs for the layout). Property names are read case-insensitively; enums may be
// written by name. What the server learns while it runs (accounts, tokens, registrations,
// messages, uploads) is written back into the same files.
using System;
using System.Collections.Generic;
using Dorleren.Cartography.MapUpdate.CoreLibrary.EventReporting.Requests;
using Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.Application;
using Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.MapUpdate;
using Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.SoftwareUpdate;
using Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.Unit;
using Newtonsoft.Json.Linq;

namespace Dorleren.Cartography.Stubs.WebServices
{
    /// <summary>units/&lt;unitId&gt;.json: one unit the servers know.</summary>
    internal sealed class UnitData
    {
        public long UnitId { get; set; }
        /// <summary>The model's part number (SKU), e.g. 006-B0001-00.</summary>
        public string PartNumber { get; set; }
        public string SerialNumber { get; set; }
        public string Model { get; set; }
        public DeviceType DeviceType { get; set; }
        public ExpansionType ExpansionType { get; set; }
        public MapStorageLocation MapStorageLocation { get; set; }
        public string SupportPageUrl { get; set; }
        /// <summary>Picture of the unit, a path below files/.</summary>
        public string Graphic { get; set; }
        public List<ManualData> Manuals { get; set; } = new List<ManualData>();
        public List<SoftwareUpdateData> SoftwareUpdates { get; set; } = new List<SoftwareUpdateData>();
        public List<MapUpdateData> MapUpdates { get; set; } = new List<MapUpdateData>();
        public AutoCheckSettings AutoCheck { get; set; }
        public List<UploadTypeData> UploadDataTypes { get; set; } = new List<UploadTypeData>();
        public List<NotificationMessage> Notifications { get; set; } = new List<NotificationMessage>();
        /// <summary>Satellite data for the unit, a path below files/.</summary>
        public string Ephemeris { get; set; }
    }

    internal sealed class ManualData
    {
        public string Name { get; set; }
        /// <summary>A path below files/.</summary>
        public string File { get; set; }
    }

    internal sealed class SoftwareUpdateData
    {
        public string PartNumber { get; set; }
        /// <summary>"major.minor", e.g. "4.30".</summary>
        public string Version { get; set; }
        public string DisplayName { get; set; }
        /// <summary>The update file, a path below files/; its size and MD5 are read from it.</summary>
        public string File { get; set; }
        public string FilePathOnUnit { get; set; }
        public bool IsPrimaryFirmware { get; set; }
        public bool IsRecommended { get; set; }
        public bool IsRestartRequired { get; set; }
        public ChangeSeverity ChangeSeverity { get; set; }
        public List<string> Changes { get; set; } = new List<string>();
        public string EulaUrl { get; set; }
        public string Locale { get; set; }
    }

    internal sealed class MapUpdateData
    {
        public string PartNumber { get; set; }
        public string ProductGroup { get; set; }
        public string ProductKey { get; set; }
        public int MajorVersion { get; set; }
        public int MinorVersion { get; set; }
        public string DisplayName { get; set; }
        public MapUpdateType UpdateType { get; set; } = MapUpdateType.Lifetime;
        public string EulaUrl { get; set; }
        public string ReleaseNotes { get; set; }
        public bool CanAutoStartDownload { get; set; }
        public bool IsReinstall { get; set; }
        /// <summary>A PurchaseNow update is refused as not purchased unless set; only a test sets it.</summary>
        public bool Purchased { get; set; }
        /// <summary>What can be installed on the unit.</summary>
        public List<ContentData> Contents { get; set; } = new List<ContentData>();
        /// <summary>Files of the computer install, offered through a manifest.</summary>
        public List<InstallFileData> ComputerInstallFiles { get; set; } = new List<InstallFileData>();
        public List<FileToRemove> FilesToRemove { get; set; } = new List<FileToRemove>();
    }

    internal sealed class ContentData
    {
        public string PartNumber { get; set; }
        public string DisplayName { get; set; }
        public string ContentType { get; set; }
        public bool IsRecommended { get; set; }
        public bool IsPackage { get; set; }
        public bool IsReinstallOnly { get; set; }
        public string PartNumberToReplace { get; set; }
        public string Locale { get; set; }
        public FileToRemove ContentToReplace { get; set; }
        /// <summary>
        /// The content's files, paths below files/. Sent as bundle URLs relative to the download
        /// hosts, or, with UseManifest, as one manifest URL that lists them. The service builds
        /// the image of a top-level content from the listed file named manifest.xml (an Image
        /// with its FileList) and the files beside it; see data-sample.
        /// </summary>
        public List<InstallFileData> Files { get; set; } = new List<InstallFileData>();
        public bool UseManifest { get; set; }
        /// <summary>Preview pictures, paths below files/.</summary>
        public List<string> PreviewImages { get; set; } = new List<string>();
        /// <summary>Unlock code given on activation; one is made from the unit and part when empty.</summary>
        public string UnlockCode { get; set; }
        public List<ContentData> AdditionalContent { get; set; } = new List<ContentData>();
        public List<ContentData> SmallerContentOptions { get; set; } = new List<ContentData>();
    }

    /// <summary>A file below files/ and the folder it goes to on the computer (manifests only).</summary>
    internal sealed class InstallFileData
    {
        public string File { get; set; }
        public string Path { get; set; }

        /// <summary>A bare string in the data is the file alone.</summary>
        public static implicit operator InstallFileData(string file)
        {
            return new InstallFileData { File = file };
        }
    }

    internal sealed class UploadTypeData
    {
        /// <summary>The device's data type name, e.g. FIT_TYPE_4.</summary>
        public string Name { get; set; }
        public bool RequiresAuthentication { get; set; } = true;
        public bool RequiresUserConsent { get; set; }
        public bool ShouldDelete { get; set; }
        public List<UploadSettingsExpectedSource> ExpectedSources { get; set; } = new List<UploadSettingsExpectedSource>();
    }

    /// <summary>application-updates.json: one entry per program.</summary>
    internal sealed class ApplicationUpdateData
    {
        public string ApplicationName { get; set; }
        public string Version { get; set; }
        public string File { get; set; }
        public bool IsRequired { get; set; }
        public bool CanInstallSilently { get; set; }
    }

    /// <summary>garage.json: one entry per garage item.</summary>
    internal sealed class GarageData
    {
        public int Id { get; set; }
        public string ContentType { get; set; }
        public string DisplayName { get; set; }
        public string Description { get; set; }
        public string LongDescription { get; set; }
        public string File { get; set; }
        public List<string> PreviewImages { get; set; } = new List<string>();
        public bool IsFeatured { get; set; }
        public DateTime UpdatedDate { get; set; }
        public List<string> RelatedKeys { get; set; } = new List<string>();
    }

    /// <summary>apps.json: the store's apps.</summary>
    internal sealed class StoreAppData
    {
        public string AppId { get; set; }
        public string Name { get; set; }
        public string DeveloperName { get; set; }
        /// <summary>application, widget, datafield or watchface.</summary>
        public string Type { get; set; }
        /// <summary>Icon picture, a path below files/.</summary>
        public string Icon { get; set; }
        public List<StoreAppVersionData> Versions { get; set; } = new List<StoreAppVersionData>();
    }

    internal sealed class StoreAppVersionData
    {
        public uint InternalVersionNumber { get; set; }
        public string VersionName { get; set; }
        /// <summary>The app file, a path below files/.</summary>
        public string File { get; set; }
        public List<string> Permissions { get; set; } = new List<string>();
    }

    /// <summary>accounts.json: OAuth consumers, accounts and what sign-in handed out.</summary>
    internal sealed class AccountsData
    {
        /// <summary>Consumer key to consumer secret; requests signed with another key are refused.</summary>
        public Dictionary<string, string> Consumers { get; set; } = new Dictionary<string, string>();
        public List<AccountData> Accounts { get; set; } = new List<AccountData>();
        public Dictionary<string, TicketData> Tickets { get; set; } = new Dictionary<string, TicketData>();
        public Dictionary<string, TokenData> Tokens { get; set; } = new Dictionary<string, TokenData>();
        public Dictionary<string, TokenData> WebTokens { get; set; } = new Dictionary<string, TokenData>();
    }

    internal sealed class AccountData
    {
        public long UserId { get; set; }
        public string Username { get; set; }
        public string Email { get; set; }
        public string DisplayName { get; set; }
        public string FullName { get; set; }
        public string Location { get; set; }
        /// <summary>Profile picture, a path below files/.</summary>
        public string ProfileImage { get; set; }
        /// <summary>The user settings as the account service holds them (userData, userSleep).</summary>
        public JObject UserData { get; set; } = new JObject();
        public JObject UserSleep { get; set; } = new JObject();
        /// <summary>Ids of the store apps the account has.</summary>
        public List<string> Apps { get; set; } = new List<string>();
    }

    internal sealed class TicketData
    {
        public long UserId { get; set; }
        public string Service { get; set; }
        public DateTime Issued { get; set; }
    }

    internal sealed class TokenData
    {
        public string Secret { get; set; }
        public long UserId { get; set; }
        public DateTime Issued { get; set; }
        public long UsageCount { get; set; }
    }

    /// <summary>devices/&lt;unitId&gt;.json: what the account and sync servers hold for a unit.</summary>
    internal sealed class DeviceState
    {
        public long UnitId { get; set; }
        public long? OwnerUserId { get; set; }
        /// <summary>active or retired.</summary>
        public string Status { get; set; } = "active";
        public bool WifiSetup { get; set; }
        public int? Language { get; set; }
        public bool AppsAutoUpdate { get; set; }
        /// <summary>Credentials handed to the unit itself on registration.</summary>
        public string Consumer { get; set; }
        public string Token { get; set; }
        /// <summary>The last device XML the unit sent (registration or software report).</summary>
        public string DeviceXml { get; set; }
        public List<MessageData> Messages { get; set; } = new List<MessageData>();
        public List<ContactData> Contacts { get; set; } = new List<ContactData>();
        public List<ActivationData> Activations { get; set; } = new List<ActivationData>();
        public List<UploadRecord> Uploads { get; set; } = new List<UploadRecord>();
    }

    /// <summary>A file waiting on the server for the unit's next sync.</summary>
    internal sealed class MessageData
    {
        public int MessageId { get; set; }
        /// <summary>activities, courses, workouts, install_app, …</summary>
        public string MessageType { get; set; }
        public string MessageName { get; set; }
        /// <summary>The device data type it goes to, e.g. FitnessCourses or IQWatchApps.</summary>
        public string DeviceXmlDataType { get; set; }
        public string FileType { get; set; }
        public string GroupName { get; set; }
        public int Priority { get; set; }
        /// <summary>The file, a path below files/.</summary>
        public string File { get; set; }
        /// <summary>new until the unit acknowledges it, then received.</summary>
        public string Status { get; set; } = "new";
    }

    internal sealed class ContactData
    {
        public string EmailAddress { get; set; }
        public bool DidOptIn { get; set; }
        public DateTime Registered { get; set; }
    }

    internal sealed class ActivationData
    {
        public string UpdatePartNumber { get; set; }
        public List<string> PartNumbers { get; set; } = new List<string>();
        public DateTime Activated { get; set; }
    }

    internal sealed class UploadRecord
    {
        public long UploadId { get; set; }
        public string DataType { get; set; }
        /// <summary>Where it is kept, below uploads/.</summary>
        public string StoredAs { get; set; }
        public string Md5 { get; set; }
        public long Size { get; set; }
        /// <summary>The FIT file_id time_created as a FIT timestamp number, as the client matches it.</summary>
        public string StartTime { get; set; }
        public long? Owner { get; set; }
        public DateTime Received { get; set; }
    }
}
