using System.Collections.Generic;
using System.Linq;

namespace Dorleren.Cartography.MapUpdate.Client.Core.ServiceWrappers
{
   /// <summary>
   /// Wraps the RMU getAvailableMapUpdatesResponse. AvailableMapUpdates is null after the
   /// parameterless constructor and never null after the converting constructor.
   /// </summary>
   public class AvailableMapUpdatesResponse
   {
      /// <summary>
      /// Creates a AvailableMapUpdatesResponse.
      /// </summary>
      public AvailableMapUpdatesResponse()
      {
      }

      /// <summary>
      /// Creates a AvailableMapUpdatesResponse from an RMU-generated getAvailableMapUpdatesResponse.
      /// </summary>
      /// <param name="response">The getAvailableMapUpdatesResponse.</param>
      public AvailableMapUpdatesResponse(RmuServiceReference.getAvailableMapUpdatesResponse response)
      {
         ActionCode = response.actionCode;
         // A null mapUpdateVersions from the service becomes an empty list, so callers can
         // enumerate without a null check.
         AvailableMapUpdates = response.mapUpdateVersions != null ? response.mapUpdateVersions.Select(x => new MapUpdateVersionResponse(x)).ToList() : new List<MapUpdateVersionResponse>();
         ErrorMessage = response.errorMsg;
      }

      #region Properties

      /// <summary>
      /// An integer indicating what happened to the request.  An integer value
      /// for each action code labeled: SUCCESS, FAILURE, ERROR, TECH_CODE.
      /// SUCCESS is somewhat self-explanatory.  FAILURE indicates a failed
      /// attempt to locate data - e.g. to find a map update meeting the
      /// input critera.  ERROR indicates an unrecoverable error on the part
      /// of the remote web service, and TECH_CODE means that a tech code is
      /// required to be input for the (possibly) input updateArea.  Because
      /// some tech codes can change database results, the client should
      /// make the determination of whether or not to request additional data
      /// using the tech code.
      /// </summary>
      public int ActionCode { get; set; }

      /// <summary>
      /// The listing of available versions, including all of the files and
      /// subscription codes for each.
      /// </summary>
      public List<MapUpdateVersionResponse> AvailableMapUpdates { get; set; }

      /// <summary>
      /// Indicates an error message to be returned to the client if
      /// the actionCode is not SUCCESS.  Otherwise, the error will be
      /// null.
      /// </summary>
      public string ErrorMessage { get; set; }

      #endregion
   }
}
