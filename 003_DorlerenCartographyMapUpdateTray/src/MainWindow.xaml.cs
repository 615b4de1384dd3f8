using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Drawing = System.Drawing;
using System.Windows;
using System.Windows.Interop;
using Forms = System.Windows.Forms;
using Dorleren.Cartography.MapUpdate.CoreLibrary;
using Dorleren.Cartography.MapUpdate.CoreLibrary.EventReporting;
using Dorleren.Cartography.MapUpdate.CoreLibrary.Messages;
using Dorleren.Cartography.MapUpdate.GLib;
using Dorleren.Cartography.MapUpdate.GLib.IO;
using Dorleren.Cartography.MapUpdate.GLib.Logging;
using Dorleren.Cartography.MapUpdate.TrayApplication.Properties;
using Microsoft.Win32;

namespace Dorleren.Cartography.MapUpdate.TrayApplication
{
  /// <summary>
  /// Interaction logic for MainWindow.xaml
  /// </summary>
  public partial class MainWindow : Window
  {
    #region Constants

    /// <summary>
    /// WM_ENDSESSION. A nonzero wParam means the session is really ending, and that is recorded as
    /// a user-driven exit.
    /// </summary>
    private const int WM_ENDSESSION = 0x16;

    /// <summary>
    /// Amount of time to wait for any updates to come in from core-service
    /// </summary>
    private const int InitialDelayMilliseconds = 10000;

    /// <summary>
    /// Amount of time to wait before showing the a bubble message
    /// </summary>
    private const int BubbleDelayMilliseconds = 3000;

    /// <summary>
    /// Amount of time bewteen regular notification attempts
    /// </summary>
    private const int NotificationDelayMilliseconds = 604800000; //7 days

    /// <summary>
    /// Amount of time between syncing message animations
    /// </summary>
    private const int AnimationDelayMilliseconds = 175;

    #endregion

    #region Fields

    /// <summary>
    /// The NotifyIcon that appears on the sys tray.
    /// </summary>
    private Forms.NotifyIcon m_trayIcon;

    private readonly string m_installPath;
    private readonly Dictionary<string, CoreUpdateDto> m_updates;
    private readonly TrayDeviceManager m_trayDeviceManager;
    private readonly SyncProxyFolderManager m_syncProxyFolderManager;

    private readonly Dictionary<string, CoreSyncStatusDto> m_syncs;

    /// <summary>
    /// Timer used for startup purposes to ensure we have all the updates.
    /// </summary>
    private Timer m_initialTimer;

    /// <summary>
    /// Timer used to give the tray some time before popping up bubble messages
    /// </summary>
    private readonly Timer m_bubbleDelayTimer;

    private readonly Timer m_notificationTimer;

    /// <summary>
    /// -1 marks "no unit"; LaunchExpress checks m_launchUnitID against it.
    /// </summary>
    private long m_launchUnitID = -1;
    private long m_lastSyncUnitID = -1;
    private long m_syncConflictUnitId = -1;

    private string m_lastBalloonTip;
    private bool m_isBalloonEnabled;
    private bool m_hasSyncFailures;
    private bool m_hasTrackerConflictFailures;

    /// <summary>
    /// Action to run when the balloon tip is clicked.
    /// </summary>
    private Action m_clickAction;

    /// <summary>
    /// Object used for locking multi-threaded operations
    /// </summary>
    private static object s_lock;

    #endregion

    #region Properties

    private static string ConfigFilePath
    {
      //Construct the path to the configuration file stored in appdata\local\Dorleren\express\
      get
      {
        return GPath.MakeAppDataPath("autolaunch.config");
      }
    }

    #endregion

    #region Syncing

    private readonly Drawing.Icon[] m_iconFrames =
    {
      Properties.Resources.Express_Win_Icon_1,
      Properties.Resources.Express_Win_Icon_2,
      Properties.Resources.Express_Win_Icon_3,
      Properties.Resources.Express_Win_Icon_4,
      Properties.Resources.Express_Win_Icon_5,
      Properties.Resources.Express_Win_Icon_6,
      Properties.Resources.Express_Win_Icon_7,
    };

    private int m_currentFrame;
    private readonly Timer m_animateTimer;

    #endregion

    #region Constructors

