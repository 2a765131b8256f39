using System;
using System.IO;

namespace NorriNex.Tests
{
    /// <summary>Paths of the files in tests/data, and fresh folders for files a test writes.</summary>
    public static class TestData
    {
        public static string Path(string name) =>
            System.IO.Path.Combine(System.IO.Path.GetDirectoryName(new Uri(typeof(TestData).Assembly.CodeBase).LocalPath), "data", name);

        public static string NewFolder()
        {
            var dir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "norrinex-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }
    }
}
