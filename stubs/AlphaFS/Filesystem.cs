// Stand-in for the AlphaFS library (Alphaleonis.Win32.Filesystem). The real package calls
// Windows' kernel32 and fails under Mono on Linux, so this small assembly offers the two members
// the library uses, handing on to System.IO.
using System.IO;

namespace Alphaleonis.Win32.Filesystem
{
    public static class Path
    {
        public static string Combine(params string[] paths)
        {
            return System.IO.Path.Combine(paths);
        }
    }

    public static class File
    {
        public static FileStream Open(string path, FileMode mode, FileAccess access, FileShare share)
        {
            return System.IO.File.Open(path, mode, access, share);
        }
    }
}
