using System;
using System.Linq;

namespace Dorleren.Cartography.MapUpdate.Client.Core.ServiceWrappers
{
   /// <summary>
   /// A class for requesting an application update from the LMU service
   /// </summary>
   public class GetApplicationUpdateRequest
   {
      /// <summary>
      /// Creates a GetApplicationUpdateRequest.
      /// </summary>
      public GetApplicationUpdateRequest()
      {
      }

      /// <summary>
      /// Creates a GetApplicationUpdateRequest from an LmuServiceReference.ApplicationUpdateRequest.
      /// </summary>
      /// <param name="request">The generated ApplicationUpdateRequest.</param>
      public GetApplicationUpdateRequest(LmuServiceReference.ApplicationUpdateRequest request)
      {
         // The constructor copies four fields from the generated request and does not set
         // m_Request. Request is therefore rebuilt from these properties the first time it is
         // read.
         ApplicationName = request.ApplicationName;
         CurrentVersion = request.CurrentVersion;
         IncludeNonRequired = request.IncludeNonRequired;
         IsPc = request.IsPc;
      }

      /// <summary>
      /// Returns an ApplicationUpdateRequest for the LMU service.
      /// </summary>
      internal LmuServiceReference.ApplicationUpdateRequest Request
      {
         // The request is built once, on first read, and then cached. Property changes made after
         // the first read of Request are not reflected in it.
         get 
         {
            if (m_Request == null)
            {
               m_Request = new LmuServiceReference.ApplicationUpdateRequest();
               m_Request.ApplicationName = ApplicationName;
               m_Request.CurrentVersion = CurrentVersion;
               m_Request.IncludeNonRequired = IncludeNonRequired;
               m_Request.IsPc = IsPc;
            }

            return m_Request; 
         }
      }

      /// <summary>
      /// The type of application to check for an update for.
      /// </summary>
      public string ApplicationName { get; set; }

      /// <summary>
      /// The version of the Application name specified that is currently installed.  This is a version delimited by perior in a String, for example 4.43.0.1 
      /// </summary>
      public string CurrentVersion { get; set; }

      /// <summary>
      /// If true, will include the patches and Qas in the result
      /// </summary>
      public bool IncludeNonRequired { get; set; }

      /// <summary>
      /// True is the device is a PC, false otherwise.
      /// </summary>
      public bool IsPc { get; set; }

      private LmuServiceReference.ApplicationUpdateRequest m_Request;
   }
}
