/*
 * Holds the state and logic of a form that collects a device user's wellness profile: unit
 * preference, gender, weight, height, activity level, sleep and wake times, birth date, time
 * format and, for some devices, device language. The constructor fills the picker lists, builds
 * the language choices for the device whose UnitId matches m_device.UnitID, then loads any stored
 * profile through CoreService and maps it onto selected indexes and text fields. The unit
 * preference, time format, month and year setters have side effects that convert values or rebuild
 * lists. Continue validates the fields, and FormatAndSendData converts them back into the stored
 * units, sends them and closes the modal with true. Close asks for confirmation and closes with
 * false.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using Dorleren.Cartography.MapUpdate.Client.Core.Device;
using Dorleren.Cartography.MapUpdate.Client.Core.Modal;
using Dorleren.Cartography.MapUpdate.Client.Core.Mvvm;
using Dorleren.Cartography.MapUpdate.Client.renu.ViewModels.Modals;
using Dorleren.Cartography.MapUpdate.CoreLibrary;
using Dorleren.Cartography.MapUpdate.GLib.Logging;
using Dorleren.Cartography.MapUpdate.GLib.Testing;
using GalaSoft.MvvmLight.Command;
using CoreResources = Dorleren.Cartography.MapUpdate.Client.Core.Properties.Resources;
using Resources = Dorleren.Cartography.MapUpdate.Client.renu.Properties.Resources;

namespace Dorleren.Cartography.MapUpdate.Client.renu.ViewModels
{
    /// <summary>
    /// Each hand-written setter raises a change notification for its own property through
    /// RaisePropertyChanged. The unit preference, time format, month and year setters also convert
    /// values or rebuild lists.
    /// </summary>
    public class WellnessInfoViewModel : NotifyOnUIThreadViewModelBase
    {
        /// <summary>
        /// These factors convert between statute and metric. They are used in both directions:
        /// multiply when loading into metric or sending, divide when converting back to statute.
        /// </summary>
        private const double PoundsToKilograms = 0.453592;
        private const double InchesToCentimeters = 2.54;

        /// <summary>
        /// These indexes follow the order in which the constructor adds entries to m_unitPrefs.
        /// FormatAndSendData adds 1 to an index to cast it to WellnessUnitPreference, and
        /// PopulateData subtracts 1 to go back.
        /// </summary>
        private const int StatuteUnitPreferenceIndex = 0;
        private const int StatuteUkUnitPreferenceIndex = 1;
        private const int MetricUnitPreferenceIndex = 2;
        /// <summary>
        /// This is the position of the 24-hour entry in m_timeFormats. An index equal to it makes
        /// the time lists use "HH:mm" labels.
        /// </summary>
        private const int MilitaryTimeFormatIndex = 1;
        
        /// <summary>
        /// Maps lowercase language codes to localized display names. When the device reports one
        /// language or none, this dictionary itself becomes m_vivosmartLanguages, so that field
        /// then holds a reference to this shared static instance.
        /// </summary>
        private static readonly Dictionary<string, string> LanguageCodeToDisplayName = new Dictionary<string, string>
        {
            { "da", CoreResources.LangDA },
            { "de", CoreResources.LangDE },
            { "en", CoreResources.LangEN },
            { "es", CoreResources.LangES },
            { "fr", CoreResources.LangFR },
            { "it", CoreResources.LangIT },
            { "nl", CoreResources.LangNL },
            { "nn", CoreResources.LangNN },
            { "pt", CoreResources.LangPT },
            { "pt-br", CoreResources.LangPT_BR },
            { "fi", CoreResources.LangFI },
            { "sv", CoreResources.LangSV }
        };

        /// <summary>
        /// Uses the same keys as LanguageCodeToDisplayName. A device language is kept only if it
        /// appears in both dictionaries, so any selectable code can be looked up here when
        /// FormatAndSendData sends the language.
        /// </summary>
        private static readonly Dictionary<string, CoreConstants.ConnectDeviceLanguage> LanguageCodeToConnectDeviceLanguage = new Dictionary<string, CoreConstants.ConnectDeviceLanguage>
        {
            { "da", CoreConstants.ConnectDeviceLanguage.Danish },
            { "de", CoreConstants.ConnectDeviceLanguage.German },
            { "en", CoreConstants.ConnectDeviceLanguage.English },
            { "es", CoreConstants.ConnectDeviceLanguage.Spanish },
            { "fr", CoreConstants.ConnectDeviceLanguage.French },
            { "it", CoreConstants.ConnectDeviceLanguage.Italian },
            { "nl", CoreConstants.ConnectDeviceLanguage.Dutch },
            { "nn", CoreConstants.ConnectDeviceLanguage.Norwegian },
            { "pt", CoreConstants.ConnectDeviceLanguage.Portuguese },
            { "pt-br", CoreConstants.ConnectDeviceLanguage.PortugueseBrazil },
            { "fi", CoreConstants.ConnectDeviceLanguage.Finnish },
            { "sv", CoreConstants.ConnectDeviceLanguage.Swedish }
        };

        /// <summary>
        /// Index 0 of m_genders, m_months, m_years and m_days is a prompt entry, so a selected
        /// index of 0 means nothing was chosen, and Continue treats it as invalid. Because of that
        /// prompt, a month or day index equals the month or day number.
        /// </summary>
        private readonly List<string> m_unitPrefs = new List<string>();
        private readonly List<string> m_genders = new List<string>();
        private readonly List<string> m_activityLevels = new List<string>();
        private readonly List<string> m_timeFormats = new List<string>();
        /// <summary>
        /// These lists are not readonly because ToggleTimeListFormat and PopulateData replace them
        /// when the time format changes.
        /// </summary>
        private List<string> m_sleepTimes = new List<string>();
        private List<string> m_wakeTimes = new List<string>();
        private List<string> m_days = new List<string>();
        private readonly List<string> m_months = new List<string>();
        private readonly List<string> m_years = new List<string>();
        /// <summary>
        /// Either filled from the device's own language list or replaced outright by
        /// LanguageCodeToDisplayName in ConfigureSupportedLanguages.
        /// </summary>
        private Dictionary<string, string> m_vivosmartLanguages = new Dictionary<string, string>(); //language code to language text

        private readonly IModalService m_modalService;
        private readonly IClientDeviceInfo m_device;

        private string m_weightUnit;
        private string m_heightUnitPrimary;
        private string m_heightUnitSecondary;
        /// <summary>
        /// Starts at 0 (statute), which matches the pounds and feet labels the constructor assigns
        /// before any profile is loaded.
        /// </summary>
        private int m_selectedUnitPreferenceIndex;
        private int m_selectedGenderIndex;
        private string m_weight;
        private string m_heightPrimary;
        private string m_heightSecondary;
        private int m_selectedActivityLevelIndex;
        private int m_selectedSleepTimeIndex;
        private int m_selectedWakeTimeIndex;
        private int m_selectedMonthIndex;
        private int m_selectedDayIndex;
        private int m_selectedYearIndex;
        private int m_selectedTimeFormatIndex;
        private string m_selectedLanguage;
        private bool m_isWorking;
        /// <summary>
        /// The validity flags start true so no field shows as invalid until Continue has run at
        /// least once.
        /// </summary>
        private bool m_isGenderValid = true;
        private bool m_isWeightValid = true;
        private bool m_isHeightPrimaryValid = true;
        private bool m_isHeightSecondaryValid = true;
        private bool m_isMonthValid = true;
        private bool m_isDayValid = true;
        private bool m_isYearValid = true;
        private bool m_isFormVisible = true;
        private bool m_isMetric;

        public RelayCommand ContinueCommand { get; private set; }
        public RelayCommand CloseCommand { get; private set; }

        public List<string> UnitPrefs
        {
            get { return m_unitPrefs; }
        }

        public List<string> Genders
        {
            get { return m_genders; }
        }

        public List<string> ActivityLevels
        {
            get { return m_activityLevels; }
        }

        public List<string> TimeFormats
        {
            get { return m_timeFormats; }
        }

        public List<string> SleepTimes
        {
            get { return m_sleepTimes; }
        }

        public List<string> WakeTimes
        {
            get { return m_wakeTimes; }
        }

        /// <summary>
        /// Days is the only list with a public setter. ValidateDates uses it so that a rebuilt day
        /// list raises a change notification.
        /// </summary>
        public List<string> Days
        {
            get { return m_days; }
            set
            {
                m_days = value;
                RaisePropertyChanged(() => Days);
            }
        }

        public List<string> Months
        {
            get { return m_months; }
        }

        public List<string> Years
        {
            get { return m_years; }
        }

        public Dictionary<string, string> VivosmartLanguages
        {
            get { return m_vivosmartLanguages; }
        }

        public string WeightUnit
        {
            get { return m_weightUnit; }
            set 
            { 
                m_weightUnit = value;
                RaisePropertyChanged(() => WeightUnit);
            }
        }

        public string HeightUnitPrimary
        {
            get { return m_heightUnitPrimary; }
            set
            {
                m_heightUnitPrimary = value;
                RaisePropertyChanged(() => HeightUnitPrimary);
            }
        }

        public string HeightUnitSecondary
        {
            get { return m_heightUnitSecondary; }
            set
            {
                m_heightUnitSecondary = value;
                RaisePropertyChanged(() => HeightUnitSecondary);
            }
        }

        /// <summary>
        /// The form is converted only when the selection crosses between the metric group and the
        /// statute group. For example, going from 0 to 2 converts pounds and feet to kilograms and
        /// centimeters, while going from 1 to 0 changes nothing. Values outside 0 to 2 just store
        /// the index.
        /// </summary>
        public int SelectedUnitPreferenceIndex
        {
            get { return m_selectedUnitPreferenceIndex; }
            set
            {
                var needFormUpdate = false;
                switch (value)
                {
                    case StatuteUnitPreferenceIndex:
                    case StatuteUkUnitPreferenceIndex:
                        needFormUpdate = m_selectedUnitPreferenceIndex == MetricUnitPreferenceIndex;
                        break;
                    case MetricUnitPreferenceIndex:
                        needFormUpdate = m_selectedUnitPreferenceIndex != MetricUnitPreferenceIndex;
                        break;
                }
                // The field must be stored before UpdateFormUnits runs, because that method reads
                // m_selectedUnitPreferenceIndex to decide which direction to convert.
                m_selectedUnitPreferenceIndex = value;
                if (needFormUpdate)
                {
                    UpdateFormUnits();
                }
                RaisePropertyChanged(() => SelectedUnitPreferenceIndex);
            }
        }

        public int SelectedGenderIndex
        {
            get { return m_selectedGenderIndex; }
            set
            {
                m_selectedGenderIndex = value;
                RaisePropertyChanged(() => SelectedGenderIndex);
            }
        }

        public string Weight
        {
            get { return m_weight; }
            set
            {
                m_weight = value;
                RaisePropertyChanged(() => Weight);
            }
        }

        public string HeightPrimary
        {
            get { return m_heightPrimary; }
            set
            {
                m_heightPrimary = value;
                RaisePropertyChanged(() => HeightPrimary);
            }
        }

        public string HeightSecondary
        {
            get { return m_heightSecondary; }
            set
            {
                m_heightSecondary = value;
                RaisePropertyChanged(() => HeightSecondary);
            }
        }

        public int SelectedActivityLevelIndex
        {
            get { return m_selectedActivityLevelIndex; }
            set
            {
                m_selectedActivityLevelIndex = value;
                RaisePropertyChanged(() => SelectedActivityLevelIndex);
            }
        }

        public int SelectedSleepTimeIndex
        {
            get { return m_selectedSleepTimeIndex; }
            set
            {
                m_selectedSleepTimeIndex = value;
                RaisePropertyChanged(() => SelectedSleepTimeIndex);
            }
        }

        public int SelectedWakeTimeIndex
        {
            get { return m_selectedWakeTimeIndex; }
            set
            {
                m_selectedWakeTimeIndex = value;
                RaisePropertyChanged(() => SelectedWakeTimeIndex);
            }
        }

        /// <summary>
        /// Changing the month or the year can change how many days are valid, so both setters call
        /// ValidateDates. Changing the day does not.
        /// </summary>
        public int SelectedMonthIndex
        {
            get { return m_selectedMonthIndex; }
            set
            {
                m_selectedMonthIndex = value;
                ValidateDates();
                RaisePropertyChanged(() => SelectedMonthIndex);
            }
        }

        public int SelectedDayIndex
        {
            get { return m_selectedDayIndex; }
            set
            {
                m_selectedDayIndex = value;
                RaisePropertyChanged(() => SelectedDayIndex);
            }
        }

        public int SelectedYearIndex
        {
            get { return m_selectedYearIndex; }
            set
            {
                m_selectedYearIndex = value;
                ValidateDates();
                RaisePropertyChanged(() => SelectedYearIndex);
            }
        }

        public int SelectedTimeFormatIndex
        {
            get { return m_selectedTimeFormatIndex; }
            set
            {
                // The lists are rebuilt only when the format actually changes. The rebuild runs
                // before the field is updated, and ToggleTimeListFormat keeps the sleep and wake
                // indexes, which stay valid because both formats have the same entry count and
                // order.
                if (value != m_selectedTimeFormatIndex)
                {
                    ToggleTimeListFormat(MilitaryTimeFormatIndex == value);
                }

                m_selectedTimeFormatIndex = value;
                RaisePropertyChanged(() => SelectedTimeFormatIndex);
            }
        }

        public string SelectedLanguage
        {
            get { return m_selectedLanguage; }
            set
            {
                m_selectedLanguage = value;
                RaisePropertyChanged(() => SelectedLanguage);
            }
        }

        public bool IsGenderValid
        {
            get { return m_isGenderValid; }
            set
            {
                m_isGenderValid = value;
                RaisePropertyChanged(() => IsGenderValid);
            }
        }

        public bool IsWeightValid
        {
            get { return m_isWeightValid; }
            set
            {
                m_isWeightValid = value;
                RaisePropertyChanged(() => IsWeightValid);
            }
        }

        public bool IsHeightPrimaryValid
        {
            get { return m_isHeightPrimaryValid; }
            set
            {
                m_isHeightPrimaryValid = value;
                RaisePropertyChanged(() => IsHeightPrimaryValid);
            }
        }

        public bool IsHeightSecondaryValid
        {
            get { return m_isHeightSecondaryValid; }
            set
            {
                m_isHeightSecondaryValid = value;
                RaisePropertyChanged(() => IsHeightSecondaryValid);
            }
        }

        public bool IsMonthValid
        {
            get { return m_isMonthValid; }
            set
            {
                m_isMonthValid = value;
                RaisePropertyChanged(() => IsMonthValid);
            }
        }

        public bool IsDayValid
        {
            get { return m_isDayValid; }
            set
            {
                m_isDayValid = value;
                RaisePropertyChanged(() => IsDayValid);
            }
        }

        public bool IsYearValid
        {
            get { return m_isYearValid; }
            set
            {
                m_isYearValid = value;
                RaisePropertyChanged(() => IsYearValid);
            }
        }

        /// <summary>
        /// Combines every field flag that Continue sets. The form passes only if all of them are
        /// true.
        /// </summary>
        private bool IsFormValid
        {
            get { return IsGenderValid && IsWeightValid && IsHeightPrimaryValid && IsHeightSecondaryValid && IsMonthValid && IsDayValid && IsYearValid; }
        }

        public bool IsWorking
        {
            get { return m_isWorking; }
            set
            {
                m_isWorking = value;
                RaisePropertyChanged(() => IsWorking);
            }
        }

        public bool IsFormVisible
        {
            get { return m_isFormVisible; }
            set
            {
                m_isFormVisible = value;
                RaisePropertyChanged(() => IsFormVisible);
            }
        }

        /// <summary>
        /// The height box allows 3 digits for centimeters or 1 digit for feet.
        /// HeightPrimaryMaxLength is a plain auto-property, so its change notification is raised
        /// here.
        /// </summary>
        public bool IsMetric
        {
            get { return m_isMetric; }
            set
            {
                m_isMetric = value;
                HeightPrimaryMaxLength = m_isMetric ? 3 : 1;
                RaisePropertyChanged(() => IsMetric);
                RaisePropertyChanged(() => HeightPrimaryMaxLength);
            }
        }

        public int HeightPrimaryMaxLength { get; set; }

        /// <summary>
        /// Set once in ConfigureSupportedLanguages. It also decides whether FormatAndSendData sends
        /// the selected language.
        /// </summary>
        public bool IsLanguageComboVisible { get; private set; }



        /// <summary>
        /// Only modalService is checked for null. Picker lists and unit labels are filled before
        /// PopulateData, because PopulateData sets indexes into Years and the month and day lists,
        /// and its setters call ValidateDates.
        /// </summary>
        public WellnessInfoViewModel(IModalService modalService, IClientDeviceInfo device)
        {
            GLog.Info("Loading WellnessInfoViewModel");

            GAssert.ArgumentIsNotNull(() => modalService, "modalService");
            m_modalService = modalService;
            m_device = device;
            
            // commands
            ContinueCommand = new RelayCommand(Continue);
            CloseCommand = new RelayCommand(Close);

            // populate picker data
            m_unitPrefs.Add(Resources.WellnessUnitPrefStatute);
            m_unitPrefs.Add(Resources.WellnessUnitPrefStatuteUK);
            m_unitPrefs.Add(Resources.WellnessUnitPrefMetric);

            m_genders.Add(Resources.WellnessSelectGender);
            m_genders.Add(Resources.WellnessFemale);
            m_genders.Add(Resources.WellnessMale);

            m_activityLevels.Add(Resources.WellnessActivityLow);
            m_activityLevels.Add(Resources.WellnessActivityMedium);
            m_activityLevels.Add(Resources.WellnessActivityHigh);

            m_months.Add(Resources.WellnessMonth);
            m_months.AddRange(CreateMonthList());

            // Both indexes are still 0 here, so CreateDayList falls back to year 2400 and January,
            // giving the prompt plus 31 days. The field is assigned directly, so no notification
            // is raised during construction.
            m_days = CreateDayList(SelectedMonthIndex, SelectedYearIndex, Resources.WellnessDay);

            m_years.Add(Resources.WellnessYear);
            m_years.AddRange(CreateYearList());

            // populate unit labels
            m_weightUnit = Resources.WellnessPounds;
            m_heightUnitPrimary = Resources.WellnessFeet;
            m_heightUnitSecondary = Resources.WellnessInches;

            m_timeFormats.Add(Resources.WellnessTwelveHour);
            m_timeFormats.Add(Resources.WellnessTwentyFourHour);

            // ConfigureSupportedLanguages throws NoNullAllowedException if the device or its
            // language list cannot be found, which makes the constructor fail.
            ConfigureSupportedLanguages();
            PopulateData();
        }

        private void ConfigureSupportedLanguages()
        {
            var allDevices = CoreService.Instance.GetNewDevices().ToList();
            var device = allDevices.FirstOrDefault(x => x.UnitId == m_device.UnitID);

            if (device == null)
            {
                throw new NoNullAllowedException("WellnessInfoViewModel - could not find full device");
            }

            if (device.SupportedDeviceLanguages == null)
            {
                throw new NoNullAllowedException("WellnessInfoViewModel - SupportedDeviceLanguages cannot be null");
            }

            // determine default language and which languages to populate
            m_selectedLanguage = Dorleren.Cartography.MapUpdate.Client.Core.Utilities.Culture.Name == "pt-BR" ? "pt-br" : Dorleren.Cartography.MapUpdate.Client.Core.Utilities.Culture.Name.Substring(0, 2);

            var isVivosmart = m_device.MarketSegment == CoreMarketSegment.Fitness;
            // A count of 0 also counts as "not 1". In that case the combo is shown with the full
            // fallback list, because the branch below only uses the device list when it has more
            // than one entry. A device with exactly one language hides the combo.
            var deviceHasExpressLanguageList = device.SupportedDeviceLanguages.Count != 1;
            IsLanguageComboVisible = isVivosmart && deviceHasExpressLanguageList;

            if (device.SupportedDeviceLanguages.Count > 1)
            {
                GLog.Info("WellnessInfoViewModel - using device languages");

                // Codes are lowercased before lookup, so "PT-BR" matches "pt-br". Writing through
                // the indexer means a repeated code overwrites the earlier entry instead of
                // throwing.
                foreach (var lang in device.SupportedDeviceLanguages)
                {
                    var lowerCaseLang = lang.ToLower();
                    string displayName;
                    if (!LanguageCodeToDisplayName.TryGetValue(lowerCaseLang, out displayName))
                    {
                        GLog.Error("WellnessInfoViewModel - device language not supported by Express: {0}", lowerCaseLang);
                        continue;
                    }

                    if (!LanguageCodeToConnectDeviceLanguage.ContainsKey(lowerCaseLang))
                    {
                        GLog.Error("WellnessInfoViewModel - device language not supported by Connect: {0}", lowerCaseLang);
                        continue;
                    }

                    GLog.Info("WellnessInfoViewModel - adding device language: {0}", lowerCaseLang);
                    m_vivosmartLanguages[lowerCaseLang] = displayName;
                }
            }
            else
            {
                // can't get list from device so show list of everything we support
                m_vivosmartLanguages = LanguageCodeToDisplayName;
            }

            // If the culture's code is not offered, the first key in dictionary enumeration order
            // is used. If every device language was skipped, the dictionary is empty and the
            // selection becomes null.
            if (!m_vivosmartLanguages.ContainsKey(m_selectedLanguage))
            {
                GLog.Warning("WellnessInfoViewModel - selected language not found in dictionary: {0}, using first value", m_selectedLanguage);
                m_selectedLanguage = m_vivosmartLanguages.Keys.FirstOrDefault();
            }
        }

        /// <summary>
        /// With no year chosen, 2400 is used. It is a leap year, so February then offers 29 days.
        /// With no month chosen, January is used, since DateTime.MinValue.Month is 1. A month index
        /// maps directly to a month number because of the prompt at index 0.
        /// </summary>
        private void ValidateDates()
        {
            var selectedYear = SelectedYearIndex == 0 ? 2400 : Convert.ToInt32(Years[SelectedYearIndex]);
            var selectedMonth = SelectedMonthIndex == 0 ? DateTime.MinValue.Month : SelectedMonthIndex;

            var currentDaysInMonth = CultureInfo.CurrentCulture.Calendar.GetDaysInMonth(selectedYear, selectedMonth);

            // m_days.Count - 1 leaves out the prompt entry, so this condition is simply "the day
            // count differs". For example, switching from January to April rebuilds the list from
            // 31 days to 30.
            if (currentDaysInMonth < m_days.Count - 1 || currentDaysInMonth > m_days.Count - 1)
            {
                Days = CreateDayList(selectedMonth, selectedYear, Resources.WellnessDay);

                // A day still within the new month is kept. Otherwise the day resets to the
                // prompt. For example, day 31 followed by a switch to April gives 31 > 30, so the
                // index becomes 0.
                if (SelectedDayIndex <= currentDaysInMonth && SelectedDayIndex >= 0)
                {
                    return;
                }

                SelectedDayIndex = 0;
            }
        }

        /// <summary>
        /// IsWorking stays true only on a successful send. Every validation failure, and the error
        /// path in FormatAndSendData, sets it back to false.
        /// </summary>
        private void Continue()
        {
            GLog.Info("Wellness info continue pressed");
            IsWorking = true; // disables the continue button

            IsGenderValid = SelectedGenderIndex > 0;
            IsMonthValid = SelectedMonthIndex > 0;
            IsDayValid = SelectedDayIndex > 0;
            IsYearValid = SelectedYearIndex > 0;

            IsWeightValid = false;
            int weight;
            
            // Int32.TryParse with default styles rejects group separators and decimals, so only
            // plain whole numbers pass. Metric weight must be between 1 and 450. Statute weight
            // only needs to be positive; its upper bound of 999 is enforced by the conversion
            // code, not here.
            if (Int32.TryParse(Weight, out weight))
            {
                if (IsMetric)
                {
                    IsWeightValid = weight > 0 && weight <= 450;
                }
                else
                {
                    IsWeightValid = weight > 0;
                }
            }

            IsHeightPrimaryValid = false;
            int heightP;
            if (Int32.TryParse(HeightPrimary, out heightP))
            {
                IsHeightPrimaryValid = heightP > 0;
            }

            IsHeightSecondaryValid = false;
            int heightS;
            
            // Inches are checked only when the primary height parsed as positive, and must be at
            // most 11. In metric mode UpdateFormUnits and PopulateData set this field to "0" so
            // that it passes.
            if (IsHeightPrimaryValid && Int32.TryParse(HeightSecondary, out heightS))
            {
                IsHeightSecondaryValid = heightS <= 11;
            }

            if (!IsFormValid)
            {
                GLog.Info("Wellness info is not valid");
                IsWorking = false;
                return;
            }

            FormatAndSendData();
        }

        /// <summary>
        /// The form is hidden while the confirmation modal is open. Confirming closes this modal
        /// with false, and cancelling shows the form again.
        /// </summary>
        private void Close()
        {
            IsFormVisible = false;

            WellnessExitConfirmationViewModel vm = new WellnessExitConfirmationViewModel(m_modalService);
            m_modalService.NavigateTo<bool>(vm, shouldExit =>
            {
                if (shouldExit)
                {
                    // send false instead of null in case the caller was expecting a bool
                    m_modalService.GoBackward(false);
                }
                else
                {
                    // back to the form
                    IsFormVisible = true;
                }
            });
        }

        /// <summary>
        /// Runs only after Continue has validated every field, so each Convert.ToInt32 below parses
        /// text that already passed TryParse. Gender is cast without an offset because its index 0
        /// is the prompt and is never sent.
        /// </summary>
        private void FormatAndSendData()
        {
            GLog.Info("Sending Wellness data to Connect");

            var wellnessData = new CoreWellnessDataDto {UnitPreference = (WellnessUnitPreference) (SelectedUnitPreferenceIndex + 1), Gender = (WellnessGender) SelectedGenderIndex, TimeFormat = (WellnessTimeFormat) (SelectedTimeFormatIndex + 1)};
            // Each time-list entry is 15 minutes, so the index times 900 gives seconds after
            // midnight. For example, index 88 gives 79200 s (22:00) and index 24 gives 21600 s
            // (06:00).
            wellnessData.SleepSecondsFromMidnight = SelectedSleepTimeIndex*60*15;
            wellnessData.WakeSecondsFromMidnight = SelectedWakeTimeIndex*60*15;

            if (wellnessData.UnitPreference == WellnessUnitPreference.Metric)
            {
                wellnessData.Height = Convert.ToInt32(HeightPrimary);
                wellnessData.Weight = Convert.ToInt32(Weight)*1000;
            }
            else
            {
                // Statute height is turned into total inches, then centimeters. For example, 5 ft
                // 10 in gives 70 in, times 2.54, which is 177.8. Weight 180 lb gives 180 ×
                // 0.453592 × 1000 = 81646.56.
                wellnessData.Height = ((Convert.ToInt32(HeightPrimary)*12) + Convert.ToInt32(HeightSecondary))*InchesToCentimeters;
                wellnessData.Weight = Convert.ToInt32(Weight)*PoundsToKilograms*1000;
            }

            var selectedYear = Convert.ToInt32(Years[SelectedYearIndex]);

            // Year text comes from Years, and the month and day indexes equal their numbers.
            // ValidateDates keeps the day inside the chosen month, so this date is valid.
            wellnessData.Birthdate = new DateTime(selectedYear, SelectedMonthIndex, SelectedDayIndex);

            // Maps the three picker levels to 2, 5 and 8. PopulateData maps 0–2, 3–5 and anything
            // higher back to indexes 0, 1 and 2, so a round trip keeps the selection.
            switch (SelectedActivityLevelIndex)
            {
                case 0:
                    wellnessData.ActivityLevel = 2;
                    break;

                case 1:
                    wellnessData.ActivityLevel = 5;
                    break;

                case 2:
                    wellnessData.ActivityLevel = 8;
                    break;
            }

            try
            {
                CoreService.Instance.SendWellnessDataToConnect(m_device.UnitID, wellnessData);
                GLog.Info("Wellness data has been sent");

                // The language is sent only when the combo was shown. A failure here still ends in
                // the catch below, even after the wellness data was sent successfully.
                if (IsLanguageComboVisible)
                {
                    CoreService.Instance.SetDeviceLanguageOnConnect(m_device.UnitID, LanguageCodeToConnectDeviceLanguage[SelectedLanguage]);
                    GLog.Info("Device language has been sent");
                }

                m_modalService.GoBackward(true);
            }
            catch (Exception e)
            {
                GLog.Warning("Unable to send wellness data to connect for unit: {0}", m_device.UnitID);
                GLog.Warning(e);
                IsWorking = false; // reenables the continue button
                var text = string.Empty;
                GenericOkViewModel vm = new GenericOkViewModel(m_modalService, Resources.WeSorry, Resources.CloseButtonText, Resources.ErrorGenericServer, text);
                m_modalService.NavigateTo(vm);
            }
        }

        private void PopulateData()
        {
            GLog.Info("Populating wellness data");

            // Only the three service exception types below are caught and logged. Any other
            // exception leaves PopulateData, and therefore the constructor.
            CoreWellnessDataDto data = null;
            
            // get from connect
            try
            {
                data = CoreService.Instance.GetWellnessDataFromConnect(m_device.UnitID);
            }
            catch (CoreException e)
            {
                GLog.Warning("Unable to get wellness data from connect for unit: {0}", m_device.UnitID);
                GLog.Warning(e);
            }
            catch (CoreServiceCallFailedException e)
            {
                GLog.Warning("Unable to get wellness data from connect for unit: {0}", m_device.UnitID);
                GLog.Warning(e);
            }
            catch (CoreServiceUnavailableException e)
            {
                GLog.Warning("Unable to get wellness data from connect for unit: {0}", m_device.UnitID);
                GLog.Warning(e);
            }

            // With no stored profile, the 12-hour lists are used. Index 88 is 10:00 PM and index
            // 24 is 6:00 AM, the same defaults used further down when both stored times are zero.
            if (data == null)
            {
                // use defaults
                GLog.Info("Connect wellness data was null use default values.");

                m_sleepTimes = CreateTimeList(false);
                m_wakeTimes = CreateTimeList(false);
                SelectedSleepTimeIndex = 88;
                SelectedWakeTimeIndex = 24;
                return;
            }

            // These setters have side effects. A stored metric preference runs UpdateFormUnits on
            // the still-empty fields, which switches the labels and sets "0" values that the
            // stored height and weight then overwrite. A 24-hour format makes the time-format
            // setter rebuild the lists, which are then rebuilt again just below.
            SelectedUnitPreferenceIndex = (int) data.UnitPreference - 1;
            SelectedGenderIndex = (int) data.Gender;
            SelectedTimeFormatIndex = (int) data.TimeFormat - 1;

            var isMilitary = (data.TimeFormat == WellnessTimeFormat.TwentyFour);
            m_sleepTimes = CreateTimeList(isMilitary);
            m_wakeTimes = CreateTimeList(isMilitary);

            // Both times being zero is treated as "never set", so the defaults apply instead of
            // midnight for both.
            if (data.SleepSecondsFromMidnight == 0 && data.WakeSecondsFromMidnight == 0)
            {
                SelectedSleepTimeIndex = 88;
                SelectedWakeTimeIndex = 24;
            }
            else
            {
                // These lines reverse the seconds encoding in FormatAndSendData. For example,
                // 79200 / 60 / 15 gives index 88.
                SelectedSleepTimeIndex = data.SleepSecondsFromMidnight/60/15;
                SelectedWakeTimeIndex = data.WakeSecondsFromMidnight/60/15;
            }

            if (data.UnitPreference == WellnessUnitPreference.Metric)
            {
                IsMetric = true;

                if (data.Height != 0)
                {
                    HeightPrimary = data.Height.ToString("N0");
                    HeightSecondary = "0";
                }

                if (data.Weight != 0)
                {
                    var weight = data.Weight/1000;
                    // Clamping to 450 keeps the loaded value inside the range Continue accepts for
                    // metric weight.
                    if (weight > 450)
                    {
                        weight = 450;
                    }

                    Weight = weight.ToString("N0");
                }
            }
            else
            {
                IsMetric = false;

                if (data.Height != 0)
                {
                    // Centimeters are rounded to whole inches first. The (int) cast applies to
                    // total before the division, so feet is an integer division. For example,
                    // 177.8 cm gives 70 in, which is 5 ft and 70 % 12 = 10 in.
                    var total = Math.Round(data.Height/InchesToCentimeters);
                    var feet = (int) total/12;
                    HeightPrimary = feet.ToString("N0");
                    HeightSecondary = (total%12).ToString("N0");
                }

                if (data.Weight != 0)
                {
                    var weight = data.Weight/PoundsToKilograms/1000;

                    // Clamping to 999 keeps the value at three digits, so "N0" produces no group
                    // separator that Int32.TryParse would later reject. For example, 81646.56
                    // divided by 0.453592 and by 1000 gives 180 lb.
                    if (weight > 999)
                    {
                        weight = 999;
                    }

                    Weight = weight.ToString("N0");
                }
            }

            // DateTime.MinValue means no birth date is stored. A year missing from Years makes
            // FirstOrDefault return null, IndexOf returns -1, and Math.Max turns that into the
            // prompt. Year and month are set before the day so ValidateDates has already sized the
            // day list when the day is applied.
            if (data.Birthdate != DateTime.MinValue)
            {
                var year = Years.FirstOrDefault(x => x == data.Birthdate.Year.ToString());
                SelectedYearIndex = Math.Max(0, Years.IndexOf(year));
                SelectedMonthIndex = data.Birthdate.Month;
                SelectedDayIndex = data.Birthdate.Day;
            }

            switch (data.ActivityLevel)
            {
                case 0:
                case 1:
                case 2:
                    SelectedActivityLevelIndex = 0;
                    break;

                case 3:
                case 4:
                case 5:
                    SelectedActivityLevelIndex = 1;
                    break;

                default:
                    SelectedActivityLevelIndex = 2;
                    break;
            }
            
            GLog.Info("Wellness data populated");
        }

        #region Private utility

        /// <summary>
        /// Both formats produce 96 entries in 15-minute steps starting at midnight, so the same
        /// index means the same time of day in either format.
        /// </summary>
        private List<string> CreateTimeList(bool isMilitary)
        {
            var list = new List<string>();
            
            if (isMilitary)
            {
                for (var h = 0; h < 24; h++)
                {
                    for (var m = 0; m < 60; m += 15)
                    {
                        var time = string.Format("{0:00}:{1:00}", h, m);
                        list.Add(time);
                    }
                }

                return list;
            }

            // The 12-hour list is built in four runs: 12:00–12:45 AM (indexes 0–3), 1–11 AM
            // (4–47), 12:00–12:45 PM (48–51) and 1–11 PM (52–95).
            var am = Resources.Am;
            var pm = Resources.Pm;

            list.Add(string.Format("12:00 {0}", am));
            list.Add(string.Format("12:15 {0}", am));
            list.Add(string.Format("12:30 {0}", am));
            list.Add(string.Format("12:45 {0}", am));

            for (var h = 1; h < 12; h++)
            {
                for (var m = 0; m < 60; m += 15)
                {
                    var time = string.Format("{0}:{1:00} {2}", h, m, am);
                    list.Add(time);
                }
            }

            list.Add(string.Format("12:00 {0}", pm));
            list.Add(string.Format("12:15 {0}", pm));
            list.Add(string.Format("12:30 {0}", pm));
            list.Add(string.Format("12:45 {0}", pm));

            for (var h = 1; h < 12; h++)
            {
                for (var m = 0; m < 60; m += 15)
                {
                    var time = string.Format("{0}:{1:00} {2}", h, m, pm);
                    list.Add(time);
                }
            }

            return list;
        }

        /// <summary>
        /// An out-of-range year falls back to the leap year 2400, and an out-of-range month falls
        /// back to January. This covers the prompt index 0 passed by the constructor.
        /// </summary>
        private List<string> CreateDayList(int month, int year, string header = "")
        {
            var workYear = Convert.ToInt32(year);
            var workMonth = Convert.ToInt32(month);

            if (workYear < 1 || workYear > 9999)
            {
                workYear = 2400;
            }

            if (workMonth < 1 || workMonth > 12)
            {
                workMonth = DateTime.MinValue.Month;
            }

            var daysInMonth = CultureInfo.CurrentCulture.Calendar.GetDaysInMonth(workYear, workMonth);

            var list = new List<string>();
            // With a header, Days[0] is the prompt and Days[d] is day d, with zero-padded labels
            // such as "01".
            if (!String.IsNullOrWhiteSpace(header))
            {
                list.Add(header);
            }

            for (var i = 1; i <= daysInMonth; ++i)
            {
                list.Add(i.ToString(CultureInfo.InvariantCulture).PadLeft(2, '0'));
            }
            return list;
        }

        /// <summary>
        /// Month names come from the current culture in calendar order, so after the prompt is
        /// prepended, index i is month i.
        /// </summary>
        private List<string> CreateMonthList()
        {
            var list = new List<string>();
            if (DateTimeFormatInfo.CurrentInfo != null)
            {
                for (var i = 1; i <= 12; i++)
                {
                    list.Add(DateTimeFormatInfo.CurrentInfo.GetMonthName(i));
                }
            }

            return list;
        }

        private List<string> CreateYearList()
        {
            var list = new List<string>();

            // Years run in descending order from 13 years before the current year down to 1900.
            // Index 1 is therefore the most recent selectable year, and later birth years cannot
            // be chosen.
            for (var i = DateTime.Now.Year - 13; i >= 1900; i--)
            {
                list.Add(i.ToString(CultureInfo.InvariantCulture));
            }

            return list;
        }

        /// <summary>
        /// The indexes are saved before the lists are replaced and restored afterwards. If a bound
        /// control writes a different index back while its items change, the saved values win, and
        /// they are then re-announced.
        /// </summary>
        private void ToggleTimeListFormat(bool isMilitary)
        {
            var savedSleepIndex = m_selectedSleepTimeIndex;
            var savedWakeIndex = m_selectedWakeTimeIndex;

            m_sleepTimes = CreateTimeList(isMilitary);
            m_wakeTimes = CreateTimeList(isMilitary);

            RaisePropertyChanged(() => WakeTimes);
            RaisePropertyChanged(() => SleepTimes);

            m_selectedSleepTimeIndex = savedSleepIndex;
            m_selectedWakeTimeIndex = savedWakeIndex;

            RaisePropertyChanged(() => SelectedSleepTimeIndex);
            RaisePropertyChanged(() => SelectedWakeTimeIndex);
        }

        /// <summary>
        /// Reads m_selectedUnitPreferenceIndex, which the setter has already updated, to decide the
        /// direction. Text that fails to parse counts as 0 in every conversion below.
        /// </summary>
        private void UpdateFormUnits()
        {
            if (m_selectedUnitPreferenceIndex == MetricUnitPreferenceIndex)
            {
                GLog.Info("Toggling wellness form units to metric");

                IsMetric = true;

                WeightUnit = Resources.WellnessKilograms;
                HeightUnitPrimary = Resources.WellnessCentimeters;

                int currentFeet; int currentInches;
                Int32.TryParse(HeightPrimary, out currentFeet);
                Int32.TryParse(HeightSecondary, out currentInches);

                // For example, 5 ft 10 in gives 70 in, times 2.54 is 177.8, which rounds to 178
                // cm. A weight of 180 lb gives 81.65 kg, which rounds to 82.
                var currentInchesValue = (double) ((currentFeet*12) + currentInches);
                var updatedHeight = Math.Round(currentInchesValue*InchesToCentimeters);
                HeightPrimary = updatedHeight.ToString("N0");
                HeightSecondary = "0";

                int currentWeight;
                Int32.TryParse(Weight, out currentWeight);
                double updatedWeight = Math.Round(currentWeight*PoundsToKilograms);

                if (updatedWeight > 450)
                {
                    updatedWeight = 450;
                }

                Weight = updatedWeight.ToString("N0");
            }
            else
            {
                GLog.Info("Toggling wellness form to statute");

                IsMetric = false;

                WeightUnit = Resources.WellnessPounds;
                HeightUnitPrimary = Resources.WellnessFeet;
                HeightUnitSecondary = Resources.WellnessInches;

                int currentPrimary;
                Int32.TryParse(HeightPrimary, out currentPrimary);
                // For example, 178 cm gives 70.08 in. Flooring 70.08 / 12 gives 5 ft, and rounding
                // 70.08 % 12 gives 10 in.
                var currentInchesValue = currentPrimary/InchesToCentimeters;

                var currentFeet = Math.Floor(currentInchesValue/12);
                currentInchesValue = Math.Round(currentInchesValue%12);

                // The caps keep the values inside the form's limits. Feet must fit the one-digit
                // box set by IsMetric, and rounding a remainder such as 11.6 would otherwise give
                // 12 inches.
                if (currentFeet > 9)
                {
                    currentFeet = 9;
                }

                if (currentInchesValue > 11)
                {
                    currentInchesValue = 11;
                }

                HeightPrimary = currentFeet.ToString("N0");
                HeightSecondary = currentInchesValue.ToString("N0");

                int currentWeight;
                Int32.TryParse(Weight, out currentWeight);

                // For example, 82 kg gives 180.78, which rounds to 181 lb, so a round trip
                // starting from 180 lb ends at 181. The cap of 999 keeps the value at three
                // digits.
                double updatedWeight = Math.Round(currentWeight/PoundsToKilograms);
                if (updatedWeight > 999)
                {
                    updatedWeight = 999;
                }

                Weight = updatedWeight.ToString("N0");
            }
        }

        #endregion
    }
}
