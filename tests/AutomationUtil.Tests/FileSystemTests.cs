/*
 * Covers local folders only: FileSystem's sync rules, how FtpDirectory parses listing text, and
 * UrlAgent on the local machine and on a share path. Trees are built with FtpTests.LocalTree, so
 * these tests need no FTP server.
 */
using System;
using System.IO;
using System.Linq;
using AutomationUtil;
using Xunit;

namespace AutomationUtil.Tests
{
    /// <summary>
    /// Local folders: FileSystem's sync rules, the FTP listing forms, and UrlAgent on (localhost)
    /// and on a \\host\share path.
    /// </summary>
    public class FileSystemTests
    {
        [Fact]
        public void SyncWithSourceDirCopiesSkipsAndDeletes()
        {
            // Compared with dest, a.txt differs in content, old.txt and gone exist only in dest,
            // and sub is missing, so both calls find work.
            string src = FtpTests.LocalTree("a.txt", "a", "b.tmp", "b", "big.bin", new string('x', 2 * 1024 * 1024), "git/x.txt", "x", "sub/c.txt", "c");
            string dest = FtpTests.LocalTree("old.txt", "o", "gone/z.txt", "z", "a.txt", "stale");

            Assert.True(FileSystem.CheckIfDirDifferent(src, dest, "svn;git", ".tmp"));
            // With a 1 MB limit, the 2 MB big.bin is skipped, as are b.tmp by file key and git by
            // folder key. The delete pass removes old.txt and gone.
            Assert.True(FileSystem.SyncWithSourceDir(src, dest, "svn;git", ".tmp", 1, true));

            Assert.Equal(new[] { "a.txt" }, Directory.GetFiles(dest).Select(Path.GetFileName).ToArray());
            Assert.Equal("a", File.ReadAllText(Path.Combine(dest, "a.txt")));
            Assert.Equal(new[] { "sub" }, Directory.GetDirectories(dest).Select(Path.GetFileName).ToArray());
            // A second sync, written with '|' separators, finds nothing to do.
            Assert.False(FileSystem.SyncWithSourceDir(src, dest, "svn|git", ".tmp", 1, true));
            // CheckIfDirDifferent has no size limit, so big.bin, which was never copied, counts as
            // a difference unless the key "big" skips it.
            Assert.False(FileSystem.CheckIfDirDifferent(src, dest, "git", ".tmp|big"));
            Assert.True(FileSystem.CheckIfDirDifferent(src, dest, "git", ".tmp"));
        }

        [Fact]
        public void NameKeysMatchAnyNonEmptyKey()
        {
            Assert.True(FileSystem.CheckIfNameContainsKeys("build.svn", new[] { "git", "svn" }));
            Assert.False(FileSystem.CheckIfNameContainsKeys("build", new[] { "", null }));
            Assert.False(FileSystem.CheckIfNameContainsKeys("build", null));
        }

        [Fact]
        public void FtpListingsInUnixAndDosForm()
        {
            // Names with spaces are kept whole and the "." entry is dropped, which the Single
            // calls rely on. The DOS form marks folders with <DIR>.
            string unix = "drwxr-xr-x   2 owner group  4096 Dec 14 19:45 sub dir\r\n-rw-r--r--   1 owner group  123 Jan  3  2025 a file.txt\r\ndrwxr-xr-x 2 o g 0 Dec 14 19:45 .";
            string dos = "12-14-26  07:45PM       <DIR>          logs\r\n12-14-26  07:46AM                  456 b.txt";

            FtpDirectory u = new FtpDirectory("/base", unix, "/base/");
            // FullName joins the given prefix and the entry name, so "/base/" gives "/base/sub
            // dir" and "/" gives "/logs".
            FtpDirectory d = new FtpDirectory("", dos, "/");

            Assert.Equal("base", u.Name);
            Assert.Equal("/base/sub dir", u.GetDirectories().Single().FullName);
            Assert.Equal("sub dir", u.GetDirectories().Single().Name);
            Assert.Equal("/base/a file.txt", u.GetFiles().Single().FullName);
            Assert.Equal(123, u.GetFiles().Single().Size);
            Assert.Equal("/logs", d.GetDirectories().Single().FullName);
            Assert.Equal(456, d.GetFiles().Single().Size);
            string local = FtpTests.LocalTree("B.TXT", new string('x', 456), "c.txt", "x");
            // A local file with the listed size and a name differing only in case counts as the
            // same. A file with another name and size does not.
            Assert.True(d.GetFiles().Single().IsSameAsFileInfo(new FileInfo(Path.Combine(local, "B.TXT"))));
            Assert.False(d.GetFiles().Single().IsSameAsFileInfo(new FileInfo(Path.Combine(local, "c.txt"))));
        }

        [Fact]
        public void UrlAgentOnLocalhostAndOnAShare()
        {
            string root = FtpTests.LocalTree("a.txt", "a");
            UrlAgent local = new UrlAgent("(localhost)", "", "");
            // The temp root starts with '/', so flipping the slashes and adding one backslash
            // gives a path that starts with two backslashes. UrlAgent treats that path as a
            // network share.
            UrlAgent share = new UrlAgent("\\" + root.Replace('/', '\\') + "\\", "user", "pw");

            Assert.Equal(UrlAccessProtocol.Local, local.AccessProtocol);
            Assert.Equal(UrlAccessProtocol.NetworkDrive, share.AccessProtocol);
            Assert.Equal("\\" + root.Replace('/', '\\') + "\\logs\\x.txt", share.GetFullUrlPath("\\logs\\x.txt"));
            // A leading backslash on the relative path makes no difference.
            Assert.Equal(share.GetFullUrlPath("logs\\x.txt"), share.GetFullUrlPath("\\logs\\x.txt"));
            Assert.True(share.CreateDirectory("logs"));
            Assert.True(share.CopyFile(Path.Combine(root, "a.txt"), "logs\\b.txt"));
            // Copying onto a file that already exists fails.
            Assert.False(share.CopyFile(Path.Combine(root, "a.txt"), "logs\\b.txt"));
            Assert.True(share.RenameFile("logs\\b.txt", "logs\\c.txt"));
            Assert.Equal(new[] { "c.txt" }, share.GetDirInfo("logs").GetFiles().Select(f => f.Name).ToArray());
            string copy = FtpTests.LocalTree();
            Assert.True(share.SyncMyDirToOther("logs", copy, "", "", 0, true));
            Assert.True(local.SyncOtherToMyDir(copy, Path.Combine(root, "mirror"), "", "", 0, false));
            Assert.True(File.Exists(Path.Combine(root, "mirror", "c.txt")));
            Assert.True(share.DeleteFile("logs\\c.txt"));
            Assert.True(local.DeleteDir(Path.Combine(root, "mirror")));
            Assert.False(Directory.Exists(Path.Combine(root, "mirror")));
            Assert.Equal("logs\\", share.AppendDirSeparator("logs"));
        }
    }
}
