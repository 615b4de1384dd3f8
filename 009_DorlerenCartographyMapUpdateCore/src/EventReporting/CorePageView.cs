/*
 * Records one page view for the exit analytics: the page name, a free-form state string and how
 * long the page was shown. A new view starts its Duration clock at construction, so create it when
 * the page appears and set Duration.TimeEnded when the page is left. Copying duplicates the
 * Duration object, so closing the copy's timing leaves the source alone. The XML form uses the
 * same three element names in both directions.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Linq;
using Dorleren.Cartography.MapUpdate.GLib;
using Dorleren.Cartography.MapUpdate.GLib.Serialization;

namespace Dorleren.Cartography.MapUpdate.CoreLibrary.EventReporting
{
   /// <summary>
   /// One page the user looked at, with how long it was shown; part of CoreExitEvent.PageHistory.
   /// </summary>
   [DataContract]
   public class CorePageView : IGSerializable, IExtensibleDataObject
   {
      #region - Data Members -
      [DataMember]
      public String PageName { get; set; }
      [DataMember]
      public String PageState { get; set; }
      [DataMember]
      public CoreDuration Duration { get; set; }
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
      public CorePageView()
      {
         // Names start empty rather than null, so code that reads a fresh view can use them
         // without a null check.
         this.PageName = String.Empty;
         this.PageState = String.Empty;
         this.Duration = new CoreDuration();
      }

      /// <summary>
      /// Used by CopyEach when an exit event is copied.
      /// </summary>
      public CorePageView(CorePageView other)
      {
         this.PageName = other.PageName;
         this.PageState = other.PageState;
         // A new CoreDuration is made so the copy and the source do not share one timing object.
         this.Duration = new CoreDuration(other.Duration);
      }
      #endregion

      #region - Serialization -
      public XElement Serialize(String elementName)
      {
         XElement root = new XElement(elementName);
         root.
            AddElement<String>("PageName", this.PageName).
            AddElement<String>("PageState", this.PageState).
            AddElement<CoreDuration>("Duration", this.Duration);

         return root;
      }

      public void Deserialize(XElement xml)
      {
         this.PageName = xml.ParseElementAnyNS<String>("PageName");
         this.PageState = xml.ParseElementAnyNS<String>("PageState");
         this.Duration = xml.ParseElementAnyNS<CoreDuration>("Duration");
      }
      #endregion
   }
}
