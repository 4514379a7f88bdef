using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace AutomationUtil
{
    /// <summary>
    /// An FTP folder and the entries of its LIST reply, one a line, in either form servers send:
    /// Unix "ls -l" lines or DOS/IIS "MM-dd-yy hh:mmAM &lt;DIR&gt;|size name" lines.
    /// </summary>
    public class FtpDirectory
    {
        private static readonly Regex UnixLine = new Regex(@"^([dlbcps-])\S{9}\S*\s+\d+\s+\S+\s+\S+\s+(\d+)\s+\w{3}\s+\d{1,2}\s+[\d:]+\s+(.+)$");
        private static readonly Regex DosLine = new Regex(@"^\d{2}-\d{2}-\d{2,4}\s+\d{1,2}:\d{2}[AP]M\s+(<DIR>|\d+)\s+(.+)$", RegexOptions.IgnoreCase);

        private List<FtpFileInfo> mFiles = new List<FtpFileInfo>();
        private List<FtpDirectory> mDirs = new List<FtpDirectory>();

        /// <summary>
        /// ParentDir is the folder as the caller named it; Directory the path FtpClient listed,
        /// with a trailing "/". ListingText holds the reply's lines.
        /// </summary>
        public FtpDirectory(string ParentDir, string ListingText, string Directory)
            : this((Directory.Length > 1) ? Directory.TrimEnd('/') : Directory)
        {
            foreach (string line in (ListingText ?? "").Split('\r', '\n'))
            {
                string name;
                bool isDir;
                long size = 0;
                Match m = UnixLine.Match(line);
                if (m.Success)
                {
                    isDir = m.Groups[1].Value == "d";
                    size = long.Parse(m.Groups[2].Value);
                    name = m.Groups[3].Value;
                    if (m.Groups[1].Value == "l" && name.Contains(" -> "))
                        name = name.Substring(0, name.IndexOf(" -> "));
                }
                else if ((m = DosLine.Match(line)).Success)
                {
                    isDir = m.Groups[1].Value.ToUpper() == "<DIR>";
                    if (!isDir)
                        size = long.Parse(m.Groups[1].Value);
                    name = m.Groups[2].Value;
                }
                else
                {
                    continue;
                }

                if (name == "." || name == "..")
                    continue;
                if (isDir)
                    mDirs.Add(new FtpDirectory(FullName + "/" + name));
                else
                    mFiles.Add(new FtpFileInfo(FullName, name, size));
            }
        }

        private FtpDirectory(string FullName)
        {
            this.FullName = FullName.Replace("//", "/");
            Name = this.FullName.Substring(this.FullName.LastIndexOf('/') + 1);
        }

        /// <summary>
        /// Last segment of the folder path.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// The folder path, usable again as an FtpClient folder path.
        /// </summary>
        public string FullName { get; private set; }

        public List<FtpFileInfo> GetFiles()
        {
            return new List<FtpFileInfo>(mFiles);
        }

        public List<FtpDirectory> GetDirectories()
        {
            return new List<FtpDirectory>(mDirs);
        }
    }
}
