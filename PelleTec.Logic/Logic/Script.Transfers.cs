using System;

namespace PelleTec.Logic
{
    // Small types and helpers that the transfer-settings, SYNC and exclusion members of Script
    // call but that neither part defines.
    public abstract partial class Script
    {
        /// <summary>
        /// One local file name, compared with the names of a remote listing regardless of case
        /// (SYNC upload, UploadDirectory).
        /// </summary>
        private class CaseInsensitiveNameFilter
        {
            public string filename;

            public bool MatchesFilename(string name)
            {
                return string.Equals(name, filename, StringComparison.OrdinalIgnoreCase);
            }
        }

        /// <summary>
        /// One remote file name, looked up in the local listing (SYNC download, SynchronizeDirectory).
        /// </summary>
        private class FileEntry
        {
            public string filename;

            public bool MatchesFilename(string name)
            {
                return string.Equals(name, filename);
            }
        }

        /// <summary>
        /// A local folder path with '\' separators and one trailing '\', so a file name can be
        /// appended: "C:/data" and "C:\data\" both give "C:\data\".
        /// </summary>
        private string NormalizeLocalPath(string path)
        {
            return path.Trim().Replace('/', '\\').TrimEnd('\\') + "\\";
        }
    }

    internal static class ScriptResources
    {
        /// <summary>Explanation shown when SYNC enters a remote folder to download it.</summary>
        internal static string DownloadDir
        {
            get { return "Downloading folder"; }
        }
    }
}
