/*
 * Describes one map update for analytics. It holds the part number, group code, version, update
 * type and reinstall flag of the content, and which content was recommended and which was
 * selected, each by part number and display name. Instances start from defaults or from a copy
 * that builds a new GVersion from the source's. Serialize and Deserialize carry all nine fields
 * through XML child elements named after the properties, with Version handled as a GVersion
 * element and the update type as a CoreMapUpdateType value. Adding a field means updating both
 * constructors and both XML methods.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Linq;
using Dorleren.Cartography.MapUpdate.GLib;
using Dorleren.Cartography.MapUpdate.GLib.Serialization;

namespace Dorleren.Cartography.MapUpdate.CoreLibrary.EventReporting
{
   [DataContract]
   public class CoreAnalyticMapUpdateInfo : IGSerializable, IExtensibleDataObject
   {
      #region - Data Members -

      // Common
      [DataMember]
      public String PartNumber { get; set; }
      [DataMember]
      public String GroupCode { get; set; }
      /// <summary>
      /// Version is the one reference-typed field that is not a string, which is why the default
      /// constructor creates a GVersion and the copy constructor creates a new one instead of
      /// copying the reference.
      /// </summary>
      [DataMember]
      public GVersion Version { get; set; }
      [DataMember]
      public CoreMapUpdateType MapUpdateType { get; set; }
      [DataMember]
      public Boolean IsReinstall { get; set; }

      // UI Navigation
      [DataMember]
      public String RecommendedContentPartNumber { get; set; }
      [DataMember]
      public String RecommendedContentDisplayName { get; set; }
      [DataMember]
      public String SelectedContentPartNumber { get; set; }
      [DataMember]
      public String SelectedContentDisplayName { get; set; }
      #endregion

      #region - Extension Data Members -
      private ExtensionDataObject m_extensionDataObjectValue;
      public ExtensionDataObject ExtensionData
      {
         set { this.m_extensionDataObjectValue = value; }
         get { return this.m_extensionDataObjectValue; }
      }
      #endregion

      #region - Constructors -
      /// <summary>
      /// Part numbers and the group code start empty, but both display names start as
      /// "Unspecified", so testing a display name for an empty string does not reveal an unset
      /// instance.
      /// </summary>
      public CoreAnalyticMapUpdateInfo()
      {
         this.PartNumber = String.Empty;
         this.GroupCode = String.Empty;
         this.Version = new GVersion();
         this.MapUpdateType = CoreMapUpdateType.Unspecified;
         this.IsReinstall = false;
         this.RecommendedContentPartNumber = String.Empty;
         this.RecommendedContentDisplayName = "Unspecified";
         this.SelectedContentPartNumber = String.Empty;
         this.SelectedContentDisplayName = "Unspecified";
      }

      /// <summary>
      /// A null argument, or a null Version on it, reaches GVersion's copy constructor or throws
      /// NullReferenceException on the first read.
      /// </summary>
      public CoreAnalyticMapUpdateInfo(CoreAnalyticMapUpdateInfo other)
      {
         this.PartNumber = other.PartNumber;
         this.GroupCode = other.GroupCode;
         // A new GVersion built from the source's keeps the two instances from sharing one version
         // object.
         this.Version = new GVersion(other.Version);
         this.MapUpdateType = other.MapUpdateType;
         this.IsReinstall = other.IsReinstall;
         this.RecommendedContentPartNumber = other.RecommendedContentPartNumber;
         this.RecommendedContentDisplayName = other.RecommendedContentDisplayName;
         this.SelectedContentPartNumber = other.SelectedContentPartNumber;
         this.SelectedContentDisplayName = other.SelectedContentDisplayName;
      }
      #endregion

      #region - Serialization -
      /// <summary>
      /// The element names written here are the same strings Deserialize reads, one per property,
      /// in declaration order.
      /// </summary>
      public XElement Serialize(string elementName)
      {
         XElement root = new XElement(elementName);
         root.
            AddElement<String>("PartNumber", this.PartNumber).
            AddElement<String>("GroupCode", this.GroupCode).
            AddElement<GVersion>("Version", this.Version).
            AddElement<CoreMapUpdateType>("MapUpdateType", this.MapUpdateType).
            AddElement<Boolean>("IsReinstall", this.IsReinstall).
            AddElement<String>("RecommendedContentPartNumber", this.RecommendedContentPartNumber).
            AddElement<String>("RecommendedContentDisplayName", this.RecommendedContentDisplayName).
            AddElement<String>("SelectedContentPartNumber", this.SelectedContentPartNumber).
            AddElement<String>("SelectedContentDisplayName", this.SelectedContentDisplayName);

         return root;
      }

      /// <summary>
      /// Replaces all nine fields, Version included, with parsed values; the previous GVersion
      /// object is dropped rather than updated.
      /// </summary>
      public void Deserialize(XElement xml)
      {
         this.PartNumber = xml.ParseElementAnyNS<String>("PartNumber");
         this.GroupCode = xml.ParseElementAnyNS<String>("GroupCode");
         this.Version = xml.ParseElementAnyNS<GVersion>("Version");
         this.MapUpdateType = xml.ParseElementAnyNS<CoreMapUpdateType>("MapUpdateType");
         this.IsReinstall = xml.ParseElementAnyNS<Boolean>("IsReinstall");
         this.RecommendedContentPartNumber = xml.ParseElementAnyNS<String>("RecommendedContentPartNumber");
         this.RecommendedContentDisplayName = xml.ParseElementAnyNS<String>("RecommendedContentDisplayName");
         this.SelectedContentPartNumber = xml.ParseElementAnyNS<String>("SelectedContentPartNumber");
         this.SelectedContentDisplayName = xml.ParseElementAnyNS<String>("SelectedContentDisplayName");
      }
      #endregion
   }
}
