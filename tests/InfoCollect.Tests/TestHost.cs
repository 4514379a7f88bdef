using System;
using System.Diagnostics;
using System.IO;

namespace InfoCollect.Tests
{
    /// <summary>
    /// The local sshd that tests/run-tests.sh starts, and a copy of the program to run as a process.
    /// </summary>
    internal static class TestHost
    {
        public const string Host = "127.0.0.1";
        public static readonly int Port = int.Parse(Environment.GetEnvironmentVariable("TEST_SSH_PORT") ?? "2223");
        public static readonly string User = Environment.GetEnvironmentVariable("TEST_SSH_USER") ?? "infotest";
        public static readonly string Password = Environment.GetEnvironmentVariable("TEST_SSH_PASSWORD") ?? "";
        public static readonly string RunDir = Environment.GetEnvironmentVariable("TEST_RUN_DIR") ?? Path.GetTempPath();
        public static readonly string RemoteDir = Environment.GetEnvironmentVariable("TEST_REMOTE_DIR") ?? Path.Combine(RunDir, "remote");

        /// <summary>
        /// A new folder the test account can write, holding the given files (relative path, text).
        /// </summary>
        public static string NewRemoteDir(params string[] files)
        {
            string dir = Path.Combine(RemoteDir, Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            for (int i = 0; i < files.Length; i += 2)
            {
                string path = Path.Combine(dir, files[i]);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, files[i + 1]);
            }
            Process.Start("chmod", "-R 777 " + RemoteDir).WaitForExit();
            return dir;
        }

        public static string NewLocalDir()
        {
            string dir = Path.Combine(RunDir, "local", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>
        /// Copies the built program into a folder of its own whose INI file has a [Test] section
        /// with the test account (the -dpath profile).
        /// </summary>
        public static string ProgramCopy(string password)
        {
            string source = Path.GetDirectoryName(typeof(AccountProfile).Assembly.Location);
            string dir = NewLocalDir();
            foreach (string file in Directory.GetFiles(source))
            {
                File.Copy(file, Path.Combine(dir, Path.GetFileName(file)));
            }
            Directory.CreateDirectory(Path.Combine(dir, "Config"));
            File.WriteAllText(Path.Combine(dir, "Config", "InfoCollect.ini"), File.ReadAllText(Path.Combine(source, "Config", "InfoCollect.ini"))
                + "\n[Test]\nAccount=" + User + "\nPassword=" + password + "\nPort=" + Port + "\n");
            return Path.Combine(dir, "InfoCollect.exe");
        }

        /// <summary>
        /// Runs InfoCollect.exe with mono in workDir and returns its exit code.
        /// </summary>
        public static int RunProgram(string exe, string workDir, string args, string osVariable = null)
        {
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + exe + "\" " + args);
            info.WorkingDirectory = workDir;
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            info.EnvironmentVariables.Remove("OS");
            if (osVariable != null)
            {
                info.EnvironmentVariables["OS"] = osVariable;
            }
            using (Process process = Process.Start(info))
            {
                File.WriteAllText(Path.Combine(workDir, "stdout.txt"), process.StandardOutput.ReadToEnd());
                process.WaitForExit();
                return process.ExitCode;
            }
        }
    }
}
