/*
 * Gathers recent log, config, device and event files from fixed places on the machine into one
 * in-memory zip, and keeps a text trace of the search. CollectLogs writes a version header and
 * calls Scrape. Scrape walks the location tables, which are built once into static dictionaries,
 * and hands each location to an Add helper; the helper checks that the path exists, filters by age
 * or name, and adds entries. Every progress line goes through WriteLine into a static buffer,
 * saved in the zip as diagnostic_tool.txt, and to an optional print callback. Most add calls
 * swallow their errors, so a single unreadable file does not stop the collection.
 */
using System;
using System.IO;
using Ionic.Zip;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Reflection;
using System.Globalization;
using System.Diagnostics;
using System.Text;
using Dorleren.Cartography.MapUpdate.GLib.IO;

namespace Dorleren.Cartography.MapUpdate.CoreService.EventReporting
{
  public class CoreLogCollector
  {
    /// <summary>
    /// Age limit in days: a file is recent when today's midnight minus its date is strictly less
    /// than 7. A file last written at 10:00 seven calendar days ago gives 6.58 and is kept. One
    /// written at 00:00 that day gives exactly 7 and is dropped. Anything written today gives a
    /// negative age and is kept.
    /// </summary>
    private const int MaximumLogAge = 7;

    /// <summary>
    /// These tables are static and built once per process by the properties below. The keys label
    /// where a file came from and also prefix its zip entry name; the values are directory paths.
    /// </summary>
    private static Dictionary<string, string> m_logLocations = null;
    private static Dictionary<string, string> m_clientLocations = null;
    private static Dictionary<string, string> m_fleetLocations = null;
    private static Dictionary<string, string> m_trayLocations = null;
    private static Dictionary<string, string> m_elevatedInstallerLocations = null;
    private static Dictionary<string, string> m_serviceLocations = null;

    /// <summary>
    /// Brackets are not format specifiers, so they must appear literally; this matches the
    /// bracketed part that AddLogFiles captures from log file names.
    /// </summary>
    private static String LogFileDateFormatString { get { return "[yyyy-MM-dd]"; } }
    /// <summary>
    /// AddEvents applies this to the text between the first two underscores of an event directory
    /// path.
    /// </summary>
    private static String EventDirDateFormatString { get { return "yyyy-MM-dd"; } }

    private static string AppDataPath { get { return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData); } }
    private static string ProgramDataPath { get { return GPath.ProgramDataPath; } }
    private static string TempDataPath { get { return Path.GetTempPath(); } }

    private static string LogDirectoryPath { get { return Path.Combine(ProgramDataPath, "Logs"); } }

    /// <summary>
    /// HasLogs returns true only when both of these directories hold files.
    /// </summary>
    private static Dictionary<string, string> LogLocations
    {
      get
      {
        if (m_logLocations == null)
        {
          m_logLocations = new Dictionary<string, string>
          {
            { "CoreService", Path.Combine(LogDirectoryPath, @"CoreService") },
            { "ExpressClient", Path.Combine(LogDirectoryPath, @"ExpressClient") }
          };
        }
        return m_logLocations;
      }
    }

    private static Dictionary<string, string> ClientLocations
    {
      get
      {
        if (m_clientLocations == null)
        {
          m_clientLocations = new Dictionary<string, string>
          {
            { "AppData", Path.Combine(AppDataPath, @"Dorleren\Express") }
          };
        }
        return m_clientLocations;
      }
    }

    private static Dictionary<string, string> FleetLocations
    {
      get
      {
        if (m_fleetLocations == null)
        {
          // Starts with no entries, so the fleet loop in Scrape adds nothing while it stays empty.
          m_fleetLocations = new Dictionary<string, string>
          {
          };
        }
        return m_fleetLocations;
      }
    }

    private static Dictionary<string, string> TrayLocations
    {
      get
      {
        if (m_trayLocations == null)
        {
          m_trayLocations = new Dictionary<string, string>
          {
            { "AppData", Path.Combine(AppDataPath, @"Dorleren\Express") }
          };
        }
        return m_trayLocations;
      }
    }

