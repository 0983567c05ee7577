using System.IO;
using System.Reflection;

namespace GaltaRa.Databases
{
    public static class DatabaseLogger
    {
        private const int MaxRetries = 5;

        private static string LogFile
        {
            get { return Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "Log_GaltaRa.Databases.txt"); }
        }

        /// <summary>
        /// Starts a fresh log beside the entry executable, headed by the build date of this assembly.
        /// </summary>
        public static void initialize()
        {
            File.Delete(LogFile);
            using (StreamWriter sw = File.AppendText(LogFile))
            {
                sw.Write("Build date: " + new FileInfo(Assembly.GetExecutingAssembly().Location).LastWriteTime.ToString());
            }
        }

        /// <summary>
        /// Writes the text raw. A failed write is retried at once up to MaxRetries times, then dropped.
        /// </summary>
        public static void logStackTrace(string trace)
        {
            for (int attempt = 0; attempt <= MaxRetries; attempt++)
            {
                try
                {
                    using (StreamWriter w = File.AppendText(LogFile))
                    {
                        w.WriteLine(trace);
                    }
                    return;
                }
                catch
                {
                }
            }
        }
    }
}
