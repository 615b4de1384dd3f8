using System;
using Dorleren.Cartography.MapUpdate.CoreLibrary;
using Dorleren.Cartography.MapUpdate.GLib.Collections;
using Dorleren.Cartography.MapUpdate.GLib.Logging;

namespace Dorleren.Cartography.MapUpdate.Client.Core.Operation
{
    /// <summary>
    /// Tracks transferred and total KB and derives percent complete, an averaged KB/sec rate and
    /// minutes remaining. Every change to either total adds a new speed sample.
    /// </summary>
    public class TransferRateCalculator
    {
        private const int TimeRemainingDelay = 10; // (seconds)
        private const long MinimumSizeForHistoricalRateKB = 5000; // Required minimum amount to transfer in KB
        private DateTime m_startTime;
        private DateTime m_previousCalculationTime;
        private long m_previousTransferredKB;
        private readonly SampleBuffer m_speedBuffer;
        private long m_totalSize;
        private long m_totalTransferred;

        public TransferRateCalculator()
        {
            m_startTime = DateTime.MinValue;
            // The buffer must exist before Reset, which clears it and can add a sample through the
            // property setters.
            m_speedBuffer = new SampleBuffer();
            Reset();
        }

        /// <summary>
        /// Average transfer rate (KB/sec)
        /// </summary>
        public double TransferRate
        {
            get { return m_speedBuffer.Average; }
        }

        /// <summary>
        /// Percent complete, 0-100 inclusive
        /// </summary>
        public double PercentComplete { get; private set; }

        /// <summary>
        /// Time remaining in (minutes)
        /// </summary>
        public long TimeRemaining { get; private set; }

        /// <summary>
        /// Total size of all files in KB
        /// </summary>
        public long TotalSize
        {
            get { return m_totalSize; }
            set
            {
                // Recalculates only on an actual change, so setting the same size again adds no
                // sample. A size change adds a sample with no new KB, which counts as a speed of
                // zero.
                if (value != m_totalSize)
                {
                    m_totalSize = value;
                    Calculate();
                }
            }
        }

        /// <summary>
        /// Total amount transferred in KB
        /// </summary>
        public long TotalTransferred
        {
            get { return m_totalTransferred; }
            set
            {
                // Each change adds one speed sample. Repeating the same value adds none.
                if (value != m_totalTransferred)
                {
                    m_totalTransferred = value;
                    Calculate();
                }
            }
        }

        /// <summary>
        /// Calculates the Time Remaining in minutes (rounded up to nearest minute).
        /// </summary>
        /// <param name="totalKB">Total number of KB for the download.</param>
        /// <param name="transferredKB">Total amount transferred in KB.</param>
        /// <param name="rate">The current transfer rate in KB/sec.</param>
        /// <returns>The time remaining rounded up to the nearest minute.</returns>
        public static long CalculateTimeRemaining(long totalKB, long transferredKB, double rate)
        {
            // A zero or negative rate reports 0 minutes rather than an estimate.
            if (rate <= 0)
            {
                return 0;
            }

            // Example: 10000 KB total and 4000 done at 50 KB/sec is 120 s, or 2 minutes. 121 s
            // gives 3.
            long calculatedRemainingSeconds = CalculateTimeRemainingSeconds(totalKB, transferredKB, rate);

            // Always round up
            return Convert.ToInt64(Math.Ceiling(calculatedRemainingSeconds / 60.0));
        }

