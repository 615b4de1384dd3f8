using System;

namespace Dorleren.Cartography.MapUpdate.Client.Core.ServiceWrappers
{
   /// <summary>
   /// One map subscription of a device, as LmuGetSubscriptionsResponse lists them.
   /// </summary>
   [Serializable]
   public class LmuGetSubscription
   {
      /// <summary>
      /// Whether the subscription's maps may be installed on the computer.
      /// </summary>
      public bool CanInstallOnComputer { get; set; }

      /// <summary>
      /// Whether the subscription's maps may be installed on the device.
      /// </summary>
      public bool CanInstallOnUnit { get; set; }

      /// <summary>
      /// Whether the subscription came with the device.
      /// </summary>
      public bool IsBundled { get; set; }

      /// <summary>
      /// The map of the subscription that the device has now.
      /// </summary>
      public LmuGetMap CurrentMap { get; set; }

      /// <summary>
      /// Part number of the subscription's map.
      /// </summary>
      public string MapPartNumber { get; set; }

      /// <summary>
      /// Display name of the subscription.
      /// </summary>
      public string SubscriptionName { get; set; }

      /// <summary>
      /// Code of the area the subscription's updates cover.
      /// </summary>
      public string UpdateAreaCode { get; set; }
   }
}
