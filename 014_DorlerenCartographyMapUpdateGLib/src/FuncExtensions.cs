/*
 * Calls a function until it returns and gives back the first successful result, passing the
 * 1-based attempt number and logging each failure. The abort condition or reaching maxAttempts
 * rethrows the caught exception.
 */
using System;
using System.Threading;

using Dorleren.Cartography.MapUpdate.GLib.Logging;

namespace Dorleren.Cartography.MapUpdate.GLib
{
	public static class FuncExtensions
	{
		public static T AttemptWithRetryDelay<T>(this Func<int, T> func, int maxAttempts, string description, Func<Exception, bool>? abortCondition = null)
		{
			int i = 0;

			while (true)
			{
				i++;
				try
				{
					if (i > 1)
					{
						// Later attempts sleep i squared seconds, so attempt 4 waits 16 s before
						// calling the function.
						var sleepSeconds = (int)Math.Pow(i, 2);
						GLog.Log("{0} attempt #{1}, waiting {2} seconds...", description, i, sleepSeconds);
						Thread.Sleep(sleepSeconds * 1000);
					}
					return func(i);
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
