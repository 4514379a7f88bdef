using System;
using System.Runtime.CompilerServices;

namespace InfoCollect
{
    /// <summary>
    /// Thrown for an invalid argument; the message is required and the inner exception defaults to
    /// null.
    /// </summary>
    public class TaltefenInvalidArgumentException : Exception
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public TaltefenInvalidArgumentException(string message, Exception innerException = null)
           : base(message, innerException)
        {
        }
    }
}
