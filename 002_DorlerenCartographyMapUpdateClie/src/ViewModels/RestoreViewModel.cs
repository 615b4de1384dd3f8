using System.Collections.Generic;
using System.IO;
using System.Linq;
using Dorleren.Cartography.MapUpdate.Client.Core.Modal;
using Dorleren.Cartography.MapUpdate.Client.Core.Mvvm;
using Dorleren.Cartography.MapUpdate.GLib.Logging;
using Dorleren.Cartography.MapUpdate.GLib.Testing;
using GalaSoft.MvvmLight.Command;

namespace Dorleren.Cartography.MapUpdate.Client.renu.ViewModels
{
    /// <summary>
    /// Lets the user pick which of the device's backups to restore. The chosen folder goes back
    /// as a DirectoryInfo; cancelling goes back with null.
    /// </summary>
    public class RestoreViewModel : NotifyOnUIThreadViewModelBase
    {
        private readonly IModalService m_modalService;
        private DirectoryInfo m_selectedBackup;

        public List<DirectoryInfo> BackupList { get; private set; }

        public DirectoryInfo SelectedBackup
        {
            get { return m_selectedBackup; }
            set
            {
                m_selectedBackup = value;
                RaisePropertyChanged(() => SelectedBackup);
                RestoreCommand.RaiseCanExecuteChanged();
            }
        }

        public RelayCommand RestoreCommand { get; private set; }
        public RelayCommand CancelCommand { get; private set; }

        /// <summary>
        /// The list is copied, so later changes to the backup screen's list do not show here. The
        /// selection starts at the backup selected there.
        /// </summary>
        public RestoreViewModel(IModalService modalService, IEnumerable<DirectoryInfo> backupList, DirectoryInfo selectedBackup)
        {
            GAssert.ArgumentIsNotNull(() => modalService, "modalService");
            GAssert.ArgumentIsNotNull(() => backupList, "backupList");

            m_modalService = modalService;
            BackupList = backupList.ToList();

            RestoreCommand = new RelayCommand(Restore, () => SelectedBackup != null, keepTargetAlive: true);
            CancelCommand = new RelayCommand(Cancel);

            SelectedBackup = selectedBackup ?? BackupList.FirstOrDefault();
        }

        private void Restore()
        {
            GLog.Info("Restore chosen from backup {0}", SelectedBackup.FullName);
            m_modalService.GoBackward(SelectedBackup);
        }

        private void Cancel()
        {
            m_modalService.GoBackward<DirectoryInfo>(null);
        }
    }
}
