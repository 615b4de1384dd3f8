using System;
using System.Collections.Generic;
using System.Linq;

namespace Dorleren.Cartography.MapUpdate.Client.Core.ServiceWrappers
{
   /// <summary>
   /// A class for manually calling the LmuGetMapUpdate validation database service
   /// </summary>
   public class LmuGetUpdateRequest
   {
      /// <summary>
      /// Creates a LmuGetUpdateRequest.
      /// </summary>
      public LmuGetUpdateRequest()
      {
      }

      /// <summary>
      /// Creates a LmuGetUpdateRequest from a LmuServiceReference.LmuUpdateRequest.
      /// </summary>
      /// <param name="request">The generated LmuUpdateRequest.</param>
      public LmuGetUpdateRequest(LmuServiceReference.LmuUpdateRequest request)
      {
         // ToList throws when the generated request has null AdditionsPartNumbers. ClientOs and
         // ClientVersion are not copied, so they stay 0 and null.
         AdditionsPartNumbers = request.AdditionsPartNumbers.ToList();
         CurrentRegionPartNumber = request.CurrentRegionPartNumber;
         CurrentVersion = request.CurrentVersion;
         CurrentYear = request.CurrentYear;
         IsBundled = request.IsBundled;
         Language = request.Language;
         MapPartNumber = request.MapPartNumber;
         SupportsUnicode = request.SupportsUnicode;
         UnitId = request.UnitId;
         UpdateArea = request.UpdateArea;
      }

      /// <summary>
      /// Returns an LmuUpdateRequest for the LMU service.
      /// </summary>
      internal LmuServiceReference.LmuUpdateRequest Request
      {
         // The request is built once and cached, so later edits to these properties do not reach
         // the service request.
         get 
         {
            if (m_Request == null)
            {
               m_Request = new LmuServiceReference.LmuUpdateRequest();
               // The default constructor leaves AdditionsPartNumbers null, and the request then
               // carries no additions part numbers.
               m_Request.AdditionsPartNumbers = AdditionsPartNumbers == null ? null : AdditionsPartNumbers.ToArray();
               m_Request.ClientOs = ClientOs;
               m_Request.ClientVersion = ClientVersion;
               m_Request.CurrentRegionPartNumber = CurrentRegionPartNumber;
               m_Request.CurrentVersion = CurrentVersion;
               m_Request.CurrentYear = CurrentYear;
               m_Request.IsBundled = IsBundled;
               m_Request.Language = Language;
               m_Request.MapPartNumber = MapPartNumber;
               m_Request.SupportsUnicode = SupportsUnicode;
               m_Request.UnitId = UnitId;
               m_Request.UpdateArea = UpdateArea;
            }

            return m_Request; 
         }
      }

      /// <summary>
      /// List of part number for the device's additions files
      /// </summary>
      public List<string> AdditionsPartNumbers { get; set; }

      /// <summary>
      /// The OS the client is running on.
      /// </summary>
      public int ClientOs { get; set; }

      /// <summary>
      /// Version of the client app.  Should be x.y.z.w format
      /// </summary>
      public string ClientVersion { get; set; }

      /// <summary>
      /// The device's current map region part number 
      /// </summary>
      public string CurrentRegionPartNumber { get; set; }

      /// <summary>
      /// The device's current map versions  
      /// </summary>
      public int CurrentVersion { get; set; }

      /// <summary>
      /// The device's current map year
      /// </summary>
      public int CurrentYear { get; set; }

      /// <summary>
      /// Indicates whether or not the device is one of the bundled devices we sell
      /// </summary>
      public bool IsBundled { get; set; }

      /// <summary>
      /// The device's current language
      /// </summary>
      public string Language { get; set; }

      /// <summary>
      /// The device's current map part number 
      /// </summary>
      public string MapPartNumber { get; set; }

      /// <summary>
      /// Determines if the device can support UTF-8
      /// </summary>
      public bool SupportsUnicode { get; set; }

      /// <summary>
      /// The unit ID of the device
      /// </summary>
      public long UnitId { get; set; }

      /// <summary>
      /// This area is a two digit country code plus a bar and a bitmask of motorcycle, automobile, and truckHazards.
      /// Given a digit for updateArea and a digit for truck and automotive, this would break down like US|256.
      /// 256 indicates truck and auto, so 256 = 255 for truck + 1 for auto  
      /// </summary>
      public string UpdateArea { get; set; }

      private LmuServiceReference.LmuUpdateRequest m_Request;
   }
}
