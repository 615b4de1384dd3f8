/*
 * Describes an app involved in an update by id, type and display name, as an analytic event
 * payload. Instances start from defaults or from a field-by-field copy. Serialize and Deserialize
 * carry the three fields to and from XML child elements of the same names, with Type written and
 * read as an AppType value.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Linq;
using Dorleren.Cartography.MapUpdate.GLib;
using Dorleren.Cartography.MapUpdate.GLib.Serialization;

namespace Dorleren.Cartography.MapUpdate.CoreLibrary.EventReporting
{
   public class CoreAnalyticAppsUpdateInfo : IGSerializable, IExtensibleDataObject
   {
      #region - Data Members -

      [DataMember]
      public String AppId { get; set; }
      [DataMember]
      public AppType Type { get; set; }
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
      /// The id and name start empty and the type starts as WatchApp, so an unset instance still
      /// holds a real enum value rather than an arbitrary number.
      /// </summary>
      public CoreAnalyticAppsUpdateInfo()
      {
         this.AppId = "";
         this.Type = AppType.WatchApp;
         this.DisplayName = String.Empty;
      }

      /// <summary>
      /// A null argument throws NullReferenceException on the first read.
      /// </summary>
      public CoreAnalyticAppsUpdateInfo(CoreAnalyticAppsUpdateInfo other)
      {
         this.AppId = other.AppId;
         this.Type = other.Type;
         this.DisplayName = other.DisplayName;
      }
      #endregion

      #region - Serialization -
      public XElement Serialize(string elementName)
      {
         XElement root = new XElement(elementName);
         root.
            AddElement<String>("AppId", this.AppId).
            AddElement<AppType>("Type",this.Type).
            AddElement<String>("DisplayName", this.DisplayName);
         return root;
      }

      /// <summary>
      /// Replaces all three fields from child elements named exactly as Serialize writes them; the
      /// two methods must keep their names in step.
      /// </summary>
      public void Deserialize(XElement xml)
      {
         this.AppId = xml.ParseElementAnyNS<String>("AppId");
         this.Type = xml.ParseElementAnyNS<AppType>("Type");
         this.DisplayName = xml.ParseElementAnyNS<String>("DisplayName");
      }
      #endregion
   }
}
