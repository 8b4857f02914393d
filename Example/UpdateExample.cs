/*
 * Prints the latest and preview versions, whether an update is needed, and the InitUpdate result.
 * It starts the update only when the last argument is start.
 */
using System;
using UpdaterLibrary;

namespace Example
{
    public static class UpdateExample
    {
        /// <summary>
        /// update [rootUrl rootDir] [start]：查看版本、是否需要更新、下载 Updater.exe；start 开始更新
        /// </summary>
        public static int Run(string[] args)
        {
            var start = args.Length > 0 && args[args.Length - 1] == "start";
            // With two or more arguments, the first two are the root URL and the folder; otherwise
            // the default instance is used.
            var service = args.Length >= 2 ? new UpdaterService(args[0], args[1]) : UpdaterService.DefaultInstance;

            Console.WriteLine("latest: " + service.GetLatestVersionInfo()?.Version);
            service.IsPreview = true;
            Console.WriteLine("preview: " + service.GetLatestVersionInfo()?.Version);
            // Set back so the calls that follow are not made in preview mode.
            service.IsPreview = false;
            Console.WriteLine("update needed: " + service.IsUpdate());
            Console.WriteLine("InitUpdate: " + service.InitUpdate());
            if (start)
            {
                service.StartUpdate();
            }
            return 0;
        }
    }
}
