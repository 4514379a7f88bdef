/*
 * Gives one set of file and directory operations over three kinds of host. The kind is chosen once
 * in the constructor from the host name: a UNC share is mapped through NetworkSystem and handled
 * as NetworkDrive, the exact text "(localhost)" is Local, and any other name is an FTP host
 * reached through an FtpClient. Every public method switches on mAccessProtocol. FTP calls go to
 * mFtpClient with the caller's path unchanged, while NetworkDrive and Local calls first build a
 * full path with GetFullUrlPath and then use System.IO or the FileSystem helpers. Each method
 * opens a TraceSystem scope, turns most local System.IO errors into false or null, and logs and
 * rethrows other exceptions.
 */
using System;
using System.IO;

namespace AutomationUtil
{
    /// <summary>
    /// Holds the settings for one host, and its mode never changes after construction, so reaching
    /// a different host needs a new instance.
    /// </summary>
    public class UrlAgent
    {
        /// <summary>
        /// Host root with at most one trailing backslash removed by the constructor; GetFullUrlPath
        /// puts it in front of relative item paths.
        /// </summary>
        string mHostName = "";
        /// <summary>
        /// Created only in FTP mode and left null for NetworkDrive and Local, so only the FTP
        /// branches below may use it.
        /// </summary>
        FtpClient mFtpClient = null;
        /// <summary>
        /// The ID and password are handed to NetUseIfRemotePath or to the FtpClient, and the
        /// password is written as *** in the trace text.
        /// </summary>
        string mID = "";
        string mPassword = "";
        /// <summary>
        /// Stays None until the constructor picks a mode; the constructor either sets FTP,
        /// NetworkDrive or Local or throws, so the default branches below run only when none of
        /// those three is set.
        /// </summary>
        UrlAccessProtocol mAccessProtocol = UrlAccessProtocol.None;

        /// <summary>
        /// this method will not check the existence of full item path
        /// </summary>
        /// <param name="ItemPath"></param>
        /// <returns></returns>
        public string GetFullUrlPath(string ItemPath)
        {
            // Builds the path by string joining alone. In FTP and NetworkDrive modes the item is
            // appended to mHostName with exactly one backslash between them, so with host
            // \\srv\share both "docs\a.txt" and "\docs\a.txt" give \\srv\share\docs\a.txt. In
            // Local mode the item comes back unchanged. A null ItemPath in the joining modes fails
            // at StartsWith and is logged and rethrown.
            using (TraceSystem sys = new TraceSystem("ItemPath = " + ItemPath))
            {
                string fullItemPath = "";

                try
                {
                    switch (mAccessProtocol)
                    {
                        case UrlAccessProtocol.FTP:
                        case UrlAccessProtocol.NetworkDrive:

                            // A leading backslash already separates host and item, so adding the
                            // separator again would double it.
                            if(ItemPath.StartsWith("\\"))
                            {
                                fullItemPath = mHostName + ItemPath;
                            }
                            else
                            {
                                fullItemPath = mHostName + "\\" + ItemPath;
                            }

                            break;

                        case UrlAccessProtocol.Local:

                            // The host text "(localhost)" is never used as a prefix, so a local
                            // item must already be usable by System.IO exactly as the caller
                            // passed it.
                            fullItemPath = ItemPath;
                            break;

                        default:
                            throw new Exception("invalid Sync prootcal: " + mAccessProtocol);
                    }

                    sys.WriteLine("return string = " + fullItemPath, System.Diagnostics.TraceLevel.Verbose);

                    return fullItemPath;
                }
                catch (Exception e)
                {
                    // Errors are logged at Error level before being rethrown; the other methods
                    // follow the same pattern in their outer catch.
                    sys.WriteLine(e.Message,System.Diagnostics.TraceLevel.Error);
                    throw e;
                }//try
            }//using
        }//function GetFullUrlPath

        public string Hostname
        {
            get { return mHostName; }
        }

        public UrlAccessProtocol AccessProtocol
        {
            get { return mAccessProtocol; }
        }

