using System;
using System.Collections.Generic;
using System.Linq;

namespace Dorleren.Cartography.MapUpdate.Client.Core.ServiceWrappers
{
   /// <summary>
   /// Wraps the RMU activator reply. Regions keep only the additions whose identifiers are listed
   /// in supportedDataTypeIdentifiers.
   /// </summary>
   [Serializable]
   public class MapUpdateActivatorResponse
   {
      /// <summary>
      /// Creates a mapUpdateActivatorResponse.
      /// </summary>
      public MapUpdateActivatorResponse()
      {
      }

      /// <summary>
      /// Creates a mapUpdateActivatorResponse from an RMU-generated mapUpdateActivatorResponse.
      /// </summary>
      /// <param name="mua">The mapUpdateActivatorResponse.</param>
      /// <param name="supportedDataTypeIdentifiers">List of strings that only includes supported DataType identifiers.</param>
      public MapUpdateActivatorResponse(RmuServiceReference.mapUpdateActivatorResponse mua, List<string> supportedDataTypeIdentifiers)
      {         
         ActionCode = mua.actionCode;
         AdditionsPartNumbersToRemove = mua.additionsPartNumbersToRemove != null ? mua.additionsPartNumbersToRemove.ToList() : new List<string>();
         // Each region is built with the filtering overload, so a null
         // supportedDataTypeIdentifiers throws once any region has additions.
         AllowableMapRegions = mua.allowableMapRegions == null ? new List<GetMapRegionInfo>() : mua.allowableMapRegions.Select(x => new GetMapRegionInfo(x, supportedDataTypeIdentifiers)).ToList();
         BannerUrl = mua.bannerUrl;
         CanInstallOnUnit = mua.installOnUnit;
         CanInstallOnComputer = mua.installOnComputer;
         ErrorMessage = mua.errorMsg;
         // The manifest URL is handed to Utilities.ParseFilesToRemoveXml during construction, so
         // building this object also runs that call.
         FilenamesToRemove = Utilities.ParseFilesToRemoveXml(mua.filesToRemoveManifestUrl);
         Gma = mua.gma;
         InstallOnComputerManifestUrl = mua.installOnComputerManifestUrl;
         MapPartNumberToReplace = mua.mapPartNumToReplace;
         RecommendedMapPartNumber = mua.recommendedMapPartNum;
         UnlockCode = mua.unlockCode;
      }

      #region Properties

      /// <summary>
      /// The actionCode denotes the status of the updater.  SUCCESS indicates
      /// that everything is all OK.  ERROR indicates an uncorrectable problem
      /// has occurred, and FAILURE indicates a failure to locate requested data.
      /// </summary>
      public int ActionCode { get; set; }

      /// <summary>
      /// If the user installs a China map on a device that cannot support the data, This list installs Russian additions on a device that cannot support the data, this
      /// list contains Russian additions.
      /// </summary>
      public List<string> AdditionsPartNumbersToRemove { get; set; }

      public List<GetMapRegionInfo> AllowableMapRegions { get; set; }

      /// <summary>
      /// URL to a web page for an in-app dog-house banner display.
      /// </summary>
      public string BannerUrl { get; set; }

      public bool CanInstallOnComputer { get; set; }

      public bool CanInstallOnUnit { get; set; }

      /// <summary>
      /// Error message, or null if actionCode is SUCCESS.
      /// </summary>
      public string ErrorMessage { get; set; }

      /// <summary>
      /// A list of relative file paths to remove from an existing device.
      /// </summary>
      public List<string> FilenamesToRemove { get; set; }

      /// <summary>
      /// Contains binary image information for the map update, global map only.
      /// This is an optional piece of information for generating a bundled map
      /// update object using GPImgWrapper.
      /// </summary>
      public byte[] Gma { get; set; }

      public string InstallOnComputerManifestUrl { get; set; }

      public string MapPartNumberToReplace { get; set; }

      /// <summary>
      /// The partNumber for recommendedMapRegions, with regard to bundled
      /// replacement map recommendations.
      /// </summary>
      public string RecommendedMapPartNumber { get; set; }

      public string UnlockCode { get; set; }

      #endregion
   }
}