    /// <summary>
    /// Initializes a new instance of the MainWindow class.
    /// </summary>
    public MainWindow()
    {
      using (GLogScope scope = new GLogScope())
      {
        Title = String.Format("Express {0}", Properties.Resources.Settings);
        InitializeComponent();

        s_lock = new object();

        // Setup the notify icon that will show up in the system tray.
        m_trayIcon = new Forms.NotifyIcon();
        m_trayIcon.Icon = Properties.Resources.Express_Win_Icon_1;
        m_trayIcon.BalloonTipTitle = Properties.Resources.DorlerenExpress;
        m_trayIcon.Text = Properties.Resources.DorlerenExpress;
        m_trayIcon.Visible = true;
        m_trayIcon.DoubleClick += TrayIconDoubleClick;
        m_trayIcon.BalloonTipClicked += TrayIconBalloonTipClicked;

        // Created stopped; StartTrayAnimation and StopTrayAnimation control it.
        m_animateTimer = new Timer(AnimateTimer_Elapsed, null, Timeout.Infinite, Timeout.Infinite);

        m_updates = new Dictionary<string, CoreUpdateDto>();

        // A one-shot timer, 10 seconds after start. If fetching fails it is not retried.
        m_initialTimer = new Timer(InitialTimer_Elapsed, null, InitialDelayMilliseconds, Timeout.Infinite);
        m_bubbleDelayTimer = new Timer(BubbleDelayTimer_Elapsed, null, Timeout.Infinite, Timeout.Infinite);

        m_lastBalloonTip = String.Empty;
        m_isBalloonEnabled = true;

        // Start in a bit to avoid everyone checking in at the exact same time
        int dueTime = GRandom.Next(0, 28800000); //random max of 8 hours
        // First check after a random delay of up to 8 hours. The finally block then reschedules it
        // every 7 days, even when fetching fails.
        m_notificationTimer = new Timer(NotificationTimer_Elapsed, null, dueTime, Timeout.Infinite);

        m_trayIcon.ContextMenu = new Forms.ContextMenu(
          new Forms.MenuItem[]
          {
            new Forms.MenuItem(Properties.Resources.MenuItemLaunch,
              (s, e) => { LaunchExpress(); }),
            new Forms.MenuItem(Properties.Resources.MenuItemExit,
              (s, e) => { CloseTrayApp(); })
          });

        try
        {
          // This is null when the key or value is absent. It ends up as an empty string, and
          // Process.Start is then given that.
          m_installPath = (string)Registry.GetValue(@"HKEY_CURRENT_USER\Software\Dorleren\Express", "InstallDir", null);

          if (m_installPath != null)
            m_installPath = Path.Combine(m_installPath, "express.exe");
        }
        catch (System.Security.SecurityException ex)
        {
          GLog.Error("Failed to retrieve Express installation directory from the registry.");
          GLog.Error(ex);
        }
        catch (IOException ex)
        {
          GLog.Error("Failed to retrieve Express installation directory from the registry.");
          GLog.Error(ex);
        }

        if (m_installPath == null)
          m_installPath = string.Empty;

        CoreService service = CoreService.Instance;
        service.UpdateStatusChanged += CoreServiceUpdateStatusChanged;
        service.MessageReceived += CoreServiceMessageReceived;
        service.DevicesUpdated += CoreServiceDevicesUpdated;
        service.DevicesAttached += CoreServiceDevicesAttached;

        try
        {
          List<CoreDeviceDto> devices = service.GetAllDevices(false);
          m_trayDeviceManager = new TrayDeviceManager(devices);
        }
        catch (Exception ex)
        {
          GLog.Error("Unable to get all devices from core-service");
          GLog.Error(ex);
          // When the devices can't be read, it starts with no devices. Later device events fill
          // the list.
          m_trayDeviceManager = new TrayDeviceManager(new List<CoreDeviceDto>());
        }

        // Initialize any proxy folders for tracker devices.
        m_syncProxyFolderManager = new SyncProxyFolderManager();

        // Get the list of syncs that are pending or in progress so we can start animating if any are in progress.
        m_syncs = new Dictionary<string, CoreSyncStatusDto>();

        foreach (CoreDeviceDto device in m_trayDeviceManager.Devices)
        {
          try
          {
            List<CoreSyncStatusDto> syncStatuses = service.GetSyncStatusesForDevice(device.UnitId);

            foreach (CoreSyncStatusDto status in syncStatuses)
            {
              // Completed syncs are left out, so only pending or running syncs start the animation
              // at startup.
              if (status.State == CoreSyncState.Finished)
                continue;

              m_syncs[status.Key] = status;
            }
          }
          catch (Exception ex)
          {
            GLog.Error("Failed to get sync status for device {0}", device.UnitId);
            GLog.Error(ex);
          }
        }

        if (m_syncs.Any())
        {
          StartTrayAnimation();
        }

        // Subscribed only after m_syncs is seeded, so sync events work from the in-progress list
        // built above.
        service.SyncStatusChanged += CoreServiceSyncStatusChanged;
      }
    }

