/*
 * Runs a copied InfoCollect program as its own process through TestHost, in a work folder holding
 * HOST_LIST and PATH_LIST. The program writes its zips, working folders and LOG under the -logpath
 * folder, in a subfolder named for today. Each test places files on the local SSH server, then
 * checks which paths were gathered, how the zip entries are named, and the exit code.
 */
using System;
using System.IO;
using System.Linq;
using Ionic.Zip;
using Xunit;

namespace InfoCollect.Tests
{
    /// <summary>
    /// InfoCollect run from its Main as a process against the local sshd.
    /// </summary>
    public class CollectTests
    {
        private static string[] ZipEntries(string zipPath)
        {
            using (ZipFile zip = ZipFile.Read(zipPath))
            {
                // Returns only file entries, sorted, so comparisons depend on neither zip order
                // nor directory entries.
                return zip.Entries.Where(e => !e.IsDirectory).Select(e => e.FileName).OrderBy(n => n).ToArray();
            }
        }

        private static string Day
        {
            // Builds the daily subfolder name the program is expected to write into.
            get { return DateTime.Now.ToString("yyyyMMdd"); }
        }

        [Fact]
        public void CollectsAHostGivenWithDashSIntoAZip()
        {
            string remote = TestHost.NewRemoteDir("a.log", "alpha", "b.log", "beta", "sub/c.log", "gamma", "sub/d:e,f.log", "odd");
            string work = TestHost.NewLocalDir();
            // The remote folder is listed with a trailing slash, so everything beneath it is
            // collected.
            File.WriteAllText(Path.Combine(work, "PATH_LIST"), remote + "/\n");

            // -s names the host directly, and -f makes LOGS the zip name prefix instead of
            // InfoCollect.
            int code = TestHost.RunProgram(TestHost.ProgramCopy(TestHost.Password), work, "-logpath " + work + "/out -s 127.0.0.1 -f LOGS -dpath Test");

            Assert.Equal(0, code);
            string zip = Path.Combine(work, "out", Day, "LOGS_127.0.0.1.zip");
            // Entry names keep the remote path without its leading slash.
            string inside = remote.TrimStart('/') + "/";
            // The ':' and ',' in "d:e,f.log" are expected to become underscores in the entry name.
            Assert.Equal(new[] { inside + "a.log", inside + "b.log", inside + "sub/c.log", inside + "sub/d_e_f.log" }, ZipEntries(zip));
            // The working folder the files were gathered in is gone once the zip exists.
            Assert.False(Directory.Exists(Path.Combine(work, "out", Day, "LOGS_127.0.0.1")));
        }

        [Fact]
        public void CollectsFromHostListAndPathListEntries()
        {
            string remote = TestHost.NewRemoteDir("one/a.log", "alpha", "two/b.log", "beta", "three/c.log", "gamma", "four/d.log", "delta");
            string work = TestHost.NewLocalDir();
            // The text after ';' on a host or path line is an extra field. Paths given as a file
            // or a folder, with or without that field, are all collected.
            File.WriteAllText(Path.Combine(work, "HOST_LIST"), "127.0.0.1;site\n");
            File.WriteAllText(Path.Combine(work, "PATH_LIST"),
                remote + "/one/a.log\n" + remote + "/two/\n" + remote + "/three/;folder\n" + remote + "/four/d.log;file\n");

            int code = TestHost.RunProgram(TestHost.ProgramCopy(TestHost.Password), work, "-logpath " + work + "/out -dpath Test", "Windows_NT");

            Assert.Equal(0, code);
            string[] entries = ZipEntries(Path.Combine(work, "out", Day, "InfoCollect_127.0.0.1.zip"));
            string inside = remote.TrimStart('/') + "/";
            Assert.Contains(inside + "one/a.log", entries);
            Assert.Contains(inside + "two/b.log", entries);
            Assert.Contains(inside + "three/c.log", entries);
            Assert.Contains(inside + "four/d.log", entries);
        }

        [Fact]
        public void AHostThatFailsLeavesTheConfiguredPathsToTheNextHost()
        {
            string remote = TestHost.NewRemoteDir("a.log", "alpha");
            Directory.CreateDirectory(Path.Combine(remote, "empty"));
            string work = TestHost.NewLocalDir();
            File.WriteAllText(Path.Combine(work, "HOST_LIST"), "127.0.0.1\nlocalhost\n");
            File.WriteAllText(Path.Combine(work, "PATH_LIST"), remote + "/\n");
            // A plain file sits where the first host's working folder would go, so collection for
            // that host fails.
            Directory.CreateDirectory(Path.Combine(work, "out", Day));
            File.WriteAllText(Path.Combine(work, "out", Day, "InfoCollect_127.0.0.1"), "a file where the first host's folder goes");

            int code = TestHost.RunProgram(TestHost.ProgramCopy(TestHost.Password), work, "-logpath " + work + "/out -dpath Test");

            Assert.Equal(0, code);
            // The failed host leaves no zip. The second host still gets every path, and its empty
            // folder is stored as a directory entry.
            Assert.False(File.Exists(Path.Combine(work, "out", Day, "InfoCollect_127.0.0.1.zip")));
            using (ZipFile zip = ZipFile.Read(Path.Combine(work, "out", Day, "InfoCollect_localhost.zip")))
            {
                Assert.Contains(remote.TrimStart('/') + "/empty/", zip.EntryFileNames);
            }
        }

        [Fact]
        public void WrongPasswordLogsInNowhereAndExitsOne()
        {
            string work = TestHost.NewLocalDir();
            File.WriteAllText(Path.Combine(work, "PATH_LIST"), "/tmp/\n");

            // The program copy is built with a wrong password, so no host can log in.
            int code = TestHost.RunProgram(TestHost.ProgramCopy("not-the-password"), work, "-logpath " + work + "/out -s 127.0.0.1 -dpath Test");

            Assert.Equal(1, code);
            // Expects exit code 1 and the login failure text in LOG.
            Assert.Contains("登入檢查均失敗", File.ReadAllText(Path.Combine(work, "out", Day, "LOG")));
            Assert.False(File.Exists(Path.Combine(work, "out", Day, "InfoCollect_127.0.0.1.zip")));
        }

        [Fact]
        public void DateRangeAndFrequencyChooseTheDefaultPaths()
        {
            string work = TestHost.NewLocalDir();

            // -b takes a start:end range. LOG must name a DAILY_PATH_B folder for each day of the
            // range, both ends included, and none past the end. It must name no DAILY_PATH_A or
            // DEFAULT_PATH_13 entries.
            TestHost.RunProgram(TestHost.ProgramCopy(TestHost.Password), work, "-logpath " + work + "/out -s 127.0.0.1 -dpath Test -d 10 -b 20260101:20260102");

            string log = File.ReadAllText(Path.Combine(work, "out", Day, "LOG"));
            Assert.Contains(@"\DAILY_PATH_B\20260101", log);
            Assert.Contains(@"\DAILY_PATH_B\20260102", log);
            Assert.DoesNotContain(@"\DAILY_PATH_B\20260103", log);
            Assert.DoesNotContain(@"\DAILY_PATH_A\", log);
            Assert.DoesNotContain(@"\DEFAULT_PATH_13", log);
        }
    }
}
