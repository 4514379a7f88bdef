using System;
using System.IO;

namespace AutomationUtil
{
    /// <summary>
    /// One file entry of an FTP folder listing (FtpDirectory.GetFiles).
    /// </summary>
    public class FtpFileInfo
    {
        public FtpFileInfo(string Folder, string Filename, long Size)
        {
            this.Filename = Filename;
            this.FullName = Folder + (Folder.EndsWith("/") ? "" : "/") + Filename;
            this.Size = Size;
        }

        public string Filename { get; private set; }

        /// <summary>
        /// Folder path plus name, as FtpClient.Download and FtpDeleteFile take it.
        /// </summary>
        public string FullName { get; private set; }

        public long Size { get; private set; }

        /// <summary>
        /// Same name (case ignored) and same length: the upload sync then leaves the file alone.
        /// </summary>
        public bool IsSameAsFileInfo(FileInfo FI)
        {
            return string.Equals(Filename, FI.Name, StringComparison.OrdinalIgnoreCase) && Size == FI.Length;
        }
    }
}
