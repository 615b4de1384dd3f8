/*
 * Backs an About screen that shows the display version, checks the server for an application
 * update on a background task, starts downloading it, tracks its progress and installs it.
 * CheckForAppUpdates stores the found update in m_appUpdate and subscribes to the core service's
 * status and progress events. Those handlers and Install all read that shared field, so they
 * depend on an earlier check having found an update. The status text chosen by the background task
 * reaches the view through a continuation on the UI dispatcher, while the progress and done flags
 * are set straight from the service's event callbacks.
 */
using System;
using System.Linq;
using System.Windows;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Threading;
using Dorleren.Cartography.MapUpdate.Client.Core;
using Dorleren.Cartography.MapUpdate.Client.Core.Modal;
using Dorleren.Cartography.MapUpdate.Client.Core.Mvvm;
using Dorleren.Cartography.MapUpdate.Client.Core.Repositories;
using Dorleren.Cartography.MapUpdate.Client.renu.ViewModels.Modals;
using Dorleren.Cartography.MapUpdate.CoreLibrary;
using Dorleren.Cartography.MapUpdate.Client.renu.Properties;
using Dorleren.Cartography.MapUpdate.GLib;
using Dorleren.Cartography.MapUpdate.GLib.Logging;
using Dorleren.Cartography.MapUpdate.GLib.Testing;

namespace Dorleren.Cartography.MapUpdate.Client.renu.ViewModels
{
    public class AboutViewModel : ScreenViewModel
    {
        /// <summary>
        /// Update found by the last check, or null when the server reported none; the event
        /// handlers filter by its Key and Install refreshes it before launching.
        /// </summary>
        private CoreApplicationUpdateDto m_appUpdate;
        /// <summary>
        /// Used only by Install, to refuse installing while any operation queue is running.
        /// </summary>
        private readonly IOperationQueueRepository m_queueRepo;
        private readonly IModalService m_modalService;

        private string m_checkingUpdatesMessage;
        private double m_percentComplete;
        private bool m_isDownloading;
        private bool m_isDownloadDone;

        public AboutViewModel(IOperationQueueRepository queueRepo, IModalService modalService)
        {
            GLog.Info("About loaded");
            m_queueRepo = queueRepo;
            m_modalService = modalService;
            CheckForAppUpdatesCommand = new RelayCommand(CheckForAppUpdates);

            InstallCommand = new RelayCommand(Install);
        }

        protected override void OnInitialize()
        {
        }

        protected override void OnActivate()
        {
        }

        #region Bindings

        public string CheckingUpdatesMessage
        {
            get { return m_checkingUpdatesMessage; }
            set
            {
                m_checkingUpdatesMessage = value;
                RaisePropertyChanged(() => CheckingUpdatesMessage);
            }
        }

        public double PercentComplete
        {
            get { return m_percentComplete; }
            set
            {
                m_percentComplete = value;
                RaisePropertyChanged(() => PercentComplete);
            }
        }

        public bool IsDownloading
        {
            get { return m_isDownloading; }
            set
            {
                m_isDownloading = value;
                RaisePropertyChanged(() => IsDownloading);
            }
        }

        public bool IsDownloadDone
        {
            get { return m_isDownloadDone; }
            set
            {
                m_isDownloadDone = value;
                RaisePropertyChanged(() => IsDownloadDone);
            }
        }

        public RelayCommand InstallCommand { get; private set; }
        public RelayCommand CheckForAppUpdatesCommand { get; private set; }
        /// <summary>
        /// Formats the display version into the localized VersionFormat resource; computed on every
        /// read.
        /// </summary>
        public string Version
        {
            get { return string.Format(Resources.VersionFormat, Utilities.GetDisplayVersion()); }
        }
        #endregion

