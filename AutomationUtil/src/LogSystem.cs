/*
 * Writes timestamped log lines to the console, to a file, or to both. Each line is built as a
 * bracketed local timestamp, then a severity tag, then the message. The three-argument overload
 * returns early on a null file path and always echoes to the console. File appends from different
 * threads are serialized through the shared static lock.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace AutomationUtil
{
    public class LogSystem
    {
        // YYYYMMDD-hh:mm:ss
        public const String LOG_TIME_STRING_FORMAT = "yyyyMMdd-HH:mm:ss";

        public static Object _lock = new Object();

        public static void WriteLogLine(string LogFile, TraceLevel MsgType, String Message, bool WriteToStandardOutput)
        {
            // HH gives a 24-hour clock, so afternoon and morning lines sort and read without an
            // AM/PM marker.
            String strMsg = "[" + DateTime.Now.ToString(LOG_TIME_STRING_FORMAT) + "] ";

            switch (MsgType)
            {
                case TraceLevel.Error:
                    strMsg += "*E* ";
                    break;
                case TraceLevel.Warning:
                    strMsg += "<W> ";
                    break;
                case TraceLevel.Info:
                    strMsg += "[I] ";
                    break;
                case TraceLevel.Verbose:
                    strMsg += "'V' ";
                    break;
                // TraceLevel.Off, and any value outside the enum, gets the same info tag as
                // TraceLevel.Info.
                default:
                    strMsg += "[I] ";
                    break;
            }//switch (MsgType)

            strMsg += Message;

            if (WriteToStandardOutput)
            {
                Console.WriteLine(strMsg);
            }
            // An empty path skips the file and leaves only the optional console echo.
            if (LogFile.Length > 0)
            {
                lock (_lock)
                {
                    // Opening in append mode creates the file if absent, and the writer is
                    // disposed after every line, so each line reaches the file before the lock is
                    // released.
                    using (StreamWriter sw = new StreamWriter(LogFile, true))
                    {
                        sw.WriteLine(strMsg);
                    }
                }
            }
        }

        public static void WriteLogLine(string LogFileFlag, TraceLevel MsgType, String Message)
        {
            // A null flag turns the call into a no-op with no console output. An empty string
            // still echoes to the console but writes no file.
            if (LogFileFlag == null) return;

            WriteLogLine(LogFileFlag, MsgType, Message, true);
        }
    }
}
