/*
 * Holds one shared RecyclableMemoryStreamManager that pools the buffers used to build and parse
 * frames.
 */
using Microsoft.IO;

namespace ERPC
{
    internal class MemoryStreamManager
    {
        public static RecyclableMemoryStreamManager Instance { get; set; } = new RecyclableMemoryStreamManager();
    }
}
