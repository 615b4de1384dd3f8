/*
 * Routes all logging in the process through one shared GLogWriter held in s_writer. Every static
 * Log, Error, Warning, Info, Debug and Verbose overload reads Writer and passes its arguments on
 * unchanged, so formatting and level filtering happen in the writer. Before Initialize, s_writer
 * is a writer built with a null logger name. Initialize derives an application component from the
 * logger name, points NLog's whole configuration at one daily file for that component, and swaps
 * in a writer for that name, copying only PrimaryThreshold over. Reads of Writer and the swap
 * share s_lock, so a read made while Initialize runs waits for it to finish.
 */
using Dorleren.Cartography.MapUpdate.GLib.IO;
using NLog;
using NLog.Config;
using NLog.Targets;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Dorleren.Cartography.MapUpdate.GLib.Logging
{
    /// <summary>
    /// The process-wide log. Until Initialize is called, Writer writes nothing.
    /// </summary>
    public static class GLog
    {
        /// <summary>
        /// Guards s_writer, so Initialize's NLog reconfiguration and writer swap happen as one step
        /// for any thread that reads Writer.
        /// </summary>
        private static readonly object s_lock = new object();
        private static GLogWriter s_writer = new GLogWriter(null);

        /// <summary>
        /// The lock covers only fetching the reference, and the call on the writer runs outside it.
        /// A call that fetched Writer just before Initialize finishes still goes to the old writer.
        /// </summary>
        public static GLogWriter Writer
        {
            get { lock (s_lock) { return s_writer; } }
        }

        public static GLogLevel PrimaryThreshold
        {
            // Goes to the writer that is current at the call. A value set before Initialize
            // survives because Initialize copies it to the new writer.
            get { return Writer.PrimaryThreshold; }
            set { Writer.PrimaryThreshold = value; }
        }

        /// <summary>
        /// Sends every logger of the process to the file
        /// ProgramData\Logs\&lt;Component&gt;\&lt;Component&gt;Log_[yyyy-MM-dd].txt, where the
        /// component follows from loggerName (the namespace of the program), and makes the writer
        /// for loggerName the process log.
        /// </summary>
        public static void Initialize(string loggerName)
        {
            lock (s_lock)
            {
                var component = GetApplicationComponent(loggerName);
                // Directory.CreateDirectory does nothing when the folder already exists, so a
                // later start of the same component reuses the folder.
                var folder = GPath.MakeProgramDataPath("Logs", component.ToString());
                Directory.CreateDirectory(folder);

                // The layout ${message} writes only the message text, so any time or level in a
                // line must come from what the writer passes in. ConcurrentWrites lets several
                // processes append to one file. For a loggerName ending in ".CoreService", the
                // file is Logs\CoreService\CoreServiceLog_[yyyy-MM-dd].txt, with NLog filling in
                // the date of each write.
                var file = new FileTarget("file")
                {
                    // The date stamp must match GLogWriter.GetLogFileAge and its purge pattern.
                    FileName = Path.Combine(folder, component + "Log_${date:format=[yyyy-MM-dd]}.txt"),
                    Layout = "${message}",
                    Encoding = Encoding.UTF8,
                    ConcurrentWrites = true,
                };

                // Replaces NLog's whole configuration with a single rule that sends every logger
                // at every level to this file. Calling Initialize again moves all logging to the
                // later component's folder.
                var config = new LoggingConfiguration();
                config.AddRuleForAllLevels(file);
                LogManager.Configuration = config;

                var writer = new GLogWriter(loggerName);
                writer.ApplicationComponent = component;
                // Copies the threshold from the writer being replaced, so a PrimaryThreshold set
                // before Initialize still applies; nothing else is carried over from the old
                // writer here.
                writer.PrimaryThreshold = s_writer.PrimaryThreshold;
                s_writer = writer;
            }
        }

        /// <summary>
        /// The checks run in order and the first match wins: three suffix tests, then ".Client"
        /// anywhere in the name, then the text after the last dot parsed as an ApplicationComponent
        /// name, ignoring case. "X.Client.CoreService" gives CoreService because the suffix test
        /// comes first. "X.Client.Setup" gives ExpressClient, and "X.Tray" gives Tray through the
        /// parse. A null name, or one that matches nothing, gives Unspecified.
        /// </summary>
        private static ApplicationComponent GetApplicationComponent(string loggerName)
        {
            var name = loggerName ?? string.Empty;
            if (name.EndsWith(".CoreService", StringComparison.OrdinalIgnoreCase))
            {
                return ApplicationComponent.CoreService;
            }
            if (name.EndsWith("TrayApplication", StringComparison.OrdinalIgnoreCase))
            {
                return ApplicationComponent.Tray;
            }
            if (name.EndsWith("ElevatedInstaller", StringComparison.OrdinalIgnoreCase))
            {
                return ApplicationComponent.ElevatedInstaller;
            }
            if (name.IndexOf(".Client", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return ApplicationComponent.ExpressClient;
            }
            ApplicationComponent component;
            var last = name.Substring(name.LastIndexOf('.') + 1);
            return Enum.TryParse(last, true, out component) ? component : ApplicationComponent.Unspecified;
        }

        /// <summary>
        /// Both go to the writer that is current at the call, so a push and its pop must not
        /// straddle Initialize. A pop made after the swap lands on the new writer, not on the one
        /// that was pushed.
        /// </summary>
        public static void PushThreshold(GLogLevel threshold) { Writer.PushThreshold(threshold); }
        public static void PopThreshold() { Writer.PopThreshold(); }

        /// <summary>
        /// The last two log files of each component (see GLogWriter.GetRecentLogs).
        /// </summary>
        public static List<string> GetRecentLogs() { return Writer.GetRecentLogs(); }

        #region ===============================================================
        public static void Log(string message) { Writer.Log(message); }
        public static void Log(string[] messages) { Writer.Log(messages); }
        public static void Log<T>(List<T> list, string objectName) { Writer.Log(list, objectName); }
        public static void Log<TKey, TValue>(Dictionary<TKey, TValue> dict, string objectName,
            string entryTag = "", string keyTag = "", string valueTag = "")
        {
            Writer.Log(dict, objectName, entryTag, keyTag, valueTag);
        }
        public static void Log(object obj, string objectName) { Writer.Log(obj, objectName); }
        /// <summary>
        /// With two string arguments, C# picks this (string, string) overload over the params one
        /// below. So Log("{0} done", "copy") logs "copy" under the name "{0} done" instead of
        /// formatting it, and the same holds for every level. To reach the format overload, cast
        /// the argument to object or pass a second argument.
        /// </summary>
        public static void Log(string str, string objectName) { Writer.Log(str, objectName); }
        public static void Log(Exception ex) { Writer.Log(ex); }
        public static void Log(string format, params object[] args) { Writer.Log(format, args); }
        #endregion
        #region ===============================================================
        public static void Error(string message) { Writer.Error(message); }
        public static void Error(string[] messages) { Writer.Error(messages); }
        public static void Error<T>(List<T> list, string objectName) { Writer.Error(list, objectName); }
        public static void Error<TKey, TValue>(Dictionary<TKey, TValue> dict, string objectName,
            string entryTag = "", string keyTag = "", string valueTag = "")
        {
            Writer.Error(dict, objectName, entryTag, keyTag, valueTag);
        }
        public static void Error(object obj, string objectName) { Writer.Error(obj, objectName); }
        public static void Error(string str, string objectName) { Writer.Error(str, objectName); }
        public static void Error(Exception ex) { Writer.Error(ex); }
        public static void Error(string format, params object[] args) { Writer.Error(format, args); }
        #endregion
        #region ===============================================================
        public static void Warning(string message) { Writer.Warning(message); }
        public static void Warning(string[] messages) { Writer.Warning(messages); }
        public static void Warning<T>(List<T> list, string objectName) { Writer.Warning(list, objectName); }
        public static void Warning<TKey, TValue>(Dictionary<TKey, TValue> dict, string objectName,
            string entryTag = "", string keyTag = "", string valueTag = "")
        {
            Writer.Warning(dict, objectName, entryTag, keyTag, valueTag);
        }
        public static void Warning(object obj, string objectName) { Writer.Warning(obj, objectName); }
        public static void Warning(string str, string objectName) { Writer.Warning(str, objectName); }
        public static void Warning(Exception ex) { Writer.Warning(ex); }
        /// <summary>
        /// Unlike the other levels, this format overload names its parameters expression and
        /// parameters, which matters only to callers that use named arguments.
        /// </summary>
        public static void Warning(string expression, params object[] parameters) { Writer.Warning(expression, parameters); }
        #endregion
        #region ===============================================================
        public static void Info(string message) { Writer.Info(message); }
        public static void Info(string[] messages) { Writer.Info(messages); }
        public static void Info<T>(List<T> list, string objectName) { Writer.Info(list, objectName); }
        public static void Info<TKey, TValue>(Dictionary<TKey, TValue> dict, string objectName,
            string entryTag = "", string keyTag = "", string valueTag = "")
        {
            Writer.Info(dict, objectName, entryTag, keyTag, valueTag);
        }
        public static void Info(object obj, string objectName) { Writer.Info(obj, objectName); }
        public static void Info(string str, string objectName) { Writer.Info(str, objectName); }
        public static void Info(Exception ex) { Writer.Info(ex); }
        public static void Info(string format, params object[] args) { Writer.Info(format, args); }
        #endregion
        #region ===============================================================
        public static void Debug(string message) { Writer.Debug(message); }
        public static void Debug(string[] messages) { Writer.Debug(messages); }
        public static void Debug<T>(List<T> list, string objectName) { Writer.Debug(list, objectName); }
        public static void Debug<TKey, TValue>(Dictionary<TKey, TValue> dict, string objectName,
            string entryTag = "", string keyTag = "", string valueTag = "")
        {
            Writer.Debug(dict, objectName, entryTag, keyTag, valueTag);
        }
        public static void Debug(object obj, string objectName) { Writer.Debug(obj, objectName); }
        public static void Debug(string str, string objectName) { Writer.Debug(str, objectName); }
        public static void Debug(Exception ex) { Writer.Debug(ex); }
        public static void Debug(string format, params object[] args) { Writer.Debug(format, args); }
        #endregion
        #region ===============================================================
        public static void Verbose(string message) { Writer.Verbose(message); }
        public static void Verbose(string[] messages) { Writer.Verbose(messages); }
        public static void Verbose<T>(List<T> list, string objectName) { Writer.Verbose(list, objectName); }
        public static void Verbose<TKey, TValue>(Dictionary<TKey, TValue> dict, string objectName,
            string entryTag = "", string keyTag = "", string valueTag = "")
        {
            Writer.Verbose(dict, objectName, entryTag, keyTag, valueTag);
        }
        public static void Verbose(object obj, string objectName) { Writer.Verbose(obj, objectName); }
        public static void Verbose(string str, string objectName) { Writer.Verbose(str, objectName); }
        public static void Verbose(Exception ex) { Writer.Verbose(ex); }
        public static void Verbose(string format, params object[] args) { Writer.Verbose(format, args); }
        #endregion
    }
}