    #endregion

    /// <summary>
    /// Called when the tray application initializes. 
    /// </summary>
    /// <param name="sender">Trigger event object</param>
    /// <param name="e">arguments</param>
    private void WindowLoaded(object sender, RoutedEventArgs e)
    {
      using (new GLogScope())
      {
        HwndSource source = HwndSource.FromHwnd(new WindowInteropHelper(this).Handle);
        source.AddHook(WndProc);

        // The window only hosts the message hook and stays hidden; the tray icon is the interface.
        Hide();
      }
    }

    private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
    {
      switch (msg)
      {
        case WM_ENDSESSION:
          if ((int)wParam > 0)
          {
            App.ExitReason = CoreExitReason.UserAction;
          }
          break;
        default:
          break;
      }

      // The message is not marked handled, so normal window processing still runs.
      return IntPtr.Zero;
    }

    /// <summary>
    /// Called when the application is attempting to close.
    /// </summary>
    /// <param name="sender">Trigger event object</param>
    /// <param name="e">Arguments.</param>
    private void WindowClosing(object sender, CancelEventArgs e)
    {
      using (new GLogScope())
      {
        //Cancel the close event so the application will keep running in the background.
        e.Cancel = true;

        //Hide the app.
        Hide();
      }
    }

    /// <summary>
    /// Called when the tray icon is double clicked.
    /// </summary>
    /// <param name="sender">Trigger event object</param>
    /// <param name="e">Arguments.</param>
    private void TrayIconDoubleClick(object sender, EventArgs e)
    {
      using (new GLogScope())
      {
        //Launch the app.
        LaunchExpress();
      }
    }

    private void TrayIconBalloonTipClicked(object sender, EventArgs e)
    {
      using (new GLogScope())
      {
        if (m_clickAction != null)
          m_clickAction();
      }
    }

    /// <summary>
    /// Determines whether the application will launch Express after a package has been installed.
    /// </summary>
    /// <returns></returns>
    private bool LoadLaunchSetting()
    {
      using (GLogScope scope = new GLogScope())
      {
        if (System.IO.File.Exists(ConfigFilePath))
        {
          try
          {
            // The config file simply displays the value to do, so we'll display it first and then convert it to something usable.
            string launchVal = File.ReadAllText(ConfigFilePath).Trim();
            // After trimming, only exactly "1" turns launching on. Any other content turns it off.
            bool willLaunchExpress = launchVal.Equals("1");
            scope.Log(willLaunchExpress, "willLaunchExpress");
            return willLaunchExpress;
          }
          catch (Exception ex)
          {
            GLog.Warning("Failed to load Express launch setting.");
            GLog.Warning(ex);
          }
        }

        //If we couldn't load the config file, then we will default to launching Express.
        return true;
      }
    }

    /// <summary>
    /// Known devices are checked before new ones, and the first match wins. Activity trackers
    /// always match. Other devices match only when none of their data types contains "FIT_TYPE".
    /// Empty input returns false.
    /// </summary>
    private bool HasDeviceToLaunchExpress(IEnumerable<CoreDeviceDto> knowndevices, IEnumerable<CoreDeviceDto> newDevices)
    {
      List<CoreDeviceDto> devices = new List<CoreDeviceDto>(knowndevices);
      devices.AddRange(newDevices);

      foreach (CoreDeviceDto device in devices)
      {
        switch (device.MarketSegment)
        {
          case CoreMarketSegment.Wellness:
          case CoreMarketSegment.Smartband:
            // As a side effect, the matching unit id is recorded so LaunchExpress passes it to the
            // app.
            m_launchUnitID = device.UnitId;
            return true;
          default:
            if (!device.DataTypes.Any(x => x.Name.Contains("FIT_TYPE", StringComparison.InvariantCultureIgnoreCase)))
            {
              m_launchUnitID = device.UnitId;
              return true;
            }
            break;
        }
      }

      return false;
    }

