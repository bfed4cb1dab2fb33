using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Jssh.Tests
{
    /// <summary>Writes a project file by hand into a folder of its own.</summary>
    public static class TestProjects
    {
        public static string NewDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "jssh-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        public static string Write(string dir, string json)
        {
            string path = Path.Combine(dir, "project.json");
            File.WriteAllText(path, json);
            return path;
        }
    }
}
