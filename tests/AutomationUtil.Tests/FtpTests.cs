/*
 * Runs FtpClient and UrlAgent against a live FTP server, taking its address, user and password
 * from TEST_FTP_ variables with local defaults. Each test works in its own new top-level folder.
 * Several tests check results directly on disk under FtpRoot, which must therefore be the folder
 * the server serves.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AutomationUtil;
using Xunit;

namespace AutomationUtil.Tests
{
    /// <summary>
    /// FtpClient and UrlAgent against the local pyftpdlib that tests/run-tests.sh starts.
    /// </summary>
    public class FtpTests
    {
        private static readonly string Host = Environment.GetEnvironmentVariable("TEST_FTP_HOST") ?? "127.0.0.1:2121";
        private static readonly string User = Environment.GetEnvironmentVariable("TEST_FTP_USER") ?? "ftptest";
        private static readonly string Password = Environment.GetEnvironmentVariable("TEST_FTP_PASSWORD") ?? "";

        /// <summary>
        /// The path is TEST_RUN_DIR, or the temp folder when that is unset, plus "ftp", and it is
        /// read again on every use.
        /// </summary>
        private static string FtpRoot
        {
            get { return Path.Combine(Environment.GetEnvironmentVariable("TEST_RUN_DIR") ?? Path.GetTempPath(), "ftp"); }
        }

        private static string NewName()
        {
            // The name is a "t" followed by the first ten hex digits of a new GUID, so it is
            // unique per run and starts with a letter.
            return "t" + Guid.NewGuid().ToString("N").Substring(0, 10);
        }

        /// <summary>
        /// Takes path and content in pairs, so the argument count must be even. Folders inside the
        /// paths are created. With no arguments it returns a new, empty folder.
        /// </summary>
        internal static string LocalTree(params string[] files)
        {
            string dir = Path.Combine(Path.GetTempPath(), NewName());
            Directory.CreateDirectory(dir);
            for (int i = 0; i < files.Length; i += 2)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(dir, files[i])));
                File.WriteAllText(Path.Combine(dir, files[i]), files[i + 1]);
            }
            return dir;
        }

        [Fact]
        public void FileAndFolderOperations()
        {
            FtpClient ftp = new FtpClient(Host, User, Password);
            string dir = "/" + NewName();
            string local = LocalTree("up.txt", "12345");

            Assert.False(ftp.IsFtpDirExisting(dir));
            Assert.True(ftp.FtpCreateDirectory(dir));
            Assert.True(ftp.IsFtpDirExisting(dir));
            Assert.True(ftp.UploadFile(Path.Combine(local, "up.txt"), dir + "/up.txt"));
            Assert.True(ftp.IsFtpFileExists(dir + "/up.txt"));
            Assert.False(ftp.IsFtpFileExists(dir + "/none.txt"));
            // The five-character upload is five bytes on the server.
            Assert.Equal(5, ftp.GetFileSize(dir + "/up.txt"));
            Assert.True(ftp.FtpRename(dir + "/up.txt", dir + "/renamed.txt"));
            Assert.Equal(new List<string> { "renamed.txt" }, ftp.ListDirectory(dir));
            // The listing is the same with or without the leading slash.
            Assert.Equal(new List<string> { "renamed.txt" }, ftp.ListDirectory(dir.TrimStart('/')));
            // Uploading into folders that do not exist throws rather than creating them.
            Assert.ThrowsAny<Exception>(() => ftp.UploadFile(Path.Combine(local, "up.txt"), dir + "/no/such/up.txt"));
            FtpFileInfo listed = ftp.ListDirectoryDetail(dir).GetFiles().Single();
            Assert.Equal(5, listed.Size);
            Assert.True(ftp.Download(listed, Path.Combine(local, "down.txt"), false));
            Assert.Equal("12345", File.ReadAllText(Path.Combine(local, "down.txt")));
            // Downloading onto an existing file without overwrite throws ApplicationException.
            // With overwrite, the 16-character content is replaced by the 5-byte file.
            Assert.Throws<ApplicationException>(() => ftp.Download(listed, Path.Combine(local, "down.txt"), false));
            File.WriteAllText(Path.Combine(local, "down.txt"), "ABCDEFGHIJKLMNOP");
            Assert.True(ftp.Download(listed, Path.Combine(local, "down.txt"), true));
            Assert.Equal("12345", File.ReadAllText(Path.Combine(local, "down.txt")));
            // A folder that still holds a file cannot be removed as empty.
            Assert.False(ftp.FtpDeleteEmptyDirectory(dir));
            Assert.True(ftp.FtpDeleteFile(listed.FullName));
            Assert.True(ftp.FtpDeleteEmptyDirectory(dir));
        }

        [Fact]
        public void DeleteDirectoryWithForceEmptiesTheTree()
        {
            FtpClient ftp = new FtpClient(Host, User, Password);
            string dir = "/" + NewName();
            ftp.UploadWholeDir(LocalTree("a.txt", "a", "sub/b.txt", "b", "sub/deep/c.txt", "c"), dir, "", "", 0, false);

            // Without force, the non-empty tree stays. With force, all three levels go, which the
            // test checks on the server's disk.
            Assert.False(ftp.FtpDeleteDirectory(dir, false));
            Assert.True(ftp.FtpDeleteDirectory(dir, true));
            Assert.False(Directory.Exists(Path.Combine(FtpRoot, dir.TrimStart('/'))));
        }

        [Fact]
        public void UploadWholeDirSkipsKeysAndSizeAndDeletesWhatTheSourceLacks()
        {
            FtpClient ftp = new FtpClient(Host, User, Password);
            string dir = "/" + NewName();
            string local = LocalTree("keep.txt", "k", "skip.tmp", "s", "big.bin", new string('x', 2 * 1024 * 1024), "svn/x.txt", "x", "sub/y.txt", "y");
            // Old content is written straight into the server folder on disk so that the delete
            // pass has something to remove.
            Directory.CreateDirectory(Path.Combine(FtpRoot, dir.TrimStart('/'), "gone"));
            File.WriteAllText(Path.Combine(FtpRoot, dir.TrimStart('/'), "old.txt"), "old");

            // svn is skipped by folder key, skip.tmp by file key and big.bin by the 1 MB limit.
            // old.txt and gone are deleted.
            Assert.True(ftp.UploadWholeDir(local, dir, "svn|git", ".tmp", 1, true));

            string remote = Path.Combine(FtpRoot, dir.TrimStart('/'));
            Assert.Equal(new[] { "keep.txt" }, Directory.GetFiles(remote).Select(Path.GetFileName).ToArray());
            Assert.Equal(new[] { "sub" }, Directory.GetDirectories(remote).Select(Path.GetFileName).ToArray());
            Assert.Equal("y", File.ReadAllText(Path.Combine(remote, "sub", "y.txt")));
        }

        [Fact]
        public void DownloadWholeDirMirrorsTheServerFolder()
        {
            FtpClient ftp = new FtpClient(Host, User, Password);
            string dir = "/" + NewName();
            // Everything is uploaded unfiltered, so all the skipping in this test happens on the
            // download side.
            ftp.UploadWholeDir(LocalTree("a.txt", "a", "b.tmp", "b", "sub/c.txt", "c", "svn/d.txt", "d"), dir, "", "", 0, false);
            string local = LocalTree("extra.txt", "e");

            // svn is not created locally, b.tmp is not fetched, and extra.txt is deleted. A server
            // folder that does not exist gives false.
            Assert.True(ftp.DownloadWholeDir(dir, local, "svn", ".tmp", 0, true));
            Assert.False(Directory.Exists(Path.Combine(local, "svn")));

            Assert.Equal("a", File.ReadAllText(Path.Combine(local, "a.txt")));
            Assert.Equal("c", File.ReadAllText(Path.Combine(local, "sub", "c.txt")));
            Assert.False(File.Exists(Path.Combine(local, "b.tmp")));
            Assert.False(File.Exists(Path.Combine(local, "extra.txt")));
            Assert.False(ftp.DownloadWholeDir(dir + "/missing", local, "", "", 0, false));
        }

        [Fact]
        public void UrlAgentOverFtp()
        {
            // A plain host:port without a scheme is taken as FTP.
            UrlAgent agent = new UrlAgent(Host, User, Password);
            string dir = "/" + NewName();
            string local = LocalTree("a.txt", "a", "sub/b.txt", "bb");

            Assert.Equal(UrlAccessProtocol.FTP, agent.AccessProtocol);
            Assert.True(agent.CreateDirectory(dir));
            Assert.True(agent.IsDirExisting(dir));
            Assert.True(agent.SyncOtherToMyDir(local, dir, "", "", 0, false));
            Assert.True(agent.CopyFile(Path.Combine(local, "a.txt"), dir + "/c.txt"));
            Assert.True(agent.RenameFile(dir + "/c.txt", dir + "/d.txt"));
            Assert.True(agent.DeleteFile(dir + "/d.txt"));
            UrlDirectoryInfo info = agent.GetDirInfo(dir);
            // After the copy, rename and delete, only a.txt is left, and sub is the one folder.
            // Length is the file size, 1 byte for "a".
            Assert.Equal(new[] { "a.txt" }, info.GetFiles().Select(f => f.Name).ToArray());
            Assert.Single(info.GetDirectories());
            Assert.Equal(1, info.GetFiles().Single().Length);
            string back = LocalTree();
            // The folder is synced back into an empty local folder, so sub/b.txt must arrive with
            // its content.
            Assert.True(agent.SyncMyDirToOther(dir, back, "", "", 0, false));
            Assert.Equal("bb", File.ReadAllText(Path.Combine(back, "sub", "b.txt")));
            // FTP paths use '/', where the share agent uses '\'.
            Assert.Equal("logs/", agent.AppendDirSeparator("logs"));
            // DeleteDir removes a folder even while it still holds files.
            Assert.True(agent.DeleteDir(dir));
            Assert.False(agent.IsDirExisting(dir));
        }
    }
}
