using System.Collections.Generic;
using System.Linq;

namespace Dorleren.Cartography.MapUpdate.Client.Core.ServiceWrappers
{
   /// <summary>
   /// A class for storing a list of current subscriptions for a specific device
   /// </summary>
   public class LmuGetSubscriptionsResponse
   {
      /// <summary>
      /// Creates a LmuGetSubscriptionsResponse.
      /// </summary>
      public LmuGetSubscriptionsResponse()
      {
      }

      /// <summary>
      /// Creates a LmuGetSubscriptionsResponse from a LmuServiceReference.LmuSubscriptionsResponse.
      /// </summary>
      /// <param name="response">The generated LmuSubscriptionsResponse.</param>
      public LmuGetSubscriptionsResponse(LmuServiceReference.LmuSubscriptionsResponse response)
      {
         ActionCode = response.ActionCode;
         DeviceGraphicUrl = response.DeviceGraphicUrl;
         DeviceSerialNumber = response.DeviceSerialNumber;
         ErrorMessage = response.ErrorMessage;
         // A null LmuSubscriptions from the service gives an empty list.
         // A null CurrentMap still gives an LmuGetMap with default values.
         LmuSubscriptions = response.LmuSubscriptions == null ? new List<LmuGetSubscription>() : response.LmuSubscriptions.Select(x => new LmuGetSubscription() { CanInstallOnComputer = x.CanInstallOnComputer, CanInstallOnUnit = x.CanInstallOnUnit, IsBundled = x.IsBundled, CurrentMap = new LmuGetMap(x.CurrentMap), MapPartNumber = x.MapPartNumber, SubscriptionName = x.SubscriptionName, UpdateAreaCode = x.UpdateArea }).ToList();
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
      /// Url where the the graphic for the device's unit can be found
      /// </summary>
      public string DeviceGraphicUrl { get; set; }

      /// <summary>
      /// The serial number of the device that is associated with the subscriptions
      /// </summary>
      public string DeviceSerialNumber { get; set; }

      /// <summary>
      /// Indicates an error message to be returned to the client if
      /// the actionCode is not SUCCESS.  Otherwise, the error will be
      /// null.
      /// </summary>
      public string ErrorMessage { get; set; }

      /// <summary>
      /// The list of subscription object that contain information such as the description name, part number, etc
      /// </summary>
      public List<LmuGetSubscription> LmuSubscriptions { get; set; }

      #endregion
   }
}
