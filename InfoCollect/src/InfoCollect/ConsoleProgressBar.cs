/*
 * Builds a one-line text progress report and writes it to the console at most once every four
 * seconds, and lets another caller check whether progress is still being reported. Update computes
 * the percentage, draws a 50-cell bar, adds the transferred and total amounts in thousands plus
 * the caller's message, and records the call time. IsAlive compares the current time with that
 * recorded time, so it depends on Update being called regularly. The timestamps are static and are
 * set together by the static constructor before any instance is used.
 */
using System;
using System.Text;

namespace InfoCollect
{
  public class ConsoleProgressBar
    {
        #region Structure ConsoleScreenBufferInfo

        /// <summary>
        /// Structure COORD
        /// </summary>
        public struct COORD
        {
            public COORD(short x, short y)
            {
                X = x;
                Y = y;
            }
            public short X;
            public short Y;
        }


        private struct SmallRect
        {
            public short Left;
            public short Top;
            public short Right;
            public short Bottom;
        }

        private struct ConsoleScreenBufferInfo
        {
            public COORD Size;
            public COORD CursorPosition;
            public int Attributes;
            public SmallRect Window;
            public COORD MaximumWindowSize;
        }
        #endregion

        /// <summary>
        /// These timestamps are static, so every instance shares them. currentTime holds the moment
        /// of the last Update call, updateTime the moment of the last console write, and startTime
        /// is overwritten by each IsAlive call.
        /// </summary>
        private static DateTime startTime;
        private static DateTime currentTime;
        private static DateTime updateTime;
        /// <summary>
        /// Reused for every Update call and emptied at its start, so no text carries over from one
        /// call to the next.
        /// </summary>
        private StringBuilder sb = new StringBuilder();
        private object syncObj = new object();

        public void SetCursorPos(short x, short y)
        {
        }

        /// <summary>
        /// Inserts a comma every three digits from the right, for example 1234567 becomes
        /// "1234,567" at i = 4 and then "1,234,567" at i = 1.
        /// </summary>
        private string AddDecimalSeparator(int num)
        {
            string numStr = num.ToString();
            for (int i = numStr.Length - 3; i > 0; i -= 3)
            {
                numStr = numStr.Insert(i, ",");
            }
            return numStr;
        }

        /// <summary>
        /// Обновляет консоль и экран, снгласно переданных параметров
        /// </summary>
        /// <param name="transferredBytes">Сколько байт передано</param>
        /// <param name="totalBytes">Сколько всего байт</param>
        public void Update(int transferredBytes, int totalBytes, string message)
        {
            int pcnt;
            if (totalBytes != 0)
            {
                // The product is taken in double, so transferredBytes * 100 cannot overflow int,
                // for example 250 of 1000 gives 25. A zero total yields 0 instead of dividing by
                // zero.
                pcnt = (int)(((double)transferredBytes * 100.0) / totalBytes);
            }
            else
            {
                pcnt = 0;
            }

            // Integer division truncates to whole thousands, so 1999 bytes show as 1 and anything
            // under 1000 shows as 0.
            int ed = transferredBytes / 1000;
            int all = totalBytes / 1000;

            sb.Length = 0;
            sb.Append(pcnt);
            sb.Append("[");
            // Each of the 50 cells stands for 2 percent: with pcnt 25 the cells i = 0 to 12
            // satisfy 2i < 25 and give 13 '=' marks, and pcnt of 100 or more fills the whole bar.
            for (int i = 0; i < 50; i++)
            {
                if ((i * 2) < pcnt)
                {
                    sb.Append("=");
                }
                else
                {
                    sb.Append("-");
                }
            }
            sb.Append("] ");

            // With no total known, a fixed resource text takes the place of the "done of total"
            // counts.
            if (totalBytes == 0)
            {
                sb.Append(StringResources.Messages.GetString(46));
            }
            else
            {
                sb.Append(AddDecimalSeparator(ed) + StringResources.Messages.GetString(30) + AddDecimalSeparator(all) + StringResources.Messages.GetString(38));
            }

            sb.Append(message);
            sb.Append(StringResources.Messages.GetString(60));

            // Recorded on every call, even when nothing is written, because IsAlive measures
            // activity from this value.
            currentTime = DateTime.Now;
            TimeSpan ts = updateTime.Subtract(currentTime).Duration();

            // Duration makes the gap absolute, so a clock set backwards also counts. Calls within
            // four seconds of the last write, or of type initialization, build the text but leave
            // the console unchanged.
            if (ts.TotalSeconds > 4)
            {
                Console.Write(sb);
                updateTime = currentTime;
            }
        }

        /// <summary>
        /// Проверяет, обновлялся ли прогресс за последние 30 секунд
        /// </summary>
        public bool IsAlive()
        {
            // Returns false once more than 30 seconds have passed since the last Update, for
            // example 31 s gives false. Before any Update, the time set by the static constructor
            // is used.
            startTime = DateTime.Now;
            bool b;
            lock (syncObj)
            {
                TimeSpan ts = startTime.Subtract(currentTime).Duration();
                if (ts.TotalSeconds > 30)
                {
                    b = false;
                }
                else
                {
                    b = true;
                }
            }

            return b;
        }

        static ConsoleProgressBar()
        {
            startTime = DateTime.Now;
            currentTime = startTime;
            updateTime = startTime;
        }
    }
}
