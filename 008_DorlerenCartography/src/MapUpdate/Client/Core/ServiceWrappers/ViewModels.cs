/*
 * Wraps service request and response types in plain classes that the rest of the client uses.
 * AvailableMapUpdatesRequest copies its settings into a service request and can be built back from
 * one. GetAdditionInfo carries one addition's identity, checksum, size, unlock code and URL, and
 * can be filled from the service type or converted to and from XML.
 */
using System;
using System.Xml.Linq;
using Dorleren.Cartography.MapUpdate.Client.Core.RmuServiceReference;
using LmuServiceReference = Dorleren.Cartography.MapUpdate.Client.Core.LmuServiceReference;

namespace Dorleren.Cartography.MapUpdate.Client.Core.ServiceWrappers
{
    public class AvailableMapUpdatesRequest
    {
        private getAvailableMapUpdatesRequest m_Request;

        /// <summary>
        /// The service request is built once, on first access, from the current property values.
        /// Changes made to the properties after that are not reflected in the cached request.
        /// </summary>
        internal getAvailableMapUpdatesRequest Request
        {
            get
            {
                if (m_Request == null)
                {
                    m_Request = new getAvailableMapUpdatesRequest();
                    m_Request.clientId = ClientId;
                    m_Request.ifix = Ifix;
                    m_Request.language = Language;
                    m_Request.unitId = UnitId;
                }

                return m_Request;
            }
        }

        public String ClientId { get; set; }
        public Int64 Ifix { get; set; }
        public String Language { get; set; }
        public Int64 UnitId { get; set; }

        public AvailableMapUpdatesRequest()
        { }

        /// <summary>
        /// request.ifix must hold a value, because reading .Value on an empty nullable throws
        /// InvalidOperationException.
        /// </summary>
        public AvailableMapUpdatesRequest(getAvailableMapUpdatesRequest request)
        {
            this.ClientId = request.clientId;
            this.Ifix = request.ifix.Value;
            this.Language = request.language;
            this.UnitId = request.unitId;
        }
    }

    [Serializable]
    public class GetAdditionInfo : IDorlerenSerializable
    {
        public String Identifier { get; set; }
        public String Md5 { get; set; }
        public Int64 Size { get; set; }
        public String UnlockCode { get; set; }
        public String Url { get; set; }

        public GetAdditionInfo()
        { }

        public GetAdditionInfo(additionInfo ai)
        {
            Identifier = ai.identifier;
            Md5 = ai.md5;
            Size = ai.size;
            Url = ai.url;
            UnlockCode = ai.unlockCode;
        }

        /// <summary>
        /// Reads each field by element name, so element order in the XML does not matter. This
        /// reads the element names that Serialize writes.
        /// </summary>
        public void Deserialize(XElement xml)
        {
            Identifier = Utilities.ElementAnyNS(xml, "Identifier").Value;
            Md5 = Utilities.ElementAnyNS(xml, "Md5").Value;
            Url = Utilities.ElementAnyNS(xml, "Url").Value;
            UnlockCode = Utilities.ElementAnyNS(xml, "UnlockCode").Value;
            Int64 size;
            // Size is parsed as Int64. A value that is not a number or lies beyond Int64 range
            // leaves Size at 0.
            Int64.TryParse(Utilities.ElementAnyNS(xml, "Size").Value, out size);
            Size = size;
        }

        /// <summary>
        /// Size is written as its decimal text, which Int64.TryParse in Deserialize reads back
        /// unchanged.
        /// </summary>
        public XElement Serialize(String elementName)
        {
            return new XElement(elementName,
                new XElement("Identifier", Identifier),
                new XElement("Md5", Md5),
                new XElement("Size", Size),
                new XElement("Url", Url),
                new XElement("UnlockCode", UnlockCode));
        }
    }
}
