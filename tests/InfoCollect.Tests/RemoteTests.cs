/*
 * Calls SshSyncWorker and SshClientSingleton directly against the local SSH server, using
 * TestHost's host, user, password and port. xUnit builds a new instance for each test, so the
 * constructor gives every test a fresh LOG path in the static LogPath.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using RemoteSync;
using Xunit;

namespace InfoCollect.Tests
{
    /// <summary>
    /// Listing, upload and disk use through SshSyncWorker's own calls, against the local sshd.
    /// </summary>
    public class RemoteTests
    {
        public RemoteTests()
        {
            SshSyncWorker.LogPath = Path.Combine(TestHost.NewLocalDir(), "LOG");
        }

        [Fact]
        public void ListsARemoteFolderOverSsh()
        {
            string remote = TestHost.NewRemoteDir("a.log", "alpha", "sub/b.log", "beta", "passwd.log", "gamma");

            // The missing path is expected to be skipped. Folders come back with a trailing slash,
            // and passwd.log is listed like any other file.
            string[] listed = SshSyncWorker.ListRemoteFilesForAll(TestHost.Host, TestHost.User, TestHost.Password, TestHost.Port, new[] { remote, remote + "/missing" });

            Assert.Equal(new[] { remote + "/a.log", remote + "/passwd.log", remote + "/sub/" }, listed.OrderBy(n => n, StringComparer.Ordinal).ToArray());
        }

        [Fact]
        public void LsResultsBecomeFullPaths()
        {
            // The ls text mixes an absolute path, a relative folder, a blank line, a "total" line,
            // a "/dir:" header and a repeated name. Relative names get the base prefixed, the
            // noise lines are dropped, and the repeat appears once.
            string ls = "/abs/x.log\nsub/\n\ntotal 0\n/dir:\na.log\na.log\n";

            Assert.Equal(new[] { "/abs/x.log", "/var/sub/", "/var/a.log" }, SshClientSingleton.GetFullPathsFromLsResult("/var", ls));
            // A base that already ends in '/' gets no second slash.
            Assert.Equal(new[] { "/var/a.log" }, SshClientSingleton.GetFullPathsFromLsResult("/var/", "a.log"));
        }

        [Fact]
        public void UploadsOneFileInModeFile()
        {
            string remote = TestHost.NewRemoteDir();
            string local = Path.Combine(TestHost.NewLocalDir(), "up.txt");
            File.WriteAllText(local, "uploaded");

            // Mode "file" uploads one local file to the given remote file path.
            SshSyncWorker.SyncPath(TestHost.Host, TestHost.User, TestHost.Password, TestHost.Port, remote + "/up.txt", local, "file");

            Assert.Equal("uploaded", File.ReadAllText(Path.Combine(remote, "up.txt")));
        }

        [Fact]
        public void RunRemoteCommandGivesTheDiskUseOfAPath()
        {
            ProcessStartInfo info = new ProcessStartInfo("df", "--output=pcent /");
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            // Takes the used percentage of / from the last line of df's output, without the '%',
            // to compare with the remote result. A path that doesn't exist is expected to give 0.
            string expected = Process.Start(info).StandardOutput.ReadToEnd().Trim().Split('\n').Last().Trim().TrimEnd('%');

            int percent = SshSyncWorker.RunRemoteCommand(TestHost.Host, TestHost.User, TestHost.Password, TestHost.Port, "/");

            Assert.Equal(int.Parse(expected), percent);
            Assert.Equal(0, SshSyncWorker.RunRemoteCommand(TestHost.Host, TestHost.User, TestHost.Password, TestHost.Port, "/no/such/volume"));
        }
    }
}
