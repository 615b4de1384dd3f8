/*
 * Shows the state of device sync operations to a bound view. SetUpSyncs attaches an operation
 * queue, and each queue change reruns SetupProgresses. That method picks the first download and
 * first upload SyncProgress from the queue, re-wires their Phase notifications and raises change
 * notifications for the derived properties. OnActivate and Cleanup attach and detach core service
 * and device repository handlers, which refresh visibility, last-sync text and the
 * authentication-failure flag for the current device only. ViewDataCommand opens a web page for
 * the current device.
 */
using System;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using System.Collections.Generic;
using GalaSoft.MvvmLight.Command;
using CommonServiceLocator;
using Dorleren.Cartography.MapUpdate.Client.Core.Repositories;
using Dorleren.Cartography.MapUpdate.Device.DataTypes;
using Dorleren.Cartography.MapUpdate.Client.Core.Device;
using System.Diagnostics;
using System.Globalization;
using Dorleren.Cartography.MapUpdate.GLib.Logging;
using System.Linq;
using System.Windows;
using Dorleren.Cartography.MapUpdate.Client.Core.Operation;
using Dorleren.Cartography.MapUpdate.Client.Core.Sync;
using Dorleren.Cartography.MapUpdate.Client.renu.Classes;
using Dorleren.Cartography.MapUpdate.Client.renu.Properties;
using Dorleren.Cartography.MapUpdate.CoreLibrary;

namespace Dorleren.Cartography.MapUpdate.Client.renu.ViewModels
{
  /// <summary>
  /// View model for the Sync data in the applications main data pod
  /// </summary>
  public class SyncPodViewModel : PodViewModel
  {
    #region Private Attributes
    
    private readonly IDeviceRepository m_deviceRepo;
    private readonly CoreService m_coreService;
    /// <summary>
    /// Set by SetUpSyncs and null until then; SetupProgresses reads it without a null check, so it
    /// is only called once this is set.
    /// </summary>
    private IOperationQueue m_opQueue;
    /// <summary>
    /// OnActivate resets this field directly, bypassing the property, so no change notification is
    /// raised there.
    /// </summary>
    private bool m_syncAuthFail;

    #endregion

    #region Public Members...

    public bool IsHeaderVisible
    {
      get
      {
        return !String.IsNullOrEmpty(this.HeaderText);
      }
    }

    public String HeaderPath
    {
      get
      {
        return ExpressConstants.SyncHeaderGraphic;
      }
    }

    /// <summary>
    /// Counts the files of every sync that is not canceled: 2 download files plus 3 upload files
    /// give the plural text with 5 formatted in, and exactly 1 gives the singular text. With no
    /// files, the Counting phase shows the searching text; otherwise an active upload shows the
    /// syncing text, else the text is empty, which hides the header through IsHeaderVisible.
    /// </summary>
    public String HeaderText
    {
      get
      {
        int itemCount = 0;

        bool isSearchingForDevice = false;

        if (DownloadProgress != null && DownloadProgress.Phase != OperationPhase.Canceled)
        {
          itemCount += DownloadProgress.SyncStatusDto.Files.Count;
          isSearchingForDevice = (DownloadProgress.Phase == OperationPhase.Counting);
        }

        if (UploadProgress != null && UploadProgress.Phase != OperationPhase.Canceled)
        {
          itemCount += UploadProgress.SyncStatusDto.Files.Count;
          // When both syncs exist, the upload's phase replaces the download's result here.
          isSearchingForDevice = (UploadProgress.Phase == OperationPhase.Counting);
        }

        string message = string.Empty;

        if (itemCount == 1)
        {
          message = Resources.SyncItemToSync;
        }
        else if (itemCount > 0)
        {
          message = string.Format(Resources.SyncItemsToSync, itemCount);
        }
        else if (isSearchingForDevice)
        {
          message = Resources.SearchingForDevice;
        }
        else if (itemCount == 0 && IsUploading)
        {
          message = Resources.SyncSyncing;
        }

        return message;
      }
    }

