/*
 * Appends a timestamped record to TempReport.Exceptions.txt in the executing assembly's directory:
 * the message, the exception text, the stack trace and any inner exception.
 */
using System;

namespace TempReportCore
{
    public static class ExceptionEngine
    {
        public static void LogException(string userFriendlyMessage, Exception ex)
        {
            // Any failure while writing is swallowed, including a null ex, so logging never throws
            // to the caller.
            try
            {
                var details = "Text: " + userFriendlyMessage + "\n" + ex.ToString();
                using (var writer = System.IO.File.AppendText(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), "TempReport.Exceptions.txt")))
                {
                    writer.WriteLine("---------------------------------------------------------------------------------------");
                    writer.WriteLine("Date : " + System.DateTime.Now.ToString());
                    writer.WriteLine("Details : " + details);
                    writer.WriteLine("StackTrace : " + ex.StackTrace);
                    if (ex.InnerException != null)
                        writer.WriteLine("InnerException : " + ex.InnerException.ToString());
                }
            }
            catch (Exception ) { }
        }
    }
}
