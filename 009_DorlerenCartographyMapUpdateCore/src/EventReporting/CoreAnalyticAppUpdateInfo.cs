/*
 * Records which component was updated and its version before and after, as an analytic event
 * payload. An instance is built with defaults, copied from another instance, or filled from XML.
 * Serialize writes the three fields as child elements under a root whose name the caller chooses.
 * Deserialize reads the same element names back.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Linq;
using Dorleren.Cartography.MapUpdate.GLib;
using Dorleren.Cartography.MapUpdate.GLib.Serialization;

namespace Dorleren.Cartography.MapUpdate.CoreLibrary.EventReporting
{
   [DataContract]
   public class CoreAnalyticAppUpdateInfo : IGSerializable, IExtensibleDataObject
   {
      #region - Data Members -

      // Common
      [DataMember]
      public String UpdatedComponent { get; set; }
      [DataMember]
      public String OldVersion { get; set; }
      [DataMember]
      public String NewVersion { get; set; }
      #endregion

      #region - Extension Data Members -
      /// <summary>
      /// Holds members that data-contract deserialization found but this class does not declare.
      /// The XML path in Serialize and Deserialize neither writes nor reads this value.
      /// </summary>
      private ExtensionDataObject m_extensionDataObjectValue;
      public ExtensionDataObject ExtensionData
      {
         set { this.m_extensionDataObjectValue = value; }
         get { return this.m_extensionDataObjectValue; }
      }
      #endregion

      #region - Constructors -
      /// <summary>
      /// The component defaults to "Unspecified" while both versions default to empty strings, so
      /// none of the three starts null.
      /// </summary>
      public CoreAnalyticAppUpdateInfo()
      {
         this.UpdatedComponent = "Unspecified";
         this.OldVersion = String.Empty;
         this.NewVersion = String.Empty;
      }

      /// <summary>
      /// Reads other's fields directly, so a null argument throws NullReferenceException; strings
      /// are immutable, so sharing them is enough for an independent copy.
      /// </summary>
      public CoreAnalyticAppUpdateInfo(CoreAnalyticAppUpdateInfo other)
      {
         this.UpdatedComponent = other.UpdatedComponent;
         this.OldVersion = other.OldVersion;
         this.NewVersion = other.NewVersion;
      }
      #endregion

      #region - Serialization -
      public XElement Serialize(string elementName)
      {
         XElement root = new XElement(elementName);
         root.
            AddElement<String>("UpdatedComponent", this.UpdatedComponent).
            AddElement<String>("OldVersion", this.OldVersion).
            AddElement<String>("NewVersion", this.NewVersion);

         return root;
      }

      /// <summary>
      /// Overwrites every field from child elements named exactly as Serialize writes them, so
      /// renaming one element means changing both methods together.
      /// </summary>
      public void Deserialize(XElement xml)
      {
         this.UpdatedComponent = xml.ParseElementAnyNS<String>("UpdatedComponent");
         this.OldVersion = xml.ParseElementAnyNS<String>("OldVersion");
         this.NewVersion = xml.ParseElementAnyNS<String>("NewVersion");
      }
      #endregion
   }
}
