using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Dorleren.Cartography.MapUpdate.CoreLibrary;
using Dorleren.Cartography.Tests.Device;
using Dorleren.Cartography.Tests.WebServices;
using Xunit;

namespace Dorleren.Cartography.Tests.Service
{
    [CollectionDefinition(Name)]
    public class ServiceCollection : ICollectionFixture<ServiceFixture>
    {
        public const string Name = "CoreService";
    }

    /// <summary>
    /// The real CoreService (010), started under mono-service as users start it, on a free port,
    /// with its own program-data folder, its own HOME (so its settings under ApplicationData are
    /// its own) and device root folders, the first holding one device. This process's client
    /// class CoreLibrary.CoreService is pointed at it. Stopped on dispose.
    /// </summary>
    public sealed class ServiceFixture : IDisposable
    {
        public const long FirstUnitId = 3900000011;
        private const int DeviceSlots = 7;
        private static readonly TimeSpan StartTimeout = TimeSpan.FromSeconds(30);

        private string m_lockFile;
        private int m_pid;

        public ServiceFixture()
        {
            Folder = TestEnvironment.NewFolder("coreservice");
            ProgramData = Directory.CreateDirectory(Path.Combine(Folder, "programdata")).FullName;
            Home = Directory.CreateDirectory(Path.Combine(Folder, "home")).FullName;
            DeviceRoots = Enumerable.Range(0, DeviceSlots).Select(i => Path.Combine(Folder, "devices", "drive" + i)).ToList();
            DeviceTests.MakeDevice(DeviceRoots[0], FirstUnitId);
            Port = FreePort();
            BinFolder = FindBinFolder();
            ServiceEnvironment = new Dictionary<string, string>
            {
                { "MONO_IOMAP", "all" },
                { "HOME", Home },
                { "XDG_CONFIG_HOME", Path.Combine(Home, ".config") },
                { "XDG_DATA_HOME", Path.Combine(Home, ".local", "share") },
                { "DORLEREN_PROGRAMDATA", ProgramData },
                { CoreService.PortEnvironmentVariable, Port.ToString() },
                { "DORLEREN_DEVICE_ROOTS", string.Join(Path.PathSeparator.ToString(), DeviceRoots) },
            };
            // The service's web services are the stand-in server, which knows the first device.
            WebServices = new WebServicesServer(Folder, Home, FirstUnitId);
            foreach (var pair in WebServices.Environment)
                ServiceEnvironment[pair.Key] = pair.Value;
            // The client class reads the port each time it opens its session.
            Environment.SetEnvironmentVariable(CoreService.PortEnvironmentVariable, Port.ToString());
            try
            {
                Start();
            }
            catch (Exception)
            {
                WebServices.Dispose();
                throw;
            }
        }

        public string Folder { get; }
        /// <summary>The stand-in web services the service is pointed at.</summary>
        public WebServicesServer WebServices { get; }
        public string ProgramData { get; }
        /// <summary>The service's HOME; its settings file lies in Home/.config/Dorleren/Core Update Service.</summary>
        public string Home { get; }
        /// <summary>The folders the service takes for drives; the first holds device FirstUnitId.</summary>
        public IReadOnlyList<string> DeviceRoots { get; }
        public int Port { get; }
        /// <summary>The service's bin folder (CoreService.exe and its .config).</summary>
        public string BinFolder { get; }
        /// <summary>The service's environment (DORLEREN_* of this process are not passed on); takes effect on Start.</summary>
        public IDictionary<string, string> ServiceEnvironment { get; }
        public string LogFolder => Path.Combine(ProgramData, "Logs", "CoreService");

        /// <summary>
        /// Puts a device into an empty root folder; the service finds it within seconds.
        /// </summary>
        public string AddDevice(long unitId)
        {
            string root = DeviceRoots.First(x => !Directory.Exists(x));
            return DeviceTests.MakeDevice(root, unitId);
        }

        /// <summary>
        /// Another client of the service within this process: a second instance of the client
        /// class, registered under its own name, as another program would be.
        /// </summary>
        public static CoreService NewClient(string clientName)
        {
            var client = (CoreService)Activator.CreateInstance(typeof(CoreService), true);
            client.ClientName = clientName;
            return client;
        }

