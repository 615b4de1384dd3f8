/*
 * Carries the id, content type, featured flag and display name of a garage item for analytic
 * reporting. The default constructor gives zero, None, false and an empty name. The copy
 * constructor duplicates those four values. Serialize writes each as a named child of a
 * caller-named root, and Deserialize reads them back by the same names, so the two methods must
 * agree on every element name.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Linq;
using Dorleren.Cartography.MapUpdate.GLib;
using Dorleren.Cartography.MapUpdate.GLib.Serialization;

namespace Dorleren.Cartography.MapUpdate.CoreLibrary.EventReporting
{
   [DataContract]
   public class CoreAnalyticGarageUpdateInfo : IGSerializable, IExtensibleDataObject
   {
      #region - Data Members -

      // Common
      [DataMember]
      public Int32 Id { get; set; }
      [DataMember]
      public CoreGarageContentType ContentType { get; set; }
      [DataMember]
      public Boolean IsFeatured { get; set; }
      [DataMember]
      public String DisplayName { get; set; }
      #endregion

      #region - Extension Data Members -
      /// <summary>
      /// Members left over by data-contract deserialization are kept here. The XML Serialize and
      /// Deserialize pair does not include them.
      /// </summary>
      private ExtensionDataObject m_extensionDataObjectValue;
      public ExtensionDataObject ExtensionData
      {
         set { this.m_extensionDataObjectValue = value; }
         get { return this.m_extensionDataObjectValue; }
      }
      #endregion

      #region - Constructors -
      public CoreAnalyticGarageUpdateInfo()
      {
         this.Id = 0;
         this.ContentType = CoreGarageContentType.None;
         this.IsFeatured = false;
         this.DisplayName = String.Empty;
      }

      public CoreAnalyticGarageUpdateInfo(CoreAnalyticGarageUpdateInfo other)
      {
         this.Id = other.Id;
         this.ContentType = other.ContentType;
         this.IsFeatured = other.IsFeatured;
         this.DisplayName = other.DisplayName;
      }
      #endregion

      #region - Serialization -
      public XElement Serialize(string elementName)
      {
         XElement root = new XElement(elementName);
         // Children are written in the order Id, ContentType, IsFeatured, DisplayName; Deserialize
         // finds each by name, so reordering these calls does not affect reading.
         root.
            AddElement<Int32>("Id", this.Id).
            AddElement<CoreGarageContentType>("ContentType", this.ContentType).
            AddElement<Boolean>("IsFeatured", this.IsFeatured).
            AddElement<String>("DisplayName", this.DisplayName);

         return root;
      }

      /// <summary>
      /// Overwrites all four fields, including the value-typed Id and IsFeatured, with whatever the
      /// parser returns for each named element.
      /// </summary>
      public void Deserialize(XElement xml)
      {
         this.Id = xml.ParseElementAnyNS<Int32>("Id");
         this.ContentType = xml.ParseElementAnyNS<CoreGarageContentType>("ContentType");
         this.IsFeatured = xml.ParseElementAnyNS<Boolean>("IsFeatured");
         this.DisplayName = xml.ParseElementAnyNS<String>("DisplayName");
      }
      #endregion
   }
}