    #region Core Events

    /// <summary>
    /// Called when an update's status has changed.
    /// </summary>
    /// <param name="update">Update object.</param>
    /// <param name="status">Status of the update.</param>
    private void CoreServiceUpdateStatusChanged(CoreUpdateDto update, CoreUpdateStatusDto status)
    {
      lock (s_lock)
      {
        using (GLogScope scope = new GLogScope())
        {
          scope.Log(update.Key, "updateKey");
          scope.Log(status.Stage, "stage");

          // If we have an update object and it is not completed, keep it; a completed one is
          // dropped.
          if (update != null && status.Stage != CoreUpdateStage.Complete)
            m_updates[update.Key] = update;
          else if (update != null)
            m_updates.Remove(update.Key);

          IEnumerable<CoreUpdateDto> updates = GetImportantUpdates();
          if (updates.Any())
          {
            // Restarting the 3 second one-shot timer on every change folds a burst of status
            // changes into one balloon.
            m_bubbleDelayTimer.Change(BubbleDelayMilliseconds, Timeout.Infinite);
            return;
          }

          m_trayIcon.Text = Properties.Resources.DorlerenExpress;
        }
      }
    }

    /// <summary>
    /// Handles notification messages sent from core-service.
    /// </summary>
    /// <param name="message">Message received from core-service.</param>
    public void CoreServiceMessageReceived(CoreMessage message)
    {
      using (GLogScope scope = new GLogScope())
      {
        scope.Log(message, "message");
        switch (message.Type)
        {
          case CoreMessageType.TrayShowBalloon:
            CoreTrayShowBalloonMessage showBalloonMessage = (CoreTrayShowBalloonMessage)message;
            // Service-requested balloons are forced, so they show even when their text repeats.
            ShowBalloonTip(showBalloonMessage.BalloonText, LaunchExpress, true, 2000);
            break;
          case CoreMessageType.TrayEnableBalloon:
            CoreTrayEnableBalloonMessage trayMessage = (CoreTrayEnableBalloonMessage)message;
            m_isBalloonEnabled = trayMessage.IsBalloonEnabled;
            break;
          case CoreMessageType.TrayServiceStop:
            // The client exits with keep-running off, so the tray closes too (on its UI thread).
            Dispatcher.BeginInvoke(new Action(CloseTrayApp));
            break;
        }
      }
    }

    /// <summary>
    /// Handles core-service device updated events.
    /// </summary>
    /// <param name="devicesJustUpdated">List of devices that have been updated.</param>
    /// <param name="statuses">List of status results for each device detail retrieval.</param>
    private void CoreServiceDevicesUpdated(List<CoreDeviceDto> devicesJustUpdated, List<CoreDeviceDetailRetrievalStatus> statuses)
    {
      using (new GLogScope())
      {
        m_trayDeviceManager.AddOrUpdateDevices(devicesJustUpdated);

        foreach (CoreDeviceDto device in devicesJustUpdated)
        {
          if (device.NeedsNewOAuthData)
          {
            m_launchUnitID = device.UnitId;
            ShowBalloonTip(Properties.Resources.ConnectLoginRequired, LaunchExpress, true, 2000);
          }
        }
      }
    }

    /// <summary>
    /// Handles core-service device attached events.
    /// </summary>
    /// <param name="devicesJustAttached">List of devices that were just attached.</param>
    /// <param name="newDevices">List of devices that were attached to the system for the first time.</param>
    private void CoreServiceDevicesAttached(List<CoreDeviceDto> devicesJustAttached, List<CoreDeviceDto> newDevices)
    {
      using (new GLogScope())
      {
        m_trayDeviceManager.AddOrUpdateDevices(devicesJustAttached);

        if (this.LoadLaunchSetting() && HasDeviceToLaunchExpress(devicesJustAttached, newDevices))
        {
          this.LaunchExpress();
        }
      }
    }

    #endregion