        /// <summary>
        /// Runs a contract operation that the client class has no wrapper for on the client's own
        /// session, with its fault handling.
        /// </summary>
        public static T Invoke<T>(CoreService client, Func<ICoreServiceContract, T> call, string operation)
        {
            var method = typeof(CoreService).GetMethods(BindingFlags.NonPublic | BindingFlags.Instance)
                .Single(m => m.Name == "Call" && m.IsGenericMethodDefinition)
                .MakeGenericMethod(typeof(T));
            try
            {
                return (T)method.Invoke(client, new object[] { call, null, operation });
            }
            catch (TargetInvocationException e)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        /// <summary>
        /// Polls until the condition holds, or fails after the timeout.
        /// </summary>
        public static void WaitFor(Func<bool> condition, TimeSpan timeout, string what)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.Elapsed > timeout)
                    throw new TimeoutException("Timed out waiting for " + what + ".");
                Thread.Sleep(200);
            }
        }

        /// <summary>
        /// Starts the service under mono-service and waits until it answers through the client class.
        /// </summary>
        public void Start()
        {
            // A session left from a stopped service hangs its calls; under Mono only the client
            // class's idle Ping finds it gone.
            WaitFor(() => CoreService.Instance.ApiStatus != CoreApiStatus.Available, TimeSpan.FromMinutes(1), "the client to find the stopped service gone");
            m_lockFile = Path.Combine(Folder, "service-" + Guid.NewGuid().ToString("N") + ".lock");
            string output = Path.Combine(Folder, "mono-service.out");
            var info = new ProcessStartInfo("/bin/sh")
            {
                Arguments = string.Format("-c \"exec mono-service -l:'{0}' -d:'{1}' Dorleren.Cartography.MapUpdate.CoreService.exe >>'{2}' 2>&1\"", m_lockFile, BinFolder, output),
                UseShellExecute = false,
            };
            foreach (var name in info.EnvironmentVariables.Keys.Cast<string>().Where(x => x.StartsWith("DORLEREN_")).ToList())
                info.EnvironmentVariables.Remove(name);
            foreach (var pair in ServiceEnvironment)
                info.EnvironmentVariables[pair.Key] = pair.Value;

            // mono-service forks the service into the background and writes its pid into the lock file.
            using (var launcher = Process.Start(info))
            {
                if (!launcher.WaitForExit((int)StartTimeout.TotalMilliseconds) || launcher.ExitCode != 0)
                    throw new InvalidOperationException("mono-service did not start: " + Describe());
            }
            try
            {
                WaitFor(() => File.Exists(m_lockFile) && int.TryParse(File.ReadAllText(m_lockFile).Trim(), out m_pid), StartTimeout, "the lock file");
                WaitFor(() =>
                {
                    if (!IsRunning(m_pid))
                        throw new InvalidOperationException("The service exited: " + Describe());
                    try
                    {
                        CoreService.Instance.GetDataDirectory();
                        return true;
                    }
                    catch (CoreServiceUnavailableException)
                    {
                        return false;
                    }
                }, StartTimeout, "the service to answer");
            }
            catch (Exception)
            {
                Stop();
                throw;
            }
        }

        /// <summary>
        /// Stops the service as users do (SIGTERM to the pid in the lock file), killing it if it
        /// has not ended within a few seconds.
        /// </summary>
        public void Stop()
        {
            int pid = m_pid;
            m_pid = 0;
            if (pid == 0 || !IsRunning(pid))
                return;
            Signal("TERM", pid);
            var watch = Stopwatch.StartNew();
            while (IsRunning(pid) && watch.Elapsed < TimeSpan.FromSeconds(5))
                Thread.Sleep(100);
            if (IsRunning(pid))
                Signal("KILL", pid);
        }

        public void Dispose()
        {
            Stop();
            WebServices.Dispose();
        }

        private static bool IsRunning(int pid)
        {
            // A zombie has no command line left.
            string cmdline = Path.Combine("/proc", pid.ToString(), "cmdline");
            try
            {
                return File.Exists(cmdline) && File.ReadAllText(cmdline).Contains("mono-service");
            }
            catch (IOException)
            {
                return false;
            }
        }

        private static void Signal(string signal, int pid)
        {
            using (var kill = Process.Start(new ProcessStartInfo("kill", "-" + signal + " " + pid) { UseShellExecute = false }))
                kill.WaitForExit();
        }

        private string Describe()
        {
            string output = Path.Combine(Folder, "mono-service.out");
            string log = Directory.Exists(LogFolder) ? Directory.GetFiles(LogFolder).OrderBy(x => x).LastOrDefault() : null;
            return string.Format("{0}{1}{2}", File.Exists(output) ? File.ReadAllText(output) : "",
                Environment.NewLine, log == null ? "(no log)" : string.Join(Environment.NewLine, File.ReadLines(log).Reverse().Take(40).Reverse()));
        }

        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// The service's bin folder beside this test build: up from this assembly's original
        /// place (CodeBase; Location may be a shadow copy) to the folder holding the solution.
        /// </summary>
        private static string FindBinFolder()
        {
            var here = new DirectoryInfo(Path.GetDirectoryName(new Uri(typeof(ServiceFixture).Assembly.CodeBase).LocalPath));
            string configuration = here.Name;
            var root = here;
            while (root != null && !File.Exists(Path.Combine(root.FullName, "DorlerenCartography.sln")))
                root = root.Parent;
            if (root == null)
                throw new DirectoryNotFoundException("No DorlerenCartography.sln above " + here.FullName);
            string bin = Path.Combine(root.FullName, "010_DorlerenCartographyMapUpdateCore", "Dorleren.Cartography.MapUpdate.CoreService", "bin", configuration);
            if (!File.Exists(Path.Combine(bin, "Dorleren.Cartography.MapUpdate.CoreService.exe")))
                throw new FileNotFoundException("The service is not built in " + bin);
            return bin;
        }
    }
}
