/*
 * Writes diagnostic text to a log file in the entry assembly's directory. initialize deletes any
 * earlier file and writes a header with the executing assembly's last-write time. log and
 * logStackTrace then append to that same file. A failed write is retried at once, up to five more
 * times, and then dropped silently.
 */
using System;
using System.IO;
using System.Reflection;

namespace GaltaRa.Common.Aviation.Navigation
{
    public static class NavigationLogger
    {
        private const int MaxRetries = 5;

        public static void initialize()
        {
            string path = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            // Deleting first starts each run with an empty file. File.Delete does not throw when
            // the file is absent.
            File.Delete(Path.Combine(path, "Log_GaltaRa.Common.Aviation.Navigation.txt"));
            StreamWriter sw = File.AppendText(Path.Combine(path, "Log_GaltaRa.Common.Aviation.Navigation.txt"));
            var fi = new FileInfo(Assembly.GetExecutingAssembly().Location);
            // The header has no newline; each entry from log begins with a line break, so it
            // starts on its own line.
            sw.Write("Build date: " + fi.LastWriteTime.ToString());
            sw.Close();
        }
        public static void log(string message)
        {
            log(message, 0);
        }

        /// <summary>
        /// attempt counts retries: with MaxRetries at 5, one message is tried at most six times,
        /// for attempts 0 through 5.
        /// </summary>
        private static void log(string message, int attempt)
        {
            
            string path = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            try
            {
                using (StreamWriter w = File.AppendText(Path.Combine(path, "Log_GaltaRa.Common.Aviation.Navigation.txt")))
                {
                    w.Write("\r\nLog Entry : ");
                    w.WriteLine("{0} {1}", DateTime.Now.ToLongTimeString(),
                        DateTime.Now.ToLongDateString());
                    w.WriteLine("  :");
                    w.WriteLine("  :{0}", message);
                    w.WriteLine("-------------------------------");
                }
            }
            catch
            {
                // Any exception, such as a locked file, causes an immediate retry with no delay
                // between tries.
                if (attempt < MaxRetries)
                    log(message, attempt + 1);
            }
        }

        public static void logStackTrace(string trace)
        {
            logStackTrace(trace, 0);
        }

        /// <summary>
        /// Uses the same retry scheme as log, but writes the trace as-is, with no timestamp or
        /// separator.
        /// </summary>
        private static void logStackTrace(string trace, int attempt)
        {

            string path = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            try
            {
                using (StreamWriter w = File.AppendText(Path.Combine(path, "Log_GaltaRa.Common.Aviation.Navigation.txt")))
                {
                    w.WriteLine(trace);
                }
            }
            catch
            {
                if (attempt < MaxRetries)
                    logStackTrace(trace, attempt + 1);
            }
        }
    }

}