    /// <summary>
    /// Called when the sync status for a device changes.
    /// </summary>
    /// <param name="unitId">The unit id of the device whose sync status has changed.</param>
    /// <param name="syncStatus">The latest sync status of the device.</param>
    private void CoreServiceSyncStatusChanged(long unitId, CoreSyncStatusDto syncStatus)
    {
      // Sync state is guarded by m_syncs itself, not by s_lock, so sync events don't wait on
      // update handling.
      lock (m_syncs)
      {
        if (syncStatus.State == CoreSyncState.Finished)
        {
          // A completed status is ignored unless its key is tracked. Syncs that were never seen in
          // progress don't produce a result balloon.
          if (m_syncs.ContainsKey(syncStatus.Key))
          {
            // A backup conflict is tracked apart from other errors. Both flags build up across
            // every sync in the batch and are reported only when the last one finishes.
            if (syncStatus.ErrorCode == CoreSyncErrorCode.TrackerConflict)
              m_hasTrackerConflictFailures = true;
            else if(syncStatus.ErrorCode != CoreSyncErrorCode.None)
              m_hasSyncFailures = true;

            m_syncs.Remove(syncStatus.Key);

            // The result balloon appears only once no syncs are left, so a batch of devices gives
            // a single message. A conflict takes priority over other failures, and other failures
            // over success.
            if (!m_syncs.Any())
            {
              // This is the unit of the sync that finished last, and LaunchConnect opens that
              // device's page.
              m_lastSyncUnitID = unitId;
              GLog.Info("Stopping tray animation");
              StopTrayAnimation();

              if (m_hasTrackerConflictFailures)
              {
                m_syncConflictUnitId = unitId;
                ShowBalloonTip(Properties.Resources.ActivityTrackerTrayErrorMessage, LaunchConnectOnConflict, true, 2000);
              }
              else if (m_hasSyncFailures)
              {
                ShowBalloonTip(Properties.Resources.SyncError, LaunchExpress, true, 2000);
              }
              else
              {
                ShowBalloonTip(Properties.Resources.BubbleMessageSyncComplete, LaunchConnect, true, 2000);
              }

              // Resets the flags so the next batch starts clean.
              m_hasSyncFailures = false;
              m_hasTrackerConflictFailures = false;

              // Called for its side effect of restoring the tooltip to the update state after
              // "syncing". The returned bubble text is not used here.
              GetTipMessage();
            }
          }
        }
        else
        {
          // The first in-progress status starts the animation and sets the syncing tooltip. Later
          // ones only update their entry.
          if (!m_syncs.Any())
          {
            GLog.Info("Starting tray animation");
            StartTrayAnimation();
            m_trayIcon.Text = Properties.Resources.IconMessageSyncing;
            m_syncs[syncStatus.Key] = syncStatus;
          }
          else
          {
            m_syncs[syncStatus.Key] = syncStatus;
          }
        }
      }
    }

    /// <summary>
    /// Time to get the state of the current updates in the tray.
    /// </summary>
    /// <param name="state">Trigger event object</param>
    private void InitialTimer_Elapsed(object state)
    {
      lock (s_lock)
      {
        using (GLogScope scope = new GLogScope())
        {
          List<CoreUpdateDto> updates = null;

          try
          {
            updates = CoreService.Instance.GetAllKnownUpdates();
          }
          catch (Exception ex)
          {
            GLog.Warning("Failed to get all known updates.");
            GLog.Warning(ex);
            return;
          }

          if (updates != null && updates.Any())
          {
            // The stored updates are replaced only when the service returned some. An empty result
            // keeps what the events have already gathered.
            m_updates.Clear();

            foreach (CoreUpdateDto update in updates)
              m_updates[update.Key] = update;

            m_bubbleDelayTimer.Change(BubbleDelayMilliseconds, Timeout.Infinite);
          }
        }
      }
    }

    /// <summary>
    /// Time to launch a bubble message if necessary.
    /// </summary>
    /// <param name="state">Trigger event object</param>
    private void BubbleDelayTimer_Elapsed(object state)
    {
      using (new GLogScope())
      {
        // Not forced, so the same update text is not shown twice in a row.
        ShowBalloonTip(GetTipMessage(), LaunchExpress, false, 2000);
      }
    }

    private void NotificationTimer_Elapsed(object state)
    {
      using (new GLogScope())
      {
        try
        {
          List<CoreNotificationDto> critNotifications;

          try
          {
            critNotifications = CoreService.Instance.GetNotifications().Where(x => x.Level == CoreNotificationLevel.Critical).ToList();
          }
          catch (Exception ex)
          {
            GLog.Warning("Failed to get critical notifications.");
            GLog.Warning(ex);
            return;
          }

          if (critNotifications != null && critNotifications.Any())
          {
            IEnumerable<string> expressMessages = critNotifications.Select(x => x.Message);

            // Critical messages are joined with blank lines and always shown. The 256 character
            // cap in ShowBalloonTip still applies.
            ShowBalloonTip(String.Join("\n\n", expressMessages), LaunchExpress, true, 0);
          }
        }
        finally
        {
          m_notificationTimer.Change(NotificationDelayMilliseconds, Timeout.Infinite);
        }
      }
    }

