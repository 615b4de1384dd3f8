/*
 * Wraps an NLog logger so that each call is filtered by a two-part threshold, formatted with
 * timestamp, process, thread, level letter and per-thread indentation, and passed to NLog at a
 * mapped level. The public entry points funnel into the Log(GLogLevel, ...) overloads. Those
 * overloads break objects, strings, lists, dictionaries and exceptions down into single lines, and
 * wrap nested values in BeginScope/EndScope pairs that push and pop indentation in a per-thread
 * GLogThreadState. A shared lock guards the threshold stack, the thread-state dictionary and the
 * last-thread marker, and a separator line is written whenever a different thread logs than the
 * one before. Separately, an hourly timer deletes old or excess dated log files from the
 * component's ProgramData log folder, and GetRecentLogs lists the newest ones across the component
 * folders.
 */
using Dorleren.Cartography.MapUpdate.GLib.IO;
using Dorleren.Cartography.MapUpdate.GLib.Serialization;
using NLog;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;

namespace Dorleren.Cartography.MapUpdate.GLib.Logging
{
    /// <summary>
    /// Makes sure that everything is logged, but only the important stuff gets
    /// written out to the log file.
    /// </summary>
    public class GLogWriter : IGSerializable, IGLoggable
    {
        /// <summary>
        /// Age limits in whole days, as computed by GetLogFileAge from the bracketed date in a file
        /// name: files older than 21 days are always purged, only files older than 1 day may be
        /// purged for size, and GetRecentLogs keeps only ages up to 1.
        /// </summary>
        private const int OldFileThreshold = 21;
        private const int RecentFileThreshold = 1;
        /// <summary>
        /// Size cap for one component's log folder, 30 * 1024 KB (30 MiB), compared with the
        /// running byte total divided by 1024 in PurgeOldLogFiles.
        /// </summary>
        private const int MaximumFolderSizeKB = 30 * 1024;

        /// <summary>
        /// The brackets are part of the format because GetLogFileAge captures the bracketed date
        /// including its brackets.
        /// </summary>
        private const string FileDateFormatString = @"[yyyy-MM-dd]";
        /// <summary>
        /// Local time with microseconds followed by the UTC offset, so each line's instant is
        /// unambiguous across time zones.
        /// </summary>
        private const string TimestampFormatString = @"yyyy-MM-dd HH\:mm\:ss.ffffff (UTCzzz)";

        /// <summary>
        /// {0} is the thread id and {1} is the dash padding that CheckThreadSwitch adds, so ids of
        /// up to four digits give separators of the same width.
        /// </summary>
        private const string ThreadSwitchString = @"--------- [ Thread {0} ] {1}-------------+-------+------+---+--->";

        /// <summary>
        /// Per-thread scope and indentation state keyed by ManagedThreadId; entries are added on
        /// first use and no code here removes them.
        /// </summary>
        private Dictionary<int, GLogThreadState> m_threadStates;
        /// <summary>
        /// Thread that last passed through CheckThreadSwitch; it starts at int.MinValue, which no
        /// managed thread id equals, so the first logged message always writes a separator.
        /// </summary>
        private int m_lastThreadId;
        private DateTime m_lastLogDate;
        /// <summary>
        /// Secondary thresholds: the top entry is combined with PrimaryThreshold, and PopThreshold
        /// keeps the constructor's Debug entry at the bottom so Peek never sees an empty stack.
        /// </summary>
        private Stack<GLogLevel> m_secondaryThresholds;
        /// <summary>
        /// Guards the threshold stack, the thread states and m_lastThreadId. C# lock is reentrant,
        /// so the nested overloads below can take it again on the same thread without blocking.
        /// </summary>
        private readonly object m_lock = new object();
        private Logger m_logger;
        /// <summary>
        /// Keeps a reference to the purge timer for the writer's lifetime.
        /// </summary>
        private Timer m_purgeTimer;
        private string m_instanceId;


        /// <summary>
        /// Selects the ProgramData Logs subfolder and the file-name prefix that PurgeOldLogFiles
        /// works on; it is read on each timer tick, so a change takes effect at the next purge.
        /// </summary>
        public ApplicationComponent ApplicationComponent { get; set; }

        public string Name { get { return m_logger.Name; } }

