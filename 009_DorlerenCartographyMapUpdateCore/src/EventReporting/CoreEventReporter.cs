using System;
using System.Collections.Generic;
using System.IO;
using Dorleren.Cartography.MapUpdate.GLib;
using Dorleren.Cartography.MapUpdate.GLib.IO;
using Dorleren.Cartography.MapUpdate.GLib.Logging;
using Dorleren.Cartography.MapUpdate.GLib.Serialization;


namespace Dorleren.Cartography.MapUpdate.CoreLibrary.EventReporting
{
	/// <summary>
	/// Reports events that have occurred within this code module or from user interaction.
	/// </summary>
	public static class CoreEventReporter
	{
		/// <summary>
		/// The code component that is reporting the event.
		/// </summary>
		public static string ApplicationComponent { get; set; }

		/// <summary>
		/// The version of the code where the event was reported.
		/// </summary>
		public static string ApplicationVersion { get; set; }

		/// <summary>
		/// Whether or not queued events should trigger the core service to process events.
		/// </summary>
		public static bool ShouldNotifyService { get; set; }

		/// <summary>
		/// The root directory where various events are stored.
		/// </summary>
		public static string EventReportBasePath
		{
			get
			{
				return GPath.SafeCombine( GPath.ProgramDataPath, "Events" );
			}
		}

		/// <summary>
		/// The directory where error events are stored.
		/// </summary>
		public static string ErrorEventReportPath
		{
			get
			{
				return GPath.SafeCombine( EventReportBasePath, "Errors" );
			}
		}

		public static string HandledExceptionEventReportPath
		{
			get
			{
				return GPath.SafeCombine( EventReportBasePath, "HandledExceptions" );
			}
		}

		/// <summary>
		/// The directory where analytic events are stored.
		/// </summary>
		public static string AnalyticEventReportPath
		{
			get
			{
				return GPath.SafeCombine( EventReportBasePath, "Analytics" );
			}
		}

		/// <summary>
		/// The file name to use for serialization of events.
		/// </summary>
		public static string EventXmlFileName
		{
			get
			{
				return "event.xml";
			}
		}

		/// <summary>
		/// The format to use when generating paths to store events.
		/// </summary>
		public static string TimestampFormatString
		{
			get
			{
				return "yyyy-MM-dd_HH-mm-ss_ffffff";
			}
		}

		/// <summary>
		/// Defaults used until the host assigns them. ApplicationComponent also becomes part of
		/// every queued folder name.
		/// </summary>
		static CoreEventReporter()
		{
			ApplicationComponent = "Unspecified";
			ApplicationVersion = "0.0.0.0";
			ShouldNotifyService = true;
		}

		/// <summary>
		/// Log an error event.
		/// </summary>
		/// <param name="message">A message that describes the error.</param>
		/// <param name="error">The exception or .NET error associated with the error.</param>
		public static void LogErrorEvent( string message, Exception error )
		{
			// Wraps the exception first; the overload below then copies that wrapper again.
			LogErrorEvent( message, new CoreException( error ) );
		}

		/// <summary>
		/// Log an error event.
		/// </summary>
		/// <param name="message">A message that describes the error.</param>
		/// <param name="error">The exception or .NET error associated with the error.</param>
		public static void LogErrorEvent( string message, CoreException error )
		{
			// Construct the error event.
			DateTime now = DateTime.Now;
			// The time is captured once so that the event timestamp and the folder name agree.
			CoreErrorEvent errorEvent = new CoreErrorEvent();
			errorEvent.ApplicationComponent = ApplicationComponent;
			errorEvent.ApplicationVersion = ApplicationVersion;
			errorEvent.Timestamp = now;
			errorEvent.Message = message;
			errorEvent.Error = new CoreException( error );
			
			// Construct the output folder, will look like queued_DATE_TIME_Component.
			string errorFolder = string.Format( "Queued_{0}_{1}", now.ToString( TimestampFormatString ), ApplicationComponent );
			// The microsecond timestamp keeps folders distinct, e.g.
			// Queued_2000-01-02_03-04-05_123456_Unspecified. Two events in the same microsecond
			// from the same component would share a folder, and the second event.xml or log copy
			// could collide.
			string errorEventFullPath = GPath.SafeCombine( ErrorEventReportPath, errorFolder );
			GDirectory.EnsureExists( PathType.Directory, errorEventFullPath );

			// Copy out the XML file.
			string destinationFullPath = GPath.SafeCombine( errorEventFullPath, EventXmlFileName );
			errorEvent.SerializeToFile( "ErrorEvent", destinationFullPath );
			
			// Copy out the logs file.
			List<string> recentLogs = GLog.GetRecentLogs();
			foreach ( string recentLogPath in recentLogs )
			{
				string fileName = Path.GetFileName( recentLogPath );
				string destinationPath = GPath.SafeCombine( errorEventFullPath, fileName );
				// As in LogHandledExceptionEvent, a failure is logged and skipped, so the remaining
				// logs and the service notification still happen.
				try
				{
					if ( File.Exists( recentLogPath ) )
					{
						File.Copy( recentLogPath, destinationPath );
					}
				}
				catch ( Exception copyError )
				{
					GLog.Log( "Failed to copy error event: {0} to: {1}", recentLogPath, destinationPath );
					GLog.Log( copyError );
				}
			}

			if ( ShouldNotifyService )
			{
				try
				{
					// Notification failures are swallowed, so the event stays queued on disk even
					// when the service cannot be reached.
					CoreService.Instance.NotifyEventOccurred();
				}
				catch { }
			}
		}

