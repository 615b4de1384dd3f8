/*
 * Runs LifetimeUninstaller.exe under mono in its own process, with its config home and temp folder
 * pointed into a fresh folder under the system temp path, and checks what it leaves there. Each
 * numbered device XML under Lifetime Map Update must be copied to a conversion folder named by its
 * unit id. LifetimeNames.txt must pair each unit id with its friendly name from lmuconfig.xml, or
 * with the id itself when that file names none.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace Dorleren.Cartography.Tests.Uninstaller
{
    public class LifetimeUninstallerTests
    {
        [Fact]
        public void CopiesEachDeviceFileToItsConversionFolderWithItsFriendlyName()
        {
            // The uninstaller takes any path with a digit before ".xml" for a device file: no digits here.
            var root = Path.Combine(Path.GetTempPath(), "dorleren-tests", "lifetime-" + new string(System.Guid.NewGuid().ToString("N").Select(x => (char)('a' + x % 26)).ToArray()));
            var appData = Path.Combine(root, "appdata");
            var source = Path.Combine(appData, "Dorleren", "Lifetime Map Update");
            Directory.CreateDirectory(source);
            Directory.CreateDirectory(Path.Combine(root, "tmp"));
            File.WriteAllText(Path.Combine(source, "3811111111.xml"), "<Device>car</Device>");
            File.WriteAllText(Path.Combine(source, "3822222222.xml"), "<Device>bike</Device>");
            // Has no digit before .xml, so it must not get a conversion folder, as the last assert
            // checks.
            File.WriteAllText(Path.Combine(source, "settings.xml"), "<Settings/>");
            File.WriteAllText(Path.Combine(source, "lmuconfig.xml"),
                "<Settings><Devices><Device><UnitId>3811111111</UnitId><FriendlyName>Car</FriendlyName></Device></Devices></Settings>");

            var start = new ProcessStartInfo("mono", "\"" + Path.Combine(Path.GetDirectoryName(new System.Uri(typeof(LifetimeUninstallerTests).Assembly.CodeBase).LocalPath), "LifetimeUninstaller.exe") + "\"")
            {
                UseShellExecute = false,
                RedirectStandardError = true,
            };
            start.EnvironmentVariables["XDG_CONFIG_HOME"] = appData;
            start.EnvironmentVariables["TMPDIR"] = Path.Combine(root, "tmp");
            // Lets Mono match file paths without regard to case.
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (var process = Process.Start(start))
            {
                Assert.True(process.WaitForExit(60000));
                // Standard error is the failure message, so a failed run shows its output.
                Assert.True(process.ExitCode == 0, process.StandardError.ReadToEnd());
            }

            var conversion = Path.Combine(appData, "Dorleren", "Express", "Lifetime Conversion");
            Assert.Equal("<Device>car</Device>", File.ReadAllText(Path.Combine(conversion, "3811111111", "Dorleren", "DorlerenDevice.xml")));
            Assert.Equal("<Device>bike</Device>", File.ReadAllText(Path.Combine(conversion, "3822222222", "Dorleren", "DorlerenDevice.xml")));
            Assert.Equal(new[] { "3811111111,Car", "3822222222,3822222222" },
                         File.ReadAllLines(Path.Combine(conversion, "LifetimeNames.txt")).Where(x => x != "").OrderBy(x => x));
            Assert.False(Directory.Exists(Path.Combine(conversion, "settings")));
        }
    }
}