        /// <summary>
        /// There are two controls for logging. The Primary Threshold is the default and should be
        /// considered the point of control for applications. The Secondary Threshold
        /// can be used during the development to temporarily enable higher level logging. As such,
        /// the secondary level overrides the primary threshold whenever the value is higher. 
        /// </summary>
        public GLogLevel PrimaryThreshold { get; set; }

        /// <summary>
        /// Since the secondary threshold level gets pushed to a stack, we want to make sure that
        /// if the stack gets emptied (by accident), there are still values in it for the comparison
        /// for the logging levels.
        /// </summary>
        private GLogLevel CompositeThreshold
        {
            get
            {
                // A message passes only when its level is at least this value. Because the maximum
                // is taken, the effective threshold is never below PrimaryThreshold, and a pushed
                // level only matters when its value is above the primary one.
                var primaryThresholdValue = (int)PrimaryThreshold;
                // Peek relies on the stack never being empty, which PopThreshold preserves.
                var secondaryThresholdValue = (int)m_secondaryThresholds.Peek();
                return (GLogLevel)Math.Max(primaryThresholdValue, secondaryThresholdValue);
            }
        }

        private string InstanceId
        {
            get
            {
                // Set on first read from the local clock in 12-hour hh.mm.ss.ffff form and kept
                // from then on.
                if (string.IsNullOrEmpty(m_instanceId))
                {
                    m_instanceId = DateTime.Now.ToString("hh.mm.ss.ffff");
                }

                return m_instanceId;
            }
        }

        public GLogWriter(string loggerName)
        {
            m_threadStates = new Dictionary<int, GLogThreadState>();
            m_lastThreadId = int.MinValue;

            m_secondaryThresholds = new Stack<GLogLevel>();
            // This base entry is never removed by PopThreshold, so CompositeThreshold never falls
            // below Debug's value.
            m_secondaryThresholds.Push(GLogLevel.Debug);

            ApplicationComponent = ApplicationComponent.Unspecified;

            // A due time of zero runs a purge right away on a thread-pool thread, then every hour.
            // ApplicationComponent is set just above because the purge reads it.
            m_purgeTimer = new Timer(PurgeTimer_Elapsed, null, TimeSpan.Zero, TimeSpan.FromHours(1));

            // A null name gives NLog's null logger, which discards output, so the writer still
            // filters and formats but nothing reaches a target.
            m_logger = (loggerName == null) ? LogManager.CreateNullLogger() : LogManager.GetLogger(loggerName);
        }

        #region =============================================================== 
        public XElement Serialize(string elementName)
        {
            lock (m_lock)
            {
                var element = new XElement(elementName);
                // Only PrimaryThreshold is persisted; pushed secondary thresholds are runtime
                // state and are not written.
                return element.AddElement("Threshold", PrimaryThreshold);
            }
        }
        public void Deserialize(XElement xml)
        {
            lock (m_lock)
            {
                // Reads the Threshold child in any namespace, matching the element that Serialize
                // writes.
                PrimaryThreshold = xml.ParseElementAnyNS<GLogLevel>("Threshold");
            }
        }
        public void Log(GLogWriter writer)
        {
            lock (m_lock)
            {
                // Stack.ToArray lists the top entry first, so the logged list reads from the
                // active threshold down to the Debug base. GLogLevel is not a primitive type, so
                // each level appears on its own indented line.
                writer.Log(m_secondaryThresholds.ToArray().ToList(), "Threshold");                
            }
        }


        #endregion

        #region ===============================================================
        /// <summary>
        /// Adds the threshold to the stack
        /// </summary>
        /// <param name="threshold"></param>
        public void PushThreshold(GLogLevel threshold)
        {
            lock (m_lock)
            {
                // Takes effect immediately for every thread, because CompositeThreshold reads this
                // shared stack.
                m_secondaryThresholds.Push(threshold);
            }    
        }

        /// <summary>
        /// Removes the last threshold from the stack (as long as there's more 
        /// than one there, of course)
        /// </summary>
        public void PopThreshold()
        {
            lock (m_lock)
            {
                if (m_secondaryThresholds.Count > 1)
                {
                    m_secondaryThresholds.Pop();
                }
            }
        }

