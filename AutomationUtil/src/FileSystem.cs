/*
 * Compares and mirrors local folder trees, and removes folders through the shell.
 * SyncWithSourceDir and CheckIfDirDifferent turn their key strings into arrays with SplitKeys, and
 * both run the recursive walker _Sync. SyncWithSourceDir copies and can also delete.
 * CheckIfDirDifferent only looks, with no size limit, and stops at the first difference. The skip
 * rules in CheckIfNameContainsKeys and IsSkippedFile apply on both sides, so a skipped entry is
 * neither copied nor deleted.
 */
using System;
using System.IO;

namespace AutomationUtil
{
    /// <summary>
    /// Local folder helpers: name-key tests, a one-way folder sync that mirrors
    /// FtpClient.UploadWholeDir for local folders, and folder removal through the shell.
    /// </summary>
    public static class FileSystem
    {
        /// <summary>
        /// Callers write their keys with ';' ("svn;git;tmp") or with '|'.
        /// </summary>
        private static readonly char[] KeySeparators = new char[] { ';', '|' };

        /// <summary>
        /// This is a plain, case-sensitive substring test: "build.svn" matches the key "svn". Null
        /// or empty keys are passed over, so a list made only of those never matches.
        /// </summary>
        public static bool CheckIfNameContainsKeys(string Name, string[] Keys)
        {
            if (Name == null || Keys == null)
                return false;
            foreach (string key in Keys)
            {
                if (key != null && key.Length > 0 && Name.Contains(key))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Returns true when anything was copied or deleted, and throws DirectoryNotFoundException
        /// when SrcDir does not exist.
        /// </summary>
        public static bool SyncWithSourceDir(string SrcDir, string DestDir, string SkipDirNameKeys, string SkipFileNameKeys, double SkipFileSize, bool DeleteAsSync)
        {
            using (TraceSystem ts = new TraceSystem("SrcDir=" + SrcDir + ", DestDir=" + DestDir + ", DeleteAsSync=" + DeleteAsSync))
            {
                return _Sync(new DirectoryInfo(SrcDir), new DirectoryInfo(DestDir), SplitKeys(SkipDirNameKeys), SplitKeys(SkipFileNameKeys), SkipFileSize, DeleteAsSync, true);
            }
        }

        public static bool CheckIfDirDifferent(string SrcDir, string DestDir, string SkipDirNameKeys, string SkipFileNameKeys)
        {
            using (TraceSystem ts = new TraceSystem("SrcDir=" + SrcDir + ", DestDir=" + DestDir))
            {
                return _Sync(new DirectoryInfo(SrcDir), new DirectoryInfo(DestDir), SplitKeys(SkipDirNameKeys), SplitKeys(SkipFileNameKeys), 0, false, false);
            }
        }

        /// <summary>
        /// Success is judged only by whether the folder still exists after the command has run.
        /// </summary>
        public static bool DeleteFolderByDosCommand(string Dir)
        {
            using (TraceSystem ts = new TraceSystem("Dir=" + Dir))
            {
                ProcessUtil.RunShellCommand("rd /s /q \"" + Dir + "\"");
                return !Directory.Exists(Dir);
            }
        }

        private static string[] SplitKeys(string Keys)
        {
            // Null or empty input gives null, which means no keys. "svn|git;tmp" gives three keys,
            // and a doubled separator gives an empty key, which is ignored.
            return (Keys == null || Keys.Length == 0) ? null : Keys.Split(KeySeparators);
        }

        private static bool IsSkippedFile(FileInfo fi, string[] FileKeys, double SkipFileSize)
        {
            // The size limit is in megabytes; 0 or less turns it off, as in FtpClient.
            return CheckIfNameContainsKeys(fi.Name, FileKeys) || (SkipFileSize > 0 && fi.Length / (1024.0 * 1024) > SkipFileSize);
        }

        /// <summary>
        /// Walks Src against Dest. With Apply it copies missing or changed files (other length or
        /// write time) and, with Delete, removes what Src lacks; without Apply it only looks.
        /// Returns true when there was something to do.
        /// </summary>
        private static bool _Sync(DirectoryInfo Src, DirectoryInfo Dest, string[] DirKeys, string[] FileKeys, double SkipFileSize, bool Delete, bool Apply)
        {
            if (!Src.Exists)
                throw new DirectoryNotFoundException("the source dir doesn't exist: " + Src.FullName);
            // A source whose own name matches a folder key, including the top folder, is left
            // alone and reported as no difference.
            if (CheckIfNameContainsKeys(Src.Name, DirKeys))
                return false;

            bool result = false;
            if (!Dest.Exists)
            {
                result = true;
                // In look-only mode a missing destination already counts as a difference, so the
                // walk returns before anything is created.
                if (!Apply)
                    return true;
                Dest.Create();
            }

            foreach (FileInfo fi in Src.GetFiles())
            {
                if (IsSkippedFile(fi, FileKeys, SkipFileSize))
                    continue;
                FileInfo target = new FileInfo(Path.Combine(Dest.FullName, fi.Name));
                // A file counts as unchanged only when it has the same length and the same UTC
                // write time; otherwise it is copied with overwrite on.
                if (target.Exists && target.Length == fi.Length && target.LastWriteTimeUtc == fi.LastWriteTimeUtc)
                    continue;
                result = true;
                if (!Apply)
                    return true;
                fi.CopyTo(target.FullName, true);
            }

            foreach (DirectoryInfo di in Src.GetDirectories())
            {
                if (CheckIfNameContainsKeys(di.Name, DirKeys))
                    continue;
                // A subfolder's true result bubbles up, so in look-only mode any difference below
                // ends the whole walk.
                if (_Sync(di, new DirectoryInfo(Path.Combine(Dest.FullName, di.Name)), DirKeys, FileKeys, SkipFileSize, Delete, Apply))
                {
                    result = true;
                    if (!Apply)
                        return true;
                }
            }

            // Deleting runs after copying and looks up names in Src. Destination entries that
            // match the skip rules are spared.
            if (Delete)
            {
                foreach (FileInfo fi in Dest.GetFiles())
                {
                    if (IsSkippedFile(fi, FileKeys, SkipFileSize) || File.Exists(Path.Combine(Src.FullName, fi.Name)))
                        continue;
                    result = true;
                    fi.Delete();
                }
                foreach (DirectoryInfo di in Dest.GetDirectories())
                {
                    if (CheckIfNameContainsKeys(di.Name, DirKeys) || Directory.Exists(Path.Combine(Src.FullName, di.Name)))
                        continue;
                    result = true;
                    di.Delete(true);
                }
            }
            return result;
        }
    }
}
