using System;
using System.IO;

namespace RensaTro.Tests
{
    /// <summary>
    /// Points the program's per-user folder (where its SQLite files and ini files live) at a fresh
    /// temporary folder, before any test touches it.
    /// </summary>
    public static class TestData
    {
        public static readonly string Home = Path.Combine(Path.GetTempPath(), "rensatro-tests-" + Guid.NewGuid().ToString("N"));

        public static void Init()
        {
            Directory.CreateDirectory(Home);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Home);
            Environment.SetEnvironmentVariable("HOME", Home);
        }

        static TestData() { }
    }
}
