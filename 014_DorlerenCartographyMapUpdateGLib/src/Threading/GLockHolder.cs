using System;
using System.Threading;

namespace Dorleren.Cartography.MapUpdate.GLib.Threading
{
    /// <summary>
    /// Holds a read, write or upgradeable-read lock that the caller has already entered (see
    /// ReaderWriterLockSlimExtensions), and releases it on Dispose.
    /// </summary>
    public sealed class GLockHolder : IDisposable
    {
        public enum LockType
        {
            Read,
            Write,
            Upgradeable,
        }

        private readonly ReaderWriterLockSlim m_lock;
        private readonly LockType m_type;
        private bool m_disposed;

        public GLockHolder(ReaderWriterLockSlim @lock, LockType type)
        {
            m_lock = @lock;
            m_type = type;
        }

        public void Dispose()
        {
            if (m_disposed)
            {
                return;
            }

            m_disposed = true;
            switch (m_type)
            {
                case LockType.Read: m_lock.ExitReadLock(); break;
                case LockType.Write: m_lock.ExitWriteLock(); break;
                case LockType.Upgradeable: m_lock.ExitUpgradeableReadLock(); break;
            }
        }
    }
}
