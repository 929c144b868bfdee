/*
 * Exception types for a cancelled download and for a corrupted log with a message.
 */
using System;

namespace TempReportCore
{
    public class DownloadCanceledException : Exception
    {
        public DownloadCanceledException(): base() { }

    }

    public class CorruptedLogException : Exception
    { 
        public CorruptedLogException(string message): base(message) {}
    }
}
