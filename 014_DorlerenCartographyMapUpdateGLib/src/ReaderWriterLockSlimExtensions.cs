/*
 * Each method enters the given ReaderWriterLockSlim mode, blocking until it is acquired, and only
 * then wraps the lock and its mode in a GLockHolder, so a holder is made only for a lock already
 * held.
 */
using System.Threading;

using Dorleren.Cartography.MapUpdate.GLib.Threading;

namespace Dorleren.Cartography.MapUpdate.GLib
{
	public static class ReaderWriterLockSlimExtensions
	{
		public static GLockHolder EnterAndHoldReadLock(this ReaderWriterLockSlim @lock)
		{
			@lock.EnterReadLock();
			return new GLockHolder(@lock, GLockHolder.LockType.Read);
		}

		public static GLockHolder EnterAndHoldWriteLock(this ReaderWriterLockSlim @lock)
		{
			@lock.EnterWriteLock();
			return new GLockHolder(@lock, GLockHolder.LockType.Write);
		}

		public static GLockHolder EnterAndHoldUpgradeableReadLock(this ReaderWriterLockSlim @lock)
		{
			@lock.EnterUpgradeableReadLock();
			return new GLockHolder(@lock, GLockHolder.LockType.Upgradeable);
		}
	}
}
