/*
 * Serves as the base class for update pods. It holds the pod's UpdateModel list and derives from
 * it the error text, the total estimated time and the new-updates flag. Subclasses fill the list
 * through SetUpModels and supply the header values, while assigning Updates moves the display-name
 * handlers from the old list to the new one and notifies every header binding. When the update
 * repository reports a new CurrentQueueProgress, the progress subscription is moved to that
 * object. CancelUpdate asks the user to confirm in a modal before it cancels an update, and also
 * cancels a lone running backup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using Dorleren.Cartography.MapUpdate.Client.Core.Device;
using Dorleren.Cartography.MapUpdate.Client.Core.Modal;
using Dorleren.Cartography.MapUpdate.Client.Core.Models;
using Dorleren.Cartography.MapUpdate.Client.Core.Operation;
using Dorleren.Cartography.MapUpdate.Client.Core.Repositories;
using Dorleren.Cartography.MapUpdate.Client.renu.Classes;
using Dorleren.Cartography.MapUpdate.Client.renu.Properties;
using Dorleren.Cartography.MapUpdate.Client.renu.ViewModels.Modals;
using Dorleren.Cartography.MapUpdate.CoreLibrary;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Threading;
using Dorleren.Cartography.MapUpdate.Device.DataTypes;
using Dorleren.Cartography.MapUpdate.GLib.Logging;
using Dorleren.Cartography.MapUpdate.GLib.Testing;

namespace Dorleren.Cartography.MapUpdate.Client.renu.ViewModels
{
    public abstract class UpdatePodViewModel : PodViewModel
    {
        #region protected properties

        /// <summary>
        /// Subclasses set these fields in their constructors; m_queueProgress always refers to the
        /// progress object whose PropertyChanged is currently subscribed.
        /// </summary>
        protected IModalService m_modalService;
        protected IOperationQueueRepository m_operationQueueRepo;
        protected IOperationQueueProgress m_queueProgress;
        protected IUpdateRepository m_updateRepo;

        #endregion

        #region public properties

        public IDeviceRepository DeviceRepo { get; internal set; }

        public abstract String HeaderPath { get; }

        public abstract String HeaderText { get; }

        public abstract String HeaderSubtitleText { get; }

        /// <summary>
        /// Adds up the per-update estimates, where TimeSpan.MaxValue means unknown: 2 min plus 3
        /// min gives 5 min, but a single MaxValue makes the total MaxValue. An empty list gives
        /// zero.
        /// </summary>
        public TimeSpan EstimatedCompletionTime
        {
            get
            {
                var estimatedCompletionTime = new TimeSpan();
                foreach (var update in m_updates)
                {
                    if (update.EstimatedCompletionTime == TimeSpan.MaxValue)
                    {
                        estimatedCompletionTime = TimeSpan.MaxValue;
                        break;
                    }
                    estimatedCompletionTime = estimatedCompletionTime.Add(update.EstimatedCompletionTime);
                }
                return estimatedCompletionTime;
            }
        }

        public bool HasNewUpdates
        {
            get
            {
                // Needs both a retrieved-updates status and a non-empty list; either one alone
                // reads false.
                return m_updateRepo.MapAndSoftwareStatus == UpdateStatus.UpdatesRetrieved && Updates.Any();
            }
        }

        public string HeaderErrorText
        {
            get
            {
                return GetErrorTextForUpdates(Updates);
            }
        }

        public List<UpdateModel> Updates
        {
            get
            {
                return m_updates;
            }
            set
            {
                // Handlers come off the old list before it is replaced, so assigning the same list
                // again removes and re-adds them instead of doubling them.
                UnregisterDisplayNameChangedListener(m_updates);
                m_updates = value;
                RaisePropertyChanged(() => Updates);
                RaisePropertyChanged(() => HasNewUpdates);
                UpdatePodHeader();
                RegisterDisplayNameChangedListener(m_updates);
            }
        }

        public abstract string UpToDateText { get; }

        public abstract bool IsPodUpdateRunning { get; }

        /// <summary>
        /// Subclasses may hide the pod; by default it is always shown.
        /// </summary>
        public virtual bool IsPodVisible { get { return true; } }

        public abstract bool IsPodUpToDate { get; }

        public RelayCommand<UpdateModel> CancelUpdateCommand { get; protected set; }
      
        public virtual string ReinstallMapLinkContent
        {
            get
            {
                return null;
            }
        }

        public abstract OperationBarrier OverallUpdateBarriers { get; }

        public abstract OperationPhase OverallUpdatePhase { get; }

        #endregion

        public override void Cleanup()
        {
            if (Updates != null)
            {
                // Each model is cleaned up along with the pod, and the progress handler is then
                // detached.
                Updates.ForEach(x => x.Cleanup());
            }
            if (m_queueProgress != null)
            {
                m_queueProgress.PropertyChanged -= CurrentQueueProgressPropertyChanged;
            }
            base.Cleanup();
        }

        public void CancelUpdate(UpdateModel update)
        {
            // The modal must open on the UI thread, so this call runs the block at once when
            // already there and queues it otherwise.
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                {
                    // The callback gets true only when the user confirms the cancel prompt.
                    m_modalService.NavigateTo<bool>(new GenericYesNoViewModel(m_modalService, String.Format(Resources.CancelConfirm, update.DisplayName)), isCanceled =>
                        {
                            // If user selected to cancel the update, run the cancel function
                            if (isCanceled)
                            {
                                update.Cancel();

                                var queue = m_operationQueueRepo.GetOperationQueue(DeviceRepo.CurrentDevice.UnitID);
                                // If we were in the middle of a backup, stop the backup
                                var runningOps = m_updateRepo.RunningOperations.Where(x => !x.IsComplete);
                                // The backup is cancelled only when the sole incomplete operation
                                // is a backup; for example, a backup running next to a map install
                                // is left alone.
                                if (runningOps.Count() == 1 && runningOps.First().Type == DeviceOpType.Backup)
                                {
                                    queue.CancelOperation("Backup");
                                }
                            }
                        });
                });
        }

        #region protected methods

        protected void RegisterDisplayNameChangedListener(List<UpdateModel> models)
        {
            if (models != null)
            {
                // Each model gets one handler, which is paired with the removal in
                // UnregisterDisplayNameChangedListener.
                foreach (var updateModel in models)
                {
                    updateModel.DisplayNameChanged += UpdateOnDisplayNameChanged;
                }
            }
        }

        protected void UnregisterDisplayNameChangedListener(List<UpdateModel> models)
        {
            if (models != null)
            {
                foreach (var updateModel in models)
                {
                    updateModel.DisplayNameChanged -= UpdateOnDisplayNameChanged;
                }
            }
        }

        public abstract void SetUpModels(IOperationQueue queue);

        protected abstract void UpdateOnDisplayNameChanged(Object sender, EventArgs e);

        protected void UpdateRepoOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Other repository property changes are ignored here.
            if (e.PropertyName.Equals("CurrentQueueProgress"))
            {
                if (m_queueProgress != null)
                {
                    // The old progress object is detached first so it cannot keep calling into
                    // this pod after it is replaced.
                    m_queueProgress.PropertyChanged -= CurrentQueueProgressPropertyChanged;
                }
                m_queueProgress = m_updateRepo.CurrentQueueProgress;
                if (m_queueProgress != null)
                {
                    m_queueProgress.PropertyChanged += CurrentQueueProgressPropertyChanged;
                }
            }
        }

        protected abstract void CurrentQueueProgressPropertyChanged(object sender, PropertyChangedEventArgs e);

        protected void UpdatePodHeader()
        {
            // All of these properties are derived from Updates or from subclass state, so each one
            // is raised whenever the list changes.
            RaisePropertyChanged(() => HeaderPath);
            RaisePropertyChanged(() => HeaderText);
            RaisePropertyChanged(() => HeaderSubtitleText);
            RaisePropertyChanged(() => HeaderErrorText);
            RaisePropertyChanged(() => IsPodUpdateRunning);
            RaisePropertyChanged(() => IsPodUpToDate);
            RaisePropertyChanged(() => IsPodVisible);
            RaisePropertyChanged(() => UpToDateText);
            RaisePropertyChanged(() => EstimatedCompletionTime);
        }

        private string GetErrorTextForUpdates(IEnumerable<UpdateModel> updates)
        {
            // Counts only updates that have progress and a set error code.
            var errorUpdates = updates.Where(x => x.DeviceOpProgress != null && x.DeviceOpProgress.ErrorCode != DeviceOpErrorCode.None);
            if (!errorUpdates.Any())
            {
                return null;
            }

            // When two or more updates fail, the text gives only their count, not what kind of
            // error each has.
            if (errorUpdates.Count() > 1)
            {
                return String.Format(Resources.UpdateErrorMultiple, errorUpdates.Count());
            }

            // Masking with CategoryMask reduces a specific error code to its category, so any
            // write, read or map failure shows the same installation message.
            switch ((DeviceOpErrorCode)((int)errorUpdates.First().DeviceOpProgress.ErrorCode & (int)DeviceOpErrorCode.CategoryMask))
            {
                case DeviceOpErrorCode.WriteError:
                case DeviceOpErrorCode.ReadError:
                case DeviceOpErrorCode.MapError:
                {
                    return Resources.UpdateErrorInstallation;
                }
                case DeviceOpErrorCode.DownloadError:
                {
                    return Resources.UpdateErrorDownload;
                }
                default:
                {
                    return Resources.UpdateErrorUnknown;
                }
            }
        }

        #endregion

        #region private members

        /// <summary>
        /// Starts as an empty list, so the derived properties work before SetUpModels first runs.
        /// </summary>
        private List<UpdateModel> m_updates = new List<UpdateModel>();

        #endregion
    }
}
