/*
 * Writes timestamped, indented trace lines through System.Diagnostics.Trace, and uses each
 * TraceSystem instance to mark a scope: the constructor logs "> " with the caller's method,
 * folder, file and line, then raises the indent. Dispose logs "< " for the same caller after
 * lowering the indent, so nested using blocks show as nested text. The indent, switch and file
 * listener are static, so every instance shares them. Nothing is written until the switch is on,
 * usually through Enable, which sets a log file listener and a console listener.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace AutomationUtil
{
  // Usage:
  //   using (TraceSystem AppTrace = new TraceSystem(MoreInfo)) { ... }
  public class TraceSystem : IDisposable
  {
    private static string mLogFilePath = "";
    /// <summary>
    /// Gates every write method, all of which return at once while it is off; BooleanSwitch takes
    /// its initial value from the "DebugBoolSwitch" entry in the application config.
    /// </summary>
    private static BooleanSwitch mWriteTrace = new BooleanSwitch("DebugBoolSwitch", "Enable Trace Switch in config file");
    private static TraceSwitch mLevelSwitch = new TraceSwitch("TraceLevelSwitch", "Trace Level Switch in config file");
    /// <summary>
    /// Count of spaces written before each message; it rises by 2 per open scope and is clamped at
    /// 0 when a scope closes.
    /// </summary>
    private static int mTraceIndentSpace = 0;
    /// <summary>
    /// Kept so a later LogFilePath change can remove and close the old file listener before adding
    /// the new one.
    /// </summary>
    private static TextWriterTraceListener mMoreListener = null;
    public const string TRACE_TIME_STRING_FORMAT = "HH:mm:ss";
    public const string TRACE_FILE_NAME_FORMAT = "MMdd-HHmm";
    private bool mDisposed = false;

    // Private functions

    /// <summary>
    /// Get string of function stack info.
    /// Assume this function is not called by any #define DEBUG functions.
    /// </summary>
    /// <returns>(string) info.</returns>
    private string _GetFuncStackInfoString()
    {
      try
      {
        // This constructor captures data at the time it was created
        StackTrace theStackTrace = new StackTrace(0, true);
        // The 0-index stack frame contains info for current function. 
        // The 1-index stack frame contains info for calling function. 
        StackFrame theThisStackFrame = theStackTrace.GetFrame(4); // to skip the internal trace functions
        string theThisFilePath = theThisStackFrame.GetFileName();
        FileInfo theThisFile = new FileInfo(theThisFilePath);
        DirectoryInfo theFileDir = new DirectoryInfo(theThisFile.DirectoryName);

        if (theThisStackFrame != null)
        {
          // Produces text such as "Run() (src\Program.cs:42) ".
          return theThisStackFrame.GetMethod().Name + "() (" + theFileDir.Name + @"\" + theThisFile.Name + ":" +
              theThisStackFrame.GetFileLineNumber() + ") ";
        }
        else
        {
          return "(ERR:Null StackFrame) ";
        }
      }
      catch (Exception ex)
      {
        // Any failure, for example a frame with no file name, yields "(ERR:message) " instead of
        // throwing.
        return "(ERR:" + ex.Message + ") ";
      }
    }

    /// <summary>
    /// Adds one stack frame so the constructor path has the same depth as the Dispose path, which
    /// frame index 4 relies on.
    /// </summary>
    private void _WriteFuncInfo2(string MoreInfo, bool AddIndent)
    {
      _WriteFuncInfo(MoreInfo, AddIndent);
    }
    /// <summary>
    /// This is the only Write output function can affect the indent.
    /// </summary>
    /// <param name="MoreInfo">(string) more info. Empty string "" is ok.</param>
    private void _WriteFuncInfo(string MoreInfo, bool AddIndent)
    {
      if (!mWriteTrace.Enabled) { return; }

      string theTraceStr = "";
      try
      {
        if (AddIndent)
        {
          theTraceStr = "> " + this._GetFuncStackInfoString();
        }
        else
        {
          theTraceStr = "< " + this._GetFuncStackInfoString();
          // Lowered before writing, so a closing line aligns with its opening line. For example,
          // an open at indent 0 writes and then sets 2, and the matching close sets 0 and then
          // writes.
          mTraceIndentSpace = mTraceIndentSpace - 2;
          if (mTraceIndentSpace < 0)
          {
            mTraceIndentSpace = 0;
          }
        }
        if (MoreInfo != null && MoreInfo.Length > 0)
        {
          theTraceStr += MoreInfo;
        }
        // The "> " or "< " start keeps WriteLine from adding its "~ " marker.
        WriteLine(theTraceStr, TraceLevel.Verbose);
        if (AddIndent)
        {
          mTraceIndentSpace = mTraceIndentSpace + 2;
        }
      }
      catch (Exception ex)
      {
        // A failing listener is reported on the console; the program goes on.
        Console.WriteLine("[TraceSystem:_WriteFuncInfo()] error = " + ex.Message);
      }
    }

    // Public Constructor/Destructor
    public TraceSystem()
    {
      _WriteFuncInfo2("", true);
    }
    public TraceSystem(string MoreInfo)
    {
      _WriteFuncInfo2(MoreInfo, true);
    }
    public TraceSystem(string MoreInfo, string TheLogFilePath)
    {
      LogFilePath = TheLogFilePath;
      _WriteFuncInfo2(MoreInfo, true);
    }
    // .NET Framework implementation of the Dispose pattern.
    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }
    private void Dispose(bool disposing)
    {
      // Only the first call writes the exit line, and Dispose() suppresses the finalizer. An
      // instance that is never disposed writes its exit line later, from the finalizer.
      if (!mDisposed)
      {
        _WriteFuncInfo("", false);
      }
      mDisposed = true;
    }
    ~TraceSystem()
    {
      Dispose(false);
    }

    // Public Static Functions
    public static bool Enabled
    {
      get { return mWriteTrace.Enabled; }
      set
      {
        mWriteTrace.Enabled = value;
        // The console listener is named, so setting it twice replaces it instead of doubling the
        // console output.
        if (value)
        {
          // Removes the default listener so console output is not doubled.
          Trace.Listeners.Remove("Default"); // Not remove default, Console output will be double.
          Trace.Listeners.Remove("Console");
          Trace.Listeners.Add(new TextWriterTraceListener(Console.Out, "Console"));
          Trace.AutoFlush = true;
        }
      }
    }
    public static string LogFilePath
    {
      get { return mLogFilePath; }
      set
      {
        // Null or empty values are ignored and the current file listener stays.
        if (value != null && value.Length > 0)
        {
          if (mMoreListener != null)
          {
            Trace.Listeners.Remove(mMoreListener);
            mMoreListener.Close();
          }
          mLogFilePath = value;
          mMoreListener = new TextWriterTraceListener(mLogFilePath);
          Trace.Listeners.Add(mMoreListener);

        }
      }
    }

    public void WriteLine(string Message, TraceLevel TheTraceLevel)
    {
      if (!mWriteTrace.Enabled) { return; }

      // Builds a prefix such as "[14:05:09] 'V' "; TraceLevel.Off or any other value gets "(?) ".
      string theTraceStr = "[" + DateTime.Now.ToString(TRACE_TIME_STRING_FORMAT) + "] ";
      switch (TheTraceLevel)
      {
        case TraceLevel.Error:
          theTraceStr += "*E* ";
          break;
        case TraceLevel.Warning:
          theTraceStr += "<W> ";
          break;
        case TraceLevel.Info:
          theTraceStr += "[I] ";
          break;
        case TraceLevel.Verbose:
          theTraceStr += "'V' ";
          break;
        default:  // theTraceLevel=TraceLevel.Off, or any unknown value
          theTraceStr += "(?) ";
          break;
      }
      for (int i = 0; i < mTraceIndentSpace; i++)
      {
        theTraceStr += " ";
      }
      // Marks ordinary messages inside a scope. At indent 2, "hello" at Info becomes "[14:05:09]
      // [I]   ~ hello".
      if (mTraceIndentSpace > 0 && !Message.StartsWith("> ") && !Message.StartsWith("<"))
      {
        Message = "~ " + Message;
      }
      theTraceStr += Message;
      Trace.WriteLine(theTraceStr);
    }
    /// <summary>
    /// Uses the same prefix as WriteLine but ends no line, so WriteNext can append to it and
    /// WriteEnd finishes it.
    /// </summary>
    public void WriteStart(string Message, TraceLevel TheTraceLevel)
    {
      if (!mWriteTrace.Enabled) { return; }

      string theTraceStr = "[" + DateTime.Now.ToString(TRACE_TIME_STRING_FORMAT) + "] ";
      switch (TheTraceLevel)
      {
        case TraceLevel.Error:
          theTraceStr += "*E* ";
          break;
        case TraceLevel.Warning:
          theTraceStr += "<W> ";
          break;
        case TraceLevel.Info:
          theTraceStr += "[I] ";
          break;
        case TraceLevel.Verbose:
          theTraceStr += "'V' ";
          break;
        default:  // theTraceLevel=TraceLevel.Off, or any unknown value
          theTraceStr += "(?) ";
          break;
      }
      for (int i = 0; i < mTraceIndentSpace; i++)
      {
        theTraceStr += " ";
      }
      if (mTraceIndentSpace > 0 && !Message.StartsWith("> ") && !Message.StartsWith("<"))
      {
        Message = "~ " + Message;
      }
      theTraceStr += Message;
      Trace.Write(theTraceStr);
    }
    public void WriteNext(string Message)
    {
      if (!mWriteTrace.Enabled) { return; }

      Trace.Write(Message);
    }
    public void WriteEnd(string Message)
    {
      if (!mWriteTrace.Enabled) { return; }

      Trace.WriteLine(Message);
    }

    /// <summary>
    /// The path is set before the folder exists, and switching on comes last, so nothing is written
    /// until both listeners are in place.
    /// </summary>
    public static void Enable(string TheLogFilePath)
    {
      LogFilePath = TheLogFilePath;
      FileInfo theLogFile = new FileInfo(LogFilePath);
      if (!Directory.Exists(theLogFile.DirectoryName))
      {
        Directory.CreateDirectory(theLogFile.DirectoryName);
      }
      Enabled = true;
    }
    public static void Enable()
    {
      // Names the file by month, day, hour and minute, such as Logs\0314-0905.log, under the
      // directory string returned by ProcessUtil.
      string theLogFilePath = ProcessUtil.GetMyselfDir() + "Logs\\" + DateTime.Now.ToString(TRACE_FILE_NAME_FORMAT) + ".log";
      Enable(theLogFilePath);
    }

    /// <summary>
    /// Surrounds the build string with blank lines, written straight to Trace without timestamp or
    /// indent.
    /// </summary>
    public static void WriteBuildInfo()
    {
      if (!mWriteTrace.Enabled) { return; }

      Trace.WriteLine("");
      Trace.WriteLine(ProcessUtil.GetMyNameAndBuildString());
      Trace.WriteLine("");
    }
    /// <summary>
    /// Writes the program name followed by "end", framed like WriteBuildInfo.
    /// </summary>
    public static void WriteClosingInfo()
    {
      if (!mWriteTrace.Enabled) { return; }

      Trace.WriteLine("");
      Trace.WriteLine(ProcessUtil.GetMyselfWithExeName() + " end");
      Trace.WriteLine("");
    }
  }
}
