/*
 * Checks that a GLogScope at Warning is written to the service log with a W in its level column
 * while a Debug scope stays below an Info threshold. A fresh marker picks this run's lines out of
 * the log files, and NLog is flushed before they are read.
 */
using System;
using System.IO;
using System.Linq;
using Dorleren.Cartography.MapUpdate.GLib.Logging;
using Xunit;

namespace Dorleren.Cartography.Tests.GLib
{
    public class GLibTests
    {
        public GLibTests()
        {
            // Touching ProgramData makes sure the test environment, and with it the log folder, is
            // set up before logging starts.
            Assert.NotNull(TestEnvironment.ProgramData);
        }

        [Fact]
        public void LogScopeWritesItsLinesAtItsLevel()
        {
            GLog.Initialize("Dorleren.Cartography.MapUpdate.CoreService");
            // With Info as the threshold, the Warning scope passes and the Debug scope does not.
            GLog.PrimaryThreshold = GLogLevel.Info;
            var marker = Guid.NewGuid().ToString("N");

            using (var scope = new GLogScope(GLogLevel.Warning, "shown " + marker))
            {
                scope.Log("inside " + marker);
            }
            using (var scope = new GLogScope(GLogLevel.Debug, "hidden " + marker))
            {
                scope.Log("below threshold " + marker);
            }
            // Flushed so buffered lines reach the files before they are read.
            NLog.LogManager.Flush();

            var folder = Path.Combine(TestEnvironment.ProgramData, "Logs", "CoreService");
            var lines = Directory.GetFiles(folder, "CoreServiceLog_*.txt")
                                 .SelectMany(File.ReadAllLines).Where(x => x.Contains(marker)).ToList();
            var inside = Assert.Single(lines, x => x.Contains("inside " + marker));
            // Log lines are split on '|'; the fourth field, trimmed, is the level letter.
            Assert.Equal("W", inside.Split('|')[3].Trim());
            Assert.DoesNotContain(lines, x => x.Contains("below threshold"));
        }
    }
}
