using System;
using System.IO;

namespace Dorleren.Cartography.Tests
{
    /// <summary>
    /// Points the product's shared data folder (logs, settings, events) at a fresh temporary folder,
    /// once for the whole test run, before anything reads it.
    /// </summary>
    public static class TestEnvironment
    {
        private static readonly Lazy<string> s_root = new Lazy<string>(() =>
        {
            var root = NewFolder("programdata");
            Environment.SetEnvironmentVariable("DORLEREN_PROGRAMDATA", root);
            return root;
        });

        public static string ProgramData => s_root.Value;

        public static string NewFolder(string name)
        {
            var path = Path.Combine(Path.GetTempPath(), "dorleren-tests", name + "-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            return path;
        }
    }
}
