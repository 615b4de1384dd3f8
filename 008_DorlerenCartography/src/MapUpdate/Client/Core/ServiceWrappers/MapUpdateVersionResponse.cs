using System;

namespace Dorleren.Cartography.MapUpdate.Client.Core.ServiceWrappers
{
   /// <summary>
   /// Wraps one map update version the RMU service offers, with the status of the request that
   /// returned it.
   /// </summary>
   [Serializable]
   public class MapUpdateVersionResponse
   {
      public MapUpdateVersionResponse()
      { }

      /// <summary>
      /// Creates a MapUpdateVersionResponse from the RMU-generated mapUpdateVersionRetrieverResponse.
      /// </summary>
      /// <param name="response">The generated response; null leaves the defaults.</param>
      public MapUpdateVersionResponse(RmuServiceReference.mapUpdateVersionRetrieverResponse response)
      {
         if (response != null)
         {
            ActionCode = response.actionCode;
            ErrorMessage = response.errorMsg;
         }
      }

      /// <summary>
      /// What happened to the request (SUCCESS, FAILURE, ERROR or TECH_CODE).
      /// </summary>
      public int ActionCode { get; set; }

      /// <summary>
      /// Why the request failed, when it did.
      /// </summary>
      public string ErrorMessage { get; set; }
   }
}
