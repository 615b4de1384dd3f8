/*
 * Each guard calls its lambda once, at the guard, and throws when the result fails.
 * ArgumentIsNotNull throws ArgumentNullException, the string checks throw ArgumentException, and
 * IsTrue, IsFalse and IsNotNull throw InvalidOperationException, each with a message built by
 * Format. An exception thrown by the lambda itself passes through unchanged.
 */
using System;

namespace Dorleren.Cartography.MapUpdate.GLib.Testing
{
    /// <summary>
    /// Guards: each evaluates its lambda and throws when the condition fails.
    /// </summary>
    public static class GAssert
    {
        public static void ArgumentIsNotNull<T>(Func<T> argument)
        {
            // Passes a null name, so the ArgumentNullException carries no parameter name.
            ArgumentIsNotNull(argument, null);
        }

        public static void ArgumentIsNotNull<T>(Func<T> argument, string name)
        {
            // For a non-nullable value type T, the comparison with null is always false, so this
            // guard never throws for such types.
            if (argument() == null)
            {
                throw new ArgumentNullException(name);
            }
        }

        public static void IsTrue(Func<bool> condition, string format, params object[] args)
        {
            if (!condition())
            {
                throw new InvalidOperationException(Format(format, args));
            }
        }

        public static void IsFalse(Func<bool> condition, string format, params object[] args)
        {
            if (condition())
            {
                throw new InvalidOperationException(Format(format, args));
            }
        }

        public static void IsNotNull(Func<object> value, string format, params object[] args)
        {
            if (value() == null)
            {
                throw new InvalidOperationException(Format(format, args));
            }
        }

        public static void IsNotNullOrEmpty(Func<string> value, string format, params object[] args)
        {
            if (string.IsNullOrEmpty(value()))
            {
                throw new ArgumentException(Format(format, args));
            }
        }

        public static void IsNotNullOrWhiteSpace(Func<string> value)
        {
            IsNotNullOrWhiteSpace(value, "Value must not be empty.");
        }

        public static void IsNotNullOrWhiteSpace(Func<string> value, string format, params object[] args)
        {
            if (string.IsNullOrWhiteSpace(value()))
            {
                throw new ArgumentException(Format(format, args));
            }
        }

        /// <summary>
        /// A null format gives a fixed message. With no args the format is returned untouched, so
        /// braces in it are never parsed: "value {x}" on its own is kept as written, but the same
        /// text with one arg makes string.Format throw a FormatException.
        /// </summary>
        private static string Format(string format, object[] args)
        {
            if (format == null)
            {
                return "Assertion failed.";
            }

            return args == null || args.Length == 0 ? format : string.Format(format, args);
        }
    }
}