        /// <summary>
        /// The overloads in this group take no level: each one uses the level that the calling
        /// thread's GLogThreadState reports, then forwards to the matching leveled overload.
        /// </summary>
        public void BeginScope(string scopeText)
        {
            lock (m_lock)
            {
                BeginScope(GetCurrentThreadScopeLevel(), scopeText);
            }
            
        }

        public void EndScope(bool blankLine = true)
        {
            lock (m_lock)
            {
                EndScope(GetCurrentThreadScopeLevel(), blankLine);
            }        
        }

        public void Log(string message)
        {
            lock (m_lock)
            {
                Log(GetCurrentThreadScopeLevel(), message);
            }  
        }
        public void Log(string[] messages)
        {
            lock (m_lock)
            {
                Log(GetCurrentThreadScopeLevel(), messages);
            }        
        }
        public void Log<T>(List<T> list, string objectName)
        {
            lock (m_lock) 
            {
                Log(GetCurrentThreadScopeLevel(), list, objectName);
            }
        }
        public void Log<TKey, TValue>(Dictionary<TKey, TValue> dict, string objectName,
            string entryTag = "", string keyTag = "", string valueTag = "")
        {
            lock (m_lock)
            {
                Log(GetCurrentThreadScopeLevel(), dict, objectName, entryTag, keyTag, valueTag);
            }     
        }
        public void Log(object obj, string objectName)
        {
            lock (m_lock)
            {
                Log(GetCurrentThreadScopeLevel(), obj, objectName);
            }        
        }
        public void Log(string str, string objectName)
        {
            lock (m_lock)
            {
                Log(GetCurrentThreadScopeLevel(), str, objectName);
            }       
        }
        public void Log(Exception ex)
        {
            lock (m_lock)
            {
                Log(GetCurrentThreadScopeLevel(), ex);
            }        
        }
        public void Log(string format, params object[] args)
        {
            lock (m_lock)
            {
                Log(GetCurrentThreadScopeLevel(), format, args);
            }        
        }

        #endregion

        #region ===============================================================
        /// <summary>
        /// Begin and End calls must use the same level. A scope below the threshold is neither
        /// logged nor pushed, and the matching EndScope then skips its pop too, as long as the
        /// threshold has not changed in between.
        /// </summary>
        public void BeginScope(GLogLevel level, string scopeText)
        {
            lock (m_lock)
            {
                if (level < CompositeThreshold)
                {
                    return;
                }

                // The opening line is written before PushScope, so it keeps the outer indentation
                // while the lines after it get the new one; BeginScope(level, "roads =") writes
                // "roads = {".
                Log(level, string.Format("{0} {{", scopeText));
                var threadId = Thread.CurrentThread.ManagedThreadId;
                EnsureThreadId(threadId);
                m_threadStates[threadId].PushScope(level);                
            }
        }
        public void EndScope(GLogLevel level, bool blankLine = true)
        {
            lock (m_lock)
            {
                if (level < CompositeThreshold)
                {
                    return;
                }

                var threadId = Thread.CurrentThread.ManagedThreadId;
                EnsureThreadId(threadId);
                // Popping before logging the brace puts the closing line at the same indentation
                // as the line that opened the scope.
                m_threadStates[threadId].PopScope();

                Log(level, @"}");
            }          
        }