    /// <summary>
    /// Helper method to show the balloon with some validation.
    /// </summary>
    /// <param name="message">Message to show.</param>
    /// <param name="forceShow">true if we should show the message no matter what.</param>
    /// <param name="timeout">Message time out.</param>
    private void ShowBalloonTip(string message, Action clickAction, bool forceShow = false, int timeout = 2000)
    {
      using (GLogScope scope = new GLogScope())
      {
        string balloonTipMessage = message;
        // Caps the balloon text at 256 characters: 253 kept plus "..." makes exactly 256.
        if (balloonTipMessage.Length > 256)
          balloonTipMessage = balloonTipMessage.Substring(0, 253) + "...";

        // Balloons stay suppressed while m_isBalloonEnabled is false. LaunchExpress clears it and
        // a TrayEnableBalloon message sets it.
        if (m_isBalloonEnabled && !String.IsNullOrWhiteSpace(balloonTipMessage))
        {
          // A balloon that isn't forced is skipped when its text equals the last balloon shown.
          // This stops the delayed update bubble from repeating the same message.
          if (forceShow || !m_lastBalloonTip.Equals(balloonTipMessage))
          {
            m_trayIcon.Visible = true;
            m_trayIcon.BalloonTipText = balloonTipMessage;
            m_trayIcon.ShowBalloonTip(timeout);
            // Only one click action is kept, so clicking acts on the most recently shown balloon,
            // not on earlier ones.
            this.m_clickAction = clickAction;
            GLog.Info("Balloon tip displayed");
            m_lastBalloonTip = balloonTipMessage;
          }
        }
      }
    }

    /// <summary>
    /// Determines the message to display based on what updates are available.
    /// </summary>
    /// <returns>The bubble message to show, or an empty string if there are no important updates.</returns>
    private string GetTipMessage()
    {
      lock (s_lock)
      {
        String message = String.Empty;
        String iconMessage = Properties.Resources.DorlerenExpress;

        using (GLogScope scope = new GLogScope())
        {
          scope.Log("Getting important updates");

          List<CoreUpdateDto> updates = GetImportantUpdates();

          if (!updates.Any())
          {
            scope.Log("No important updates found");
            m_trayIcon.Text = iconMessage;
            return message;
          }

          // Each update overwrites message and iconMessage, so the stage of the last update in the
          // list decides which text is shown. For example, with one Complete and then one
          // Available update, the "available" text wins.
          foreach (CoreUpdateDto update in updates)
          {
            CoreUpdateStatusDto updateStatus = CoreService.Instance.GetUpdateStatus(update.Key);

            if (updateStatus.Stage == CoreUpdateStage.Complete)
            {
              scope.Log("Found a complete update");

              iconMessage = Properties.Resources.IconMessageReady;
              message = CreateBubbleMessage(Properties.Resources.BubbleMessageReady, GetDevicesWithStage(updates, CoreUpdateStage.Complete));
            }
            else if (updateStatus.Stage == CoreUpdateStage.Downloading || updateStatus.Stage == CoreUpdateStage.Delaying)
            {
              scope.Log("Found an in-progress update");

              List<string> deviceNames = GetDevicesWithStage(updates, CoreUpdateStage.Downloading);
              deviceNames.AddRange(GetDevicesWithStage(updates, CoreUpdateStage.Delaying));

              iconMessage = Properties.Resources.IconMessageDownloading;
              message = CreateBubbleMessage(Properties.Resources.BubbleMessageDownloading, deviceNames);
            }
            else // Doesn't matter if we are in an error state, status will be cleared on an new install.  
            {
              scope.Log("Found an update that is ready to start");

              iconMessage = Properties.Resources.IconMessageAvailable;
              message = CreateBubbleMessage(Properties.Resources.BubbleMessageAvailable, GetDevicesWithStage(updates, CoreUpdateStage.Available));
            }

          }

          scope.Log("Finished going through the updates");

          // The max length of the property is only 127
          if (iconMessage.Length > (127 / 2))
          {
            scope.Log("Shortening the message...");
            iconMessage = iconMessage.Substring(0, (127 / 2) - 4);
            iconMessage += "...";
          }

          m_trayIcon.Text = iconMessage;

          return message;
        }
      }
    }