        /// <summary>
        /// Shows the checking text at once, then queries the server off the UI thread; the task's
        /// result is the message text that replaces it when the continuation runs.
        /// </summary>
        public void CheckForAppUpdates()
        {
            CheckingUpdatesMessage = Resources.CheckingUpdates;
            var task = System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                try
                {
                    // Passes the running application version and the fixed "express-windows"
                    // string with CacheBehavior.ServerOnly.
                    m_appUpdate = CoreService.Instance.GetApplicationUpdate(GEnvironment.GetApplicationVersion(),
                        "express-windows", CacheBehavior.ServerOnly);
                    // A null result means there is no update, so the task returns the up-to-date
                    // text.
                    if (m_appUpdate == null)
                    {
                        return Resources.ApplicationUpToDate;
                    }

                    var updateOptions = new CoreUpdateOptionsDto
                    {
                        Priority = CoreUpdatePriority.Required
                    };
                    // Starts the download at Required priority and only then subscribes to status
                    // and progress events for it.
                    CoreService.Instance.StartUpdate(m_appUpdate.Key, updateOptions);
                    CoreService.Instance.UpdateStatusChanged += InstanceOnUpdateStatusChanged;
                    CoreService.Instance.DownloadProgress += InstanceOnDownloadProgress;
                    IsDownloading = true;
                    return Resources.ApplicationUpdatePending;
                }
                catch (CoreWebException e)
                {
                    GLog.Warning("Unabled to check for application update");
                    GLog.Warning(e);
                }
                catch (CoreException e)
                {
                    GLog.Warning("Unabled to check for application update");
                    GLog.Warning(e);
                }
                catch (CoreServiceUnavailableException e)
                {
                    GLog.Warning("Unabled to check for application update");
                    GLog.Warning(e);
                }
                // Each of the three caught failures ends here, so the user sees the same
                // up-to-date text as when no update exists.
                return Resources.ApplicationUpToDate;
            });
            task.ContinueWith(task1 =>
            {
                // A fault here means an exception of a type not caught above; it is only logged,
                // and the checking text stays on screen.
                if (task1.IsFaulted)
                {
                    GLog.Warning("Exception thrown by CoreService.Instance.GetApplicationUpdate()");
                    return;
                }
                if (task1.Result != null)
                {
                    // The message is set through MVVM Light's dispatcher so the bound property
                    // changes on the UI thread.
                    GalaSoft.MvvmLight.Threading.DispatcherHelper.RunAsync(() =>
                    {
                        CheckingUpdatesMessage = task1.Result;
                    });
                }
            });
        }

        /// <summary>
        /// Shows an OK modal and stops when any queue is running; otherwise it fetches the update
        /// details again by key, passes the update to RunApplicationUpdate and shuts the
        /// application down.
        /// </summary>
        private void Install()
        {
            if (m_queueRepo.AllOperationQueues.Any(x => x.QueueProgress.IsRunning))
            {
                GenericOkViewModel vm = new GenericOkViewModel(m_modalService, String.Empty, Resources.OkButton, Resources.NoAppUpdate);
                m_modalService.NavigateTo(vm);
                return;
            }     
            
            IsDownloadDone = false;

            try
            {
                // The as cast gives null if the returned update is not a CoreApplicationUpdateDto;
                // if GetUpdate throws CoreException, the earlier value is kept and still passed
                // on.
                m_appUpdate = CoreService.Instance.GetUpdate(m_appUpdate.Key) as CoreApplicationUpdateDto;
            }
            catch (CoreException e)
            {
                GLog.Warning("Something went wrong trying to get application update details");
                GLog.Warning(e);
            }

            Utilities.RunApplicationUpdate(m_appUpdate);
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Events for other updates are ignored by key. Complete pins progress at 100 and sets
        /// IsDownloadDone; Failed only logs, leaving both flags as they were.
        /// </summary>
        private void InstanceOnUpdateStatusChanged(CoreUpdateDto update, CoreUpdateStatusDto status)
        {
            if (update.Key != m_appUpdate.Key)
            {
                return;
            }
            if (status.Stage == CoreUpdateStage.Complete)
            {
                PercentComplete = 100;
                IsDownloadDone = true;
            }
            else if (status.Stage == CoreUpdateStage.Failed)
            {
                GLog.Warning("Required update failed to download.");
            }
        }

        private void InstanceOnDownloadProgress(CoreUpdateDto update, CoreDownloadStatusDto status)
        {
            if (update.Key != m_appUpdate.Key)
            {
                return;
            }

            // Only events in the Downloading state move the progress value.
            if (status.State != CoreDownloadState.Downloading)
            {
                return;
            }

            // Skips events with a zero TotalKB so the division has a nonzero divisor. For example,
            // 512 of 2048 KB gives 512 / 2048.0 * 100 = 25.
            if (status.TotalKB > 0)
            {
                PercentComplete = (status.TransferredKB/(double) status.TotalKB)*100;
                GLog.Info("Percent complete: " + PercentComplete);
            }
    
        }
    }
}
