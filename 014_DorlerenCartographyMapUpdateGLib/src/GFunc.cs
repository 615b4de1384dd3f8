/*
 * Runs an action and, if it throws, logs the failure message and then the exception at warning or
 * error level. The exception is swallowed unless rethrow is true, in which case throw; rethrows it
 * with its original stack trace.
 */
using System;
using Dorleren.Cartography.MapUpdate.GLib.Logging;

namespace Dorleren.Cartography.MapUpdate.GLib {
    /// <summary>
    /// Functions that act a little bit like FP functions
    /// </summary>
    public static class GFunc {

        public static void TryOrWarn(Action action, string failureMessage, bool rethrow = false) {
            try {
                action();
            } catch (Exception ex) {
                GLog.Warning(failureMessage);
                GLog.Warning(ex);
                if (rethrow) {
                    throw;
                }
            }
        }

        public static void TryOrError(Action action, string failureMessage, bool rethrow = false) {
            try {
                action();
            } catch (Exception ex) {
                GLog.Error(failureMessage);
                GLog.Error(ex);
                if (rethrow) {
                    throw;
                }
            }
        }
    }
}
