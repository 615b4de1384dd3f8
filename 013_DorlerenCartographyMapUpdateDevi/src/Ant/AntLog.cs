/*
 * Builds ANT-related log lines, writes them through GLog and turns on the ANT library's own debug
 * logs. Response, Exception and CommandPipeResponse each assemble one line, log it at the given
 * level (warning by default) and return the text so callers can reuse it as an exception message.
 * EnableLibraryLogs keeps the log directory and an initialized flag in static fields shared across
 * calls.
 */
namespace Dorleren.Cartography.MapUpdate.Device.IO.DotNet.Ant
{
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.IO;
	using System.Linq;
	using System.Text;
	using ANT_Managed_Library;
	using ANT_Managed_Library.ANTFS;
	using GLib.IO;
	using GLib.Logging;
	using Print = ANT_Managed_Library.ANTFS.Print;

	/// <summary>
	/// Class for writing logs for ANT related code.
	/// </summary>
	public static class AntLog
	{
		private static bool s_isLogInitialized;
		private static string s_dir;

		/// <summary>
		/// Turns on logs for the ANT .NET library.
		/// </summary>
		public static void EnableLibraryLogs()
		{
			// The directory is created only until one attempt succeeds. On an IOException the flag
			// stays false, so a later call tries again, and later calls reuse the stored path.
			if (!s_isLogInitialized)
			{
				try
				{
					s_dir = GPath.SafeCombine(GPath.ProgramDataPath, "Logs", "ANT");
					Directory.CreateDirectory(s_dir);
					// The trailing separator gives the library a directory prefix it can append
					// file names to.
					s_dir += Path.DirectorySeparatorChar;
				}
				catch (IOException e)
				{
					GLog.Warning("Could not enable ANT logs. Exception: {0}", e);
					return;
				}
			}

			s_isLogInitialized = true;
			ANT_Common.enableDebugLogs(s_dir);
		}

		/// <summary>
		/// Logs an <see cref="ANT_Exception"/>.
		/// </summary>
		public static string Exception(string message, ANT_Exception inner, uint? deviceID = null, GLogLevel level = GLogLevel.WARNING)
		{
			StringBuilder sb = new StringBuilder();
			if (!string.IsNullOrWhiteSpace(message))
			{
				sb.Append(message);
			}

			if (inner != null)
			{
				sb.Append(" ").Append(inner.Message);
			}

			// Without a device ID the text ends in "[Device (No Device)]", for example "Failed to
			// create ANTFS_Directory. <inner message> [Device (No Device)]".
			sb.AppendFormat(" [Device {0}]", deviceID.HasValue ? deviceID.ToString() : "(No Device)");
			string text = sb.ToString();
			GLog.Writer.Log(level, text);
			return text;
		}

		/// <summary>
		/// Logs an <see cref="AntResponse"/>.
		/// </summary>
		internal static string Response(string message, AntResponse response, uint? deviceID = null, GLogLevel level = GLogLevel.WARNING)
		{
			StringBuilder sb = new StringBuilder();
			if (!string.IsNullOrWhiteSpace(message))
			{
				sb.AppendFormat("{0} ", message);
			}

			sb.AppendFormat("Response: {0} [Device {1}]", Print.AsEnum(response.Code), deviceID.HasValue ? deviceID.ToString() : "(No Device)");
			string text = sb.ToString();
			GLog.Writer.Log(level, text);
			return text;
		}

		/// <summary>
		/// Logs an <see cref="AntResponse"/> received on the Command Pipe.
		/// </summary>
		internal static string CommandPipeResponse(string message, AntResponse response, uint deviceID, GLogLevel level = GLogLevel.WARNING)
		{
			StringBuilder sb = new StringBuilder();
			if (!string.IsNullOrWhiteSpace(message))
			{
				sb.AppendFormat("{0} ", message);
			}

			string responseMessage = "Unknown response code";
			// Byte 6 of the transfer data is read as the command result; data shorter than 7
			// bytes, or a value outside 0 to 3, leaves "Unknown response code".
			if (response.TransferData != null && response.TransferData.Length >= 7)
			{
				switch (response.TransferData[6])
				{
					// No error
					case 0:
						responseMessage = "No error.";
						break;

					// Command failed
					case 1:
						responseMessage = "Command failed.";
						break;

					// Command rejected
					case 2:
						responseMessage = "Command rejected.";
						break;

					// Command not supported
					case 3:
						responseMessage = "Command not supported";
						break;
				}
			}

			sb.AppendFormat("Response: {0} ({1}) [Device {2}]", Print.AsEnum(response.Code), responseMessage, deviceID);
			string text = sb.ToString();
			GLog.Writer.Log(level, text);
			return text;
		}

		/// <summary>
		/// Logs running ANT processes that have been known to interfere with firmware updates.
		/// </summary>
		internal static void LogProcesses()
		{
			List<string> badProcesses;
			try
			{
				List<string> badProcessNames = new List<string>
													{
														"ANT Agent",
														"ExpressFit",
														"VectorUpdater",
														"ANTWare_II"
													};
				Process[] processes = Process.GetProcesses();
				// Intersect also removes duplicates, so several running instances of one listed
				// program appear once.
				badProcesses = processes.Select(x => x.ProcessName).Intersect(badProcessNames).ToList();
			}
			catch (System.Exception e)
			{
				GLog.Warning("Failed to get list of running processes. Exception: {0}", e);
				return;
			}

			GLog.Debug("Running Dorleren ANT processes: {0}", string.Join(", ", badProcesses));
		}
	}
}
