/*
 * Reads the current version from an update server and compares one version's file list with a
 * local folder. Download returns null on a WebException, so an unreachable server counts as no
 * version and no update.
 */
using System;
using System.IO;
using System.Net;

namespace UpdaterLibrarySharedProject
{
    /// <summary>
    /// 读取更新服务器：update/latest.txt、update/preview.txt 和 update/&lt;版本&gt;/files.txt
    /// </summary>
    public class UpdateHelper
    {
        private readonly string _rootUrl;
        private readonly string _rootDir;

        public UpdateHelper(string rootUrl, string rootDir)
        {
            // Any number of trailing slashes becomes exactly one, so the relative paths below join
            // without doubling.
            _rootUrl = rootUrl.TrimEnd('/') + "/";
            _rootDir = rootDir;
        }

        public bool IsPreview { get; set; }

        public VersionInfo GetLatestVersionInfo()
        {
            var version = Download(IsPreview ? "update/preview.txt" : "update/latest.txt");
            // Blank text gives null; otherwise the version is trimmed of spaces and line breaks.
            return string.IsNullOrWhiteSpace(version) ? null : new VersionInfo { Version = version.Trim() };
        }

        /// <summary>
        /// files.txt 中有文件（ignore 匹配的除外）缺失或 MD5 不同时需要更新
        /// </summary>
        public bool IsUpdate(string version, Func<string, bool> ignore)
        {
            var files = Download("update/" + version + "/files.txt");
            if (files == null)
            {
                return false;
            }
            // Each line is a 32-character MD5 followed by a path, which may be marked with *.
            // Splitting on \n and then trimming also handles \r\n files.
            foreach (var line in files.Split('\n'))
            {
                if (line.Trim().Length <= 32)
                {
                    continue;
                }
                // Lowercased to match Util's lower-case hex. For example, 32 hex digits, a space
                // and *lib/a.dll give the path lib/a.dll.
                var md5 = line.Substring(0, 32).ToLower();
                var path = line.Substring(32).Trim().TrimStart('*');
                if (ignore != null && ignore(path))
                {
                    continue;
                }
                var file = Path.Combine(_rootDir, path);
                // The first missing or changed file ends the scan with true.
                if (!File.Exists(file) || Util.GetMD5HashFromFile(file) != md5)
                {
                    return true;
                }
            }
            return false;
        }

        private string Download(string path)
        {
            try
            {
                using (var wc = new WebClient())
                {
                    return wc.DownloadString(_rootUrl + path);
                }
            }
            catch (WebException)
            {
                return null;
            }
        }
    }
}