    /// <summary>
    /// Needs a current device, because its UnitID is read without a null check. The pattern is the
    /// culture's short time followed by its long date; DateTime.MinValue from the core service
    /// means no sync was recorded and gives empty text.
    /// </summary>
    public String LastSyncText
    {
      get
      {
        DateTime lastSync = CoreService.Instance.GetLastSyncTime(m_deviceRepo.CurrentDevice.UnitID);

        CultureInfo culture = CultureInfo.CurrentCulture;
        var dateTimeFormat = String.Format("{0} {1}", culture.DateTimeFormat.ShortTimePattern, culture.DateTimeFormat.LongDatePattern);

        string text = string.Empty;
        if (lastSync != DateTime.MinValue)
        {
          text = string.Format(Resources.SyncLastSynced, lastSync.ToString(dateTimeFormat));
        }

        return text;
      }
    }

    public bool SyncAuthFail
    {
      get
      {
        return m_syncAuthFail;
      }

      set
      {
        m_syncAuthFail = value;
        this.RaisePropertyChanged(() => this.SyncAuthFail);
      }
    }

    /// <summary>
    /// Only the download sync decides the subtitle, so an upload on its own leaves it empty.
    /// </summary>
    public String HeaderSubtitleText
    {
      get
      {
        if (DownloadProgress != null)
        {
          if(DownloadProgress.SyncStatusDto.State == CoreSyncState.Finished)
          {
            return Resources.SyncComplete;
          }

          return Resources.SyncSyncing;
        }

        return string.Empty;
      }
    }

    /// <summary>
    /// Visible for a device with a valid social profile, or whenever a non-canceled sync exists
    /// even without one.
    /// </summary>
    public bool IsPodVisible
    {
      get
      {
        var dev = m_deviceRepo.CurrentDevice;
        return (dev != null && dev.SocialProfile.IsValid) || this.HasSyncItems;
      }
    }

    public SyncProgress DownloadProgress { get; set; }

    public string DownloadHeader
    {
      get
      {
        return DownloadProgress == null ? Resources.SyncNoDownloads : Resources.SyncDownloading;
      }
    }

    public SyncProgress UploadProgress { get; set; }

    public string UploadHeader
    {
      get
      {
        return UploadProgress == null ? Resources.SyncNoUploads : Resources.SyncUploading;
      }
    }

    public bool IsUploading
    {
      get
      {
        return UploadProgress != null && UploadProgress.Phase != OperationPhase.Canceled;
      }
    }

    public bool IsDownloading
    {
      get
      {
        return DownloadProgress != null && DownloadProgress.Phase != OperationPhase.Canceled;
      }
    }

    public bool HasSyncItems
    {
      get
      {
        return IsUploading || IsDownloading;
      }
    }

    /// <summary>
    /// A download error takes precedence; an upload error is reported only when the download has
    /// none.
    /// </summary>
    public DeviceOpErrorCode ErrorCode
    {
      get
      {
        if (DownloadProgress != null && DownloadProgress.ErrorCode != DeviceOpErrorCode.None)
        {
          return DownloadProgress.ErrorCode;
        }

        if (UploadProgress != null && UploadProgress.ErrorCode != DeviceOpErrorCode.None)
        {
          return UploadProgress.ErrorCode;
        }

        return DeviceOpErrorCode.None;
      }
    }

    public bool HasErrors
    {
      get
      {
        return (DownloadProgress != null && DownloadProgress.Phase == OperationPhase.Failed || (UploadProgress != null && UploadProgress.Phase == OperationPhase.Failed));
      }
    }

    public bool IsAntDevice
    {
      get
      {
        var dev = m_deviceRepo.CurrentDevice;
        return dev != null && dev.IsAntDevice;
      }
    }
    #endregion

    #region Constructors
    public SyncPodViewModel(IDeviceRepository deviceRepo, CoreService coreService)
    {
      GLog.Info("Sync pod loaded");

      m_deviceRepo = deviceRepo;
      m_coreService = coreService;
    }

    #endregion

    #region Functions

    /// <summary>
    /// Attaches the service and repository handlers. If a queue was attached earlier, it
    /// re-attaches its QueueChanged handler and refreshes the progresses. With nothing to sync, it
    /// sends an empty string on the CloseSyncExpanderToken channel so a listener can collapse the
    /// expander.
    /// </summary>
    protected override void OnActivate()
    {
      m_coreService.SyncComplete += this.CoreServiceOnSyncComplete;
      m_coreService.SyncAuthenticationFail += this.CoreServiceOnSyncAuthenticationFail;
      m_deviceRepo.CurrentDevicePropertiesChanged += DeviceRepoOnCurrentDevicePropertiesChanged;
      m_deviceRepo.CurrentDeviceSwitched += DeviceRepoOnCurrentDeviceSwitched;
      m_syncAuthFail = false;

      if (m_opQueue != null)
      {
        m_opQueue.QueueChanged += OperationQueueOnQueueChanged;
        this.SetupProgresses();
      }

      if(!this.HasSyncItems)
      {
        Messenger.Default.Send(string.Empty, "CloseSyncExpanderToken");
      }
    }
    #endregion