        public void Log(GLogLevel level, string message)
        {
            lock (m_lock)
            {
                if (level < CompositeThreshold)
                {
                    return;
                }
            }

            // Only the threshold check holds the lock here. The separator, formatting and NLog
            // write run after it is released, unless a caller further up already holds it.
            CheckThreadSwitch();

            // Trim strips trailing spaces and line-end characters; the line starts with the
            // timestamp, so the indentation inside it is kept.
            var formattedMessage = FormatMessage(level, message).Trim();
            m_logger.Log(GetNLogLevel(level), formattedMessage);
        }
        public void Log(GLogLevel level, string[] messages)
        {
            lock (m_lock)
            {
                if (level < CompositeThreshold)
                {
                    return;
                }
            }

            CheckThreadSwitch();

            // One thread-switch check covers the whole batch, and each element becomes its own
            // formatted line at the same level. Trim also removes the carriage return left over
            // when text was split on line feeds.
            foreach (var x in messages)
            {
                var formattedMessage = FormatMessage(level, x).Trim();
                m_logger.Log(GetNLogLevel(level), formattedMessage);
            }       
        }
        public void Log<T>(GLogLevel level, List<T> list, string objectName)
        {
            lock (m_lock)
            {
                if (level < CompositeThreshold)
                {
                    return;
                }

                // Null and empty lists each produce one line, such as "ids = <null>" or "ids = {
                // }".
                if (list == null)
                {
                    Log(level, string.Format("{0} = <null>", objectName));
                    return;
                }

                if (list.Count == 0)
                {
                    Log(level, string.Format("{0} = {{ }}", objectName));
                    return;
                }

                // The check uses the declared element type T, not the runtime types. A List<int>
                // or List<string> is written on one line, while a List<object> holding strings, or
                // a List<decimal> (decimal is not primitive), takes the per-item path below.
                var type = typeof(T);
                var isString = type.Equals(typeof(string));
                var all_primitives = type.IsPrimitive || isString;

                if (all_primitives)
                {
                    // Strings are wrapped in quotes, and the items are joined by StringJoin into a
                    // single "name = {...}" line.
                    var format = isString ? "\"{0}\"" : "{0}";
                    var str = list.StringJoin(x => string.Format(format, x));                    
                    // This call uses the level that was passed in.
                    Log(level, string.Format("{0} = {{{1}}}", objectName, str));
                    return;
                }

                var index = 0;
                BeginScope(level, string.Format("{0} =", objectName));
                foreach (var x in list)
                {
                    // Each item goes through the level-less Log(object, string) overload, named by
                    // its index. Its level therefore comes from the thread state as it stands
                    // after the BeginScope above pushed level.
                    Log((object)x, index.ToString());
                    index++;
                }
                EndScope(level, false);
            }
        }
        public void Log<TKey, TValue>(GLogLevel level, Dictionary<TKey, TValue> dict, string objectName,
            string entryTag = "", string keyTag = "", string valueTag = "")
        {
            lock (m_lock)
            {
                if (level < CompositeThreshold)
                {
                    return;
                }

                if (dict == null)
                {
                    Log(level, string.Format("{0} = <null>", objectName));
                    return;
                }

                if (dict.Count == 0)
                {
                    Log(level, string.Format("{0} = {{ }}", objectName));
                    return;
                }

                // Empty tags fall back to type names, and the entry tag falls back to both joined
                // by an underscore; Dictionary<string, int> gives keyTag "String", valueTag
                // "Int32" and entryTag "String_Int32".
                keyTag = !string.IsNullOrEmpty(keyTag) ? keyTag : typeof(TKey).Name;
                valueTag = !string.IsNullOrEmpty(valueTag) ? valueTag : typeof(TValue).Name;
                entryTag = !string.IsNullOrEmpty(entryTag) ? entryTag : string.Format("{0}_{1}", keyTag, valueTag);

                BeginScope(level, string.Format("{0} =", objectName));
                // Each entry becomes its own nested scope holding a key line and a value line.
                // These inner calls use the thread's current scope level, not the level argument.
                foreach (var key in dict.Keys)
                {
                    var value = dict[key];
                    BeginScope(string.Format("{0} = ", entryTag));
                    Log((object)key, keyTag);
                    Log((object)value, valueTag);
                    EndScope(false);
                }
                EndScope(level, false);
            }
        }
        public void Log(GLogLevel level, object obj, string objectName)
        {
            lock (m_lock)
            {
                if (level < CompositeThreshold)
                {
                    return;
                }

                // The checks run in order, so a type matching several branches takes the first.
                // IGLoggable wins over string and IEnumerable, and string is tested before
                // IEnumerable because a string is enumerable and would otherwise be logged one
                // character per line.
                if (obj == null)
                {
                    Log(level, string.Format("{0} = <null>", objectName));
                    return;
                }

                if (obj is IGLoggable)
                {
                    // The object writes its own members back into this writer inside the scope;
                    // the lock is reentrant, so those calls do not block.
                    BeginScope(level, string.Format("{0} =", objectName));
                    (obj as IGLoggable).Log(this);
                    EndScope(level, false);
                    return;
                }

                if (obj is string)
                {
                    Log(level, string.Format("{0} = \"{1}\"", objectName, ((string)obj)));
                    return;
                }

                if (obj is IEnumerable)
                {
                    BeginScope(level, string.Format("{0} =", objectName));
                    var index = 0;
                    foreach (var x in (IEnumerable)obj)
                    {
                        // Unlike the List<T> path, items here keep the level argument and recurse
                        // through this overload, so nested collections become nested scopes. A
                        // dictionary passed as an object lands here and logs each KeyValuePair by
                        // its ToString.
                        Log(level, x, index.ToString());
                        index++;
                    }
                    EndScope(level, false);
                    return;
                }

                // Any other value is written as "name = " followed by its ToString result.
                Log(level, string.Format("{0} = {1}", objectName, obj.ToString()));                
            }
        }

