/*
 * Starts the stub HTTP server under mono and treats its first line of standard output as the sign
 * that it is ready. It then keeps draining the rest so the child does not stall on a full output
 * pipe. Each instance owns a fresh temp folder that the server serves and that Write fills, and
 * Dispose kills the process before deleting that folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace Tests
{
    /// <summary>
    /// stubs/StubServer run as a child process on a free port, serving a folder of its own
    /// </summary>
    public sealed class StubServerProcess : IDisposable
    {
        private readonly Process _process;

        public StubServerProcess(int port = 0)
        {
            Folder = NewFolder();
            if (port == 0)
            {
                // Binding to port 0 lets the OS pick an unused port, which is read back and
                // released for the child to bind.
                var free = new TcpListener(IPAddress.Loopback, 0);
                free.Start();
                port = ((IPEndPoint)free.LocalEndpoint).Port;
                free.Stop();
            }
            Url = "http://localhost:" + port + "/";
            _process = Process.Start(new ProcessStartInfo("mono", $"StubServer.exe http://*:{port}/ \"{Folder}\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory
            });
            _process.StandardOutput.ReadLine();
            Task.Run(() => _process.StandardOutput.ReadToEnd());
        }

        public string Url { get; }

        public string Folder { get; }

        public static string NewFolder()
        {
            // The GUID in "N" format gives a unique folder name without dashes.
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
        }

        public void Write(string path, string text)
        {
            WriteFile(Folder, path, text);
        }

        public static void WriteFile(string folder, string path, string text)
        {
            var file = Path.Combine(folder, path);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, text);
        }

        public void Dispose()
        {
            _process.Kill();
            Directory.Delete(Folder, true);
        }
    }
}
