/*
 * Runs an action until it succeeds, passing it the 1-based attempt number and logging each
 * failure. An exception is rethrown at once when the abort condition accepts it, or when the
 * failed attempt's number equals maxAttempts.
 */
using System;
using System.Threading;

using Dorleren.Cartography.MapUpdate.GLib.Logging;

namespace Dorleren.Cartography.MapUpdate.GLib
{
	public static class ActionExtensions
	{
		public static void AttemptWithRetryDelay(this Action<int> action, int maxAttempts, string description, Func<Exception, bool>? abortCondition = null)
		{
			int i = 0;

			while (true)
			{
				i++;
				try
				{
					if (i > 1)
					{
						// Delay grows with the square of the attempt number: attempt 2 waits 4 s
						// and attempt 3 waits 9 s, while attempt 1 never waits.
						var sleepSeconds = (int)Math.Pow(i, 2);
						GLog.Log("{0} attempt #{1}, waiting {2} seconds...", description, i, sleepSeconds);
						Thread.Sleep(sleepSeconds * 1000);
					}
					action(i);
					break;
				}
				catch (Exception error)
				{
					GLog.Warning("{0} attempt #{1} failed.", description, i);
					GLog.Warning(error);

					if (abortCondition != null && abortCondition(error))
					{
						GLog.Error("AttemptWithRetryDelay abort condition met. Aborting.");
						throw;
					}

					if (i == maxAttempts)
					{
						GLog.Error("{0} has failed {1} times. Aborting.", description, maxAttempts);
						throw;
					}
				}
			}
		}
	}
}
