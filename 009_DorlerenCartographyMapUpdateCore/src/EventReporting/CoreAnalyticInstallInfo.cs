/*
 * Captures the outcome of an install run for analytics. It covers timing, result and error, the
 * interrogator options shown and chosen, supported and selected install locations, free space and
 * transfer sizes in KB, and the part numbers installed, removed or left alone. The copy
 * constructor builds new duration, error and list objects from the source's instead of sharing
 * them. Serialize writes every data member, lists included, as named children of a caller-named
 * root, and Deserialize replaces each field from the same names. The average speed is computed on
 * demand and is neither a data member nor part of the XML.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Linq;
using Dorleren.Cartography.MapUpdate.GLib;
using Dorleren.Cartography.MapUpdate.GLib.Serialization;

namespace Dorleren.Cartography.MapUpdate.CoreLibrary.EventReporting
{
   [DataContract]
   public class CoreAnalyticInstallInfo : IGSerializable, IExtensibleDataObject
   {
      #region - Data Members -

      // Common
      [DataMember]
      public CoreDuration Duration { get; set; }
      [DataMember]
      public CoreResult Result { get; set; }
      [DataMember]
      public CoreException Error { get; set; }

      // Interrogators
      [DataMember]
      public CoreInterrogatorOptions InterrogatorOptionsShown { get; set; }
      [DataMember]
      public CoreInterrogatorOptions InterrogatorOptionSelected { get; set; }
      [DataMember]
      public CoreInstallLocations SupportedInstallLocations { get; set; }
      [DataMember]
      public CoreInstallLocations SelectedInstallLocations { get; set; }
      [DataMember] 
      public bool IsSdInstall { get; set; }

      // File Management
      [DataMember]
      public Int64 PreInstallFreeKB { get; set; }
      [DataMember]
      public Int64 PostInstallFreeKB { get; set; }
      [DataMember] 
      public Int64 TransferredKB { get; set; }
      [DataMember]
      public Int64 RemovedFilesKB { get; set; }
      /// <summary>
      /// Computes the rate as TransferredKB divided by the seconds between Duration.TimeStarted and
      /// TimeEnded; for example, 5120 KB over 10 s gives 512. The division is done in double, so a
      /// zero-length duration gives infinity, or NaN when TransferredKB is also zero. An end time
      /// before the start time gives a negative rate.
      /// </summary>
      public Double AverageSpeedKBps
      {
         get
         {
            TimeSpan t = this.Duration.TimeEnded.Subtract(this.Duration.TimeStarted);
            return this.TransferredKB / t.TotalSeconds;
         }
      }
      
      // Synthetic Map
      [DataMember] 
      public List<String> InstalledPartNumbers { get; set; }
      [DataMember]
      public List<String> RemovedPartNumbers { get; set; }
      [DataMember] 
      public List<String> UnaffectedPartNumbers { get; set; }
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
      /// Enums start at None or Unspecified, sizes start at zero and the three part-number lists
      /// start empty rather than null. Error starts null.
      /// </summary>
      public CoreAnalyticInstallInfo()
      {
         Duration = new CoreDuration();
         Result = CoreResult.Unspecified;
         Error = null;
         InterrogatorOptionsShown = CoreInterrogatorOptions.None;
         InterrogatorOptionSelected = CoreInterrogatorOptions.None;
         SupportedInstallLocations = CoreInstallLocations.None;
         SelectedInstallLocations = CoreInstallLocations.None;
         IsSdInstall = false;
         PreInstallFreeKB = 0;
         PostInstallFreeKB = 0;
         TransferredKB = 0;
         RemovedFilesKB = 0;
         InstalledPartNumbers = new List<String>();
         RemovedPartNumbers = new List<String>();
         UnaffectedPartNumbers = new List<String>();
      }

      /// <summary>
      /// Reads other and its three lists directly, so other and each of its lists must be non-null.
      /// </summary>
      public CoreAnalyticInstallInfo(CoreAnalyticInstallInfo other)
      {
         // Built as a new CoreDuration from the source's, so changing one instance's timing does
         // not go through a shared object.
         Duration = new CoreDuration(other.Duration);
         Result = other.Result;
         // Tested for null first so the CoreException copy constructor is only called with an
         // actual error; a null error stays null.
         Error = (other.Error == null) ? null : new CoreException(other.Error);
         InterrogatorOptionsShown = other.InterrogatorOptionsShown;
         InterrogatorOptionSelected = other.InterrogatorOptionSelected;
         SupportedInstallLocations = other.SupportedInstallLocations;
         SelectedInstallLocations = other.SelectedInstallLocations;
         IsSdInstall = other.IsSdInstall;
         PreInstallFreeKB = other.PreInstallFreeKB;
         PostInstallFreeKB = other.PostInstallFreeKB;
         TransferredKB = other.TransferredKB;
         RemovedFilesKB = other.RemovedFilesKB;
         // Each copy is a new list holding the same strings, so adding or removing part numbers on
         // either instance leaves the other's lists unchanged.
         InstalledPartNumbers = new List<String>(other.InstalledPartNumbers);
         RemovedPartNumbers = new List<String>(other.RemovedPartNumbers);
         UnaffectedPartNumbers = new List<String>(other.UnaffectedPartNumbers);
      }

      #endregion

      #region - Serialization -
      /// <summary>
      /// Writes fields in declaration order, ending with the three lists through AddList.
      /// AverageSpeedKBps is left out because it is recomputed from Duration and TransferredKB.
      /// </summary>
      public XElement Serialize(String elementName)
      {
         XElement root = new XElement(elementName);
         root.
            AddElement<CoreDuration>("Duration", this.Duration).
            AddElement<CoreResult>("Result", this.Result).
            AddElement<CoreException>("Error", this.Error).
            AddElement<CoreInterrogatorOptions>("InterrogatorOptionsShown", this.InterrogatorOptionsShown).
            AddElement<CoreInterrogatorOptions>("InterrogatorOptionSelected", this.InterrogatorOptionSelected).
            AddElement<CoreInstallLocations>("SupportedInstallLocations", this.SupportedInstallLocations).
            AddElement<CoreInstallLocations>("SelectedInstallLocations", this.SelectedInstallLocations).
            AddElement<Boolean>("IsSdInstall", this.IsSdInstall).
            AddElement<Int64>("PreInstallFreeKB", this.PreInstallFreeKB).
            AddElement<Int64>("PostInstallFreeKB", this.PostInstallFreeKB).
            AddElement<Int64>("TransferredKB", this.TransferredKB).
            AddElement<Int64>("RemovedFilesKB", this.RemovedFilesKB).
            AddList<String>("InstalledPartNumbers", this.InstalledPartNumbers).
            AddList<String>("RemovedPartNumbers", this.RemovedPartNumbers).
            AddList<String>("UnaffectedPartNumbers", this.UnaffectedPartNumbers);

         return root;
      }

      public void Deserialize(XElement xml)
      {
         // Duration is replaced by the parsed object rather than filled in place, so a reference
         // held to the old CoreDuration no longer reflects this instance.
         this.Duration = xml.ParseElementAnyNS<CoreDuration>("Duration");
         this.Result = xml.ParseElementAnyNS<CoreResult>("Result");
         this.Error = xml.ParseElementAnyNS<CoreException>("Error");
         this.InterrogatorOptionsShown = xml.ParseElementAnyNS<CoreInterrogatorOptions>("InterrogatorOptionsShown");
         this.InterrogatorOptionSelected = xml.ParseElementAnyNS<CoreInterrogatorOptions>("InterrogatorOptionSelected");
         this.SupportedInstallLocations = xml.ParseElementAnyNS<CoreInstallLocations>("SupportedInstallLocations");
         this.SelectedInstallLocations = xml.ParseElementAnyNS<CoreInstallLocations>("SelectedInstallLocations");
         this.IsSdInstall = xml.ParseElementAnyNS<Boolean>("IsSdInstall");
         this.PreInstallFreeKB = xml.ParseElementAnyNS<Int64>("PreInstallFreeKB");
         this.PostInstallFreeKB = xml.ParseElementAnyNS<Int64>("PostInstallFreeKB");
         this.TransferredKB = xml.ParseElementAnyNS<Int64>("TransferredKB");
         this.RemovedFilesKB = xml.ParseElementAnyNS<Int64>("RemovedFilesKB");
         // The three part-number lists are replaced wholesale by the lists ParseListAnyNS returns;
         // any list obtained before this call stays detached.
         this.InstalledPartNumbers = xml.ParseListAnyNS<String>("InstalledPartNumbers", "");
         this.RemovedPartNumbers = xml.ParseListAnyNS<String>("RemovedPartNumbers", "");
         this.UnaffectedPartNumbers = xml.ParseListAnyNS<String>("UnaffectedPartNumbers", "");
      }
      #endregion
   }
}
