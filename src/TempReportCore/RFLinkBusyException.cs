/*
 * Exception whose message always tells the user the RF link is busy and to retry.
 */
using System;

namespace TempReportCore
{
    public class RFLinkBusyException : Exception
    {
        public override string Message
        {
            get
            {
                return "RF Link is Busy, please wait and try again.";
            }
        }
    }
}
