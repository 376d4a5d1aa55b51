using System.IO.Compression;

namespace VocomDevices.Compression
{
    public static class ZipArchiveEntryExtensions
    {
        /// <summary>
        /// A folder entry has a full name ending in a slash and so an empty Name.
        /// </summary>
        public static bool IsDirectory(this ZipArchiveEntry entry)
        {
            return entry.FullName.EndsWith("/") || entry.FullName.EndsWith("\\");
        }
    }
}