        public UrlAgent(
            string HostName,
            string ID,
            string Password
            )
        {
            // The ID is logged as given, but the password is masked so it never reaches the trace
            // output.
            using (TraceSystem sys = new TraceSystem("HostName = " + HostName + ", ID = " + ID + ", Password = ***"))
            {

                // HostName must not be null: EndsWith runs outside the try, so a null host throws
                // before anything is logged. Only one trailing backslash is removed, so
                // \\srv\share\ becomes \\srv\share.
                mHostName = HostName;
                if (mHostName.EndsWith("\\"))
                {
                    //the host name should not include "\\"
                    mHostName = mHostName.Substring(0, mHostName.Length - 1);
                }

                mID = ID;
                mPassword = Password;

                try
                {
                    // The order of checks decides the mode. A name starting with two backslashes
                    // wins first, then the exact text (localhost), and every other name, even one
                    // such as C:\data, is treated as an FTP host.
                    if (mHostName.StartsWith("\\\\"))
                    {
                        // The share is mapped before the mode is set, so if mapping throws the
                        // constructor fails and no instance exists.
                        NetworkSystem.NetUseIfRemotePath(mHostName, "", mID, mPassword);
                        mAccessProtocol = UrlAccessProtocol.NetworkDrive;
                        return;
                    }

                    if (mHostName == "(localhost)")
                    {
                        mAccessProtocol = UrlAccessProtocol.Local;
                        return;
                    }
                    else
                    {
                        // A failure while building the FtpClient also propagates out of the
                        // constructor, again leaving no instance.
                        mFtpClient = new FtpClient(mHostName, mID, mPassword);
                        mAccessProtocol = UrlAccessProtocol.FTP;
                    }
                }
                catch (Exception e)
                {
                    sys.WriteLine(e.Message, System.Diagnostics.TraceLevel.Error);
                    throw e;
                }
            }//using
        }//constructor


        #region Methods
        /// <summary>
        /// Copies a source file into this host. FTP hands both paths to UploadFile unchanged, while
        /// the other modes resolve only the target through GetFullUrlPath and use SourceFilePath as
        /// given. Local-mode failures return false, including an existing target, because File.Copy
        /// is called without overwrite. Exceptions from the FTP client or an unset mode are logged
        /// and rethrown.
        /// </summary>
        public bool CopyFile(
            string SourceFilePath,
            string TargetFilePath
            )
        {
            using (TraceSystem sys = new TraceSystem("LocalFile = " + SourceFilePath + ", TargetFile = " + TargetFilePath))
            {

                try
                {
                    switch (mAccessProtocol)
                    {
                        case UrlAccessProtocol.FTP:
                            return mFtpClient.UploadFile(
                                SourceFilePath,
                                TargetFilePath
                                );

                        case UrlAccessProtocol.NetworkDrive:
                        case UrlAccessProtocol.Local:
                            try
                            {
                                // An exception from GetFullUrlPath is caught by the inner handler
                                // too, so a bad target path yields false rather than an exception.
                                File.Copy(SourceFilePath, this.GetFullUrlPath(TargetFilePath));
                            }
                            catch (Exception e)
                            {
                                sys.WriteLine(e.Message, System.Diagnostics.TraceLevel.Error);
                                return false;
                            }

                            return true;

                        default:
                            throw new Exception("invalid Sync prootcal: " + mAccessProtocol);
                    }
                }
                catch (Exception e)
                {
                    sys.WriteLine(e.Message, System.Diagnostics.TraceLevel.Error);
                    throw e;
                }//try
            }//using
        }//function CopyFile

        /// <summary>
        /// In the System.IO modes File.Delete does not throw for a file that is absent, so a
        /// missing file still returns true. Errors such as a missing parent folder or a locked file
        /// return false. FTP paths go to FtpDeleteFile without being resolved against the host.
        /// </summary>
        public bool DeleteFile(string FilePath)
        {
            using (TraceSystem sys = new TraceSystem("FilePath = " + FilePath))
            {
                try
                {
                    switch (mAccessProtocol)
                    {
                        case UrlAccessProtocol.FTP:
                            return mFtpClient.FtpDeleteFile(FilePath);

                        case UrlAccessProtocol.NetworkDrive:
                        case UrlAccessProtocol.Local:

                            try
                            {
                                File.Delete(GetFullUrlPath(FilePath));
                            }
                            catch (Exception e)
                            {
                                sys.WriteLine(e.Message, System.Diagnostics.TraceLevel.Error);
                                return false;
                            }

                            return true;

                        default:
                            throw new Exception("invalid Sync prootcal: " + mAccessProtocol);
                    }
                }
                catch (Exception e)
                {
                    sys.WriteLine(e.Message, System.Diagnostics.TraceLevel.Error);
                    throw e;
                }//try
            }//using
        }//function DeleteFile

