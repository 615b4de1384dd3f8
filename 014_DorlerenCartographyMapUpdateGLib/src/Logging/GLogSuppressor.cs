/*
 * Pushes GLogLevel.Progress onto the log's thresholds when built and pops it on the first Dispose
 * only. A second Dispose therefore cannot pop a level that some other code pushed.
 */
using System;

namespace Dorleren.Cartography.MapUpdate.GLib.Logging
{
    /// <summary>
    /// Mutes the log (GLog.Writer) from construction until Dispose.
    /// </summary>
    public sealed class GLogSuppressor : IDisposable
    {
        private bool m_disposed;

        public GLogSuppressor()
        {
            GLog.PushThreshold(GLogLevel.Progress);
        }

        public void Dispose()
        {
            if (m_disposed)
            {
                return;
            }

            m_disposed = true;
            GLog.PopThreshold();
        }
    }
}
