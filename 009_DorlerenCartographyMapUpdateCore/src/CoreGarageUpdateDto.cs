/*
 * Holds one garage item as a serializable data contract: an integer Id, a content type, display
 * texts, preview and content files, a featured flag, an updated date and a list of related keys.
 * Both identity strings come from the item's own type, its content type and its display name. The
 * parameterless constructor passes CoreGarageContentType.None to the content-type constructor,
 * which gives every reference member a non-null starting value. The copy constructor gives the new
 * item its own content file, and Log writes the base class output before this class's fields.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Contracts;
using System.Runtime.Serialization;
using Dorleren.Cartography.MapUpdate.GLib;
using Dorleren.Cartography.MapUpdate.GLib.Logging;

namespace Dorleren.Cartography.MapUpdate.CoreLibrary
{
  /// <summary>
  ///   Holds data for a Map Studio garage type of item
  /// </summary>
  [DataContract]
  public class CoreGarageUpdateDto : CoreUpdateDto, IGLoggable
  {
    #region Properties

    /// <summary>
    ///   Returns the type of this object
    /// </summary>
    public override CoreUpdateType Type
    {
      get { return CoreUpdateType.Garage; }
    }

    /// <summary>
    ///   Gets the unique key.
    /// </summary>
    public override string Key
    {
      get
      {
        // Id, dates and files do not enter the key, so two items with the same content type and
        // display name get the same key, and an empty DisplayName leaves the key ending in a
        // hyphen.
        return string.Format("{0}-{1}-{2}", Type.ShortString(), ContentType.ShortString(), DisplayName);
      }
    }

    /// <summary>
    ///   Gets the unique content key.
    /// </summary>
    public override string ContentKey
    {
      // Content identity is the same as item identity here: content type plus display name.
      get { return Key; }
    }

    [DataMember]
    public Int32 Id { get; set; }

    [DataMember]
    public CoreGarageContentType ContentType { get; set; }

    [DataMember]
    public String DisplayName { get; set; }

    [DataMember]
    public String Description { get; set; }

    [DataMember]
    public String LongDescription { get; set; }

    [DataMember]
    public List<CoreFile> PreviewFiles { get; set; }

    [DataMember]
    public CoreFile ContentFile { get; set; }

    [DataMember]
    public Boolean IsFeatured { get; set; }

    [DataMember]
    public DateTime UpdatedDate { get; set; }

    [DataMember]
    public List<String> RelatedKeys { get; set; }
    #endregion

    #region Constructors
    /// <summary>
    ///   Class constructor
    /// </summary>
    [ContractVerification(false)]
    public CoreGarageUpdateDto()
      : this(CoreGarageContentType.None)
      {
      }

    /// <summary>
    ///   Class constructor
    /// </summary>
    [ContractVerification(false)]
    public CoreGarageUpdateDto(CoreGarageContentType contentType)
      {
      Id = -1;
      ContentType = contentType;
      DisplayName = String.Empty;
      Description = String.Empty;
      LongDescription = String.Empty;
      // Lists and the content file start non-null because the copy constructor reads
      // other.PreviewFiles, other.ContentFile and other.RelatedKeys without null checks.
      PreviewFiles = new List<CoreFile>();
      ContentFile = new CoreFile(CoreFileType.Deliverable);
      IsFeatured = false;
      // DateTime.MinValue is the starting date until a real update date is set.
      UpdatedDate = DateTime.MinValue;
      RelatedKeys = new List<string>();
      }

    /// <summary>
    ///   Copies values from the given object
    /// </summary>
    [ContractVerification(false)]
    public CoreGarageUpdateDto(CoreGarageUpdateDto other)
      {
      // The source item must not be null; every member is read from it directly.
      Id = other.Id;
      ContentType = other.ContentType;
      DisplayName = other.DisplayName;
      Description = other.Description;
      LongDescription = other.LongDescription;
      PreviewFiles = other.PreviewFiles.CopyEach();
      // The content file goes through CoreFile's copy constructor, so the new item does not hold
      // the source's CoreFile object.
      ContentFile = new CoreFile(other.ContentFile);
      IsFeatured = other.IsFeatured;
      UpdatedDate = other.UpdatedDate;
      RelatedKeys = other.RelatedKeys.CopyEach();
      }
    #endregion


    #region IGLoggable implementation
    /// <summary>
    ///   Logs this object using the specified GLogWriter object
    /// </summary>
    /// <param name="writer">The log writer.</param>
    public override void Log(GLogWriter writer)
    {
      // The base output comes first, followed by a header line that marks where this class's
      // fields begin.
      base.Log(writer);
      writer.Log("[CoreGarageUpdateDto]");
      writer.Log(Id, "Id");
      writer.Log(ContentType, "ContentType");
      writer.Log(DisplayName, "DisplayName");
      writer.Log(Description, "Description");
      writer.Log(LongDescription, "LongDescription");
      writer.Log(PreviewFiles, "PreviewFiles");
      writer.Log(ContentFile, "ContentFile");
      writer.Log(IsFeatured, "IsFeatured");
      writer.Log(UpdatedDate,"UpdatedDate");
      writer.Log(RelatedKeys, "RelatedKeys");
    }
    #endregion
  }
}
