using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Dorleren.Cartography.Tests.WebServices
{
    /// <summary>
    /// The stand-in web services (stubs/WebServices), started as the README says: start.sh on a
    /// copy of its data-sample folder, run with the service's HOME so that trust.sh makes the
    /// service's Mono trust the server's certificate. Environment holds the settings that point
    /// the service at it (start.sh's export lines). Stopped on dispose.
    /// </summary>
    public sealed class WebServicesServer : IDisposable
    {
        private const long SampleUnitId = 3900000001;
        private readonly int m_pid;

        /// <param name="folder">Where its data folder goes.</param>
        /// <param name="home">HOME of the user the service runs as.</param>
        /// <param name="unitIds">Units the server knows, each as the sample's unit.</param>
        public WebServicesServer(string folder, string home, params long[] unitIds)
        {
            string stub = Path.Combine(SolutionFolder(), "stubs", "WebServices");
            Data = Path.Combine(folder, "webservices");
            Copy(Path.Combine(stub, "data-sample"), Data);
            string sample = File.ReadAllText(Path.Combine(Data, "units", SampleUnitId + ".json"));
            foreach (long unitId in unitIds)
                File.WriteAllText(Path.Combine(Data, "units", unitId + ".json"), sample.Replace(SampleUnitId.ToString(), unitId.ToString()));

            var info = new ProcessStartInfo(Path.Combine(stub, "start.sh"), "\"" + Data + "\" 0 0")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            info.EnvironmentVariables["HOME"] = home;
            info.EnvironmentVariables["XDG_CONFIG_HOME"] = Path.Combine(home, ".config");
            string output, errors;
            using (var start = Process.Start(info))
            {
                var error = start.StandardError.ReadToEndAsync();
                output = start.StandardOutput.ReadToEnd();
                errors = error.Result;
                start.WaitForExit();
                if (start.ExitCode != 0)
                    throw new InvalidOperationException("start.sh failed: " + output + errors);
            }
            m_pid = int.Parse(File.ReadAllText(Path.Combine(Data, "server.pid")).Trim());
            Environment = output.Split('\n').Where(x => x.StartsWith("export ")).Select(x => x.Substring("export ".Length).Trim().Split(new[] { '=' }, 2))
                .ToDictionary(x => x[0], x => x[1]);
            HttpBase = Environment["DORLEREN_SYNC_BASE_URL"].TrimEnd('/');
        }

        /// <summary>The server's data folder.</summary>
        public string Data { get; }

        /// <summary>http://127.0.0.1:port of the server.</summary>
        public string HttpBase { get; }

        public IReadOnlyDictionary<string, string> Environment { get; }

        public void Dispose()
        {
            try
            {
                Process.GetProcessById(m_pid).Kill();
            }
            catch (ArgumentException)
            {
                // Gone already.
            }
            catch (InvalidOperationException)
            {
            }
        }

        private static string SolutionFolder()
        {
            var root = new DirectoryInfo(Path.GetDirectoryName(new Uri(typeof(WebServicesServer).Assembly.CodeBase).LocalPath));
            while (!File.Exists(Path.Combine(root.FullName, "DorlerenCartography.sln")))
                root = root.Parent ?? throw new DirectoryNotFoundException("No DorlerenCartography.sln above the tests");
            return root.FullName;
        }

        private static void Copy(string from, string to)
        {
            foreach (string file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
            {
                string target = Path.Combine(to, file.Substring(from.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
        }
    }
}
