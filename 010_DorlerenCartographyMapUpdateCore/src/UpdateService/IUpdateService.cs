/*
 * Declares the WCF operations the update service exposes to clients. Query operations return
 * `Task<object>` and the setters return `object` synchronously. All requests and replies are typed
 * as `object`, and calls back to the client go through a separate callback contract.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Web;
using System.Threading.Tasks;

namespace Dorleren.Cartography.MapUpdate.CoreService.UpdateService
{
    /// <summary>
    /// No sessions are allowed, so each call is handled on its own, and any callbacks use the
    /// `IUpdateServiceCallbacks` contract.
    /// </summary>
    [ServiceContract(
        CallbackContract = typeof(IUpdateServiceCallbacks),
        SessionMode = SessionMode.NotAllowed)]
    // CLS Compliant TaskAsync methods require the return type to correspond to
    // compliant types
    [CLSCompliant(true)]
    internal interface IUpdateService
    {
        /// <exclude/>
        Task<object> GetMapUpdatesAsync(object mapUpdatesRequest);
        /// <exclude/>
        Task<object> GetMapReinstallsAsync(object mapUpdateReinstallRequest);
        /// <exclude/>
        Task<object> GetSoftwareUpdatesAsync(object softwareUpdatesRequest);
        /// <exclude/>
        Task<object> GetGarageContentAsync(object garageContentRequest);

        /// <exclude/>
        object SetAutoDownload(object autoDownloadRequest);
        /// <exclude/>
        object SetUpdateComplete(object setUpdateCompleteRequest);
        /// <exclude/>
        object ClearCompletedUpdates(object clearCompletedUpdatesRequest);
    }
}
