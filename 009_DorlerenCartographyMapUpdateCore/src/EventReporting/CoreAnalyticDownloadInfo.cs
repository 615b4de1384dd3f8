/*
 * Collects the analytics for a whole download stage: its own timing, outcome and error, whether it
 * began in the background, the size expected up front, and one entry per file. TransferredKB is
 * not stored; it is summed from the file entries on every read, so it always agrees with Files.
 * Because it is not a data member it is neither serialized nor copied, and only the members marked
 * as data members travel between processes.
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
   /// Analytics record for the download stage of an update: timing, outcome, sizes and one entry
   /// per file.
   /// </summary>
   [DataContract]
   public class CoreAnalyticDownloadInfo : IGSerializable, IExtensibleDataObject
   {
      #region - Data Members -
      [DataMember]
      public CoreDuration Duration { get; set; }
      [DataMember]
      public CoreResult Result { get; set; }
      [DataMember]
      public CoreException Error { get; set; }
      [DataMember]
      public bool WasInitiatedAsBackground { get; set; }
      [DataMember]
      public Int64 ExpectedKB { get; set; }
      [DataMember]
      public List<CoreAnalyticDownloadFileInfo> Files { get; set; }

      /// <summary>
      /// Sum over the files.
      /// </summary>
      public Int64 TransferredKB
      {
         // Adds up the file entries on each call; e.g. files that moved 120 KB and 30 KB give 150,
         // and an empty list gives 0. Files must not be null, since the loop reads it directly.
         get
         {
            Int64 total = 0;
            foreach (var file in Files)
            {
               total += file.TransferredKB;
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
      public CoreAnalyticDownloadInfo()
      {
         Duration = new CoreDuration();
         Result = CoreResult.Unspecified;
         Error = null;
         WasInitiatedAsBackground = false;
         ExpectedKB = 0;
         // Starting with an empty list lets TransferredKB and Serialize work on a record that has
         // no files yet.
         Files = new List<CoreAnalyticDownloadFileInfo>();
      }

      public CoreAnalyticDownloadInfo(CoreAnalyticDownloadInfo other)
      {
         Duration = new CoreDuration(other.Duration);
         Result = other.Result;
         Error = (other.Error == null) ? null : new CoreException(other.Error);
         WasInitiatedAsBackground = other.WasInitiatedAsBackground;
         ExpectedKB = other.ExpectedKB;
         // The file list goes through CopyEach rather than sharing the source's list reference, so
         // adding entries to the copy does not change the source.
         Files = other.Files.CopyEach();
      }
      #endregion

      #region - Serialization -
      public XElement Serialize(String elementName)
      {
         XElement root = new XElement(elementName);
         // TransferredKB is left out because it is derived; it is rebuilt from Files after
         // reading.
         root.
            AddElement<CoreDuration>("Duration", this.Duration).
            AddElement<CoreResult>("Result", this.Result).
            AddElement<CoreException>("Error", this.Error).
            AddElement<Boolean>("WasInitiatedAsBackground", this.WasInitiatedAsBackground).
            AddElement<Int64>("ExpectedKB", this.ExpectedKB).
            AddList<CoreAnalyticDownloadFileInfo>("Files", this.Files);

         return root;
      }

      public void Deserialize(XElement xml)
      {
         this.Duration = xml.ParseElementAnyNS<CoreDuration>("Duration");
         this.Result = xml.ParseElementAnyNS<CoreResult>("Result");
         this.Error = xml.ParseElementAnyNS<CoreException>("Error");
         this.WasInitiatedAsBackground = xml.ParseElementAnyNS<Boolean>("WasInitiatedAsBackground");
         this.ExpectedKB = xml.ParseElementAnyNS<Int64>("ExpectedKB");
         // Files is read back from the list element that AddList wrote in Serialize.
         this.Files = xml.ParseListAnyNS<CoreAnalyticDownloadFileInfo>("Files", "");
      }
      #endregion
   }
}
