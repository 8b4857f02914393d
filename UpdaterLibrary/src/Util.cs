/*
 * Hashes a file with MD5 and writes it as 32 lowercase hex digits, the form UpdateHelper compares
 * against files.txt.
 */
using System.IO;
using System.Linq;
using System.Security.Cryptography;

namespace UpdaterLibrarySharedProject
{
    public class Util
    {
        /// <summary>
        /// 文件的 MD5，32 位小写
        /// </summary>
        public static string GetMD5HashFromFile(string fileName)
        {
            using (var md5 = MD5.Create())
            using (var stream = File.OpenRead(fileName))
            {
                // Each byte becomes two digits, so 16 bytes give 32 characters.
                return string.Concat(md5.ComputeHash(stream).Select(b => b.ToString("x2")));
            }
        }
    }
}
