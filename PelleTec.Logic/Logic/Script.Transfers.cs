using System;

namespace PelleTec.Logic
{
    // Small types and helpers that the transfer-settings, SYNC and exclusion members of Script
    // call but that neither part defines.
    public abstract partial class Script
    {
        /// <summary>
        /// One local file name, compared with the names of a remote listing regardless of case
        /// (SYNC upload, Script.5 UploadDirectory).
        /// </summary>
        private class CaseInsensitiveNameFilter
        {
            public string filename;

            public bool MatchesFilename(string name)
            {
                return string.Equals(name, filename, StringComparison.OrdinalIgnoreCase);
            }

            public bool MatchesFilenameAlias(string name)
            {
                return MatchesFilename(name);
            }
        }

        /// <summary>
        /// One remote file name, looked up in the local listing (SYNC download, Script.6
        /// SynchronizeDirectory).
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

        public partial class ExclusionList
        {
            /// <summary>
            /// Texts of the errors AddItemRemote and AddItemLocal throw (002 names; inside
            /// ExclusionList this class is found before Script's own Strings).
            /// </summary>
            private static class Strings
            {
                internal static class ERRORS
                {
                    internal const string EXCLUDE_INVALID_FILENAME = "An exclusion name must not contain a folder separator ('/' for REMOTE, '\\' for LOCAL).";
                    internal const string EXCLUDE_INVALID_PATH = "An exclusion folder must use its own separator: '/' for REMOTE, '\\' for LOCAL.";
                }
            }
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
