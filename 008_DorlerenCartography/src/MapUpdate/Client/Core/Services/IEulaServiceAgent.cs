namespace Dorleren.Cartography.MapUpdate.Client.Core.Services
{
   #region Using Directives

   using System.Collections.Generic;

   #endregion

   /// <summary>
   /// Defines the members that must be implemented by the EULA setter.
   /// </summary>
   public interface IEulaServiceAgent
   {
      /// <summary>
      /// Return a set of eulas that are not in the provided set.
      /// </summary>
      /// <param name="eulas">The set to diff against.</param>
      /// <returns>Those eulas which are not in the provided set.</returns>
      IEnumerable<string> GetNewEulas( IEnumerable<string> eulas );

      /// <summary>
      /// Let the server know that the user has agreed to the provided set of eulas.
      /// </summary>
      void AcceptEulas( IEnumerable<string> eulas );

      /// <summary>
      /// Downloads the eulas.
      /// </summary>
      /// <param name="urls">The URLs.</param>
      /// <returns>List of downloaded eula file paths.</returns>
      List<string> DownloadEulas( List<string> urls );
   }
}
