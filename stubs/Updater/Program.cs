// Stand-in for the updater program that UpdaterService.StartUpdate starts with "auto": applying an update is
// that program's work, so this one writes the arguments it was started with to updater.log beside itself, and exits.
using System;
using System.IO;

namespace Updater
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            File.WriteAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "updater.log"), string.Join(" ", args) + Environment.NewLine);
        }
    }
}
