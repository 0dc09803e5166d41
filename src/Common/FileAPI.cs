using System.IO;

namespace Utilities.Common
{
    public static class FileAPI
    {
        /// <summary>
        /// Creates the file, replacing one that is there, open for writing.
        /// </summary>
        public static Stream CreateFileStream(string path)
        {
            return new FileStream(path, FileMode.Create, FileAccess.ReadWrite, FileShare.Read);
        }

        public static bool IsFileExisting(string path)
        {
            return File.Exists(path);
        }

        public static void DeleteFile(string path)
        {
            File.Delete(path);
        }
    }
}
