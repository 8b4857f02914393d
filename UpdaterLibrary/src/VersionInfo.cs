/*
 * Holds a version string read from the update server.
 */
namespace UpdaterLibrarySharedProject
{
    public class VersionInfo
    {
        public string Version { get; set; }
    }
}
