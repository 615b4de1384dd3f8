/*
 * Describes a device by unit id, software part number and software version. It serializes as a WCF
 * data contract and, through Serialize and Deserialize, as XML elements named after the
 * properties.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Linq;
using Dorleren.Cartography.MapUpdate.GLib;
using Dorleren.Cartography.MapUpdate.GLib.Serialization;

namespace Dorleren.Cartography.MapUpdate.CoreLibrary.EventReporting
{
   /// <summary>
   /// The device an event is about, as it was at the time: unit id and software.
   /// </summary>
   [DataContract]
   public class CoreAnalyticDeviceInfo : IGSerializable, IExtensibleDataObject
   {
      #region - Data Members -
      [DataMember]
      public Int64 UnitId { get; set; }
      [DataMember]
      public String SoftwarePartNumber { get; set; }
      [DataMember]
      public String SoftwareVersion { get; set; }
      #endregion

      #region - Extension Data Members -
      /// <summary>
      /// Holds members of a received data contract that this class does not declare, so they are
      /// written back unchanged.
      /// </summary>
      private ExtensionDataObject m_extensionDataObjectValue;
      public ExtensionDataObject ExtensionData
      {
         set { this.m_extensionDataObjectValue = value; }
         get { return this.m_extensionDataObjectValue; }
      }
      #endregion

      #region - Constructors -
      public CoreAnalyticDeviceInfo()
      {
         // The defaults are 0 and empty strings rather than null.
         this.UnitId = 0;
         this.SoftwarePartNumber = String.Empty;
         this.SoftwareVersion = String.Empty;
      }

      public CoreAnalyticDeviceInfo(CoreAnalyticDeviceInfo other)
      {
         // All three values are copied directly. Strings are immutable, so the copy and its source
         // cannot change each other through them. A null source throws NullReferenceException.
         this.UnitId = other.UnitId;
         this.SoftwarePartNumber = other.SoftwarePartNumber;
         this.SoftwareVersion = other.SoftwareVersion;
      }
      #endregion

      #region - Serialization -
      public XElement Serialize(String elementName)
      {
         XElement root = new XElement(elementName);
         // Writes the three values as child elements in a fixed order; Deserialize reads them back
         // by name.
         root.
            AddElement<Int64>("UnitId", this.UnitId).
            AddElement<String>("SoftwarePartNumber", this.SoftwarePartNumber).
            AddElement<String>("SoftwareVersion", this.SoftwareVersion);

         return root;
      }

      public void Deserialize(XElement xml)
      {
         this.UnitId = xml.ParseElementAnyNS<Int64>("UnitId");
         this.SoftwarePartNumber = xml.ParseElementAnyNS<String>("SoftwarePartNumber");
         this.SoftwareVersion = xml.ParseElementAnyNS<String>("SoftwareVersion");
      }
      #endregion
   }
}
