/*
 * Holds the start and end of a timed activity for the analytics records. A new instance stamps
 * TimeStarted with the current UTC time and leaves TimeEnded at DateTime.MinValue, the value the
 * owning records read as still running; ending the activity means setting TimeEnded. The copy
 * constructor takes over both values, and the XML form writes and reads the same two element
 * names.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Linq;
using Dorleren.Cartography.MapUpdate.GLib;
using Dorleren.Cartography.MapUpdate.GLib.Serialization;

namespace Dorleren.Cartography.MapUpdate.CoreLibrary.EventReporting
{
   /// <summary>
   /// Start and end of a timed activity, in UTC. TimeEnded stays DateTime.MinValue while the
   /// activity is still running.
   /// </summary>
   [DataContract]
   public class CoreDuration : IGSerializable, IExtensibleDataObject
   {
      #region - Data Members -
      [DataMember]
      public DateTime TimeStarted { get; set; }
      [DataMember]
      public DateTime TimeEnded { get; set; }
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
      /// Starts now and is not yet ended.
      /// </summary>
      public CoreDuration()
      {
         // UtcNow keeps start and end comparable across time zones and daylight-saving changes, so
         // TimeEnded should be set from UtcNow too.
         this.TimeStarted = DateTime.UtcNow;
         this.TimeEnded = DateTime.MinValue;
      }

      public CoreDuration(CoreDuration other)
      {
         this.TimeStarted = other.TimeStarted;
         this.TimeEnded = other.TimeEnded;
      }
      #endregion

      #region - Serialization -
      public XElement Serialize(String elementName)
      {
         XElement root = new XElement(elementName);
         root.
            AddElement<DateTime>("TimeStarted", this.TimeStarted).
            AddElement<DateTime>("TimeEnded", this.TimeEnded);

         return root;
      }

      public void Deserialize(XElement xml)
      {
         this.TimeStarted = xml.ParseElementAnyNS<DateTime>("TimeStarted");
         this.TimeEnded = xml.ParseElementAnyNS<DateTime>("TimeEnded");
      }
      #endregion
   }
}
