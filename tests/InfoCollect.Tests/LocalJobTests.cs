/*
 * Covers the RemoteSync jobs that need no server. The console progress bar and the transfer
 * time-out monitor are checked through their visible output and flags. Zip and encryption are
 * checked by full round trips through files in a folder from TestHost.NewLocalDir, plus a direct
 * check on unmanaged memory.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using RemoteSync;
using Xunit;

namespace InfoCollect.Tests
{
    /// <summary>
    /// Progress and time-out, zip and encryption: the jobs that need no server.
    /// </summary>
    public class LocalJobTests
    {
        [Fact]
        public void ProgressBarWritesItsLineAndStaysAlive()
        {
            ConsoleProgressBar bar = new ConsoleProgressBar();
            StringWriter console = new StringWriter();
            TextWriter original = Console.Out;
            // Console output is redirected to a StringWriter so the bar's line can be compared
            // exactly. The finally restores the real writer even if Update throws.
            Console.SetOut(console);
            try
            {
                Thread.Sleep(4500);
                bar.Update(1500, 3000, "file.log");
            }
            finally
            {
                Console.SetOut(original);
            }

            // 1500 of 3000 is 50 percent, which fills 25 of the bar's 50 cells with '=' and leaves
            // 25 as '-'.
            Assert.Equal("50[=========================-------------------------] 13file.log", console.ToString());
            Assert.True(bar.IsAlive());
        }

        [Fact]
        public void MonitorTimeoutReportsATransferWithoutProgress()
        {
            SshSyncWorker.LogPath = Path.Combine(TestHost.NewLocalDir(), "LOG");
            // SshSyncWorker's LogPath, Progress and WaitCounter are static. With no Progress,
            // MonitorTimeout must flag the worker as timed out. WaitCounter is reset afterwards so
            // later tests start from zero.
            SshSyncWorker.Progress = null;
            SshSyncWorker worker = new SshSyncWorker();

            worker.MonitorTimeout();

            Assert.True(worker.TimedOut);
            SshSyncWorker.WaitCounter = 0;
        }

        [Fact]
        public void ZipsAndUnzipsAFolder()
        {
            string dir = TestHost.NewLocalDir();
            Directory.CreateDirectory(Path.Combine(dir, "logs", "sub"));
            File.WriteAllText(Path.Combine(dir, "logs", "a.txt"), "alpha");
            File.WriteAllText(Path.Combine(dir, "logs", "sub", "b.txt"), "beta");

            // The array holds the folder to zip followed by the zip path. Unzipping with the same
            // password is expected to rebuild the contents, subfolders included, in a folder named
            // after the zip.
            ZipdotNETFunction.ZipDirectory(new[] { Path.Combine(dir, "logs"), Path.Combine(dir, "copy.zip") }, "secret");
            ZipdotNETFunction.UnZipDirectory(Path.Combine(dir, "copy.zip"), "secret");

            Assert.Equal("alpha", File.ReadAllText(Path.Combine(dir, "copy", "a.txt")));
            Assert.Equal("beta", File.ReadAllText(Path.Combine(dir, "copy", "sub", "b.txt")));
        }

        [Fact]
        public void EncryptsAndDecryptsAFile()
        {
            string dir = TestHost.NewLocalDir();
            string key = "K3y!8chr";
            File.WriteAllText(Path.Combine(dir, "plain.txt"), "some secret text");

            EncryptAndDecrypt.EncryptFile(Path.Combine(dir, "plain.txt"), Path.Combine(dir, "cipher.bin"), key);
            // back.txt is filled with longer text first, so the exact match below shows the
            // decrypt replaces the whole file rather than writing over its start.
            File.WriteAllText(Path.Combine(dir, "back.txt"), "an older text, longer than the plain one");
            EncryptAndDecrypt.DecryptFile(Path.Combine(dir, "cipher.bin"), Path.Combine(dir, "back.txt"), key);

            Assert.NotEqual("some secret text", File.ReadAllText(Path.Combine(dir, "cipher.bin")));
            Assert.Equal("some secret text", File.ReadAllText(Path.Combine(dir, "back.txt")));
            // Each key is 8 bytes under ASCII. Fifty keys joined must hold fewer than 40 '?'
            // characters, and the joined keys are used as the failure message.
            Assert.Equal(8, Encoding.ASCII.GetByteCount(EncryptAndDecrypt.GenerateKey()));
            string keys = string.Concat(Enumerable.Range(0, 50).Select(i => EncryptAndDecrypt.GenerateKey()));
            Assert.True(keys.Count(c => c == '?') < 40, keys);
        }

        [Fact]
        public void RecursiveDecryptJoinsNumberedParts()
        {
            string dir = TestHost.NewLocalDir();
            string key = "K3y!8chr";
            Directory.CreateDirectory(Path.Combine(dir, "sub"));
            File.WriteAllText(Path.Combine(dir, "p1"), "first half, ");
            File.WriteAllText(Path.Combine(dir, "p2"), "second half");
            File.WriteAllText(Path.Combine(dir, "p3"), "alone");
            // Part 002 is written before 001, so the joined text shows parts are ordered by their
            // numeric suffix, not by when they were made. one.txt.001 is a single part.
            EncryptAndDecrypt.EncryptFile(Path.Combine(dir, "p2"), Path.Combine(dir, "sub", "log.txt.002"), key);
            EncryptAndDecrypt.EncryptFile(Path.Combine(dir, "p1"), Path.Combine(dir, "sub", "log.txt.001"), key);
            EncryptAndDecrypt.EncryptFile(Path.Combine(dir, "p3"), Path.Combine(dir, "sub", "one.txt.001"), key);

            EncryptAndDecrypt.DecryptFileRecursive(new DirectoryInfo(Path.Combine(dir, "sub")), key);

            Assert.Equal("first half, second half", File.ReadAllText(Path.Combine(dir, "sub", "log.txt")));
            Assert.Equal("alone", File.ReadAllText(Path.Combine(dir, "sub", "one.txt")));
            // Only log.txt and one.txt remain, so the numbered parts are removed after joining.
            Assert.Equal(2, Directory.GetFiles(Path.Combine(dir, "sub")).Length);
        }

        [Fact]
        public void ZeroMemoryClearsTheBytes()
        {
            // Sixteen unmanaged bytes are set to 1..16, cleared, then copied back to check they
            // are all zero. The finally frees the block whether or not the assert passes.
            IntPtr block = Marshal.AllocHGlobal(16);
            try
            {
                Marshal.Copy(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16 }, 0, block, 16);
                EncryptAndDecrypt.ZeroMemory(block, 16);
                byte[] after = new byte[16];
                Marshal.Copy(block, after, 0, 16);
                Assert.Equal(new byte[16], after);
            }
            finally
            {
                Marshal.FreeHGlobal(block);
            }
        }
    }
}
