using System;
using System.IO;

namespace NorriNex.Tests
{
    /// <summary>Paths of the files in tests/data, and fresh folders for files a test writes.</summary>
    public static class TestData
    {
        /// <summary>
        /// Resolves against the test assembly's folder, not the working directory, so the data is
        /// found whichever runner starts the tests.
        /// </summary>
        public static string Path(string name) =>
            System.IO.Path.Combine(System.IO.Path.GetDirectoryName(new Uri(typeof(TestData).Assembly.CodeBase).LocalPath), "data", name);

        /// <summary>Starts a stand-in server (python3 stubs/NAME/server.py) on a free loopback port, once it says it listens.</summary>
        public static System.Diagnostics.Process StartServer(string name, out int port)
        {
            // Port 0 lets the OS choose a free port; the listener is stopped again so the Python
            // server can bind it, though another process could take it first.
            var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            listener.Start();
            port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var server = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("python3",
                $"\"{System.IO.Path.GetFullPath(Path($"../../../../../stubs/{name}/server.py"))}\" {port}") { UseShellExecute = false, RedirectStandardOutput = true });
            // Blocks until the server prints its first line; a server that never prints hangs the
            // test.
            server.StandardOutput.ReadLine();
            return server;
        }

        /// <summary>A private field of an object, read as a test looks inside it.</summary>
        public static T Field<T>(object owner, string name) =>
            (T)owner.GetType().GetField(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(owner);

        public static string NewFolder()
        {
            // Each call gets a new folder from a GUID, so tests that write files never share one.
            var dir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "norrinex-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }
    }
}