    /// <summary>
    /// Builds a bubble message properly formatted to be of a certain length and to sound good.
    /// </summary>
    /// <param name="messageBase">Base message, a template that has a {0} for the device names.</param>
    /// <param name="deviceNames">List of devices associated with the adondementioned message.</param>
    /// <returns></returns>
    private string CreateBubbleMessage(string messageBase, List<string> deviceNames)
    {
      // Let's join the device names to start with.
      string deviceNameList = String.Join(", ", deviceNames);

      // Then if there's nothing, show the default device name.
      if (String.IsNullOrWhiteSpace(deviceNameList))
        deviceNameList = Properties.Resources.DefaultDeviceName;

      // Let's make sure the message isn't too long.
      int maxDeviceNameLength = 255 - messageBase.Length - Properties.Resources.BubbleMessageEnding.Length;
      // If the joined names don't fit, the default device name is used instead of truncating the
      // list.
      if (deviceNameList.Length > maxDeviceNameLength)
        deviceNameList = Properties.Resources.DefaultDeviceName;

      // Finally, return the message.
      return String.Format("{0} {1}", String.Format(messageBase, deviceNameList), Properties.Resources.BubbleMessageEnding);
    }

    /// <summary>
    /// Gets the list of device names of those updates that are at a certain stage.
    /// </summary>
    /// <param name="updates">List of updates whose stages are to be queried.</param>
    /// <param name="stage">Stage we're querying.</param>
    /// <returns>List of device names of those updates that are at a certain stage.</returns>
    private List<string> GetDevicesWithStage(List<CoreUpdateDto> updates, CoreUpdateStage stage)
    {
      lock (s_lock)
      {
        using (GLogScope scope = new GLogScope())
        {
          scope.Log(stage, "stage");

          List<string> deviceNames = new List<string>();
          HashSet<long> deviceIds = new HashSet<long>();

          // Get a list of the device unit ids of the devices whose updates are at "stage".
          foreach (CoreUpdateDto update in updates)
          {
            CoreUpdateStatusDto updateStatus = CoreService.Instance.GetUpdateStatus(update.Key);

            if (updateStatus.Stage == stage)
            {
              CoreDeviceUpdateDto deviceUpdate = update as CoreDeviceUpdateDto;

              if (deviceUpdate != null)
              {
                deviceIds.Add(deviceUpdate.UnitId);
              }
            }
          }

          // Find the device names given the device id list we just created.
          foreach (CoreDeviceDto device in m_trayDeviceManager.Devices)
            if (deviceIds.Any(x => x == device.UnitId))
              deviceNames.Add(device.FriendlyName);

          return deviceNames;
        }
      }
    }

    /// <summary>
    /// Launches the full application.
    /// </summary>
    private void LaunchExpress()
    {
      using (new GLogScope())
      {
        try
        {
          // -1 means no device is pending, so the app starts without arguments.
          if (m_launchUnitID == -1)
          {
            Process.Start(this.m_installPath);
          }
          else
          {
            Process.Start(this.m_installPath, m_launchUnitID.ToString());
            m_launchUnitID = -1; //once the app is launched via a device, set it to the default.
          }

          // Balloons are turned off once the app has opened. They are turned back on if the start
          // fails.
          m_isBalloonEnabled = false;
        }
        catch (Exception ex)
        {
          GLog.Error("Failed to launch Express client.");
          GLog.Error(ex);
          m_isBalloonEnabled = true;
        }
      }
    }

    /// <summary>
    /// Launches the connect web page from the CoreServiceInformation
    /// </summary>
    private async void LaunchConnect()
    {
      using (GLogScope scope = new GLogScope())
      {
        string url = await Task.Factory.StartNew(() =>
        {
          try
          {
            scope.Log("Getting Connect URL for device {0}", m_lastSyncUnitID);
            // If the authenticated URL can't be fetched, the plain base URL is opened instead.
            return CoreService.Instance.GetAuthenticatedConnectUrl(m_lastSyncUnitID);
          }
          catch (Exception ex)
          {
            GLog.Warning("Error getting Connect web token.");
            GLog.Warning(ex);
            return CoreOverride.ConnectBaseUrl;
          }
        });

        try
        {
          scope.Log("Launching URL {0}", url);
          Process.Start(url);
        }
        catch (Exception ex)
        {
          GLog.Error("Failed to launch url: {0}", url);
          GLog.Error(ex);
        }
      }
    }