    private static Dictionary<string, string> ElevatedInstallerLocations
    {
      get
      {
        if (m_elevatedInstallerLocations == null)
        {
          m_elevatedInstallerLocations = new Dictionary<string, string>
          {
            { "AppData", Path.Combine(AppDataPath, @"Dorleren\Express") }
          };
        }
        return m_elevatedInstallerLocations;
      }
    }

    private static Dictionary<string, string> ServiceLocations
    {
      get
      {
        if (m_serviceLocations == null)
        {
          // The system drive is taken as the root of the temp path, for example C:\ for
          // C:\Windows\Temp.
          string systemDrive = Path.GetPathRoot(Path.GetTempPath());

          {
            // Covers the service account profile under both system directories, the local service
            // profile, a folder under System32, and the current user's roaming AppData.
            m_serviceLocations = new Dictionary<string, string>
            {
              { "SystemProfile32", Path.Combine(systemDrive, @"Windows\System32\config\systemprofile\AppData\Roaming\Dorleren\Core Update Service") },
              { "SystemProfile64", Path.Combine(systemDrive, @"Windows\SysWOW64\config\systemprofile\AppData\Roaming\Dorleren\Core Update Service") },
              { "ServiceProfile", Path.Combine(systemDrive, @"Windows\ServiceProfiles\LocalService\AppData\Roaming\Dorleren\Core Update Service") },
              { "System32", Path.Combine(systemDrive, @"Windows\System32\Dorleren\Core Update Service") },
              { "AppData", Path.Combine(AppDataPath, @"Dorleren\Core Update Service") }
            };

            // Each top-level directory of the drive is checked for a LocalService profile in the
            // older layout. The key is fixed, so at most one hit is kept and a second hit throws
            // on Add. Any exception, such as a denied drive listing or that duplicate key, is
            // dropped. m_serviceLocations is already assigned at that point, so the entries built
            // so far stay and the scan is never retried.
            try 
            {
              string[] userDirectories = Directory.GetDirectories(systemDrive);  // Users, Documents and Settings
              foreach (var userDirectory in userDirectories)
              {
                string logDirectory = Path.Combine(userDirectory, @"LocalService\Application Data\Dorleren\Core Update Service");
                if (Directory.Exists(logDirectory))
                {
                  m_serviceLocations.Add("LocalServiceXP", logDirectory);
                }
              }
            }
#pragma warning disable 168, 1522
            catch
            {
            }
#pragma warning restore 168, 1522
          }
        }
        return m_serviceLocations;
      }
    }

    private static StringBuilder DiagnosticTool
    {
      get
      {
        if (m_diagnosticTool == null)
        {
          m_diagnosticTool = new StringBuilder();
        }
        return m_diagnosticTool;
      }
    }

    /// <summary>
    /// This buffer is static and only ever appended to. The trace of every collection made in the
    /// process therefore builds up, and each later diagnostic_tool.txt also holds the earlier runs.
    /// </summary>
    private static StringBuilder m_diagnosticTool = null;

    private static Action<string> m_printLine;
    /// <summary>
    /// The callback is static, so the one passed to the most recently constructed collector is used
    /// by every instance. When it is null, text goes only to the diagnostic buffer.
    /// </summary>
    private static Action<string> PrintLine { get { return m_printLine; } set { m_printLine = value; } }

    public CoreLogCollector(Action<string> print = null)
    {
      PrintLine = print;
    }

    /// <summary>
    /// True only when every LogLocations directory exists and has at least one file directly inside
    /// it. Files in subdirectories do not count, and the first missing or empty directory ends the
    /// check.
    /// </summary>
    public bool HasLogs()
    {
      bool hasLogs = true;
      foreach (var location in LogLocations.Values)
      {
        if (!Directory.Exists(location))
        {
          hasLogs = false;
          break;
        }

        string[] matches = Directory.GetFiles(location);
        if (!matches.Any())
        {
          hasLogs = false;
          break;
        }
      }

      return hasLogs;
    }

