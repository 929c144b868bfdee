/*
 * Appends timestamped message lines to dongle.messages.txt under Settings.MessageLogsPath and does
 * nothing when that path is unset. A shared lock serialises writers within the process, and any
 * I/O failure is swallowed.
 */
using System;
using System.IO;

namespace TempReportCore
{
    public static class TextLog
    {
        private static Object Locker = new Object();

        public static void Write(string lines)
        {
            try
            {
                if (string.IsNullOrEmpty(Settings.MessageLogsPath))
                    return;

                lock (Locker)
                {
                    string path = Path.Combine(Settings.MessageLogsPath, "dongle.messages.txt");
                    if (!File.Exists(path))
                    {
                        // The directory is created first because a file cannot be created inside a
                        // missing directory.
                        Directory.CreateDirectory(Path.GetDirectoryName(path));
                        using (File.Create(path)) { }
                    }
                    using (StreamWriter sw = File.AppendText(path))
                    {
                        // Each '\n'-separated piece gets its own timestamp, so "a\nb" writes two
                        // lines and a trailing '\n' writes an empty stamped line.
                        foreach (string line in lines.Split('\n'))
                            sw.WriteLine(string.Format("{0:dd.MM.yyyy HH:mm:ss.fff}", DateTime.Now) + " " + line);
                        sw.Flush();
                        sw.Close();
                    }
                }
            }
            catch (Exception ) { }
        }
    }
}
