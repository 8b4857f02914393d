/*
 * Checks a remote server for a newer version and launches an external updater program.
 * UpdaterService wraps an UpdateHelper and copies its own IsPreview flag into the helper before
 * each version query, so both use the same preview setting. InitUpdate downloads the updater
 * executable when the local copy's MD5 differs from the published hash. StartUpdate then kills the
 * processes recorded in .pid files, starts the updater elevated with the "auto" argument and exits
 * the current process.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;

using UpdaterLibrarySharedProject;

namespace UpdaterLibrary
{
    public class UpdaterService
    {
        private UpdateHelper updateHelper;

        public string RootUrl { get; set; }
        public string RobotDir { get; set; }
        public bool IsPreview { get; set; }
        public UpdaterService(string rootUrl, string rootDir)
        {
            updateHelper = new UpdateHelper(rootUrl, rootDir);
            RootUrl = rootUrl.TrimEnd('/') + "/";
            RobotDir = rootDir;
        }
        private static UpdaterService _updaterService;
        /// <summary>
        /// The instance is created on first access with the application base directory as root, and
        /// every get re-copies IsPreview into the helper.
        /// </summary>
        public static UpdaterService DefaultInstance
        {
            get
            {
                if (_updaterService == null)
                {
                    _updaterService = new UpdaterService(UpdateConstant.RootUrl, AppDomain.CurrentDomain.BaseDirectory);
                }
                _updaterService.updateHelper.IsPreview = _updaterService.IsPreview;
                return _updaterService;
            }
        }

        public bool IsUpdate()
        {
            updateHelper.IsPreview = IsPreview;
            var versionInfo = GetLatestVersionInfo();
            // A missing version info is treated as no update available.
            if (versionInfo == null)
            {
                return false;
            }
            return updateHelper.IsUpdate(versionInfo.Version, item => item.StartsWith("Updater"));
        }

        public VersionInfo GetLatestVersionInfo()
        {
            updateHelper.IsPreview = IsPreview;
            return updateHelper.GetLatestVersionInfo();
        } 
        public void StartUpdate(string filename = "Updater.exe")
        {
            // The updater is looked for first at the given path, then under RobotDir, then in the
            // current directory; if none exists, the last candidate is still used.
            var updaterPath = filename;

            if (!File.Exists(updaterPath))
            {
                updaterPath = Path.Combine(RobotDir, filename);
            }
            if (!File.Exists(updaterPath))
            {
                updaterPath = Path.Combine(Directory.GetCurrentDirectory(), filename);
            }
            // The process list is captured once, and each pid read from a file is matched against
            // this snapshot.
            Process[] processes = Process.GetProcesses();
            List<string> listKill = new List<string>();

            List<string> dirs = new List<string>();
            // The empty entry stands for the base directory itself, so only top-level .pid files
            // in the base, data and temp folders are collected.
            dirs.Add("");
            dirs.Add("data");
            dirs.Add("temp");
            foreach (var item in dirs)
            {
                if (Directory.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, item)))
                {
                    var files = Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, item), "*.pid", SearchOption.TopDirectoryOnly);
                    if (files != null)
                    {
                        listKill.AddRange(files);
                    }
                }
            }
            foreach (var item in listKill)
            {
                int pid;
                // A pid file whose text does not parse as an integer stays on disk; a parsed one
                // is deleted whether or not its process was found or killed.
                if (Int32.TryParse(File.ReadAllText(item), out pid))
                {
                    var process = processes.FirstOrDefault(w => w.Id == pid);
                    try
                    {
                        if (process != null)
                        {
                            process.Kill();
                        }
                    }
                    catch
                    {
                    }
                    finally
                    {
                        File.Delete(item);
                    }
                }
            }


            Process updaterProcess = new Process();
            updaterProcess.StartInfo = new ProcessStartInfo()
            {
                FileName = updaterPath,
                Arguments = "auto",
                UseShellExecute = true,
                Verb = "RunAs"
            };
            updaterProcess.Start();
            Environment.Exit(0);
        }
        public bool InitUpdate(string filename = "Updater.exe")
        {
            try
            {
                updateHelper.IsPreview = IsPreview;
                WebClient wc = new WebClient();
                // The downloaded text is compared verbatim with the local hash string, so it must
                // match GetMD5HashFromFile's output exactly, including case and with no extra
                // whitespace.
                var md5 = wc.DownloadString(RootUrl + "update/versions.txt");
                if (File.Exists(Path.Combine(RobotDir, filename)) && UpdaterLibrarySharedProject.Util.GetMD5HashFromFile(Path.Combine(RobotDir, filename)) == md5)
                {
                    return true;
                }
                WebClient wc2 = new WebClient();
                wc2.DownloadFile(RootUrl + "update/Updater.exe", Path.Combine(RobotDir, filename));
            }
            catch
            {
                // Any network or file error yields false; both an up-to-date file and a successful
                // download yield true.
                return false;
            }
            return true;
        }
    }
}