        /// <summary>
        /// Any call with two strings binds here rather than to the params object[] or object
        /// overloads, including Error("x {0}", "y"). The first string may therefore be a format
        /// with objectName as its only argument, or a plain value.
        /// </summary>
        public void Log(GLogLevel level, string str, string objectName)
        {
            lock (m_lock)
            {
                if (level < CompositeThreshold)
                {
                    return;
                }
            }

            // Check for format strings
            var handleFormatChars = str == null ? string.Empty : str
                .Replace("{{", "")
                .Replace("}}", "");

            // Escaped braces are removed first so that "{{x}}" does not count. Any remaining {...}
            // pair sends the text to string.Format with objectName as {0}, so ("Loading {0}",
            // "roads") logs "Loading roads", while ("count", "n") logs n = "count".
            var regex = new Regex(@".*{[^}]*}.*");
            if (regex.IsMatch(handleFormatChars))
            {
                // A placeholder other than {0}, or brace text that is not a valid format item,
                // makes string.Format throw; the text is then logged as a plain value.
                try
                {
                    Log(level, str, new object[] { objectName });
                    return;
                }
                catch (FormatException)
                {
                }
            }

            // Reached for null, for text without placeholders, and after a failed format; a null
            // str is written as "name = <null>".
            Log(level, (object)str, objectName);
        }

        public void Log(GLogLevel level, Exception ex)
        {
            lock (m_lock)
            {
                if (level < CompositeThreshold)
                {
                    return;
                }

                // An exception that implements IGLoggable logs its own fields inside a scope named
                // after its runtime type name.
                if (ex is IGLoggable)
                {
                    BeginScope(level, string.Format("{0} =", ex.GetType().Name));
                    (ex as IGLoggable).Log(this);
                    EndScope(level, false);
                    return;
                }

                // ToString runs under en-US, so any text it localizes through the thread cultures,
                // such as the stack-trace wording, comes out the same on every machine; both
                // cultures are put back right after.
                var previousCulture = Thread.CurrentThread.CurrentCulture;
                var previousCultureUI = Thread.CurrentThread.CurrentUICulture;

                Thread.CurrentThread.CurrentCulture = CultureInfo.CreateSpecificCulture("en-US");
                Thread.CurrentThread.CurrentUICulture = CultureInfo.CreateSpecificCulture("en-US");

                var body = ex.ToString();

                Thread.CurrentThread.CurrentCulture = previousCulture;
                Thread.CurrentThread.CurrentUICulture = previousCultureUI;

                // Splitting on line feeds gives one log line per line of ToString output, such as
                // each stack frame; Log(string[]) then trims the leftover carriage returns.
                Log(level, body.Split('\n'));                
            }
        }

        public void Log(GLogLevel level, string format, params object[] args)
        {
            lock (m_lock)
            {
                // The check comes before string.Format, so filtered calls pay no formatting cost.
                // A bad format or a missing argument throws FormatException to the caller, which
                // the string-pair overload catches.
                if (level < CompositeThreshold)
                {
                    return;
                }

                Log(level, string.Format(format, args));                
            }
        }