    public byte[] CollectLogs()
    {
      Assembly assembly = Assembly.GetExecutingAssembly();
      FileVersionInfo assemblyInfo = FileVersionInfo.GetVersionInfo(assembly.Location);
      // Any '*' in the product version is shown as 0 in the header.
      string version = assemblyInfo.ProductVersion.Replace('*', '0');
      WriteLine(string.Format("Dorleren Express Log Collector v{0}", version));
      WriteLine("");

      byte[] zipBytes = Scrape();

      return zipBytes;
    }

    private byte[] Scrape()
    {
      byte[] zipBytes;
      // The order of adds sets the order of the trace lines. The diagnostic entry is added last so
      // it holds every line written during the search, including the header from CollectLogs.
      using (ZipFile zipFile = new ZipFile())
      {
        AddLogDirectory(zipFile, LogDirectoryPath);
        AddInstallerLogs(zipFile, TempDataPath);

        foreach (var locationKey in ClientLocations.Keys)
        {
          var location = ClientLocations[locationKey];
          AddLogFiles(zipFile, "client", locationKey, location, "*Log_$.txt");
          AddConfigFile(zipFile, "client", locationKey, location, "expressconfig.xml");
          AddConfigFile(zipFile, "client", locationKey, location, "autolaunch.config");
          AddConfigFile(zipFile, "client", locationKey, location, "autoinstall.config");
        }

        foreach (var locationKey in FleetLocations.Keys)
        {
          var location = FleetLocations[locationKey];
          AddLogFiles(zipFile, "client", locationKey, location, "*Log_$.txt");
        }

        foreach (var locationKey in TrayLocations.Keys)
        {
          var location = TrayLocations[locationKey];
          AddLogFiles(zipFile, "tray", locationKey, location, "*Log_$.txt");
        }

        foreach (var locationKey in ElevatedInstallerLocations.Keys)
        {
          var location = ElevatedInstallerLocations[locationKey];
          AddLogFiles(zipFile, "elevated-installer", locationKey, location, "*Log_$.txt");
        }

        foreach (var locationKey in ServiceLocations.Keys)
        {
          var location = ServiceLocations[locationKey];
          AddLogFiles(zipFile, "service", locationKey, location, "*Log_$.txt");
          AddConfigFile(zipFile, "service", locationKey, location, "core_service_settings.xml");
          AddDeviceFiles(zipFile, location);
        }

        AddEvents(zipFile, "Error", "Errors");
        AddEvents(zipFile, "Analytic", "Analytics");

        zipFile.AddEntry("diagnostic_tool.txt", DiagnosticTool.ToString());

        // The archive is written only to memory; the caller gets its bytes.
        using (MemoryStream outStream = new MemoryStream())
        {
          zipFile.Save(outStream);
          zipBytes = outStream.ToArray();
        }
      }

      return zipBytes;
    }

    private void AddLogDirectory(ZipFile zipFile, string directoryName)
    {
      WriteLine(string.Format("Searching for log files in directory ({0})", directoryName));

      if (!Directory.Exists(directoryName))
      {
        WriteLine("   Directory does not exist");
        WriteLine("");
        return;
      }

      DateTime today = DateTime.Now.Date;
      // An empty starting path makes the top folder in the zip the directory's own name, for
      // example Logs.
      AddLogsInDirectory(zipFile, directoryName, "", today);

      WriteLine("");
    }

    private void AddLogsInDirectory(ZipFile zipFile, string directoryName, string recursivePath, DateTime today)
    {
      // recursivePath mirrors the folder layout inside the zip: first Logs, then Logs\CoreService,
      // and so on one level per call.
      recursivePath = Path.Combine(recursivePath, Path.GetFileName(directoryName));

      string[] matches = Directory.GetFiles(directoryName);
      foreach (string match in matches)
      {
        DateTime lastWriteTime = File.GetLastWriteTime(match);
        double agedDays = today.Subtract(lastWriteTime).TotalDays;
        // Here age comes from the last write time, not from a date in the file name.
        if (agedDays < MaximumLogAge)
        {
          WriteLine(string.Format(" * Found recent matching log: {0}", match));
#pragma warning disable 168, 1522
          try
          {
            zipFile.AddFile(match, recursivePath);
          }
          catch
          {
          }
#pragma warning restore 168, 1522
        }
        else
        {
          WriteLine(string.Format("   Ignoring old log: {0}", match));
        }
      }

      // Recurse subdirectories
      string[] subdirectories = Directory.GetDirectories(directoryName);
      foreach (var subdirectory in subdirectories)
      {
        string subdirectoryName = Path.GetFileName(subdirectory);
        // That one subdirectory is skipped along with everything under it; every other
        // subdirectory is searched.
        if (subdirectoryName == null || !subdirectoryName.Equals("Dorleren.Cartography.MapUpdate.Device.SQValidator"))
        {
          AddLogsInDirectory(zipFile, subdirectory, recursivePath, today);
        }
      }
    }

