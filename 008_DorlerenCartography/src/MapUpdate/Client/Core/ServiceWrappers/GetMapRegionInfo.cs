using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Dorleren.Cartography.MapUpdate.Client.Core.ServiceWrappers
{
   /// <summary>
   /// Wraps one map region offered by the RMU or LMU service, and can round-trip to XML through
   /// Serialize and Deserialize. MapSize and RegionSize are kept in the service size divided by
   /// 1024, and the addition sizes are divided the same way before they are added in.
   /// </summary>
   [Serializable]
   public class GetMapRegionInfo : IDorlerenSerializable
   {
      /// <summary>
      /// Creates a GetMapRegionInfo.
      /// </summary>
      public GetMapRegionInfo()
      {
      }

      /// <summary>
      /// Creates a GetMapRegionInfo from an RMU-generated mapRegionInfo.
      /// </summary>
      /// <param name="mri">The generated mapRegionInfo.</param>
      public GetMapRegionInfo(RmuServiceReference.mapRegionInfo mri)
      {
         GraphicUrl = mri.graphicUrl;
         ManifestUrl = mri.manifestUrl;
         Md5 = mri.md5;
         PartNumber = mri.partNumber;
         RegionName = mri.regionName;
         // Integer division truncates, so a service size of 5,000,000 gives a MapSize of 4882.
         MapSize = mri.size / 1024;

         if (mri.additionsFiles != null)
         {
            // This overload keeps every addition file. The overloads that take
            // supportedAdditionsIdentifiers drop any identifier not in that list.
            AdditionsFiles = mri.additionsFiles.Select(x => new GetAdditionInfo() { Identifier = x.identifier, Md5 = x.md5, Size = x.size, UnlockCode = x.unlockCode, Url = x.url }).ToList();
         }
         else
         {
            AdditionsFiles = new List<GetAdditionInfo>();
         }

         // Addition sizes are summed and divided by 1024 like MapSize, so with MapSize 4882 and
         // two additions of 1,024,000 each, RegionSize is 6882.
         RegionSize = MapSize + AdditionsFiles.Sum(x => x.Size) / 1024;
      }
      
      /// <summary>
      /// Creates a GetMapRegionInfo from an LMU-generated MapRegionInfo.
      /// </summary>
      /// <param name="mri">The generated MapRegionInfo.</param>
      /// <param name="supportedAdditionsIdentifiers">A list of file types the application being updated supports.</param>
      public GetMapRegionInfo(LmuServiceReference.MapRegionInfo mri, List<string> supportedAdditionsIdentifiers)
      {
         GraphicUrl = mri.GraphicUrl;
         ManifestUrl = mri.ManifestUrl;
         PartNumber = mri.PartNumber;
         RegionName = mri.RegionName;
         // The LMU MapRegionInfo supplies no Md5 here, so Md5 stays null for regions built this
         // way.
         MapSize = mri.Size / 1024;

         if (mri.AdditionsFiles != null)
         {
            // Identifiers are matched with List.Contains, which is exact and case-sensitive. A
            // null supportedAdditionsIdentifiers throws here, but only when the additions are not
            // null.
            AdditionsFiles = mri.AdditionsFiles.Where(x => supportedAdditionsIdentifiers.Contains(x.Identifier)).Select(x => new GetAdditionInfo() { Identifier = x.Identifier, Md5 = x.Md5, Size = x.Size, UnlockCode = x.UnlockCode, Url = x.Url }).ToList();
         }
         else
         {
            AdditionsFiles = new List<GetAdditionInfo>();
         }
         RegionSize = MapSize + AdditionsFiles.Sum(x => x.Size) / 1024;
      }

      /// <summary>
      /// Creates a GetMapRegionInfo from an RMU-generated mapRegionInfo.
      /// </summary>
      /// <param name="mri">The generated mapRegionInfo.</param>
      /// <param name="supportedAdditionsIdentifiers">List of strings that only includes supported DataType identifiers.</param>
      public GetMapRegionInfo(RmuServiceReference.mapRegionInfo mri, List<string> supportedAdditionsIdentifiers)
      {
         GraphicUrl = mri.graphicUrl;
         ManifestUrl = mri.manifestUrl;
         Md5 = mri.md5;
         PartNumber = mri.partNumber;
         RegionName = mri.regionName;
         MapSize = mri.size / 1024;

         if (mri.additionsFiles != null)
         {
            AdditionsFiles = mri.additionsFiles.Where(x => supportedAdditionsIdentifiers.Contains(x.identifier)).Select(x => new GetAdditionInfo() { Identifier = x.identifier, Md5 = x.md5, Size = x.size, UnlockCode = x.unlockCode, Url = x.url }).ToList();
         }
         else
         {
            AdditionsFiles = new List<GetAdditionInfo>();
         }

         RegionSize = MapSize + AdditionsFiles.Sum(x => x.Size) / 1024;
      }

      /// <summary>
      /// Deserializes the xml into a GetMapRegionInfo object.  The xml should match the element that serializes into this object.
      /// </summary>
      /// <param name="xml">The xml to deserialize.  This should match the outputs from the serialize function above.</param>
      public void Deserialize(XElement xml)
      {
         // Md5 is not written by Serialize, so it comes back null after a round trip. Any missing
         // element except those read through TryParse throws NullReferenceException.
         GraphicUrl = Utilities.ElementAnyNS(xml, "GraphicUrl").Value;
         ManifestUrl = Utilities.ElementAnyNS(xml, "ManifestUrl").Value;
         PartNumber = Utilities.ElementAnyNS(xml, "PartNumber").Value;
         RegionName = Utilities.ElementAnyNS(xml, "RegionName").Value;
         int tempMapSize = 0;
         // When the value cannot be parsed, TryParse leaves 0, so a bad or empty MapSize reads
         // back as 0 and does not throw.
         int.TryParse(Utilities.ElementAnyNS(xml, "MapSize").Value, out tempMapSize);
         MapSize = tempMapSize;
         long tempRegionSize = 0;
         long.TryParse(Utilities.ElementAnyNS(xml, "RegionSize").Value, out tempRegionSize);
         RegionSize = tempRegionSize;

         // The list is replaced rather than appended to, so calling Deserialize twice does not
         // duplicate additions.
         AdditionsFiles = new List<GetAdditionInfo>();
         foreach (var element in Utilities.ElementsAnyNS(Utilities.ElementAnyNS(xml, "AdditionsFiles"), "GetAdditionInfo"))
         {
            GetAdditionInfo gai = new GetAdditionInfo();
            gai.Deserialize(element);
            AdditionsFiles.Add(gai);
         }
      }

      /// <summary>
      /// Serializes the GetMapRegionInfo object into an XML element.
      /// </summary>
      /// <param name="elementName">The element name of the returned XElement.</param>
      public XElement Serialize(string elementName)
      {
         // Element names here must stay in step with the names read in Deserialize. Renaming one
         // side breaks files that were already saved.
         return new XElement(
            elementName,
            new XElement("GraphicUrl", GraphicUrl),
            new XElement("ManifestUrl", ManifestUrl),
            new XElement("MapSize", MapSize),
            new XElement("PartNumber", PartNumber),
            new XElement("RegionName", RegionName),
            new XElement("RegionSize", RegionSize),
            new XElement("AdditionsFiles", AdditionsFiles.Select(a => new XElement(a.Serialize("GetAdditionInfo")))));
      }

      #region Properties

      /// <summary>
      /// The list of additions files associated with this map region, bootstrap, or moveable cache.
      /// </summary>
      public List<GetAdditionInfo> AdditionsFiles
      {
         get { return m_AdditionsFiles; }
         set { m_AdditionsFiles = value; }
      }

      /// <summary>
      /// Url where the the graphic for the device's unit can be found
      /// </summary>
      public string GraphicUrl { get; set; }

      /// <summary>
      /// Url where the the manifest with all needed map and image files can be found
      /// </summary>
      public string ManifestUrl { get; set; }

      /// <summary>
      /// Hash of mapUpdateUrl
      /// </summary>
      public string Md5 { get; set; }

      /// <summary>
      /// The part number of one of the mapRegions returned from the RMU service containing a part number and update area
      /// </summary>
      public string PartNumber { get; set; }

      /// <summary>
      /// The name of the mapRegions returned from the RMU service containing a part number and update area
      /// </summary>
      public string RegionName { get; set; }

      /// <summary>
      /// Size of the map.gmap file in megabytes.
      /// </summary>
      public long MapSize { get; set; }

      /// <summary>
      /// The MapSize + the size of all associated additions files.
      /// </summary>
      public long RegionSize { get; set; }

      #endregion

      #region Member Variables

      private List<GetAdditionInfo> m_AdditionsFiles = new List<GetAdditionInfo>();

      #endregion
   }
}
