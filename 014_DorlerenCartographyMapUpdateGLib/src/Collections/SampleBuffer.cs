/*
 * Keeps the most recent samples up to a capacity, 60 by default, and reports their average,
 * minimum and maximum, each 0 when the buffer is empty. Every access goes through one
 * reader-writer lock. Adding a sample or changing Capacity drops the oldest samples until the
 * count fits.
 */
using Dorleren.Cartography.MapUpdate.GLib.Extensions;
using System.Collections.Generic;
using System.Threading;
using System.Linq;

namespace Dorleren.Cartography.MapUpdate.GLib.Collections {
    public class SampleBuffer {
        public static readonly int DefaultCapacity = 60;

        /// <summary>
        /// Recursion is allowed because TrimBuffer takes the write lock again from callers that
        /// already hold it, and inside it reads Capacity, which takes the read lock.
        /// </summary>
        private readonly ReaderWriterLockSlim m_lock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);

        private Queue<double> m_buffer = new Queue<double>();
        private int m_capacity = DefaultCapacity;

        public int Capacity {
            get {
                using (m_lock.EnterAndHoldReadLock()) {
                    return m_capacity;
                }
            }
            set {
                using (m_lock.EnterAndHoldWriteLock()) {
                    m_capacity = value;
                    TrimBuffer();
                }
            }
        }

        public double Average {
            get {
                using (m_lock.EnterAndHoldReadLock()) {
                    return m_buffer.Any() ? m_buffer.Average() : 0;
                }
            }
        }

        public double Minimum {
            get {
                using (m_lock.EnterAndHoldReadLock()) {
                    return m_buffer.Any() ? m_buffer.Min() : 0;
                }
            }
        }

        public double Maximum {
            get {
                using (m_lock.EnterAndHoldReadLock()) {
                    return m_buffer.Any() ? m_buffer.Max() : 0;
                }
            }
        }

        public SampleBuffer() {}

        public SampleBuffer(int capacity) {
            using (m_lock.EnterAndHoldWriteLock()) {
                // Only sets the capacity; no trimming is needed because the buffer is still empty.
                m_capacity = capacity;
            }
        }

        public void AddSample(double sample) {
            using (m_lock.EnterAndHoldWriteLock()) {
                m_buffer.Enqueue(sample);
                TrimBuffer();
            }
        }

        public void Clear() {
            using (m_lock.EnterAndHoldWriteLock()) {
                m_buffer.Clear();
            }
        }

        private void TrimBuffer() {
            using (m_lock.EnterAndHoldWriteLock()) {
                // A capacity of 0 or below empties the buffer. Lowering the capacity from 60 to 10
                // on a full buffer drops the 50 oldest samples.
                while (m_buffer.Count > 0 && m_buffer.Count > Capacity) {
                    m_buffer.Dequeue();
                }
            }
        }
	}
}
