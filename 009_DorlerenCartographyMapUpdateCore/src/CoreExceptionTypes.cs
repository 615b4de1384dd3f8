/*
 * Gives fixed exception-type names for core failures such as authentication, download, build,
 * activity-tracker conflict and lack of space, each returned by a static read-only property so
 * callers share one spelling.
 */
using System;

namespace Dorleren.Cartography.MapUpdate.CoreLibrary
{
   public class CoreExceptionTypes
   {
      public static String AuthenticationFailed 
      { 
         get { return "CoreAuthenticationFailedException"; } 
      }

      public static String DownloadFailed 
      { 
         get { return "CoreDownloadFailedException"; } 
      }

      public static String BuildFailed 
      { 
         get { return "CoreBuildFailedException"; } 
      }

      public static String ActivityTrackerConflict
      {
         get { return "ActivityTrackerConflictException"; }
      }

      public static String NotEnoughSpace
      {
         get { return "NotEnoughSpaceException"; }
      }
   }
}