    private void AddInstallerLogs(ZipFile zipFile, string directoryPath)
    {
      // The whole temp folder is listed, without recursion, and only names starting with
      // "Dorleren" are kept.
      string[] matches = Directory.GetFiles(directoryPath);

      // Files are filtered by name first, then by last write time, using the same seven-day rule
      // as the log directory.
      DateTime today = DateTime.Now.Date;

      foreach (string match in matches)
      {
        string fileName = Path.GetFileName(match);
        if (fileName.StartsWith("Dorleren"))
        {
          DateTime lastWriteTime = File.GetLastWriteTime(match);
          double agedDays = today.Subtract(lastWriteTime).TotalDays;
          if (agedDays < MaximumLogAge)
          {
            WriteLine(string.Format(" * Found recent matching log: {0}", match));
#pragma warning disable 168, 1522
            try
            {
              // Every match goes flat into an Installer folder in the zip.
              zipFile.AddFile(match, "Installer");
            }
            catch
            {
            }
#pragma warning restore 168, 1522
          }
          else
          {
            WriteLine(string.Format("   Ignoring old log: {0}", match));
          }
        }
      }

      WriteLine("");
    }

    private void AddLogFiles(ZipFile zipFile, string logType, string locationKey, string location, string filePattern)
    {
      WriteLine(string.Format(@"Searching for {0} logs (""{1}"") in {2} ({3})", logType, filePattern, locationKey, location));

      if (!Directory.Exists(location))
      {
        WriteLine("   Directory does not exist");
        WriteLine("");
        return;
      }

      DateTime today = DateTime.Now.Date;

      // Convert identifiers present in the file pattern into the corresponding portion in each file name
      // $ = sensitive info in brackets "[VALUE]"
      Regex fileRegex = new Regex(filePattern.Replace("*", ".*").Replace("$", ".*(\\[[^\\]]+\\]).*"));

      // Convert other identifiers present in the file pattern into normal format for wildcard searching
      filePattern = filePattern.Replace("$", "*");

      string[] matches = Directory.GetFiles(location, filePattern);
      foreach (string match in matches)
      {
        string fileName = Path.GetFileName(match);
        Match agedFileMatch = fileRegex.Match(fileName);

        DateTime fileDate;
        // A name with no bracketed part leaves group 1 empty, so the parse fails and the file is
        // listed as unknown and left out. For matching files, the date inside the name sets the
        // age, not the write time.
        if (DateTime.TryParseExact(agedFileMatch.Groups[1].Value, LogFileDateFormatString, CultureInfo.InvariantCulture, DateTimeStyles.None, out fileDate))
        {
          double agedDays = today.Subtract(fileDate).TotalDays;
          if (agedDays < MaximumLogAge)
          {
            WriteLine(string.Format(" * Found recent matching log: {0}", match));

            // Entries go at the zip root with the location key as a prefix, for example AppData_
            // followed by the file name. Any error from AddFile is swallowed.
            string zipEntryName = string.Format("{0}_{1}", locationKey, fileName);
#pragma warning disable 168, 1522
            try
            {
              zipFile.AddFile(match, "").FileName = zipEntryName;
            }
            catch
            {
            }
#pragma warning restore 168, 1522
          }
          else
          {
            WriteLine(string.Format("   Ignoring old log: {0}", match));
          }
        }
        else
        {
          WriteLine(string.Format("   Ignoring unknown file: {0}", match));
        }
      }

      WriteLine("");
    }

