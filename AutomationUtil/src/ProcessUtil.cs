/*
 * Helpers that report on the running program, start and stop other processes, call a method in
 * another assembly by name, and let a program replace itself with a newer copy of its folder. The
 * program's name and folder come from the first command-line argument. CheckAndUpdateMyself builds
 * on them and runs twice. From the install folder it stages a copy under the local
 * application-data folder and starts that copy. From the copy it writes the update back and starts
 * the original again. The process launchers differ in whether they use the shell, redirect output,
 * show a window and wait for the exit code.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using System.Reflection;
using System.Windows.Forms;

namespace AutomationUtil
{
    /// <summary>
    /// All members are static, so calls share no state except the file system and the running
    /// processes.
    /// </summary>
    public class ProcessUtil
    {
        /// <summary>
        /// Builds "(Ver:Major.Minor Build:digits)" from the executing assembly, so version 1.2
        /// gives "(Ver:1.2 Build:" followed by eight digits and ")". The digits are not a stored
        /// build number. They are the two-digit year, month, day and hour of the assembly file's
        /// last write time, so they change whenever the file is rewritten.
        /// </summary>
        public static string GetBuildString()
        {
            Assembly bb;
            bb = Assembly.GetExecutingAssembly();
            Version vv;
            DateTime dd;
            vv = bb.GetName().Version; 
            dd = System.IO.File.GetLastWriteTime(bb.Location);

            string OutputMessage;
            OutputMessage = "(Ver:" + vv.Major.ToString() + "." + vv.Minor.ToString() + " Build:" + dd.ToString("yyMMddHH") + ")";
            return OutputMessage;
        }

        /// <summary>
        /// Returns the program's file name from the first command-line argument and adds ".exe"
        /// when it has no extension. For example, "C:\app\tool" gives "tool.exe", and
        /// "C:\app\tool.exe" stays "tool.exe".
        /// </summary>
        public static string GetMyselfWithExeName()
        {
            string[] args;
            args = Environment.GetCommandLineArgs();
            int Index;
            // The name follows the last backslash, or under Mono the last '/'. With neither,
            // Index is -1, so Substring(Index + 1) returns the whole argument.
            Index = args[0].LastIndexOfAny(new char[] { '\\', Path.DirectorySeparatorChar });
            // A separator at position 0 is not treated as a folder. Index becomes -1, and the
            // whole argument, separator included, is returned.
            if (Index == 0)
            {
                Index = -1; //it's just me, not dir
            }
            string myNameAndBuild;
            myNameAndBuild = args[0].Substring(Index + 1);

            FileInfo me;
            me = new FileInfo(args[0]);
            // FileInfo.Extension is empty, not null, for a name without a dot, so the empty-string
            // test is the one that adds ".exe".
            if (me.Extension == null || me.Extension == "")
            {
                myNameAndBuild = myNameAndBuild + ".exe";
            }
            return myNameAndBuild;
        }

        /// <summary>
        /// Drops the last four characters of the name from GetMyselfWithExeName, so "tool.exe"
        /// gives "tool". CheckAndUpdateMyself uses this result to name and recognise its staging
        /// folders.
        /// </summary>
        public static string GetMyselfWithoutExeName()
        {
            string myNameWithExe = GetMyselfWithExeName();
            return myNameWithExe.Substring(0, myNameWithExe.Length - 4);
        }

        /// <summary>
        /// Example result: "tool.exe (Ver:1.2 Build:" followed by eight digits and ")".
        /// </summary>
        public static string GetMyNameAndBuildString()
        {
            string myName = GetMyselfWithExeName();
            string myNameAndBuild = myName + " " + GetBuildString();
            return myNameAndBuild;
        }

        /// <summary>
        /// Runs the text through CMD.exe /C, so pipes and built-in shell commands work. It blocks
        /// until the command ends and returns only what the command writes to standard output;
        /// standard error is not captured.
        /// </summary>
        public static string RunShellCommand(string CommandLine)
        {
            using (TraceSystem TracerSystem = new TraceSystem("CommandLine=" + CommandLine))
            {
                Process Proc = new Process();
                string OutputMessage = "";

                //Start the process
                Proc.StartInfo.UseShellExecute = false;
                Proc.StartInfo.RedirectStandardOutput = true;
                Proc.StartInfo.CreateNoWindow = true;
                Proc.StartInfo.FileName = "CMD.exe";
                Proc.StartInfo.Arguments = "/C " + CommandLine;
                // Output is read to the end before WaitForExit. Waiting first could hang if the
                // child filled the pipe buffer and blocked on writing.
                Proc.Start();

                //Attach the output for reading
                OutputMessage = Proc.StandardOutput.ReadToEnd();

                //Wait for process to finish
                Proc.WaitForExit();

                TracerSystem.WriteLine("output=" + OutputMessage, TraceLevel.Verbose);
                return OutputMessage;
            }
        }

        /// <summary>
        /// Starts the program through the shell and returns at once. No output is captured and the
        /// exit code is never seen.
        /// </summary>
        public static void InvokeConsoleProgram(string FullPath, string Args, bool MinimumWindow)
        {
            string Output = null;
            _RunConsole(FullPath, Args, ref Output, false, MinimumWindow);
        }


        /// <summary>
        /// Shared launcher. With WaitForExit, the program runs without the shell so its standard
        /// output can be redirected, and the real exit code is returned. Without it, the shell
        /// starts the program and 0 comes back at once, which says nothing about the program's
        /// result. The working directory is the program's own folder, so relative paths it uses
        /// resolve there.
        /// </summary>
        private static int _RunConsole(string FullPath, string Args, ref string Output, bool WaitForExit, bool MinimumWindow)
        {
            Process Proc = new Process();
            FileInfo myfile = new FileInfo(FullPath);

            // Redirecting output requires UseShellExecute to be false, which is why each branch
            // sets the two together.
            if (WaitForExit)
            {
                Proc.StartInfo.UseShellExecute = false;
                Proc.StartInfo.RedirectStandardOutput = true;
                Proc.StartInfo.CreateNoWindow = true;
            }
            else
            {
                Proc.StartInfo.UseShellExecute = true;
                Proc.StartInfo.RedirectStandardOutput = false;
                Proc.StartInfo.CreateNoWindow = true;
            }
            if (MinimumWindow)
            {
                Proc.StartInfo.WindowStyle = ProcessWindowStyle.Minimized;
            }
            else
            {
                Proc.StartInfo.WindowStyle = ProcessWindowStyle.Normal;
            }
            Proc.StartInfo.WorkingDirectory = myfile.DirectoryName;

            Proc.StartInfo.FileName = myfile.FullName;
            Proc.StartInfo.Arguments = Args;
            Proc.Start();
            
            if (WaitForExit)
            {
                // The output is always read, so a child that writes much does not block. A null
                // Output means the caller does not want the text, and it stays null.
                string text = Proc.StandardOutput.ReadToEnd();
                if (Output != null)
                {
                    Output = text;
                }

                Proc.WaitForExit();
                return Proc.ExitCode;
            }
            else
            {
                return 0;
            }
                        
        }

        //For Console Application
        public static int InvokeConsoleProgramAndWait(string FullPath, string Args, ref string Output)
        {
            // Setting Output to an empty string, not null, is what makes _RunConsole store the
            // captured text in it.
            Output = "";
            return _RunConsole(FullPath, Args, ref Output, true, false);
        }
        /// <summary>
        /// Same wait and exit code as the overload above, but Output stays null, so the captured
        /// text is read and discarded.
        /// </summary>
        public static int InvokeConsoleProgramAndWait(string FullPath, string Args)
        {
            string Output = null;
            return _RunConsole(FullPath, Args, ref Output, true, false);
        }


        /// <summary>
        /// Starts the program through the shell in a normal, visible window, with its own folder as
        /// the working directory. With WaitExit, the exit code is logged and returned; otherwise 0
        /// comes back at once.
        /// </summary>
        public static int InvokeAndShowConsoleProgram(string FullPath, string Args, bool WaitExit)
        {
            using (TraceSystem TracerSystem = new TraceSystem("FullPath=" + FullPath + ", Args=" + Args + ", WaitExit=" + WaitExit))
            {
                Process Proc = new Process();
                FileInfo myfile = new FileInfo(FullPath);

                Proc.StartInfo.UseShellExecute = true;
                Proc.StartInfo.RedirectStandardOutput = false;
                Proc.StartInfo.CreateNoWindow = false;
                Proc.StartInfo.WindowStyle = ProcessWindowStyle.Normal;
                Proc.StartInfo.WorkingDirectory = myfile.DirectoryName;
                Proc.StartInfo.FileName = myfile.FullName;
                Proc.StartInfo.Arguments = Args;
                Proc.Start();

                if (WaitExit)
                {
                    Proc.WaitForExit();
                    TracerSystem.WriteLine("return code=" + Proc.ExitCode, TraceLevel.Verbose);
                    return Proc.ExitCode;
                }
                else
                {
                    return 0;
                }
            }
        }


        /// <summary>
        /// Starts the program directly, without the shell, and returns at once. The result is the
        /// FileInfo of the started path, not the process, so the caller cannot wait on it or read
        /// its exit code.
        /// </summary>
        public static FileInfo InvokeGuiProgram(string FullPath, string Args)
        {
            using (TraceSystem TracerSystem = new TraceSystem("FullPath = " + FullPath + ", Args = " + Args))
            {
                Process Proc = new Process();
                FileInfo myfile = new FileInfo(FullPath);

                Proc.StartInfo.UseShellExecute = false;
                Proc.StartInfo.RedirectStandardOutput = false;
                Proc.StartInfo.CreateNoWindow = true;
                Proc.StartInfo.WindowStyle = ProcessWindowStyle.Normal;
                Proc.StartInfo.WorkingDirectory = myfile.DirectoryName;
                Proc.StartInfo.FileName = myfile.FullName;
                Proc.StartInfo.Arguments = Args;
                Proc.Start();

                return myfile;
            }
        }

        /// <summary>
        /// Returns the program's folder with a trailing backslash, so "C:\app\tool.exe" gives
        /// "C:\app\".
        /// </summary>
        public static string GetMyselfDir()
        {
            string[] args;
            args = Environment.GetCommandLineArgs();
            int Index;
            Index = args[0].LastIndexOfAny(new char[] { '\\', Path.DirectorySeparatorChar });
            // If there is no separator, or it is only at the start, the current directory is used
            // instead of the program's folder.
            if (Index <= 0)
            {
                return Environment.CurrentDirectory + "\\"; //it's just me, not dir
            }
            string myDir;
            // Keeping Index + 1 characters includes the final separator. Where that is '/' (Mono),
            // it becomes a backslash, so the result always ends with one.
            myDir = args[0].Substring(0, Index + 1);
            if (!myDir.EndsWith("\\"))
            {
                myDir = args[0].Substring(0, Index) + "\\";
            }

            return myDir;
        }


        //kill processname
        public static bool KillProcess(string ProcName)
        {

            // Names are matched without the ".exe" extension, as GetProcessesByName expects. Each
            // match gets one Kill call, and the method does not wait for the processes to exit. A
            // true result means none was found or no Kill threw, not that all are already gone.
            using (TraceSystem TracerSystem = new TraceSystem("ProcName=" + ProcName))
            {
                Process[] theprocs;
                theprocs = System.Diagnostics.Process.GetProcessesByName(ProcName);

                //totally gone
                if (theprocs.Length < 1)
                {
                    TracerSystem.WriteLine("no process is found", TraceLevel.Verbose);
                    return true;
                }


                bool AllKilled = true;
                foreach (Process aproc in theprocs)
                {
                    try
                    {
                        TracerSystem.WriteLine("try to kill process", TraceLevel.Verbose);
                        aproc.Kill();
                    }
                    catch (Exception)
                    {
                        // A failure on one process does not stop the loop. The remaining processes
                        // are still tried; only the result becomes false.
                        AllKilled = false;
                    }
                }
                return AllKilled;
            }
        }


        /// <summary>
        /// Calls KillProcess about once a second until it returns true. Timeout counts failed
        /// attempts: with Timeout 2, attempts run at about 0, 1 and 2 seconds, and the third
        /// failure returns false. That is Timeout + 1 attempts with Timeout pauses between them.
        /// </summary>
        public static bool KillProcessWithTimeout(string ProcName, int Timeout)
        {
            using (TraceSystem TracerSystem = new TraceSystem("ProcName=" + ProcName + ", Timeout=" + Timeout))
            {
                bool TotalGone;
                int TimeCount = 0;
                while (true)
                {
                    TotalGone = KillProcess(ProcName);
                    if (TotalGone == true)
                    {
                        return true;
                    }
                    //在超时时间里，不停的尝试KillProcess，在超时时间后，又尝试了最后一次
                    TimeCount = TimeCount + 1;

                    if (TimeCount > Timeout)
                    {
                        return false;
                    }

                    System.Threading.Thread.Sleep(1000);

                }
            }

        }


        /// <summary>
        /// Polls about once a second until no process with the name exists, then returns the
        /// seconds slept (0 if it was already gone). Otherwise it returns -1. With Timeout 2,
        /// checks happen at 0, 1 and 2 seconds, and -1 follows the third sleep. Even Timeout 0
        /// sleeps once before giving up.
        /// </summary>
        public static int WaitProcessGone(string ProcName, int Timeout)
        {
            using (TraceSystem TracerSystem = new TraceSystem("ProcName=" + ProcName + ", Timeout=" + Timeout))
            {
                int TimeCount = 0;
                do
                {
                    Process[] theprocs;
                    theprocs = System.Diagnostics.Process.GetProcessesByName(ProcName);

                    //totally gone
                    if (theprocs.Length < 1)
                    {
                        TracerSystem.WriteLine("process is gone, take time=" + TimeCount, TraceLevel.Verbose);
                        return TimeCount;
                    }

                    System.Threading.Thread.Sleep(1000);
                    TimeCount = TimeCount + 1;

                } while (TimeCount <= Timeout);
                TracerSystem.WriteLine("process not gone after timeout", TraceLevel.Warning);
                return -1;
            }
        }

        /// <summary>
        /// Process.GetProcessById throws ArgumentException when no running process has that id, and
        /// the exception reaches the caller.
        /// </summary>
        public static string GetProcessNameByID(int ProcID)
        {
            Process proc;
            proc = Process.GetProcessById(ProcID);
            return proc.ProcessName;
        }

        //如果自己更新成功，返回true
        //返回true后，调用者应该退出程序
        //SkipSrcDirKeys: src中包含(semicolon semicolon separated)的都不拷贝, Ex:"svn;git;tmp" means all subdirs that contain 'svn', 'git' or 'tmp' will not be copied
        //SkipSrcFileKeys: src中包含(semicolon semicolon separated)的都不拷贝, Ex:"svn;git;tmp" means all files that contain 'svn', 'git' or 'tmp' will not be copied
        public static bool CheckAndUpdateMyself(string SrcPath, string SkipSrcDirKeys, string SkipSrcFileKeys, List<string> CopyMyFileNameList)
        {
            // The update takes two launches of the program. From the install folder, it stages the
            // source in a fresh folder, adds the files listed in CopyMyFileNameList, records the
            // install folder in a text file there and starts the staged copy. From that copy,
            // recognised by the folder-name marker, it writes the source into the recorded install
            // folder, puts the listed files back and starts the original. Both branches return
            // true after starting the other copy; an exception is logged and gives false.
            using (TraceSystem TracerSystem = new TraceSystem("SrcPath=" + SrcPath))
            {
                // The marker string ends every staging folder name. Both the cleanup loop and the
                // branch test below use it to recognise those folders.
                string newDirAbsnameCharSet = "_a98fnmgg53209ierdagaer@fdga";
                // The parts are the program name without extension, then day, hour, minute and
                // second digits, the marker and a backslash. NewDevelAbsname therefore already
                // ends with a separator, so file names are appended to it directly.
                string NewDirName = DateTime.Now.ToString("ddHHmmss") + newDirAbsnameCharSet + "\\"; //在AppData目录下新建一个目录
                //Get Myself executable name
                string MyselfName;
                MyselfName = GetMyselfWithExeName();
                string MyselfNameWithoutExe;
                MyselfNameWithoutExe = GetMyselfWithoutExeName();
                string MyselfDir;
                MyselfDir = GetMyselfDir();
                string TmpDir;
                TmpDir = System.Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);


                string NewDevelCopiedon = MyselfNameWithoutExe + NewDirName;
                string NewDevelAbsname = TmpDir + "\\" + NewDevelCopiedon;
                string invaidNewDevelAbsname = "";
                try
                {
                    //如果自己位于DevelCopies目录时，这时候不是去更新自己，而是去恢复老目录并且把自己拷贝过去，并且开始执行自己，然后退出
                    if (MyselfDir.EndsWith(newDirAbsnameCharSet + "\\") == false)
                    {
                        //first clean up the obsolete develcopied
                        DirectoryInfo di = new DirectoryInfo(TmpDir);


                        //临时目录中，有很多develcopied
                        //只要不是当前的，其他都删除
                        foreach (DirectoryInfo subdi in di.GetDirectories())
                        {
                            // Only this program's staging folders are removed, because both its
                            // name and the marker must appear. This includes folders left by
                            // earlier updates.
                            if (subdi.Name.Contains(MyselfNameWithoutExe) == true && subdi.Name.Contains(newDirAbsnameCharSet) == true)
                            {
                                FileSystem.DeleteFolderByDosCommand(subdi.FullName);
                            }

                        }

                        //检查是否需要更新
                        if (FileSystem.CheckIfDirDifferent(SrcPath, MyselfDir, SkipSrcDirKeys, SkipSrcFileKeys) == false)
                        {
                            // The install folder already matches the source, so nothing is staged
                            // and the caller keeps running.
                            TracerSystem.WriteLine("no need to update", TraceLevel.Verbose);
                            return false;
                        }

                        //防止 搜狗（拼音桌面插件） 或几何画板对首输入的ctrl+c,ctrl+v的屏蔽
                        System.Threading.Thread.Sleep(3000); //过3秒再做事

                        //make a copy in Temp dir
                        Directory.CreateDirectory(NewDevelAbsname); //不用判断是否已经存在，我自己生成的目录名都是独一无二的
                        FileSystem.SyncWithSourceDir(SrcPath, NewDevelAbsname, SkipSrcDirKeys, SkipSrcFileKeys, 0, true);


                        System.Threading.Thread.Sleep(1000); //过1秒再做事

                        // These files are copied after the sync with overwrite. For those names,
                        // the install folder's versions are what end up in the staging folder.
                        foreach (string aFilename in CopyMyFileNameList)
                        {
                            FileInfo fi = new FileInfo(MyselfDir + aFilename);

                            if (fi.Exists == false)
                            {
                                TracerSystem.WriteLine("backup file doesn't exist: " + fi.FullName, TraceLevel.Warning);
                                continue;
                            }
                            TracerSystem.WriteLine("backup my file:" + fi.FullName + " to dir:" + NewDevelAbsname, TraceLevel.Verbose);
                            File.Copy(fi.FullName, NewDevelAbsname + fi.Name, true);
                        }


                        TracerSystem.WriteLine("writing original path into " + NewDevelAbsname + "myoldpath_wt8u4r8347q3we.txt", TraceLevel.Verbose);
                        // The install folder path goes into a fixed-name text file inside the
                        // staging folder. The second branch reads it back to know where to write
                        // the update.
                        using (StreamWriter sw = new StreamWriter(NewDevelAbsname + "myoldpath_wt8u4r8347q3we.txt", false))
                        {
                            sw.WriteLine(MyselfDir);
                        }

                        invaidNewDevelAbsname = NewDevelAbsname + MyselfName;
                        // InvokeAndShowConsoleProgram makes the staged copy's own folder its
                        // working directory, and the second branch relies on that to open the path
                        // file by its bare name. The call does not wait, so returning true lets
                        // the caller exit while the copy runs.
                        InvokeAndShowConsoleProgram(invaidNewDevelAbsname, "", false);
                        return true;
                    }
                    else
                    {
                        //防止 搜狗（拼音桌面插件） 或几何画板对首输入的ctrl+c,ctrl+v的屏蔽
                        System.Threading.Thread.Sleep(3000); //过3秒再做事

                        TracerSystem.WriteLine("read original path from myoldpath_wt8u4r8347q3we.txt", TraceLevel.Verbose);
                        // The file name is relative, so it resolves against the current directory.
                        // That is the staging folder when the first branch started this copy.
                        using (StreamReader sr = new StreamReader("myoldpath_wt8u4r8347q3we.txt", false))
                        {
                            // MyselfDir now holds the install folder, read from the file's first
                            // line, and the write-back and relaunch below target it.
                            // GetMyselfDir() still returns the staging folder.
                            MyselfDir = sr.ReadLine();
                        }
                        FileSystem.SyncWithSourceDir(SrcPath, MyselfDir, SkipSrcDirKeys, SkipSrcFileKeys, 0, true);
                        // The files backed up into the staging folder are copied back over the
                        // install folder after the sync. Any that are missing are skipped without
                        // a log line.
                        foreach (string aPath in CopyMyFileNameList)
                        {
                            FileInfo fi = new FileInfo(GetMyselfDir() + aPath);
                            if (fi.Exists == false)
                            {
                                continue;
                            }
                            TracerSystem.WriteLine("restore my file:" + fi.FullName + " to dir:" + MyselfDir, TraceLevel.Verbose);
                            File.Copy(fi.FullName, MyselfDir + fi.Name, true);
                        }

                        invaidNewDevelAbsname = MyselfDir + MyselfName;


                        // The original program is started again from its install folder. This copy
                        // returns true so its caller can exit.
                        InvokeAndShowConsoleProgram(invaidNewDevelAbsname, "", false);
                        return true;
                    }
                }
                catch (Exception thex)
                {
                    TracerSystem.WriteLine(thex.Message, TraceLevel.Error);
                    return false;
                }
            }
        }

        /// <summary>
        /// Works out the module name. A path starting with two backslashes, or containing a drive
        /// colon, gives its file name, so "c:\bin\lib.dll" gives "lib.dll". Any other string is
        /// used as both the assembly path and the module name.
        /// </summary>
        public static object RunMethodInAssembly(string AssembleyName, string ClassName, string MethodName, object[] Arguments)
        {
            string ModuleName = "";
            if (AssembleyName.StartsWith("\\\\") == true || AssembleyName.Contains(":"))
            {
                FileInfo fi;
                fi = new FileInfo(AssembleyName);
                ModuleName = fi.Name;
            }
            else
            {
                ModuleName = AssembleyName;
            }
            return RunMethodInAssembly(AssembleyName, ModuleName, ClassName, MethodName, Arguments);
            

        }

        //Sample: RunMethodInAssembly("c:\\project\\alibackup\\bin\\Debug\\alibackup.exe", "alibackup.exe", "AliBackup", "getName", null);
        public static object RunMethodInAssembly(string AssembleyName, string ModuleName, string ClassName, string MethodName, object[] Arguments)
        {
            // Loads the assembly file, finds the module by name and picks the class by
            // case-insensitive name; the last match wins if several differ only in case. It then
            // creates an instance with Activator.CreateInstance, which needs a parameterless
            // constructor, and invokes the method with Arguments, which must match its parameters
            // (null for none). Each lookup that comes back null raises an exception naming what
            // was missing. Every exception is logged and rethrown.
            using (TraceSystem TracerSystem = new TraceSystem("AssembleyName=" + AssembleyName + 
                ", ClassName=" + ClassName + 
                ", MethodName=" + MethodName))
            {
                try
                {
                    Assembly LibassemblyInfo = null;
                    Module LibModuleInfo = null;
                    Type LibTypeInfo = null;
                    MethodInfo MethodInfo = null;
                    object LibInst = null;

                    ////Add a reference
                    LibassemblyInfo = Assembly.LoadFrom(AssembleyName);

                    //Get Library Infomation,This step must have
                    LibModuleInfo = LibassemblyInfo.GetModule(ModuleName);
                    if (LibModuleInfo == null)
                    {
                        throw new Exception("failed to find module(" + ModuleName + ") in assembly(" + AssembleyName + ")");
                    }


                    //Find the type
                    foreach (Type LibType in LibModuleInfo.GetTypes())
                    {
                        if (LibType.Name.ToLower() == ClassName.ToLower())
                        {
                            //Get the Class:ClassName
                            LibTypeInfo = LibType;
                        }
                    }
                    if (LibTypeInfo == null)
                    {
                        throw new Exception("failed to find class(" + ClassName + ") in module(" + ModuleName + ") in assembly(" + AssembleyName + ")");
                    }


                    //Get the method
                    MethodInfo = LibTypeInfo.GetMethod(MethodName);
                    // GetMethod(name) looks only at public methods, and it throws for an
                    // overloaded name rather than returning null.
                    if (MethodInfo == null)
                    {
                        throw new Exception("failed to find method (" + MethodName + ") of class (" + ClassName + ") in module(" + ModuleName + ") in assembly(" + AssembleyName + ")");
                    }

                    //Crate an Instance
                    LibInst = Activator.CreateInstance(LibTypeInfo);
                    if( LibInst == null)
                    {
                        throw new Exception("failed to create run instance for the method (" + MethodName + ") of class (" + ClassName + ") in module(" + ModuleName + ") in assembly(" + AssembleyName + ")");
                    }


                    object ReturnValue;
                    // An exception thrown inside the invoked method arrives wrapped in
                    // TargetInvocationException. The logged Message is the wrapper's, and the
                    // original error is in InnerException.
                    ReturnValue = MethodInfo.Invoke(LibInst, Arguments);

                    return ReturnValue;


                }
                catch (Exception ee)
                {
                    TracerSystem.WriteLine(ee.Message, TraceLevel.Error);
                    throw ee;
                }
            }
        }


    }
}