        /// <summary>
        /// Both paths are resolved against the same host, so a rename cannot cross hosts. File.Move
        /// fails, and this returns false, when NewPath already exists or OldPath is missing.
        /// </summary>
        public bool RenameFile(string OldPath, string NewPath)
        {
            using (TraceSystem sys = new TraceSystem("OldPath = " + OldPath + ", NewPath = " + NewPath))
            {

                try
                {
                    switch (mAccessProtocol)
                    {
                        case UrlAccessProtocol.FTP:
                            return mFtpClient.FtpRename(OldPath, NewPath);

                        case UrlAccessProtocol.NetworkDrive:
                        case UrlAccessProtocol.Local:

                            try
                            {
                                File.Move(GetFullUrlPath(OldPath), GetFullUrlPath(NewPath));
                            }
                            catch (Exception e)
                            {
                                sys.WriteLine(e.Message, System.Diagnostics.TraceLevel.Error);
                                return false;
                            }

                            return true;

                        default:
                            throw new Exception("invalid Sync prootcal: " + mAccessProtocol);
                    }
                }
                catch (Exception e)
                {
                    sys.WriteLine(e.Message, System.Diagnostics.TraceLevel.Error);
                    throw e;
                }//try
            }//using
        }//function RenameFile


        /// <summary>
        /// Directory.CreateDirectory creates any missing parents and returns the existing folder
        /// when one is already there, so an existing directory counts as success. A null result is
        /// turned into an exception so that the same catch logs it and returns false.
        /// </summary>
        public bool CreateDirectory(string NewDir)
        {
            using (TraceSystem sys = new TraceSystem("NewDir = " + NewDir))
            {

                try
                {
                    switch (mAccessProtocol)
                    {
                        case UrlAccessProtocol.FTP:
                            return mFtpClient.FtpCreateDirectory(NewDir);

                        case UrlAccessProtocol.NetworkDrive:
                        case UrlAccessProtocol.Local:
                            DirectoryInfo di;

                            try
                            {
                                di = Directory.CreateDirectory(GetFullUrlPath(NewDir));
                                if(di == null)
                                {
                                    throw new Exception("null DI");
                                }
                            }
                            catch (Exception e)
                            {
                                sys.WriteLine(e.Message, System.Diagnostics.TraceLevel.Error);
                                return false;
                            }

                            return true;

                        default:
                            throw new Exception("invalid Sync prootcal: " + mAccessProtocol);
                    }//switch
                }
                catch (Exception e)
                {
                    sys.WriteLine(e.Message, System.Diagnostics.TraceLevel.Error);
                    throw e;
                }//try
            }//using
        }//function CreateDirectory

        /// <summary>
        /// check the existence of the specified dir
        /// </summary>
        public bool IsDirExisting(string DirPath)
        {
            // In the System.IO modes errors are swallowed: a failure to resolve the path is logged
            // and reported as false, and Directory.Exists itself returns false rather than
            // throwing for bad or inaccessible paths. The FTP answer comes from IsFtpDirExisting,
            // and its exceptions are logged and rethrown.
            using (TraceSystem sys = new TraceSystem("DirPath = " + DirPath))
            {
                bool retVal = false;

                try
                {
                    switch (mAccessProtocol)
                    {
                        case UrlAccessProtocol.FTP:
                            retVal = mFtpClient.IsFtpDirExisting(DirPath);
                            break;

                        case UrlAccessProtocol.NetworkDrive:
                        case UrlAccessProtocol.Local:

                            try
                            {
                                retVal = Directory.Exists(GetFullUrlPath(DirPath));
                            }
                            catch (Exception e)
                            {
                                sys.WriteLine(e.Message, System.Diagnostics.TraceLevel.Error);
                                retVal = false;
                            }
                            break;

                        default:
                            throw new Exception("invalid Sync prootcal: " + mAccessProtocol);
                    }//switch

                    sys.WriteLine("retVal = " + retVal, System.Diagnostics.TraceLevel.Verbose);
                    return retVal;
                }
                catch (Exception e)
                {
                    sys.WriteLine(e.Message, System.Diagnostics.TraceLevel.Error);
                    throw e;
                }//try
            }//using
        }//function IsDirExisting

