/*
 * Drives AutomationUtil's static helpers against the running machine. Mail goes to a local SMTP
 * server whose mailbox folder is named by TEST_SMTP_MAILBOX, and shell and process calls start
 * real programs such as sh, seq and sleep. A self-update probe runs under mono, with environment
 * variables pointing it at a source folder and a log. Each test builds its own temp files or
 * folders, often through FtpTests.LocalTree, and reads the results back from disk, process lists
 * or network interfaces.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using AutomationUtil;
using Xunit;

namespace AutomationUtil.Tests
{
    /// <summary>
    /// E-mail through the local aiosmtpd, the shell and its stand-ins, the CD tray stand-in,
    /// processes, logs and the text lookups.
    /// </summary>
    public class SystemTests
    {
        /// <summary>
        /// Returns the text of every message delivered into the mailbox's "new" subfolder. An unset
        /// variable leaves an empty base, so the path becomes a relative "new".
        /// </summary>
        private static string[] ReceivedMail()
        {
            string box = Environment.GetEnvironmentVariable("TEST_SMTP_MAILBOX") ?? "";
            return Directory.GetFiles(Path.Combine(box, "new")).Select(File.ReadAllText).ToArray();
        }

        [Fact]
        public void SendsMailToTheLocalServer()
        {
            // A fresh GUID in the subject lets the test pick out its own message from a mailbox
            // that may hold mail from earlier runs.
            string subject = "report " + Guid.NewGuid().ToString("N");
            string attachment = Path.GetTempFileName();
            File.WriteAllText(attachment, "attached");

            // The recipient list has an empty entry between separators, and the attachments
            // include a missing path and a null. The send is expected to skip those and still
            // reach both addresses with the real attachment.
            NetworkSystem.SendEmail("127.0.0.1", "", "", "bot@example.test", "a@example.test;;b@example.test", "", subject, "body text", new[] { attachment, "/no/such/file", null }, false);
            NetworkSystem.SendGmail("", "", "bot@example.test", "c@example.test", "d@example.test", subject + " gmail", "<b>html</b>", null, true);

            string[] mail = ReceivedMail();
            // Single fails if zero or several messages match the subject. Both line endings are
            // accepted after the subject.
            string first = mail.Single(m => m.Contains("Subject: " + subject + "\n") || m.Contains("Subject: " + subject + "\r\n"));
            Assert.Contains("a@example.test", first);
            Assert.Contains("b@example.test", first);
            Assert.Contains("attachment", first);
            Assert.Contains(mail, m => m.Contains(subject + " gmail") && m.Contains("d@example.test"));
        }

        [Fact]
        public void ShellCommandsRunThroughCmd()
        {
            Assert.Equal("hello world\n", ProcessUtil.RunShellCommand("echo hello world"));
            // The expected text shows the command with backslashes turned to slashes and the
            // quotes gone.
            Assert.Contains("net use /srv/share pw /user:dom/me", ProcessUtil.RunShellCommand("net use \"\\\\srv\\share\" \"pw\" /user:\"dom\\me\""));
            // One call uses a UNC path with a domain, the other a local path with no domain. The
            // test only requires that neither call throws before CleanNetUse runs.
            NetworkSystem.NetUseIfRemotePath("\\\\srv\\share", "dom", "me", "pw");
            NetworkSystem.NetUseIfRemotePath("C:\\local", "", "me", "pw");
            NetworkSystem.CleanNetUse();
            string dir = FtpTests.LocalTree("a/b.txt", "x");
            // LocalTree creates a folder holding a nested file, so the delete has to remove a
            // non-empty tree.
            Assert.True(FileSystem.DeleteFolderByDosCommand(dir));
        }

        [Fact]
        public void FirstIPIsAnIPv4AddressOfThisMachine()
        {
            // Passes when the returned string equals some IPv4 unicast address on any interface of
            // this machine.
            Assert.Contains(NetworkInterface.GetAllNetworkInterfaces().SelectMany(n => n.GetIPProperties().UnicastAddresses),
                a => a.Address.AddressFamily == AddressFamily.InterNetwork && a.Address.ToString() == NetworkSystem.GetMyFirstIP());
        }

        [Fact]
        public void CdDriveCommandsReachTheDevice()
        {
            // "d:" is the accepted form. A letter without a colon, or two letters before it, must
            // throw exactly Exception, because Assert.Throws checks the exact type.
            DeviceSystem.OpenDrive("d:");
            DeviceSystem.CloseDrive("d:");
            Assert.Throws<Exception>(() => DeviceSystem.OpenDrive("d"));
            Assert.Throws<Exception>(() => DeviceSystem.CloseDrive("dd:"));
            // The unused drive is expected as one lower-case letter from c to z followed by a
            // colon.
            Assert.Matches("^[c-z]:$", DeviceSystem.GetUnusedDriveID());
        }

        [Fact]
        public void StartsWaitsForAndKillsPrograms()
        {
            string output = null;
            // sh prints "out" and exits with 3. The exit code comes back as the return value, and
            // stdout comes back through the ref argument.
            Assert.Equal(3, ProcessUtil.InvokeConsoleProgramAndWait("/bin/sh", "-c \"echo out; exit 3\"", ref output));
            Assert.Equal("out\n", output);
            Assert.Equal(0, ProcessUtil.InvokeConsoleProgramAndWait("/bin/true", ""));
            // seq writes 60000 lines, enough output to check that the wait still ends when the
            // caller takes none of it.
            Assert.Equal(0, ProcessUtil.InvokeConsoleProgramAndWait("/usr/bin/seq", "1 60000"));
            Assert.Equal(0, ProcessUtil.InvokeAndShowConsoleProgram("/bin/true", "", true));
            // sleep runs for 30 seconds in the background. The half-second pause gives it time to
            // appear in the process list before it is looked up by name and id.
            ProcessUtil.InvokeConsoleProgram("/bin/sleep", "30", true);
            Thread.Sleep(500);
            Assert.Equal("sleep", ProcessUtil.GetProcessNameByID(Process.GetProcessesByName("sleep").First().Id));
            // The process is killed by name within 5000 ms, and waiting up to 1000 ms for it to be
            // gone then returns 0. Killing a name that has no process still returns true.
            Assert.True(ProcessUtil.KillProcessWithTimeout("sleep", 5000));
            Assert.Equal(0, ProcessUtil.WaitProcessGone("sleep", 1000));
            Assert.True(ProcessUtil.KillProcess("no-such-process-name"));
        }

        [Fact]
        public void OwnNameAndBuild()
        {
            string me = Environment.GetCommandLineArgs()[0];
            // The expected folder ends in a backslash, and both names come from the first
            // command-line argument.
            Assert.Equal(Path.GetDirectoryName(me) + "\\", ProcessUtil.GetMyselfDir());
            Assert.Equal(Path.GetFileName(me), ProcessUtil.GetMyselfWithExeName());
            Assert.Contains(ProcessUtil.GetMyselfWithoutExeName(), ProcessUtil.GetMyselfWithExeName());
            Assert.Contains(ProcessUtil.GetBuildString(), ProcessUtil.GetMyNameAndBuildString());
        }

        [Fact]
        public void UpdatesItselfFromANewerSourceFolder()
        {
            string bin = Path.GetDirectoryName(typeof(SystemTests).Assembly.Location);
            // LocalTree takes path and content pairs. The installed folder holds an old data.txt
            // and a settings.user that the update must keep. The source holds a newer data.txt, an
            // extra file and an svn folder that must not be copied.
            string installed = FtpTests.LocalTree("data.txt", "old", "settings.user", "mine");
            string source = FtpTests.LocalTree("data.txt", "new version", "extra.txt", "added", "svn/entries", "x");
            foreach (string file in new[] { "SelfUpdateProbe.exe", "AutomationUtil.dll" })
            {
                // Both folders get the same probe and library, so the probe can run from either
                // place.
                File.Copy(Path.Combine(bin, file), Path.Combine(installed, file));
                File.Copy(Path.Combine(bin, file), Path.Combine(source, file));
            }
            string appData = FtpTests.LocalTree();
            string log = Path.GetTempFileName();
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + Path.Combine(installed, "SelfUpdateProbe.exe") + "\"");
            info.UseShellExecute = false;
            info.EnvironmentVariables["XDG_DATA_HOME"] = appData;
            info.EnvironmentVariables["UPDATE_SOURCE"] = source;
            info.EnvironmentVariables["UPDATE_LOG"] = log;
            Process.Start(info).WaitForExit();
            // Lines can still arrive after the started process exits, so the log is polled every
            // 100 ms, up to 600 times, until it has three lines.
            for (int i = 0; i < 600 && File.ReadAllLines(log).Length < 3; i++)
            {
                Thread.Sleep(100);
            }

            string[] runs = File.ReadAllLines(log);
            // Each log line is a folder followed by a flag. The first run is from the install
            // folder with True, the second from a folder ending in the fixed name checked below
            // with True, and the third from the install folder again with False.
            Assert.Equal(installed + "\\ True", runs[0]);
            Assert.EndsWith("_a98fnmgg53209ierdagaer@fdga\\ True", runs[1]);
            Assert.Equal(installed + "\\ False", runs[2]);
            Assert.Equal("new version", File.ReadAllText(Path.Combine(installed, "data.txt")));
            Assert.Equal("added", File.ReadAllText(Path.Combine(installed, "extra.txt")));
            Assert.Equal("mine", File.ReadAllText(Path.Combine(installed, "settings.user")));
            Assert.False(Directory.Exists(Path.Combine(installed, "svn")));
            // Nothing may be left under the folder given as XDG_DATA_HOME once the update has
            // finished.
            Assert.Empty(Directory.GetDirectories(appData));
        }

        [Fact]
        public void RunsAMethodByName()
        {
            string dll = typeof(XmlUtil).Assembly.Location;
            // The class is given in lower case as "xmlutil" and is still found, and the static
            // method's bool comes back boxed. An unknown class name throws Exception.
            Assert.Equal(true, ProcessUtil.RunMethodInAssembly(dll, "AutomationUtil.dll", "xmlutil", "IsAllAlpha", new object[] { "abc" }));
            Assert.Throws<Exception>(() => ProcessUtil.RunMethodInAssembly(dll, "AutomationUtil.dll", "NoSuchClass", "IsAllAlpha", new object[] { "abc" }));
        }

        [Fact]
        public void WritesLogLinesAndTraces()
        {
            string log = Path.GetTempFileName();
            // An Error line is expected to end in "*E*" plus its text, and a Warning line in "<W>"
            // plus its text.
            LogSystem.WriteLogLine(log, TraceLevel.Error, "broken");
            LogSystem.WriteLogLine(log, TraceLevel.Warning, "careful", false);
            string[] lines = File.ReadAllLines(log);
            Assert.EndsWith("*E* broken", lines[0]);
            Assert.EndsWith("<W> careful", lines[1]);

            string trace = Path.GetTempFileName();
            // Tracing is enabled before the scope opens. The line written inside the using block
            // must be in the file at LogFilePath after the scope is disposed and WriteClosingInfo
            // has run.
            TraceSystem.Enable(trace);
            using (TraceSystem ts = new TraceSystem("scope info"))
            {
                ts.WriteLine("a traced line", TraceLevel.Error);
            }
            TraceSystem.WriteClosingInfo();
            Assert.Contains("a traced line", File.ReadAllText(TraceSystem.LogFilePath));
        }

        [Fact]
        public void TextLookupsAndHtmlTables()
        {
            List<KeyValuePair<string, string>> args = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("-Server", "s1"),
                new KeyValuePair<string, string>("port", "21"),
            };
            Assert.Equal("s1", XmlUtil.GetValueStringFromArg(args, "-Server"));
            Assert.Null(XmlUtil.GetValueStringFromArg(args, "missing"));
            // The compound lookup ignores leading dashes, the trailing colon and case, so
            // "--server:" finds "-Server".
            Assert.Equal("s1", XmlUtil.GetValueStringFromCompounds(args, "--server:"));
            Assert.True(XmlUtil.IsAllAlpha("abcXYZ"));
            Assert.False(XmlUtil.IsAllAlpha("ab1"));
            Assert.True(XmlUtil.IsAllNumeric("123"));
            // Spaces, dashes and the colon are dropped from both ends. GetCountNonAlphaAtHead
            // counts the two leading dashes.
            Assert.Equal("server", XmlUtil.TrimNonAlpha(" --server: "));
            Assert.Equal(2, XmlUtil.GetCountNonAlphaAtHead("--x"));
            // One row of cells, with no whitespace between the tags.
            Assert.Equal("<tr><td>a</td><td>b</td></tr>", XmlUtil.GetPartialTableHtmlFullString(new[] { "a", "b" }));
            string table = XmlUtil.GetTableHtmlFullString("Head", "Caption", new[] { "T1" }, new List<string[]> { new[] { "v1" } });
            Assert.Contains("T1", table);
            Assert.Contains("v1", table);
            Assert.Contains("v1", XmlUtil.GetTableHtmlByArray("Head", "Caption", new[] { "T1" }, new List<string[]> { new[] { "v1" } }));
        }

        [Fact]
        public void XmlSettingsAndSafeReaders()
        {
            string xml = Path.GetTempFileName();
            File.WriteAllText(xml, "<root><hosts><host name=' a ' port='21'/><host name='b' port='x'/></hosts></root>");

            // Each host element becomes an array of its attribute values in order. The name " a "
            // comes back trimmed, and a non-numeric port is still kept as a row.
            List<string[]> hosts = XmlUtil.LoadIniSettings(xml, "hosts", "host");

            Assert.Equal(new[] { "a", "21" }, hosts[0]);
            Assert.Equal(2, hosts.Count);
            // A missing file throws Exception itself, not a more specific type.
            Assert.Throws<Exception>(() => XmlUtil.LoadIniSettings(xml + ".missing", "hosts", "host"));
            // Text that can't be parsed, or a null, gives back the supplied default.
            Assert.Equal(5, XmlUtil.GetSafeInt("x", 5));
            Assert.Equal(7, XmlUtil.GetSafeInt("7", 5));
            Assert.Equal(1.5, XmlUtil.GetSafeDouble("1.5", 0));
            Assert.Equal("d", XmlUtil.GetSafeString(null, "d"));
        }
    }
}
