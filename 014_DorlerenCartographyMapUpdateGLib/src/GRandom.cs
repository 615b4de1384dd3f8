using System;

namespace Dorleren.Cartography.MapUpdate.GLib
{
    /// <summary>
    /// One shared random source, safe to use from any thread.
    /// </summary>
    public static class GRandom
    {
        private static readonly Random s_random = new Random();

        /// <summary>
        /// A number from minValue up to, but not including, maxValue.
        /// </summary>
        public static int Next(int minValue, int maxValue)
        {
            lock (s_random)
            {
                return s_random.Next(minValue, maxValue);
            }
        }
    }
}
