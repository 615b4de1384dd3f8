/*
 * Records how the build stage of an update went: how long it took, its result, an error if one
 * occurred, and whether the output already existed. It serializes two ways, as a WCF data contract
 * and as XML through Serialize and Deserialize. The copy constructor gives the copy its own nested
 * objects.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Linq;
using Dorleren.Cartography.MapUpdate.GLib;
using Dorleren.Cartography.MapUpdate.GLib.Serialization;

namespace Dorleren.Cartography.MapUpdate.CoreLibrary.EventReporting
{
   /// <summary>
   /// Analytics record for the build stage of an update: timing, outcome and whether the image
   /// was already built.
   /// </summary>
   [DataContract]
   public class CoreAnalyticBuildInfo : IGSerializable, IExtensibleDataObject
   {
      #region - Data Members -
      [DataMember]
      public CoreDuration Duration { get; set; }
      [DataMember]
      public CoreResult Result { get; set; }
      [DataMember]
      public CoreException Error { get; set; }
      [DataMember]
      public bool DidAlreadyExist { get; set; }
      #endregion

      #region - Extension Data Members -
      /// <summary>
      /// DataContractSerializer stores here any members it does not recognize, so they survive
      /// reading the record and writing it back.
      /// </summary>
      private ExtensionDataObject m_extensionDataObjectValue;
      public ExtensionDataObject ExtensionData
      {
         set { this.m_extensionDataObjectValue = value; }
         get { return this.m_extensionDataObjectValue; }
      }
      #endregion

      #region - Constructors -
      public CoreAnalyticBuildInfo()
      {
         // Duration starts as a fresh object, and Error stays null until an error is recorded.
         Duration = new CoreDuration();
         Result = CoreResult.Unspecified;
         Error = null;
         DidAlreadyExist = false;
      }

      public CoreAnalyticBuildInfo(CoreAnalyticBuildInfo other)
      {
         // Duration and Error are copied through their copy constructors instead of being shared;
         // a null Error stays null.
         Duration = new CoreDuration(other.Duration);
         Result = other.Result;
         Error = (other.Error == null) ? null : new CoreException(other.Error);
         DidAlreadyExist = other.DidAlreadyExist;
      }
      #endregion

      #region - Serialization -
      public XElement Serialize(String elementName)
      {
         XElement root = new XElement(elementName);
         root.
            AddElement<CoreDuration>("Duration", this.Duration).
            AddElement<CoreResult>("Result", this.Result).
            AddElement<CoreException>("Error", this.Error).
            AddElement<Boolean>("DidAlreadyExist", this.DidAlreadyExist);

         return root;
      }

      public void Deserialize(XElement xml)
      {
         // Every field is replaced from the element names that Serialize writes.
         this.Duration = xml.ParseElementAnyNS<CoreDuration>("Duration");
         this.Result = xml.ParseElementAnyNS<CoreResult>("Result");
         this.Error = xml.ParseElementAnyNS<CoreException>("Error");
         this.DidAlreadyExist = xml.ParseElementAnyNS<Boolean>("DidAlreadyExist");
      }
      #endregion
   }
}
