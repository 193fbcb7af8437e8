using System.IO;

namespace Tests.Shared
{
    /// <summary>Test helper: reads a file the plugin may be writing.</summary>
    internal static class SharedFile
    {
        /// <summary>Reads a file the plugin may be writing, without blocking its writes; null while it cannot be read.</summary>
        public static string ReadShared(string path)
        {
            try
            {
                using (var reader = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete)))
                    return reader.ReadToEnd();
            }
            catch (IOException)
            {
                return null;
            }
        }
    }
}