    /// <summary>
    /// Undoes the subscriptions made by OnActivate, SetUpSyncs and SetupProgresses, so the
    /// progresses, queue and services stop holding references to this view model through their
    /// delegates.
    /// </summary>
    public override void Cleanup()
    {
      if (DownloadProgress != null)
      {
        DownloadProgress.PropertyChanged -= ProgressPropertyChanged;
      }

      if (UploadProgress != null)
      {
        UploadProgress.PropertyChanged -= ProgressPropertyChanged;
      }

      if (m_opQueue != null)
      {
        m_opQueue.QueueChanged -= OperationQueueOnQueueChanged;
      }

      m_coreService.SyncComplete -= this.CoreServiceOnSyncComplete;
      m_deviceRepo.CurrentDevicePropertiesChanged -= DeviceRepoOnCurrentDevicePropertiesChanged;
      m_deviceRepo.CurrentDeviceSwitched -= DeviceRepoOnCurrentDeviceSwitched;
      m_coreService.SyncAuthenticationFail -= this.CoreServiceOnSyncAuthenticationFail;

      base.Cleanup();
    }

    /// <summary>
    /// Ignores null and the queue that is already attached, so repeated calls add no duplicate
    /// handlers. Otherwise it detaches from the old queue before attaching the new one, clears the
    /// authentication failure and rebuilds the progresses. ViewDataCommand is created here, so it
    /// stays null until a queue is supplied.
    /// </summary>
    public void SetUpSyncs(IOperationQueue opQueue)
    {
      if (opQueue == m_opQueue || opQueue == null)
      {
        return;
      }

      if (m_opQueue != null)
      {
        m_opQueue.QueueChanged -= OperationQueueOnQueueChanged;
      }
      m_opQueue = opQueue;
      m_opQueue.QueueChanged += OperationQueueOnQueueChanged;

      this.SyncAuthFail = false;

      this.SetupProgresses();

      if (!this.HasSyncItems)
      {
        Messenger.Default.Send(string.Empty, "CloseSyncExpanderToken");
      }

      this.ViewDataCommand = new RelayCommand(this.ViewData);
    }

    /// <summary>
    /// Each progress becomes the first SyncProgress of its type that the queue reports, or null
    /// when there is none.
    /// </summary>
    private void SetupProgresses()
    {
      IEnumerable<SyncProgress> syncs = m_opQueue.GetDeviceOpProgresses().OfType<SyncProgress>();

      // If the current progresses include a failure and the queue now reports no syncs, they are
      // kept so the error stays visible; otherwise both are replaced, even by null.
      if (!this.HasErrors || syncs.Any())
      {
        // Unsubscribing from the outgoing progress first stops a discarded progress from raising
        // notifications here and avoids a second handler when the same object is picked again.
        if (this.DownloadProgress != null)
        {
          this.DownloadProgress.PropertyChanged -= ProgressPropertyChanged;
        }
        this.DownloadProgress = syncs.FirstOrDefault(x => x.SyncStatusDto.Type == CoreSyncType.SyncDownload);
        if (this.DownloadProgress != null)
        {
          this.DownloadProgress.PropertyChanged += ProgressPropertyChanged;
        }
        if (this.UploadProgress != null)
        {
          this.UploadProgress.PropertyChanged -= ProgressPropertyChanged;
        }
        this.UploadProgress = syncs.FirstOrDefault(x => x.SyncStatusDto.Type == CoreSyncType.SyncUpload);
        if (this.UploadProgress != null)
        {
          this.UploadProgress.PropertyChanged += ProgressPropertyChanged;
        }

        this.RaisePropertyChanged(() => HeaderText);
        this.RaisePropertyChanged(() => IsHeaderVisible);
        this.RaisePropertyChanged(() => HeaderSubtitleText);
        this.RaisePropertyChanged(() => DownloadProgress);
        this.RaisePropertyChanged(() => DownloadHeader);
        this.RaisePropertyChanged(() => UploadProgress);
        this.RaisePropertyChanged(() => UploadHeader);
        this.RaisePropertyChanged(() => ErrorCode);
        this.RaisePropertyChanged(() => HasErrors);

        if (!this.HasSyncItems)
        {
          Messenger.Default.Send(string.Empty, "CloseSyncExpanderToken");
        }
      }


      // These are raised in every case, because device and phase state can change even when the
      // progresses are kept.
      this.RaisePropertyChanged(() => LastSyncText);
      this.RaisePropertyChanged(() => HasSyncItems);
      this.RaisePropertyChanged(() => IsUploading);
      this.RaisePropertyChanged(() => IsDownloading);
      this.RaisePropertyChanged(() => IsPodVisible);
    }

