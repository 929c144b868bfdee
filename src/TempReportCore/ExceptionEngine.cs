using System;

namespace TempReportCore
{
    public static class ExceptionEngine
    {
        /// <summary>
        /// Appends to a text file beside the executing assembly; every failure, including a null
        /// ex, is swallowed so logging never throws to the caller.
        /// </summary>
        public static void LogException(string userFriendlyMessage, Exception ex)
        {
            try
            {
                var details = "Text: " + userFriendlyMessage + "\n" + ex.ToString();
                using (var settings = System.IO.File.AppendText(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), "TempReport.Exceptions.txt")))
                {
                    settings.WriteLine("---------------------------------------------------------------------------------------");
                    settings.WriteLine("Date : " + System.DateTime.Now.ToString());
                    settings.WriteLine("Details : " + details);
                    settings.WriteLine("StackTrace : " + ex.StackTrace);
                    if (ex.InnerException != null)
                        settings.WriteLine("InnerException : " + ex.InnerException.ToString());
                }
            }
            catch (Exception ) { }
        }
    }
}
