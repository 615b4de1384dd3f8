/*
 * Backs a modal with two choices. Each choice locks the buttons and then steps the modal service
 * back one page. Opening the updater hands a web address to the operating system's shell, and any
 * failure is only logged, so the modal closes either way. DisableButtons is the CanExecute
 * condition of both commands, so setting it greys them out in the view.
 */
using System;
using System.Diagnostics;

using GalaSoft.MvvmLight.Command;

using Dorleren.Cartography.MapUpdate.Client.Core.Modal;
using Dorleren.Cartography.MapUpdate.Client.Core.Mvvm;
using Dorleren.Cartography.MapUpdate.CoreLibrary;
using Dorleren.Cartography.MapUpdate.GLib.Logging;
using Dorleren.Cartography.MapUpdate.GLib.Testing;

namespace Dorleren.Cartography.MapUpdate.Client.renu.ViewModels {

    public class DeviceNotSupportedViewModel : NotifyOnUIThreadViewModelBase {

        private readonly IModalService m_modalService;
        private bool m_disableButtons;

        public DeviceNotSupportedViewModel(IModalService modalService) {

            GAssert.ArgumentIsNotNull(() => modalService);

            // keepTargetAlive makes the MvvmLight command hold strong references to its actions,
            // so these lambdas are not collected while the command lives.
            this.OpenMapUpdaterCommand = new RelayCommand(OpenMapUpdater, () => !DisableButtons, keepTargetAlive: true);
            this.CloseCommand = new RelayCommand(Close, () => !DisableButtons, keepTargetAlive: true);
            
            m_modalService = modalService;
        }

        public bool DisableButtons {
            get { return this.m_disableButtons; }
            set {
                this.m_disableButtons = value;
                this.RaisePropertyChanged(() => this.DisableButtons);
                // Without these calls, bound buttons would keep their old enabled state after the
                // flag changes.
                this.OpenMapUpdaterCommand.RaiseCanExecuteChanged();
                this.CloseCommand.RaiseCanExecuteChanged();
            }
        }

        public RelayCommand OpenMapUpdaterCommand {
            get;
            private set;
        }

        public RelayCommand CloseCommand {
            get;
            private set;
        }

        public void Close() {
            // Locking first stops a second click from calling GoBackward again while the modal is
            // leaving.
            this.DisableButtons = true;
            this.m_modalService.GoBackward();
        }

        public void OpenMapUpdater() {
            this.DisableButtons = true;
            // A failed launch is logged and swallowed, so the GoBackward below still runs.
            try {
                Process.Start("http://download.mapvendor.example/lmu/MapUpdater.exe");
            }catch(Exception exception) {
                GLog.Error("Error opening Map Updater url");
                GLog.Error(exception);
            }
            this.m_modalService.GoBackward();
        }
    }
}
