using System;
using System.Collections.Generic;

namespace Dorleren.Cartography.MapUpdate.Client.Core.DataClasses
{
   /// <summary>
   /// Holds the inputs for building one image file. RelativeFilePaths starts as an empty list but
   /// can be set to null through its setter.
   /// </summary>
   internal class BuildManifestInfo
   {
      public BuildManifestInfo()
      {
         m_relativeFilePaths = new List<string>();
      }

      /// <summary>
      /// Stores the image file that will be built.
      /// </summary>
      public string ImageName { get; set; }
      /// <summary>
      /// Stores the image file's volume label.
      /// </summary>
      public string VolumeLabel { get; set; }
      /// <summary>
      /// Stores the image file's part number.
      /// </summary>
      public string PartNumber { get; set; }
      /// <summary>
      /// Stores the version of this manifest.
      /// </summary>
      public float Version { get; set; }
      /// <summary>
      /// Relative paths to files to include on the image file.
      /// </summary>
      public List<string> RelativeFilePaths
      {
         get { return m_relativeFilePaths; }
         set { m_relativeFilePaths = value; }
      }

      #region Member Variables

      private List<string> m_relativeFilePaths;

      #endregion
   }
}