        #endregion
        #region ===============================================================
        /// <summary>
        /// Each Error overload fixes the level at GLogLevel.Error and forwards to the leveled
        /// overload of the same shape.
        /// </summary>
        public void Error(string message)
        {
            Log(GLogLevel.Error, message);
        }
        public void Error(string[] messages)
        {
            Log(GLogLevel.Error, messages);
        }
        public void Error<T>(List<T> list, string objectName)
        {
            Log(GLogLevel.Error, list, objectName);
        }
        public void Error<TKey, TValue>(Dictionary<TKey, TValue> dict, string objectName,
            string entryTag = "", string keyTag = "", string valueTag = "")
        {
            Log(GLogLevel.Error, dict, objectName, entryTag, keyTag, valueTag);
        }
        public void Error(object obj, string objectName)
        {
            Log(GLogLevel.Error, obj, objectName);
        }
        public void Error(string str, string objectName)
        {
            Log(GLogLevel.Error, str, objectName);
        }
        public void Error(Exception ex)
        {
            Log(GLogLevel.Error, ex);
        }
        public void Error(string format, params object[] args)
        {
            Log(GLogLevel.Error, format, args);
        }
        #endregion
        #region ===============================================================
        /// <summary>
        /// Same forwarding as the Error group, at GLogLevel.Warning.
        /// </summary>
        public void Warning(string message)
        {
            Log(GLogLevel.Warning, message);
        }
        public void Warning(string[] messages)
        {
            Log(GLogLevel.Warning, messages);
        }
        public void Warning<T>(List<T> list, string objectName)
        {
            Log(GLogLevel.Warning, list, objectName);
        }
        public void Warning<TKey, TValue>(Dictionary<TKey, TValue> dict, string objectName,
            string entryTag = "", string keyTag = "", string valueTag = "")
        {
            Log(GLogLevel.Warning, dict, objectName, entryTag, keyTag, valueTag);
        }
        public void Warning(object obj, string objectName)
        {
            Log(GLogLevel.Warning, obj, objectName);
        }
        public void Warning(string str, string objectName)
        {
            Log(GLogLevel.Warning, str, objectName);
        }
        public void Warning(Exception ex)
        {
            Log(GLogLevel.Warning, ex);
        }
        public void Warning(string format, params object[] args)
        {
            Log(GLogLevel.Warning, format, args);
        }
        #endregion
        #region ===============================================================
        /// <summary>
        /// Same forwarding, at GLogLevel.Info.
        /// </summary>
        public void Info(string message)
        {
            Log(GLogLevel.Info, message);
        }
        public void Info(string[] messages)
        {
            Log(GLogLevel.Info, messages);
        }
        public void Info<T>(List<T> list, string objectName)
        {
            Log(GLogLevel.Info, list, objectName);
        }
        public void Info<TKey, TValue>(Dictionary<TKey, TValue> dict, string objectName,
            string entryTag = "", string keyTag = "", string valueTag = "")
        {
            Log(GLogLevel.Info, dict, objectName, entryTag, keyTag, valueTag);
        }
        public void Info(object obj, string objectName)
        {
            Log(GLogLevel.Info, obj, objectName);
        }
        public void Info(string str, string objectName)
        {
            Log(GLogLevel.Info, str, objectName);
        }
        public void Info(Exception ex)
        {
            Log(GLogLevel.Info, ex);
        }
        public void Info(string format, params object[] args)
        {
            Log(GLogLevel.Info, format, args);
        }
        #endregion
        #region ===============================================================
        /// <summary>
        /// Same forwarding at GLogLevel.Debug; these calls pass only while neither PrimaryThreshold
        /// nor the top pushed level is above Debug.
        /// </summary>
        public void Debug(string message) { Log(GLogLevel.Debug, message); }
        public void Debug(string[] messages) { Log(GLogLevel.Debug, messages); }
        public void Debug<T>(List<T> list, string objectName) { Log(GLogLevel.Debug, list, objectName); }
        public void Debug<TKey, TValue>(Dictionary<TKey, TValue> dict, string objectName,
            string entryTag = "", string keyTag = "", string valueTag = "")
        {
            Log(GLogLevel.Debug, dict, objectName, entryTag, keyTag, valueTag);
        }
        public void Debug(object obj, string objectName) { Log(GLogLevel.Debug, obj, objectName); }
        public void Debug(string str, string objectName) { Log(GLogLevel.Debug, str, objectName); }
        public void Debug(Exception ex) { Log(GLogLevel.Debug, ex); }
        public void Debug(string format, params object[] args) { Log(GLogLevel.Debug, format, args); }
        #endregion
        #region ===============================================================
        /// <summary>
        /// Verbose maps to NLog Trace, so NLog's own rules must also enable Trace for these lines
        /// to reach a target.
        /// </summary>
        public void Verbose(string message) { Log(GLogLevel.Verbose, message); }
        public void Verbose(string[] messages) { Log(GLogLevel.Verbose, messages); }
        public void Verbose<T>(List<T> list, string objectName) { Log(GLogLevel.Verbose, list, objectName); }
        public void Verbose<TKey, TValue>(Dictionary<TKey, TValue> dict, string objectName,
            string entryTag = "", string keyTag = "", string valueTag = "")
        {
            Log(GLogLevel.Verbose, dict, objectName, entryTag, keyTag, valueTag);
        }
        public void Verbose(object obj, string objectName) { Log(GLogLevel.Verbose, obj, objectName); }
        public void Verbose(string str, string objectName) { Log(GLogLevel.Verbose, str, objectName); }
        public void Verbose(Exception ex) { Log(GLogLevel.Verbose, ex); }
        public void Verbose(string format, params object[] args) { Log(GLogLevel.Verbose, format, args); }
        #endregion

