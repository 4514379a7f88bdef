/*
 * Wraps FTP and System.IO listings behind one shape, so a directory tree returned by
 * UrlAgent.GetDirInfo can be walked the same way whatever the host. UrlDirectoryInfo holds either
 * an FtpDirectory or a DirectoryInfo. Its GetFiles and GetDirectories wrap each child in a
 * UrlFileInfo or in a new UrlDirectoryInfo of the same kind. UrlFileInfo reads Name, FullName and
 * Length from whichever object it holds, and PathPair simply pairs a remote path with a local one.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace AutomationUtil
{
    /// <summary>
    /// The protocol tag set by the chosen constructor decides which of the two held objects the
    /// properties read; the other one stays null.
    /// </summary>
    public class UrlFileInfo
    {
        UrlAccessProtocol mAccessProtocol = UrlAccessProtocol.None;

        FtpFileInfo mFtpFI = null;
        System.IO.FileInfo mGeneralFI = null;

        public UrlFileInfo(FtpFileInfo FtpFI)
        {
            mAccessProtocol = UrlAccessProtocol.FTP;
            mFtpFI = FtpFI;
        }

        public UrlFileInfo(System.IO.FileInfo GeneralFI)
        {
            // Every System.IO FileInfo is tagged NetworkDrive, including files from Local hosts;
            // the properties have only FTP and NetworkDrive cases, so this one tag covers both.
            mAccessProtocol = UrlAccessProtocol.NetworkDrive;
            mGeneralFI = GeneralFI;
        }

        public string Name
        {
            get
            {
                switch(mAccessProtocol)
                {
                    case UrlAccessProtocol.FTP :
                        return mFtpFI.Filename;

                    case UrlAccessProtocol.NetworkDrive:
                        return mGeneralFI.Name;

                    default:
                        throw new Exception("no access protocol specified");
                }
            }//get
        }//property Name

        public string FullName
        {
            get 
            {
                switch (mAccessProtocol)
                {
                    case UrlAccessProtocol.FTP:
                        return mFtpFI.FullName;

                    case UrlAccessProtocol.NetworkDrive:
                        return mGeneralFI.FullName;

                    default:
                        throw new Exception("no access protocol specified");
                }
            }//get
        }//property FullName

        public long Length
        {
            get
            {
                switch (mAccessProtocol)
                {
                    case UrlAccessProtocol.FTP:
                        // The FTP length comes from the listing's Size, while NetworkDrive reads
                        // FileInfo.Length, which throws if the file no longer exists.
                        return mFtpFI.Size;

                    case UrlAccessProtocol.NetworkDrive:
                        return mGeneralFI.Length;

                    default:
                        throw new Exception("no access protocol specified");
                }
            }//get
        }//property Length

    }//class UrlFileInfo

    /// <summary>
    /// One of the two fields is expected to be set, and the FTP one is checked first. Passing null
    /// to either constructor leaves both fields null, and GetFiles or GetDirectories then throw.
    /// </summary>
    public class UrlDirectoryInfo
    {
        FtpDirectory mFtpDI;
        DirectoryInfo mGeneralDI;

        public UrlDirectoryInfo(FtpDirectory DI)
        {
            mFtpDI = DI;
            mGeneralDI = null;
        }

        public UrlDirectoryInfo(DirectoryInfo DI)
        {
            mFtpDI = null;
            mGeneralDI = DI;
        }

        public List<UrlFileInfo> GetFiles()
        {
            using (TraceSystem sys = new TraceSystem())
            {
                List<UrlFileInfo> l = new List<UrlFileInfo>();

                try
                {
                    if (mFtpDI != null)
                    {
                        List<FtpFileInfo> FtpFIs = mFtpDI.GetFiles();
                        foreach (FtpFileInfo FI in FtpFIs)
                        {
                            l.Add(new UrlFileInfo(FI));
                        }
                    }
                    else if (mGeneralDI != null)
                    {
                        // DirectoryInfo.GetFiles throws if the folder does not exist; the error is
                        // logged and rethrown.
                        FileInfo[] IOFIs = mGeneralDI.GetFiles();
                        foreach (FileInfo FI in IOFIs)
                        {
                            l.Add(new UrlFileInfo(FI));
                        }

                    }
                    else
                    {
                        throw new Exception("both mFtpDI and mGeneralDI are null");
                    }

                    return l;
                }
                catch (Exception e)
                {
                    sys.WriteLine(e.Message, System.Diagnostics.TraceLevel.Error);
                    throw e;
                }//try
            }//using
        }//function GetFiles

        public List<UrlDirectoryInfo> GetDirectories()
        {
            using (TraceSystem sys = new TraceSystem())
            {
                List<UrlDirectoryInfo> l = new List<UrlDirectoryInfo>();

                try
                {
                    if (mFtpDI != null)
                    {
                        List<FtpDirectory> FtpDIs = mFtpDI.GetDirectories();
                        foreach (FtpDirectory FD in FtpDIs)
                        {
                            // Each child keeps the same backing kind, so recursing through
                            // GetDirectories stays on one protocol.
                            l.Add(new UrlDirectoryInfo(FD));
                        }
                    }
                    else if (mGeneralDI != null)
                    {
                        DirectoryInfo[] IODIs = mGeneralDI.GetDirectories();
                        foreach (DirectoryInfo IO in IODIs)
                        {
                            l.Add(new UrlDirectoryInfo(IO));
                        }
                    }
                    else
                    {
                        throw new Exception("both mFtpDI and mGeneralDI are null");
                    }

                    return l;
                }
                catch (Exception e)
                {
                    sys.WriteLine(e.Message, System.Diagnostics.TraceLevel.Error);
                    throw e;
                }//try
            }//using
        }//function GetDirectories

    }//class UrlDirectoryInfo

    /// <summary>
    /// A plain holder pairing a remote path with a local path; both fields are public and writable.
    /// </summary>
    public class PathPair
    {
        public string RemotePath = "";
        public string LocalPath = "";

        public PathPair(string RemoteDir, string LocalDir)
        {
            RemotePath = RemoteDir;
            LocalPath = LocalDir;
        }

    }//class PathPair

}//namespace
