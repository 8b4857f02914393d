/*
 * Drives UpdaterService against a stub server whose folder is laid out as an update site. It holds
 * version files for release and preview, a per-version files.txt of hashes and paths, and
 * Updater.exe with its hash in versions.txt. Each test gets a fresh server and an empty local
 * root, and Dispose removes both. _down points at a URL with no stub behind it and checks that
 * calls fail with null or false.
 */
using CsharpHttpHelper.Extend;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using UpdaterLibrary;
using UpdaterLibrarySharedProject;
using Xunit;

namespace Tests
{
    public class UpdaterTests : IDisposable
    {
        private const string UpdaterExe = "Updater.exe";
        private readonly StubServerProcess _server;
        private readonly string _rootDir = StubServerProcess.NewFolder();
        private readonly UpdaterService _down;

        public UpdaterTests()
        {
            _server = new StubServerProcess();
            _server.Write("update/latest.txt", "2.0.0\n");
            _server.Write("update/preview.txt", "2.1.0-beta");
            // Each line is a lower-case MD5 hex digest, two spaces and a path relative to the
            // root; Updater.dll is listed but never written locally.
            _server.Write("update/2.0.0/files.txt", Md5("A") + "  a.txt\n" + Md5("B") + "  sub/b.txt\n" + Md5("U") + "  Updater.dll\n");
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, UpdaterExe), Path.Combine(_server.Folder, "update", UpdaterExe));
            // versions.txt holds the hash of the served Updater.exe, against which the local copy
            // is compared.
            _server.Write("update/versions.txt", Util.GetMD5HashFromFile(Path.Combine(_server.Folder, "update", UpdaterExe)));
            _down = new UpdaterService("http://localhost:1", _rootDir);
        }

        public void Dispose()
        {
            _server.Dispose();
            Directory.Delete(_rootDir, true);
        }

        private UpdaterService Service() => new UpdaterService(_server.Url, _rootDir);

        private string Md5(string text) => HttpExtend.GetMD5String(text).ToLower();

        private void WriteLocal(string path, string text) => StubServerProcess.WriteFile(_rootDir, path, text);

        [Fact]
        public void ReadsReleaseAndPreviewVersions()
        {
            var service = Service();
            Assert.Equal("2.0.0", service.GetLatestVersionInfo().Version);
            // Setting IsPreview switches the source from latest.txt to preview.txt.
            service.IsPreview = true;
            Assert.Equal("2.1.0-beta", service.GetLatestVersionInfo().Version);
            Assert.Null(_down.GetLatestVersionInfo());
        }

        [Fact]
        public void IsUpdateComparesListedFiles()
        {
            var service = Service();
            WriteLocal("a.txt", "A");
            // Only a.txt matches so far, so an update is reported. Once sub/b.txt matches too, the
            // result turns false even though Updater.dll is absent, and changing b.txt makes it
            // true again.
            Assert.True(service.IsUpdate());
            WriteLocal("sub/b.txt", "B");
            Assert.False(service.IsUpdate());
            WriteLocal("sub/b.txt", "changed");
            Assert.True(service.IsUpdate());
            Assert.False(_down.IsUpdate());
        }

        [Fact]
        public void InitUpdateDownloadsUpdaterWhenItDiffers()
        {
            var service = Service();
            var local = Path.Combine(_rootDir, UpdaterExe);
            WriteLocal(UpdaterExe, "old");
            Assert.True(service.InitUpdate());
            Assert.Equal(File.ReadAllBytes(Path.Combine(_server.Folder, "update", UpdaterExe)), File.ReadAllBytes(local));

            File.Delete(Path.Combine(_server.Folder, "update", UpdaterExe));
            // With the server copy deleted the call still returns true, because the local file now
            // matches versions.txt. After the local file is changed again nothing can be
            // downloaded, and the call returns false.
            Assert.True(service.InitUpdate());
            WriteLocal(UpdaterExe, "old");
            Assert.False(service.InitUpdate());
            Assert.False(_down.InitUpdate());
        }

        [Fact]
        public void StartUpdateEndsPidProcessesAndStartsUpdater()
        {
            foreach (var file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory).Where(f => f.EndsWith(".dll") || f.EndsWith("Example.exe")))
            {
                File.Copy(file, Path.Combine(_rootDir, Path.GetFileName(file)));
            }
            // Three sleep processes stand in as running programs, with their PIDs written to pid
            // files in the root, data and temp; the update must end all of them and leave no .pid
            // file.
            var sleepers = new[] { "", "data", "temp" }.Select(dir =>
            {
                var sleeper = Process.Start("sleep", "60");
                WriteLocal(Path.Combine(dir, dir + "x.pid"), sleeper.Id.ToString());
                return sleeper;
            }).ToList();

            var example = Process.Start(new ProcessStartInfo("mono", $"Example.exe update {_server.Url} \"{_rootDir}\" start")
            {
                UseShellExecute = false,
                WorkingDirectory = _rootDir
            });
            Assert.True(example.WaitForExit(30000));
            Assert.Equal(0, example.ExitCode);
            Assert.All(sleepers, s => Assert.True(s.WaitForExit(5000)));
            Assert.Empty(Directory.GetFiles(_rootDir, "*.pid", SearchOption.AllDirectories));

            var log = Path.Combine(_rootDir, "updater.log");
            // The log is not assumed to exist when Example.exe exits; the test waits up to 10 s
            // (100 × 100 ms) for a non-empty file.
            for (int i = 0; i < 100 && !(File.Exists(log) && File.ReadAllText(log).Length > 0); i++) System.Threading.Thread.Sleep(100);
            Assert.Equal("auto", File.ReadAllText(log).Trim());
        }

        [Fact]
        public void DefaultInstanceReadsConstantServerFromProgramFolder()
        {
            // Port 8090 is fixed because DefaultInstance uses UpdateConstant.RootUrl, which the
            // test expects to reach this stub, and the program folder as RobotDir.
            using (var server = new StubServerProcess(8090))
            {
                server.Write("update/latest.txt", "3.0.0");
                var service = UpdaterService.DefaultInstance;
                Assert.Equal(UpdateConstant.RootUrl, service.RootUrl);
                Assert.Equal(AppDomain.CurrentDomain.BaseDirectory, service.RobotDir);
                Assert.Equal("3.0.0", service.GetLatestVersionInfo().Version);
            }
        }
    }
}
