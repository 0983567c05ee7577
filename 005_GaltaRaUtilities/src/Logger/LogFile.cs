using System;
using System.IO;
using System.Reflection;

namespace GaltaRa.Utilities.Logger
{
    /// <summary>
    /// A log file beside the entry executable, as each library's logger keeps one. Writing never
    /// throws to the caller: a failed write is retried at once up to MaxRetries more times, then
    /// dropped.
    /// </summary>
    public static class LogFile
    {
        private const int MaxRetries = 5;

        /// <summary>
        /// Starts the file afresh, headed by the build date of the logging assembly.
        /// </summary>
        public static void Initialize(string fileName, Assembly assembly)
        {
            File.Delete(PathOf(fileName));
            Append(fileName, "Build date: " + new FileInfo(assembly.Location).LastWriteTime.ToString());
        }

        /// <summary>
        /// Writes the text raw, on a line of its own.
        /// </summary>
        public static void Append(string fileName, string text)
        {
            for (int attempt = 0; attempt <= MaxRetries; attempt++)
            {
                try
                {
                    File.AppendAllText(PathOf(fileName), text + "\r\n");
                    return;
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Writes the message as a time-stamped entry.
        /// </summary>
        public static void Entry(string fileName, string message)
        {
            Append(fileName, "\r\nLog Entry : " + DateTime.Now.ToLongTimeString() + " " + DateTime.Now.ToLongDateString() + "\r\n  :\r\n  :" + message + "\r\n-------------------------------");
        }

        private static string PathOf(string fileName)
        {
            return Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), fileName);
        }
    }
}
