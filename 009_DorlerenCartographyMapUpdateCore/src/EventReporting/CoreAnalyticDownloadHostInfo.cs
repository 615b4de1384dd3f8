/*
 * Records one attempt to fetch a file from one host for the download analytics: the host, the
 * attempt's start and end times, its outcome, the kilobytes received, any error and whether it ran
 * in the background. The default constructor opens an attempt whose clock starts at construction.
 * The copy constructor gives the copy its own Duration and Error objects, so closing or changing
 * the copy leaves the source as it was. Serialize and Deserialize use the same six element names,
 * and the ExtensionData slot holds data-contract members this version does not know, so they
 * survive a round trip.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Linq;
using Dorleren.Cartography.MapUpdate.GLib;
using Dorleren.Cartography.MapUpdate.GLib.Serialization;

namespace Dorleren.Cartography.MapUpdate.CoreLibrary.EventReporting
{
   /// <summary>
   /// One attempt to fetch a file from one host. An attempt is open while Duration.TimeEnded is
   /// DateTime.MinValue and Result is Unspecified.
   /// </summary>
   [DataContract]
   public class CoreAnalyticDownloadHostInfo : IGSerializable, IExtensibleDataObject
   {
      #region - Data Members -
      [DataMember]
      public String HostAddress { get; set; }
      [DataMember]
      public CoreDuration Duration { get; set; }
      [DataMember]
      public CoreResult Result { get; set; }
      [DataMember]
      public Int64 TransferredKB { get; set; }
      [DataMember]
      public CoreException Error { get; set; }
      [DataMember]
      public bool IsBackground { get; set; }
      #endregion

      #region - Extension Data Members -
      /// <summary>
      /// Filled in by the data-contract serializer with members it could not map, and written back
      /// out when the object is serialized again.
      /// </summary>
      private ExtensionDataObject m_extensionDataObjectValue;
      public ExtensionDataObject ExtensionData
      {
         set { this.m_extensionDataObjectValue = value; }
         get { return this.m_extensionDataObjectValue; }
      }
      #endregion

      #region - Constructors -
      public CoreAnalyticDownloadHostInfo()
      {
         HostAddress = String.Empty;
         // The clock starts here, so create the record just before the request goes out, or
         // TimeStarted will be early.
         Duration = new CoreDuration();
         Result = CoreResult.Unspecified;
         TransferredKB = 0;
         Error = null;
         IsBackground = false;
      }

      public CoreAnalyticDownloadHostInfo(CoreAnalyticDownloadHostInfo other)
      {
         HostAddress = other.HostAddress;
         Duration = new CoreDuration(other.Duration);
         Result = other.Result;
         TransferredKB = other.TransferredKB;
         // A null Error stays null; otherwise the copy gets a new CoreException built from the
         // source's error, so the two records never hold the same error object.
         Error = (other.Error == null) ? null : new CoreException(other.Error);
         IsBackground = other.IsBackground;
      }
      #endregion

      #region - Serialization -
      /// <summary>
      /// Every member is written as a child element of one element named by the caller; Deserialize
      /// must read the same names, so renaming one here breaks records saved earlier.
      /// </summary>
      public XElement Serialize(String elementName)
      {
         XElement root = new XElement(elementName);
         root.
            AddElement<String>("HostAddress", this.HostAddress).
            AddElement<CoreDuration>("Duration", this.Duration).
            AddElement<CoreResult>("Result", this.Result).
            AddElement<Int64>("TransferredKB", this.TransferredKB).
            AddElement<CoreException>("Error", this.Error).
            AddElement<Boolean>("IsBackground", this.IsBackground);

         return root;
      }

      /// <summary>
      /// Each child is found by local name in any namespace, so XML written with or without a
      /// namespace reads the same way.
      /// </summary>
      public void Deserialize(XElement xml)
      {
         this.HostAddress = xml.ParseElementAnyNS<String>("HostAddress");
         this.Duration = xml.ParseElementAnyNS<CoreDuration>("Duration");
         this.Result = xml.ParseElementAnyNS<CoreResult>("Result");
         this.TransferredKB = xml.ParseElementAnyNS<Int64>("TransferredKB");
         this.Error = xml.ParseElementAnyNS<CoreException>("Error");
         this.IsBackground = xml.ParseElementAnyNS<Boolean>("IsBackground");
      }
      #endregion
   }
}
