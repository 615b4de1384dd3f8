using System;
using System.IO;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Dorleren.Cartography.Tests
{
    /// <summary>
    /// Points the product's shared data folder (logs, settings, events) at a fresh temporary folder,
    /// once for the whole test run, before anything reads it.
    /// </summary>
    public static class TestEnvironment
    {
        static TestEnvironment()
        {
            ProgramData = NewFolder("programdata");
            Environment.SetEnvironmentVariable("DORLEREN_PROGRAMDATA", ProgramData);
        }

        public static string ProgramData { get; }

        public static string NewFolder(string name)
        {
            var path = Path.Combine(Path.GetTempPath(), "dorleren-tests", name + "-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            return path;
        }
    }
}
