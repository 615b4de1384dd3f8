using System;
using System.ServiceModel;
using System.Threading;

namespace Dorleren.Cartography.MapUpdate.GLib
{
	public static class ICommunicationObjectExcentions
	{
		/// <summary>
		/// Blocks, polling every 10 ms, until the object leaves Opening and then leaves Closing;
		/// there is no timeout.
		/// </summary>
		public static void AwaitTransition(this ICommunicationObject obj)
		{
			while (obj.State == CommunicationState.Opening)
			{
				Thread.Sleep(10);
			}

			while (obj.State == CommunicationState.Closing)
			{
				Thread.Sleep(10);
			}
		}

		/// <summary>
		/// Try to <see cref="ICommunicationObject.Close()"/> first.
		/// If any Exception is thrown, <see cref="ICommunicationObject.Abort"/>.
		/// Any exception from <see cref="ICommunicationObject.Abort"/> is ignored.
		/// </summary>
		/// <param name="obj">The object to dispose</param>
		public static void SafeDispose(this ICommunicationObject obj)
		{
			if (obj.State != CommunicationState.Closed)
			{
				try
				{
					// Close waits at most one second; a timeout or fault falls through to Abort.
					obj.Close(timeout: TimeSpan.FromSeconds(1));
				}
				catch
				{
					try
					{
						obj.Abort();
					}
					catch
					{
						// nothing we can do.
					}
				}
			}
			// Dispose runs even when the object was already Closed.
			if (obj is IDisposable)
			{
				((IDisposable)obj).Dispose();
			}
		}
	}
}