    private void DeviceRepoOnCurrentDevicePropertiesChanged(object sender, KnownDeviceEventArgs args)
    {
      this.RaisePropertyChanged(() => IsPodVisible);
    }

    private void DeviceRepoOnCurrentDeviceSwitched(object sender, KnownDeviceEventArgs args)
    {
      this.RaisePropertyChanged(() => IsPodVisible);
      this.RaisePropertyChanged(() => LastSyncText);
    }

    //called when we have a new client/server delta, try to figure out what we're working on, and display that to the user
    private void OperationQueueOnQueueChanged(object sender, EventArgs e)
    {
      this.SetupProgresses();
    }

    /// <summary>
    /// Only Phase changes refresh the derived flags and texts; other property changes are ignored
    /// here.
    /// </summary>
    private void ProgressPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
      if (e.PropertyName == "Phase")
      {
        this.RaisePropertyChanged(() => IsPodVisible);
        this.RaisePropertyChanged(() => IsUploading);
        this.RaisePropertyChanged(() => IsDownloading);
        this.RaisePropertyChanged(() => HasSyncItems);
        this.RaisePropertyChanged(() => HeaderText);
        this.RaisePropertyChanged(() => IsHeaderVisible);
        this.RaisePropertyChanged(() => ErrorCode);
        this.RaisePropertyChanged(() => HasErrors);
      }
    }

    /// <summary>
    /// Service events carry a unit ID, and only those for the current device update this pod. A
    /// completed sync clears the authentication failure and refreshes the last-sync time.
    /// </summary>
    private void CoreServiceOnSyncComplete(long unitId)
    {
      if (m_deviceRepo.CurrentDevice != null && m_deviceRepo.CurrentDevice.UnitID == unitId)
      {
        this.SyncAuthFail = false;
        this.RaisePropertyChanged(() => LastSyncText);
      }
    }

    private void CoreServiceOnSyncAuthenticationFail(long unitId)
    {
      if (m_deviceRepo.CurrentDevice != null && m_deviceRepo.CurrentDevice.UnitID == unitId)
      {
        this.SyncAuthFail = true;
      }
    }

    public RelayCommand ViewDataCommand { get; private set; }

    /// <summary>
    /// Falls back to the base connect URL when there is no current device, when the authenticated
    /// URL is blank, or when one of the caught core exceptions occurs. The URL goes to
    /// Process.Start, and any failure there is logged rather than allowed to propagate out of the
    /// command.
    /// </summary>
    private void ViewData()
    {
      var targetUrl = string.Empty;

      try
      {
        var device = m_deviceRepo.CurrentDevice;
        targetUrl = device == null ? CoreOverride.ConnectBaseUrl : CoreService.Instance.GetAuthenticatedConnectUrl(device.UnitID);

        if (string.IsNullOrWhiteSpace(targetUrl))
        {
          // Just go to the normal web url.
          targetUrl = CoreOverride.ConnectBaseUrl;
        }
      }
      catch (CoreServiceUnavailableException ex)
      {
        targetUrl = CoreOverride.ConnectBaseUrl;
        GLog.Warning(ex);
      }
      catch (CoreServiceCallFailedException ex)
      {
        targetUrl = CoreOverride.ConnectBaseUrl;
        GLog.Warning(ex);
      }
      catch (CoreException ex)
      {
        targetUrl = CoreOverride.ConnectBaseUrl;
        GLog.Warning(ex);
      }

      try
      {
        Process.Start(targetUrl);
      }
      catch (Exception ex)
      {
        GLog.Error("Unable to open Dorleren Connect");
        GLog.Error(ex);
      }
    }
  }
}
