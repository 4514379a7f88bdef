/*
 * Pulls files from remote hosts over SFTP into a dated local work folder, zips each host's
 * download and logs every step. RunCollection parses the arguments and calls ResolveWorkDir to fix
 * the log folder. It then checks each host by listing a remote directory and builds the remote
 * path list from a file or from defaults plus a date range. For each reachable host it runs
 * RunTransfer on a background thread while MonitorTimeout watches it. RunTransfer goes through
 * SyncAllPaths, SyncPath and DownloadRecursive, which share one SFTP client from
 * SftpClientSingleton and the static LogPath, Verbose, Progress and WaitCounter. ResolveWorkDir
 * has to run before any logging, because every log call reads LogPath.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Reflection;
using System.Net.Sockets;
using Renci.SshNet;
using Renci.SshNet.Common;
using Renci.SshNet.Sftp;
using AutomationUtil;
using InfoCollect;

namespace RemoteSync
{
	/// <summary>
	/// Each instance carries one host's transfer settings and its outcome flags. All other state is
	/// static, so every instance and thread shares it.
	/// </summary>
	internal class SshSyncWorker
	{
		/// <summary>
		/// Dated folder under the log root, set by ResolveWorkDir and null until then; per-host
		/// download folders and zips are created inside it.
		/// </summary>
		public static string WorkDir;

		/// <summary>
		/// WorkDir plus LOG; it is passed to LogSystem on every log call, and RunCollection treats
		/// null here as "no log location".
		/// </summary>
		public static string LogPath;

		public static string IniPath;

		/// <summary>
		/// Passed as the last argument of the detail-level log calls; it stays false unless set
		/// from outside.
		/// </summary>
		public static bool Verbose;

		/// <summary>
		/// The constructor default is replaced by LogParentFolder from the ini Config section, and
		/// it forms the user-profile log root.
		/// </summary>
		public static string BaseFolder;

		public static string SubFolder;

		public static SshClient SharedSshClient;

		/// <summary>
		/// Fixed once when the type initializes, as eight digits yyyyMMdd, so a run that crosses
		/// midnight keeps its starting day.
		/// </summary>
		public static string DateStamp;

		/// <summary>
		/// Appended after every segment when SyncPath builds the local target directory.
		/// </summary>
		public static string Delimiter;

		private string host;

		private string account;

		private string password;

		private int port;

		private string[] remotePaths;

		private string localDir;

		/// <summary>
		/// Set by MonitorTimeout on its own thread and polled by RunCollection's wait loop to
		/// decide whether to abort the transfer.
		/// </summary>
		public bool TimedOut;

		/// <summary>
		/// Set only by RunTransfer after SyncAllPaths returns; MonitorTimeout keeps looping until
		/// it turns true.
		/// </summary>
		public bool Succeeded;

		/// <summary>
		/// Static and shared by all workers: MonitorTimeout counts polling passes made while no
		/// progress bar exists, and 15000 counts as a timeout.
		/// </summary>
		public static int WaitCounter;

		public static SftpClient SftpSession;

		/// <summary>
		/// Bar for the file being downloaded now: a new one is made at each file start and it is
		/// set to null on completion, which MonitorTimeout reads as idle.
		/// </summary>
		public static ConsoleProgressBar Progress;

		static SshSyncWorker()
		{
			BaseFolder = "InfoCollect";
			WaitCounter = 0;
			SharedSshClient = null;
			DateStamp = DateTime.Now.ToString("yyyyMMdd");
			Delimiter = "/";
			WorkDir = null;
			LogPath = null;
			// Resolves to Config/InfoCollect.ini in the directory of the entry assembly, not the
			// current working directory.
			IniPath = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "Config", "InfoCollect.ini");
			SubFolder = "Setting";
			Verbose = false;
			SftpSession = null;
			Progress = new ConsoleProgressBar();
		}

		/// <summary>
		/// Picks the log root in this order: the explicit baseDir, then the executable's own
		/// directory in individual mode, then UserProfile/BaseFolder/SubFolder/LOG. It then sets
		/// WorkDir to root/DateStamp and LogPath to WorkDir/LOG. Every error is printed, never
		/// thrown.
		/// </summary>
		public static void ResolveWorkDir(string baseDir)
		{
			try
			{
				string logRoot = null;
				// If the ini read throws, the console message is printed and any folder names not
				// yet read keep their current values.
				try
				{
					INIUtil iniUtil = new INIUtil(IniPath);
					BaseFolder = iniUtil.IniReadValue("Config", "LogParentFolder");
					SubFolder = iniUtil.IniReadValue("Config", "LogChildFolder");
				}
				catch
				{
					Console.WriteLine("DBDataSync.ini 不存在;");
				}
				if (baseDir == null)
				{
					if (InfoCollect.Properties.Settings.Default.IsIndividualMode)
					{
						logRoot = ProcessUtil.GetMyselfDir();
					}
					else
					{
						logRoot = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), BaseFolder, SubFolder, "LOG");
					}
				}
				else
				{
					logRoot = baseDir;
				}
				if (logRoot != null)
				{
					WorkDir = Path.Combine(logRoot, DateStamp);
					LogPath = Path.Combine(WorkDir, "LOG");
					// For an existing folder, creating and deleting a probe folder tests write
					// permission. A failure is only printed, and WorkDir and LogPath stay set.
					if (Directory.Exists(WorkDir))
					{
						try
						{
							Directory.CreateDirectory(Path.Combine(WorkDir, "WriteCheckFile" + DateStamp));
							Directory.Delete(Path.Combine(WorkDir, "WriteCheckFile" + DateStamp));
						}
						catch
						{
							Console.WriteLine("無詳細執行 Log 寫入權限;Log=" + WorkDir);
						}
					}
					else
					{
						try
						{
							// A creation failure is logged and swallowed, so LogPath is still
							// non-null and RunCollection treats the location as resolved.
							Directory.CreateDirectory(WorkDir);
						}
						catch
						{
							LogSystem.WriteLogLine(LogPath, TraceLevel.Error, "無詳細執行 Log 寫入權限;Log=" + WorkDir);
						}
					}
					Console.WriteLine("詳細執行 Log 產生於：" + WorkDir);
				}
			}
			catch
			{
				Console.WriteLine("無詳細執行 Log 寫入權限;Log=" + WorkDir);
			}
		}

		/// <summary>
		/// Must be called before RunTransfer is started on its thread, because RunTransfer reads
		/// only these fields.
		/// </summary>
		public void Configure(string host, string account, string password, int port, string[] remotePaths, string localDir)
		{
			this.host = host;
			this.account = account;
			this.password = password;
			this.port = port;
			this.remotePaths = remotePaths;
			this.localDir = localDir;
		}

		/// <summary>
		/// Succeeded becomes true only if SyncAllPaths returns without throwing. No exception
		/// leaves this method, so its thread always ends normally and a failure shows only as
		/// Succeeded staying false. IOException messages go to the console instead of the log file.
		/// </summary>
		public void RunTransfer()
		{
			try
			{
				SyncAllPaths(host, account, password, port, remotePaths, localDir);
				LogSystem.WriteLogLine(LogPath, TraceLevel.Info, "~~客戶端sFTP取檔-執行成功~~");
				Succeeded = true;
			}
			catch (Exception ex)
			{
				if (ex is IOException)
				{
					Console.WriteLine("~~客戶端sFTP取檔-執行失敗~~" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ";原因：" + ex.Message);
				}
				else
				{
					LogSystem.WriteLogLine(LogPath, TraceLevel.Info, "~~客戶端sFTP取檔-執行失敗~~;原因：" + ex.Message);
				}
			}
		}

		/// <summary>
		/// Sleeps 15 s, then polls about once per millisecond until Succeeded. While Progress
		/// exists it resets WaitCounter and copies the bar's liveness into TimedOut. While Progress
		/// is null, WaitCounter grows, and past 15000 passes (at least 15 s, given the 1 ms sleeps)
		/// it sets TimedOut and stops.
		/// </summary>
		public void MonitorTimeout()
		{
			Thread.Sleep(15000);
			while (!Succeeded)
			{
				if (Progress != null)
				{
					WaitCounter = 0;
					if (Progress.IsAlive())
					{
						TimedOut = false;
					}
					else
					{
						TimedOut = true;
					}
				}
				WaitCounter++;
				Thread.Sleep(1);
				if (WaitCounter > 15000)
				{
					TimedOut = true;
					break;
				}
			}
			LogSystem.WriteLogLine(LogPath, TraceLevel.Info, "程式執行時間大於150秒或下載檔案大於150MB，強制終止。");
		}

		/// <summary>
		/// A fresh bar for each file; the blank line keeps it apart from the previous console
		/// output.
		/// </summary>
		private static void OnTransferStarted(object sender, object state, int current, int total, string message)
		{
			Console.WriteLine();
			Progress = new ConsoleProgressBar();
			Progress.Update(current, total, message);
		}

		private static void OnTransferProgress(object sender, object state, int current, int total, string message)
		{
			if (Progress != null)
			{
				Progress.Update(current, total, message);
			}
		}

		/// <summary>
		/// Setting Progress to null after the final update lets MonitorTimeout's idle counter start
		/// growing again.
		/// </summary>
		private static void OnTransferCompleted(object sender, object state, int current, int total, string message)
		{
			if (Progress != null)
			{
				Progress.Update(current, total, message);
				Progress = null;
			}
		}

		/// <summary>
		/// Each path is handled in its own try, so a failing path is logged and the next one still
		/// runs. This method throws only if remotePaths itself is null.
		/// </summary>
		public static void SyncAllPaths(string host, string account, string password, int port, string[] remotePaths, string localDir)
		{
			for (int i = 0; i < remotePaths.Length; i++)
			{
				try
				{
					SyncPath(host, account, password, port, remotePaths[i], localDir, "");
				}
				catch
				{
					LogSystem.WriteLogLine(LogPath, TraceLevel.Info, "sFTP目錄無可下載檔案;目錄：" + remotePaths[i].Replace("//", "/"), Verbose);
				}
			}
		}

		public static void DownloadRecursive(string host, string account, string password, int port, string remotePath, string localDir, SftpClient client)
		{
			try
			{
				// The shared client replaces whatever client was passed in.
				client = SftpClientSingleton.GetInstance(host, port, account, password, LogPath).GetSftpClient();
				LogSystem.WriteLogLine(LogPath, TraceLevel.Info, "開始掃描下載檔案目錄;目錄：" + remotePath.Replace("//", "/"), Verbose);
				string[] files = ListRemoteFiles(host, account, password, port, remotePath, client);
				LogSystem.WriteLogLine(LogPath, TraceLevel.Info, "取得下載檔案數量：", Verbose);
				// Derives the parent of remotePath. For "/logs/app/", splitting "logs/app/" gives
				// ["logs","app",""], so parentPath is "/logs/app". For "/logs/app" it is "/logs",
				// so the last folder name stays in every relative name.
				string trimmedPath = remotePath.TrimStart('/');
				string[] segments = trimmedPath.Split('/');
				string parentPath = "";
				for (int i = 0; i < segments.Length - 1; i++)
				{
					parentPath = parentPath + "/" + segments[i];
				}
				// A null listing comes from ListRemoteFiles when the OS variable is neither
				// Windows_NT nor empty. The throw reaches SyncAllPaths, which logs it.
				if (files == null)
				{
					throw new Exception("listResult Is Null");
				}
				for (int j = 0; j < files.Length; j++)
				{
					// Strips parentPath and its slash: with parentPath "/logs/app" (9 chars),
					// "/logs/app/x.txt" becomes "x.txt".
					string relativeName = files[j].Substring(parentPath.Length + 1);
					string remoteItem = parentPath + "/" + relativeName;
					// Colons and commas become underscores and doubled slashes collapse, so the
					// remote name is usable as a local path.
					string localItem = localDir + "/" + relativeName.Replace(':', '_').Replace(',', '_').Replace("//", "/");
					// Entries whose relative name would resolve outside localDir, for example
					// through ".." segments, are skipped instead of written.
					if (!IsWithinFolder(localDir, localItem))
					{
						LogSystem.WriteLogLine(LogPath, TraceLevel.Info, "本地下載路徑超出下載目錄;目錄：" + remoteItem, Verbose);
						continue;
					}
					// A dropped connection ends the walk of this directory, and the remaining
					// entries are not tried.
					if (!client.IsConnected)
					{
						LogSystem.WriteLogLine(LogPath, TraceLevel.Error, "sFTP斷線;重新連線");
						break;
					}
					// Attributes are fetched before the name filter below, so a failure here
					// propagates even for entries that would be skipped.
					SftpFileAttributes attributes = client.GetAttributes(remoteItem);
					switch (relativeName ?? "")
					{
					case ".":
					case "..":
					case "System Volume Information":
						continue;
					}
					if (attributes.IsSocket || attributes.IsSymbolicLink)
					{
						continue;
					}
					if (attributes.IsDirectory)
					{
						List<SftpFile> entries = null;
						try
						{
							LogSystem.WriteLogLine(LogPath, TraceLevel.Info, "遠端sFTP服務器目錄掃描成功;目錄：", Verbose);
							entries = client.ListDirectory(remoteItem).ToList();
							LogSystem.WriteLogLine(LogPath, TraceLevel.Info, "下載檔案數量：", Verbose);
						}
						catch
						{
							LogSystem.WriteLogLine(LogPath, TraceLevel.Info, "遠端sFTP服務器目錄掃描失敗;目錄：" + remoteItem, Verbose);
							continue;
						}
						// Empty or unlistable remote directories produce no local folder.
						if (entries == null || entries.Count < 1)
						{
							continue;
						}
						if (!Directory.Exists(localItem))
						{
							try
							{
								Directory.CreateDirectory(localItem);
							}
							catch (Exception createError)
							{
								LogConnectionError(createError);
								LogSystem.WriteLogLine(LogPath, TraceLevel.Info, "本地下載目錄創建失敗;目錄：" + localItem + createError.Message, Verbose);
								continue;
							}
						}
						LogSystem.WriteLogLine(LogPath, TraceLevel.Info, "開始遞迴下載檔案;目錄：" + remoteItem, Verbose);
						DownloadRecursive(host, account, password, port, remoteItem, localItem, client);
					}
					else
					{
						try
						{
							LogSystem.WriteLogLine(LogPath, TraceLevel.Info, "遠端sFTP服務器開始下載檔案;目錄：" + relativeName.Replace("//", "/"));
							FileStream fileStream = File.OpenWrite(localItem);
							try
							{
								OnTransferStarted(client, null, 0, (int)attributes.Size, relativeName);
								// The progress callback gets the byte count so far, and the bar's
								// total is the remote file size from the attributes fetched above.
								client.DownloadFile(remoteItem, fileStream, bytes => OnTransferProgress(client, null, (int)bytes, (int)attributes.Size, relativeName));
								OnTransferCompleted(client, null, (int)attributes.Size, (int)attributes.Size, relativeName);
							}
							finally
							{
								fileStream?.Dispose();
							}
							LogSystem.WriteLogLine(LogPath, TraceLevel.Info, "遠端sFTP服務器下載檔案成功;目錄：");
						}
						catch (Exception downloadError)
						{
							// LogConnectionError rethrows authentication, socket, connection and
							// IO errors, which ends the whole walk up to SyncAllPaths. Any other
							// download error is logged and the next entry is tried.
							LogConnectionError(downloadError);
							LogSystem.WriteLogLine(LogPath, TraceLevel.Info, "遠端sFTP服務器下載檔案失敗;目錄：" + remoteItem, Verbose);
						}
					}
				}
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// Both paths are made absolute with exactly one trailing separator. This means "C:\a\bc\"
		/// does not count as inside "C:\a\b\" while "C:\a\b\x\" does. The comparison ignores case,
		/// and any path error returns false.
		/// </summary>
		private static bool IsWithinFolder(string baseDir, string path)
		{
			try
			{
				string root = Path.GetFullPath(baseDir).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
				string full = Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
				return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// remotePath may end with ";folder" or ";file". From it the method builds a local target
		/// directory that mirrors the remote folders under localDir. With mode "file" it uploads
		/// instead of downloading.
		/// </summary>
		public static void SyncPath(string host, string account, string password, int port, string remotePath, string localDir, string mode)
		{
			SftpClient sftpClient = null;
			try
			{
				sftpClient = SftpClientSingleton.GetInstance(host, port, account, password, LogPath).GetSftpClient();
				string[] parts = remotePath.Split(';');
				string trimmedStart = parts[0].TrimStart('/');
				string trimmedPath = trimmedStart.TrimEnd('/');
				string[] segments = trimmedPath.Split('/');
				// Example: "/logs/app/" gives segments ["logs","app"] and depth 2 because of the
				// trailing slash, so targetDir is "local/logs/app/". For "/logs/app" depth is 1,
				// giving "local/logs/".
				int depth = segments.Length;
				depth = ((!parts[0].EndsWith("/")) ? (segments.Length - 1) : segments.Length);
				string targetDir = localDir + Delimiter;
				if (parts.Length >= 2)
				{
					// ";folder" keeps every segment and needs at least two. ";file" drops the last
					// segment and needs at least three. Any other case logs a warning, and
					// targetDir stays localDir plus the delimiter.
					if (parts[1].ToLower() == "folder" && segments.Length > 1)
					{
						for (int i = 0; i < segments.Length; i++)
						{
							targetDir = targetDir + segments[i].Replace("//", "/") + Delimiter;
						}
					}
					else if (parts[1].ToLower() == "file" && segments.Length > 2)
					{
						for (int k = 0; k < segments.Length - 1; k++)
						{
							targetDir = targetDir + segments[k].Replace("//", "/") + Delimiter;
						}
					}
					else
					{
						LogSystem.WriteLogLine(LogPath, TraceLevel.Info, "參數異常，非完整目錄結構；");
					}
				}
				else if (segments.Length > 1)
				{
					for (int j = 0; j < depth; j++)
					{
						targetDir = targetDir + segments[j].Replace("//", "/") + Delimiter;
					}
				}
				else
				{
					LogSystem.WriteLogLine(LogPath, TraceLevel.Info, "參數異常，非完整目錄結構；");
				}
				// In file mode localDir is the local file to send. It is uploaded to parts[0] with
				// overwrite, and the method returns before any download. SyncAllPaths passes "",
				// so this branch does not run there.
				if (mode.ToLower() == "file")
				{
					FileStream fileStream = File.OpenRead(localDir);
					try
					{
						LogSystem.WriteLogLine(LogPath, TraceLevel.Info, "開始上傳檔案至遠端sFTP目錄;本端目錄：" + localDir);
						sftpClient.UploadFile(fileStream, parts[0], true);
						LogSystem.WriteLogLine(LogPath, TraceLevel.Info, "上傳檔案至遠端sFTP目錄成功;遠端目錄：");
						return;
					}
					finally
					{
						fileStream?.Dispose();
					}
				}
				if (!Directory.Exists(targetDir))
				{
					Directory.CreateDirectory(targetDir);
				}
				DirectoryInfo directoryInfo = new DirectoryInfo(localDir);
				if ((directoryInfo.Attributes & FileAttributes.Hidden) != FileAttributes.Hidden)
				{
					// Marks localDir itself hidden, leaving the other attributes in place.
					File.SetAttributes(localDir, directoryInfo.Attributes | FileAttributes.Hidden);
				}
				// Together with DownloadRecursive's parent stripping, both forms of a path end up
				// in the same place. "/logs/app/" gives targetDir local/logs/app/ plus "x", and
				// "/logs/app" gives local/logs/ plus "app/x".
				DownloadRecursive(host, account, password, port, parts[0], targetDir, null);
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// Opens and closes a separate client with a 30 s operation timeout. It returns true on
		/// success and otherwise disconnects and rethrows, so callers learn the reason from the
		/// exception type.
		/// </summary>
		public static bool TryConnect(string host, string account, string password, int port)
		{
			SftpClient sftpClient = null;
			try
			{
				sftpClient = new SftpClient(host, port, account, password);
				sftpClient.OperationTimeout = TimeSpan.FromSeconds(30.0);
				sftpClient.Connect();
				sftpClient.Disconnect();
				return true;
			}
			catch (Exception ex)
			{
				if (sftpClient != null)
				{
					sftpClient.Disconnect();
				}
				throw ex;
			}
		}

		/// <summary>
		/// Authentication, socket, connection and IO errors are logged where needed and rethrown.
		/// Any other type returns quietly, so the caller carries on.
		/// </summary>
		public static void LogConnectionError(Exception error)
		{
			if (error is SshAuthenticationException)
			{
				LogSystem.WriteLogLine(LogPath, TraceLevel.Error, "IP 位置，登入失敗;IP=");
				throw error;
			}
			if (error is SocketException || error is SshConnectionException)
			{
				LogSystem.WriteLogLine(LogPath, TraceLevel.Error, "IP 不存在;IP=");
				throw error;
			}
			if (error is IOException)
			{
				throw error;
			}
		}

		/// <summary>
		/// Chooses how to list by the OS environment variable. Windows_NT uses the SFTP client, an
		/// unset or empty value uses SshClientSingleton, and any other value gives null. On an
		/// exception it returns a one-element array holding remotePath itself, so callers get a
		/// non-null result.
		/// </summary>
		public static string[] ListRemoteFiles(string host, string account, string password, int port, string remotePath, SftpClient client)
		{
			string[] result = null;
			string osName = Environment.GetEnvironmentVariable("OS");
			List<string> list = new List<string>();
			List<SftpFile> entries = new List<SftpFile>();
			try
			{
				if (osName == null)
				{
					osName = "";
				}
				if (osName == "Windows_NT")
				{
					LogSystem.WriteLogLine(LogPath, TraceLevel.Info, "REMOTE目錄讀取;目錄=" + remotePath);
					entries = client.ListDirectory(remotePath).ToList();
					LogSystem.WriteLogLine(LogPath, TraceLevel.Info, "LocalHost目錄讀取;目錄=" + remotePath);
					for (int i = 0; i < entries.Count; i++)
					{
						switch (entries[i].Name)
						{
						case ".":
						case "..":
						case "System Volume Information":
							continue;
						}
						if (entries[i].IsSocket || entries[i].IsSymbolicLink)
						{
							continue;
						}
						if (entries[i].IsDirectory)
						{
							// The trailing slash marks directories for callers that only see the
							// name strings.
							list.Add(entries[i].FullName + "/");
						}
						else
						{
							list.Add(entries[i].FullName);
						}
					}
					result = list.ToArray();
				}
				else if (osName == "")
				{
					result = SshClientSingleton.GetInstance(host, port, account, password, LogPath).ListDirectory(remotePath);
				}
			}
			catch (Exception ex)
			{
				LogSystem.WriteLogLine(LogPath, TraceLevel.Error, "掃描目錄失敗;作業系統:" + osName + ",錯誤：" + ex.Message + "掃描目錄=" + (remotePath ?? ""), Verbose);
				result = new string[]
				{
					remotePath
				};
			}
			return result;
		}

		public static string[] ListRemoteFilesForHost(string host, string account, string password, int port, string remotePath)
		{
			SftpClient client = SftpClientSingleton.GetInstance(host, port, account, password, LogPath).GetSftpClient();
			return ListRemoteFiles(host, account, password, port, remotePath, client);
		}

		/// <summary>
		/// Concatenates the listings of all paths. An exception partway through returns null, and
		/// entries already gathered are dropped.
		/// </summary>
		public static string[] ListRemoteFilesForAll(string host, string account, string password, int port, string[] remotePaths)
		{
			string[] result = null;
			List<string> list = new List<string>();
			try
			{
				for (int i = 0; i < remotePaths.Length; i++)
				{
					string[] files = ListRemoteFilesForHost(host, account, password, port, remotePaths[i]);
					if (files != null)
					{
						for (int j = 0; j < files.Length; j++)
						{
							list.Add(files[j]);
						}
					}
				}
				result = list.ToArray();
			}
			catch (Exception ex)
			{
				LogSystem.WriteLogLine(LogPath, TraceLevel.Error, "掃描目錄失敗;錯誤：" + ex.Message);
				return result;
			}
			return result;
		}

		/// <summary>
		/// Runs df on the quoted volume and keeps the digits of the Use% column; each embedded
		/// single quote becomes '\'' so the name stays one shell argument. A single percentage line
		/// converts to an int. Any failure, including output with several lines, logs and returns
		/// 0.
		/// </summary>
		public static int RunRemoteCommand(string host, string account, string password, int port, string volume)
		{
			int result = 0;
			SshClient sshClient = new SshClient(host, port, account, password);
			try
			{
				sshClient.Connect();
				string quotedVolume = (volume == null) ? "" : ("'" + volume.Replace("'", "'\\''") + "'");
				string output = sshClient.RunCommand("df " + quotedVolume + " | grep '[0-9]%' |awk '{print $5}' | sed 's/%//g' ").Result;
				sshClient.Disconnect();
				return result = Convert.ToInt32(output);
			}
			catch
			{
				sshClient.Disconnect();
				LogSystem.WriteLogLine(LogPath, TraceLevel.Info, "無法取得IP磁碟區讀寫狀態;磁碟區名稱：");
				return result;
			}
		}

		private static int Main(string[] args)
		{
			return RunCollection(args);
		}

		/// <summary>
		/// Returns 0 right after the first host whose download is zipped, so later hosts are not
		/// visited. It returns 1 when no log location resolves, when every host fails the login
		/// check, when no host completes, or on an unexpected error.
		/// </summary>
		private static int RunCollection(string[] args)
		{
			try
			{
				if (args.Length > 0)
				{
					// logpath is handled in its own pass first, because everything that follows
					// writes to LogPath.
					for (int j = 0; j < args.Length; j++)
					{
						if (args[j].Trim('-').ToLower() == "logpath")
						{
							// The option's value is the next argument. A trailing option with no
							// value throws, and the outer catch returns 1.
							j++;
							ResolveWorkDir(args[j]);
						}
					}
				}
				if (LogPath == null)
				{
					ResolveWorkDir(null);
					if (LogPath == null)
					{
						Console.WriteLine("無詳細執行 Log 寫入權限;Log=");
						return 1;
					}
				}
				string workFolder = null;
				string[] hosts = null;
				List<string> defaultHosts = new List<string>();
				List<string> reachableHosts = new List<string>();
				string folderPrefix = "InfoCollect";
				bool hostGiven = false;
				string[] remoteFiles = null;
				string frequency = "09";
				string profileKey = "";
				// -1 means no -b date range was given, and the default-path choice below depends
				// on it.
				int dayCount = -1;
				DateTime startDate = default(DateTime);
				DateTime endDate = default(DateTime);
				List<string> defaultPaths = null;
				try
				{
					if (args.Length > 0)
					{
						for (int i = 0; i < args.Length; i++)
						{
							if (args[i].Trim('-').ToLower() == "s")
							{
								i++;
								defaultHosts.Add(args[i]);
								hostGiven = true;
							}
							else if (args[i].Trim('-').ToLower() == "f")
							{
								i++;
								folderPrefix = args[i];
							}
							else if (args[i].Trim('-').ToLower() == "dpath")
							{
								i++;
								profileKey = args[i];
							}
							else if (args[i].Trim('-').ToLower() == "b")
							{
								i++;
								// Each side of start:end is a yyyyMMdd integer: /10000 gives the
								// year, /100 minus year*100 gives the month, and the value minus
								// (value/100)*100 gives the day.
								int startValue = Convert.ToInt32(args[i].Split(':')[0]);
								int endValue = Convert.ToInt32(args[i].Split(':')[1]);
								startDate = new DateTime(startValue / 10000, startValue / 100 - startValue / 10000 * 100, startValue - startValue / 100 * 100);
								endDate = new DateTime(endValue / 10000, endValue / 100 - endValue / 10000 * 100, endValue - endValue / 100 * 100);
								// Duration() and the earlier date as start make the order of the two
								// dates irrelevant. The day loops below run from 0 to dayCount
								// inclusive, so a range covers dayCount + 1 days starting at startDate.
								dayCount = startDate.Subtract(endDate).Duration().Days;
								startDate = (startDate < endDate) ? startDate : endDate;
							}
							else if (args[i].Trim('-').ToLower() == "d")
							{
								i++;
								frequency = args[i];
							}
						}
					}
					if (!hostGiven)
					{
						// Without -s, the only fallback host is "/", and it is used only when
						// HOST_LIST cannot be read.
						defaultHosts.Add("/");
					}
				}
				catch
				{
					// Parse errors here are only logged, so any options read before the bad one
					// stay in effect.
					LogSystem.WriteLogLine(LogPath, TraceLevel.Error, "請檢查指令參數格式[;DBList;DeviceName;frequency;-D YYYYMMDD;-DD int;-R int;-Rdate int:int;-Shift int]");
				}
				// These names are relative, so they resolve against the current working directory.
				string hostListFile = "HOST_LIST";
				string pathListFile = "PATH_LIST";
				string localConfigFile = "LOCAL_CONFIG";
				string fileCheckFile = "FILE_CHECK";
				if (!Directory.Exists(WorkDir))
				{
					Directory.CreateDirectory(WorkDir);
				}
				try
				{
					hosts = File.ReadAllLines(hostListFile);
					LogSystem.WriteLogLine(LogPath, TraceLevel.Info, "開始讀取指定目錄檔案。");
				}
				catch
				{
					hosts = defaultHosts.ToArray();
					LogSystem.WriteLogLine(LogPath, TraceLevel.Info, "讀取本機預設檔案。");
				}
				int failedCount = 0;
				string[] checkResult = null;
				// One account profile is looked up from the first host's address and used for
				// every host; the verifier lets the lookup test a connection. An empty host list
				// throws here and ends with exit code 1.
				AccountProfile accountProfile = AccountProfile.GetAccountProfile(hosts[0].Split(';')[0], profileKey, new ConnectionVerifier());
				for (int k = 0; k < hosts.Length; k++)
				{
					try
					{
						// Only the text before the first ';' is the address. Because
						// ListRemoteFiles returns a fallback array on listing errors, only
						// exceptions and null listings count as failures.
						checkResult = ListRemoteFilesForHost(hosts[k].Split(';')[0], accountProfile.Account, accountProfile.Password, accountProfile.Port, "/BAK/");
						if (checkResult == null)
						{
							failedCount++;
						}
						else
						{
							reachableHosts.Add(hosts[k].Split(';')[0]);
						}
					}
					catch (Exception ex)
					{
						LogSystem.WriteLogLine(LogPath, TraceLevel.Error, "登入檢查;IP=" + hosts[k].Split(';')[0] + " 登入檢查失敗;原因是" + ex.Message);
						failedCount++;
					}
				}
				if (failedCount == hosts.Length)
				{
					LogSystem.WriteLogLine(LogPath, TraceLevel.Error, "登入檢查均失敗,請檢查網路連線是否異常。");
					return 1;
				}
				try
				{
					remoteFiles = File.ReadAllLines(pathListFile);
					LogSystem.WriteLogLine(LogPath, TraceLevel.Info, "讀取遠端目錄清單檔案。");
				}
				catch
				{
					LogSystem.WriteLogLine(LogPath, TraceLevel.Info, "遠端目錄清單檔案不存在，使用預設目錄清單。");
					defaultPaths = new List<string>
					{
						"/DEFAULT_PATH_01",
						"/DEFAULT_PATH_02",
						"/DEFAULT_PATH_03",
						"/DEFAULT_PATH_04",
						"/DEFAULT_PATH_05",
						"/DEFAULT_PATH_06",
						"/DEFAULT_PATH_07",
						"/DEFAULT_PATH_08",
						"/DEFAULT_PATH_09",
						"/DEFAULT_PATH_10",
						"/DEFAULT_PATH_11"
					};
					// Path choice: "all" without a range adds two fixed paths, and "all" with a
					// range adds two per day. "09" without a range adds one. Otherwise one per day
					// is added, and with dayCount -1 that loop adds nothing, leaving the 11 base
					// paths. A range with dayCount 2 covers 3 days, so "all" adds 6 paths.
					if (frequency.ToLower() == "all" && dayCount == -1)
					{
						defaultPaths.Add("/DEFAULT_PATH_12");
						defaultPaths.Add("/DEFAULT_PATH_13");
					}
					else if (frequency.ToLower() == "all" && dayCount != -1)
					{
						for (int day = 0; day <= dayCount; day++)
						{
							DateTime date = startDate.AddDays(day);
							defaultPaths.Add("/DAILY_PATH_A/" + date.ToString("yyyyMMdd") + "/");
							defaultPaths.Add("/DAILY_PATH_B/" + date.ToString("yyyyMMdd"));
						}
					}
					else if (frequency.ToLower() == "09" && dayCount == -1)
					{
						defaultPaths.Add("/DEFAULT_PATH_13");
					}
					else
					{
						for (int day = 0; day <= dayCount; day++)
						{
							DateTime date = startDate.AddDays(day);
							defaultPaths.Add("/DAILY_PATH_B/" + date.ToString("yyyyMMdd"));
						}
					}
					remoteFiles = defaultPaths.ToArray();
					LogSystem.WriteLogLine(LogPath, TraceLevel.Info, "預設目錄清單設定完成。");
				}
				try
				{
					File.ReadAllLines(localConfigFile);
					LogSystem.WriteLogLine(LogPath, TraceLevel.Info, "讀取本機設定檔案。");
				}
				catch
				{
					LogSystem.WriteLogLine(LogPath, TraceLevel.Info, "本機設定檔案不存在。");
				}
				try
				{
					File.ReadAllLines(fileCheckFile);
					LogSystem.WriteLogLine(LogPath, TraceLevel.Info, "讀取檔案檢查設定。");
				}
				catch
				{
					LogSystem.WriteLogLine(LogPath, TraceLevel.Info, "檔案檢查設定不存在。");
				}
				if (reachableHosts.Count != 0)
				{
					// From here, host entries hold only addresses, without their ';' fields.
					hosts = reachableHosts.ToArray();
				}
				for (int l = 0; l < hosts.Length; l++)
				{
					try
					{
						List<Thread> threads = new List<Thread>();
						// Each host gets WorkDir/prefix_host; a leftover folder from an earlier
						// run is deleted first.
						workFolder = Path.Combine(WorkDir, folderPrefix + "_" + hosts[l]);
						LogSystem.WriteLogLine(LogPath, TraceLevel.Info, "建立本次下載暫存目錄。");
						if (Directory.Exists(workFolder))
						{
							try
							{
								Directory.Delete(workFolder, true);
							}
							catch
							{
								LogSystem.WriteLogLine(LogPath, TraceLevel.Info, "暫存目錄刪除失敗。");
							}
						}
						LogSystem.WriteLogLine(LogPath, TraceLevel.Info, "開始取得遠端下載目錄清單。");
						LogSystem.WriteLogLine(LogPath, TraceLevel.Info, "SSH 取檔清單已排除無法登入主機清單。");
						// Each host expands the configured remoteFiles into its own listing.
						string[] listedFiles = ListRemoteFilesForAll(hosts[l].Split(';')[0], accountProfile.Account, accountProfile.Password, accountProfile.Port, remoteFiles);
						if (hosts[l].Split(';').Length >= 2)
						{
							if (accountProfile.Password != "")
							{
								SshSyncWorker worker = new SshSyncWorker();
								worker.Configure(hosts[l].Split(';')[0], accountProfile.Account, accountProfile.Password, accountProfile.Port, listedFiles, workFolder);
								threads.Add(new Thread(worker.RunTransfer));
								threads[threads.Count - 1].IsBackground = true;
								threads[threads.Count - 1].Start();
								// The monitor runs on its own thread while this thread spins on
								// IsAlive. It aborts the transfer once WaitCounter passes 15000 or
								// TimedOut is set.
								new Thread(worker.MonitorTimeout) { IsBackground = true }.Start();
								do
								{
									if (WaitCounter > 15000 || worker.TimedOut)
									{
										threads[threads.Count - 1].Abort();
									}
								}
								while (threads[threads.Count - 1].IsAlive);
								threads[threads.Count - 1].Abort();
								if (WaitCounter > 15000 || worker.TimedOut)
								{
									worker = null;
									continue;
								}
								worker = null;
							}
							else
							{
								LogSystem.WriteLogLine(LogPath, TraceLevel.Info, "主機密碼異常;密碼未設定。");
								continue;
							}
						}
						else
						{
							if (accountProfile.Password != "")
							{
								SshSyncWorker worker = new SshSyncWorker();
								worker.Configure(hosts[l].Split(';')[0], accountProfile.Account, accountProfile.Password, accountProfile.Port, listedFiles, workFolder);
								threads.Add(new Thread(worker.RunTransfer));
								threads[threads.Count - 1].IsBackground = true;
								threads[threads.Count - 1].Start();
								new Thread(worker.MonitorTimeout) { IsBackground = true }.Start();
								do
								{
									if (WaitCounter > 15000 || worker.TimedOut)
									{
										threads[threads.Count - 1].Abort();
									}
								}
								while (threads[threads.Count - 1].IsAlive);
								threads[threads.Count - 1].Abort();
								// After a timeout the loop waits 10 s and moves to the next host
								// without zipping.
								if (WaitCounter > 15000 || worker.TimedOut)
								{
									LogSystem.WriteLogLine(LogPath, TraceLevel.Info, "下載檔案過大，或傳輸時間超過15秒，暫停執行15秒，等待網路頻寬等待線程逾時。");
									Thread.Sleep(10000);
									continue;
								}
								// A failed transfer is not retried; the next host is tried
								// instead.
								if (!worker.Succeeded)
								{
									LogSystem.WriteLogLine(LogPath, TraceLevel.Info, "sFTP下載檔案失敗，本批次不進行反復下載，遇到網路斷線原因保留檔案。");
									continue;
								}
							}
							else
							{
								LogSystem.WriteLogLine(LogPath, TraceLevel.Info, "主機密碼未設定，略過此主機。");
								continue;
							}
						}
						LogSystem.WriteLogLine(LogPath, TraceLevel.Info, "壓縮本次下載檔案目錄;");
						// Zips the work folder into a sibling .zip, then deletes the folder and
						// ends the run with 0.
						ZipdotNETFunction.ZipDirectory(new string[]
						{
							workFolder,
							workFolder + ".zip"
						}, "");
						LogSystem.WriteLogLine(LogPath, TraceLevel.Info, ".NET 壓縮成功。");
						try
						{
							if (Directory.Exists(workFolder))
							{
								Directory.Delete(workFolder, true);
								LogSystem.WriteLogLine(LogPath, TraceLevel.Info, "清除暫存已下載檔案。");
							}
						}
						catch
						{
							LogSystem.WriteLogLine(LogPath, TraceLevel.Info, "目錄使用異常。");
						}
						return 0;
					}
					catch (Exception ex)
					{
						// Any exception for this host cleans up its work folder, logs the reason
						// and falls through to the next host.
						try
						{
							if (Directory.Exists(workFolder))
							{
								Directory.Delete(workFolder, true);
								LogSystem.WriteLogLine(LogPath, TraceLevel.Info, "清除暫存已下載檔案。");
							}
						}
						catch
						{
							LogSystem.WriteLogLine(LogPath, TraceLevel.Info, "目錄使用異常。");
						}
						LogSystem.WriteLogLine(LogPath, TraceLevel.Info, "下載主機檔案遇到異常;IP=" + hosts[l].Split(';')[0] + ";原因：" + ex.Message);
					}
				}
				try
				{
					// Reached only when no host completed. It removes the last host's work folder
					// before returning 1.
					if (Directory.Exists(workFolder))
					{
						Directory.Delete(workFolder, true);
						LogSystem.WriteLogLine(LogPath, TraceLevel.Info, "清除暫存已下載檔案。");
					}
				}
				catch (Exception ex)
				{
					LogSystem.WriteLogLine(LogPath, TraceLevel.Info, "目錄使用異常。原因：" + ex.Message);
				}
				return 1;
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex.Message);
				return 1;
			}
		}

		/// <summary>
		/// Adapts TryConnect to IConnectionVerifier for AccountProfile. Any failure is logged
		/// through LogConnectionError, its rethrow is swallowed, and false is returned.
		/// </summary>
		private class ConnectionVerifier : IConnectionVerifier
		{
			bool IConnectionVerifier.TestConnection(string host, int port, string account, string password)
			{
				try
				{
					SshSyncWorker.TryConnect(host, account, password, port);
					return true;
				}
				catch (Exception ex)
				{
					try
					{
						SshSyncWorker.LogConnectionError(ex);
					}
					catch
					{
					}
					return false;
				}
			}
		}
	}
}
