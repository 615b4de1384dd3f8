/*
 * Prepares the weekly download schedule for a grid of seven day rows by 24 hour flags and writes
 * it back. OnActivate loads the schedule from the core service. For Monday-first cultures it also
 * reorders the day rows to line up with the labels that SetDaysOfTheWeek builds in the
 * constructor. SaveSchedule turns the rows back to Sunday-first order before sending them, then
 * restores the on-screen order. The hour-label properties and OverNightText change with whether
 * the UI culture uses a 24-hour clock.
 */
using System;
using System.Windows;
using System.Linq;
using Dorleren.Cartography.MapUpdate.Client.Core.Mvvm;
using Dorleren.Cartography.MapUpdate.CoreLibrary;
using Dorleren.Cartography.MapUpdate.GLib.Logging;
using GalaSoft.MvvmLight.Command;
using Dorleren.Cartography.MapUpdate.Client.Core;
using System.Globalization;
using Dorleren.Cartography.MapUpdate.Client.renu.Properties;
using Dorleren.Cartography.MapUpdate.Client.Core.Modal;
using Dorleren.Cartography.MapUpdate.GLib.Testing;
using Dorleren.Cartography.MapUpdate.Client.renu.Views.Modals;
using Dorleren.Cartography.MapUpdate.Client.renu.ViewModels.Modals;
using Dorleren.Cartography.MapUpdate.Client.renu.Views;

namespace Dorleren.Cartography.MapUpdate.Client.renu.ViewModels
{
    public class ScheduleViewModel : ScreenViewModel
    {
        /// <summary>
        /// The four hour labels mark the 0, 6, 12 and 18 o'clock columns. On a 12-hour clock they
        /// read 12, 6, 12, 6, so only the first and fourth depend on IsMilitaryTime.
        /// </summary>
        public string FirstDisplayedHour
        {
            get
            {
                return IsMilitaryTime ? "0" : "12";
            } 
        }
        public string SecondDisplayedHour
        {
            get
            {
                return "6";
            }
        }
        public string ThirdDisplayedHour
        {
            get
            {
                return "12";
            }
        }

        public string ForthDisplayedHour
        {
            get
            {
                return IsMilitaryTime ? "18" : "6";
            }
        }

        public bool IsMilitaryTime
        {
            get
            {
                DateTimeFormatInfo culture = CultureInfo.CurrentUICulture.DateTimeFormat;
                // A capital H in the short time pattern marks a 24-hour clock, e.g. "HH:mm" gives
                // true and "h:mm tt" gives false.
                return culture.ShortTimePattern.Contains("H");
            }
        }

        /// <summary>
        /// Filled once by the constructor; entry i labels row i of Schedule.ActiveHours as
        /// OnActivate arranges it.
        /// </summary>
        private string[] m_daysOfTheWeek = new string[7];
        public string[] DaysOfTheWeek
        {
            get
            {
                return m_daysOfTheWeek;
            }
        }

        public string OverNightText
        {
            get
            {
                DateTimeFormatInfo culture = CultureInfo.CurrentUICulture.DateTimeFormat;
                if (!IsMilitaryTime)
                {
                    // The resource format gets the PM designator first and the AM designator
                    // second, e.g. "PM" and "AM" for en-US.
                    return string.Format(Resources.OvernightStandard, culture.PMDesignator, culture.AMDesignator);
                }
                return Resources.OvernightMilitary;

            }
        }

        /// <summary>
        /// Null until OnActivate runs, which is why SaveSchedule checks it first.
        /// </summary>
        public CoreDownloadScheduleDto Schedule { get; set; }

        public ScheduleViewModel()
        {
            SetDaysOfTheWeek();
            GLog.Info("Schedule loaded"); 
        }
        protected override void OnInitialize()
        {
        }

        protected override void OnActivate()
        {
            Schedule = CoreService.Instance.GetDownloadSchedule();
            // Monday-first cultures show Sunday's row last, the reverse of ConvertScheduleToDefault.
            if (Utilities.Culture.DateTimeFormat.FirstDayOfWeek == DayOfWeek.Monday)
            {
                // Example: rows [Sun, Mon, ..., Sat] become [Mon, ..., Sat, Sun]. A new outer
                // array is built, but the seven inner day arrays are the same objects as before.
                Schedule.ActiveHours = Schedule.ActiveHours.Skip(1).Concat(Schedule.ActiveHours.Take(1)).ToArray();
            }
        }

