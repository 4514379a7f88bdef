/*
 * Runs shell commands over one shared SSH connection and turns the output of ls into full remote
 * paths, descending into subfolders whose path contains "passwd". GetInstance builds the single
 * SshClientSingleton from the first call's arguments; ListDirectory connects on demand, runs ls
 * through MySshClient, then passes the text through GetDistinctFileNamesFromLsResult and
 * GetFullPathsFromLsResult before recursing. MySshClient makes Connect and the command call
 * virtual, so a subclass can replace them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Renci.SshNet;
using AutomationUtil;

namespace InfoCollect
{
    public class MySshClient : SshClient
    {
        public MySshClient(string remoteIp, int port, string username, string password) : base(remoteIp, port, username, password)
        {

        }
        public virtual void Connect()
        {
            base.Connect();
        }

        /// <summary>
        /// Runs the command to completion and returns only its standard output text; the exit
        /// status and error output are not returned.
        /// </summary>
        public virtual string GetCommandResultString(string commandText)
        {
            SshCommand cmd = this.RunCommand(commandText);
            return cmd.Result;
        }
    }
    public partial class SshClientSingleton
    {
        private static readonly object SshLock = new object();
        private static volatile SshClientSingleton _instance;
        private MySshClient _ssh;
        private string log_filePath;

        /// <summary>
        /// A null ssh means a MySshClient made from the other values.
        /// </summary>
        private SshClientSingleton(string remoteIp, int port, string username, string password, string logFilePath, MySshClient ssh)
        {
            _ssh = ssh ?? new MySshClient(remoteIp, port, username, password);
            log_filePath = logFilePath;
        }

        public string[] ListDirectory(string remotePath)
        {
            string FileList;
            string[] FileListArray;
            List<string> ResultArray;

            LogSystem.WriteLogLine(log_filePath, System.Diagnostics.TraceLevel.Info, "remote path is file" + remotePath.Replace("/", @"\"));

            // Connects on demand, so the first call, or any call after the link has dropped, opens
            // the session here.
            if (!_ssh.IsConnected)
            {
                LogSystem.WriteLogLine(log_filePath, System.Diagnostics.TraceLevel.Warning, "Recursive ListDirectory");
                _ssh.Connect();
            }
            // The -p flag marks folders with a trailing slash and -t sorts by modification time,
            // newest first; quoting makes spaces and shell characters reach ls unchanged.
            FileList = _ssh.GetCommandResultString("ls -p -t " + QuoteShellArgument(remotePath));

            FileListArray = GetFullPathsFromLsResult(remotePath, FileList);
            ResultArray = new List<string>();
            for (int i = 0; i < FileListArray.Length; i++)
            {
                // Only folders (marked "/" by -p) whose path contains "passwd" are descended into;
                // every other entry, a file ls gives back as its own path too, is returned as is.
                if (FileListArray[i].Contains("passwd") && FileListArray[i].EndsWith("/"))
                {
                    ResultArray.AddRange(ListDirectory(FileListArray[i]));
                }
                else
                {
                    ResultArray.Add(FileListArray[i]);
                }
            }
            FileListArray = ResultArray.ToArray();

            LogSystem.WriteLogLine(log_filePath, System.Diagnostics.TraceLevel.Info, "ls result" + remotePath.Replace("/", @"\"));
            return FileListArray;
        }
        private static string QuoteShellArgument(string value)
        {
            // Wraps the value in single quotes and turns each inner quote into a closing quote, an
            // escaped quote and a reopening quote; for example, a'b becomes 'a'\''b'.
            return "'" + value.Replace("'", "'\\''") + "'";
        }
        public static string[] GetFullPathsFromLsResult(string remotePath, string lsResult)
        {
            var result = GetDistinctFileNamesFromLsResult(lsResult);
            var subFolders = result.Where(o => o.StartsWith("/")).ToArray();
            // Relative names are joined to remotePath with exactly one slash, so remotePath /etc
            // with entry passwd/ gives /etc/passwd/, and /etc/ gives the same result.
            var files = result.Where(o => !o.StartsWith("/")).Select(o => remotePath + (!remotePath.EndsWith("/") ? "/" : "") + o).ToArray();
            // Entries ls already printed as absolute paths come first, followed by the joined
            // names in ls order.
            return subFolders.Concat(files).ToArray();
        }
        public static IEnumerable<string> GetDistinctFileNamesFromLsResult(string lsResult)
        {
            // Splits on any newline style, drops duplicate lines, empty lines, the line "total 0"
            // and lines ending in ":"; the filtering runs only when the result is enumerated.
            var result = Regex.Split(lsResult, "\r\n|\r|\n").Distinct().Where(o => o != "" && o != "total 0" && !o.EndsWith(":"));
            return result;
        }

        public static SshClientSingleton GetInstance(string remoteIp, int port, string username, string password, string logFilePath)
        {
            if (_instance == null)
            {
                lock (SshLock)
                {
                    if (_instance == null)
                    {
                        _instance = new SshClientSingleton(remoteIp, port, username, password, logFilePath, null);
                    }
                }
            }

            return _instance;
        }
    }
}