        /// <summary>
        /// Get the last two log files for each MapUpdate component 
        /// </summary>
        public List<string> GetRecentLogs()
        {
            var result = new List<string>();

            // Called with an empty component name, unlike PurgeOldLogFiles, and every subfolder of
            // the returned folder is scanned.
            var folder = GPath.MakeProgramDataPath("Logs", "");
            var subfolders = Directory.GetDirectories(folder);
            foreach (var subfolder in subfolders)
            {
                var files = Directory.GetFiles(subfolder, "*Log_*.txt");
                // Keeps files dated today or yesterday (age 0 or 1), newest date first, at most
                // two per subfolder. Files with no parseable date have age double.MaxValue and
                // drop out, while a future date gives a negative age and passes.
                result.AddRange(files.Where(x => GetLogFileAge(Path.GetFileName(x)) <= RecentFileThreshold)
                    .OrderBy(x => GetLogFileAge(Path.GetFileName(x)))
                    .Take(2));
            }

            return result;
        }

        private void PurgeTimer_Elapsed(object state)
        {
            try
            {
                // Exceptions are swallowed because an unhandled exception in a thread-pool timer
                // callback ends the process; a failed purge is tried again on the next hourly
                // tick.
                PurgeOldLogFiles();
            }
            catch { }
        }

        /// <summary>
        /// Creates the thread's state on first use, so a thread's first message gets whatever level
        /// a new GLogThreadState reports.
        /// </summary>
        private GLogLevel GetCurrentThreadScopeLevel()
        {
            lock (m_lock)
            {
                var threadId = Thread.CurrentThread.ManagedThreadId;
                EnsureThreadId(threadId);
                return m_threadStates[threadId].CurrentScopeLevel;
            }
        }

        private void EnsureThreadId(int threadId)
        {
            lock (m_lock)
            {
                if (!m_threadStates.ContainsKey(threadId))
                {
                    m_threadStates.Add(threadId, new GLogThreadState());
                }
            }
        }

        /// <summary>
        /// Logs a message to indentify where the current thread id has switched
        /// </summary>
        private void CheckThreadSwitch()
        {
            int threadId;

            // Only the thread-id comparison and update need the lock; the separator is built and
            // written outside it.
            lock (m_lock)
            {
                threadId = Thread.CurrentThread.ManagedThreadId;
                if (threadId == m_lastThreadId)
                {
                    return;
                }

                m_lastThreadId = threadId;
            }
            
            var threadIdString = threadId.ToString();
            var paddingString = string.Empty;
            // Ids shorter than four digits are padded with dashes: id 7 gets "---", id 123 gets
            // "-", and ids of four or more digits get none.
            if (threadIdString.Length < 4)
            {
                paddingString = new string('-', 4 - threadIdString.Length);
            }

            var message = string.Format(ThreadSwitchString, threadIdString, paddingString)
                .Trim();
            // Written straight to NLog at Info, without FormatMessage or a threshold check, so
            // each thread change is marked once a message on the new thread has passed the
            // threshold.
            m_logger.Info(message);
        }

        private static LogLevel GetNLogLevel(GLogLevel gLevel)
        {
            switch (gLevel)
            {
                case GLogLevel.Verbose: return NLog.LogLevel.Trace;
                case GLogLevel.Debug: return NLog.LogLevel.Debug;
                case GLogLevel.Info: return NLog.LogLevel.Info;
                case GLogLevel.Warning: return NLog.LogLevel.Warn;
                case GLogLevel.Error: return NLog.LogLevel.Error;
            }

            // Any value outside the five cases maps to Info.
            return NLog.LogLevel.Info;
        }

