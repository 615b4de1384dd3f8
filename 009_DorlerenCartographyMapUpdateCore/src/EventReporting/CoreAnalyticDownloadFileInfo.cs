/*
 * Records the download of one file: its relative URL, timing, result, expected size, any error,
 * and a list of attempts, one per host. The transferred size is not stored; it is summed from the
 * host entries each time it is read. The record serializes as a WCF data contract and as XML, with
 * Hosts written as a list. The copy constructor copies Duration and Error through their copy
 * constructors and copies Hosts through CopyEach.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Linq;
using Dorleren.Cartography.MapUpdate.GLib;
using Dorleren.Cartography.MapUpdate.GLib.Serialization;

namespace Dorleren.Cartography.MapUpdate.CoreLibrary.EventReporting
{
   /// <summary>
   /// Analytics record for one file of a download, identified by its relative URL, with one
   /// entry per host attempt.
   /// </summary>
   [DataContract]
   public class CoreAnalyticDownloadFileInfo : IGSerializable, IExtensibleDataObject
   {
      #region - Data Members -
      [DataMember]
      public String RelativeUrl { get; set; }
      [DataMember]
      public CoreDuration Duration { get; set; }
      [DataMember]
      public CoreResult Result { get; set; }
      [DataMember]
      public bool DidAlreadyExist { get; set; }
      [DataMember]
      public Int64 ExpectedKB { get; set; }
      [DataMember]
      public CoreException Error { get; set; }
      /// <summary>
      /// Holds one entry per host attempt. It must not be null, or TransferredKB fails.
      /// </summary>
      [DataMember]
      public List<CoreAnalyticDownloadHostInfo> Hosts { get; set; }

      /// <summary>
      /// Sum over the host attempts.
      /// </summary>
      public Int64 TransferredKB
      {
         // Recomputed on every read, and not a data member, so it is never serialized. For two
         // hosts with 100 and 250 KB it returns 350. An empty list gives 0, and a null Hosts
         // throws NullReferenceException.
         get
         {
            Int64 total = 0;
            foreach (var host in Hosts)
            {
               total += host.TransferredKB;
            }
            return total;
         }
      }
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
      public CoreAnalyticDownloadFileInfo()
      {
         RelativeUrl = String.Empty;
         Duration = new CoreDuration();
         Result = CoreResult.Unspecified;
         DidAlreadyExist = false;
         ExpectedKB = 0;
         Error = null;
         // Starts as an empty list so that TransferredKB returns 0 on a new record.
         Hosts = new List<CoreAnalyticDownloadHostInfo>();
      }

      /// <summary>
      /// Used by CopyEach when a download record is copied.
      /// </summary>
      public CoreAnalyticDownloadFileInfo(CoreAnalyticDownloadFileInfo other)
      {
         RelativeUrl = other.RelativeUrl;
         Duration = new CoreDuration(other.Duration);
         Result = other.Result;
         DidAlreadyExist = other.DidAlreadyExist;
         ExpectedKB = other.ExpectedKB;
         // A null Error stays null; otherwise Error, like Duration, is copied through its copy
         // constructor.
         Error = (other.Error == null) ? null : new CoreException(other.Error);
         Hosts = other.Hosts.CopyEach();
      }
      #endregion

      #region - Serialization -
      public XElement Serialize(String elementName)
      {
         XElement root = new XElement(elementName);
         // Single values go out as single elements and Hosts as a list element; Deserialize reads
         // back the same names.
         root.
            AddElement<String>("RelativeUrl", this.RelativeUrl).
            AddElement<CoreDuration>("Duration", this.Duration).
            AddElement<CoreResult>("Result", this.Result).
            AddElement<Boolean>("DidAlreadyExist", this.DidAlreadyExist).
            AddElement<Int64>("ExpectedKB", this.ExpectedKB).
            AddElement<CoreException>("Error", this.Error).
            AddList<CoreAnalyticDownloadHostInfo>("Hosts", this.Hosts);

         return root;
      }

      public void Deserialize(XElement xml)
      {
         this.RelativeUrl = xml.ParseElementAnyNS<String>("RelativeUrl");
         this.Duration = xml.ParseElementAnyNS<CoreDuration>("Duration");
         this.Result = xml.ParseElementAnyNS<CoreResult>("Result");
         this.DidAlreadyExist = xml.ParseElementAnyNS<Boolean>("DidAlreadyExist");
         this.ExpectedKB = xml.ParseElementAnyNS<Int64>("ExpectedKB");
         this.Error = xml.ParseElementAnyNS<CoreException>("Error");
         // Hosts is replaced by the parsed list, so any entries added before Deserialize are
         // discarded.
         this.Hosts = xml.ParseListAnyNS<CoreAnalyticDownloadHostInfo>("Hosts", "");
      }
      #endregion
   }
}