    private void AddDeviceFiles(ZipFile zipFile, string location)
    {
      // Device XMLs come from a GDXML folder under each service location. Every file there is
      // taken regardless of age and placed at the zip root under its own name.
      string deviceXmlPath = Path.Combine(location, @"GDXML");
      WriteLine(string.Format("Searching for device XMLs in directory ({0})", deviceXmlPath));

      if (!Directory.Exists(deviceXmlPath))
      {
        WriteLine("   Directory does not exist");
        WriteLine("");
        return;
      }

      string[] deviceXmls = Directory.GetFiles(deviceXmlPath);
      if (!deviceXmls.Any())
      {
        WriteLine("   No files found");
        WriteLine("");
        return;
      }

      foreach (string deviceXml in deviceXmls)
      {
        string zipEntryName = Path.GetFileName(deviceXml);

#pragma warning disable 168, 1522
        try
        {
          WriteLine(string.Format(" * Found: {0}", deviceXml));
          zipFile.AddFile(deviceXml, "").FileName = zipEntryName;
        }
        catch
        {
        }
#pragma warning restore 168, 1522
      }

      WriteLine("");
    }

    private void AddConfigFile(ZipFile zipFile, string configType, string locationKey, string location, string fileName)
    {
      WriteLine(string.Format(@"Searching for {0} config (""{1}"") in {2} ({3})", configType, fileName, locationKey, location));

      string configPath = Path.Combine(location, fileName);

      if (!File.Exists(configPath))
      {
        WriteLine("   File does not exist");
        WriteLine("");
        return;
      }

      WriteLine(string.Format(" * Found matching config: {0}", configPath));
#pragma warning disable 168, 1522
      try
      {
        // Added at the zip root under its own file name.
        zipFile.AddFile(configPath, "");
      }
      catch
      {
      }
#pragma warning restore 168, 1522

      WriteLine("");
    }

    private void AddEvents(ZipFile zipFile, string eventType, string subDir)
    {
      string location = Path.Combine(ProgramDataPath, "Events", subDir);

      WriteLine(string.Format("Searching for {0} events in {1}", eventType, location));

      if (!Directory.Exists(location))
      {
        WriteLine("   Directory does not exist");
        WriteLine("");
        return;
      }

      DateTime today = DateTime.Now.Date;

      // Group 1 is the text between the first and second underscores. The match runs on the full
      // path returned by GetDirectories, so the first two underscores anywhere in that path decide
      // the group. For a name like Sent_<timestamp>_<component>, the group is the timestamp part.
      Regex folderRegex = new Regex(@"[^_]+_([^_]+)_.+");

      string[] matches = Directory.GetDirectories(location);
      foreach (string match in matches)
      {
        Match agedFileMatch = folderRegex.Match(match);

        DateTime folderDate;
        // Only a group of exactly yyyy-MM-dd parses. Anything else, such as a timestamp with a
        // time part, lists the folder as unknown and leaves it out.
        if (DateTime.TryParseExact(agedFileMatch.Groups[1].Value, EventDirDateFormatString, CultureInfo.InvariantCulture, DateTimeStyles.None, out folderDate))
        {
          double agedDays = today.Subtract(folderDate).TotalDays;
          if (agedDays < MaximumLogAge)
          {
            WriteLine(string.Format(" * Found recent matching event: {0}", match));

            string zipEntryName = string.Format("{0}_{1}", eventType, Path.GetFileName(match));
            // The directory is added recursively under a folder named from the event type and its
            // own name. This call is not inside a try, so an error here ends Scrape.
            zipFile.AddDirectory(match, zipEntryName); 
          }
          else
          {
            WriteLine(string.Format("   Ignoring old event: {0}", match));
          }
        }
        else
        {
          WriteLine(string.Format("   Ignoring unknown folder: {0}", match));
        }
      }

      WriteLine("");
    }

    /// <summary>
    /// Each line goes to the buffer ending in \n and, when a callback is set, to the callback
    /// without the line ending.
    /// </summary>
    private void WriteLine(string text)
    {
      DiagnosticTool.Append(string.Format("{0}\n", text));

      if (PrintLine != null)
        PrintLine(text);
    }
  }
}
