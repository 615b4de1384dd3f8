/*
 * Two-way wrapper for the activation request sent to a service. The constructor copies every field
 * out of a generated service request, turning its arrays into lists. The Request property later
 * builds a service request from the wrapper's properties, turning the lists back into arrays. Only
 * the first read of Request does that conversion, and the result is cached for later reads.
 */
using System;
using System.Collections.Generic;

namespace Dorleren.Cartography.MapUpdate.Client.Core.ServiceWrappers
{
    public class MapUpdateActivatorRequest
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MapUpdateActivatorRequest"/> class.
        /// </summary>
        public MapUpdateActivatorRequest() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="MapUpdateActivatorRequest"/> class.
        /// </summary>
        /// <param name="request">The request.</param>
        public MapUpdateActivatorRequest(RmuServiceReference.mapUpdateActivatorRequest request)
        {
            // Each array is copied into a new list, so the wrapper's lists are independent of the
            // service object. A null array makes the List constructor throw ArgumentNullException.
            this.AdditionsPartNumbers = new List<string>(request.additionsPartNumbers);
            // Reads cardId's Value to get a plain long.
            this.CardId  = request.cardId.Value;
            this.ComputerUnlockCodes = new List<string>(request.computerUnlockCodes);
            // The byte array is assigned, not copied, so the wrapper and the service request share
            // the same Gma array.
            this.Gma = request.gma;
            this.IpAddress = request.ipAddress;
            this.Language = request.language;
            this.MapPartNumbers = new List<string>(request.mapPartNumbers);
            this.OsType = request.osType;
            this.OsVersion = request.osVersion;
            this.ProductKey = request.productKey;
            this.RmuVersion = request.rmuVersion;
            this.SupportsUnicode = request.supportsUnicode;
            this.UnitId = request.unitId;
            this.UnitUnlockCodes = new List<string>(request.unitUnlockCodes);
            this.UpdateClientId = request.updateClientId;
            this.Version = request.version;
            this.Year = request.year;
        }

        /// <summary>
        /// Gets or sets the additions part numbers.
        /// </summary>
        /// <value>The additions part numbers.</value>
        public List<string> AdditionsPartNumbers { get; set; }

        /// <summary>
        /// Gets or sets the card id.
        /// </summary>
        /// <value>The card id.</value>
        public long CardId { get; set; }

        /// <summary>
        /// Gets or sets the computer unlock codes.
        /// </summary>
        /// <value>The computer unlock codes.</value>
        public List<string> ComputerUnlockCodes { get; set; }

        /// <summary>
        /// Gets or sets the gma.
        /// </summary>
        /// <value>The gma.</value>
        public byte[] Gma { get; set; }

        /// <summary>
        /// Gets or sets the ip address.
        /// </summary>
        /// <value>The ip address.</value>
        public string IpAddress { get; set; }

        /// <summary>
        /// Gets or sets the language.
        /// </summary>
        /// <value>The language.</value>
        public string Language { get; set; }

        /// <summary>
        /// Gets or sets the map part numbers.
        /// </summary>
        /// <value>The map part numbers.</value>
        public List<string> MapPartNumbers { get; set; }

        /// <summary>
        /// Gets or sets the type of the os.
        /// </summary>
        /// <value>The type of the os.</value>
        public int OsType { get; set; }

        /// <summary>
        /// Gets or sets the os version.
        /// </summary>
        /// <value>The os version.</value>
        public string OsVersion { get; set; }

        /// <summary>
        /// Gets or sets the product key.
        /// </summary>
        /// <value>The product key.</value>
        public string ProductKey { get; set; }

        /// <summary>
        /// Gets or sets the RMU version.
        /// </summary>
        /// <value>The RMU version.</value>
        public double RmuVersion { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [supports unicode].
        /// </summary>
        /// <value><c>true</c> if [supports unicode]; otherwise, <c>false</c>.</value>
        public bool SupportsUnicode { get; set; }

        /// <summary>
        /// Gets or sets the unit id.
        /// </summary>
        /// <value>The unit id.</value>
        public long UnitId { get; set; }

        /// <summary>
        /// Gets or sets the unit unlock codes.
        /// </summary>
        /// <value>The unit unlock codes.</value>
        public List<string> UnitUnlockCodes { get; set; }

        /// <summary>
        /// Gets or sets the update client id.
        /// </summary>
        /// <value>The update client id.</value>
        public string UpdateClientId { get; set; }

        /// <summary>
        /// Gets or sets the version.
        /// </summary>
        /// <value>The version.</value>
        public int Version { get; set; }

        /// <summary>
        /// Gets or sets the year.
        /// </summary>
        /// <value>The year.</value>
        public int Year { get; set; }

        /// <summary>
        /// Converts the properties into a service request on the first read and caches it. ToArray
        /// takes a snapshot of each list at that moment, so later edits to the lists or other
        /// properties do not reach the returned request. Any list left null throws
        /// NullReferenceException here, for example when the parameterless constructor was used and
        /// the lists were never set.
        /// </summary>
        internal RmuServiceReference.mapUpdateActivatorRequest Request
        {
            get
            {
                if (m_Request == null)
                {
                    m_Request = new RmuServiceReference.mapUpdateActivatorRequest();
                    m_Request.additionsPartNumbers = this.AdditionsPartNumbers.ToArray();
                    m_Request.cardId = this.CardId;
                    m_Request.computerUnlockCodes = this.ComputerUnlockCodes.ToArray();
                    m_Request.gma = this.Gma;
                    m_Request.ipAddress = this.IpAddress;
                    m_Request.language = this.Language;
                    m_Request.mapPartNumbers = this.MapPartNumbers.ToArray();
                    m_Request.osType = this.OsType;
                    m_Request.osVersion = this.OsVersion;
                    m_Request.productKey = this.ProductKey;
                    m_Request.rmuVersion = this.RmuVersion;
                    m_Request.supportsUnicode = this.SupportsUnicode;
                    m_Request.unitId = this.UnitId;
                    m_Request.unitUnlockCodes = this.UnitUnlockCodes.ToArray();
                    m_Request.updateClientId = this.UpdateClientId;
                    m_Request.version = this.Version;
                    m_Request.year = this.Year;
                }

                return m_Request;
            }
        }

        private RmuServiceReference.mapUpdateActivatorRequest m_Request;
    }
}
