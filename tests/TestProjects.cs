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
            // A new uniquely named folder under the temp path on every call; nothing here deletes
            // it.
            string dir = Path.Combine(Path.GetTempPath(), "jssh-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>A copy of one of the example's project files, in a folder of its own.</summary>
        public static string CopyExample(string relativePath)
        {
            string dir = AppContext.BaseDirectory;
            while (!Directory.Exists(Path.Combine(dir, "example", "projects"))) dir = Path.GetDirectoryName(dir);
            string path = Path.Combine(NewDir(), Path.GetFileName(relativePath));
            // Copying under the file's own name into a new folder means tests never share a copy.
            File.Copy(Path.Combine(dir, "example", "projects", relativePath), path);
            return path;
        }

        /// <summary>What an action prints.</summary>
        public static string Output(Action run)
        {
            var output = new StringWriter();
            var stdout = Console.Out;
            // Console.Out is process-wide, which is why the assembly turns off parallel tests.
            Console.SetOut(output);
            try
            {
                run();
            }
            finally
            {
                // Restored in finally, so a failing action does not leave later output captured.
                Console.SetOut(stdout);
            }
            return output.ToString();
        }

        public static string Write(string dir, string json)
        {
            // The name is always project.json, so a second write to the same folder replaces the
            // first.
            string path = Path.Combine(dir, "project.json");
            File.WriteAllText(path, json);
            return path;
        }
    }
}
