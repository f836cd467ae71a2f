/*
 * Wraps File.Exists, Directory.Exists and File.ReadAllText in one static class so that the
 * validator's existence checks and reads all pass through these three methods.
 */
using System.IO;

namespace Tlumach.Validation
{
    /// <summary>
    /// The validator's only way to the disk.
    /// </summary>
    internal static class ValidationFileSystem
    {
        public static bool FileExists(string path)
        {
            return File.Exists(path);
        }

        public static bool DirectoryExists(string path)
        {
            return Directory.Exists(path);
        }

        public static string ReadAllText(string path)
        {
            return File.ReadAllText(path);
        }
    }
}
