// Stand-in for the profile types of the Dynastream FIT SDK (not served by any registry) that the
// callers name: File, Bool and DateTime.
namespace Dynastream.Fit
{
    /// <summary>
    /// FIT file types (profile type "file"). Other types pass through as their numbers.
    /// </summary>
    public enum File : byte
    {
        Workout = 5,
        Course = 6,
        Schedules = 7,
        Invalid = 0xFF
    }

    /// <summary>
    /// FIT bool (0 false, 1 true).
    /// </summary>
    public enum Bool : byte
    {
        True = 1
    }

    /// <summary>
    /// A FIT date_time: seconds since 1989-12-31T00:00:00Z.
    /// </summary>
    public class DateTime
    {
        private readonly uint m_timeStamp;

        internal DateTime(uint timeStamp)
        {
            m_timeStamp = timeStamp;
        }

        public uint GetTimeStamp()
        {
            return m_timeStamp;
        }
    }
}
