using System;
using System.Linq;
using System.Xml.Linq;

namespace Dorleren.Cartography.MapUpdate.Client.Core.ServiceWrappers
{
   /// <summary>
   /// Wraps the current map of one LMU subscription and round-trips to XML.
   /// </summary>
   [Serializable]
   public class LmuGetMap : IDorlerenSerializable
   {
      public LmuGetMap()
      { }

      /// <summary>
      /// Creates a LmuGetMap.
      /// </summary>
      /// <param name="map">The LmuServiceReference.LmuMap returned from GetLmuUpdates.</param>
      public LmuGetMap(LmuServiceReference.LmuMap map)
      {
         // A null map leaves every property at its default: DateUnlocked is MinValue, the ints are
         // 0 and RegionPartNumber is null.
         if (map != null)
         {
            DateUnlocked = map.DateUnlocked;
            RegionPartNumber = map.RegionPartNumber;
            Version = map.Version;
            Year = map.Year;
         }
      }

      /// <summary>
      /// Deserializes the xml into a LmuGetMap object.  The xml should match the element that serializes into this object.
      /// </summary>
      /// <param name="xml">The xml to deserialize.  This should match the outputs from the serialize function above.</param>
      public void Deserialize(XElement xml)
      {
         // A missing RegionPartNumber reads back as an empty string rather than null. A missing
         // Version or Year element still throws.
         RegionPartNumber = Utilities.ElementAnyNS(xml, "RegionPartNumber") == null ? string.Empty : Utilities.ElementAnyNS(xml, "RegionPartNumber").Value;
         int tempVersion = 0;
         int.TryParse(Utilities.ElementAnyNS(xml, "Version").Value, out tempVersion);
         Version = tempVersion;
         int tempYear = 0;
         int.TryParse(Utilities.ElementAnyNS(xml, "Year").Value, out tempYear);
         Year = tempYear;
         // A missing or unparseable DateUnlocked reads back as DateTime.MinValue.
         DateTime tempDate = DateTime.MinValue;
         XElement dateElement = Utilities.ElementAnyNS(xml, "DateUnlocked");
         if (dateElement != null)
         {
            DateTime.TryParse(dateElement.Value, out tempDate);
         }
         DateUnlocked = tempDate;
      }

      /// <summary>
      /// Serializes the LmuGetMap object into an XML element.
      /// </summary>
      /// <param name="elementName">The element name of the returned XElement.</param>
      public XElement Serialize(string elementName)
      {
         // DateUnlocked is written in XElement's XML date format, which DateTime.TryParse reads
         // back in Deserialize.
         return new XElement(
            elementName,
            new XElement("DateUnlocked", DateUnlocked),
            new XElement("RegionPartNumber", RegionPartNumber),
            new XElement("Version", Version),
            new XElement("Year", Year));
      }

      /// <summary>
      /// Returns the date the map was unlocked on 
      /// </summary>
      public DateTime DateUnlocked { get; set; }

      /// <summary>
      /// If map_id is unknown or map_id is not available, then this is the part number of the map, or null.
      /// </summary>
      public string RegionPartNumber { get; set; }

      /// <summary>
      /// Returns the version number of the map data.
      /// </summary>
      public int Version { get; set; }

      /// <summary>
      /// Returns the year of the map data.
      /// </summary>
      public int Year { get; set; }
   }
}