        /// <summary>
        /// Calculates the Time Remaining in seconds (rounded down to the nearest second)
        /// </summary>
        /// <param name="totalKB">Total number of KB for the download.</param>
        /// <param name="transferredKB">Total amount transferred in KB.</param>
        /// <param name="rate">The current transfer rate in KB/sec.</param>
        /// <returns>The time remaining rounded down tot the nearest second </returns>
        public static long CalculateTimeRemainingSeconds(long totalKB, long transferredKB, double rate)
        {
            if (rate <= 0)
            {
                return 0;
            }

            if (transferredKB > totalKB)
            {
                // Only logged. The difference is clamped to zero below, so the result is 0
                // seconds.
                GLog.Warning("OQP: Transferred KB larger than total KB.");
            }

            try
            {
                // NOTE: Guard against negative TotalKb values.
                long diffKB = Math.Max(0, totalKB - transferredKB);
                // Example: 6000 KB left at 45 KB/sec is 133.3, truncated to 133.
                double calculatedTime = Math.Truncate(diffKB / rate);

                // Capped at 99999 seconds (about 27.8 hours), so a tiny rate cannot produce an
                // unbounded estimate.
                return Convert.ToInt64(Math.Min(calculatedTime, 99999));
            }
            catch (OverflowException e)
            {
                // A NaN rate passes the check above and yields NaN, which Convert.ToInt64 rejects
                // with OverflowException. The result is then the same 99999 cap.
                GLog.Verbose("Overflow calculating seconds remaining. Exception: {0}", e);

                // Guard against overflow from DivideByZero exception. A transfer rate of zero is possible if
                // the device was unplugged without the transfer armatures noticing and doesn't realize the
                // device has been removed.
                return 99999;
            }
        }

        /// <summary>
        /// Resets all of the transfer state
        /// </summary>
        public void Reset()
        {
            m_startTime = DateTime.MinValue;
            m_previousCalculationTime = DateTime.MaxValue;
            m_previousTransferredKB = 0;
            m_speedBuffer.Clear();
            TimeRemaining = 0;
            TotalTransferred = 0;
            TotalSize = 0;
            PercentComplete = 0;
        }

        /// <summary>
        /// Saves the Historical transfer rate for this device, computed from the TotalTransferred and TransferRate.
        /// The save does nothing if the TotalTransferred is less than 5MB.
        /// </summary>
        /// <param name="service">CoreService, used to set the transfer rate</param>
        /// <param name="unitId">Unit ID of the device for which to set the transfer rate</param>
        public void SaveHistoricalTransferRate(CoreService service, long unitId)
        {
            // Ignore saving the historical transfer rate on transfers with little data.
            if (TotalTransferred < MinimumSizeForHistoricalRateKB)
            {
                return;
            }

            // NOTE: This is just a best effort and the delta update will be more accurate than the transfers will be
            // after the first transfers.
            try
            {
                service.SetDeviceHistoricalTransferRate(unitId, TransferRate);
            }
            catch (CoreException e)
            {
                // Only CoreException is logged and swallowed. Any other exception reaches the
                // caller.
                GLog.Error(e);
            }
        }

        /// <summary>
        /// Re calculates the TransferRate and and TimeRemaining
        /// </summary>
        private void Calculate()
        {
            // Calculate the KB/sec
            DateTime now = DateTime.UtcNow;
            long newTotKB = TotalTransferred;
            double deltaTotalData = newTotKB - m_previousTransferredKB;
            double deltaTotalTime = now.Subtract(m_previousCalculationTime).TotalSeconds;
            // A zero interval divides by 1 instead, so the sample equals the raw KB delta.
            // Example: 512 KB over 2 s is 256 KB/sec.
            double speed = deltaTotalData / (deltaTotalTime == 0 ? 1 : deltaTotalTime);

            //  Save this speed sample
            m_speedBuffer.AddSample(speed);

            //Save the previous values.
            m_previousTransferredKB = newTotKB;
            m_previousCalculationTime = now;

            // how long has this Transfer been going on?
            TimeSpan timeSinceStart = DateTime.Now - m_startTime;

            // calculate the remaining time once every so often
            // to smooth out the values displayed in the UI
            if (TransferRate > 0 && timeSinceStart.TotalSeconds > TimeRemainingDelay)
            {
                // Left unchanged while the averaged rate is not positive, so the last estimate
                // stays displayed.
                TimeRemaining = CalculateTimeRemaining(TotalSize, TotalTransferred, TransferRate);
            }

            // With no total size the percentage keeps its last value instead of dividing by zero.
            if (TotalSize > 0)
            {
                PercentComplete = ((double) TotalTransferred / TotalSize) * 100;
            }
        }
    }
}
