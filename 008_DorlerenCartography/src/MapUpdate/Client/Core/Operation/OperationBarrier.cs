#region Using Directives

using System;

#endregion

namespace Dorleren.Cartography.MapUpdate.Client.Core.Operation
{
   /// <summary>
   /// Describes any barriers (reasons an operation cannot proceed) preventing an operation from proceeding.
   /// </summary>
   [Flags]
   public enum OperationBarrier
   {
      /// <summary>
      /// No barriers applicable
      /// </summary>
      None = 0,

      /// <summary>
      /// Download must complete before operation can proceed
      /// </summary>
      WaitingForDownload = ( 1 << 0 ),

      /// <summary>
      /// Device map building must occur before operation can proceed
      /// </summary>
      WaitingForBuild = ( 1 << 1 ),

      /// <summary>
      /// Someone must attach a device before the device operation can proceed
      /// </summary>
      WaitingForDevice = ( 1 << 2 ),

      /// <summary>
      /// The operation is waiting for someone to unlock the device
      /// </summary>
      WaitingForDeviceLock = ( 1 << 3 ),

      /// <summary>
      /// The operation is waiting for someone to provide some required input
      /// </summary>
      WaitingForUserInput = ( 1 << 4 ),

      /// <summary>
      /// The operation is waiting for the unit to be restarted
      /// </summary>
      WaitingForUserRestart = ( 1 << 5 ),

      /// <summary>
      /// The operation is waiting for one or more users to view and accept EULA's
      /// </summary>
      WaitingForUserEulas = ( 1 << 6 ),

      /// <summary>
      /// The operation is waiting for the user to clear drive space on the device
      /// </summary>
      WaitingForUserDriveSpace = ( 1 << 7 ),

      /// <summary>
      /// The operation is waiting for the user to choose which golf map gets installed.
      /// </summary>
      WaitingForUserGolfMapChoice = ( 1 << 8 ),

      /// <summary>
      /// Waiting for the user to confirm that the device has been disconnected
      /// from the computer
      /// </summary>
      WaitingForDoNotDisconnectConfirmation = ( 1 << 9 ),
      /// <summary>
      /// Barriers the client's views name; no operation sets them.
      /// </summary>
      ServiceUnavailable = ( 1 << 10 ),
      UserCancelled = ( 1 << 11 ),
      LowBattery = ( 1 << 12 ),
      NetworkUnavailable = ( 1 << 13 ),
      WaitingForUserInputOrBadNetwork = ( 1 << 14 )
   }
}
