namespace Dorleren.Cartography.MapUpdate.Device.IO
{
    /// <summary>
    /// Reports progress over a batch of transfers: the bytes of finished items plus the bytes sent
    /// so far of the current item, against one total.
    /// </summary>
    public class ProgressTransporter
    {
        private readonly ProgressDelegate m_progressDelegate;
        private readonly object m_lock = new object();
        private long m_total;
        private long m_cumulative;

        /// <summary>
        /// The delegate may be null; nothing is reported then.
        /// </summary>
        public ProgressTransporter(ProgressDelegate progressDelegate, long total)
        {
            m_progressDelegate = progressDelegate;
            m_total = total;
        }

        public bool HasDelegate
        {
            get { return m_progressDelegate != null; }
        }

        /// <summary>
        /// Marks an item of the given size as finished and reports the new overall count.
        /// </summary>
        public void IncreaseCumulative(long bytes)
        {
            long sent;
            lock (m_lock)
            {
                m_cumulative += bytes;
                sent = m_cumulative;
            }
            Notify(sent);
        }

        /// <summary>
        /// Reports the bytes sent so far of the current item, on top of the finished items.
        /// </summary>
        public void NotifyPartialProgress(long bytes)
        {
            long sent;
            lock (m_lock)
            {
                sent = m_cumulative + bytes;
            }
            Notify(sent);
        }

        /// <summary>
        /// Sets the total once it becomes known, e.g. from a download's transfer status.
        /// </summary>
        public void ChangeTotal(long total)
        {
            lock (m_lock)
            {
                m_total = total;
            }
        }

        private void Notify(long sent)
        {
            if (m_progressDelegate != null)
            {
                m_progressDelegate(sent, m_total);
            }
        }
    }
}
