namespace Dorleren.Cartography.MapUpdate.Device.DataTypes.ConnectIq
{
    using System;
    using System.Diagnostics.CodeAnalysis;

    /// <summary>
    /// A Util class to hold some helper functions for accessing information about the Connect IQ
    /// library contents.
    /// </summary>
    public static class IqUtils
    {
        /// <summary>
        /// Extension method on populated IQApp objects.
        /// </summary>
        /// <param name="app">An already populated IQApp</param>
        /// <returns>Whether the app is preloaded or not</returns>
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode", Justification = "Checked out and used")]
        public static bool IsPreloaded(this IqApp app)
        {
            // All overloads share one private check, so the preloaded rule lives in exactly one
            // place.
            return IqUtils.IsPreloaded(app.AppId);
        }

        /// <summary>
        /// Extension method on populated IQWidget objects.
        /// </summary>
        /// <param name="app">An already populated IQWidget</param>
        /// <returns>Whether the app is preloaded or not</returns>
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode", Justification = "Checked out and used")]
        public static bool IsPreloaded(this IqWidget app)
        {
            return IqUtils.IsPreloaded(app.AppId);
        }

        /// <summary>
        /// Extension method on populated IQDataField objects.
        /// </summary>
        /// <param name="app">An already populated IqDataField</param>
        /// <returns>Whether the app is preloaded or not</returns>
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode", Justification = "Checked out and used")]
        public static bool IsPreloaded(this IqDataField app)
        {
            return IqUtils.IsPreloaded(app.AppId);
        }

        /// <summary>
        /// Extension method on populated IqWatchFace objects.
        /// </summary>
        /// <param name="app">An already populated IqWatchFace</param>
        /// <returns>Whether the app is preloaded or not</returns>
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode", Justification = "Checked out and used")]
        public static bool IsPreloaded(this IqWatchFace app)
        {
            return IqUtils.IsPreloaded(app.AppId);
        }

        /// <summary>
        /// Method to check an App for a Connect IQ App Id.  Pre-loaded apps use IDs up to
        /// C0FFEE15-600D-0000-0000-000000000400.  If the app contains an ID that is less than or equal to
        /// that, then the function will return true.  It will return false otherwise.
        /// </summary>
        /// <param name="appId">The app ID to check, as a string</param>
        /// <returns>
        /// True if the ID is not null or empty, and matches the specialized pattern that Dorleren is using.  False
        /// if otherwise.
        /// </returns>
        /// <remarks>
        /// Dorleren uses a single vendor id for all their preloaded apps:
        /// C0FFEE15-600D-0000-0000-xxxxxxxxxxxx.
        /// </remarks>
        private static bool IsPreloaded(string appId)
        {
            // Null, empty or whitespace IDs are treated as not preloaded rather than throwing.
            if (string.IsNullOrWhiteSpace(appId))
            {
                return false;
            }

            // Parsed with the "N" format, which takes 32 hex digits with no hyphens.
            var borderGuid = Guid.ParseExact("C0FFEE15600D00000000000000000400", "N");
            const string DorlerenPreloadedGuidPrefix = @"C0FFEE15600D";
            // StartsWith without a comparison type is culture-sensitive and case-sensitive, so a
            // lowercase ID fails here even if it would parse to the same GUID.
            if (!appId.Replace("-", string.Empty).StartsWith(DorlerenPreloadedGuidPrefix))
            {
                return false;
            }

            Guid appGuid;

            // A matching prefix is not enough; the whole string must still be a parseable GUID,
            // otherwise the result is false instead of an exception.
            if (!Guid.TryParse(appId, out appGuid))
            {
                return false;
            }

            // Guid.CompareTo orders by its internal fields, not by string text; the border itself
            // compares equal and counts as preloaded.
            return appGuid.CompareTo(borderGuid) <= 0;
        }
    }
}
