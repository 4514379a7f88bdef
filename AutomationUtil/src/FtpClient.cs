/*
 * Wraps FtpWebRequest to list, probe, create, remove, rename, upload and download entries on an
 * FTP server, and mirrors whole folder trees in either direction. Each FTP request is built fresh
 * by GetRequest from Hostname plus a server path resolved against CurrentDirectory, so those
 * properties must be set before any call. GetDirectory records the resolved folder in
 * _lastDirectory, and ListDirectoryDetail hands that value to FtpDirectory right after, so the two
 * calls must stay paired. UploadWholeDir and DownloadWholeDir recurse folder by folder, compare
 * listings, transfer or delete the differences, trace per-item errors without throwing, and report
 * whether anything was attempted.
 */
using System;
using System.IO;
using System.Net;
using System.Drawing;
using System.Linq;
using System.Collections.Generic;

namespace AutomationUtil
{
    public class FtpClient
    {
        /// <summary>
        /// Leaves Hostname unset; it must be assigned before any call, since the Hostname getter
        /// calls StartsWith on the stored value.
        /// </summary>
        public FtpClient()
        {
        }

        public FtpClient(string Hostname)
        {
            _hostname = Hostname;
        }

        public FtpClient(string Hostname, string Username, string Password)
        {
            _hostname = Hostname;
            _username = Username;
            _password = Password;
        }

