/*
 * Exception type carrying a message and an optional inner exception, both passed straight to
 * Exception.
 */
using System;

namespace InfoCollect
{
    public class TaltefenInvalidArgumentException : Exception
    {
        public TaltefenInvalidArgumentException(string message, Exception innerException = null)
           : base(message, innerException)
        {
        }
    }
}
