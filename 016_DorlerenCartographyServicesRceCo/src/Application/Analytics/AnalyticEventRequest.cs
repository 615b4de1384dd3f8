/*
 * Data contracts for analytics reports sent by a client application and its Express component.
 * Each top-level request puts an EventClientInfo at Order 1. ExpressAnalyticEventRequest then
 * batches launch, exit, unit-change and update-stage-ended events in separate lists, while
 * UnitAnalyticEventRequest and ComputerCapabilityRequest carry a single event or a capability
 * list. Update-stage events nest their detail: download info holds per-file entries, and each file
 * holds per-host entries. These levels, like build and install info, share Duration,
 * ExpressActionResult and ErrorInfo. The DataMember Order values fix element order in the
 * serialized form, so renumbering members changes what the receiving side reads.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Dorleren.Cartography.Services.Rce.Core.Dto.Common;

namespace Dorleren.Cartography.Services.Rce.Core.Dto.Application.Analytics
{
    /// <summary>
    /// Only ClientInfo is declared, so a serialized AnalyticEventRequest holds nothing beyond the
    /// client description.
    /// </summary>
    [DataContract] 
    public class AnalyticEventRequest
    {
        [DataMember(Order = 1)] public EventClientInfo ClientInfo { get; set; }
    }

    /// <summary>
    /// Identifies a unit by numeric id and records its software version and part numbers;
    /// unit-change and update-stage events both reuse it.
    /// </summary>
    [DataContract]
    public class AnalyticUnitInfo
    {
        [DataMember(Order = 1)] public long UnitId { get; set; }
        [DataMember(Order = 2)] public string SoftwareVersion { get; set; }
        [DataMember(Order = 3)] public string SoftwarePartNumber { get; set; }
        [DataMember(Order = 4)] public string PartNumber { get; set; }
    }

    /// <summary>
    /// One name/value pair; ComputerCapabilityRequest sends a list of these, and nothing here stops
    /// two entries from sharing a Key.
    /// </summary>
    [DataContract]
    public class ComputerCapability
    {
        [DataMember(Order = 1)]
        public string Key { get; set; }
        [DataMember(Order = 2)]
        public string Value { get; set; }
    }

    /// <summary>
    /// Stores only start and end times, so any length is derived by the consumer, e.g. 10:00:00 to
    /// 10:00:45 gives 45 seconds; nothing here checks that TimeEnded is not before TimeStarted.
    /// </summary>
    [DataContract]
    public class Duration
    {
        [DataMember(Order = 1)]
        public DateTime TimeStarted { get; set; }
        [DataMember(Order = 2)]
        public DateTime TimeEnded { get; set; }
    }

    /// <summary>
    /// InnerError nests the next error in a chain, so nesting depth equals the chain length and a
    /// null InnerError ends it; this contract is not marked IsReference, so it asks for no
    /// reference tracking of nested errors.
    /// </summary>
    [DataContract]
    public class ErrorInfo
    {
        [DataMember(Order = 1)]
        public string Type { get; set; }
        [DataMember(Order = 2)]
        public string Message { get; set; }
        [DataMember(Order = 3)]
        public string StackTrace { get; set; }
        [DataMember(Order = 4)]
        public ErrorInfo InnerError { get; set; }
    }

    /// <summary>
    /// Version change of one named component, with old and new versions as plain strings in no
    /// enforced format.
    /// </summary>
    [DataContract]
    public class ExpressApplicationUpdateInfo
    {
        [DataMember(Order = 1)]
        public string Component { get; set; }
        [DataMember(Order = 2)]
        public string OldVersion { get; set; }
        [DataMember(Order = 3)]
        public string NewVersion { get; set; }
    }

    /// <summary>
    /// Outcome of the build stage: its timing, result and an error that may be absent.
    /// </summary>
    [DataContract]
    public class ExpressBuildInfo
    {
        [DataMember(Order = 1)]
        public Duration Duration { get; set; }
        [DataMember(Order = 2)]
        public ExpressActionResult Result { get; set; }
        [DataMember(Order = 3)]
        public ErrorInfo Error { get; set; }
    }

    /// <summary>
    /// ClientInfo has Order 1 and the list Order 10; Order values only need to increase, so the gap
    /// just places the list after the client info. The contract allows both a null list and an
    /// empty one.
    /// </summary>
    [DataContract] 
    public class ComputerCapabilityRequest
    {
        [DataMember(Order = 1)]
        public EventClientInfo ClientInfo { get; set; }

        [DataMember(Order = 10)]
        public List<ComputerCapability> ComputerCapabilities { get; set; }
        
    }

    /// <summary>
    /// One file within a download: relative URL, timing, result, whether it already existed, and
    /// transferred against expected size in kilobytes, e.g. 300 of 1200 means a quarter arrived.
    /// Hosts holds the per-host entries for this file.
    /// </summary>
    [DataContract]
    public class ExpressDownloadFileInfo
    {
        [DataMember(Order = 1)]
        public string RelativeUrl { get; set; }
        [DataMember(Order = 2)]
        public Duration Duration { get; set; }
        [DataMember(Order = 3)]
        public ExpressActionResult Result { get; set; }
        [DataMember(Order = 4)]
        public bool DidAlreadyExist { get; set; }
        [DataMember(Order = 5)]
        public long TransferredKb { get; set; }
        [DataMember(Order = 6)]
        public long ExpectedKb { get; set; }
        [DataMember(Order = 7)]
        public ErrorInfo Error { get; set; }
        [DataMember(Order = 8)]
        public List<ExpressDownloadHostInfo> Hosts { get; set; }
    }

    /// <summary>
    /// Per-host part of a file download, with its own timing, result, kilobytes and error;
    /// IsBackground is a flag recorded separately for each host.
    /// </summary>
    [DataContract]
    public class ExpressDownloadHostInfo
    {
        [DataMember(Order = 1)]
        public string HostUrl { get; set; }
        [DataMember(Order = 2)]
        public Duration Duration { get; set; }
        [DataMember(Order = 3)]
        public ExpressActionResult Result { get; set; }
        [DataMember(Order = 4)]
        public long TransferredKb { get; set; }
        [DataMember(Order = 5)]
        public ErrorInfo Error { get; set; }
        [DataMember(Order = 6)]
        public bool IsBackground { get; set; }
    }

    /// <summary>
    /// Whole download stage: overall timing, result, kilobyte totals and error, with Files holding
    /// the per-file breakdown; nothing here checks that the totals match the sum over Files.
    /// </summary>
    [DataContract]
    public class ExpressDownloadInfo
    {
        [DataMember(Order = 1)]
        public Duration Duration { get; set; }
        [DataMember(Order = 2)]
        public ExpressActionResult Result { get; set; }
        [DataMember(Order = 3)]
        public bool WasInitiatedAsBackground { get; set; }
        [DataMember(Order = 4)]
        public long TransferredKb { get; set; }
        [DataMember(Order = 5)]
        public long ExpectedKb { get; set; }
        [DataMember(Order = 6)]
        public ErrorInfo Error { get; set; }
        [DataMember(Order = 7)]
        public List<ExpressDownloadFileInfo> Files { get; set; }
    }

    /// <summary>
    /// Exit report: session Duration, the exit reason, the component's name and version, and
    /// PageHistory, which lists the pages viewed, each with its own duration.
    /// </summary>
    [DataContract]
    public class ExpressExitEvent
    {
        [DataMember(Order = 1)]
        public Duration Duration { get; set; }
        [DataMember(Order = 2)]
        public ExpressExitReason ExitReason { get; set; }
        [DataMember(Order = 3)]
        public List<ExpressPageView> PageHistory { get; set; }
        [DataMember(Order = 4)]
        public string ComponentName { get; set; }
        [DataMember(Order = 5)]
        public string ComponentVersion { get; set; }
    }

    /// <summary>
    /// Garage content item described by an int id, a content type string, a featured flag and a
    /// display name.
    /// </summary>
    [DataContract]
    public class ExpressGarageUpdateInfo
    {
        [DataMember(Order = 1)]
        public int Id { get; set; }
        [DataMember(Order = 2)]
        public string ContentType { get; set; }
        [DataMember(Order = 3)]
        public bool IsFeatured { get; set; }
        [DataMember(Order = 4)]
        public string DisplayName { get; set; }
    }

    /// <summary>
    /// Install-stage detail. It lists the interrogator options shown and the one selected, and
    /// compares supported with selected install locations. It also records free space before and
    /// after in kilobytes, removed and transferred sizes, and the part numbers installed, removed
    /// or left untouched. AverageSpeedKbps is a double, while the size fields are long.
    /// </summary>
    [DataContract]
    public class ExpressInstallInfo
    {
        [DataMember(Order = 1)]
        public Duration Duration { get; set; }
        [DataMember(Order = 2)]
        public ExpressActionResult Result { get; set; }
        [DataMember(Order = 3)]
        public ErrorInfo Error { get; set; }
        [DataMember(Order = 4)]
        public List<ExpressInterrogatorOption> InterrogatorOptionsShown { get; set; }
        [DataMember(Order = 5)]
        public ExpressInterrogatorOption InterrogatorOptionSelected { get; set; }
        [DataMember(Order = 6)]
        public List<ExpressInstallLocation> SupportedInstallLocations { get; set; }
        [DataMember(Order = 7)]
        public List<ExpressInstallLocation> SelectedInstallLocations { get; set; }
        [DataMember(Order = 8)]
        public bool IsSdInstall { get; set; }
        [DataMember(Order = 9)]
        public long PreInstallFreeKb { get; set; }
        [DataMember(Order = 10)]
        public long PostInstallFreeKb { get; set; }
        [DataMember(Order = 11)]
        public long TransferredKb { get; set; }
        [DataMember(Order = 12)]
        public long RemovedFilesKb { get; set; }
        [DataMember(Order = 13)]
        public double AverageSpeedKbps { get; set; }
        [DataMember(Order = 14)]
        public List<string> InstalledPartNumbers { get; set; }
        [DataMember(Order = 15)]
        public List<string> RemovedPartNumbers { get; set; }
        [DataMember(Order = 16)]
        public List<string> UnaffectedPartNumbers { get; set; }
    }

    /// <summary>
    /// Launch report with a timestamp, the launch method and the name and version of the component.
    /// </summary>
    [DataContract]
    public class ExpressLaunchEvent
    {
        [DataMember(Order = 1)]
        public DateTime Timestamp { get; set; }
        [DataMember(Order = 2)]
        public ExpressLaunchMethod LaunchMethod { get; set; }
        [DataMember(Order = 3)]
        public string ComponentName { get; set; }
        [DataMember(Order = 4)]
        public string ComponentVersion { get; set; }
    }

    /// <summary>
    /// Map update detail. The version is split into integer major and minor parts. The recommended
    /// content and the selected content each carry their own part number and display name, so the
    /// two can differ.
    /// </summary>
    [DataContract]
    public class ExpressMapUpdateInfo
    {
        [DataMember(Order = 1)]
        public string PartNumber { get; set; }
        [DataMember(Order = 2)]
        public string GroupCode { get; set; }
        [DataMember(Order = 3)]
        public int MajorVersion { get; set; }
        [DataMember(Order = 4)]
        public int MinorVersion { get; set; }
        [DataMember(Order = 5)]
        public MapUpdate.MapUpdateType MapUpdateType { get; set; }
        [DataMember(Order = 6)]
        public bool IsReinstall { get; set; }
        [DataMember(Order = 7)]
        public string RecommendedContentPartNumber { get; set; }
        [DataMember(Order = 8)]
        public string RecommendedContentDisplayName { get; set; }
        [DataMember(Order = 9)]
        public string SelectedContentPartNumber { get; set; }
        [DataMember(Order = 10)]
        public string SelectedContentDisplayName { get; set; }
    }

    /// <summary>
    /// One page in an exit event's history; PageState is a free-form string.
    /// </summary>
    [DataContract]
    public class ExpressPageView
    {
        [DataMember(Order = 1)]
        public string PageName { get; set; }
        [DataMember(Order = 2)]
        public Duration Duration { get; set; }
        [DataMember(Order = 3)]
        public string PageState { get; set; }
    }

    /// <summary>
    /// Software part update, with old and new versions as strings and a display name.
    /// </summary>
    [DataContract]
    public class ExpressSoftwareUpdateInfo
    {
        [DataMember(Order = 1)]
        public string PartNumber { get; set; }
        [DataMember(Order = 2)]
        public string OldVersion { get; set; }
        [DataMember(Order = 3)]
        public string NewVersion { get; set; }
        [DataMember(Order = 4)]
        public string DisplayName { get; set; }
    }

    /// <summary>
    /// Unit change with a timestamp, a change type and the affected unit's info.
    /// </summary>
    [DataContract]
    public class ExpressUnitChangedEvent
    {
        [DataMember(Order = 1)]
        public DateTime Timestamp { get; set; }
        [DataMember(Order = 2)]
        public ExpressUnitChangeType ChangeType { get; set; }
        [DataMember(Order = 3)]
        public AnalyticUnitInfo UnitInfo { get; set; }
    }

    /// <summary>
    /// Record of one finished update stage. It has a slot for each kind of update info
    /// (application, software, map, garage) and a slot for each stage detail (download, build,
    /// install). Nothing in this type ties UpdateType or Stage to which slots are filled, so
    /// readers must expect nulls in the others.
    /// </summary>
    [DataContract]
    public class ExpressUpdateStageEndedEvent
    {
        [DataMember(Order = 1)]
        public string UpdateKey { get; set; }
        [DataMember(Order = 2)]
        public ExpressUpdateType UpdateType { get; set; }
        [DataMember(Order = 3)]
        public ExpressApplicationUpdateInfo AppUpdateInfo { get; set; }
        [DataMember(Order = 4)]
        public ExpressSoftwareUpdateInfo SoftwareUpdateInfo { get; set; }
        [DataMember(Order = 5)]
        public ExpressMapUpdateInfo MapUpdateInfo { get; set; }
        [DataMember(Order = 6)]
        public ExpressGarageUpdateInfo GarageUpdateInfo { get; set; }
        [DataMember(Order = 7)]
        public AnalyticUnitInfo UnitInfo { get; set; }
        [DataMember(Order = 8)]
        public Duration Duration { get; set; }
        [DataMember(Order = 9)]
        public ExpressActionResult Result { get; set; }
        [DataMember(Order = 10)]
        public ErrorInfo Error { get; set; }
        [DataMember(Order = 11)]
        public ExpressUpdateStage Stage { get; set; }
        [DataMember(Order = 12)]
        public ExpressDownloadInfo DownloadInfo { get; set; }
        [DataMember(Order = 13)]
        public ExpressBuildInfo BuildInfo { get; set; }
        [DataMember(Order = 14)]
        public ExpressInstallInfo InstallInfo { get; set; }
        [DataMember(Order = 15)]
        public string ComponentName { get; set; }
        [DataMember(Order = 16)]
        public string ComponentVersion { get; set; }
    }

    /// <summary>
    /// Batch of Express events; the four lists follow ClientInfo at Orders 10 to 13, and any of
    /// them may be null or empty.
    /// </summary>
    [DataContract]
    public class ExpressAnalyticEventRequest
    {
        [DataMember(Order = 1)]
        public EventClientInfo ClientInfo { get; set; }
        [DataMember(Order = 10)]
        public List<ExpressLaunchEvent> LaunchEvents { get; set; }
        [DataMember(Order = 11)]
        public List<ExpressExitEvent> ExitEvents { get; set; }
        [DataMember(Order = 12)]
        public List<ExpressUnitChangedEvent> UnitChangedEvents { get; set; }
        [DataMember(Order = 13)]
        public List<ExpressUpdateStageEndedEvent> UpdateStageEndedEvents { get; set; }
    }

    /// <summary>
    /// Carries a single unit-change event rather than a list.
    /// </summary>
    [DataContract]
    public class UnitAnalyticEventRequest
    {
        [DataMember(Order = 1)]
        public EventClientInfo ClientInfo { get; set; }
        [DataMember(Order = 10)]
        public ExpressUnitChangedEvent UnitChangedEvent { get; set; }
    }
}