    private async void LaunchConnectOnConflict()
    {
      using (GLogScope scope = new GLogScope())
      {
        string url = await Task.Factory.StartNew(() =>
        {
          try
          {
            CoreDeviceDto conflictDevice = m_trayDeviceManager.Devices.FirstOrDefault(x => x.UnitId == m_syncConflictUnitId);
            if (conflictDevice != null)
            {
              // Hybrid devices are marked as having seen the tracker error before the page opens.
              if (conflictDevice.IsHybrid)
                CoreService.Instance.SetDeviceHasSeenActivityTrackerError(m_syncConflictUnitId, true);
            }

            scope.Log("Getting Connect URL for device {0}", m_syncConflictUnitId);
            // The tracker flag is added with "&" to the authenticated URL. If the device can't be
            // marked or that URL can't be fetched, the base URL is used without the flag.
            return CoreService.Instance.GetAuthenticatedConnectUrl(m_syncConflictUnitId) + "&activity-tracker=true";
          }
          catch (Exception ex)
          {
            GLog.Warning("Error getting Connect web token.");
            GLog.Warning(ex);
            return CoreOverride.ConnectBaseUrl;
          }
        });

        try
        {
          scope.Log("Launching URL {0}", url);
          Process.Start(url);
        }
        catch (Exception ex)
        {
          GLog.Error("Failed to launch url: {0}", url);
          GLog.Error(ex);
        }
      }
    }

    /// <summary>
    /// Closes the tray application.
    /// </summary>
    private void CloseTrayApp()
    {
      using (new GLogScope())
      {
        // The animation stops before the icon is disposed, because StopTrayAnimation sets the icon
        // and a timer tick could touch it.
        StopTrayAnimation();
        m_trayIcon.Dispose();
        m_trayIcon = null;
        App.ExitReason = CoreExitReason.UserExit;
        Application.Current.Shutdown();

        Process[] processes = Process.GetProcessesByName("Express");
        // The main app is closed only when exactly one process with that name is running.
        if (processes.Length == 1)
        {
          processes[0].CloseMainWindow();
          processes[0].Close();
        }
      }
    }

    /// <summary>
    /// Gets the list of updates that the user cares about.
    /// </summary>
    /// <returns></returns>
    private List<CoreUpdateDto> GetImportantUpdates()
    {
      List<CoreUpdateDto> updates = new List<CoreUpdateDto>();

      // Only critical or recommended software updates and map updates that aren't reinstalls count.
      // Software updates come first in the list.
      updates.AddRange(m_updates.Values
        .OfType<CoreSoftwareUpdateDto>()
        .Where(x => x.ChangeSeverity == CoreSoftwareSeverity.Critical || x.ChangeSeverity == CoreSoftwareSeverity.Recommended));

      updates.AddRange(m_updates.Values
        .OfType<CoreMapUpdateDto>()
        .Where(x => !x.IsReinstall));

      return updates;
    }

    /// <summary>
    /// Start syncing animation using the m_animateTimer
    /// </summary>
    private void StartTrayAnimation()
    {
      // A due time of 0 shows the next frame at once, then every 175 ms.
      m_animateTimer.Change(0, AnimationDelayMilliseconds);
    }

    /// <summary>
    /// Stop syncing animation using m_animateTimer
    /// </summary>
    private void StopTrayAnimation()
    {
      m_animateTimer.Change(Timeout.Infinite, Timeout.Infinite);
      // Shows frame 0 when stopped. m_currentFrame is not reset, so the next animation continues
      // from where it left off.
      m_trayIcon.Icon = m_iconFrames[0];
    }

    /// <summary>
    /// Timer to animate the tray icon.
    /// </summary>
    /// <param name="state"></param>
    private void AnimateTimer_Elapsed(object state)
    {
      // Locking serializes timer callbacks that overlap on pool threads. The frame index wraps
      // over the 7 icons.
      lock (m_animateTimer)
      {
        m_currentFrame = (m_currentFrame + 1) % m_iconFrames.Length;
        m_trayIcon.Icon = m_iconFrames[m_currentFrame];
      }
    }
  }
}
