/*
 * Lets the user meet map install prerequisites by freeing device space, installing to an SD card,
 * or choosing a smaller region, or, in golf mode, choosing golf maps. Each public constructor
 * chains into a private one that stores the services, looks up the device's operation queue and
 * registers for menu-change messages. Each public constructor then picks the first child view. The
 * screen alternates between the options menu (IsShowingInterrogatorOptions true, CurrentView null)
 * and one child view model held in CurrentView, which the Display* commands swap in. Strings sent
 * on the interrogator menu token either jump to region select or return to the menu, and Cleanup
 * drops that registration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Dorleren.Cartography.MapUpdate.Client.Core.Device;
using Dorleren.Cartography.MapUpdate.Client.Core.Interrogator.MapContent.Golf;
using Dorleren.Cartography.MapUpdate.Client.Core.Messaging;
using Dorleren.Cartography.MapUpdate.Client.Core.Modal;
using Dorleren.Cartography.MapUpdate.Client.Core.Models;
using Dorleren.Cartography.MapUpdate.Client.Core.Mvvm;
using Dorleren.Cartography.MapUpdate.Client.Core.Operation;
using Dorleren.Cartography.MapUpdate.Client.Core.Properties;
using Dorleren.Cartography.MapUpdate.Client.Core.Repositories;
using Dorleren.Cartography.MapUpdate.CoreLibrary;
using Dorleren.Cartography.MapUpdate.Device.DataTypes;
using Dorleren.Cartography.MapUpdate.Device.IO;
using Dorleren.Cartography.MapUpdate.GLib;
using Dorleren.Cartography.MapUpdate.GLib.Testing;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;

namespace Dorleren.Cartography.MapUpdate.Client.Core.MapUpdate
{
  public class InterrogatorViewModel : NotifyOnUIThreadViewModelBase
  {
    #region Enums

    /// <summary>
    /// Values are powers of two so they combine; the two-argument public constructor passes Removal
    /// | Sd | Region, and a cleared flag suppresses that option even when a prerequisite calls for
    /// it.
    /// </summary>
    [Flags]
    public enum DisplayOptions
    {
      None = 0,
      Removal = 1,
      Sd = 2,
      Region = 4
    }

    /// <summary>
    /// Decides what DisplayRegionSelect opens: Standard builds a region selector from m_options,
    /// GolfMaps a golf map chooser from m_availableMaps.
    /// </summary>
    private enum InterrogatorMode
    {
      Standard,
      GolfMaps
    }
    #endregion // Enums
    #region Fields

    private readonly IDeviceIO m_deviceIo;
    private readonly IOperationQueueRepository m_operationRepo;
    private readonly IOperationQueue m_queue;
    private readonly IDeviceOpProgress m_opProgress;
    /// <summary>
    /// Set only by the standard constructor; it stays null in golf mode, and SDInformation allows
    /// for that by using a minimum size of zero.
    /// </summary>
    private readonly IMapInstallOptions m_options;
    private readonly IModalService m_modalService;
    /// <summary>
    /// Handed to RegionSelectViewModel along with the other region-select arguments.
    /// </summary>
    private readonly bool m_displayInstallLocations;
    private readonly InterrogatorMode m_mode;
    /// <summary>
    /// Set only by the golf constructor; null in standard mode.
    /// </summary>
    private readonly List<UpdateModel> m_availableMaps;

    private bool m_canChangeRegion;
    private bool m_canFreeSpace;
    private bool m_canUseSd;
    private ViewModelBase m_currentView;
    private bool m_isShowingInterrogatorOptions;
    #endregion

    /// <summary>
    /// Shared setup for every public constructor; it leaves CurrentView unset, so each caller must
    /// choose the first view itself.
    /// </summary>
    private InterrogatorViewModel(IClientDevice device, IDeviceIO deviceIo, IOperationQueueRepository opRepo, IDeviceOpProgress opProgress, IModalService modalService)
    {
      GAssert.ArgumentIsNotNull(() => device);
      GAssert.ArgumentIsNotNull(() => deviceIo);
      GAssert.ArgumentIsNotNull(() => opRepo);
      GAssert.ArgumentIsNotNull(() => opProgress);
      GAssert.ArgumentIsNotNull(() => modalService);

      Device = device;
      m_deviceIo = deviceIo;
      m_operationRepo = opRepo;
      m_opProgress = opProgress;
      m_modalService = modalService;
      // The queue is found by the device's UnitID and is handed to the free-space, language and
      // golf child views; the assert below requires it to exist.
      m_queue = m_operationRepo.GetOperationQueue(device.UnitID);

      GAssert.IsNotNull(() => m_queue, "Invalid device. A related operation queue does not exist.");

      GlobalBannerMessage.Send(string.Empty, GlobalMessageType.PassiveHide);

      // Paired with the Unregister in Cleanup; every string sent with this token reaches
      // OnInterrogatorMenuChangeToken.
      Messenger.Default.Register<string>(this, Tokens.InterrogatorMenuChangeToken, OnInterrogatorMenuChangeToken);

      NavBackCommand = new RelayCommand(NavBack);

      DisplayFreeSpaceCommand = new RelayCommand(DisplayFreeSpace);
      DisplayRegionSelectCommand = new RelayCommand(DisplayRegionSelect);
      DisplaySdCommand = new RelayCommand(DisplaySd);

    }

    #region Constructors
    /// <summary>
    /// Full fledged interrogator.
    /// </summary>
    /// <param name="device" />
    /// <param name="deviceIo" />
    /// <param name="opRepo" />
    /// <param name="opProgress" />
    /// <param name="options" />
    /// <param name="modalService" />
    public InterrogatorViewModel(IClientDevice device, IDeviceIO deviceIo, IOperationQueueRepository opRepo, IDeviceOpProgress opProgress, IMapInstallOptions options, IModalService modalService, bool displayComputerInstall = true)
        : this(device,deviceIo, opRepo, opProgress, options, modalService, DisplayOptions.Removal | DisplayOptions.Sd | DisplayOptions.Region, displayComputerInstall)
    {
    }

    /// <summary>
    /// Interrogator that doesn't allow the user to change the install region when selecting computer install.
    /// </summary>
    /// <param name="device" />
    /// <param name="deviceIo" />
    /// <param name="opRepo" />
    /// <param name="opProgress" />
    /// <param name="options" />
    /// <param name="modalService" />
    public InterrogatorViewModel(IClientDevice device, IDeviceIO deviceIo, IOperationQueueRepository opRepo,
      IDeviceOpProgress opProgress, IMapInstallOptions options, IModalService modalService, DisplayOptions display, bool displayComputerInstall) 
      :this(device, deviceIo, opRepo, opProgress, modalService)
    {
      // The private constructor has already run, so m_queue and the commands exist here.
      GAssert.ArgumentIsNotNull(() => options);
      m_options = options;
      m_displayInstallLocations = displayComputerInstall;
      m_mode = InterrogatorMode.Standard;

      // File removal takes precedence: when required and allowed, only CanFreeSpace is set,
      // CanUseSd and CanChangeRegion stay false, and the flow starts on the language choice view.
      if (m_options.Prerequisites.Contains(MapInstallPrerequisite.FileRemovalRequired) && display.HasFlag(DisplayOptions.Removal))
      {
        CanFreeSpace = true;
        IsShowingInterrogatorOptions = false;
        CurrentView = new ChooseLanguageViewModel(m_queue, m_opProgress, m_options, m_modalService);
      }
      else
      {
        // SD is offered only when an SD prerequisite is present and the Sd flag is set.
        if (m_options.Prerequisites.Contains(MapInstallPrerequisite.SDRequired) || m_options.Prerequisites.Contains(MapInstallPrerequisite.SDConfirmationRequired))
        {
          if (display.HasFlag(DisplayOptions.Sd))
          {
            CanUseSd = true;
          }
        }

        // Region change is offered for either the smaller-region or under-2GB prerequisite, again
        // only with its flag set.
        if (m_options.Prerequisites.Contains(MapInstallPrerequisite.SmallerRegionRequired) || m_options.Prerequisites.Contains(MapInstallPrerequisite.Under2GBMapRequired))
        {
          if (display.HasFlag(DisplayOptions.Region))
          {
            CanChangeRegion = true;
          }
        }

        // With SD confirmation required and SD allowed, the intro is skipped; e.g. prerequisites
        // {SDConfirmationRequired} with default flags give CanUseSd true and start on the SD
        // install view.
        if (CanUseSd && m_options.Prerequisites.Contains(MapInstallPrerequisite.SDConfirmationRequired))
        {
          DisplaySd();
        }
        else
        {
          IsShowingInterrogatorOptions = false;
          // The intro view receives the prerequisite list.
          CurrentView = new InterrogatorIntroViewModel(m_opProgress, m_modalService, m_options.Prerequisites);
        }
      }
    }

    /// <summary>
    /// Golf maps interrogator
    /// </summary>
    /// <param name="device" />
    /// <param name="deviceIo" />
    /// <param name="opRepo" />
    /// <param name="opProgress" />
    /// <param name="modalService" />
    /// <param name="availableMaps"> </param>
    public InterrogatorViewModel(IClientDevice device, IDeviceIO deviceIo, IOperationQueueRepository opRepo, IDeviceOpProgress opProgress, IModalService modalService, List<UpdateModel> availableMaps)
      : this(device, deviceIo, opRepo, opProgress,  modalService)
    {
      GAssert.ArgumentIsNotNull(() => availableMaps);
      m_availableMaps = availableMaps;
      m_mode = InterrogatorMode.GolfMaps;
      // Golf mode always enables region change and never SD or free space, so a return-to-menu
      // message shows the menu rather than leaving.
      CanChangeRegion = true;

      IsShowingInterrogatorOptions = false;
      CurrentView = new InterrogatorIntroViewModel(m_opProgress, m_modalService);
    }
    #endregion

    #region Properties
    public string CancelText
    {
      // Lower-cases the localized cancel text using the current culture.
      get { return Resources.Cancel.ToLower(); }
    }

    public bool CanChangeRegion
    {
      get { return m_canChangeRegion; }
      set
      {
        m_canChangeRegion = value;
        RaisePropertyChanged(() => CanChangeRegion);
      }
    }

    public bool CanFreeSpace
    {
      get { return m_canFreeSpace; }
      set
      {
        m_canFreeSpace = value;
        RaisePropertyChanged(() => CanFreeSpace);
      }
    }

    public bool CanUseSd
    {
      get { return m_canUseSd; }
      set
      {
        m_canUseSd = value;
        RaisePropertyChanged(() => CanUseSd);
      }
    }

    public IClientDevice Device { get; private set; }

    public ViewModelBase CurrentView
    {
      get { return m_currentView; }
      set
      {
        m_currentView = value;
        RaisePropertyChanged(() => CurrentView);
      }
    }

    public bool IsShowingInterrogatorOptions
    {
      get { return m_isShowingInterrogatorOptions; }
      set
      {
        m_isShowingInterrogatorOptions = value;
        RaisePropertyChanged(() => IsShowingInterrogatorOptions);
      }
    }

    /// <summary>
    /// Picks a packaged image URI by the device's slot type; any slot type other than full or micro
    /// SD gets the generic picture, and a null Device yields an empty string.
    /// </summary>
    public String SDImagePath
    {
      get
      {
        if (Device == null)
          return String.Empty;

        switch(Device.ExpansionSlotType)
        {
          case CoreExpansionSlotType.FullSD:
            return "pack://application:,,,/Dorleren.Cartography.MapUpdate.Client.Core;component/Resources/Graphics/Graphic_lrg_SDcard.png";
          case CoreExpansionSlotType.MicroSD:
            return "pack://application:,,,/Dorleren.Cartography.MapUpdate.Client.Core;component/Resources/Graphics/Graphic_lrg_microSDcard.png";
          default:
            return "pack://application:,,,/Dorleren.Cartography.MapUpdate.Client.Core;component/Resources/Graphics/temp_sd_pic.png";
        }
      }
    }

    public String SDInformation
    {

      get
      {
        String expansionCardSizeString = String.Empty;

        switch (Device.ExpansionSlotType)
        {
          case CoreExpansionSlotType.FullSD:
            expansionCardSizeString = Resources.SDCard;
            break;
          case CoreExpansionSlotType.MicroSD: 
            expansionCardSizeString = Resources.MicroSDCard;
            break;
          default:
            expansionCardSizeString = Resources.DualSDCard;
            break;
        }
        
        // A null m_options, as in golf mode, counts as zero and so ends at the 4 GB floor.
        double minimumRequiredSizeInBytes = m_options != null ? m_options.MinimumSDCardKB : 0;
        
        // scale up by 10% for padding, also minimum should at least be 4GB
        double minimumRequiredSizeInGB = Math.Ceiling((minimumRequiredSizeInBytes * 1.1) / 1024/ 1024);
        // MinimumSDCardKB is padded by 10%, divided by 1024 twice and rounded up; e.g. 3,000,000 →
        // 3,300,000 → about 3.15 → 4, and 5,000,000 → 5,500,000 → about 5.25 → 6. The floor then
        // lifts anything up to about 3,813,000 to 4.
        minimumRequiredSizeInGB = Math.Max(4, minimumRequiredSizeInGB);

        // Format arguments are the card type name and the whole-number gigabyte size.
        return String.Format(Resources.SDInterrogatorOption, expansionCardSizeString, minimumRequiredSizeInGB);
      }
    }
    #endregion // Properties
    #region Commands
    public RelayCommand NavBackCommand { get; private set; }
    /// <summary>
    /// An open SD install view is given OnClose first; the modal is then left with true only when
    /// the operation phase is Failed.
    /// </summary>
    public void NavBack()
    {
      var sdInstallViewModel = CurrentView as SdCardInstallViewModel;
      if (sdInstallViewModel != null)
      {
        sdInstallViewModel.OnClose();
      }

      var rt = m_opProgress.Phase == OperationPhase.Failed;
      m_modalService.GoBackward(rt);
    }
    #endregion

    public RelayCommand DisplayFreeSpaceCommand { get; private set; }
    /// <summary>
    /// Like each Display* method, hides the menu before swapping in the child view, so menu and
    /// child view are never shown together.
    /// </summary>
    public void DisplayFreeSpace()
    {
      IsShowingInterrogatorOptions = false;
      CurrentView = new FreeDeviceSpaceViewModel(m_queue, m_opProgress, m_options, m_modalService);
    }

    public RelayCommand DisplayRegionSelectCommand { get; private set; }
    public void DisplayRegionSelect()
    {
      IsShowingInterrogatorOptions = false;
      switch (m_mode)
      {
        case InterrogatorMode.Standard:
          // The Under2GBMapRequired prerequisite is passed on as only2GbMaps to narrow the region
          // choice.
          var only2GbMaps = m_options.Prerequisites.Contains(MapInstallPrerequisite.Under2GBMapRequired);
          CurrentView = new RegionSelectViewModel(Device, m_operationRepo, m_opProgress, m_options, m_modalService, m_displayInstallLocations,only2GbMaps);
          break;
        case InterrogatorMode.GolfMaps:
          CurrentView = new GolfMapsViewModel(m_modalService, m_queue, m_opProgress, m_availableMaps);
          break;
      }
    }

    public RelayCommand DisplaySdCommand { get; private set; }
    /// <summary>
    /// Also called directly by the standard constructor when SD confirmation is required.
    /// </summary>
    public void DisplaySd()
    {
      IsShowingInterrogatorOptions = false;
      CurrentView = new SdCardInstallViewModel(Device, m_deviceIo, m_operationRepo, m_opProgress, m_options, m_modalService);
    }

    private void OnInterrogatorMenuChangeToken(string message)
    {
      // The region-select token jumps straight to region selection; any other string means return
      // to the menu.
      if (message.Equals(Tokens.MoveToRegionSelectOptionToken))
      {
        DisplayRegionSelect();
      }
      else
      {
        // If there's only one option, there's no need to show the menu, go back.
        if (CanUseSd && !CanChangeRegion && !CanFreeSpace)
        {
          NavBack();
        }
        else
        {
          // CurrentView is cleared so no child view stays on screen with the menu.
          IsShowingInterrogatorOptions = true;
          CurrentView = null;
        }
      }
    }

    public override void Cleanup()
    {
      // Stops this instance from receiving further menu-change messages before the base cleanup
      // runs.
      Messenger.Default.Unregister<string>(this, Tokens.InterrogatorMenuChangeToken, OnInterrogatorMenuChangeToken);

      base.Cleanup();
    }
  }
}