        /// <summary>
        /// Lists names only, in the folder resolved by GetDirectory, where an empty string means
        /// CurrentDirectory. A reply of "a.txt\r\nb.txt\r\n" becomes "a.txt\rb.txt" and then the
        /// list ["a.txt", "b.txt"]; an empty reply yields a list holding one empty string rather
        /// than an empty list. Errors are traced and rethrown.
        /// </summary>
        public List<string> ListDirectory(string directory)
        {
            using (TraceSystem ts = new TraceSystem("directory = " + directory))
            {
                try
                {
                    FtpWebRequest r = GetRequest(GetDirectory(directory));
                    r.Method = WebRequestMethods.Ftp.ListDirectory;

                    string str = GetStringResponse(r);
                    //replace CRLF to CR, remove last instance
                    str = str.Replace("\r\n", "\r").TrimEnd('\r');
                    //split the string into an array of strings
                    List<string> _ret = new List<string>();
                    _ret.AddRange(str.Split('\r'));
                    return _ret;
                }
                catch (Exception ex)
                {
                    ts.WriteLine(ex.Message, System.Diagnostics.TraceLevel.Error);
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Same request and line normalisation as ListDirectory, but asks for detailed lines and
        /// leaves their parsing to FtpDirectory, together with the parent name and the resolved
        /// server path.
        /// </summary>
        public FtpDirectory ListDirectoryDetail(string ParentDir)
        {
            using (TraceSystem ts = new TraceSystem("ParentDir = " + ParentDir))
            {
                try
                {
                    FtpWebRequest r = GetRequest(GetDirectory(ParentDir));
                    r.Method = WebRequestMethods.Ftp.ListDirectoryDetails;

                    string str = GetStringResponse(r);
                    //replace CRLF to CR, remove last instance
                    str = str.Replace("\r\n", "\r").TrimEnd('\r');

                    // _lastDirectory was set by the GetDirectory call at the start of this method,
                    // so no other GetDirectory call may run between the two.
                    return new FtpDirectory(ParentDir, str, _lastDirectory);
                }
                catch (Exception ex)
                {
                    ts.WriteLine(ex.Message, System.Diagnostics.TraceLevel.Error);
                    throw ex;
                }
            }

        }

        /// <summary>
        /// Probes by trying to create the folder: if MKD succeeds, the folder did not exist, so it
        /// is removed again and false is returned. Any exception gives true, including the server
        /// refusing MKD for an existing folder as well as network or login failures. Example:
        /// probing "/pub" where it exists fails at MKD and returns true; probing "/new" creates and
        /// removes it and returns false.
        /// </summary>
        public bool IsFtpDirExisting(string Dir)
        {
            using (TraceSystem ts = new TraceSystem("Dir = " + Dir))
            {
                try
                {
                    string target = GetDirectory(Dir);
                    FtpWebRequest r = GetRequest(target);

                    //check it's directory
                    r.Method = WebRequestMethods.Ftp.MakeDirectory;
                    using (FtpWebResponse resp = (FtpWebResponse)r.GetResponse())
                    {
                        resp.Close();
                    }

                    // A request object serves a single call, so a second request is built for the
                    // removal.
                    r = GetRequest(target);
                    r.Method = WebRequestMethods.Ftp.RemoveDirectory;
                    using (FtpWebResponse resp = (FtpWebResponse)r.GetResponse())
                    {
                        resp.Close();
                    }

                    ts.WriteLine("return false", System.Diagnostics.TraceLevel.Verbose);
                    return false;
                }
                catch(Exception ex)
                {
                    ts.WriteLine("return true: " + ex.Message, System.Diagnostics.TraceLevel.Verbose);
                    return true;
                }
            }
        }

        /// <summary>
        /// Sends RMD for a path resolved by GetFullPath. A failing request is traced and turned
        /// into false; only failures while building the path or request reach the outer catch and
        /// are rethrown.
        /// </summary>
        public bool FtpDeleteEmptyDirectory(string DirName)
        {
            using (TraceSystem ts = new TraceSystem("DirName = " + DirName))
            {
                try
                {
                    string target = Hostname + GetFullPath(DirName);

                    FtpWebRequest r = GetRequest(target);
                    r.Method = WebRequestMethods.Ftp.RemoveDirectory;
                    try
                    {
                        GetStringResponse(r);
                    }
                    catch (Exception ex)
                    {
                        ts.WriteLine(ex.Message, System.Diagnostics.TraceLevel.Error);
                        ts.WriteLine("return false", System.Diagnostics.TraceLevel.Verbose);
                        return false;
                    }

                    ts.WriteLine("return true", System.Diagnostics.TraceLevel.Verbose);
                    return true;
                }
                catch (Exception ex)
                {
                    ts.WriteLine(ex.Message, System.Diagnostics.TraceLevel.Error);
                    throw ex;
                }
            }
        }

        /// <summary>
        /// The local file is checked before any request is built, so a missing file fails without
        /// contacting the server.
        /// </summary>
        public bool UploadFile(string localFilename, string targetFilename)
        {
            if (!File.Exists(localFilename))
                throw new ApplicationException("File " + localFilename + " not found");

            FileInfo fi = new FileInfo(localFilename);
            return UploadFile(fi, targetFilename);
        }

        /// <summary>
        /// Returns true once the whole file has been streamed; every failure is traced and
        /// rethrown, so false is never returned.
        /// </summary>
        public bool UploadFile(FileInfo fi, string targetFilename)
        {
            using (TraceSystem ts = new TraceSystem("FI = " + fi.FullName + ", target filename = " + targetFilename))
            {
                try
                {
                    string target;
                    // A blank name keeps the local file name in CurrentDirectory, a name
                    // containing "/" is a path from the root, and anything else goes into
                    // CurrentDirectory. Example: local "report.csv" with CurrentDirectory "/out/":
                    // target "" gives "/out/report.csv", "x.csv" gives "/out/x.csv", and
                    // "in/x.csv" gives "/in/x.csv".
                    if (targetFilename.Trim() == "")
                        target = CurrentDirectory + fi.Name;
                    else
                    if (targetFilename.Contains("/")) //path
                        target = AdjustDir(targetFilename);
                    else
                        target = CurrentDirectory + targetFilename;

                    string URI = Hostname + target;
                    FtpWebRequest r = GetRequest(URI);
                    r.Method = WebRequestMethods.Ftp.UploadFile;

                    /* Notify FTP of the expected size */
                    r.UseBinary = true;
                    // The declared content length comes from the local file size before any data
                    // is sent.
                    r.ContentLength = fi.Length;

                    /* Stream the file contents into the request */
                    int BufferSize = 512 * 20;
                    // The buffer holds 10240 bytes (512 * 20).
                    byte[] b = new byte[BufferSize];
                    int i;
                    FileStream fs = fi.OpenRead();
                    try
                    {
                        try
                        {
                            Stream s = r.GetRequestStream();
                            try
                            {
                                // The loop stops after the first read that returns fewer bytes
                                // than the buffer holds. For a 25,000-byte file, the reads return
                                // 10240, 10240 and 4520 bytes; the third is written and then ends
                                // the loop. A read of 0 bytes writes nothing and also ends it.
                                do
                                {
                                    i = fs.Read(b, 0, BufferSize);
                                    s.Write(b, 0, i);
                                } while (i >= BufferSize);
                                // Closing the request stream completes the data transfer; the
                                // finally still disposes it if a write throws.
                                s.Close();
                            }
                            finally
                            {
                                s.Dispose();
                            }
                        }
                        catch (Exception)
                        {
                            throw;
                        }
                    }
                    finally
                    {
                        // The local file handle is released whether streaming succeeds or fails.
                        fs.Dispose();
                    }

                    r = null;
                    return true;
                }
                catch(Exception ex)
                {
                    ts.WriteLine(ex.Message, System.Diagnostics.TraceLevel.Error);
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Every Download overload funnels into Download(string, FileInfo, bool); the FtpFileInfo
        /// overloads pass the remote entry's FullName.
        /// </summary>
        public bool Download(string sourceFilename, string localFilename, bool PermitOverwrite)
        {
            FileInfo fi = new FileInfo(localFilename);
            return Download(sourceFilename, fi, PermitOverwrite);
        }
        public bool Download(FtpFileInfo file, string localFilename, bool PermitOverwrite)
        {
            return Download(file.FullName, localFilename, PermitOverwrite);
        }
        public bool Download(FtpFileInfo file, FileInfo localFI, bool PermitOverwrite)
        {
            return Download(file.FullName, localFI, PermitOverwrite);
        }
        
        /// <summary>
        /// Rejects an existing target unless PermitOverwrite is set, and rejects a blank source
        /// name, before any request is made. The source resolves the same way as upload targets:
        /// containing "/" means a path from the root, otherwise the name sits under
        /// CurrentDirectory.
        /// </summary>
        public bool Download(string sourceFilename, FileInfo targetFI, bool PermitOverwrite)
        {
            if (targetFI.Exists && !PermitOverwrite)
                throw new ApplicationException("Target file already exists");

            if (sourceFilename.Trim() == "")
                throw new ApplicationException("File not specified");

            string target;
            if (sourceFilename.Contains("/"))
                target = AdjustDir(sourceFilename);
            else
                target = CurrentDirectory + sourceFilename;

            string URI = Hostname + target;
            FtpWebRequest r = GetRequest(URI);
            r.Method = WebRequestMethods.Ftp.DownloadFile;
            r.UseBinary = true;

            using (FtpWebResponse response = (FtpWebResponse)r.GetResponse())
            {
                using (Stream responseStream = response.GetResponseStream())
                {
                    // Create truncates an existing file, which is why the overwrite check must run
                    // before this point.
                    using (FileStream writeStream = targetFI.Create())
                    {
                        try
                        {
                            Byte[] buffer = new Byte[2048];
                            int bytesRead = 0;
                            // Copies in 2048-byte chunks until a read returns 0, which marks the
                            // end of the reply stream.
                            do
                            {
                                bytesRead = responseStream.Read(buffer, 0, buffer.Length);
                                writeStream.Write(buffer, 0, bytesRead);
                            } while (bytesRead != 0);
                            responseStream.Close();

                            writeStream.Flush();
                            writeStream.Close();

                        }
                        catch (Exception)
                        {
                            // On any failure, the partial local file is closed and deleted before
                            // the exception is rethrown.
                            writeStream.Close();
                            targetFI.Delete();
                            throw;
                        }
                    }
                    responseStream.Close();
                }
                response.Close();
            }

            return true;
        }

        /// <summary>
        /// Sends DELE for a path resolved by GetFullPath. A failing request is traced and returns
        /// false, so callers such as _DeleteDirAndFiles can move on to other entries.
        /// </summary>
        public bool FtpDeleteFile(string filename)
        {
            using (TraceSystem ts = new TraceSystem("filename = " + filename))
            {
                try
                {
                    string target = Hostname + GetFullPath(filename);

                    FtpWebRequest r = GetRequest(target);
                    r.Method = WebRequestMethods.Ftp.DeleteFile;
                    try
                    {
                        GetStringResponse(r);
                    }
                    catch (Exception ex)
                    {
                        ts.WriteLine(ex.Message, System.Diagnostics.TraceLevel.Error);
                        ts.WriteLine("return false", System.Diagnostics.TraceLevel.Verbose);
                        return false;
                    }

                    ts.WriteLine("return true", System.Diagnostics.TraceLevel.Verbose);

                    return true;
                }
                catch (Exception ex)
                {
                    ts.WriteLine(ex.Message, System.Diagnostics.TraceLevel.Error);
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Existence is inferred from a SIZE request made through GetFileSize. A WebException whose
        /// message contains "550" means the file is absent and gives false. Any other error, such
        /// as a login failure, is traced and rethrown rather than read as absence.
        /// </summary>
        public bool IsFtpFileExists(string FtpFileName)
        {
            using (TraceSystem ts = new TraceSystem("FtpFileName = " + FtpFileName))
            {
                try
                {
                    try
                    {
                        GetFileSize(FtpFileName);

                        ts.WriteLine("return true", System.Diagnostics.TraceLevel.Verbose);
                        return true;
                    }
                    catch (Exception ex)
                    {
                        if (ex is WebException)
                        {
                            if (ex.Message.Contains("550")) //550: not exist
                            {
                                ts.WriteLine("return false", System.Diagnostics.TraceLevel.Verbose);
                                return false;
                            }
                            else
                                throw;
                        }
                        else
                            throw;
                    }
                }
                catch (Exception ex)
                {
                    ts.WriteLine(ex.Message, System.Diagnostics.TraceLevel.Error);
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Resolves the name like the other file operations, sends SIZE and takes the size from the
        /// response's ContentLength through GetSize. Request errors propagate to the caller, which
        /// is what IsFtpFileExists depends on.
        /// </summary>
        public long GetFileSize(string FtpFileName)
        {
            string target;
            if (FtpFileName.Contains("/"))
                target = AdjustDir(FtpFileName);
            else
                target = CurrentDirectory + FtpFileName;

            string URI = Hostname + target;
            FtpWebRequest r = GetRequest(URI);
            r.Method = WebRequestMethods.Ftp.GetFileSize;
            GetStringResponse(r);
            long fs = GetSize(r);

            return fs;
        }

        /// <summary>
        /// Validates before renaming: the source must exist, the resolved target must differ from
        /// it, and the target must not exist, each checked with a SIZE request; failing checks
        /// throw. Only the RENAME request itself maps failure to false. Example: with
        /// CurrentDirectory "/in/", renaming "a.txt" to "b.txt" checks "/in/a.txt" and "/in/b.txt"
        /// and sends RenameTo "/in/b.txt".
        /// </summary>
        public bool FtpRename(string sourceFilename, string newName)
        {
            string path = GetFullPath(sourceFilename);
            if (!IsFtpFileExists(path))
                throw new FileNotFoundException("File " + path + " not found");

            string newPath = GetFullPath(newName);
            if (newPath == path)
                throw new ApplicationException("Source and target are the same");

            if (IsFtpFileExists(newPath))
                throw new ApplicationException("Target file " + newPath + " already exists");

            string URI = Hostname + path; //source
            FtpWebRequest r = GetRequest(URI);
            r.Method = WebRequestMethods.Ftp.Rename;
            r.RenameTo = newPath;//target

            try
            {
                GetStringResponse(r);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// DirPath is always taken as a path from the root through AdjustDir, unlike the file
        /// operations, which resolve bare names against CurrentDirectory. A failing MKD returns
        /// false; other errors are traced and rethrown.
        /// </summary>
        public bool FtpCreateDirectory(string DirPath)
        {
            using (TraceSystem ts = new TraceSystem("dirpath = " + DirPath))
            {
                try
                {
                    string target = Hostname + AdjustDir(DirPath);

                    FtpWebRequest r = GetRequest(target);
                    r.Method = WebRequestMethods.Ftp.MakeDirectory;
                    try
                    {
                        GetStringResponse(r);
                    }
                    catch (Exception)
                    {
                        return false;
                    }

                    return true;
                }
                catch (Exception ex)
                {
                    ts.WriteLine(ex.Message, System.Diagnostics.TraceLevel.Error);
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Empties a remote folder depth-first without removing the folder itself. Files go first,
        /// then each subfolder is emptied recursively and removed. Every failure is traced as a
        /// warning and makes the result false, but the walk continues, so as much as possible is
        /// deleted. Example: a folder with one undeletable file and one empty subfolder still loses
        /// the subfolder and returns false.
        /// </summary>
        private bool _DeleteDirAndFiles(string DirPath)
        {
            using (TraceSystem ts = new TraceSystem("DirPath = " + DirPath))
            {
                bool _result = true;

                try
                {
                    FtpDirectory dir = ListDirectoryDetail(DirPath);
                    List<FtpFileInfo> _files = dir.GetFiles();
                    foreach (FtpFileInfo ff in _files)
                    {
                        try
                        {
                            // The result only moves from true to false; a successful delete keeps
                            // the current value.
                            _result = (FtpDeleteFile(ff.FullName)) ? _result : false;
                        }
                        catch (Exception ex)
                        {
                            ts.WriteLine(ex.Message, System.Diagnostics.TraceLevel.Warning);
                            _result = false;
                        }
                    }

                    List<FtpDirectory> subdirs = dir.GetDirectories();
                    foreach (FtpDirectory subDir in subdirs)
                    {
                        _result = (_DeleteDirAndFiles(subDir.FullName)) ? _result : false;
                        _result = (FtpDeleteEmptyDirectory(subDir.FullName)) ? _result : false;
                    }
                }
                catch (Exception ex)
                {
                    ts.WriteLine(ex.Message, System.Diagnostics.TraceLevel.Warning);
                    _result = false;
                }
                return _result;
            }
        }

        /// <summary>
        /// With Force, the contents are cleared first; without it, only the RMD is tried, and a
        /// non-empty folder then normally fails. The result is false if any step failed.
        /// </summary>
        public bool FtpDeleteDirectory(string DirPath, bool Force)
        {
            using (TraceSystem ts = new TraceSystem("dirpath = " + DirPath))
            {
                try
                {
                    string target = Hostname + AdjustDir(DirPath);

                    bool _result = true;
                    if (Force)
                        _result = (_DeleteDirAndFiles(DirPath)) ? _result : false;
                    
                    _result = (FtpDeleteEmptyDirectory(DirPath)) ? _result : false;

                    return _result;
                }
                catch (Exception ex)
                {
                    ts.WriteLine(ex.Message, System.Diagnostics.TraceLevel.Error);
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Mirrors a local folder onto FtpPath in four passes: upload local files missing remotely,
        /// optionally delete remote files missing locally, create and recurse into subfolders, then
        /// optionally delete remote subfolders missing locally. True means an upload, creation or
        /// deletion was attempted, or a subfolder call returned true; it does not mean they
        /// succeeded. Errors are traced and never thrown.
        /// </summary>
        public bool UploadWholeDir(string LocalDir, string FtpPath, string SkipDirNameKeys, string SkipFileNameKeys, double SkipFileSize, bool DeleteRemote)
        {
            using (TraceSystem ts = new TraceSystem("LocalDir=" + LocalDir + ", FtpPath=" + FtpPath + ", SkipDirNameKeys=" 
                + SkipDirNameKeys + ", SkipfileNameKeys=" + SkipFileNameKeys + ", DeleteRemote=" + DeleteRemote))
            {
                bool _result = false;
                FtpDirectory ftpDir = null;

                List<FtpFileInfo> ftpFiles = null;
                List<FtpDirectory> ftpDirs = null;
                FtpFileInfo ftpFile = null;
                FtpDirectory ftpDir1 = null;
                string target = "";

                FileInfo[] fileInfos = null;
                FileInfo fileInfo = null;
                DirectoryInfo[] dirInfos = null;
                DirectoryInfo dirInfo = null;
                DirectoryInfo _di = null;

                string[] nameKeys = null;
                string[] nameKeys2 = null;

                double sz = 0;

                try
                {
                    _di = new DirectoryInfo(LocalDir);
                    if (!_di.Exists)
                        throw new Exception("the local dir doesn't exist");

                    // Skip keys are '|'-separated lists; a null or empty string leaves the array
                    // null, and it is passed to CheckIfNameContainsKeys as is. Example: "bin|obj"
                    // gives ["bin", "obj"].
                    if (SkipDirNameKeys != null && SkipDirNameKeys.Length > 0)
                        nameKeys = SkipDirNameKeys.Split('|');
                    if (SkipFileNameKeys != null && SkipFileNameKeys.Length > 0)
                        nameKeys2 = SkipFileNameKeys.Split('|');

                    // A folder whose own name matches a skip key is left untouched and reports
                    // true; the parent's recursive call relies on this to skip it.
                    if (FileSystem.CheckIfNameContainsKeys(_di.Name, nameKeys))
                        return true;

                    // Creating the remote root counts as a change, even though the result of
                    // FtpCreateDirectory is ignored.
                    if (!IsFtpDirExisting(FtpPath))
                    {
                        FtpCreateDirectory(FtpPath);
                        _result = true;
                    }

                    // The remote listing is taken once before uploading, so files uploaded in this
                    // pass are not in ftpFiles.
                    ftpDir = ListDirectoryDetail(FtpPath);
                    ftpFiles = ftpDir.GetFiles();

                    fileInfos = _di.GetFiles();
                    ftpFile = null;
                    foreach (FileInfo fi in fileInfos)
                    {
                        try
                        {
                            if (FileSystem.CheckIfNameContainsKeys(fi.Name, nameKeys2))
                                continue;
                            // The size limit is in MiB: a 5,242,880-byte file gives 5.0 and is
                            // skipped only when SkipFileSize is below 5. A zero or negative limit
                            // disables the check.
                            if (SkipFileSize > 0 && (sz = fi.Length / (1024.0 * 1024)) > SkipFileSize)
                                continue;

                            ts.WriteLine("check local file: " + fi.FullName, System.Diagnostics.TraceLevel.Verbose);
                            // A local file counts as already present when
                            // FtpFileInfo.IsSameAsFileInfo accepts some remote entry. Any
                            // exception in this block is treated as no match, which leads to an
                            // upload.
                            ftpFile = ftpFiles.Find(obj => obj.IsSameAsFileInfo(fi));
                        }
                        catch (Exception ex)
                        {
                            ts.WriteLine(ex.Message, System.Diagnostics.TraceLevel.Info);
                            ftpFile = null;
                        }

                        if (ftpFile == null)
                        {
                            // Joins with a single "/": both "/site" and "/site/" with "a.txt" give
                            // "/site/a.txt".
                            if (!FtpPath.EndsWith("/"))
                                target = FtpPath + "/" + fi.Name;
                            else
                                target = FtpPath + fi.Name;
                            try
                            {
                                // Set before the upload, so an attempted upload counts as a change
                                // even when it throws.
                                _result = true;
                                UploadFile(fi, target);
                            }
                            catch (Exception ex)
                            {
                                ts.WriteLine(ex.Message, System.Diagnostics.TraceLevel.Error);
                            }
                        }
                    }

                    if (DeleteRemote)
                    {
                        // The folder is listed again, so this pass works on its contents after the
                        // uploads.
                        ftpDir = ListDirectoryDetail(FtpPath);
                        ftpFiles = ftpDir.GetFiles();
                        fileInfo = null;
                        foreach (FtpFileInfo ffi in ftpFiles)
                        {
                            try
                            {
                                if (FileSystem.CheckIfNameContainsKeys(ffi.Filename, nameKeys2))
                                    continue;
                                if (SkipFileSize > 0 && (sz = ffi.Size / (1024.0 * 1024)) > SkipFileSize)
                                    continue;

                                ts.WriteLine("check remote file: " + ffi.FullName, System.Diagnostics.TraceLevel.Verbose);
                                // First throws InvalidOperationException when no local name
                                // matches case-insensitively; the catch turns that into null,
                                // which marks the remote file for deletion. Remote files matching
                                // skip keys or over the size limit are never deleted.
                                fileInfo = fileInfos.First<FileInfo>(obj => (obj.Name.ToLower() == ffi.Filename.ToLower()));
                            }
                            catch (Exception ex)
                            {
                                ts.WriteLine(ex.Message, System.Diagnostics.TraceLevel.Info);
                                fileInfo = null;
                            }

                            if (fileInfo == null)
                            {
                                try
                                {
                                    _result = true;
                                    FtpDeleteFile(ffi.FullName);
                                }
                                catch (Exception ex)
                                {
                                    ts.WriteLine(ex.Message, System.Diagnostics.TraceLevel.Error);
                                }
                            }
                        }
                    }

                    dirInfos = _di.GetDirectories();

                    // A fresh listing supplies the remote subfolders after the file passes.
                    ftpDir = ListDirectoryDetail(FtpPath);
                    ftpDirs = ftpDir.GetDirectories();

                    foreach (DirectoryInfo di in dirInfos)
                    {
                        try
                        {
                            ts.WriteLine("check local dir: " + di.Name, System.Diagnostics.TraceLevel.Verbose);
                            // Subfolder names are compared case-insensitively; List.Find returns
                            // null on no match instead of throwing.
                            ftpDir1 = ftpDirs.Find(obj => obj.Name.ToLower() == di.Name.ToLower());
                        }
                        catch (Exception ex)
                        {
                            ts.WriteLine(ex.Message, System.Diagnostics.TraceLevel.Info);
                            ftpDir1 = null;
                        }

                        if (!FtpPath.EndsWith("/"))
                            target = FtpPath + "/" + di.Name;
                        else
                            target = FtpPath + di.Name;

                        // A skipped subfolder gets no remote folder; the recursive call skips it.
                        if (ftpDir1 == null && !FileSystem.CheckIfNameContainsKeys(di.Name, nameKeys))
                        {                                
                            try
                            {
                                _result = true;
                                FtpCreateDirectory(target);
                            }
                            catch (Exception ex)
                            {
                                ts.WriteLine(ex.Message, System.Diagnostics.TraceLevel.Error);
                            }
                        }

                        try
                        {
                            // Every local subfolder is recursed into, including skipped ones,
                            // whose call returns true at once. A true from any child makes this
                            // call true; a false leaves the current value.
                            _result = (UploadWholeDir(di.FullName, target, SkipDirNameKeys, SkipFileNameKeys, SkipFileSize, DeleteRemote)) ? true : _result;
                        }
                        catch (Exception ex)
                        {
                            ts.WriteLine(ex.Message, System.Diagnostics.TraceLevel.Error);
                        }
                    }

                    if (DeleteRemote)
                    {
                        ftpDir = ListDirectoryDetail(FtpPath);
                        ftpDirs = ftpDir.GetDirectories();
                        fileInfo = null;
                        foreach (FtpDirectory ffd in ftpDirs)
                        {
                            try
                            {
                                if (FileSystem.CheckIfNameContainsKeys(ffd.Name, nameKeys))
                                    continue;

                                ts.WriteLine("check remote dir: " + ffd.FullName, System.Diagnostics.TraceLevel.Verbose);
                                // As with files, First throws when nothing matches, and the catch
                                // turns that into null, which marks the remote subfolder for
                                // removal.
                                dirInfo = dirInfos.First<DirectoryInfo>(obj => (obj.Name.ToLower() == ffd.Name.ToLower()));
                            }
                            catch (Exception ex)
                            {
                                ts.WriteLine(ex.Message, System.Diagnostics.TraceLevel.Info);
                                dirInfo = null;
                            }

                            if (dirInfo == null)
                            {
                                try
                                {
                                    _result = true;
                                    // Forced deletion removes the remote subfolder together with
                                    // everything inside it.
                                    FtpDeleteDirectory(ffd.FullName, true);
                                }
                                catch (Exception ex)
                                {
                                    ts.WriteLine(ex.Message, System.Diagnostics.TraceLevel.Error);
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failure outside the per-item handling ends the remaining passes and is
                    // only traced; the result gathered so far is returned.
                    ts.WriteLine(ex.Message, System.Diagnostics.TraceLevel.Error);
                }
                return _result;
            }
        }

        /// <summary>
        /// Works like UploadWholeDir in the other direction: it downloads remote files missing
        /// locally, optionally deletes local files absent remotely, creates and recurses into
        /// remote subfolders, then optionally deletes local subfolders absent remotely. Presence is
        /// judged by case-insensitive name only, so a changed remote file whose name already exists
        /// locally is not fetched again. Returns true when anything was attempted; errors are
        /// traced, not thrown.
        /// </summary>
        public bool DownloadWholeDir(string FtpPath, string LocalDir, string SkipDirNameKeys, string SkipFileNameKeys, double SkipFileSize, bool DeleteLocal)
        {
            using (TraceSystem ts = new TraceSystem("LocalDir=" + LocalDir + ", FtpPath=" + FtpPath + ", SkipDirNameKeys=" + SkipDirNameKeys 
                + ", SkipfileNameKeys=" + SkipFileNameKeys + ", DeleteLocal=" + DeleteLocal))
            {
                bool _result = false;
                FtpDirectory ftpDir = null;

                List<FtpFileInfo> ftpFiles = null;
                List<FtpDirectory> ftpDirs = null;
                FtpFileInfo ftpFile = null;
                FtpDirectory ftpDir1 = null;
                string target = "";

                FileInfo[] fileInfos = null;
                FileInfo fileInfo = null;
                DirectoryInfo[] dirInfos = null;
                DirectoryInfo dirInfo = null;
                DirectoryInfo _di = null;

                string[] nameKeys = null;
                string[] nameKeys2 = null;

                double sz = 0;

                try
                {
                    _di = new DirectoryInfo(LocalDir);

                    // A missing remote folder throws into the outer catch, so the call returns
                    // false without touching local files.
                    if (!IsFtpDirExisting(FtpPath))
                        throw new Exception("the FTP dir doesn't exist");

                    if (SkipDirNameKeys != null && SkipDirNameKeys.Length > 0)
                        nameKeys = SkipDirNameKeys.Split('|');
                    if (SkipFileNameKeys != null && SkipFileNameKeys.Length > 0)
                        nameKeys2 = SkipFileNameKeys.Split('|');

                    ftpDir = ListDirectoryDetail(FtpPath);

                    // The skip check uses the folder name FtpDirectory parsed, so it runs only
                    // after the existence probe and one listing request.
                    if (FileSystem.CheckIfNameContainsKeys(ftpDir.Name, nameKeys))
                        return true;

                    // Creating the local root counts as a change.
                    if (!_di.Exists)
                    {
                        _di.Create();
                        _result = true;
                    }

                    ftpFiles = ftpDir.GetFiles();

                    fileInfos = _di.GetFiles();
                    fileInfo = null;
                    foreach (FtpFileInfo ffi in ftpFiles)
                    {
                        try
                        {
                            if (FileSystem.CheckIfNameContainsKeys(ffi.Filename, nameKeys2))
                                continue;
                            if (SkipFileSize > 0 && (sz = ffi.Size / (1024.0 * 1024)) > SkipFileSize)
                                continue;

                            ts.WriteLine("check FTP file: " + ffi.FullName, System.Diagnostics.TraceLevel.Verbose);
                            fileInfo = fileInfos.First<FileInfo>(obj => (obj.Name.ToLower() == ffi.Filename.ToLower()));
                        }
                        catch (Exception ex)
                        {
                            ts.WriteLine(ex.Message, System.Diagnostics.TraceLevel.Info);
                            fileInfo = null;
                        }

                        if (fileInfo == null)
                        {
                            // Remote names become local paths, so names that are empty, "." or
                            // "..", or that contain characters from Path.GetInvalidFileNameChars,
                            // are skipped with a warning.
                            if (!IsLocalName(ffi.Filename))
                            {
                                ts.WriteLine("skip FTP file with invalid local name: " + ffi.FullName, System.Diagnostics.TraceLevel.Warning);
                                continue;
                            }

                            // Joined with a backslash; overwrite is permitted because no local
                            // file of that name was found.
                            target = LocalDir + "\\" + ffi.Filename;
                            try
                            {
                                _result = true;
                                Download(ffi, target, true);
                            }
                            catch (Exception ex)
                            {
                                ts.WriteLine(ex.Message, System.Diagnostics.TraceLevel.Error);
                            }
                        }
                    }

                    if (DeleteLocal)
                    {
                        // The local folder is read again, so files downloaded above count as
                        // present. A local file is deleted only when no remote entry has the same
                        // name. The remote list is unfiltered, so a remote file that was skipped
                        // still protects its local copy.
                        _di = new DirectoryInfo(LocalDir);
                        fileInfos = _di.GetFiles();
                        ftpFile = null;
                        foreach (FileInfo fi in fileInfos)
                        {
                            try
                            {
                                if (FileSystem.CheckIfNameContainsKeys(fi.Name, nameKeys2))
                                    continue;
                                if (SkipFileSize > 0 && (sz = fi.Length / (1024.0 * 1024)) > SkipFileSize)
                                    continue;

                                ts.WriteLine("check local file: " + fi.Name, System.Diagnostics.TraceLevel.Verbose);
                                ftpFile = ftpFiles.Find(obj => (obj.Filename.ToLower() == fi.Name.ToLower()));
                            }
                            catch (Exception ex)
                            {
                                ts.WriteLine(ex.Message, System.Diagnostics.TraceLevel.Info);
                                ftpFile = null;
                            }

                            if (ftpFile == null)
                            {
                                try
                                {
                                    _result = true;
                                    File.Delete(fi.FullName);
                                }
                                catch (Exception ex)
                                {
                                    ts.WriteLine(ex.Message, System.Diagnostics.TraceLevel.Error);
                                }
                            }
                        }
                    }

                    ftpDirs = ftpDir.GetDirectories();

                    _di = new DirectoryInfo(LocalDir);
                    dirInfos = _di.GetDirectories();

                    dirInfo = null;
                    foreach (FtpDirectory ffd in ftpDirs)
                    {
                        try
                        {
                            ts.WriteLine("check ftp dir: " + ffd.Name, System.Diagnostics.TraceLevel.Verbose);
                            // First throws when no local folder matches case-insensitively, and
                            // the catch turns that into null.
                            dirInfo = dirInfos.First<DirectoryInfo>(obj => (obj.Name.ToLower() == ffd.Name.ToLower()));
                        }
                        catch (Exception ex)
                        {
                            ts.WriteLine(ex.Message, System.Diagnostics.TraceLevel.Info);
                            dirInfo = null;
                        }

                        // This check runs after matching; an invalid name skips both folder
                        // creation and recursion.
                        if (!IsLocalName(ffd.Name))
                        {
                            ts.WriteLine("skip FTP dir with invalid local name: " + ffd.FullName, System.Diagnostics.TraceLevel.Warning);
                            continue;
                        }

                        target = LocalDir + "\\" + ffd.Name;
                        // A skipped subfolder gets no local folder; the recursive call skips it.
                        if (dirInfo == null && !FileSystem.CheckIfNameContainsKeys(ffd.Name, nameKeys))
                        {
                            try
                            {
                                _result = true;
                                Directory.CreateDirectory(target);
                            }
                            catch (Exception ex)
                            {
                                ts.WriteLine(ex.Message, System.Diagnostics.TraceLevel.Error);
                            }
                        }

                        try
                        {
                            // Skipped subfolders still cost an existence probe and a listing
                            // before the child returns true. A true from any child makes this call
                            // true.
                            _result = (DownloadWholeDir(ffd.FullName, target, SkipDirNameKeys, SkipFileNameKeys, SkipFileSize, DeleteLocal)) ? true : _result;
                        }
                        catch (Exception ex)
                        {
                            ts.WriteLine(ex.Message, System.Diagnostics.TraceLevel.Error);
                        }
                    }

                    if (DeleteLocal)
                    {
                        _di = new DirectoryInfo(LocalDir);
                        dirInfos = _di.GetDirectories();
                        ftpDir1 = null;
                        foreach (DirectoryInfo di in dirInfos)
                        {
                            try
                            {
                                if (FileSystem.CheckIfNameContainsKeys(di.Name, nameKeys))
                                    continue;

                                ts.WriteLine("check local dir: " + di.Name, System.Diagnostics.TraceLevel.Verbose);
                                ftpDir1 = ftpDirs.Find(obj => (obj.Name.ToLower() == di.Name.ToLower()));
                            }
                            catch (Exception ex)
                            {
                                ts.WriteLine(ex.Message, System.Diagnostics.TraceLevel.Info);
                                ftpDir1 = null;
                            }

                            if (ftpDir1 == null)
                            {
                                try
                                {
                                    _result = true;
                                    // Local subfolders with no remote counterpart by name, and not
                                    // matching skip keys, are removed through
                                    // FileSystem.DeleteFolderByDosCommand.
                                    FileSystem.DeleteFolderByDosCommand(di.FullName);
                                }
                                catch (Exception ex)
                                {
                                    ts.WriteLine(ex.Message, System.Diagnostics.TraceLevel.Error);
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    ts.WriteLine(ex.Message, System.Diagnostics.TraceLevel.Error);
                }
                return _result;
            }
        }

        /// <summary>
        /// Each operation gets a new request with credentials attached. With KeepAlive false, the
        /// control connection closes after the request, so every call logs in afresh.
        /// </summary>
        private FtpWebRequest GetRequest(string URI)
        {
            FtpWebRequest result = (FtpWebRequest)FtpWebRequest.Create(URI);
            result.Credentials = GetCredentials();
            result.KeepAlive = false;

            return result;
        }

        /// <summary>
        /// Accepts a name only if it can be a single entry directly inside a local folder: not
        /// empty, not "." or "..", and free of the characters Path.GetInvalidFileNameChars reports.
        /// Example: "data.txt" passes; ".." fails, and on Windows so does "a:b".
        /// </summary>
        private static bool IsLocalName(string name)
        {
            return !string.IsNullOrEmpty(name) && name != "." && name != ".."
                && name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0;
        }

        /// <summary>
        /// Built from the properties, so an empty Username becomes anonymous while Password is
        /// passed as stored.
        /// </summary>
        private ICredentials GetCredentials()
        {
            return new NetworkCredential(Username, Password);
        }

        /// <summary>
        /// A name containing "/" becomes a path from the root; any other name is placed under
        /// CurrentDirectory. Example: with CurrentDirectory "/data/", "b.txt" gives "/data/b.txt"
        /// and "a/b.txt" gives "/a/b.txt".
        /// </summary>
        private string GetFullPath(string file)
        {
            if (file.Contains("/")) //path
                return AdjustDir(file);
            else
                return CurrentDirectory + file;
        }

        /// <summary>
        /// Adds a leading "/" when it is missing: "pub/x" becomes "/pub/x" and "/pub/x" is
        /// unchanged. CurrentDirectory is not consulted.
        /// </summary>
        private string AdjustDir(string path)
        {
            string _str = (path.StartsWith("/")) ? "" : "/";
            _str += path;
            return _str;
        }

        private string GetDirectory(string directory)
        {
            using (TraceSystem ts = new TraceSystem("dirctory = " + directory))
            {
                string URI;
                if (directory == "")
                {
                    URI = Hostname + CurrentDirectory;
                    _lastDirectory = CurrentDirectory;
                }
                else
                {
                    URI = Hostname + GetFullPath(directory);
                    _lastDirectory = GetFullPath(directory);
                }

                if (_lastDirectory != "" && !_lastDirectory.EndsWith("/"))
                    _lastDirectory += "/";

                if (URI != "" && !URI.EndsWith("/"))
                    URI += "/";

                ts.WriteLine("return URI = " + URI, System.Diagnostics.TraceLevel.Verbose);
                return URI;
            }
        }

        /// <summary>
        /// Sends the request and reads the whole reply body as text. Errors from GetResponse, such
        /// as a WebException for a refused command, propagate to the caller, and many methods here
        /// turn them into false.
        /// </summary>
        private string GetStringResponse(FtpWebRequest ftp)
        {
            //Get the result, streaming to a string
            string result = "";
            using (FtpWebResponse response = (FtpWebResponse)ftp.GetResponse())
            {
                long size = response.ContentLength;
                using (Stream datastream = response.GetResponseStream())
                {
                    using (StreamReader sr = new StreamReader(datastream))
                    {
                        result = sr.ReadToEnd();
                        sr.Close();
                    }
                    datastream.Close();
                }

                response.Close();
            }

            return result;
        }

        /// <summary>
        /// Returns the response's ContentLength, which for a SIZE request carries the file size.
        /// </summary>
        private long GetSize(FtpWebRequest ftp)
        {
            long size;
            using (FtpWebResponse response = (FtpWebResponse)ftp.GetResponse())
            {
                size = response.ContentLength;
                response.Close();
            }
            return size;
        }

        public string Hostname
        {
            get
            {
                if (_hostname.StartsWith("ftp://"))
                    return _hostname;
                else
                    return ("ftp://" + _hostname);
            }
            set { _hostname = value; }
        }

        public string Username
        {
            // Only an empty string becomes anonymous; a value that was never set stays null.
            get { if (_username == "") return "anonymous"; else return _username; }
            set { _username = value; }
        }

        public string Password
        {
            get { return _password; }
            set { _password = value; }
        }

        public string CurrentDirectory
        {
            // Always ends with "/" when read, so callers can append a bare name: a stored "/data"
            // reads as "/data/".
            get { return _currentDirectory + ((_currentDirectory.EndsWith("/")) ? "" : "/"); }
            set
            {
                // Only paths from the root are accepted: "data" throws, while "/data" is stored as
                // given.
                if (!value.StartsWith("/"))
                    throw new ApplicationException("Directory should start with /");

                _currentDirectory = value;
            }
        }

        private string _hostname;
        private string _username;
        private string _password;
        /// <summary>
        /// Instance state written by GetDirectory and read by ListDirectoryDetail, so it holds
        /// whichever folder was resolved last.
        /// </summary>
        private string _lastDirectory = "";
        /// <summary>
        /// Starts at the server root.
        /// </summary>
        private string _currentDirectory = "/";
    }
}