        public void SaveSchedule()
        {
            // A schedule never loaded is not sent, so the service keeps its own.
            if (Schedule == null)
            {
                return;
            }

            // Monday-first cultures edit the rows in Monday-first order, so they are rotated back
            // before saving. The rotation changes Schedule in place and is undone after the save.
            bool[][] displayedRows = null;
            if (Utilities.Culture.DateTimeFormat.FirstDayOfWeek == DayOfWeek.Monday)
            {
                // The displayed rows are copied value by value because ConvertScheduleToDefault
                // overwrites the contents of the existing day arrays rather than replacing them.
                displayedRows = new bool[7][];
                for (int i = 0; i < 7; ++i)
                {
                    displayedRows[i] = new bool[24];
                    Array.Copy(Schedule.ActiveHours[i], displayedRows[i], 24);
                }
                ConvertScheduleToDefault();
            }
                       
            // Only the three listed exception types are logged and swallowed. Any other exception
            // propagates to the caller, but the finally block still restores the displayed rows
            // first.
            try
            {
                CoreService.Instance.SetDownloadSchedule(Schedule);
            }
            catch (CoreException ex)
            {
                GLog.Warning("Unable to set download schedule");
                GLog.Warning(ex);
            }
            catch (CoreServiceCallFailedException ex)
            {
                GLog.Warning("Unable to set download schedule");
                GLog.Warning(ex);
            }
            catch (CoreServiceUnavailableException ex)
            {
                GLog.Warning("Unable to set download schedule");
                GLog.Warning(ex);
            }
            finally
            {
                // Null means the culture is not Monday-first, so no rotation happened and there is
                // nothing to restore.
                if (displayedRows != null)
                {
                    for (int i = 0; i < 7; ++i)
                    {
                        Array.Copy(displayedRows[i], Schedule.ActiveHours[i], 24);
                    }
                }
            }
        }

        /// <summary>
        /// Rotates the row contents right by one, which undoes OnActivate. The last row (Sunday in
        /// Monday-first order) is saved, rows 0 to 5 shift into 1 to 6, and the saved row goes to
        /// 0. Each day array keeps its identity; only the 24 values inside it move.
        /// </summary>
        private void ConvertScheduleToDefault()
        {
            bool[] saveDay = new bool[24];
            Array.Copy(Schedule.ActiveHours[6], saveDay, 24);
            for (int i = 6; i > 0; --i)
            {
                Array.Copy(Schedule.ActiveHours[i - 1], Schedule.ActiveHours[i], 24);
            }
            Array.Copy(saveDay, Schedule.ActiveHours[0], 24);
        }
        private void SetDaysOfTheWeek()
        {
            // This check must match the ones in OnActivate and SaveSchedule, or the labels and the
            // rows will disagree.
            if (Utilities.Culture.DateTimeFormat.FirstDayOfWeek != DayOfWeek.Monday)
            {
                m_daysOfTheWeek[0] = Resources.Sunday;
                m_daysOfTheWeek[1] = Resources.Monday;
                m_daysOfTheWeek[2] = Resources.Tuesday;
                m_daysOfTheWeek[3] = Resources.Wednesday;
                m_daysOfTheWeek[4] = Resources.Thursday;
                m_daysOfTheWeek[5] = Resources.Friday;
                m_daysOfTheWeek[6] = Resources.Saturday;
            }
            else
            {
                m_daysOfTheWeek[0] = Resources.Monday;
                m_daysOfTheWeek[1] = Resources.Tuesday;
                m_daysOfTheWeek[2] = Resources.Wednesday;
                m_daysOfTheWeek[3] = Resources.Thursday;
                m_daysOfTheWeek[4] = Resources.Friday;
                m_daysOfTheWeek[5] = Resources.Saturday;
                m_daysOfTheWeek[6] = Resources.Sunday;
            }
        }
    }
}
