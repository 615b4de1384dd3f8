// Stand-in for the link exceptions of the C++/CLI DorlerenMode module (its native half, 017,
// cannot be built).
using System.IO;

namespace DorlerenMode
{
    /// <summary>
    /// The unit did not answer the link in time.
    /// </summary>
    public class IoLinkTimeoutException : IOException
    {
    }

    /// <summary>
    /// The unit rejected the link's authentication.
    /// </summary>
    public class IoLinkAuthenticateRejectException : IOException
    {
    }
}
