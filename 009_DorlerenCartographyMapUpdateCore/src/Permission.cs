using System;

namespace Dorleren.Cartography.MapUpdate.CoreLibrary
{
    /// <summary>
    /// Bits combine with |; for example, Steps | Sensor = 2 | 4 = 6. None (0) grants nothing.
    /// </summary>
    [Flags]
    public enum Permission
    {
        None = 0, // Fallback
        Positioning = 1 << 0,
        Steps = 1 << 1, // Steps and floors climbed
        Sensor = 1 << 2, // Heart rate
        Fit = 1 << 3, // Basic Fit workout
        Communications = 1 << 4,
        UserProfile = 1 << 5  // UserProfile access
    }
}
