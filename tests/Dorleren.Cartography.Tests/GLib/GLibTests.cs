using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Dorleren.Cartography.MapUpdate.GLib.Logging;
using Dorleren.Cartography.MapUpdate.GLib.Serialization;
using Xunit;

namespace Dorleren.Cartography.Tests.GLib
{
    public class GLibTests
    {
        public GLibTests()
        {
            Assert.NotNull(TestEnvironment.ProgramData);
        }

        [Fact]
        public void LogScopeWritesItsLinesAtItsLevel()
        {
            GLog.Initialize("Dorleren.Cartography.MapUpdate.CoreService");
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
            NLog.LogManager.Flush();

            var folder = Path.Combine(TestEnvironment.ProgramData, "Logs", "CoreService");
            var lines = Directory.GetFiles(folder, "CoreServiceLog_*.txt")
                                 .SelectMany(File.ReadAllLines).Where(x => x.Contains(marker)).ToList();
            var inside = Assert.Single(lines, x => x.Contains("inside " + marker));
            Assert.Equal("W", inside.Split('|')[3].Trim());
            Assert.DoesNotContain(lines, x => x.Contains("below threshold"));
        }

        private sealed class Setting : IGSerializable
        {
            public string Value;

            public XElement Serialize(string elementName) => new XElement(elementName, new XElement("Value", Value));

            public void Deserialize(XElement xml) => Value = (string)xml.Element("Value");
        }

        [Fact]
        public void TwoObjectsSavedIntoOneFileBothLoadBack()
        {
            var path = Path.Combine(TestEnvironment.NewFolder("settings"), "core_service_settings.xml");
            new Setting { Value = "first" }.SerializeToFile("Program", path);
            new Setting { Value = "second" }.SerializeToFile("DownloadManager", path);
            new Setting { Value = "first again" }.SerializeToFile("Program", path);

            var program = new Setting();
            var download = new Setting();
            Assert.True(program.DeserializeFromFile("Program", path));
            Assert.True(download.DeserializeFromFile("DownloadManager", path));
            Assert.Equal("first again", program.Value);
            Assert.Equal("second", download.Value);
            Assert.False(new Setting().DeserializeFromFile("Missing", path));
        }
    }
}