		public static void LogHandledExceptionEvent( string message, Exception error )
		{
			// Construct the error event.
			DateTime now = DateTime.Now;
			CoreErrorEvent handledErrorEvent = new CoreErrorEvent();
			handledErrorEvent.ApplicationComponent = ApplicationComponent;
			handledErrorEvent.ApplicationVersion = ApplicationVersion;
			handledErrorEvent.Timestamp = now;
			handledErrorEvent.Message = message;
			handledErrorEvent.Error = new CoreException( error );

			// Construct the output folder, will look like queued_DATE_TIME_Component.
			string errorFolder = string.Format( "Queued_{0}_{1}", now.ToString( TimestampFormatString ), ApplicationComponent );
			// Same layout as error events, but stored under HandledExceptions.
			string errorEventFullPath = GPath.SafeCombine( HandledExceptionEventReportPath, errorFolder );
			GDirectory.EnsureExists( PathType.Directory, errorEventFullPath );

			// Copy out the XML file.
			string destinationFullPath = GPath.SafeCombine( errorEventFullPath, EventXmlFileName );
			handledErrorEvent.SerializeToFile( "ErrorEvent", destinationFullPath );

			// Copy out the logs file.
			List<string> recentLogs = GLog.GetRecentLogs();
			foreach ( string recentLogPath in recentLogs )
			{
				string fileName = Path.GetFileName( recentLogPath );
				string destinationPath = GPath.SafeCombine( errorEventFullPath, fileName );
				// Each log is copied on its own. A failure is logged and skipped, so the remaining
				// logs and the service notification still happen.
				try
				{
					if ( File.Exists( recentLogPath ) )
					{
						File.Copy( recentLogPath, destinationPath );
					}
				}
				catch ( Exception copyError )
				{
					GLog.Log( "Failed to copy error event: {0} to: {1}", recentLogPath, destinationPath );
					GLog.Log( copyError );
				}
			}

			if ( ShouldNotifyService )
			{
				try
				{
					CoreService.Instance.NotifyEventOccurred();
				}
				catch { }
			}
		}
		
		/// <summary>
		/// Log a generic analytic event containing usage data.
		/// </summary>
		/// <param name="analyticEvent">The analytic event to serialize and queue for reporting.</param>
		public static void LogAnalyticEvent( CoreAnalyticEvent analyticEvent )
		{
			// Fill in the analytic event.
			DateTime now = DateTime.Now;
			// Overwrites whatever component and version the caller set on the event.
			analyticEvent.ApplicationComponent = ApplicationComponent;
			analyticEvent.ApplicationVersion = ApplicationVersion;
			
			// Construct the output folder, will look like queued_DATE_TIME_Component_Key.
			string analyticFolder = string.Format( "Queued_{0}_{1}_{2}", now.ToString( TimestampFormatString ), ApplicationComponent, analyticEvent.FolderKey );
			string analyticEventFullPath = GPath.SafeCombine( AnalyticEventReportPath, analyticFolder );
			GDirectory.EnsureExists( PathType.Directory, analyticEventFullPath );

			// Copy out the XML file.
			string destinationFullPath = GPath.SafeCombine( analyticEventFullPath, EventXmlFileName );
			// The root element is named after the runtime type, such as "CoreExitEvent".
			analyticEvent.SerializeToFile( analyticEvent.GetType().Name, destinationFullPath );

			if ( ShouldNotifyService )
			{
				try
				{
					CoreService.Instance.NotifyEventOccurred();
				}
				catch { }
			}
		}
	}
}