        public bool DeleteDir(string DirPath)
        {
            using (TraceSystem sys = new TraceSystem("DirPath = " + DirPath))
            {

                try
                {
                    // An absent directory counts as already deleted: the method returns true with
                    // a warning, so repeated calls succeed. Because IsDirExisting reports false on
                    // local errors, a path that cannot be checked is also reported as deleted.
                    if (!IsDirExisting(DirPath))
                    {
                        sys.WriteLine("the dir doesn't exist", System.Diagnostics.TraceLevel.Warning);
                        return true;
                    }

                    switch (mAccessProtocol)
                    {
                        case UrlAccessProtocol.FTP:
                            return mFtpClient.FtpDeleteDirectory(DirPath, true);

                        case UrlAccessProtocol.NetworkDrive:
                        case UrlAccessProtocol.Local:

                            try
                            {
                                // Removal goes to FileSystem.DeleteFolderByDosCommand with the
                                // resolved path; its boolean is returned directly, and any
                                // exception becomes false.
                                return FileSystem.DeleteFolderByDosCommand(GetFullUrlPath(DirPath));
                            }
                            catch (Exception e)
                            {
                                sys.WriteLine(e.Message, System.Diagnostics.TraceLevel.Error);
                                return false;
                            }

                        default:
                            throw new Exception("invalid Sync prootcal: " + mAccessProtocol);
                    }//switch
                }
                catch (Exception e)
                {
                    sys.WriteLine(e.Message, System.Diagnostics.TraceLevel.Error);
                    throw e;
                }//try
            }//using
        }//function DeleteDir

        /// <summary>
        /// MyDir is on this agent's host and AnotherFullPath is a full path. In FTP mode both go to
        /// DownloadWholeDir with MyDir unresolved. Otherwise MyDir is resolved with GetFullUrlPath
        /// and passed as the first argument of FileSystem.SyncWithSourceDir. The skip keys,
        /// SkipFileSize and DeleteAsSync are passed through untouched, and SkipFileSize is not
        /// written to the trace.
        /// </summary>
        public bool SyncMyDirToOther(
            string MyDir,
            string AnotherFullPath,
            string SkipDirNameKeys,
            string SkipFileNameKeys,
            double SkipFileSize,
            bool DeleteAsSync
            )
        {
            using (TraceSystem sys = new TraceSystem(
                "LocalPath=" + MyDir +
                ", DestPath=" + AnotherFullPath +
                ", SkipDirNameKeys=" + SkipDirNameKeys +
                ", SkipfileNameKeys=" + SkipFileNameKeys +
                ", DeleteAsSync=" + DeleteAsSync
                ))
            {
                try
                {
                    switch (mAccessProtocol)
                    {
                        case UrlAccessProtocol.FTP:
                            return mFtpClient.DownloadWholeDir(
                    MyDir,
                                AnotherFullPath,
                                SkipDirNameKeys,
                                SkipFileNameKeys,
                                SkipFileSize,
                                DeleteAsSync
                                );

                        case UrlAccessProtocol.NetworkDrive:
                        case UrlAccessProtocol.Local:

                            // SyncOtherToMyDir makes the same call with the two directories
                            // swapped, so the two methods differ here only in which side is
                            // resolved and which comes first.
                            return FileSystem.SyncWithSourceDir(
                                GetFullUrlPath(MyDir),
                                AnotherFullPath,
                                SkipDirNameKeys,
                                SkipFileNameKeys,
                                SkipFileSize,
                                DeleteAsSync
                                );

                        default:
                            throw new Exception("invalid Sync prootcal: " + mAccessProtocol);
                    }
                }
                catch (Exception e)
                {
                    sys.WriteLine(e.Message, System.Diagnostics.TraceLevel.Error);
                    throw e;
                }//try
            }//using
        }//function SyncMyDirToOther


