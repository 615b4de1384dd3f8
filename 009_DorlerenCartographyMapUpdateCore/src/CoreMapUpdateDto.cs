using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Contracts;
using System.Linq;
using System.Runtime.Serialization;
using Dorleren.Cartography.MapUpdate.GLib;
using Dorleren.Cartography.MapUpdate.GLib.Logging;

namespace Dorleren.Cartography.MapUpdate.CoreLibrary
{
  /// <summary>
  ///   Holds data for a Map Studio map type of item.
  /// </summary>
  [DataContract]
  public class CoreMapUpdateDto : CoreDeviceUpdateDto, IGLoggable
  {
    #region Properties

    /// <summary>
    ///   Returns the type of update for this item.
    /// </summary>
    public override CoreUpdateType Type
    {
      get { return CoreUpdateType.Map; }
    }

    /// <summary>
    ///   Gets the unique key.
    /// </summary>
    public override string Key
    {
      get
      {
        // The unique key includes UnitId, so the same map version on two devices gets two
        // different keys. Only the major and minor parts of the version are used, so versions that
        // differ in any later part share a key.
        return string.Format("{0}-{1}-{2}-{3}-{4}", Type.ShortString(),UnitId, GroupCode, Version.MajorPart, Version.MinorPart);
      }
    }

    /// <summary>
    ///   Gets the content key.
    /// </summary>
    public override string ContentKey
    {
      // The content key leaves out UnitId, so one map version on several devices shares a single
      // content key.
      get { return string.Format("{0}-{1}-{2}-{3}", Type.ShortString(), GroupCode, Version.MajorPart, Version.MinorPart); }
    }

    /// <summary>
    ///   Gets or sets the type of update for this MapUpdateType.
    /// </summary>
    [DataMember]
    public CoreMapUpdateType MapUpdateType { get; set; }

    /// <summary>
    ///   Gets or sets the product key for this map, this is how dorleren will app refer to it
    /// </summary>
    [DataMember]
    public String ProductKey { get; set; }

    /// <summary>
    ///   Gets or sets the type of the product, this is what Map Studio will refer to it.
    /// </summary>
    [DataMember]
    public String ProductType { get; set; }

    /// <summary>
    ///   Gets or sets the group code used to identify this map.
    /// </summary>
    [DataMember]
    public String GroupCode { get; set; }

    /// <summary>
    ///   Gets or sets the version.
    /// </summary>
    [DataMember]
    public GVersion Version { get; set; }

    /// <summary>
    ///   Gets or sets the available content keys.
    /// </summary>
    [DataMember]
    public List<CoreContentDto> AvailableContent { get; set; }

    /// <summary>
    ///   Gets or sets the files to remove.
    /// </summary>
    [DataMember]
    public List<CoreFileToRemoveDto> FilesToRemove { get; set; }

    /// <summary>
    ///   Gets or sets the part numbers to remove.
    /// </summary>
    /// <value>
    ///   The part numbers to remove.
    /// </value>
    [DataMember]
    public List<CoreFileToRemoveDto> PartNumbersToRemove { get; set; }


    /// <summary>
    ///   Gets or sets the computer install details.
    /// </summary>
    /// <value>
    ///   The computer install details.
    /// </value>
    [DataMember]
    public CoreComputerInstallDto ComputerInstallDetails { get; set; }

    /// <summary>
    ///   Gets or sets the supported location types
    /// </summary>
    [DataMember]
    public CoreInstallLocations SupportedInstallLocations { get; set; }

    /// <summary>
    ///   Returns the recommended CoreContentDto object, else the first available one, or null if there is none.
    /// </summary>
    public CoreContentDto RecommendedContent
    {
      get
      {
        // An item marked as recommended wins. If several are marked, the first one in list order
        // is used.
        CoreContentDto content = AvailableContent.FirstOrDefault(x => x.IsRecommended);
        // If no item is recommended, the first item is returned. If the list is empty, null is
        // returned. AvailableContent itself must not be null or this throws.
        return content ?? AvailableContent.FirstOrDefault();
      }
    }

    /// <summary>
    /// Gets or sets the release notes for the map with the given version
    /// </summary>
    [DataMember]
    public List<string> ReleaseNotes { get; set; }

    #endregion

    #region Constructors
    /// <summary>
    ///   Class constructor
    /// </summary>
    [ContractVerification(false)]
    public CoreMapUpdateDto()
      {
      MapUpdateType = CoreMapUpdateType.Unspecified;
      ProductKey = String.Empty;
      ProductType = String.Empty;
      GroupCode = String.Empty;
      // Version and ComputerInstallDetails start as new objects, so Key and ContentKey can read
      // Version.MajorPart without a null check.
      Version = new GVersion();
      AvailableContent = new List<CoreContentDto>();
      FilesToRemove = new List<CoreFileToRemoveDto>();
      PartNumbersToRemove = new List <CoreFileToRemoveDto>();
      ComputerInstallDetails = new CoreComputerInstallDto();
      SupportedInstallLocations = CoreInstallLocations.None;
      ReleaseNotes = new List <string>();
      }

    /// <summary>
    ///   Copies values from the given object
    /// </summary>
    [ContractVerification(false)]
    public CoreMapUpdateDto(CoreMapUpdateDto other)
      : base(other)
      {
      MapUpdateType = other.MapUpdateType;
      ProductKey = other.ProductKey;
      ProductType = other.ProductType;
      GroupCode = other.GroupCode;
      Version = new GVersion(other.Version);
      AvailableContent = other.AvailableContent.CopyEach();
      FilesToRemove = other.FilesToRemove.CopyEach();
      PartNumbersToRemove = other.PartNumbersToRemove.CopyEach();
      ComputerInstallDetails = new CoreComputerInstallDto(other.ComputerInstallDetails);
      SupportedInstallLocations = other.SupportedInstallLocations;
      ReleaseNotes = other.ReleaseNotes.CopyEach();
      }
    #endregion


    #region IGLoggable implementation
    /// <summary>
    ///   Logs this object using the specified GLogWriter object
    /// </summary>
    /// <param name="writer">The log writer.</param>
    public override void Log(GLogWriter writer)
    {
      base.Log(writer);
      writer.Log("[CoreMapUpdateDto]");
      writer.Log(MapUpdateType,"MapUpdateType");
      writer.Log(ProductKey,"ProductKey");
      writer.Log(ProductType,"ProductType");
      writer.Log(GroupCode,"GroupCode");
      writer.Log(Version, "Version");
      writer.Log(AvailableContent, "AvailableContent");
      writer.Log(FilesToRemove,"FilesToRemove");
      writer.Log(PartNumbersToRemove, "PartNumbersToRemove");
      writer.Log(ComputerInstallDetails,"ComputerInstallDetails");
      writer.Log(SupportedInstallLocations, "SupportedInstallLocations");
      writer.Log(ReleaseNotes,"ReleaseNotes");
    }
    #endregion
  }
}
