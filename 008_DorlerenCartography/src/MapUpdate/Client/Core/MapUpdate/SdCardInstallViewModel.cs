/*
 * Drives the page that gets an SD card ready for a map install, showing text and images that
 * depend on the device's expansion slot type. On Continue it proceeds at once when the install
 * options already require SD confirmation. Otherwise it polls the card on a BackgroundWorker until
 * the card is seen or five tries pass. When the free space found exceeds MinimumSDCardKB,
 * ContinueInstall picks an SD install strategy, hands it to the device's operation queue, writes
 * an empty file to the card in the background and closes the modal with GoBackward(true);
 * otherwise IsWaitingForSd is set and Continue is enabled again. NavBack and OnClose cancel any
 * running check.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Dorleren.Cartography.MapUpdate.Client.Core.Device;
using Dorleren.Cartography.MapUpdate.Client.Core.Modal;
using Dorleren.Cartography.MapUpdate.Client.Core.Mvvm;
using Dorleren.Cartography.MapUpdate.Client.Core.Operation;
using Dorleren.Cartography.MapUpdate.Client.Core.Properties;
using Dorleren.Cartography.MapUpdate.Client.Core.Repositories;
using Dorleren.Cartography.MapUpdate.CoreLibrary;
using Dorleren.Cartography.MapUpdate.Device.DataTypes;
using Dorleren.Cartography.MapUpdate.Device.IO;
using Dorleren.Cartography.MapUpdate.GLib.Logging;
using Dorleren.Cartography.MapUpdate.GLib.Testing;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;

namespace Dorleren.Cartography.MapUpdate.Client.Core.MapUpdate {
  public class SdCardInstallViewModel : NotifyOnUIThreadViewModelBase {
    public SdCardInstallViewModel(IClientDevice device, IDeviceIO deviceIo, IOperationQueueRepository opRepo,
                                  IDeviceOpProgress opProgress, IMapInstallOptions options, IModalService modalService) {
      GAssert.ArgumentIsNotNull(() => device, "device");
      GAssert.ArgumentIsNotNull(() => deviceIo, "deviceIo");
      GAssert.ArgumentIsNotNull(() => opRepo, "opRepo");
      GAssert.ArgumentIsNotNull(() => opProgress, "opProgress");
      GAssert.ArgumentIsNotNull(() => options, "options");
      GAssert.ArgumentIsNotNull(() => modalService, "modalService");
      // The SD checks in bg_DoWork and the file write in ContinueInstall all pass MountPoint to
      // the device IO, so a device without one is refused here.
      if(device.MountPoint == null) {
        throw new ArgumentNullException("SdCardInstallViewModel: MountPoint cannot be null");
      }

      Device = device;
      m_deviceIo = deviceIo;
      m_opProgress = opProgress;
      m_options = options;
      m_modalService = modalService;
      // The operation queue is looked up by the device's UnitID; ContinueInstall hands the chosen
      // strategy to it.
      m_queue = opRepo.GetOperationQueue(device.UnitID);
      GAssert.IsNotNull(() => m_queue, "Invalid device. A related operation queue does not exist.");

      // Continue is disabled while IsCheckingSd is true; the IsCheckingSd setter raises
      // CanExecuteChanged so the button follows it.
      ContinueCommand = new RelayCommand(VerifySpaceOnSd, () => !IsCheckingSd, keepTargetAlive: true);
      NavBackCommand = new RelayCommand(NavBack);
      NavigateCommand = new RelayCommand(Navigate);

      // MinimumSDCardKB plus 10 percent, divided by 1024 twice and rounded up: 8,000,000 KB gives
      // 8,800,000 / 1,048,576 ≈ 8.39, so 9, while 3,000,000 KB gives about 3.15, rounded to 4.
      m_requiredSpace = Math.Ceiling(m_options.MinimumSDCardKB*1.1/1024/1024);
      m_requiredSpace = Math.Max(4, m_requiredSpace); // we require at least 4 GB!!!

      // The displayed text uses this rounded figure, while bg_RunWorkerCompleted compares raw KB
      // against MinimumSDCardKB without the 10 percent margin.
      RequiredSdSpace = string.Format(Resources.SDRequiredSpace, m_requiredSpace);

      // Cancellation support lets NavBack and OnClose call CancelAsync; bg_DoWork checks
      // CancellationPending only between tries.
      m_sdCheckWorker.WorkerSupportsCancellation = true;
      m_sdCheckWorker.DoWork += bg_DoWork;
      m_sdCheckWorker.RunWorkerCompleted += bg_RunWorkerCompleted;
   
    }

    public bool IsSuggestingSd {
      // True when the options already demand SD confirmation, the same case in which
      // VerifySpaceOnSd skips the card check.
      get { return m_options.Prerequisites.Contains(MapInstallPrerequisite.SDConfirmationRequired); }
    }


    public IClientDevice Device {
      get { return m_device; }
      private set {
        // SDTypeDisplay and SDImagePath are computed from Device, so their change is raised with
        // it.
        if(m_device != value) {
          m_device = value;
          RaisePropertyChanged(() => Device);
          RaisePropertyChanged(() => SDTypeDisplay);
          RaisePropertyChanged(() => SDImagePath);
        }
      }
    }

    public bool IsCheckingSd {
      get { return m_isCheckingSd; }
      set {
        m_isCheckingSd = value;
        RaisePropertyChanged(() => IsCheckingSd);
        ContinueCommand.RaiseCanExecuteChanged();
      }
    }

    public bool IsWaitingForSd {
      get { return m_isWaitingForSd; }
      set {
        m_isWaitingForSd = value;
        RaisePropertyChanged(() => IsWaitingForSd);
      }
    }

    public string RequiredSdSpace {
      get { return m_requiredSdSpace; }
      set {
        m_requiredSdSpace = value;
        RaisePropertyChanged(() => RequiredSdSpace);
      }
    }

    public string SDCardInfo {
      get {
        // MicroSD slots get their own text; any other slot type, or no device, falls back to the
        // generic text.
        if(Device != null && 
          Device.ExpansionSlotType == CoreExpansionSlotType.MicroSD) {
          return Resources.MicroSdCardInfo;
        }
        return Resources.SdCardInfo;
      }
    }

    public string SdInfoText {
      get { return m_sdInfoText; }
      set {
        m_sdInfoText = value;
        RaisePropertyChanged(() => SdInfoText);
      }
    }

    public string SdInstructions {
      get {
        string strExLocation;

        // Unlike SDTypeDisplay there is no null check, so reading this with a null Device throws;
        // any slot other than FullSD or MicroSD is shown with the dual-card text.
        switch(Device.ExpansionSlotType) {
          case CoreExpansionSlotType.FullSD:
            strExLocation = Resources.SDCard;
            break;

          case CoreExpansionSlotType.MicroSD:
            strExLocation = Resources.MicroSDCard;
            break;

          default:
            strExLocation = Resources.DualSDCard;
            break;
        }

        // Inserts the slot name and the rounded figure from m_requiredSpace.
        return string.Format(Resources.SDInstructions, strExLocation, m_requiredSpace);
      }
    }

    public string SdInstructionsIntro {
      get {
        string strExLocation;

        switch(Device.ExpansionSlotType) {
          case CoreExpansionSlotType.FullSD:
            strExLocation = Resources.SDCard;
            break;

          case CoreExpansionSlotType.MicroSD:
            strExLocation = Resources.MicroSDCard;
            break;

          default:
            strExLocation = Resources.DualSDCard;
            break;
        }
        // Same slot mapping as SdInstructions, without the size figure.
        return string.Format(Resources.SDInstructionsIntro, strExLocation);
      }
    }

    public string SDTypeDisplay {
      get {
        if(Device == null) return string.Empty;

        switch(Device.ExpansionSlotType) {
          case CoreExpansionSlotType.FullSD:
            return Resources.SDCard;

          case CoreExpansionSlotType.MicroSD:
            return Resources.MicroSDCard;

          default:
            return Resources.DualSDCard;
        }
      }
    }

    public string SDImagePath {
      get {
        if(Device == null) return string.Empty;

        // Returns a WPF pack URI to an image bundled in this assembly, matching the slot type;
        // empty when there is no device.
        switch(Device.ExpansionSlotType) {
          case CoreExpansionSlotType.FullSD:
            return "pack://application:,,,/Dorleren.Cartography.MapUpdate.Client.Core;component/Resources/Graphics/Connect_Full_SD_Card.png";

          case CoreExpansionSlotType.MicroSD:
            return "pack://application:,,,/Dorleren.Cartography.MapUpdate.Client.Core;component/Resources/Graphics/Connect_MicroSD_Card.png";

          default:
            return "pack://application:,,,/Dorleren.Cartography.MapUpdate.Client.Core;component/Resources/Graphics/Graphic_lrg_SDcard.png";
        }
      }
    }
    public string SDRegionInfo {
      get {
        if(m_options == null) return string.Empty;

        CoreMapUpdateDto mapUpdateObject = m_options.MapUpdate;
        string region;
    
        // A base map file update is cast to CoreDeviceUpdateDto for its name; other updates use
        // the first available content that is not a sub-region, then RecommendedContent when every
        // item is a sub-region or the list is empty.
        if(mapUpdateObject.MapUpdateType == CoreMapUpdateType.BaseMapFile) {
          region = ((CoreDeviceUpdateDto)mapUpdateObject).DisplayName;
        } else {
          CoreContentDto primaryRegion = mapUpdateObject.AvailableContent
                                                   .FirstOrDefault(x => !x.IsSubRegion);
          if(primaryRegion != null) {
            region = primaryRegion.DisplayName;
          } else {
            region = mapUpdateObject.RecommendedContent.DisplayName;
          }
        }

        return string.Format(Resources.SuggestingSd, region);
     }
    }

    public RelayCommand NavBackCommand { get; private set; }

    public RelayCommand NavigateCommand { get; private set; }

    public RelayCommand ContinueCommand { get; private set; }

    public void Navigate() {
      // Opens the page with the default handler; if Process.Start throws, it retries with Internet
      // Explorer, and a second failure is only logged.
      string url = "https://shop.example/shop/shop.do?pID=69976";
      try {
        Process.Start(url);
      } catch(Exception ex) {
        GLog.Warning("Error opening url: " + url);
        GLog.Warning(ex);

        //try IE
        try {
          Process.Start("iexplore.exe", url);
        } catch(Exception ex2) {
          GLog.Warning("Error opening url using Internet Explorer");
          GLog.Warning(ex2);
        }
      }
    }

    /// <summary>
    /// Closing the interrogator StepNavigator.  This determines what happens when the user
    /// cancels out of the interrogator.
    /// </summary>
    public void OnClose() {
      // CancelAsync only sets CancellationPending; a running check stops after its current try,
      // and the completed handler then ignores the result.
      m_sdCheckWorker.CancelAsync();
      GLog.Info("User closed interrogator while on SD Install page.");
    }

    /// <summary>
    /// Process a user's click on the previous button.  This will reverse a step in the interrogator.
    /// </summary>
    public void NavBack() {
      m_sdCheckWorker.CancelAsync();
      GLog.Info("User backed out of SDCard Install page.");

      // Empty string payload; listeners registered for this token handle the step change.
      Messenger.Default.Send(string.Empty, "InterrogatorMenuChangeToken");
    }

    public void VerifySpaceOnSd() {
      // After a failed operation the modal is closed at once; with ModalService, GoBackward(true)
      // needs the top entry to be a BackNavigationCallback<bool>, a cleanup-only entry or null,
      // otherwise it throws InvalidOperationException.
      if(m_opProgress.Phase == OperationPhase.Failed) {
        m_modalService.GoBackward(true);
        return;
      }

      if(m_options.Prerequisites.Contains(MapInstallPrerequisite.SDConfirmationRequired)) {
        ContinueInstall();
        return;
      }

      GLog.Info("Looking for SD card.");
      // Clears the waiting prompt and disables Continue before the check starts.
      IsWaitingForSd = false;
      IsCheckingSd = true;

      // A repeated call while a check runs does not start another.
      if(!m_sdCheckWorker.IsBusy) {
        m_sdCheckWorker.RunWorkerAsync();
      }
    }

    private void ContinueInstall() {
      var coreMapUpdate = m_options.MapUpdate;
      MapInstallStrategy strategy;

      // A sub-region install also needs its parent region, so the parent's part number goes to the
      // combined strategy.
      if(coreMapUpdate.RecommendedContent.IsSubRegion) {
        string subRegionPartNum = coreMapUpdate.RecommendedContent.ParentRegionPartNumber;
        strategy = MapInstallStrategy.CreateSDAndRegionStrategy(subRegionPartNum, m_options);
      } else {
        strategy = MapInstallStrategy.CreateSDStrategy(m_options);
      }

      m_queue.ContinueMapInstall(strategy);

      // The empty file is written on a pool thread without waiting, so the modal may close below
      // before the write finishes; only IOException is caught and logged.
      Task.Factory.StartNew(() => {
        var sdTransferObject = TransferObject.CreateDataTransferObject(new byte[0],
                                                                       @"Dorleren\gmappupdate.gsd",
                                                                       TransferObject.StorageLocation.Sd);
        try {
          m_deviceIo.TransferFileToDevice(Device.MountPoint, sdTransferObject, null);
        } catch(System.IO.IOException exception) {
          GLog.Warning("Unable to write initial SD map install file");
          GLog.Warning(exception);
        }
      });

      m_modalService.GoBackward(true);
    }

    private void bg_DoWork(object sender, DoWorkEventArgs e) {
      //only wait up to 5 seconds for the SD card to be recognized
      m_spaceOnSd = 0;
      int retryCount = 0;
      bool directoryExists = false;

      do {
        m_deviceIo.RefreshSD(Device.MountPoint);

        //check if the directory is there, indicating the SD is recognized
        directoryExists = m_deviceIo.DirectoryExistsSD(Device.MountPoint, "");

        if(directoryExists) {
          // Free space is divided by 1024 before being compared with MinimumSDCardKB.
          m_spaceOnSd = m_deviceIo.FreeSDSpace(Device.MountPoint) / 1024;
        } else {
          System.Threading.Thread.Sleep(1000); //if SDCard isn't accessible yet, check again soon
        }

        retryCount++;

      } while(retryCount < 5 && !directoryExists && !m_sdCheckWorker.CancellationPending);

      // Marks the run cancelled so bg_RunWorkerCompleted returns before touching IsCheckingSd or
      // continuing.
      e.Cancel = m_sdCheckWorker.CancellationPending;
    }

    private void bg_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e) {
      // A cancelled check leaves IsCheckingSd true and neither continues nor prompts.
      if(e.Cancelled) return;

      GLog.Info("Finished looking for SD card.");
      IsCheckingSd = false;

      // Strictly greater: with MinimumSDCardKB 4,000,000, a card reporting exactly 4,000,000 is
      // rejected and IsWaitingForSd is set.
      if(m_options.MinimumSDCardKB < m_spaceOnSd) {
        GLog.Info("Detected a viable SD card");
        GLog.Info("Space on SD card: {0}", m_spaceOnSd);
        GLog.Info("Minimum space needed on SD card: {0}", m_options.MinimumSDCardKB);
        ContinueInstall();
      } else {
        GLog.Warning("No viable SD card found.");
        IsWaitingForSd = true;
      }
    }

    private readonly IDeviceIO m_deviceIo;     
    private readonly IDeviceOpProgress m_opProgress;
    private readonly IMapInstallOptions m_options;
    private readonly IOperationQueue m_queue;
    private readonly IModalService m_modalService;     //Service used to display the modal overlays
    private readonly BackgroundWorker m_sdCheckWorker = new BackgroundWorker();
    /// <summary>
    /// Written on the worker thread in bg_DoWork, read in bg_RunWorkerCompleted.
    /// </summary>
    private long m_spaceOnSd;
    /// <summary>
    /// Rounded figure shown to the user, at least 4.
    /// </summary>
    private readonly double m_requiredSpace;

    private IClientDevice m_device;
    private bool m_isCheckingSd;
    private bool m_isWaitingForSd;
    private string m_requiredSdSpace;
    private string m_sdInfoText;
  }
}
