/*
 * Records a software update for analytics: its part number, versions before and after, and display
 * name. Instances come from defaults or from a field copy. Serialize and Deserialize move the four
 * strings through XML child elements of the same names, under a root whose name the caller
 * chooses.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Linq;
using Dorleren.Cartography.MapUpdate.GLib;
using Dorleren.Cartography.MapUpdate.GLib.Serialization;

namespace Dorleren.Cartography.MapUpdate.CoreLibrary.EventReporting
{
   [DataContract]
   public class CoreAnalyticSoftwareUpdateInfo : IGSerializable, IExtensibleDataObject
   {
      #region - Data Members -

      // Common
      [DataMember]
      public String PartNumber { get; set; }
      [DataMember]
      public String OldVersion { get; set; }
      [DataMember]
      public String NewVersion { get; set; }
      [DataMember]
      public String DisplayName { get; set; }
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
      /// The part number and both versions start empty while the display name starts as
      /// "Unspecified", so an empty check on DisplayName does not show that it was never set.
      /// </summary>
      public CoreAnalyticSoftwareUpdateInfo()
      {
         this.PartNumber = String.Empty;
         this.OldVersion = String.Empty;
         this.NewVersion = String.Empty;
         this.DisplayName = "Unspecified";
      }

      /// <summary>
      /// All fields are strings, which are immutable, so copying the references gives an
      /// independent copy; a null argument throws NullReferenceException.
      /// </summary>
      public CoreAnalyticSoftwareUpdateInfo(CoreAnalyticSoftwareUpdateInfo other)
      {
         this.PartNumber = other.PartNumber;
         this.OldVersion = other.OldVersion;
         this.NewVersion = other.NewVersion;
         this.DisplayName = other.DisplayName;
      }
      #endregion

      #region - Serialization -
      /// <summary>
      /// Versions are written as plain strings, not as GVersion elements, so nothing here checks or
      /// orders them.
      /// </summary>
      public XElement Serialize(string elementName)
      {
         XElement root = new XElement(elementName);
         root.
            AddElement<String>("PartNumber", this.PartNumber).
            AddElement<String>("OldVersion", this.OldVersion).
            AddElement<String>("NewVersion", this.NewVersion).
            AddElement<String>("DisplayName", this.DisplayName);

         return root;
      }

      /// <summary>
      /// Each property is read from the child element Serialize wrote under that name, so renaming
      /// an element means changing both methods together.
      /// </summary>
      public void Deserialize(XElement xml)
      {
         this.PartNumber = xml.ParseElementAnyNS<String>("PartNumber");
         this.OldVersion = xml.ParseElementAnyNS<String>("OldVersion");
         this.NewVersion = xml.ParseElementAnyNS<String>("NewVersion");
         this.DisplayName = xml.ParseElementAnyNS<String>("DisplayName");
      }
      #endregion
   }
}