        /// <summary>
        /// AnotherFullPath is a full path;
        /// MyDir can be with or without parent path;
        /// </summary>
        public bool SyncOtherToMyDir(
            string AnotherFullPath,
            string MyDir,
            string SkipDirNameKeys,
            string SkipFileNameKeys,
            double SkipFileSize,
            bool DeleteAsSync
            )
        {
            // Mirrors SyncMyDirToOther. FTP mode calls UploadWholeDir with AnotherFullPath first
            // and MyDir unresolved, and the System.IO modes pass AnotherFullPath first and the
            // resolved MyDir second to SyncWithSourceDir. Failures inside either helper are not
            // turned into false here; any exception is logged and rethrown.
            using (TraceSystem sys = new TraceSystem(
                "RemotePath=" + AnotherFullPath +
                ", LocalPath=" + MyDir +
                ", SkipDirNameKeys=" + SkipDirNameKeys +
                ", SkipfileNameKeys=" + SkipFileNameKeys +
                ", DeleteAsSync=" + DeleteAsSync
                ))
            {

                try
                {
                    switch (mAccessProtocol)
                    {
                        case UrlAccessProtocol.FTP:
                            return mFtpClient.UploadWholeDir(
                                AnotherFullPath,
                                MyDir,
                                SkipDirNameKeys,
                                SkipFileNameKeys,
                                SkipFileSize,
                                DeleteAsSync
                                );

                        case UrlAccessProtocol.NetworkDrive:
                        case UrlAccessProtocol.Local:

                            return FileSystem.SyncWithSourceDir(
                                AnotherFullPath,
                                this.GetFullUrlPath(MyDir),
                                SkipDirNameKeys,
                                SkipFileNameKeys,
                                SkipFileSize,
                                DeleteAsSync
                                );

                        default:
                            throw new Exception("invalid Sync prootcal: " + mAccessProtocol);
                    }//switch
                }
                catch (Exception e)
                {
                    sys.WriteLine(e.Message, System.Diagnostics.TraceLevel.Error);
                    throw e;
                }//try
            }//using
        }//function SyncOtherToMyDir

        /// <summary>
        /// to avaid the existing problem of directory not found, call IsDirExisting method first
        /// </summary>
        public UrlDirectoryInfo GetDirInfo(string DirPath)
        {
            // Returns a wrapper that callers walk with GetFiles and GetDirectories. In the
            // System.IO modes new DirectoryInfo does not check existence, so a missing folder
            // still yields a wrapper, and its later GetFiles call throws. Only errors in building
            // the path or the DirectoryInfo return null. The FTP branch lists the directory at
            // once, so its errors surface here and are rethrown.
            using (TraceSystem sys = new TraceSystem("DirPath = " + DirPath))
            {
                FtpDirectory FtpDI = null;
                DirectoryInfo LocalDI = null;

                try
                {
                    switch (mAccessProtocol)
                    {
                        case UrlAccessProtocol.FTP:
                            FtpDI = mFtpClient.ListDirectoryDetail(DirPath);
                            return new UrlDirectoryInfo(FtpDI);

                        case UrlAccessProtocol.NetworkDrive:
                        case UrlAccessProtocol.Local:
                            try
                            {
                                LocalDI = new DirectoryInfo(GetFullUrlPath(DirPath));
                                return new UrlDirectoryInfo(LocalDI);
                            }
                            catch (Exception e)
                            {
                                sys.WriteLine(e.Message, System.Diagnostics.TraceLevel.Error);
                                return null;
                            }

                        default:
                            throw new Exception("invalid Sync prootcal: " + mAccessProtocol);
                    }//switch
                }
                catch (Exception e)
                {
                    sys.WriteLine(e.Message, System.Diagnostics.TraceLevel.Error);
                    throw e;
                }//try
            }//using
        }//function GetDirInfo

        /// <summary>
        /// Adds one trailing separator of the kind the mode uses and leaves a path that already
        /// ends with it unchanged: in FTP mode "a/b" becomes "a/b/", and in the other modes "a\b"
        /// becomes "a\b\". A null OldPath fails at EndsWith and is rethrown.
        /// </summary>
        public string AppendDirSeparator(string OldPath)
        {
            using (TraceSystem sys = new TraceSystem("OldPath = " + OldPath))
            {
                try
                {
                    switch (mAccessProtocol)
                    {
                        case UrlAccessProtocol.FTP:
                            if (!OldPath.EndsWith("/"))
                            {
                                return (OldPath + "/");
                            }
                            else
                            {
                                return OldPath;
                            }

                        case UrlAccessProtocol.NetworkDrive:
                        case UrlAccessProtocol.Local:
                            if (!OldPath.EndsWith("\\"))
                            {
                                return (OldPath + "\\");
                            }
                            else
                            {
                                return OldPath;
                            }

                        default:
                            throw new Exception("invalid Sync prootcal: " + mAccessProtocol);
                    }//switch
                }
                catch (Exception e)
                {
                    sys.WriteLine(e.Message, System.Diagnostics.TraceLevel.Error);
                    throw e;
                }//try
            }//using
        }//function AppendDirSeparator

        #endregion Methods
    }//class UrlAgent
}//namespace
