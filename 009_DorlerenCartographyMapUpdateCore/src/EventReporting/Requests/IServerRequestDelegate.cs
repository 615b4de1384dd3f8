/*
 * Builds a WebRequest and outputs its body bytes, then maps the HttpWebResponse to a TResult.
 */
using System.Net;

namespace Dorleren.Cartography.MapUpdate.CoreLibrary.EventReporting.Requests
{
    public interface IServerRequestDelegate<TResult>
    {
        bool HandlesNoContent { get; }

        WebRequest CreateRequest(out byte[] requestData);
        TResult TranslateResponse(HttpWebResponse webResponse);
    }
}
