/*
 * Sends event reports queued on disk to the remote service, one report kind at a time, and runs a
 * background pass on a timer. Each report lives in its own directory with a "Queued_" prefix,
 * under a root for its kind taken from CoreEventReporter. A transmit method reads the report's XML
 * and passes it to CoreRemoteService; on success it renames or deletes the directory so the prefix
 * no longer matches. On failure the directory stays as it is, so the next pass tries it again.
 * StartAutoTransmitTimer arms a one-shot timer whose callback runs all three kinds and then
 * re-arms itself for a day later.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Dorleren.Cartography.MapUpdate.CoreLibrary.EventReporting;
using Dorleren.Cartography.MapUpdate.CoreService.RemoteService;
using Dorleren.Cartography.MapUpdate.GLib;
using Dorleren.Cartography.MapUpdate.GLib.Internet;
using Dorleren.Cartography.MapUpdate.GLib.IO;
using Dorleren.Cartography.MapUpdate.GLib.Logging;
using Dorleren.Cartography.MapUpdate.GLib.Serialization;

using Ionic.Zip;

namespace Dorleren.Cartography.MapUpdate.CoreService.EventReporting
{
  /// <summary>
  /// Process-wide singleton: the private constructor means Instance is the only way to reach it.
  /// </summary>
  public sealed class CoreEventReportTransmitter
  {
    #region Fields

    private static readonly CoreEventReportTransmitter s_instance;
    /// <summary>
    /// One-shot timer with period Timeout.Infinite, so it fires once per due time;
    /// AutoTransmitTimer_Elapsed sets the next due time after each run.
    /// </summary>
    private Timer m_autoTransmitTimer;

    /// <summary>
    /// There is one lock per report kind. Two passes over the same kind run one after the other,
    /// while different kinds can be sent at the same time from separate threads.
    /// </summary>
    private readonly object m_errorLock = new object();
    private readonly object m_analyticLock = new object();
    private readonly object m_handledExceptionLock = new object();

    #endregion

    #region Properties

    public static CoreEventReportTransmitter Instance
    {
      get { return s_instance; }
    }

    private static int AutoTransmitInterval
    {
      // One day is 86,400,000 ms, which fits in an int; this is the delay between passes after the
      // first.
      get { return (int)TimeSpan.FromDays(1).TotalMilliseconds; }
    }
    #endregion

    #region Construction

    /// <summary>
    /// The static constructor runs once, before Instance is first read, so Instance is never null.
    /// </summary>
    static CoreEventReportTransmitter()
    {
      s_instance = new CoreEventReportTransmitter();
    }

    private CoreEventReportTransmitter()
    {
    }

    #endregion

    #region Methods

    internal void StartAutoTransmitTimer()
    {
      using (new GLogScope(GLogLevel.Debug))
      {
        // fire once in the range from 0 to 4 hours
        int fireTime = GRandom.Next(0, 14400000);
        // 14,400,000 ms is four hours, so the first pass starts at a random point within that
        // window. Later passes come only from the callback re-arming this timer.
        m_autoTransmitTimer = new Timer(AutoTransmitTimer_Elapsed, null, fireTime, Timeout.Infinite);
      }
    }

    /// <summary>
    /// Transmit all queued event reports.
    /// </summary>
    internal void TransmitAllQueuedEventReports()
    {
      using (new GLogScope(GLogLevel.Debug))
      {
        // Kinds run in this order: errors, then analytics, then handled exceptions. An exception
        // from one kind leaves the later kinds unsent in this pass.
        TransmitQueuedErrorEventReports();
        TransmitQueuedAnalyticEventReports();
        TransmitQueuedHandledExceptionEventReports();
      }
    }

    /// <summary>
    /// Transmit all queued error event reports.
    /// </summary>
    internal void TransmitQueuedErrorEventReports()
    {
      // The lock is held across the whole pass, so two passes never zip and move the same
      // directory at once.
      lock (m_errorLock)
      {
        using (GLogScope logScope = new GLogScope(GLogLevel.Debug))
        {
          string queuedEventReportPath = CoreEventReporter.ErrorEventReportPath;
          // If the directory doesn't exist, then it is impossible for there to be any queued event reports.
          GDirectory.EnsureExists(PathType.Directory, queuedEventReportPath);
          // Eligible directories are prefixed with "Queued_".
          string[] queuedEventReportDirs = Directory.GetDirectories(queuedEventReportPath, "Queued_*");
          // An empty root ends the pass early; EnsureExists above has already created the root if
          // it was missing.
          if (!queuedEventReportDirs.Any())
          {
            logScope.Log("No queued error event reports to transmit.");
            return;
          }
          // Loop through queued event reports
          foreach (string eventDir in queuedEventReportDirs)
          {
            string parentDir = Path.GetDirectoryName(eventDir);
            // The name keeps its leading separator: for root\Queued_A the logged name is
            // \Queued_A.
            string eventDirName = eventDir.Substring(parentDir.Length);
            logScope.Log("Transmitting error event report: {0}", eventDirName);
            string eventXmlFileName = CoreEventReporter.EventXmlFileName;
            string eventXmlFilePath = GPath.SafeCombine(eventDir, eventXmlFileName);
            CoreErrorEvent errorEvent = new CoreErrorEvent();
            // A report whose XML cannot be read is skipped but left queued, so it is tried again
            // on every pass.
            if (!IGSerializableExtensions.DeserializeFromFile(errorEvent, "ErrorEvent", eventXmlFilePath))
            {
              GLog.Warning("Failed to load event report from xml file: {0}", eventXmlFilePath);
              continue;
            }

            byte[] zipBytes;
            // The whole report directory, XML file included, is zipped in memory and sent along
            // with the parsed event.
            using (MemoryStream zipStream = new MemoryStream())
            {
              using (ZipFile zipFile = new ZipFile())
              {
                zipFile.AddDirectory(eventDir);
                zipFile.Save(zipStream);
              }

              zipBytes = zipStream.ToArray();
            }

            if (CoreRemoteService.Instance.TransmitErrorEventReport(errorEvent, zipBytes))
            {
              string timestampString = errorEvent.Timestamp.ToString(CoreEventReporter.TimestampFormatString);
              // The new name no longer matches "Queued_*", so the report is not sent again. It
              // stays in the same root, named from the event's timestamp and application
              // component.
              string sentDirName = string.Format("Sent_{0}_{1}", timestampString, errorEvent.ApplicationComponent);
              string sentDirPath = GPath.SafeCombine(queuedEventReportPath, sentDirName);
              try
              {
                Directory.Move(eventDir, sentDirPath);
              }
              catch (Exception e)
              {
                // A rename fails, for example, when a directory with that Sent_ name already
                // exists; the directory is then deleted instead. If the delete also fails, the
                // directory stays queued and the report is sent again on the next pass.
                GLog.Warning("Could not mark directory as sent: {0}", eventDir);
                GLog.Warning(e);
                GLog.Info("Deleting directory instead.");
                try
                {
                  GDirectory.Delete(PathType.File, eventDir);
                }
                catch (Exception e1)
                {
                  GLog.Warning("Could not delete directory: {0}", eventDir);
                  GLog.Warning(e1);
                }
              }
            }
            else
            {
              // A report that failed to transmit stays queued for the next pass.
              GLog.Warning("Failed to transmit error event report.");
            }
          }
        }
      }
    }

    /// <summary>
    /// Same flow as TransmitQueuedErrorEventReports, but over the handled-exception root and with
    /// its own lock. It also reads a CoreErrorEvent and sends it through
    /// TransmitHandledExceptionEventReport.
    /// </summary>
    internal void TransmitQueuedHandledExceptionEventReports()
    {
      lock (m_handledExceptionLock)
      {
        using (GLogScope logScope = new GLogScope(GLogLevel.Debug))
        {
          string handledExceptionEventReportPath = CoreEventReporter.HandledExceptionEventReportPath;
          // If the directory doesn't exist, then it is impossible for there to be any queued event reports.
          GDirectory.EnsureExists(PathType.Directory, handledExceptionEventReportPath);
          // Eligible directories are prefixed with "Queued_".
          string[] queuedEventReportDirs = Directory.GetDirectories(handledExceptionEventReportPath, "Queued_*");
          if (!queuedEventReportDirs.Any())
          {
            logScope.Log("No queued handled exception event reports to transmit.");
            return;
          }
          // Loop through queued event reports
          foreach (string eventDir in queuedEventReportDirs)
          {
            string parentDir = Path.GetDirectoryName(eventDir);
            string eventDirName = eventDir.Substring(parentDir.Length);
            logScope.Log("Transmitting handled exception event report: {0}", eventDirName);
            string eventXmlFileName = CoreEventReporter.EventXmlFileName;
            string eventXmlFilePath = GPath.SafeCombine(eventDir, eventXmlFileName);
            CoreErrorEvent errorEvent = new CoreErrorEvent();
            if (!IGSerializableExtensions.DeserializeFromFile(errorEvent, "ErrorEvent", eventXmlFilePath))
            {
              GLog.Warning("Failed to load event report from xml file: {0}", eventXmlFilePath);
              continue;
            }

            byte[] zipBytes;
            using (MemoryStream zipStream = new MemoryStream())
            {
              using (ZipFile zipFile = new ZipFile())
              {
                zipFile.AddDirectory(eventDir);
                zipFile.Save(zipStream);
              }

              zipBytes = zipStream.ToArray();
            }

            if (CoreRemoteService.Instance.TransmitHandledExceptionEventReport(errorEvent, zipBytes))
            {
              string timestampString = errorEvent.Timestamp.ToString(CoreEventReporter.TimestampFormatString);
              string sentDirName = string.Format("Sent_{0}_{1}", timestampString, errorEvent.ApplicationComponent);
              string sentDirPath = GPath.SafeCombine(handledExceptionEventReportPath, sentDirName);
              try
              {
                Directory.Move(eventDir, sentDirPath);
              }
              catch (Exception e)
              {
                GLog.Warning("Could not mark directory as sent: {0}", eventDir);
                GLog.Warning(e);
                GLog.Info("Deleting directory instead.");
                try
                {
                  GDirectory.Delete(PathType.File, eventDir);
                }
                catch (Exception e1)
                {
                  GLog.Warning("Could not delete directory: {0}", eventDir);
                  GLog.Warning(e1);
                }
              }
            }
            else
            {
              GLog.Warning("Failed to transmit error event report.");
            }
          }
        }
      }
    }

    /// <summary>
    /// Transmit all queued analytic event reports.
    /// </summary>
#pragma warning disable 1591
    public void TransmitQueuedAnalyticEventReports()
#pragma warning restore 1591
    {
      lock (m_analyticLock)
      {
        using (GLogScope logScope = new GLogScope(GLogLevel.Debug))
        {
          string queuedEventReportPath = CoreEventReporter.AnalyticEventReportPath;
          // If the directory doesn't exist, then it is impossible for there to be any queued event reports.
          GDirectory.EnsureExists(PathType.Directory, queuedEventReportPath);
          // Eligible directories are prefixed with "Queued_".
          string[] queuedEventReportDirs = Directory.GetDirectories(queuedEventReportPath, "Queued_*");
          if (!queuedEventReportDirs.Any())
          {
            logScope.Log("No queued analytic event reports to transmit.");
            return;
          }
          // Loop through queued event reports
          foreach (string eventDir in queuedEventReportDirs)
          {
            string parentDir = Path.GetDirectoryName(eventDir);
            string eventDirName = eventDir.Substring(parentDir.Length);
            logScope.Log("Transmitting analytic event report: {0}", eventDirName);
            string eventXmlFileName = CoreEventReporter.EventXmlFileName;
            string eventXmlFilePath = GPath.SafeCombine(eventDir, eventXmlFileName);
            // Analytic reports are read with GSerialize and rejected when the result is null; they
            // are sent without a zip of their directory.
            CoreAnalyticEvent analyticEvent = GSerialize.DeserializeElementFromFile<CoreAnalyticEvent>(eventXmlFilePath);
            if (analyticEvent == null)
            {
              GLog.Warning("Failed to load event report from xml file: {0}", eventXmlFilePath);
              continue;
            }
            
            if (CoreRemoteService.Instance.TransmitAnalyticEventReports(analyticEvent))
            {
              // On success the directory is deleted rather than renamed. This call is not inside a
              // try, so an exception here ends the pass for the remaining analytic reports.
              GDirectory.Delete(PathType.File, eventDir);
            }
            else
            {
              GLog.Warning("Failed to transmit analytic event reports.");
              continue;
            }
          }
        }
      }
    }

    #endregion
    /// <summary>
    /// Timer callback. With no internet connection it returns without sending. In every case the
    /// finally block re-arms the one-shot timer, so a skipped or failed pass is retried only after
    /// AutoTransmitInterval.
    /// </summary>
    private void AutoTransmitTimer_Elapsed(object state)
    {
      try
      {
        if (!GInternet.IsConnected)
        {
          // try again later
          return;
        }

        TransmitAllQueuedEventReports();
      }
      catch (Exception e)
      {
        GLog.Warning("Failed to transmit queued event reports.");
        GLog.Warning(e);
      }
      finally
      {
        m_autoTransmitTimer.Change(AutoTransmitInterval, Timeout.Infinite);
      }
    }

  }
}