        /// <summary>
        /// Decorates message with additional information for file output
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        private string FormatMessage(GLogLevel level, string message)
        {
            var threadId = Thread.CurrentThread.ManagedThreadId;
            string indent;

            // Only the indentation lookup needs the lock; the rest of the line is built without
            // it.
            lock (m_lock)
            {
                EnsureThreadId(threadId);
                indent = m_threadStates[threadId].IndentString;
            }

            // The fields are the local timestamp, the process id left-aligned to 5 characters, the
            // thread id aligned to 4, the first character of level.GetName(), then indentation and
            // message; process 4120 on thread 7 gives "| 4120  | 7    |" in the middle.
            return string.Format("{0} | {1,-5} | {2,-4} | {3} | {4}{5}",
                                 DateTime.Now.ToString(TimestampFormatString),
                                 Process.GetCurrentProcess().Id,
                                 threadId,
                                 level.GetName()[0],
                                 indent,
                                 message);
        }

        /// <summary>
        /// This checks every log file for the component's folder and deletes the oldest files to ensure 
        /// that the size of the folder remains below a specific size. However, it will not purge files
        /// within the last day and it will also not allow files that are older than X days as a second
        /// means of management.
        /// </summary>
        private void PurgeOldLogFiles()
        {
            // Only this writer's component folder, and files named with its component prefix, are
            // examined.
            var folder = GPath.MakeProgramDataPath("Logs", ApplicationComponent.ToString());
            var pattern = string.Format("{0}Log_*.txt", ApplicationComponent);
            var di = new DirectoryInfo(folder);
            var files = di.GetFiles(pattern);

            long folderSize = 0;
            // Newest files by creation time come first, so the running total counts recent files
            // before old ones, and size-based deletions fall on the oldest.
            foreach (var file in files.OrderByDescending(x => x.CreationTimeUtc))
            {
                var path = file.FullName;           // Holds the fully-qualified name of the file.
                var name = Path.GetFileName(path);  // Holds the name of the file without the path.
                var age = GetLogFileAge(name);      // Age in days
                var size = file.Length;             // Size in bytes
                var doDelete = false;               // Remains false if we do not need to delete the file

                // Accumulate the folder size.
                folderSize += size;

                // Delete files as long as we're above the maximum folder size and the
                // file is old enough.
                if (age > RecentFileThreshold && folderSize / 1024 > MaximumFolderSizeKB)
                {
                    // Once the running total of this file and all newer ones passes 30 MiB, every
                    // older file more than a day old is marked. Deleted files stay in the total,
                    // so it only grows: with files of 20 MiB then 15 MiB, the second file brings
                    // the total to 35 MiB and is deleted if old enough, while the newest file is
                    // kept.
                    doDelete = true;
                }

                // Delete old files regardless of folder size.
                if (age > OldFileThreshold)
                {
                    // A name without a parseable date has age double.MaxValue, so such a file
                    // matching the pattern is always deleted.
                    doDelete = true;
                }

                if (doDelete)
                {
                    try
                    {
                        // A failed delete, such as on a file still held open, is skipped and
                        // retried on the next tick.
                        File.Delete(path);
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Both callers pass a bare file name. The greedy parts of the pattern make group 1 the
        /// last bracketed segment before ".txt", brackets included, which is the shape
        /// FileDateFormatString expects.
        /// </summary>
        private double GetLogFileAge(string logFilePath)
        {
            var now = DateTime.Now.Date;
            var pattern = @".*Log_.*(\[[^\]]+\]).*.txt";
            var regex = new Regex(pattern);
            var match = regex.Match(logFilePath);

            DateTime filetime;
            if (DateTime.TryParseExact(match.Groups[1].Value, FileDateFormatString,
                                       CultureInfo.InvariantCulture, DateTimeStyles.None, out filetime))
            {
                // Both sides are midnight dates, so the age is in whole days: a file stamped
                // yesterday gives 1, one from today gives 0, and a future date gives a negative
                // number.
                return now.Subtract(filetime).TotalDays;
            }

            // No match leaves an empty group, which fails the parse; double.MaxValue then counts
            // as older than every threshold.
            return double.MaxValue;
        }    
    }
}
