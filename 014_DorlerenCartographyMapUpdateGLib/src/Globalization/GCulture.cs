using System.Globalization;
using System.Linq;
using System.Threading;

namespace Dorleren.Cartography.MapUpdate.GLib.Globalization {
    /// <summary>
    /// Reads the culture on a fresh thread, because the calling thread may keep a culture that
    /// differs from the OS setting.
    /// </summary>
    public class GCulture {

        /// <summary>
        /// Gets the latest current culture from the OS
        /// </summary>
        public static CultureInfo GetCurrentCulture() {
            // CurrentCulture may cause the thread to cache the value internally, so we need to clear out our cache first
            Thread.CurrentThread.CurrentCulture.ClearCachedData();

            ParameterizedThreadStart threadStart = s => ((CultureThreadState)s).Culture = Thread.CurrentThread.CurrentCulture;
            var cultureThread = new Thread(threadStart);

            var cultureThreadState = new CultureThreadState();

            cultureThread.Start(cultureThreadState);
            // Join blocks until the new thread has stored its culture, so the returned value is
            // set.
            cultureThread.Join();

            return cultureThreadState.Culture;
        }

        private class CultureThreadState {
            public CultureInfo Culture { get; set; }
        }
    }
}
