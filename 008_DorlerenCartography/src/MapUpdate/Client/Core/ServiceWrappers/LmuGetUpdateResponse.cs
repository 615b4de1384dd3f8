/*
 * Holds the fields of an update response in a form that can be built from the service reply or
 * from XML, and written back to XML. The copying constructor maps each field of LmuUpdateResponse
 * and turns each region into a GetMapRegionInfo using the supported data type identifiers.
 * Deserialize finds elements whatever their namespace. Serialize writes the same element names
 * that Deserialize looks for, so a serialized instance can be read back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Dorleren.Cartography.MapUpdate.Client.Core.LmuServiceReference;

namespace Dorleren.Cartography.MapUpdate.Client.Core.ServiceWrappers {
	[Serializable]
	public class LmuGetUpdateResponse : IDorlerenSerializable {

		#region Properties

		public int ActionCode { get; set; }
		public List<GetMapRegionInfo> AllowableMapRegions { get; set; }
		public string ErrorMessage { get; set; }
		public string EulaCode { get; set; }

		public string InstallOnComputerManifestUrl { get; set; }

		public LmuGetMap Map { get; set; }

		public string ProductKey { get; set; }

		public string RecommendedMapPartNumber { get; set; }

		#endregion Properties

		#region Constructors

		/// <summary>
		/// Leaves Map and AllowableMapRegions null until Deserialize fills them.
		/// </summary>
		public LmuGetUpdateResponse() { }

		public LmuGetUpdateResponse(
			LmuUpdateResponse response, List<string> supportedDataTypeIdentifiers) {
			this.ActionCode = response.ActionCode;
			// A null region list from the service becomes an empty list, so callers can always
			// enumerate it.
			this.AllowableMapRegions = response.AllowableMapRegions == null ? new List<GetMapRegionInfo>() : response.AllowableMapRegions.Select(x => new GetMapRegionInfo(x, supportedDataTypeIdentifiers)).ToList();
			this.ErrorMessage = response.ErrorMessage;
			this.EulaCode = response.EulaCode;
			this.InstallOnComputerManifestUrl = response.InstallOnComputerManifestUrl;
			this.Map = new LmuGetMap(response.Map);		//copy constructor
			this.ProductKey = response.ProductKey;
			this.RecommendedMapPartNumber = response.RecommendedMapPartNumber;
		}

		#endregion Constructors

		#region IDorlerenSerializable Members

		public void Deserialize(XElement xml) {
			var actionCode = 0;
			// TryParse leaves 0 when the text is not an integer, so "abc" gives ActionCode 0.
			int.TryParse(Utilities.ElementAnyNS(xml, "ActionCode").Value, out actionCode);
			this.ActionCode = actionCode;
			Map = new LmuGetMap();
			Map.Deserialize(Utilities.ElementAnyNS(xml, "Map"));

			this.AllowableMapRegions = new List<GetMapRegionInfo>();
			// Reads each GetMapRegionInfo child of AllowableMapRegions in document order.
			foreach (var mri in Utilities.ElementsAnyNS(Utilities.ElementAnyNS(xml, "AllowableMapRegions"), "GetMapRegionInfo")) {
				var regionInfo = new GetMapRegionInfo();
				regionInfo.Deserialize(mri);
				this.AllowableMapRegions.Add(regionInfo);
			}
			// When one of these string elements is absent, the property becomes an empty string
			// rather than null.
			this.ErrorMessage = Utilities.ElementAnyNS(xml, "ErrorMessage") == null ? string.Empty : Utilities.ElementAnyNS(xml, "ErrorMessage").Value;
			this.EulaCode = Utilities.ElementAnyNS(xml, "EulaCode") == null ? string.Empty : Utilities.ElementAnyNS(xml, "EulaCode").Value;
			this.InstallOnComputerManifestUrl = Utilities.ElementAnyNS(xml, "InstallOnComputerManifestUrl") == null ? string.Empty : Utilities.ElementAnyNS(xml, "InstallOnComputerManifestUrl").Value;
			this.ProductKey = Utilities.ElementAnyNS(xml, "ProductKey") == null ? string.Empty : Utilities.ElementAnyNS(xml, "ProductKey").Value;
			this.RecommendedMapPartNumber = Utilities.ElementAnyNS(xml, "RecommendedMapPartNumber") == null ? string.Empty : Utilities.ElementAnyNS(xml, "RecommendedMapPartNumber").Value;
		}

		public System.Xml.Linq.XElement Serialize(string elementName) {
			// Map and AllowableMapRegions are both dereferenced here, so both must be set first.
			// Map.Serialize's result goes through the XElement copy constructor.
			return new XElement(elementName,
							new XElement("ActionCode", ActionCode),
							new XElement("ErrorMessage", ErrorMessage),
							new XElement("EulaCode", EulaCode),
							new XElement("InstallOnComputerManifestUrl", InstallOnComputerManifestUrl),
							new XElement(Map.Serialize("Map")),
							new XElement("ProductKey", ProductKey),
							new XElement("RecommendedMapPartNumber", RecommendedMapPartNumber),
							new XElement("AllowableMapRegions", from a in this.AllowableMapRegions select new XElement(a.Serialize("GetMapRegionInfo"))));
		}

		#endregion IDorlerenSerializable Members
	}
}
