/*
 * Backs the modal where the user picks a language before a map install that needs files removed.
 * The constructor rejects options without the FileRemovalRequired prerequisite, sorts the offered
 * packs by display name and preselects the one matching the computer's culture. Continue, unless
 * the operation has failed, hands a file removal strategy for the chosen locale to the operation
 * queue. It then closes the modal with true, while Cancel closes it with false.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Dorleren.Cartography.MapUpdate.Client.Core.Mvvm;
using Dorleren.Cartography.MapUpdate.Client.Core.Operation;
using Dorleren.Cartography.MapUpdate.Client.Core.Modal;
using Dorleren.Cartography.MapUpdate.GLib.Logging;
using Dorleren.Cartography.MapUpdate.GLib.Testing;
using GalaSoft.MvvmLight.Command;
using Dorleren.Cartography.MapUpdate.Client.Core.LanguagePacks;

namespace Dorleren.Cartography.MapUpdate.Client.Core.MapUpdate
{
    /// <summary>
    /// View model for the choose language modal dialog.
    /// </summary>
    class ChooseLanguageViewModel : NotifyOnUIThreadViewModelBase
    {
        private readonly IOperationQueue m_queue;
        private readonly IDeviceOpProgress m_opProgress;

        private readonly IMapInstallOptions m_options;

        private readonly IModalService m_modalService;

        private readonly List<string> m_languageList = new List<string>();

        private bool m_canContinue;

        public bool CanContinue
        {
            get { return m_canContinue; }
            set
            {
                m_canContinue = value;
                // Goes through the base class so the notification reaches the UI thread even when
                // set from another thread. It fires on every set, even when the value is
                // unchanged.
                RaisePropertyChanged(() => CanContinue);
            }
        }

        public LanguagePack SelectedLocale { get; set; }

        public IEnumerable<LanguagePack> LocaleList { get; set; }

        public RelayCommand ContinueButtonPressedCommand { get; private set; }

        public RelayCommand CancelButtonPressedCommand { get; private set; }

        public List<string> LanguageList
        {
            get { return m_languageList; }
        }

        public ChooseLanguageViewModel(IOperationQueue queue, IDeviceOpProgress opProgress, IMapInstallOptions options, IModalService modalService)
        {
            // Checked before anything else, so a modal opened without FileRemovalRequired fails at
            // once with ArgumentException.
            var pre = options.Prerequisites;
            if (!pre.Contains(MapInstallPrerequisite.FileRemovalRequired))
            {
                throw new ArgumentException("File removal is required");
            }

            GLog.Info("ChooseLanguageModal loaded");

            Func<IOperationQueue> queueFunc = () => queue;
            Func<IDeviceOpProgress> opProgressFunc = () => opProgress;
            Func<IMapInstallOptions> optionsFunc = () => options;
            Func<IModalService> modalServiceFunc = () => modalService;

            GAssert.ArgumentIsNotNull(queueFunc, "queue");
            GAssert.ArgumentIsNotNull(opProgressFunc, "opProgress");
            GAssert.ArgumentIsNotNull(optionsFunc, "options");
            GAssert.ArgumentIsNotNull(modalServiceFunc, "modalService");

            m_queue = queue;
            m_opProgress = opProgress;
            m_options = options;
            m_modalService = modalService;

            // OrderBy is deferred, so the list is sorted again from options.LanguagePacks each
            // time it is enumerated.
            LocaleList = options.LanguagePacks.OrderBy(x => x.DisplayName);

            // NormalizeLocale keeps the culture's casing, so a match needs Locale in the same
            // form. For example, culture en-GB gives "en", which matches a pack whose Locale is
            // "en". A null result matches only a pack with a null Locale.
            var computerLocale = LanguagePackHelper.NormalizeLocale(CultureInfo.CurrentCulture.Name);
            // If several packs match, the last one in display-name order wins.
            foreach (
                var locale in LocaleList.Where(locale => locale.Locale == computerLocale))
            {
                SelectedLocale = locale;
            }

            // With no match, the first pack by display name is chosen, or null when no packs are
            // offered.
            if (SelectedLocale == null)
            {
                SelectedLocale = LocaleList.FirstOrDefault();
            }

            this.ContinueButtonPressedCommand = new RelayCommand(this.ContinueButtonPressed);
            this.CancelButtonPressedCommand = new RelayCommand(this.CancelButtonPressed);
        }

        private void ContinueButtonPressed()
        {
            // Nothing is queued when the operation has already failed or no locale is selected,
            // yet the modal still closes with true.
            if (m_opProgress.Phase != OperationPhase.Failed && SelectedLocale != null)
            {
                var strategy = MapInstallStrategy.CreateFileRemovalStrategy(m_options, SelectedLocale.Locale);
                m_queue.ContinueMapInstall(strategy);
            }

            m_modalService.GoBackward(true);
        }

        private void CancelButtonPressed()
        {
            // Closes the modal with false and queues nothing.
            m_modalService.GoBackward(false);
        }
    }
}
