/*
 * Tracks which page of the application is showing and for how long, and reports the collected page
 * history with an exit event. StartPageView closes the current page into the shared static history
 * list and opens the next one. LogExitEvent closes the last open page at the current UTC time and
 * sends one exit event covering the span from AppStartTime. Both methods log any exception as a
 * warning and swallow it.
 */
using System;
using System.Collections.Generic;
using Dorleren.Cartography.MapUpdate.CoreLibrary.EventReporting;
using Dorleren.Cartography.MapUpdate.GLib.Logging;

namespace Dorleren.Cartography.MapUpdate.Client.Core.AnalyticsAsset
{
    public static class AnalyticsManager
    {
        private static readonly List<CorePageView> s_pageHistory = new List<CorePageView>();

        /// <summary>
        /// Stays at default(DateTime) until the first StartPageView, which is how StartPageView
        /// tells the first page apart from later ones.
        /// </summary>
        private static DateTime s_currentPageStartTime;
        private static string s_currentPage;

        public static CoreExitReason AppExitReason { get; set; }

        public static DateTime AppStartTime { get; set; }

        public static void LogExitEvent(CoreExitReason exitReason)
        {
            try
            {
                // If no page was ever started, this closing view has a null name and a default
                // start time.
                var pageView = new CorePageView {PageName = s_currentPage};
                pageView.Duration.TimeStarted = s_currentPageStartTime;
                pageView.Duration.TimeEnded = DateTime.UtcNow;
                s_pageHistory.Add(pageView);

                var exitEvent = new CoreExitEvent();
                exitEvent.Duration.TimeStarted = AppStartTime;
                exitEvent.Duration.TimeEnded = DateTime.UtcNow;
                exitEvent.ExitReason = exitReason;
                exitEvent.PageHistory = s_pageHistory;
                CoreEventReporter.LogAnalyticEvent(exitEvent);
            }
            catch (Exception ex)
            {
                GLog.Warning(ex);
            }
        }

        public static void StartPageView(string page, DateTime? startTime = null)
        {
            try
            {
                startTime = startTime ?? DateTime.UtcNow;

                if (s_currentPageStartTime == default(DateTime))
                {
                    // Application has no previous page (it just started).
                    s_currentPage = page;
                    s_currentPageStartTime = startTime.Value;
                    return;
                }

                // The previous page ends exactly when the new one starts. For example, pages
                // opened at 10:00 and 10:05 produce one history entry spanning 10:00 to 10:05, and
                // the second page stays open.
                var pageView = new CorePageView { PageName = s_currentPage };
                pageView.Duration.TimeStarted = s_currentPageStartTime;
                pageView.Duration.TimeEnded = startTime.Value;
                s_pageHistory.Add(pageView);

                s_currentPage = page;
                s_currentPageStartTime = startTime.Value;
            }
            catch (Exception ex)
            {
                GLog.Warning(ex);
            }
        }
    }
}
